/*
 * Timing with zero delay and zero period; a System.Threading.Timer given these values fires once,
 * immediately.
 */
namespace Core.Scheduling.Timings
{
    public class NoTiming : ITimeableTask
    {
        public NoTiming()
        {
        }

        public long GetDelayBeforeStarting()
        {
            return 0;
        }

        public long GetTimeWhenToRepeat()
        {
            return 0;
        }
    }
}
