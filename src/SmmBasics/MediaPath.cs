/*
 * Represents a location as a volume descriptor plus a slash-separated, URI-escaped path on that
 * volume. It can be built from a volume and a relative path, from an absolute Windows path, or
 * from a URI that a cached mapper splits into volume and remainder. Every constructor normalizes
 * PathOnVolume to forward slashes with one leading '/', and DirectoryName, BaseName, Append and
 * the network comparison rely on that form. Full URIs are rebuilt on demand by prefixing the
 * volume's current path, so existence, timestamp and capitalization lookups give empty results
 * when no path to the volume is found. Local file URIs are checked through System.IO and all
 * others through the data-services URI access layer.
 */
using Ellemex.Framework.SmmBasics.Helper;
using Ellemex.Framework.SmmContracts;
using NMDataServicesLib;
using Ellemex.Framework.Toolkit.IO;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security;
using System.Text;

namespace Ellemex.Framework.SmmBasics
{
  public class MediaPath : IMediaPath
  {
    private VolumeDescriptor volumeDescriptor;
    /// <summary>
    /// Drive-type property value that marks a volume as remote; only when both sides carry it does
    /// TryToCompareNetworkPath compare root-based paths.
    /// </summary>
    private const string remoteDriveType = "drv_remote";

    /// <summary>
    /// The path must already be URI-safe, because it is validated before normalization; raw Windows
    /// text with spaces or backslashes is rejected here and should go through CreateFromWindowsPath
    /// instead.
    /// </summary>
    public MediaPath(IVolumeDescriptor volumeDescriptor, string pathOnVolume, bool isDirectory = false)
    {
      if (volumeDescriptor == null)
        throw new ArgumentNullException("volumeDescriptor");
      if (pathOnVolume == null)
        throw new ArgumentNullException("pathOnVolume");
      // Accepts only ASCII letters, digits and UriHelper's punctuation set, so a space has to
      // arrive escaped as "%20".
      if (!UriHelper.ContainsStringOnlyCharactersAllowedInUri(pathOnVolume))
        throw new ArgumentException("disallowed characters for uri", "pathOnVolume");
      this.volumeDescriptor = volumeDescriptor as VolumeDescriptor;
      this.PathOnVolume = pathOnVolume;
      this.IsDirectory = isDirectory;
      this.Normalize();
    }

    /// <summary>
    /// Turns an absolute Windows path into a URI first, and the URI constructor then splits it into
    /// a volume and a path on it; an invalid path raises MediaPathException.
    /// </summary>
    public MediaPath(string path, bool isDirectory = false)
      : this(UriFromWindowsPath(path), isDirectory)
    {
    }

    /// <summary>
    /// Normalizes and escapes raw Windows text before calling the validating constructor, so input
    /// such as "Music\my song.mp3" passes the character check as "/Music/my%20song.mp3".
    /// </summary>
    public static MediaPath CreateFromWindowsPath(IVolumeDescriptor volume, string pathOnVolume, bool isDirectory = false)
    {
      pathOnVolume = NormalizeWindowsPath(pathOnVolume, true);
      return new MediaPath(volume, pathOnVolume, isDirectory);
    }

    /// <summary>
    /// Normalization runs before escaping, so separators are already '/' when EscapeUriString sees
    /// them.
    /// </summary>
    public static string NormalizeWindowsPath(string pathOnVolume, bool withLeadingSlash)
    {
      pathOnVolume = MediaPath.NormalizePathOnVolume(pathOnVolume, withLeadingSlash);
      return MediaPath.EscapePath(pathOnVolume);
    }

    public static string EscapePath(string path)
    {
      // EscapeUriString leaves '#' as it is, so the next step escapes it by hand; for example, "a
      // b#1" becomes "a%20b#1" and then "a%20b%231".
      path = Uri.EscapeUriString(path);
      path = path.Replace("#", "%23");
      return path;
    }

