namespace Core.Scheduling.Timings
{
    /// <summary>
    /// Timer values of a task in milliseconds: the first wait and the period (-1 for none).
    /// </summary>
    public interface ITimeableTask
    {
        long GetDelayBeforeStarting();
        long GetTimeWhenToRepeat();
    }

    public interface IRepeatable
    {
        bool Repeat { get; }
    }

    public interface ITiming
    {
    }

    public interface IInterval
    {
    }
}
