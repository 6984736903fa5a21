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
    private const string remoteDriveType = "drv_remote";

    public MediaPath(IVolumeDescriptor volumeDescriptor, string pathOnVolume, bool isDirectory = false)
    {
      if (volumeDescriptor == null)
        throw new ArgumentNullException("volumeDescriptor");
      if (pathOnVolume == null)
        throw new ArgumentNullException("pathOnVolume");
      if (!UriHelper.ContainsStringOnlyCharactersAllowedInUri(pathOnVolume))
        throw new ArgumentException("disallowed characters for uri", "pathOnVolume");
      this.volumeDescriptor = volumeDescriptor as VolumeDescriptor;
      this.PathOnVolume = pathOnVolume;
      this.IsDirectory = isDirectory;
      this.Normalize();
    }

    public MediaPath(string path, bool isDirectory = false)
      : this(UriFromWindowsPath(path), isDirectory)
    {
    }

    public static MediaPath CreateFromWindowsPath(IVolumeDescriptor volume, string pathOnVolume, bool isDirectory = false)
    {
      pathOnVolume = NormalizeWindowsPath(pathOnVolume, true);
      return new MediaPath(volume, pathOnVolume, isDirectory);
    }

    public static string NormalizeWindowsPath(string pathOnVolume, bool withLeadingSlash)
    {
      pathOnVolume = MediaPath.NormalizePathOnVolume(pathOnVolume, withLeadingSlash);
      return MediaPath.EscapePath(pathOnVolume);
    }

    public static string EscapePath(string path)
    {
      path = Uri.EscapeUriString(path);
      path = path.Replace("#", "%23");
      return path;
    }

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
        throw new MediaPathException("Can't create MediaPath object from path :'" + ((object) uri != null ? uri.AbsoluteUri : null) + "'", (Exception) ex);
      }
    }

    private void Normalize()
    {
      this.PathOnVolume = MediaPath.NormalizePathOnVolume(this.PathOnVolume, true);
    }

    public static string NormalizePathOnVolume(string pathOnVolume, bool withLeadingSlash)
    {
      StringBuilder stringBuilder = new StringBuilder(FileHelper.NormalizePath(pathOnVolume));
      stringBuilder.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
      if (withLeadingSlash)
      {
        if (stringBuilder.Length == 0)
          return "/";
        if ((int) stringBuilder[0] != (int) Path.AltDirectorySeparatorChar)
          stringBuilder.Insert(0, Path.AltDirectorySeparatorChar);
      }
      else if (stringBuilder.Length > 0 && (int) stringBuilder[0] == (int) Path.AltDirectorySeparatorChar)
        stringBuilder.Remove(0, 1);
      pathOnVolume = stringBuilder.ToString();
      return pathOnVolume;
    }

    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Ellemex.Framework.SmmBasics.SMMTrace.TraceInformation(System.String)")]
    private static string NormalizePath(string path)
    {
      bool isAllowedLongDescriptor = path.StartsWith("\\\\", StringComparison.OrdinalIgnoreCase);
      if (isAllowedLongDescriptor && path.StartsWith("\\\\?\\UNC", StringComparison.OrdinalIgnoreCase))
        path = path.Replace("\\\\?\\UNC\\", "\\\\");
      StringBuilder stringBuilder = new StringBuilder(FileHelper.NormalizePath(path));
      if (isAllowedLongDescriptor && stringBuilder.Length > 1 && (int) stringBuilder[1] != 92)
        stringBuilder.Insert(0, '\\');
      if (stringBuilder.Length == 2 && (int) stringBuilder[1] == 58)
        stringBuilder.Append("/");
      stringBuilder.Replace("/\\"[1], "/\\"[0]);
      return stringBuilder.ToString();
    }

    public IVolumeDescriptor Volume
    {
      get
      {
        return (IVolumeDescriptor) this.volumeDescriptor;
      }
    }

    public string DirectoryName
    {
      get
      {
        int length = this.PathOnVolume.LastIndexOf("/", StringComparison.Ordinal);
        string pathOnVolume = this.PathOnVolume.Substring(0, length);
        if (string.IsNullOrEmpty(pathOnVolume))
          pathOnVolume = "/";
        return pathOnVolume;
      }
    }

    public string BaseName
    {
      get
      {
        int num = this.PathOnVolume.LastIndexOf("/", StringComparison.Ordinal);
        return this.PathOnVolume.Substring(num + 1);
      }
    }

    public bool IsDirectory { get; private set; }

    public string PathOnVolume { get; private set; }

    public MatchingScore CompareTo(IMediaPath other)
    {
      if (other == null)
        throw new ArgumentNullException("other");
      MatchingScore num = this.TrytoCompareNetworkPath(other);
      if (num == MatchingScore.NoMatch)
        return num;
      if (!this.PathOnVolume.Equals(other.PathOnVolume, StringComparison.OrdinalIgnoreCase) && num != MatchingScore.TwoValueChecked)
        return MatchingScore.NoMatch;
      if (other.IsDirectory != this.IsDirectory)
        return MatchingScore.NoMatch;
      return this.volumeDescriptor.CompareTo(other.Volume);
    }

    public void Append(string relativePathOnVolume, bool isDirectory)
    {
      if (!this.IsDirectory)
        throw new MediaPathException("Can't append to a file.");
      if (this.PathOnVolume != "/")
        this.PathOnVolume = this.PathOnVolume + "/" + relativePathOnVolume;
      else
        this.PathOnVolume += relativePathOnVolume;
      this.IsDirectory = isDirectory;
    }

    public override int GetHashCode()
    {
      return this.PathOnVolume.GetHashCode();
    }

    public override string ToString()
    {
      string str = this.FindPathToVolume();
      if (string.IsNullOrEmpty(str))
        str = "???";
      return str + this.PathOnVolume;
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

    public Uri FindUri()
    {
      Uri uri = (Uri) null;
      string str = this.FindPathToVolume();
      if (!string.IsNullOrEmpty(str))
        uri = new Uri(str + this.PathOnVolume);
      return uri;
    }

    private static string GetProperDirectoryCapitalization(DirectoryInfo dirInfo)
    {
      DirectoryInfo parent = dirInfo.Parent;
      if (parent == null)
        return dirInfo.FullName;
      return Path.Combine(MediaPath.GetProperDirectoryCapitalization(parent), parent.GetDirectories(dirInfo.Name)[0].Name);
    }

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

    public Uri FindUriRealFileName()
    {
      Uri url = (Uri) null;
      string str = this.FindPathToVolume();
      if (!string.IsNullOrEmpty(str))
      {
        string url1 = str + this.PathOnVolume;
        url = new Uri(url1);
        if (url.IsFile)
        {
          url1 = MediaPath.GetProperPathCapitalization(url.LocalPath);
          if (!string.IsNullOrEmpty(url1))
            url = new Uri(url1);
        }
        else
        {
          bool flag = false;
          string str1 = (string) null;
          try
          {
            str1 = UriAccessFactory.OpenUriAs<INMDSDirEntrySourceInfo>(url).GetUri();
            flag = true;
          }
          catch (FileNotFoundException)
          {
            flag = false;
          }
          if (flag && !string.IsNullOrEmpty(str1))
            url = new Uri(str1);
        }
      }
      return url;
    }

    public virtual bool IsExisting()
    {
      Uri uri = this.FindUri();
      bool flag = false;
      if (uri != (Uri) null)
      {
        if (uri.IsFile)
          flag = !this.IsDirectory ? File.Exists(uri.LocalPath) : Directory.Exists(uri.LocalPath);
        else
          flag = MediaPath.NonlocalIsExisting(uri);
      }
      return flag;
    }

    protected static bool NonlocalIsExisting(Uri itemUri)
    {
      bool flag = true;
      try
      {
        INMDSDirEntryBasicInfo uriAs = UriAccessFactory.OpenUriAs<INMDSDirEntryBasicInfo>(itemUri);
        if (uriAs == null)
          flag = false;
        else
          uriAs.GetAttributes();
      }
      catch (FileNotFoundException)
      {
        flag = false;
      }
      return flag;
    }

    public virtual DateTime TryGetLastWriteTimeUtc()
    {
      DateTime utcNow = DateTime.MinValue;
      Uri uri = this.FindUri();
      if (uri != (Uri) null)
      {
        if (uri.IsFile)
        {
          if (this.IsExisting())
          {
            try
            {
              utcNow = this.IsDirectory ? Directory.GetLastWriteTimeUtc(uri.LocalPath) : File.GetLastWriteTimeUtc(uri.LocalPath);
            }
            catch (ArgumentOutOfRangeException)
            {
            }
          }
        }
        else
          utcNow = MediaPath.TryNonlocalGetLastWriteTimeUtc(uri);
      }
      return utcNow;
    }

    protected static DateTime TryNonlocalGetLastWriteTimeUtc(Uri itemUri)
    {
      DateTime dateTime = DateTime.MinValue;
      try
      {
        if (itemUri != (Uri) null)
        {
          NMDSTimeStamp timeStamp1;
          NMDSTimeStamp timeStamp2;
          NMDSTimeStamp timeStamp3;
          UriAccessFactory.OpenUriAs<INMDSDirEntryBasicInfo>(itemUri).GetFileTimes(out timeStamp1, out timeStamp2, out timeStamp3);
          try
          {
            dateTime = DateTime.FromFileTimeUtc(((long) timeStamp2.lHigh << 32) + (uint) timeStamp2.lLow);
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
        throw new MediaPathException("Can't create MediaPath object from path(UriFromWindowsPath):'" + path + "'", (Exception) ex);
      }
    }

    private MatchingScore TrytoCompareNetworkPath(IMediaPath other)
    {
      MatchingScore matchingScore = MatchingScore.Tolerated;
      string propertyValue1 = this.volumeDescriptor.GetPropertyValue("NMDS.Vid.DriveType");
      if (string.IsNullOrEmpty(propertyValue1) || "drv_remote" != propertyValue1)
        return matchingScore;
      string propertyValue2 = other.Volume.GetPropertyValue("NMDS.Vid.DriveType");
      if (string.IsNullOrEmpty(propertyValue2) || "drv_remote" != propertyValue2)
        return matchingScore;
      string relativePath1 = this.PathOnVolume;
      string relativePath2 = other.PathOnVolume;
      string path1 = relativePath1.Substring(1);
      char directorySeparatorChar1 = Path.DirectorySeparatorChar;
      char ch1 = Path.AltDirectorySeparatorChar;
      string str1 = path1.Replace((char) ch1, (char) directorySeparatorChar1);
      string path2 = relativePath2.Substring(1);
      char directorySeparatorChar2 = Path.DirectorySeparatorChar;
      char ch2 = Path.AltDirectorySeparatorChar;
      string str2 = path2.Replace((char) ch2, (char) directorySeparatorChar2);
      string path1_1 = this.volumeDescriptor.GetPropertyValue("NMDS.Vid.RootPath");
      string path2_1 = other.Volume.GetPropertyValue("NMDS.Vid.RootPath");
      if (string.Compare(Path.Combine(path1_1, str1), Path.Combine(path2_1, str2), StringComparison.OrdinalIgnoreCase) == 0)
        matchingScore = MatchingScore.TwoValueChecked;
      else
        matchingScore = MatchingScore.NoMatch;
      return matchingScore;
    }
  }
}
