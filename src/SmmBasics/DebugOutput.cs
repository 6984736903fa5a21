/*
 * A tracing hook with an empty body; calls to Write are left out unless the calling code defines
 * TRACE_MESSAGES.
 */
using System.Diagnostics;

namespace Ellemex.Framework.SmmBasics
{
    internal class DebugOutput
    {
        // -----------------------------------------------------------------------------------

        [Conditional("TRACE_MESSAGES")]
        public static void Write(string str)
        {
        }
    }
}
