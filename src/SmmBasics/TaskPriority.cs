namespace Ellemex.Framework.SmmBasics
{
    /// <summary>
    /// Task priorities with explicit values from 0 to 17; Invalid is zero and so the default.
    /// </summary>
    public enum TaskPriority
    {
        Invalid = 0,
        ApplicationIdle = 1,
        UserTagParsing = 2,
        FolderTagParsing = 3,
        FaceDetection = 4,
        FaceIdentification = 5,
        FaceUpgrade = 6,
        ThumbnailExtraction = 7,
        ThumbnailUpgrade = 8,
        BackgroundScanning = 9,
        BackgroundDeleting = 10,
        FolderWatching = 11,
        BlockBelowSmmSynchronize = 12,
        SmmSynchronize = 13,
        Import = 14,
        ForceFaceDetection = 15,
        Render = 16,
        Foreground = 17,
        /// <summary>
        /// Shares value 17 with Foreground, so the two compare equal and ToString of 17 may give
        /// either name.
        /// </summary>
        Highest = 17,
    }
}
