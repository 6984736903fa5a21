namespace Ellemex.Framework.SmmContracts.MediaLibrary
{
    /// <summary>
    /// The kind of a media item.
    /// </summary>
    public enum MediaKind
    {
        /// <summary>
        /// 0, so an unset field reads as None.
        /// </summary>
        None,
        Image,
        Video,
        Audio
    }
}
