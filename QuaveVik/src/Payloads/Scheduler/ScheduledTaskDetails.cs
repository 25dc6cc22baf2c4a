/*
 * Scheduled task payload. TaskId has no setter, so only the constructor fills it.
 */
namespace QuaveVik.Payloads.Scheduler
{
	public class ScheduledTaskDetails
	{
		public Guid TaskId { get; }

		public string Name { get; set; }
		public bool Enabled { get; set; }
		public object PlayerRequirement { get; set; }
		public object Timing { get; set; }
		public object Job { get; set; }

		public ScheduledTaskDetails(Guid taskId)
		{
			TaskId = taskId;
		}
	}
}
