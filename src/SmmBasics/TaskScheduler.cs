/*
 * Runs tasks cooperatively on one background worker. Add and Suspend put tasks into the task list
 * and signal the worker. The worker repeatedly takes the task the list offers to run and runs one
 * chunk of it. Once a chunk reports no more work, or the task is aborted, the worker removes it
 * and raises its Completed event. Remove, Resume and Abort never cut a chunk short; they take
 * effect when the worker next calls the task.
 */
using System;
using System.Threading;

namespace Ellemex.Framework.SmmBasics
{
    #region class TaskScheduler

    /// <summary>
    /// Runs its tasks chunk by chunk on one worker thread, the highest priority first.
    /// </summary>
    public class TaskScheduler : IDisposable
    {
        /// <summary>
        /// Serializes Remove and ChangeTaskPriority against the worker's own removal of a finished
        /// task.
        /// </summary>
        private readonly object sync = new object();
        private readonly TaskList taskList = new TaskList();
        /// <summary>
        /// A Set while the worker is busy stays signalled, so its next wait returns at once instead
        /// of missing the new task.
        /// </summary>
        private readonly AutoResetEvent wakeUp = new AutoResetEvent(false);
        private readonly Thread worker;

        private volatile bool stopping;

        // -----------------------------------------------------------------------------------

        #region constructors

        public TaskScheduler()
        {
            worker = new Thread(Run);
            // A background thread does not keep the process alive if Dispose is never called.
            worker.IsBackground = true;
            worker.Start();
        }
        #endregion

        // -----------------------------------------------------------------------------------

        #region public properties

        public int Count
        {
            get { return taskList.Count; }
        }
        #endregion

        // -----------------------------------------------------------------------------------

        #region public methods

        public void Add(Task task)
        {
            task.Owner = this;
            taskList.Add(task);
            wakeUp.Set();
        }

        /// <summary>
        /// Takes out a waiting task; a running one is aborted and ends after its chunk.
        /// </summary>
        public void Remove(Task task)
        {
            lock (sync)
            {
                if (!taskList.RemoveIfNotRunning(task))
                    task.Abort();
            }
        }

        public void ChangeTaskPriority(Task task, TaskPriority newPriority)
        {
            lock (sync)
            {
                if (taskList.ChangeTaskPriority(task, newPriority))
                    task.Priority = newPriority;
            }
        }

        /// <summary>
        /// Holds back every task below the threshold (and at it) until <see cref="Resume"/>.
        /// </summary>
        public SuspendHandle Suspend(TaskPriority threshold)
        {
            var task = new SuspendHelperTask(this, threshold);
            taskList.PushIn(task);
            wakeUp.Set();
            return new SuspendHandle(this, task);
        }

        public void Resume(SuspendHandle handle)
        {
            // Resume only aborts the helper task; the hold ends through that task's chunk handling
            // on the worker.
            handle.Task.Abort();
        }

        public void Dispose()
        {
            stopping = true;
            wakeUp.Set();
            // Waits for the chunk in progress to finish; calling Dispose from a Completed handler,
            // which runs on the worker, would wait on itself.
            worker.Join();
            taskList.Shutdown();
            // Closed only after Join, so the worker can't wait on a closed handle.
            wakeUp.Close();
        }
        #endregion

        // -----------------------------------------------------------------------------------

        #region private methods

        private void Run()
        {
            while (!stopping)
            {
                Task task;
                if (!taskList.Peek4Run(out task))
                {
                    wakeUp.WaitOne();
                    continue;
                }

                if (!task.InternalProcessChunk())
                {
                    lock (sync)
                        taskList.Remove(task);
                    task.OnCompleted();
                }
            }
        }
        #endregion
    }
    #endregion
}
