/*
 * Profiling stub whose CreateSample has the real signature but returns null; a using statement
 * accepts null and skips Dispose.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Ellemex.Framework.SmmBasics
{
  public static class Profiler
  {
    [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "name", Justification = "Dummy must have the same signature as the real implementation.")]
    public static IDisposable CreateSample(string name)
    {
      return null;
    }
  }
}
