namespace Ellemex.Framework.SmmBasics
{
    #region Internal static class StreamOnlyProperties

    /// <summary>
    /// The list of metadata IDs for properties that are only
    /// available through stream based retrieval.
    /// </summary>
    internal static class StreamOnlyProperties
    {
        #region Internal Methods

        /// <summary>
        /// Gets the list of metadata IDs for properties that are only available through stream based retrieval.
        /// </summary>
        /// <returns>The list of metadata IDs</returns>
        public static string[] Get()
        {
            // A new array is built on every call, so a caller may sort or alter its copy without
            // affecting later callers. Entries are complete IDs, all under the "NMDS.MetaData."
            // prefix.
            return new[]
            {
                // Common properties
                "NMDS.MetaData.AspectRatio",
                "NMDS.MetaData.CodecVersionInfo",
                "NMDS.MetaData.ColorDepth",
                "NMDS.MetaData.FormatTag",
                "NMDS.MetaData.FourCC",
                "NMDS.MetaData.FrameRate",
                "NMDS.MetaData.Interlaced",
                "NMDS.MetaData.MinBitRate",
                "NMDS.MetaData.NumberOfChannels",
                "NMDS.MetaData.NumberOfIndexedColorsUsed",
                "NMDS.MetaData.OriginalStreamNumber",
                "NMDS.MetaData.Resolution",
                "NMDS.MetaData.SampleSize",
                "NMDS.MetaData.SamplingRate",
                "NMDS.MetaData.StreamFormat",
                "NMDS.MetaData.StreamNumber",
                "NMDS.MetaData.StreamType"
            };
        }

        #endregion
    }

    #endregion
}