    /// <summary>
    /// The mapper finds the volume that owns the URI and the length of that volume's URI prefix;
    /// the characters of AbsoluteUri after that prefix, such as "/Music/a.mp3", become
    /// PathOnVolume.
    /// </summary>
    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Ellemex.Framework.SmmBasics.SMMTrace.TraceInformation(System.String)")]
    public MediaPath(Uri uri, bool isDirectory = false)
    {
      if (uri == null)
        throw new ArgumentNullException("uri");
      try
      {
        this.IsDirectory = isDirectory;
        VolumePathInfo volumeAndPathInfo = CachedVolumeIdPathMapper.GetVolumeAndPathInfo(uri);
        this.PathOnVolume = uri.AbsoluteUri.Substring(volumeAndPathInfo.PathToVolume.Length);
        this.volumeDescriptor = new VolumeDescriptor(volumeAndPathInfo.VolumeInfo);
        this.Normalize();
      }
      catch (VolumeIdPathMapperException ex)
      {
        // Only mapper failures are wrapped, with the offending URI in the message; other
        // exceptions pass through unchanged.
        throw new MediaPathException("Can't create MediaPath object from path :'" + (uri != null ? uri.AbsoluteUri : null) + "'", ex);
      }
    }

    private void Normalize()
    {
      this.PathOnVolume = MediaPath.NormalizePathOnVolume(this.PathOnVolume, true);
    }

    /// <summary>
    /// After FileHelper.NormalizePath, backslashes become '/', and then exactly one leading slash
    /// is added or removed; with a leading slash, "" gives "/" and "a\b" gives "/a/b", and without
    /// one, "/a/b" gives "a/b".
    /// </summary>
    public static string NormalizePathOnVolume(string pathOnVolume, bool withLeadingSlash)
    {
      StringBuilder stringBuilder = new StringBuilder(FileHelper.NormalizePath(pathOnVolume));
      stringBuilder.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
      if (withLeadingSlash)
      {
        if (stringBuilder.Length == 0)
          return "/";
        if (stringBuilder[0] != Path.AltDirectorySeparatorChar)
          stringBuilder.Insert(0, Path.AltDirectorySeparatorChar);
      }
      else if (stringBuilder.Length > 0 && stringBuilder[0] == Path.AltDirectorySeparatorChar)
        stringBuilder.Remove(0, 1);
      pathOnVolume = stringBuilder.ToString();
      return pathOnVolume;
    }

    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Ellemex.Framework.SmmBasics.SMMTrace.TraceInformation(System.String)")]
    private static string NormalizePath(string path)
    {
      // Both UNC paths and long-path prefixes start with two backslashes; "\\?\UNC\server\share"
      // is rewritten to the plain UNC form "\\server\share".
      bool isAllowedLongDescriptor = path.StartsWith("\\\\", StringComparison.OrdinalIgnoreCase);
      if (isAllowedLongDescriptor && path.StartsWith("\\\\?\\UNC", StringComparison.OrdinalIgnoreCase))
        path = path.Replace("\\\\?\\UNC\\", "\\\\");
      StringBuilder stringBuilder = new StringBuilder(FileHelper.NormalizePath(path));
      // If normalization left only one leading backslash on a UNC path, a second one is put back
      // so the URI still names a network share.
      if (isAllowedLongDescriptor && stringBuilder.Length > 1 && stringBuilder[1] != '\\')
        stringBuilder.Insert(0, '\\');
      // A bare drive such as "C:" becomes "C:/" so the URI points at the drive root.
      if (stringBuilder.Length == 2 && stringBuilder[1] == ':')
        stringBuilder.Append("/");
      stringBuilder.Replace('\\', '/');
      return stringBuilder.ToString();
    }

    public IVolumeDescriptor Volume
    {
      get
      {
        return this.volumeDescriptor;
      }
    }

