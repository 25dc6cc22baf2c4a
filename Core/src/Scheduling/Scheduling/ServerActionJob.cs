/*
 * Job holding one ServerAction; its display name is the action's display name followed by Job.
 */
namespace Core.Scheduling.Scheduling
{
    public class ServerActionJob : ScheduledJob
    {
        public ServerAction Action { get; set; }

        public ServerActionJob()
        {
        }

        public override string GetJobDisplayName()
        {
            return $"{this.Action.GetDisplayName()} Job";
        }
    }
}
