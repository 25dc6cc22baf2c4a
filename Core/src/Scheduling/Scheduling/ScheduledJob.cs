/*
 * Abstract base for jobs; every concrete subclass must supply a display name.
 */
using Newtonsoft.Json;

namespace Core.Scheduling.Scheduling
{
    public abstract class ScheduledJob
    {
        public abstract string GetJobDisplayName();
    }
}
