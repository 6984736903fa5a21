namespace Ellemex.Framework.SmmContracts
{
    /// <summary>
    /// The predefined property keys; a member with a <see cref="MetadataIdMappingAttribute"/> maps to its legacy id.
    /// </summary>
    public enum PredefinedPropertyKey
    {
        Unknown = 0,
        UnknownProperty = Unknown,
        ArtworkUrl,
        FilterKey,
        UserData,
    }
}
