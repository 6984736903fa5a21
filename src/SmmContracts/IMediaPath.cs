/*
 * Describes a location as a volume plus a path on that volume, so it can be graded against another
 * path with CompareTo or Matches and resolved to a current mount point or URI by the Find methods.
 */
using System;
using System.Runtime.InteropServices;

namespace Ellemex.Framework.SmmContracts
{
    /// <summary>
    /// A path on a volume, independent of where the volume is mounted.
    /// </summary>
    [Guid("E6D9A3C2-1B5F-4A87-9D26-4C8E0B3F1A55"), ComVisible(true)]
    public interface IMediaPath
    {
        IVolumeDescriptor Volume { get; }
        string DirectoryName { get; }
        string BaseName { get; }
        bool IsDirectory { get; }
        string PathOnVolume { get; }
        MatchingScore CompareTo(IMediaPath other);
        bool Matches(IMediaPath other);
        /// <summary>
        /// Returns nothing, so any extension acts on this object itself.
        /// </summary>
        void Append(string relativePathOnVolume, bool isDirectory);
        string FindPathToVolume();
        bool IsAncestorOf(IMediaPath child);
        Uri FindUri();
        Uri FindUriRealFileName();
        bool IsExisting();
        DateTime TryGetLastWriteTimeUtc();
    }
}
