/*
 * Partial task update. A null Enabled stays apart from false, and object fields stay null when
 * omitted.
 */
using DataAccessLayer.Configuration.Task;
using DataAccessLayer.Configuration.Task.Job;
using DataAccessLayer.Configuration.Task.Timing;

namespace QuaveVik.Payloads.Scheduler
{
	public class UpdateSchedulerTask
	{
		public string Name { get; set; }

		public bool? Enabled { get; set; }

		public TaskTiming Timing { get; set; }

		public ScheduledJob Job { get; set; }
		public TaskPlayerRequirement PlayerRequirement { get; set; }
	}
}
