namespace Core
{
    /// <summary>
    /// What a server action job or a web request asks a server to do.
    /// </summary>
    public enum ServerAction
    {
        Start,
        Stop,
        Kill,
        Restart,
        SendCommand
    }
}
