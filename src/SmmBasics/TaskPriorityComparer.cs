using System.Collections.Generic;

namespace Ellemex.Framework.SmmBasics
{
    #region class TaskPriorityComparer

    /// <summary>
    /// Orders priorities from the highest to the lowest.
    /// </summary>
    internal class TaskPriorityComparer : IComparer<TaskPriority>
    {
        public int Compare(TaskPriority x, TaskPriority y)
        {
            // The arguments are swapped to reverse the natural order, so higher priorities sort
            // first.
            return y.CompareTo(x);
        }
    }
    #endregion
}
