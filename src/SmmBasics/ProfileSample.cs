/*
 * Times a scope: create it in a using block, and on disposal the elapsed profiler ticks are
 * reported once to the profiler under the sample's name.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Ellemex.Framework.SmmBasics
{
  public class ProfileSample : IDisposable
  {
    private readonly long startTicks;
    private readonly string name;
    private long endTicks;
    private IProfiler profiler;

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Profiling")]
    public ProfileSample(IProfiler profiler, string name)
    {
      this.name = name;
      this.profiler = profiler;
      this.startTicks = this.profiler.Ticks;
      this.endTicks = this.startTicks;
    }

    /// <summary>
    /// Stays 0 until the sample is disposed.
    /// </summary>
    public long Ticks
    {
      get
      {
        return this.endTicks - this.startTicks;
      }
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (!disposing || this.profiler == null)
        return;
      this.endTicks = this.profiler.Ticks;
      this.profiler.AddSample(this.name, this.startTicks, this.Ticks);
      // Clearing the profiler makes later Dispose calls do nothing, so a sample is never recorded
      // twice.
      this.profiler = null;
    }
  }
}
