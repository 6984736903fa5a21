using System;

namespace Ellemex.Framework.SmmBasics
{
    #region class Task

    /// <summary>
    /// Work that a <see cref="TaskScheduler"/> runs in short chunks on its worker thread.
    /// </summary>
    public abstract class Task : IDisposable
    {
        /// <summary>
        /// This is volatile because Abort can be called from any thread while the worker thread
        /// reads the flag between chunks.
        /// </summary>
        private volatile bool isAborted;

        // -----------------------------------------------------------------------------------

        #region constructors

        protected Task(TaskPriority priority)
        {
            Priority = priority;
        }
        #endregion

        // -----------------------------------------------------------------------------------

        #region public events

        /// <summary>
        /// Raised once on the worker thread, with the task as sender, when the task has ended.
        /// </summary>
        public event EventHandler<TaskCompletedEventArgs> Completed;
        #endregion

        // -----------------------------------------------------------------------------------

        #region public properties

        public TaskPriority Priority { get; internal set; }

        /// <summary>
        /// TaskScheduler.Add sets this before queueing the task.
        /// </summary>
        public TaskScheduler Owner { get; internal set; }

        public bool IsAborted
        {
            get { return isAborted; }
        }
        #endregion

        // -----------------------------------------------------------------------------------

        #region public methods

        /// <summary>
        /// Ends the task after the chunk it may be running.
        /// </summary>
        public void Abort()
        {
            // Only sets a flag. A running chunk is not interrupted; the flag is checked before the
            // next chunk.
            isAborted = true;
        }

        public virtual void Dispose()
        {
        }
        #endregion

        // -----------------------------------------------------------------------------------

        #region protected methods

        /// <summary>
        /// Does one short step of the work.
        /// </summary>
        /// <returns>True while there is more to do.</returns>
        protected abstract bool ProcessChunk();
        #endregion

        // -----------------------------------------------------------------------------------

        #region internal methods

        internal virtual bool InternalProcessChunk()
        {
            // An aborted task returns false without running another chunk. The scheduler then
            // removes it and raises Completed, so Completed also fires after an abort.
            return !IsAborted && ProcessChunk();
        }

        internal void OnCompleted()
        {
            // The handler is copied first, so an unsubscribe between the null check and the call
            // cannot cause the call to hit null.
            var handler = Completed;
            if (handler != null)
                handler(this, new TaskCompletedEventArgs());
        }
        #endregion
    }
    #endregion
}
