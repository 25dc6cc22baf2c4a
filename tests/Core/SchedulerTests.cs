/*
 * Drives a live Scheduler and counts JobInvoked events to check real-time firing: repeating
 * intervals, a fixed time of day, which tasks get queued, unqueueing, and one-off tasks queued
 * under load. Each scheduler is disposed when its test ends. Counters are updated under a lock or
 * with Interlocked so that concurrent events cannot lose a count.
 */
using Core.Scheduling;
using Core.Scheduling.Timings;
using System.Diagnostics;
using Xunit;

namespace Tests;

public class SchedulerTests
{
    [Fact]
    public void IntervalAndFixedTimeTasksFire()
    {
        using var scheduler = new Scheduler();
        var fired = new List<Guid>();
        scheduler.JobInvoked += t => { lock (fired) fired.Add(t.TaskId); };

        var interval = new ScheduledTask { Timing = new SecondInterval { Interval = 1, Repeat = true } };
        // The fixed time is two seconds ahead as a time of day, so within the 6000 ms wait the 1 s
        // interval task should fire at least twice and the fixed task once.
        var fixedTime = new ScheduledTask { Timing = new FixedTime { Time = DateTime.Now.AddSeconds(2).TimeOfDay, Repeat = false } };
        scheduler.QueueTasks(new[] { interval, fixedTime });

        GameServerFolder.WaitFor(() => { lock (fired) return fired.Count(id => id == interval.TaskId) >= 2 && fired.Contains(fixedTime.TaskId); }, 6000);
    }

    [Fact]
    public void OnlyFixedTimeTasksAreQueuedIfRequiredAndUnqueuedTasksStop()
    {
        using var scheduler = new Scheduler();
        int fired = 0;
        scheduler.JobInvoked += _ => Interlocked.Increment(ref fired);

        // The interval task passed to QueueTaskIfRequired must never fire. The task unqueued
        // straight after queueing must not fire within 1500 ms either, so fired stays 0.
        scheduler.QueueTaskIfRequired(new ScheduledTask { Timing = new SecondInterval { Interval = 1 } });
        var task = new ScheduledTask { Timing = new SecondInterval { Interval = 1 } };
        scheduler.QueueTask(task);
        scheduler.UnqueueTask(task.TaskId);

        Thread.Sleep(1500);
        Assert.Equal(0, fired);
    }

    [Fact]
    public void OneOffTasksQueuedWhileOthersFireRunOnceEachAndCanBeQueuedAgain()
    {
        using var scheduler = new Scheduler();
        int fired = 0;
        scheduler.JobInvoked += _ => Interlocked.Increment(ref fired);
        var tasks = new List<ScheduledTask>();
        var queueing = Stopwatch.StartNew();
        // For about 3 s, batches of 50 non-repeating 1 s tasks are queued roughly every 5 ms, so
        // new tasks keep arriving while earlier ones fire.
        while (queueing.ElapsedMilliseconds < 3000)
        {
            for (int i = 0; i < 50; i++)
            {
                var task = new ScheduledTask { Timing = new SecondInterval { Interval = 1, Repeat = false } };
                tasks.Add(task);
                scheduler.QueueTask(task);
            }
            Thread.Sleep(5);
        }

        GameServerFolder.WaitFor(() => fired == tasks.Count, 10000);
        Thread.Sleep(500);
        tasks.ForEach(scheduler.QueueTask);
        // Requeueing every task after the 500 ms pause must give exactly double the count, which
        // shows that each one-off task fired once and could be queued again.
        GameServerFolder.WaitFor(() => fired == 2 * tasks.Count, 10000);
    }
}
