/*
 * Timing that waits Interval seconds before the first run and, while Repeat is set, repeats at
 * that same spacing; the default of 300 seconds is 300000 ms.
 */
using Newtonsoft.Json;

namespace Core.Scheduling.Timings
{
    public class SecondInterval : ITiming, ITimeableTask, IInterval, IRepeatable
    {
        [JsonProperty]
        public bool Repeat { get; set; }

        [JsonProperty]
        public int Interval { get; set; }

        public SecondInterval()
        {
            this.Repeat = true;
            this.Interval = 300;
        }

        public void Update(SecondInterval editedTiming)
        {
            this.Repeat = editedTiming.Repeat;
            this.Interval = editedTiming.Interval;
        }

        public long GetDelayBeforeStarting()
        {
            // Multiplying by 1000L widens the value to long, so large intervals don't overflow
            // int.
            return this.Interval * 1000L;
        }

        public long GetTimeWhenToRepeat()
        {
            return this.Repeat ? this.Interval * 1000L : -1;
        }
    }
}
