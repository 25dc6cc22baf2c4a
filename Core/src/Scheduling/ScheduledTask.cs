/*
 * A unit of scheduled work that pairs a job with its timing, a target server, and enable and
 * player settings, all under a fixed TaskId. The Scheduler uses TaskId as its timer key and passes
 * the task itself to its JobInvoked handlers.
 */
using Core.Scheduling.Scheduling;
using Core.Scheduling.Timings;
using System;

namespace Core.Scheduling
{
    public class ScheduledTask
    {
        public Guid TaskId { get; }

        /// <summary>
        /// The guid of the Minecraft server. May be Guid.Empty if server agnostic.
        /// </summary>
        public Guid GuidOfServer { get; set; }

        public string Name { get; set; }

        public bool Enabled { get; set; }

        public TaskPlayerRequirement PlayerRequirement { get; set; }

        public ITimeableTask Timing { get; set; }

        public ScheduledJob Job { get; set; }

        public ScheduledTask() : this(Guid.NewGuid())
        {
        }

        public ScheduledTask(Guid guid)
        {
            this.TaskId = guid;
            this.Name = "";
            this.Enabled = true;
            // A new task starts enabled, with a repeating 300-second interval and an EmptyJob.
            this.Timing = new SecondInterval();
            this.Job = new EmptyJob();
        }

        public void Update(ScheduledTask editedTask)
        {
            // Edits for a different task are ignored. GuidOfServer is not copied, so an update
            // keeps the original target server.
            if (this.TaskId != editedTask.TaskId)
                return;

            this.Name = editedTask.Name;
            this.Enabled = editedTask.Enabled;
            this.PlayerRequirement = editedTask.PlayerRequirement;
            this.Timing = editedTask.Timing;
            this.Job = editedTask.Job;
        }

        public ScheduledTask Clone()
        {
            // This is a shallow copy: the clone shares the same Timing and Job objects as the
            // original.
            return MemberwiseClone() as ScheduledTask;
        }
    }
}
