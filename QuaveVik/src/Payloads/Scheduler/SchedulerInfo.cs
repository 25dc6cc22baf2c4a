/*
 * Scheduler summary: a total plus a count for each timing kind.
 */
namespace QuaveVik.Payloads.Scheduler
{
	public class SchedulerInfo
	{
		public int Tasks { get; set; }
		public int Interval { get; set; }
		public int FixedTime { get; set; }
		public int Timeless { get; set; }
	}
}