    /// <summary>
    /// Depends on the leading-slash invariant: "/a/b.mp3" gives "/a", and a top-level "/b.mp3"
    /// gives an empty string, which is turned into "/".
    /// </summary>
    public string DirectoryName
    {
      get
      {
        int separatorPos = this.PathOnVolume.LastIndexOf("/", StringComparison.Ordinal);
        string pathOnVolume = this.PathOnVolume.Substring(0, separatorPos);
        if (string.IsNullOrEmpty(pathOnVolume))
          pathOnVolume = "/";
        return pathOnVolume;
      }
    }

    /// <summary>
    /// Text after the last '/': "/a/b.mp3" gives "b.mp3", while "/" gives an empty string.
    /// </summary>
    public string BaseName
    {
      get
      {
        int separatorPos = this.PathOnVolume.LastIndexOf("/", StringComparison.Ordinal);
        return this.PathOnVolume.Substring(separatorPos + 1);
      }
    }

    public bool IsDirectory { get; private set; }

    public string PathOnVolume { get; private set; }

    /// <summary>
    /// A definite network verdict of NoMatch ends the comparison. When both remote roots agree
    /// (TwoValueChecked), differing PathOnVolume text is tolerated, but the directory flags must
    /// still agree, and the returned score always comes from the volume descriptor comparison.
    /// </summary>
    public MatchingScore CompareTo(IMediaPath other)
    {
      if (other == null)
        throw new ArgumentNullException("other");
      MatchingScore networkScore = this.TryToCompareNetworkPath(other);
      if (networkScore == MatchingScore.NoMatch)
        return networkScore;
      if (!this.PathOnVolume.Equals(other.PathOnVolume, StringComparison.OrdinalIgnoreCase) && networkScore != MatchingScore.TwoValueChecked)
        return MatchingScore.NoMatch;
      if (other.IsDirectory != this.IsDirectory)
        return MatchingScore.NoMatch;
      return this.volumeDescriptor.CompareTo(other.Volume);
    }

    /// <summary>
    /// Only a directory can be extended. The argument is joined as given, without the character
    /// check or normalization the constructors apply, so a leading '/' in it would double the
    /// separator; the flag is then set to describe the appended item.
    /// </summary>
    public void Append(string relativePathOnVolume, bool isDirectory)
    {
      if (!this.IsDirectory)
        throw new MediaPathException("Can't append to a file.");
      // Avoids a doubled separator at the root: "/" plus "a" gives "/a", and "/x" plus "a" gives
      // "/x/a".
      if (this.PathOnVolume != "/")
        this.PathOnVolume = this.PathOnVolume + "/" + relativePathOnVolume;
      else
        this.PathOnVolume += relativePathOnVolume;
      this.IsDirectory = isDirectory;
    }

    /// <summary>
    /// Only the path text is hashed; the volume and the directory flag play no part.
    /// </summary>
    public override int GetHashCode()
    {
      return this.PathOnVolume.GetHashCode();
    }

    public override string ToString()
    {
      string pathToVolume = this.FindPathToVolume();
      // "???" stands in when no current path to the volume is found, so the text stays readable.
      if (string.IsNullOrEmpty(pathToVolume))
        pathToVolume = "???";
      return pathToVolume + this.PathOnVolume;
    }

    public string FindPathToVolume()
    {
      return this.volumeDescriptor.FindPathToVolume();
    }

    public bool IsAncestorOf(IMediaPath child)
    {
      if (child == null)
        throw new ArgumentNullException("child");
      return FileHelperEx.IsAncestorPath(this.PathOnVolume, child.PathOnVolume);
    }

    /// <summary>
    /// Returns null when the volume has no current path, and callers such as IsExisting treat that
    /// as absent.
    /// </summary>
    public Uri FindUri()
    {
      Uri uri = null;
      string pathToVolume = this.FindPathToVolume();
      if (!string.IsNullOrEmpty(pathToVolume))
        uri = new Uri(pathToVolume + this.PathOnVolume);
      return uri;
    }

