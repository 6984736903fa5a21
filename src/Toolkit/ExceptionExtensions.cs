using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Ellemex.Framework.Toolkit
{
    /// <summary>
    /// Tells which kind of failure an exception stands for.
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>
        /// A COM call failed: a <see cref="COMException"/> or another COM failure.
        /// </summary>
        public static bool IsComException(this Exception exception)
        {
            return exception is COMException || exception is InvalidComObjectException;
        }

        /// <summary>
        /// A file system access failed.
        /// </summary>
        public static bool IsIORelatedException(this Exception exception)
        {
            return exception is IOException || exception is UnauthorizedAccessException;
        }
    }
}
