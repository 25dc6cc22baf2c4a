/*
 * Request body for a new scheduled task: its name, enabled flag, player requirement, timing and
 * job.
 */
using DataAccessLayer.Configuration.Task;
using DataAccessLayer.Configuration.Task.Job;
using DataAccessLayer.Configuration.Task.Timing;

namespace QuaveVik.Payloads.Scheduler
{
	public class CreateSchedulerTask
	{
		public string Name { get; set; }
		public bool Enabled { get; set; }
		public TaskPlayerRequirement PlayerRequirement { get; set; }
		public TaskTiming Timing { get; set; }
		public ScheduledJob Job { get; set; }
	}
}