    /// <summary>
    /// Recurses up to the root, which is kept as given, and then asks each parent for the entry
    /// that matches the name, so every level takes the casing stored on disk; for example,
    /// "c:\music\ROCK" can become "c:\Music\Rock".
    /// </summary>
    private static string GetProperDirectoryCapitalization(DirectoryInfo dirInfo)
    {
      DirectoryInfo parent = dirInfo.Parent;
      if (parent == null)
        return dirInfo.FullName;
      return Path.Combine(MediaPath.GetProperDirectoryCapitalization(parent), parent.GetDirectories(dirInfo.Name)[0].Name);
    }

    /// <summary>
    /// An empty result means neither a file nor a directory exists there, and FindUriRealFileName
    /// then keeps its original URI.
    /// </summary>
    private static string GetProperPathCapitalization(string localPath)
    {
      if (File.Exists(localPath))
      {
        FileInfo fileInfo = new FileInfo(localPath);
        DirectoryInfo directory = fileInfo.Directory;
        return Path.Combine(MediaPath.GetProperDirectoryCapitalization(directory), directory.GetFiles(fileInfo.Name)[0].Name);
      }
      if (Directory.Exists(localPath))
        return MediaPath.GetProperDirectoryCapitalization(new DirectoryInfo(localPath));
      return string.Empty;
    }

    /// <summary>
    /// Like FindUri, but it prefers the name the storage actually uses: on-disk capitalization for
    /// local files, or the URI reported by the data source for others. A FileNotFoundException
    /// leaves the URI as built.
    /// </summary>
    public Uri FindUriRealFileName()
    {
      Uri url = null;
      string pathToVolume = this.FindPathToVolume();
      if (!string.IsNullOrEmpty(pathToVolume))
      {
        string path = pathToVolume + this.PathOnVolume;
        url = new Uri(path);
        if (url.IsFile)
        {
          path = MediaPath.GetProperPathCapitalization(url.LocalPath);
          if (!string.IsNullOrEmpty(path))
            url = new Uri(path);
        }
        else
        {
          bool found = false;
          string realUri = null;
          try
          {
            realUri = UriAccessFactory.OpenUriAs<INMDSDirEntrySourceInfo>(url).GetUri();
            found = true;
          }
          catch (FileNotFoundException)
          {
            found = false;
          }
          if (found && !string.IsNullOrEmpty(realUri))
            url = new Uri(realUri);
        }
      }
      return url;
    }

    /// <summary>
    /// Local paths are checked as a file or as a directory according to IsDirectory, so a directory
    /// behind a path marked as a file reports false.
    /// </summary>
    public virtual bool IsExisting()
    {
      Uri uri = this.FindUri();
      bool exists = false;
      if (uri != null)
      {
        if (uri.IsFile)
          exists = !this.IsDirectory ? File.Exists(uri.LocalPath) : Directory.Exists(uri.LocalPath);
        else
          exists = MediaPath.NonlocalIsExisting(uri);
      }
      return exists;
    }

    /// <summary>
    /// Starts from true; GetAttributes serves only as a probe, and a FileNotFoundException or a
    /// null accessor marks the item as missing, while other exceptions propagate.
    /// </summary>
    protected static bool NonlocalIsExisting(Uri itemUri)
    {
      bool exists = true;
      try
      {
        INMDSDirEntryBasicInfo basicInfo = UriAccessFactory.OpenUriAs<INMDSDirEntryBasicInfo>(itemUri);
        if (basicInfo == null)
          exists = false;
        else
          basicInfo.GetAttributes();
      }
      catch (FileNotFoundException)
      {
        exists = false;
      }
      return exists;
    }

    /// <summary>
    /// DateTime.MinValue is the "unknown" result for a missing item, an unresolvable volume or a
    /// time the API rejects as out of range.
    /// </summary>
    public virtual DateTime TryGetLastWriteTimeUtc()
    {
      DateTime lastWriteTime = DateTime.MinValue;
      Uri uri = this.FindUri();
      if (uri != null)
      {
        if (uri.IsFile)
        {
          if (this.IsExisting())
          {
            try
            {
              lastWriteTime = this.IsDirectory ? Directory.GetLastWriteTimeUtc(uri.LocalPath) : File.GetLastWriteTimeUtc(uri.LocalPath);
            }
            catch (ArgumentOutOfRangeException)
            {
            }
          }
        }
        else
          lastWriteTime = MediaPath.TryNonlocalGetLastWriteTimeUtc(uri);
      }
      return lastWriteTime;
    }

