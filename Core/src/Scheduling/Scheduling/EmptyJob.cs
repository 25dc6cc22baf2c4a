/*
 * Placeholder job, shown as Unknown Job, that a new ScheduledTask uses by default.
 */
namespace Core.Scheduling.Scheduling
{
    public class EmptyJob : ScheduledJob
    {
        public EmptyJob() : base()
        {
        }

        public override string GetJobDisplayName()
        {
            return "Unknown Job";
        }
    }
}
