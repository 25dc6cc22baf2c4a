namespace Core.Scheduling
{
    /// <summary>
    /// When a task may run: always, only while players are online, or only while none are.
    /// </summary>
    public enum TaskPlayerRequirement
    {
        Any,
        Players,
        NoPlayers
    }
}
