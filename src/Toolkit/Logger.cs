/*
 * Sends error and warning text to the Trace listeners, passing each message or exception straight
 * to Trace.TraceError or Trace.TraceWarning with no state kept between calls.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace Ellemex.Framework.Toolkit
{
    /// <summary>
    /// Writes errors and warnings through <see cref="Trace"/>.
    /// </summary>
    public static class Logger
    {
        public static void Error(string message)
        {
            Trace.TraceError(message);
        }

        public static void Error(Exception exception)
        {
            // As a format argument, the exception's full ToString text, stack trace included, is
            // written, and any braces in it are not read as format items.
            Trace.TraceError("{0}", exception);
        }

        public static void Error(string message, Exception exception)
        {
            Trace.TraceError("{0}: {1}", message, exception);
        }

        public static void Warn(string message)
        {
            Trace.TraceWarning(message);
        }

        public static void WarnFormat(string format, params object[] arguments)
        {
            // Formatting uses the invariant culture, so numbers read the same on every machine.
            Trace.TraceWarning(string.Format(CultureInfo.InvariantCulture, format, arguments));
        }
    }
}
