namespace Ellemex.Framework.SmmContracts
{
    /// <summary>
    /// The extended property keys, stored by name; a member with a <see cref="MetadataIdMappingAttribute"/> maps to its legacy id.
    /// </summary>
    public enum ExtendedPropertyKey
    {
        /// <summary>
        /// Members after Unknown number from 1 in declaration order, so inserting one renumbers
        /// those after it.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// No level is given, so each mapping has ExtractionLevel.Unknown.
        /// </summary>
        [MetadataIdMapping("NMDS.MetaData.GPano.ProjectionType")]
        GPanoProjectionType,
        [MetadataIdMapping("NMDS.MetaData.GPano.CroppedAreaImageWidthPixels")]
        GPanoCroppedAreaImageWidthPixels,
        [MetadataIdMapping("NMDS.MetaData.GPano.CroppedAreaImageHeightPixels")]
        GPanoCroppedAreaImageHeightPixels,
        [MetadataIdMapping("NMDS.MetaData.GPano.FullPanoWidthPixels")]
        GPanoFullPanoWidthPixels,
        [MetadataIdMapping("NMDS.MetaData.GPano.FullPanoHeightPixels")]
        GPanoFullPanoHeightPixels,
        [MetadataIdMapping("NMDS.MetaData.GPano.CroppedAreaLeftPixels")]
        GPanoCroppedAreaLeftPixels,
        [MetadataIdMapping("NMDS.MetaData.GPano.CroppedAreaTopPixels")]
        GPanoCroppedAreaTopPixels,
    }
}
