/*
 * Tests MutexTask through a small subclass whose chunks sleep a few milliseconds and count
 * themselves, run by TaskScheduler with SimpleIpc channels named by a fresh GUID in each test. The
 * tests cover two tasks that share a mutex name on separate schedulers, a mutex left abandoned by
 * an ended thread, a finish broadcast from another end of the channel, and a timeout with no
 * keep-alive. Each wait is bounded by Timeout, so a hang fails the test.
 */
using System;
using System.Threading;
using Ellemex.Framework.SmmContracts;
using Xunit;

namespace Ellemex.Framework.SmmBasics.Tests
{
    public class MutexTaskTests
    {
        private const int Timeout = 10000;
        /// <summary>
        /// Handed to every task as its finish and keep-alive messages.
        /// </summary>
        private const SimpleIpcMessage Finish = SimpleIpcMessage.RecentFilesChanged;
        private const SimpleIpcMessage KeepAlive = SimpleIpcMessage.IndexedFolderSettingsConsumerChanged;

        // Runs chunks of a few milliseconds while `more` says so.
        private class WorkTask : MutexTask
        {
            public readonly ManualResetEventSlim Started = new ManualResetEventSlim();
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
            public int Chunks;
            private readonly Func<bool> more;

            public WorkTask(ISimpleIpc ipc, string mutexName, int timeout, Func<bool> more)
                : base(TaskPriority.Import, ipc, Finish, KeepAlive, mutexName, timeout)
            {
                this.more = more;
                // Done lets a test wait for Completed.
                Completed += (sender, e) => Done.Set();
            }

            protected override bool ProcessChunk()
            {
                Chunks++;
                Started.Set();
                Thread.Sleep(2);
                return more();
            }
        }

        [Fact]
        public void TasksWithTheSameMutexNeverRunAtTheSameTime()
        {
            var channel = Guid.NewGuid();
            var name = "T" + channel.ToString("N");
            var waiting = new ManualResetEventSlim();
            int inside = 0;
            bool overlap = false;
            Func<bool> more = () =>
            {
                // inside counts the chunks running at the same time; a count above 1 at any moment
                // marks an overlap.
                overlap |= Interlocked.Increment(ref inside) > 1;
                Thread.Sleep(2);
                Interlocked.Decrement(ref inside);
                // Keeps working until the listener hears WaitingForMutex, so the task holding the
                // mutex runs until the other task has reported that it waits.
                return !waiting.IsSet;
            };
            using (var listener = new SimpleIpc(channel, 0))
            using (var first = new TaskScheduler())
            using (var second = new TaskScheduler())
            {
                listener.MessageReceived += (s, e) => { if (e.Message == SimpleIpcMessage.WaitingForMutex) waiting.Set(); };
                var a = new WorkTask(new SimpleIpc(channel, 0), name, Timeout, more);
                var b = new WorkTask(new SimpleIpc(channel, 0), name, Timeout, more);
                // Separate schedulers, so only the shared mutex name keeps the two tasks apart.
                first.Add(a);
                second.Add(b);
                Assert.True(a.Done.Wait(Timeout) && b.Done.Wait(Timeout));
                Assert.True(waiting.IsSet);
                Assert.False(overlap);
                Assert.True(a.Chunks > 0 && b.Chunks > 0);
            }
        }

        [Fact]
        public void MutexAbandonedByAnotherThreadIsReleasedByUnlock()
        {
            var name = "T" + Guid.NewGuid().ToString("N");
            // The name the test expects the task's mutex to carry: the task name plus a fixed
            // suffix.
            var mutexName = name + "-89843925-40E1-4659-96C0-D69BC";
            var owner = new Mutex(false, mutexName);
            // The thread ends while it owns the mutex, which leaves the mutex abandoned.
            var thread = new Thread(() => owner.WaitOne());
            thread.Start();
            thread.Join();
            var task = new WorkTask(new SimpleIpc(Guid.NewGuid(), 0), name, Timeout, () => false);

            // TryLock must take the abandoned mutex, and Unlock must give it back.
            Assert.True(task.TryLock());
            task.Unlock();

            bool free = false;
            // Checked on a new thread, since a Mutex is reentrant for its owner and would succeed
            // on the owning thread anyway.
            thread = new Thread(() => { using (var other = new Mutex(false, mutexName)) free = other.WaitOne(0); });
            thread.Start();
            thread.Join();
            Assert.True(free);
            // Keeps the owner's handle open until here, so the named mutex is not destroyed early,
            // which would make the check pass regardless.
            GC.KeepAlive(owner);
        }

        [Fact]
        public void FinishMessageEndsTheTask()
        {
            var channel = Guid.NewGuid();
            using (var other = new SimpleIpc(channel, 0))
            using (var scheduler = new TaskScheduler())
            {
                // more always returns true, so only the Finish broadcast can end the task; waiting
                // for Started makes sure the task is running first.
                var task = new WorkTask(new SimpleIpc(channel, 0), "T" + channel.ToString("N"), Timeout, () => true);
                scheduler.Add(task);
                Assert.True(task.Started.Wait(Timeout));
                other.Broadcast(Finish);
                Assert.True(task.Done.Wait(Timeout));
            }
        }

        [Fact]
        public void TimeoutWithoutKeepAliveEndsTheTaskUnfinished()
        {
            var channel = Guid.NewGuid();
            using (var scheduler = new TaskScheduler())
            {
                // A 100 ms timeout, no keep-alive ever sent and work that never ends: the task
                // must still complete, and not as aborted.
                var task = new WorkTask(new SimpleIpc(channel, 0), "T" + channel.ToString("N"), 100, () => true);
                scheduler.Add(task);
                Assert.True(task.Done.Wait(Timeout));
                Assert.False(task.IsAborted);
            }
        }
    }
}
