namespace Ellemex.Framework.SmmContracts
{
    /// <summary>
    /// How well two volumes or media paths match; a higher value is a better match.
    /// </summary>
    public enum MatchingScore
    {
        NoMatch = 0,
        /// <summary>
        /// An alias with the same value as NoMatch, so the two cannot be told apart at run time.
        /// </summary>
        Mismatch = NoMatch,
        Tolerated = 1,
        TwoValueChecked = 2,
        MatchingVolumeDescriptor = 3,
        Exact = 4
    }
}
