namespace Ellemex.Framework.SmmBasics
    {
        /// <summary>
        /// Facility to obtain profiling data
        /// </summary>
        public interface IProfiler
        /// <summary>
        /// Tick count ( elapsed time ) since profiler started
        /// </summary>
            {

                /// <summary>
                /// Read this at the start of a section as startTicks and again at its end; the
                /// difference is sampleTicks for AddSample.
                /// </summary>
                long Ticks { get; }



        /// <summary>
        /// Since this does not maintain state, callers are responsible for measuring and passing
        /// elapsed time in ticks for a section 
        /// </summary>
        /// <param name="name">arbitrary name for the section being measured</param>
        /// <param name="startTicks">ticks at the start of the section </param>
        /// <param name="sampleTicks">elapsed time</param>
                void AddSample(string name, long startTicks, long sampleTicks);

            }
    }
