/*
 * A placeholder task that runs at the given threshold priority and does no work: each chunk sleeps
 * 100 ms, and the chunk returns false once the task is aborted.
 */
using System.Threading;

namespace Ellemex.Framework.SmmBasics
{
    internal class SuspendHelperTask : Task
    {
        // -----------------------------------------------------------------------------------

        #region public methods

        public SuspendHelperTask(TaskScheduler owner, TaskPriority threshold) : base(threshold)
        {
            Owner = owner;
        }
        #endregion

        // -----------------------------------------------------------------------------------

        #region protected methods

        protected override bool ProcessChunk()
        {
            Thread.Sleep(100);
            return !IsAborted;
        }
        #endregion
    }
}
