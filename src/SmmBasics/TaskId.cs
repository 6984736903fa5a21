/*
 * Names task kinds; members take implicit values from zero, so Unknown is the default and
 * inserting a member renumbers those after it.
 */
namespace Ellemex.Framework.SmmBasics
{
    public enum TaskId
    {
        Unknown,
        Cleanup,
        DeleteEntries,
        DeleteFolder,
        DeleteSmallFiles,
        FileScanner,
        RenameEntries,
        RestThumbnailState,
        Scanning,
        SmmSync,
        ThumbnailExtraction,
        TransientThumbnail,
        UpdateFiles,
        Update,
        WriteBackMetadata,
        ThumbnailUpgrade,
        Dummy1,
        Dummy2,
        Dummy3
    }
}
