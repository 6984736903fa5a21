namespace Ellemex.Framework.SmmContracts
{
    /// <summary>
    /// The objects kept in the shared data store, one file each.
    /// </summary>
    public enum SharedObjectId
    {
        /// <summary>
        /// Numbered from 0 in this order, so RecentFiles is also the default value.
        /// </summary>
        RecentFiles,
        IndexedFolderSettingsConsumer,
        IndexedFolderSettingsAdvancedHobbyist
    }
}
