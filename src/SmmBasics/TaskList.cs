/*
 * Keeps pending tasks in per-priority lists ordered by TaskPriorityComparer, all guarded by one
 * lock. Peek4Run hands out the first task in comparer order, and in insertion order within a
 * priority. It does not remove that task but marks it as running, so RemoveIfNotRunning skips it
 * until Remove clears the mark. Buckets are looked up by each task's current Priority, so that
 * property must match the bucket the task sits in.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellemex.Framework.SmmBasics
{
    #region class TaskList

    internal class TaskList
    {
        private readonly object sync = new object();
        private readonly SortedList<TaskPriority, List<Task>> priorityQueues =
            new SortedList<TaskPriority, List<Task>>(new TaskPriorityComparer());

        private Task runningTask;

        // -----------------------------------------------------------------------------------

        #region internal methods

        internal void Add(Task task)
        {
            lock (sync)
                GetPriorityQueue(task.Priority).Add(task);
        }

        /// <summary>
        /// Inserting at index 0 makes the task run before others of the same priority.
        /// </summary>
        internal void PushIn(Task task)
        {
            lock (sync)
                GetPriorityQueue(task.Priority).Insert(0, task);
        }
        
        internal bool Remove(Task task)
        {
            lock (sync)
            {
                if (task == runningTask)
                    runningTask = null;

                return GetPriorityQueue(task.Priority).Remove(task);
            }
        }
        
        internal bool ChangeTaskPriority(Task task, TaskPriority newPriority)
        {
            lock (sync)
            {
                if (task.Priority == newPriority)
                    return false;

                // Only moves the entry to the end of the new bucket; task.Priority itself is not
                // changed here.
                if (GetPriorityQueue(task.Priority).Remove(task))
                {
                    GetPriorityQueue(newPriority).Add(task);
                    return true;
                }
            }

            return false;
        }

        internal bool Peek4Run(out Task task)
        {
            lock (sync)
            {
                // Tasks is a lazy iterator, so it must be consumed while the lock is held; an
                // empty list yields null and clears the running mark.
                task = Tasks.FirstOrDefault();
                runningTask = task;
                return task != null;
            }
        }

        internal bool RemoveIfNotRunning(Task task)
        {
            bool result = false;

            lock (sync)
            {
                if (task != runningTask)
                    result = Remove(task);
            }
            
            return result;
        }
        #endregion

        // -----------------------------------------------------------------------------------

        #region internal properties

        internal int Count
        {
            get
            {
                lock (sync)
                    return priorityQueues.Sum(queue => queue.Value.Count);
            }
        }
        #endregion

        // -----------------------------------------------------------------------------------

        #region private properties

        private IEnumerable<Task> Tasks
        {
            get
            {
                foreach (var queue in priorityQueues.Values)
                    foreach (var task in queue)
                        yield return task;
            }
        }
        #endregion

        // -----------------------------------------------------------------------------------

        #region private methods

        private List<Task> GetPriorityQueue(TaskPriority priority)
        {
            // Buckets are created on demand and are never removed, even when empty.
            List<Task> result = null;

            if (priorityQueues.TryGetValue(priority, out result) == false)
            {
                result = new List<Task>();
                priorityQueues.Add(priority, result);
            }

            return result;
        }
        #endregion

        public void Shutdown()
        {
            List<Task> tasks;
            lock (sync)
                tasks = Tasks.ToList();

            foreach (var task in tasks)
                task.Dispose();
        }
    }
    #endregion
}
