namespace Ellemex.Framework.SmmContracts
{
    /// <summary>
    /// The extended property keys, stored by name; a member with a <see cref="MetadataIdMappingAttribute"/> maps to its legacy id.
    /// </summary>
    public enum ExtendedPropertyKey
    {
        Unknown = 0,
    }
}
