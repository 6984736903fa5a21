/*
 * Outcomes of a metadata comparison: an exact match, a null case, or the part that differs.
 */
namespace Ellemex.Framework.SmmBasics
{
    public enum MetadataMatch
    {
        /// <summary>
        /// Value zero, so this is the enum's default.
        /// </summary>
        NullMetadata,
        ExactlyMatch,
        NullContainer,
        StreamCountDontMatch,
        VersionDontMatch,
        PropertyCountDontMatch,
        PropertyKeyDontMatch,
        PropertyTypeDontMatch,
        PropertyDontMatch,
        PropertySourceDontMatch,
        ExtractionInfoDontMatch,
        DatabaseInfoDontMatch,
    }
}
