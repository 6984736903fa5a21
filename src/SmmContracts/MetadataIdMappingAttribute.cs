using System;

namespace Ellemex.Framework.SmmContracts
{
    /// <summary>
    /// Maps a property key to its legacy metadata id and the level at which it is extracted.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class MetadataIdMappingAttribute : Attribute
    {
        /// <summary>
        /// legacyId is not checked, so null is stored as it is. The level defaults to Unknown,
        /// which every ExtendedPropertyKey mapping uses.
        /// </summary>
        public MetadataIdMappingAttribute(string legacyId, ExtractionLevel extractionLevel = ExtractionLevel.Unknown)
        {
            this.LegacyId = legacyId;
            this.ExtractionLevel = extractionLevel;
        }

        public string LegacyId { get; private set; }

        public ExtractionLevel ExtractionLevel { get; private set; }
    }
}
