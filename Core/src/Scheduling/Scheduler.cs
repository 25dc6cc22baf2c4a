using Core.Scheduling.Timings;
using System;
using Logging;
using System.Collections.Generic;
using System.Linq;

namespace Core.Scheduling
{
    /// <summary>
    /// Runs one System.Threading.Timer per task and raises JobInvoked each time one fires.
    /// </summary>
    public class Scheduler : IDisposable
    {
        public event Action<ScheduledTask> JobInvoked;

        /// <summary>
        /// Each tasks will be assigned a timer, stored in a Dictionary using the scheduled task's guid as a key.
        /// </summary>
        private Dictionary<Guid, System.Threading.Timer> _timers;

        /// <summary>
        /// Construct a new instance of a Scheduler object.
        /// </summary>
        public Scheduler()
        {
            this._timers = new Dictionary<Guid, System.Threading.Timer>();
        }

        /// <summary>
        /// Queues a fixed time style task.
        /// </summary>
        /// <param name="task">The task.</param>
        public void QueueTaskIfRequired(ScheduledTask task)
        {
            // If we're not running a task on a fixedtime, we shouldn't run it
            if (task.Timing is not FixedTime)
                return;

            // Only FixedTime tasks pass this check; every other timing is ignored here.
            this.QueueTask(task);
        }

        public void RequeueTaskIfRequired(ScheduledTask task)
        {
            // If we're not running a task on a fixedtime, we shouldn't run it
            if (task.Timing is not FixedTime)
                return;

            this.RequeueTask(task);
        }

        /// <summary>
        /// Queue a list of tasks
        /// </summary>
        /// <param name="tasks">An IEnumerable list of scheduled tasks</param>
        public void QueueTasks(IEnumerable<ScheduledTask> tasks)
        {
            foreach (var task in tasks)
            {
                if (task == null || task.TaskId == Guid.Empty)
                {
                    continue;
                }

                this.QueueTask(task);
            }
        }

        /// <summary>
        /// Queues a task
        /// </summary>
        /// <param name="task">The task.</param>
        public void QueueTask(ScheduledTask task)
        {
            // Timers fire on pool threads that refresh and unqueue their own tasks, so the timers
            // are read and changed only under their lock.
            lock (this._timers)
            {
                // A task that is already queued stays as it is; call RequeueTask to apply new timings.
                if (this._timers.ContainsKey(task.TaskId))
                {
                    return;
                }

                Logger.Info($"Scheduling task: {task.TaskId}, {task.Name} DS: {task.Timing.GetDelayBeforeStarting()} TR:{task.Timing.GetTimeWhenToRepeat()}", "Scheduler");
                // The callback runs on a thread-pool thread, so JobInvoked handlers run off the
                // caller's thread.
                System.Threading.Timer timer = new System.Threading.Timer(callback =>
                {
                    //Job has invoked
                    this.JobInvoked?.Invoke(task);
                    // Reapplies the timing on each fire; for FixedTime this recalculates the wait
                    // until the next occurrence.
                    this.RefreshTaskTimings(task);

                    // If it shouldn't be repeated, unqueue it
                    if (task.Timing is IRepeatable repeatable && repeatable.Repeat == false)
                    {
                        this.UnqueueTask(task.TaskId);
                    }
                }, null, task.Timing.GetDelayBeforeStarting(), task.Timing.GetTimeWhenToRepeat());

                // A callback that fires at once waits for this lock, so it finds the entry added here.
                this._timers.Add(task.TaskId, timer);
            }
        }

        /// <summary>
        /// Unqueue the specified task.
        /// </summary>
        /// <param name="taskGuid">The unique identifier.</param>
        public void UnqueueTask(Guid taskGuid)
        {
            // Returns quietly for an unknown id or when nothing is queued.
            if (this._timers == null)
                return;

            lock (this._timers)
            {
                if (this._timers.Count <= 0)
                    return;

                if (this._timers.Any(t => t.Key == taskGuid))
                {

                    Logger.Info($"Unscheduling task: {taskGuid}", "Scheduler");
                    this.StopTimer(this._timers.FirstOrDefault(t => t.Key == taskGuid));
                    this._timers.Remove(taskGuid);
                }
            }
        }

        /// <summary>
        /// Unqueue a list of tasks.
        /// </summary>
        /// <param name="taskGuids">Task ids</param>
        public void UnqueueTasks(IEnumerable<Guid> taskGuids)
        {
            foreach (var taskGuid in taskGuids)
            {
                this.UnqueueTask(taskGuid);
            }
        }

        /// <summary>
        /// Requeues the specified task.
        /// </summary>
        /// <param name="task">The task to be requeued.</param>
        public void RequeueTask(ScheduledTask task)
        {
            // Unqueues before queueing, because QueueTask skips ids that are already present.
            this.UnqueueTask(task.TaskId);
            this.QueueTask(task);
        }

        /// <summary>
        /// Refreshes the timings of the specified task.
        /// </summary>
        /// <param name="task">The task being refreshed.</param>
        public void RefreshTaskTimings(ScheduledTask task)
        {
            lock (this._timers)
            {
                if (!this._timers.ContainsKey(task.TaskId))
                    return;

                this._timers[task.TaskId]?.Change(task.Timing.GetDelayBeforeStarting(), task.Timing.GetTimeWhenToRepeat());
            }
        }

        /// <summary>
        /// Runs a clone with Enabled forced on, so disabled tasks can be run manually without
        /// changing the original.
        /// </summary>
        public void RunTaskNow(ScheduledTask task)
        {
            if (task == null || task.TaskId == Guid.Empty)
                return;

            ScheduledTask clone = task.Clone();
            clone.Enabled = true;

            //Job has invoked
            this.JobInvoked?.Invoke(clone);
        }

        public void Dispose()
        {
            this.StopTimers();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stops the timers.
        /// </summary>
        private void StopTimers()
        {
            lock (this._timers)
            {
                foreach (var timer in this._timers)
                {
                    this.StopTimer(timer);
                }
            }
        }

        private void StopTimer(KeyValuePair<Guid, System.Threading.Timer> timer)
        {
            if (timer.Value == null)
                return;

            timer.Value.Dispose();
        }
    }
}
