/*
 * Carries no data; the Completed sender identifies the finished task.
 */
using System;

namespace Ellemex.Framework.SmmBasics
{
    #region class TaskCompletedEventArgs

    public class TaskCompletedEventArgs : EventArgs
    {
    }
    #endregion
}