    protected static DateTime TryNonlocalGetLastWriteTimeUtc(Uri itemUri)
    {
      DateTime dateTime = DateTime.MinValue;
      try
      {
        if (itemUri != null)
        {
          NMDSTimeStamp creationTime;
          NMDSTimeStamp lastWriteTime;
          NMDSTimeStamp lastAccessTime;
          UriAccessFactory.OpenUriAs<INMDSDirEntryBasicInfo>(itemUri).GetFileTimes(out creationTime, out lastWriteTime, out lastAccessTime);
          try
          {
            // Rebuilds the 64-bit FILETIME from its halves; the low half is cast to uint so it is
            // not sign-extended, so lHigh 1 with lLow -1 gives 4294967296 + 4294967295 =
            // 8589934591.
            dateTime = DateTime.FromFileTimeUtc(((long) lastWriteTime.lHigh << 32) + (uint) lastWriteTime.lLow);
          }
          catch (ArgumentOutOfRangeException)
          {
          }
        }
      }
      catch (FileNotFoundException)
      {
      }
      return dateTime;
    }

    /// <summary>
    /// True only for scores at or above TwoValueChecked; Tolerated and NoMatch count as different.
    /// </summary>
    public bool Matches(IMediaPath other)
    {
      return CompareTo(other) >= MatchingScore.TwoValueChecked;
    }

    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Ellemex.Framework.SmmBasics.SMMTrace.TraceInformation(System.String)")]
    private static Uri UriFromWindowsPath(string path)
    {
      if (!FileHelperEx.IsValidWindowsAbsolutePath(path))
        throw new MediaPathException("No valid absolute windows path: '" + path + "'");
      try
      {
        path = MediaPath.NormalizePath(path);
        return new Uri(path);
      }
      catch (UriFormatException ex)
      {
        throw new MediaPathException("Can't create MediaPath object from path(UriFromWindowsPath):'" + path + "'", ex);
      }
    }

    /// <summary>
    /// Tolerated means "no opinion" and is returned unless both volumes report the remote drive
    /// type. Otherwise each side's root path is combined with its path on volume, in Windows form,
    /// and the two are compared ignoring case.
    /// </summary>
    private MatchingScore TryToCompareNetworkPath(IMediaPath other)
    {
      MatchingScore matchingScore = MatchingScore.Tolerated;
      string driveType = this.volumeDescriptor.GetPropertyValue("NMDS.Vid.DriveType");
      if (string.IsNullOrEmpty(driveType) || remoteDriveType != driveType)
        return matchingScore;
      string otherDriveType = other.Volume.GetPropertyValue("NMDS.Vid.DriveType");
      if (string.IsNullOrEmpty(otherDriveType) || remoteDriveType != otherDriveType)
        return matchingScore;
      // The leading '/' is dropped because Path.Combine returns a rooted second argument as it is,
      // which would discard the root path.
      string path = this.PathOnVolume.Substring(1).Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
      string otherPath = other.PathOnVolume.Substring(1).Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
      string rootPath = this.volumeDescriptor.GetPropertyValue("NMDS.Vid.RootPath");
      string otherRootPath = other.Volume.GetPropertyValue("NMDS.Vid.RootPath");
      if (string.Compare(Path.Combine(rootPath, path), Path.Combine(otherRootPath, otherPath), StringComparison.OrdinalIgnoreCase) == 0)
        matchingScore = MatchingScore.TwoValueChecked;
      else
        matchingScore = MatchingScore.NoMatch;
      return matchingScore;
    }
  }
}
