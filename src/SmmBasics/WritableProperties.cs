/*
 * Supplies the legacy metadata IDs that PropertyKeyFactory.WritableProperties turns into property
 * keys. On first access, that property calls Get(), appends "0" to each ID ending in '.', and
 * resolves each one through PropertyKeyFactory.CreateFromLegacyId. It caches the resulting
 * HashSet, so Get() is read only once per process unless that first resolution throws. The IDs are
 * the only state here, and this class keeps nothing between calls.
 */
namespace Ellemex.Framework.SmmBasics
{
    #region Internal static class WritableProperties

    /// <summary>
    /// The list of metadata IDs of writable properties.
    /// </summary>
    internal static class WritableProperties
    {
        #region Internal Methods

        /// <summary>
        /// Gets the list of metadata IDs of the writable properties.
        /// </summary>
        /// <returns>The list of metadata IDs</returns>
        public static string[] Get()
        {
            // A new array is built on each call, so a caller can change its copy without affecting
            // others; order and repeats have no effect because the consumer collects into a
            // HashSet. An entry ending in '.' names an indexed family:
            // "NMDS.MetaData.CoverArtFrontImage." is looked up as
            // "NMDS.MetaData.CoverArtFrontImage.0". Every entry, after that suffix, must be a key
            // of reverseLookup. If a legacy ID has several candidates, it resolves only when one
            // of them has ExtractionLevel.Unknown. Otherwise CreateFromLegacyId throws
            // SmmException, WritableProperties stays uncached, and the next access tries again.
            return new[]
                       {
                           // Universally writable properties
                           "NMDS.MetaData.Creator",
                           "NMDS.MetaData.Title",

                           // Audio properties
                           "NMDS.MetaData.Album",
                           "NMDS.MetaData.AlbumArtist",
                           "NMDS.MetaData.DiscNumber",
                           "NMDS.MetaData.Genre",
                           "NMDS.MetaData.Comment",
                           "NMDS.MetaData.Composer",
                           "NMDS.MetaData.Director",
                           "NMDS.MetaData.GracenoteFileID",
                           "NMDS.MetaData.GracenoteExtData",
                           "NMDS.MetaData.TrackNumber",
                           "NMDS.MetaData.ProductionYear",
                           "NMDS.MetaData.ReplayGainTrackGain",
                           "NMDS.MetaData.ReplayGainTrackPeak",
                           "NMDS.MetaData.ReplayGainAlbumGain",
                           "NMDS.MetaData.ReplayGainAlbumPeak",

                           // Coverart
                           "NMDS.MetaData.CoverArtFrontMimeType.",
                           "NMDS.MetaData.CoverArtFrontImage.",
                           "NMDS.MetaData.CoverArtFrontDescription.",

                           "NMDS.MetaData.CoverArtBackMimeType.",
                           "NMDS.MetaData.CoverArtBackImage.",
                           "NMDS.MetaData.CoverArtBackDescription.",

                           "NMDS.MetaData.CoverArtBookletMimeType.",
                           "NMDS.MetaData.CoverArtBookletImage.",
                           "NMDS.MetaData.CoverArtBookletDescription.",

                           "NMDS.MetaData.CoverArtOtherMimeType.",
                           "NMDS.MetaData.CoverArtOtherImage.",
                           "NMDS.MetaData.CoverArtOtherDescription.",

                           // Photo
                           "NMDS.MetaData.Exif.ThumbnailFile",
                           "NMDS.MetaData.Exif.GPSLatitudeRef",
                           "NMDS.MetaData.Exif.GPSLatitude",
                           "NMDS.MetaData.Exif.GPSLongitudeRef",
                           "NMDS.MetaData.Exif.GPSLongitude",
                           "NMDS.MetaData.Exif.DateTimeOriginal",

                           // Video
                           "NMDS.MetaData.SubTitle",
                           "NMDS.MetaData.NumberOfTracks",
                           "NMDS.UserData.Rating",
                           "NMDS.MetaData.Summary",
                           "NMDS.MetaData.Subject",
                           "NMDS.MetaData.Producer",
                           "NMDS.MetaData.OfficialWWW",
                           "NMDS.MetaData.Studio",
                           "NMDS.MetaData.ReleaseDate",

                           // Dictionary
                           "NMDS.UserData.HeadwordList",

                           // Google PhotoSphere
                           "NMDS.MetaData.GPano.ProjectionType",
                           "NMDS.MetaData.GPano.CroppedAreaImageWidthPixels",
                           "NMDS.MetaData.GPano.CroppedAreaImageHeightPixels",
                           "NMDS.MetaData.GPano.FullPanoWidthPixels",
                           "NMDS.MetaData.GPano.FullPanoHeightPixels",
                           "NMDS.MetaData.GPano.CroppedAreaLeftPixels",
                           "NMDS.MetaData.GPano.CroppedAreaTopPixels"
                       };
        }
        #endregion
    }

    #endregion
}
