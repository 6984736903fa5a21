/*
 * Wraps one COM volume-id path mapper, created when the class initializes. It looks up volume
 * properties and paths for URIs, finds the best available volume for a descriptor, compares
 * descriptors and translates volume URIs into file URIs. COM failures are wrapped in
 * VolumeIdPathMapperException, except that an unavailable RPC server during a volume search yields
 * an empty result. Scores are read from NMDS_VOLUME_MATCHING_INFO.iScore, which is seeded with
 * -999 before use.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using Ellemex.Framework.Toolkit;
using Ellemex.Framework.SmmContracts;
using NMCoFoundationLib;
using NMDataServicesLib;

namespace Ellemex.Framework.SmmBasics
{
    /// <summary>
    /// Carries the three outputs of GetVolumeAndPathInfoForUri; PathOnVolume stays URL-escaped.
    /// </summary>
    internal struct VolumePathInfo
    {
        public INMCFStringStringDictionary VolumeInfo;
        public string PathToVolume;
        public string PathOnVolume;
        public string PathOnVolumeUnescaped
        {
            get
            {
                // Decodes percent escapes, e.g. "a%20b%23c" becomes "a b#c".
                return Uri.UnescapeDataString(PathOnVolume);
            }
        }
    }

    /// <summary>
    ///     Wrapper class for special cases around the volume handling.
    /// </summary>
    public static class VolumeIdPathMapper
    {
        #region class variables

        private const int NmdsRpcServerUnavailable = unchecked((int)0x80040200);

        /// <summary>
        /// If CreateInstance throws, the exception surfaces as TypeInitializationException on first
        /// use, and later uses of the class fail the same way.
        /// </summary>
        private static INMDSVolumeIdPathMapper instance = CreateInstance();
        #endregion

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters",
             MessageId = "Ellemex.Framework.SmmBasics.SMMTrace.TraceInformation(System.String)")]
        private static INMDSVolumeIdPathMapper CreateInstance()
        {
            UriAccessFactory.Initialize();

            try
            {
                return new NMDSVolumeIdPathMapperClass();
            }
            catch (Exception ex)
            {
                // A failure is logged and rethrown, not turned into a null instance.
                Logger.Error("NMDSVolumeIdPathMapperClass creation failed!\n" + ex);
                throw;
            }
        }

        #region public methods

        public static string FindPathToVolume(INMCFConstStringStringDictionary volumeDescriptor)
        {
            // Picks the candidate with the highest score. With scores 10, 30 and 30 the first 30
            // wins, because only a strictly greater score replaces the best. No candidates, or
            // none above -999, give an empty string.
            var foundList = FindMatchingAvailableVolumes(volumeDescriptor);
            var bestPath = "";
            // Default would be highest in enumeration, but actually it should be equal -999.
            var bestMatchingInfo = new NMDS_VOLUME_MATCHING_INFO {iScore = -999};
            uint foundCount;
            foundList.GetCount(out foundCount);
            for (uint i = 0; i < foundCount; ++i)
            {
                NMDSFoundVolumeInfo volumeInfo;
                foundList.GetVolumeInfo(i, out volumeInfo);

                string tempPath = "";
                var tempMatchingInfo = new NMDS_VOLUME_MATCHING_INFO();
                volumeInfo.GetData(ref tempPath, ref tempMatchingInfo);

                if (tempMatchingInfo.iScore > bestMatchingInfo.iScore)
                {
                    bestPath = tempPath;
                    bestMatchingInfo = tempMatchingInfo;
                }
            }

            return bestPath;
        }

        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "vd")]
        public static NMDSFoundVolumeInfoList FindMatchingAvailableVolumes(INMCFConstStringStringDictionary vd)
        {
            if (vd == null)
                throw new ArgumentNullException("vd");

            // This list is replaced through the out argument when the call succeeds.
            NMDSFoundVolumeInfoList foundList = new NMDSFoundVolumeInfoListClass();
            try
            {
                instance.FindMatchingAvailableVolumes(
                    vd,
                    out foundList);
            }
            catch (Exception ex)
            {
                if (ExceptionExtensions.IsComException(ex))
                {
                    var comException = (ex as COMException);
                    if (comException != null)
                    {
                        //special handling for network -> host not found
                        //nmdsRpcServerUnavaiable -  can be a reason that the network location is not reachable at the moment or the drive is not mounted or the Ellemex service is not running on some remote host
                        //nmdsUriVolumeUnavailable  - the ellemex service is running but the current volume is not accessable (not mounted or removed
                        if (comException.ErrorCode == NmdsRpcServerUnavailable)
                        {
                            Logger.Error(comException);
                            return new NMDSFoundVolumeInfoListClass();
                        }
                    }
                    throw new VolumeIdPathMapperException("FindMatchingAvailableVolumes", ex);
                }
                throw;
            }
            return foundList;
        }

        public static string GetRootPath(Uri volumeUri)
        {
            // Returns the mapper's path to the volume root; errors from GetVolumeAndPathInfo
            // propagate.
            return GetVolumeAndPathInfo(volumeUri).PathToVolume;
        }
        #endregion

        internal static INMCFStringStringDictionary GetVolumeInfo(Uri volumeUri)
        {
            return GetVolumeAndPathInfo(volumeUri).VolumeInfo;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters",
             MessageId = "Ellemex.Framework.SmmBasics.SMMTrace.TraceInformation(System.String)")]
        internal static VolumePathInfo GetVolumeAndPathInfo(Uri volumeUri)
        {
            if (volumeUri == null)
                throw new ArgumentNullException("volumeUri");

            var result = new VolumePathInfo();
            var pathOnVolume = string.Empty;
            try
            {
                instance.GetVolumeAndPathInfoForUri(
                    volumeUri.AbsoluteUri,
                    0,//NMDS_VOLUME_CONFIGURATION_OPTION.NMDS_VOLUME_CONFIG_OPT_NONE,
                    out result.VolumeInfo,
                    ref result.PathToVolume,
                    ref pathOnVolume);
            }
            catch (Exception ex)
            {
				// Only exceptions that IsIORelatedException accepts are wrapped in
				// VolumeIdPathMapperException; all others, including COM errors it doesn't accept,
				// are rethrown unchanged.
				if (ExceptionExtensions.IsIORelatedException(ex))
                {
                    if (ExceptionExtensions.IsComException(ex) || ExceptionExtensions.IsIORelatedException(ex))
                    {
                        throw new VolumeIdPathMapperException("GetVolumeAndPathInfoForUri", ex);
                    }
                }
                throw;
            }
            // The path is copied in only after a successful call and stays escaped, as the mapper
            // returned it.
            result.PathOnVolume = pathOnVolume;

            return result;
        }

        /// <summary>
        /// Calls NMDS to translate the given volume uri into a file path.
        /// </summary>
        /// <param name="volumeUri">The volume URI. Example:
        /// "tray://urn:uuid:62dfbc73-e53f-4219-9fb7-561dffa4ece4/NMDev%23%232%7Cscsi%23cdrom%23NECN3511A%23L330%2F/track001.bin"
        /// Note that the file name shoudl be urlencoded (space-->"%20", # -->"%23" etc)
        /// </param>
        /// <returns>Returns the translated Uri in case of success, otherwise null</returns>
        public static Uri TranslateToFileUri(Uri volumeUri)
		{
            try
            {
                var volumePathInfo = GetVolumeAndPathInfo(volumeUri);
                // The root path is read from the volume info and upper-cased with the current
                // culture; a null volume info or a null value leaves rootPath null, which gives a
                // null result.
                var rootPath = volumePathInfo.VolumeInfo?.GetValue("NMDS.Vid.RootPath")?.ToUpper(CultureInfo.CurrentCulture);

                // The escaped path is decoded and then resolved as a relative URI against the
                // root, so "a%20b.txt" is combined as "a b.txt".
                if (!String.IsNullOrEmpty(rootPath))
                {
                    // the file path is returned urlencoded, so we undo that
                    return new Uri(new Uri(rootPath), new Uri(volumePathInfo.PathOnVolumeUnescaped, UriKind.Relative));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Every failure is logged. COM errors, UriFormatException and
                // VolumeIdPathMapperException give null; others are rethrown, including
                // ArgumentNullException for a null volumeUri.
                if (!ex.IsComException() && !(ex is UriFormatException) && !(ex is VolumeIdPathMapperException))
                {
                    throw;
                }
            }

            return null;
        }
		
        public static MatchingScore CompareVolumeDescriptors(INMCFConstStringStringDictionary left,
                                                             INMCFConstStringStringDictionary right)
        {
            if (left == null)
                throw new ArgumentNullException("left");
            if (right == null)
                throw new ArgumentNullException("right");

            var matchingInfo = new NMDS_VOLUME_MATCHING_INFO();
            // The mapper receives this by reference; if it doesn't write iScore, the -999 seed is
            // what gets cast to MatchingScore and returned.
            matchingInfo.iScore = -999;

            try
            {
                instance.CompareVolumeDescriptors(left, right, ref matchingInfo);
            }
            catch (Exception ex)
            {
                // COM errors are wrapped in VolumeIdPathMapperException; anything else is
                // rethrown.
                if (ExceptionExtensions.IsComException(ex))
                {
                    throw new VolumeIdPathMapperException("CompareVolumeDescriptor", ex);
                }
                throw;
            }
            return ((MatchingScore) matchingInfo.iScore);
        }
    }
}
