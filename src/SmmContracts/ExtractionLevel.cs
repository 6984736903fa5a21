namespace Ellemex.Framework.SmmContracts
{
    /// <summary>
    /// How thoroughly a property is extracted from a media object.
    /// </summary>
    public enum ExtractionLevel
    {
        /// <summary>
        /// 0, the default; the mapping attribute uses it when no level is given.
        /// </summary>
        Unknown,
        Fast,
        Thorough
    }
}
