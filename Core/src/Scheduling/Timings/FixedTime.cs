/*
 * A daily clock-time timing. It returns the milliseconds until the next occurrence of Time, either
 * today or tomorrow, as the start delay, and 24 hours as the repeat period. When Repeat is off, it
 * returns -1 as the period instead.
 */
using Newtonsoft.Json;
using System;

namespace Core.Scheduling.Timings
{
    public class FixedTime : ITiming, ITimeableTask, IRepeatable
    {
        private const int DayInMilliseconds = 86400000;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public TimeSpan Time { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool Repeat { get; set; }

        public FixedTime()
        {
            this.Time = new TimeSpan();
            this.Repeat = true;
        }

        public void Update(FixedTime editedTiming)
        {
            this.Time = editedTiming.Time;
            this.Repeat = editedTiming.Repeat;
        }

        public long GetDelayBeforeStarting()
        {
            var nowTimeZero = DateTime.Now;
            // Drops the fraction of a second from now, so the difference to start is a whole
            // number of seconds.
            nowTimeZero = new DateTime(nowTimeZero.Ticks - nowTimeZero.Ticks % TimeSpan.TicksPerSecond, nowTimeZero.Kind);
            // Only the hours, minutes and seconds of Time are used; any days part is ignored.
            var start = new DateTime(nowTimeZero.Year, nowTimeZero.Month, nowTimeZero.Day, this.Time.Hours, this.Time.Minutes, this.Time.Seconds);

            TimeSpan ts = start - nowTimeZero;
            // Whole seconds, multiplied by 1000 below. For example, at 10:00:00 with Time 09:00 it
            // is -3600, giving -3600000 + 86400000 = 82800000 ms, 23 hours.
            long seconds = Convert.ToInt64(ts.TotalSeconds);
            // When start equals now, the delay is pushed to the same time tomorrow instead of
            // zero.
            if (nowTimeZero < start)
            {
                return seconds * 1000;
            }

            return (seconds * 1000) + DayInMilliseconds;
        }

        public long GetTimeWhenToRepeat()
        {
            // System.Threading.Timer reads a period of -1 as Timeout.Infinite, so the timer fires
            // only once.
            return this.Repeat ? DayInMilliseconds : -1;
        }
    }
}
