// Stand-in for the NMDS COM type library NMDataServicesLib, which can't be had here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using NMCoFoundationLib;

namespace NMDataServicesLib
{
    public struct NMDS_VOLUME_MATCHING_INFO
    {
        public int iScore;
    }

    public struct NMDSTimeStamp
    {
        public uint lLow;
        public uint lHigh;
    }

    public interface NMDSFoundVolumeInfo
    {
        void GetData(ref string pathToVolume, ref NMDS_VOLUME_MATCHING_INFO matchingInfo);
    }

    public interface NMDSFoundVolumeInfoList
    {
        void GetCount(out uint count);
        void GetVolumeInfo(uint index, out NMDSFoundVolumeInfo volumeInfo);
    }

    public class NMDSFoundVolumeInfoListClass : NMDSFoundVolumeInfoList
    {
        private readonly List<NMDSFoundVolumeInfo> volumes = new List<NMDSFoundVolumeInfo>();

        public void GetCount(out uint count)
        {
            count = (uint)this.volumes.Count;
        }

        public void GetVolumeInfo(uint index, out NMDSFoundVolumeInfo volumeInfo)
        {
            volumeInfo = this.volumes[(int)index];
        }

        internal void Add(string pathToVolume, int score)
        {
            this.volumes.Add(new FoundVolumeInfo(pathToVolume, score));
        }

        private class FoundVolumeInfo : NMDSFoundVolumeInfo
        {
            private readonly string pathToVolume;
            private readonly int score;

            public FoundVolumeInfo(string pathToVolume, int score)
            {
                this.pathToVolume = pathToVolume;
                this.score = score;
            }

            public void GetData(ref string pathToVolume, ref NMDS_VOLUME_MATCHING_INFO matchingInfo)
            {
                pathToVolume = this.pathToVolume;
                matchingInfo.iScore = this.score;
            }
        }
    }

    public interface INMDSVolumeIdPathMapper
    {
        void GetVolumeAndPathInfoForUri(string uri, int options, out INMCFStringStringDictionary volumeInfo, ref string pathToVolume, ref string pathOnVolume);
        void FindMatchingAvailableVolumes(INMCFConstStringStringDictionary volumeDescriptor, out NMDSFoundVolumeInfoList foundList);
        void CompareVolumeDescriptors(INMCFConstStringStringDictionary left, INMCFConstStringStringDictionary right, ref NMDS_VOLUME_MATCHING_INFO matchingInfo);
    }

    /// <summary>
    /// Maps file URIs to the ready drives of this machine: a drive is a volume, its root the volume's root.
    /// </summary>
    public class NMDSVolumeIdPathMapperClass : INMDSVolumeIdPathMapper
    {
        private const int Exact = 4;
        private const int MatchingVolumeDescriptor = 3;
        private const int NoMatch = 0;

        public void GetVolumeAndPathInfoForUri(string uri, int options, out INMCFStringStringDictionary volumeInfo, ref string pathToVolume, ref string pathOnVolume)
        {
            var fileUri = new Uri(uri);
            if (!fileUri.IsFile)
                throw new COMException("Volume unavailable: " + uri, FileSystemAccess.ErrorNotReady);
            var root = Path.GetPathRoot(fileUri.LocalPath);
            var drive = DriveInfo.GetDrives().FirstOrDefault(d => d.IsReady && string.Equals(d.Name, root, StringComparison.OrdinalIgnoreCase));
            if (drive == null)
                throw new COMException("Volume unavailable: " + uri, FileSystemAccess.ErrorNotReady);

            volumeInfo = Describe(drive);
            pathToVolume = PathToVolume(drive);
            pathOnVolume = fileUri.AbsoluteUri.Substring(pathToVolume.Length);
        }

        public void FindMatchingAvailableVolumes(INMCFConstStringStringDictionary volumeDescriptor, out NMDSFoundVolumeInfoList foundList)
        {
            var found = new NMDSFoundVolumeInfoListClass();
            foreach (var drive in DriveInfo.GetDrives().Where(d => d.IsReady))
            {
                var score = Compare(volumeDescriptor, Describe(drive));
                if (score > NoMatch)
                    found.Add(PathToVolume(drive), score);
            }
            foundList = found;
        }

        public void CompareVolumeDescriptors(INMCFConstStringStringDictionary left, INMCFConstStringStringDictionary right, ref NMDS_VOLUME_MATCHING_INFO matchingInfo)
        {
            matchingInfo.iScore = Compare(left, right);
        }

        private static NMCFStringStringDictionaryClass Describe(DriveInfo drive)
        {
            var info = new NMCFStringStringDictionaryClass();
            info.SetValue("NMDS.Vid.RootPath", drive.Name);
            info.SetValue("NMDS.Vid.VolumeName", string.IsNullOrEmpty(drive.VolumeLabel) ? drive.Name : drive.VolumeLabel);
            info.SetValue("NMDS.Vid.Provider", "LocalFS");
            info.SetValue("NMDS.Vid.DriveType", drive.DriveType == DriveType.Network ? "drv_remote" : "drv_" + drive.DriveType.ToString().ToLowerInvariant());
            return info;
        }

