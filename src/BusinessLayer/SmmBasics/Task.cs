using System;

namespace Ellemex.Framework.SmmBasics
{
    // SKELETON: issue 5 fills this in.
    public abstract class Task : IDisposable
    {
        protected Task(TaskPriority priority)
        {
            Priority = priority;
        }

        public TaskPriority Priority { get; internal set; }

        public TaskScheduler Owner { get; internal set; }

        public bool IsAborted { get; private set; }

        public event EventHandler<TaskCompletedEventArgs> Completed;

        public void Abort()
        {
            IsAborted = true;
        }

        protected abstract bool ProcessChunk();

        internal virtual bool InternalProcessChunk()
        {
            return !IsAborted && ProcessChunk();
        }

        public void Dispose()
        {
        }
    }

    public class TaskCompletedEventArgs : EventArgs
    {
    }

    internal class TaskPriorityComparer : System.Collections.Generic.IComparer<TaskPriority>
    {
        public int Compare(TaskPriority x, TaskPriority y)
        {
            return y.CompareTo(x);
        }
    }

    public class TaskScheduler : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
