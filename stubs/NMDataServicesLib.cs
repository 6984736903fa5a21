// Stand-in for the NMDS COM type library NMDataServicesLib, which can't be had here.
using System;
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
        public void GetCount(out uint count) { throw new NotImplementedException(); }
        public void GetVolumeInfo(uint index, out NMDSFoundVolumeInfo volumeInfo) { throw new NotImplementedException(); }
    }

    public interface INMDSVolumeIdPathMapper
    {
        void GetVolumeAndPathInfoForUri(string uri, int options, out INMCFStringStringDictionary volumeInfo, ref string pathToVolume, ref string pathOnVolume);
        void FindMatchingAvailableVolumes(INMCFConstStringStringDictionary volumeDescriptor, out NMDSFoundVolumeInfoList foundList);
        void CompareVolumeDescriptors(INMCFConstStringStringDictionary left, INMCFConstStringStringDictionary right, ref NMDS_VOLUME_MATCHING_INFO matchingInfo);
    }

    public class NMDSVolumeIdPathMapperClass : INMDSVolumeIdPathMapper
    {
        public void GetVolumeAndPathInfoForUri(string uri, int options, out INMCFStringStringDictionary volumeInfo, ref string pathToVolume, ref string pathOnVolume) { throw new NotImplementedException(); }
        public void FindMatchingAvailableVolumes(INMCFConstStringStringDictionary volumeDescriptor, out NMDSFoundVolumeInfoList foundList) { throw new NotImplementedException(); }
        public void CompareVolumeDescriptors(INMCFConstStringStringDictionary left, INMCFConstStringStringDictionary right, ref NMDS_VOLUME_MATCHING_INFO matchingInfo) { throw new NotImplementedException(); }
    }

    public interface INMDSUriAccessFactory
    {
        object OpenUriAs(string uri, string accessorName);
    }

    public class NMDSUriAccessFactoryClass : INMDSUriAccessFactory
    {
        public object OpenUriAs(string uri, string accessorName) { throw new NotImplementedException(); }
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
