using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using Ellemex.Framework.Toolkit.IO;


namespace Ellemex.Framework.SmmBasics.Helper
{
	/// <summary>Profiles code block inside a provided delegate.</summary>
	public class ThresholdProfiler : IProfiler
	{
		/// <summary>Creates a profiling sample block.</summary>
		public IDisposable CreateSample(string sampleName)
		{
			return new ProfileSample(this, sampleName);
		}

		/// <summary>Creates a default profiling sample block.</summary>
		public IDisposable CreateSample()
		{
			// The sample is named after this profiler.
			return new ProfileSample(this, myname);
		}

		/// <summary>Initializes a new instance of the <see cref="ThresholdProfiler" /> class.</summary>
		/// <param name="name">The name of this profile instance</param>
		/// <param name="thresholdInMilliseconds">The threshold in ms</param>
		public ThresholdProfiler(string name, int thresholdInMilliseconds)
		{
			// A threshold of 0 lets every sample with a positive duration pass the check in
			// AddSample.
			this.thresholdInMilliseconds = thresholdInMilliseconds;
			// int times long yields a long, so large values do not overflow int. At 10,000 ticks
			// per millisecond, 50 ms gives 500,000.
			thresholdInTicks = thresholdInMilliseconds * TimeSpan.TicksPerMillisecond;
			// The stopwatch runs from construction, and Ticks reports time elapsed since then.
			stopwatch = Stopwatch.StartNew();
			this.myname = name;
			regexToIgnore = FileHelper.Glob2Regex("{ProfileSample.*,LibraryAdapter.*,ThresholdProfiler.*,Application.*,ExecutionContext.*,Dispatcher.*,HwndSubclass.*,}", RegexOptions.IgnoreCase);
		}

		/// <summary>
		/// Returns the current number of ticks in the timer's time series.
		/// </summary>
		/// <value>The number of ticks.</value>
		public long Ticks
		{
			get { return this.stopwatch.ElapsedTicks; }
		}

		/// <summary>Adds a profile sample to the profiler.</summary>
		/// <param name="name">The name of the profile sample.</param>
		/// <param name="startTicks">The start ticks.</param>
		/// <param name="sampleTicks">The sample ticks.</param>
		public void AddSample(string name, long startTicks, long sampleTicks)
		{
			// Only samples strictly longer than the threshold pass, and a sample equal to it does
			// not.
			if (sampleTicks > this.thresholdInTicks)
			{
				// Integer division truncates, so 15,999 ticks gives 1 ms.
				var str = (sampleTicks / TimeSpan.TicksPerMillisecond).DebugString();
			}
		}

		private long thresholdInTicks;
		private Stopwatch stopwatch;
		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "Used in debug build.")]
		private Regex regexToIgnore = null;
		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "Easier debugging.")]
		private int thresholdInMilliseconds = 0;
		private String myname;
	}
}
