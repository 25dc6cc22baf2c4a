/*
 * Task details with the owning server's ID added on top.
 */
namespace QuaveVik.Payloads.Scheduler
{
	public class ScheduledTaskFullDetails : ScheduledTaskDetails
	{
		public Guid ServerId { get; set; }

		public ScheduledTaskFullDetails(Guid taskId) : base(taskId) { }
	}
}
