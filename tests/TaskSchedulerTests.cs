/*
 * Checks TaskScheduler, which runs Task subclasses chunk by chunk in priority order. The facts
 * cover completion, ordering, priority changes, removal, aborting, disposal and suspension below a
 * priority threshold. StepTask records how many chunks ran, when the first chunk started, each
 * Completed sender and whether it was disposed, and the facts wait on its events for up to Timeout
 * milliseconds.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Ellemex.Framework.SmmContracts;
using Xunit;

namespace Ellemex.Framework.SmmBasics.Tests
{
    public class TaskSchedulerTests
    {
        private const int Timeout = 10000;

        // Runs `total` chunks of a few milliseconds (forever if total is 0) and records how it ends.
        private class StepTask : Task
        {
            /// <summary>
            /// Set by the first chunk, so a fact can wait until the task is actually running.
            /// </summary>
            public readonly ManualResetEventSlim Started = new ManualResetEventSlim();
            /// <summary>
            /// Set when Completed is raised.
            /// </summary>
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
            /// <summary>
            /// Senders collects the sender of every Completed call, so a fact can check the event
            /// fired once and with the task itself.
            /// </summary>
            public readonly List<object> Senders = new List<object>();
            public int Chunks;
            public bool Disposed;
            private readonly int total;
            private readonly Action onChunk;

            public StepTask(TaskPriority priority, int total, Action onChunk = null) : base(priority)
            {
                this.total = total;
                this.onChunk = onChunk;
                // The handler is attached in the constructor, so it is in place before the task is
                // added to a scheduler.
                Completed += (sender, e) => { Senders.Add(sender); Done.Set(); };
            }

            protected override bool ProcessChunk()
            {
                onChunk?.Invoke();
                Started.Set();
                Thread.Sleep(2);
                // Returning false ends the task. For example, with total 3 the calls return true,
                // true, then false. With total 0 the count never equals 0 after an increment, so
                // the task runs until it is removed or disposed.
                return ++Chunks != total;
            }

            /// <summary>
            /// Records the disposal instead of releasing anything.
            /// </summary>
            public override void Dispose()
            {
                Disposed = true;
            }
        }

        [Fact]
        public void RunsChunksUntilDoneThenCompletesOnce()
        {
            using (var scheduler = new TaskScheduler())
            {
                var task = new StepTask(TaskPriority.Render, 3);
                var next = new StepTask(TaskPriority.ApplicationIdle, 1);
                scheduler.Add(task);
                scheduler.Add(next);
                Assert.Same(scheduler, task.Owner);
                // When the lower-priority next task has completed, the Render task is expected to
                // have run all three chunks.
                Assert.True(next.Done.Wait(Timeout));
                Assert.Equal(3, task.Chunks);
                // Completed fired exactly once, with the task as sender, and the scheduler is then
                // empty.
                Assert.Equal(new object[] { task }, task.Senders);
                Assert.Equal(0, scheduler.Count);
            }
        }

        [Fact]
        public void HigherPriorityFirst_ChangedPriorityReorders_RemovedNeverRuns()
        {
            var order = new List<string>();
            using (var scheduler = new TaskScheduler())
            {
                // Suspending at Highest holds every task, so all four are queued before any of
                // them runs.
                var hold = scheduler.Suspend(TaskPriority.Highest);
                var a = new StepTask(TaskPriority.Import, 1, () => order.Add("a"));
                var b = new StepTask(TaskPriority.Render, 1, () => order.Add("b"));
                var c = new StepTask(TaskPriority.ApplicationIdle, 1, () => order.Add("c"));
                var d = new StepTask(TaskPriority.Render, 1, () => order.Add("d"));
                foreach (var task in new[] { a, b, c, d })
                    scheduler.Add(task);
                scheduler.ChangeTaskPriority(c, TaskPriority.Foreground);
                // d is removed while it is still queued, so it never runs and is absent from
                // order.
                scheduler.Remove(d);
                Assert.Equal(TaskPriority.Foreground, c.Priority);
                scheduler.Resume(hold);
                // a has the lowest remaining priority, so its completion means all the others have
                // run.
                Assert.True(a.Done.Wait(Timeout));
                Assert.Equal(new[] { "c", "b", "a" }, order);
                Assert.Equal(0, scheduler.Count);
            }
        }

        [Fact]
        public void RemoveAbortsARunningTask()
        {
            using (var scheduler = new TaskScheduler())
            {
                // With a total of 0 the task keeps running until it is removed.
                var task = new StepTask(TaskPriority.Import, 0);
                scheduler.Add(task);
                Assert.True(task.Started.Wait(Timeout));
                scheduler.Remove(task);
                Assert.True(task.Done.Wait(Timeout));
                // Removing a running task still raises Completed, with IsAborted set.
                Assert.True(task.IsAborted);
            }
        }

        [Fact]
        public void DisposeStopsTheWorkerAndDisposesTasksLeft()
        {
            var task = new StepTask(TaskPriority.Import, 0);
            var scheduler = new TaskScheduler();
            scheduler.Add(task);
            Assert.True(task.Started.Wait(Timeout));
            // Disposing the scheduler disposes the unfinished task without raising Completed.
            scheduler.Dispose();
            Assert.True(task.Disposed);
            Assert.False(task.Done.IsSet);
        }

        [Fact]
        public void SuspendHoldsTasksBelowThresholdUntilResume()
        {
            using (var scheduler = new TaskScheduler())
            {
                // The handle keeps the threshold. Tasks with a priority below it wait, while tasks
                // above it still run.
                var hold = scheduler.Suspend(TaskPriority.Import);
                Assert.Equal(TaskPriority.Import, hold.Threshold);
                var low = new StepTask(TaskPriority.BackgroundScanning, 1);
                var high = new StepTask(TaskPriority.Render, 1);
                scheduler.Add(low);
                scheduler.Add(high);
                Assert.True(high.Done.Wait(Timeout));
                // The low-priority task has still not run after 300 ms while the hold is active.
                Assert.False(low.Done.Wait(300));
                scheduler.Resume(hold);
                Assert.True(low.Done.Wait(Timeout));
            }
        }
    }
}