        // The root's file URI without its trailing slash: "file://" for "/", "file:///C:" for "C:\".
        private static string PathToVolume(DriveInfo drive)
        {
            var rootUri = new Uri(new Uri("file:///"), drive.Name).AbsoluteUri;
            return rootUri.Substring(0, rootUri.Length - 1);
        }

        private static int Compare(INMCFConstStringStringDictionary left, INMCFConstStringStringDictionary right)
        {
            var l = Entries(left);
            var r = Entries(right);
            if (l.Count == r.Count && l.All(e => r.Contains(e)))
                return Exact;
            string lRoot, rRoot, lName, rName;
            if (l.TryGetValue("NMDS.Vid.RootPath", out lRoot) && r.TryGetValue("NMDS.Vid.RootPath", out rRoot) && lRoot == rRoot &&
                l.TryGetValue("NMDS.Vid.VolumeName", out lName) && r.TryGetValue("NMDS.Vid.VolumeName", out rName) && lName == rName)
                return MatchingVolumeDescriptor;
            return NoMatch;
        }

        private static Dictionary<string, string> Entries(INMCFConstStringStringDictionary dictionary)
        {
            var entries = new Dictionary<string, string>();
            var e = dictionary.GetEnumerator();
            while (e.MoveNext())
                entries[e.GetKey()] = e.GetValue();
            return entries;
        }
    }

    public interface INMDSUriAccessFactory
    {
        object OpenUriAs(string uri, string accessorName);
    }

    /// <summary>
    /// Opens accessors on the files and folders of file URIs.
    /// </summary>
    public class NMDSUriAccessFactoryClass : INMDSUriAccessFactory
    {
        public object OpenUriAs(string uri, string accessorName)
        {
            var fileUri = new Uri(uri);
            if (!fileUri.IsFile)
                throw new COMException("Volume unavailable: " + uri, FileSystemAccess.ErrorNotReady);
            return FileSystemAccess.Open(fileUri, accessorName);
        }
    }

    internal static class FileSystemAccess
    {
        internal const int ErrorNotReady = unchecked((int)0x80070015);
        private const int ErrorNoInterface = unchecked((int)0x80004002);

        public static object Open(Uri uri, string accessorName)
        {
            var path = uri.LocalPath;
            var isDirectory = Directory.Exists(path);
            if (!isDirectory && !File.Exists(path))
                throw new FileNotFoundException("No such file or folder.", path);

            switch (accessorName)
            {
                case "NMDS.Accessor.BasicInfo":
                case "NMDS.Accessor.SourceInfo":
                    return new DirEntry(uri);
                case "NMDS.Accessor.Directory":
                    if (isDirectory)
                        return new DirectoryAccessor(path);
                    break;
            }
            throw new COMException("Accessor not served: " + accessorName, ErrorNoInterface);
        }

        private class DirEntry : INMDSDirEntryBasicInfo, INMDSDirEntrySourceInfo
        {
            private readonly Uri uri;

            public DirEntry(Uri uri)
            {
                this.uri = uri;
            }

            public uint GetAttributes()
            {
                return (uint)File.GetAttributes(this.uri.LocalPath);
            }

            public void GetFileTimes(out NMDSTimeStamp creationTime, out NMDSTimeStamp lastWriteTime, out NMDSTimeStamp lastAccessTime)
            {
                var path = this.uri.LocalPath;
                creationTime = Stamp(File.GetCreationTimeUtc(path));
                lastWriteTime = Stamp(File.GetLastWriteTimeUtc(path));
                lastAccessTime = Stamp(File.GetLastAccessTimeUtc(path));
            }

            public string GetUri()
            {
                return this.uri.AbsoluteUri;
            }

            private static NMDSTimeStamp Stamp(DateTime time)
            {
                var fileTime = time.ToFileTimeUtc();
                return new NMDSTimeStamp { lLow = (uint)fileTime, lHigh = (uint)(fileTime >> 32) };
            }
        }

        private class DirectoryAccessor : INMDSDirectory
        {
            private readonly string path;

            public DirectoryAccessor(string path)
            {
                this.path = path;
            }

            public object GetAccessorForId(string entryId, string accessorName)
            {
                return Open(new Uri(Path.Combine(this.path, entryId)), accessorName);
            }
        }
    }

    public interface INMDSDirEntryBasicInfo
    {
        uint GetAttributes();
        void GetFileTimes(out NMDSTimeStamp creationTime, out NMDSTimeStamp lastWriteTime, out NMDSTimeStamp lastAccessTime);
    }

    public interface INMDSDirEntrySourceInfo
    {
        string GetUri();
    }

    public interface INMDSDirectory
    {
        object GetAccessorForId(string entryId, string accessorName);
    }

    public interface INMDSGetObjectMediaType { }
    public interface INMDSGetObjectMetaData { }
    public interface INMDSGetObjectMetaData2 { }
    public interface INMDSGetObjectThumbnail { }
    public interface INMDSGetObjectThumbnail2 { }
    public interface INMDSCreateStream { }
    public interface INMDSFileSystemOperations { }
    public interface INMDSSubscribeEvents { }
}
