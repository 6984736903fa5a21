/*
 * Represents a file or directory on a local volume as two strings: a volume root and a
 * slash-separated path on that volume. It compares, locates and checks such paths. The volume
 * descriptor and the URI are built lazily from those two strings and cached in fields. The first
 * CompareTo call rewrites the path, root, URI and descriptor from a MediaPath built on the local
 * path, so later ToString, FindUri and Volume results show that rewritten form. Existence and
 * timestamp queries go straight to System.IO using the root and path joined together.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ellemex.Framework.SmmBasics.Helper;
using Ellemex.Framework.SmmContracts;

namespace Ellemex.Framework.SmmBasics
{
    /// <summary>
    ///     A media path for a fixed disk. Path normalization for that volume is done via normal Windows operating system means
    ///     and is therefore much faster and able to interact with the system (like mounted volumes).
    /// </summary>
    public sealed class FixedDiskMediaPath : IMediaPath
    {
        // -----------------------------------------------------------------------------------

        #region private fields

        private VolumeDescriptor volumeDescriptor;
        /// <summary>
        /// Cached result of FindUri; CompareTo replaces it during normalization.
        /// </summary>
        private Uri uri;
        private string pathToVolume;
        /// <summary>
        /// Set by the first CompareTo so that normalization runs only once per instance.
        /// </summary>
        private bool isNormalized;
        #endregion

        // -----------------------------------------------------------------------------------

        #region public methods

        public FixedDiskMediaPath(string normalizedPathToVolume, string normalizedPathOnWindowsHardDrive,
            bool isDirectory = false, IPropertyKey propertyKey = null)
        {
            // Only the path on the volume is checked; a null volume root is accepted and shows as
            // "???" in ToString.
            if (normalizedPathOnWindowsHardDrive == null)
                throw new ArgumentNullException("normalizedPathOnWindowsHardDrive");

            IsDirectory = isDirectory;
            PathOnVolume = normalizedPathOnWindowsHardDrive;
            pathToVolume = normalizedPathToVolume;
            PropertyKey = propertyKey;
        }

        #endregion

        // -----------------------------------------------------------------------------------

        #region IMediaPath Members

        public IPropertyKey PropertyKey { get; private set; }

        public IVolumeDescriptor Volume
        {
            get 
            {
                // Resolved from the root string on first access; if FromDriveName returns null,
                // the lookup runs again on every access.
                if (volumeDescriptor == null)
                {
                    volumeDescriptor = VolumeDescriptor.FromDriveName(pathToVolume);
                }
                return volumeDescriptor;
            }
        }

        public string DirectoryName
        {
            get
            {
                // Takes everything before the last slash: "/a/b.txt" has its last slash at index
                // 2, giving "/a"; for "/b.txt" the prefix is empty and becomes the root "/".
                var separatorPos = PathOnVolume.LastIndexOf("/", StringComparison.Ordinal);
                var path = PathOnVolume.Substring(0, separatorPos);
                if (String.IsNullOrEmpty(path))
                {
                    path = "/";
                }
                return path;
            }
        }

        public string BaseName
        {
            get
            {
                var separatorPos = PathOnVolume.LastIndexOf("/", StringComparison.Ordinal);
                // Everything after the last slash, so "/a/b.txt" gives "b.txt" and a path ending
                // in a slash gives an empty string.
                return PathOnVolume.Substring(separatorPos+1);
            }
        }

        public bool IsDirectory { get; private set; }

        public string PathOnVolume { get; private set; }

        public MatchingScore CompareTo(IMediaPath other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            // Normalizes this instance in place before comparing; other is compared as it stands.
            if (!isNormalized)
            {
                var path = new MediaPath(FindUri().LocalPath, IsDirectory);
                PathOnVolume = path.PathOnVolume;
                pathToVolume = path.FindPathToVolume();
                uri = path.FindUri();
                volumeDescriptor = (VolumeDescriptor) path.Volume;
                isNormalized = true;
            }
            // Paths are compared ordinally ignoring case, then the directory flag is compared;
            // only pairs equal in both reach the volume comparison, whose score is returned.
            if (!PathOnVolume.Equals(
                other.PathOnVolume, StringComparison.OrdinalIgnoreCase))
            {
                return MatchingScore.Mismatch;
            }

            if (other.IsDirectory != IsDirectory)
            {
                return MatchingScore.Mismatch;
            }

            return Volume.CompareTo(other.Volume);
        }

        public void Append(string relativePathOnVolume, bool isDirectory)
        {
            throw new NotImplementedException("Can't append to a TempMediaPath.");
        }

        public override int GetHashCode()
        {
            return PathOnVolume.GetHashCode();
        }

        public override string ToString()
        {
            var ret = FindPathToVolume();
            if (String.IsNullOrEmpty(ret))
            {
                ret = "???";
            }
            ret += PathOnVolume;
            return ret;
        }

        public string FindPathToVolume()
        {
            return pathToVolume;
        }

        public bool IsAncestorOf(IMediaPath child)
        {
            if (child == null)
                throw new ArgumentNullException("child");

            return FileHelperEx.IsAncestorPath(PathOnVolume, child.PathOnVolume);
        }
        #endregion

        public Uri FindUri()
        {
            if (uri == null)
            {
                // Joins root and path as plain strings, parses the result once and caches it.
                uri = new Uri(pathToVolume + PathOnVolume);
            }

            return uri;
        }

        public Uri FindUriRealFileName()
        {
            Uri result = null;

            var nmdsPath = FindPathToVolume();

            // Returns null when there is no volume root; otherwise a URI is returned even if
            // nothing exists at that location.
            if (String.IsNullOrEmpty(nmdsPath) == false)
            {
                var uriAsString = nmdsPath + PathOnVolume;
                result = new Uri(uriAsString);

                if ((IsDirectory ? Directory.Exists(result.LocalPath) : File.Exists(result.LocalPath)))
                {
                    var directory = new DirectoryInfo(Path.GetDirectoryName(result.LocalPath));
                    // Lists the files in the parent directory whose names match the entry's name.
                    var fileInDirectory = directory.GetFiles(Path.GetFileName(result.LocalPath));

                    // With exactly one hit, the text after the last slash is replaced by the name
                    // as stored on disk, e.g. ".../docs/readme.TXT" becomes ".../docs/README.txt"
                    // when that is the file's actual name; otherwise the string is kept unchanged.
                    if (fileInDirectory.Length == 1)
                    {
                        var realFileName = fileInDirectory[0].Name;
                        var index = uriAsString.LastIndexOf('/');
                        uriAsString = uriAsString.Substring(0, index + 1) + realFileName;

                    }
                    result = new Uri(uriAsString);
                }
            }

            return result;
        }

        /// <summary>
        /// Tests if the file or directory does exist before a command is executed.
        /// </summary>
        /// <returns>True if it does exist</returns>
        public bool IsExisting()
        {
            // Tests the raw joined root and path rather than the URI's local path.
            return (IsDirectory ? Directory.Exists(pathToVolume + PathOnVolume) : File.Exists(pathToVolume + PathOnVolume));
        }

        /// <summary>
        /// Tests if the underlying source exists and then returns the last write time.
        /// </summary>
        /// <returns>Last write time on success or DateTime.MinValue otherwise.</returns>
        public DateTime TryGetLastWriteTimeUtc()
        {
            var result = DateTime.MinValue;

            // Returns DateTime.MinValue when the entry is missing or the time is out of range;
            // other exceptions propagate.
            if (IsExisting())
            {
                try
                {
                    result = IsDirectory ? Directory.GetLastWriteTimeUtc(FindUri().LocalPath) : File.GetLastWriteTimeUtc(FindUri().LocalPath);
                }
                catch (ArgumentOutOfRangeException e)
                {
                    Debug.WriteLine(e);
                }
            }

            return result;
        }

        /// <summary>
        ///     Check if the given paths matches each other.
        /// </summary>
        /// <param name="other">The other media path to check with.</param>
        /// <returns>True if the paths match.</returns>
        public bool Matches(IMediaPath other)
        {
            // Any score at or above MatchingVolumeDescriptor counts as a match; this goes through
            // CompareTo, so it also normalizes this instance in place.
            return CompareTo(other) >= MatchingScore.MatchingVolumeDescriptor;
        }
    }
}
