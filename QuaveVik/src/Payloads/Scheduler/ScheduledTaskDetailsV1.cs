/*
 * Older task payload shape. It adds the owning server's GUID, and only the constructor sets
 * TaskId.
 */
namespace QuaveVik.Payloads.Scheduler
{
	public class ScheduledTaskDetailsV1
	{
		public Guid TaskId { get; }

		public Guid GuidOfServer { get; set; }
		public string Name { get; set; }
		public bool Enabled { get; set; }
		public object PlayerRequirement { get; set; }
		public object Timing { get; set; }
		public object Job { get; set; }

		public ScheduledTaskDetailsV1(Guid taskId)
		{
			TaskId = taskId;
		}
	}
}
