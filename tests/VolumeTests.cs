/*
 * Checks volume identification: VolumeDescriptor serialisation round trips and comparison,
 * VolumeIdPathMapper mapping the temp folder to its volume and back, CachedVolumeIdPathMapper's
 * cache being cleared by drive-change events, and NMCFStringListEnumerable keeping order.
 * Descriptors are altered by text replacement of their serialised form to test mismatches.
 */
using System;
using System.IO;
using Ellemex.Framework.SmmContracts;
using Ellemex.Framework.SmmContracts.MediaLibrary;
using NMCoFoundationLib;
using Xunit;

namespace Ellemex.Framework.SmmBasics.Tests
{
    public class VolumeTests
    {
        private readonly Uri tempUri = new Uri(Path.GetTempPath());

        [Fact]
        public void VolumeDescriptorOfTheRootVolume()
        {
            var volume = VolumeDescriptor.FromDriveName("file:///");
            var copy = VolumeDescriptor.Deserialize(volume.Serialize());
            // A serialised and deserialised copy compares as an Exact match with the original.
            Assert.Equal(MatchingScore.Exact, copy.CompareTo(volume));
            Assert.Equal("/", copy.GetPropertyValue("NMDS.Vid.RootPath"));
            // A property name the descriptor lacks gives null.
            Assert.Null(copy.GetPropertyValue("NMDS.Vid.NoSuchName"));
            Assert.True(copy.IsLocalFileSystem());
            // Replacing the "LocalFS" text in the serialised form makes the descriptor report a
            // non-local file system.
            Assert.False(VolumeDescriptor.Deserialize(volume.Serialize().Replace("LocalFS", "Other")).IsLocalFileSystem());
            // A truncated document gives null instead of throwing.
            Assert.Null(VolumeDescriptor.Deserialize("<volume"));
            // A non-file URL yields no descriptor.
            Assert.Null(VolumeDescriptor.TryFromDriveName("http://host/share/"));
        }

        [Fact]
        public void VolumeIdPathMapperMapsAndCompares()
        {
            Assert.Equal("file://", VolumeIdPathMapper.GetRootPath(this.tempUri));
            var info = VolumeIdPathMapper.GetVolumeInfo(this.tempUri);
            Assert.Equal("file://", VolumeIdPathMapper.FindPathToVolume(info));
            Assert.Equal(MatchingScore.Exact, VolumeIdPathMapper.CompareVolumeDescriptors(info, info));

            var volume = new VolumeDescriptor(info);
            var otherProvider = VolumeDescriptor.Deserialize(volume.Serialize().Replace("LocalFS", "Other"));
            var unnamed = VolumeDescriptor.Deserialize(volume.Serialize().Replace("NMDS.Vid.VolumeName", "NMDS.Vid.Other"));
            // A descriptor that differs only in provider still matches the volume and finds its
            // path.
            Assert.Equal(MatchingScore.MatchingVolumeDescriptor, otherProvider.CompareTo(volume));
            Assert.Equal("file://", otherProvider.FindPathToVolume());
            // Without the volume-name property there is no match and the path is empty.
            Assert.Equal(MatchingScore.NoMatch, unnamed.CompareTo(volume));
            Assert.Equal("", unnamed.FindPathToVolume());
        }

        [Fact]
        public void CachedMapperAnswersFromItsCacheUntilTheDrivesChange()
        {
            var info = CachedVolumeIdPathMapper.GetVolumeAndPathInfo(this.tempUri).VolumeInfo;
            // A second lookup returns the same dictionary instance, so it came from the cache.
            Assert.Same(info, CachedVolumeIdPathMapper.GetVolumeAndPathInfo(this.tempUri).VolumeInfo);

            // A unique fake URI is put straight into the cache, so it can be seen leaving it.
            var fake = new Uri("nmds://" + Guid.NewGuid().ToString("N") + "/volume/file");
            CachedVolumeIdPathMapper.AddPathToVolume4Test(fake, new VolumePathInfo { VolumeInfo = new NMCFStringStringDictionaryClass() });
            Assert.True(CachedVolumeIdPathMapper.IsPathToVolumeExisted4Test(fake));
            var raised = 0;
            EventHandler<DriveDeviceEventArgs> count = (sender, e) => ++raised;
            DriveDeviceMonitor.Instance.DriveDeviceChangedEvent += count;
            try
            {
                DriveDeviceMonitor.Instance.Update("test drive");
                // The same drive name is reported twice but the event is raised once, so an
                // unchanged drive is not announced again.
                DriveDeviceMonitor.Instance.Update("test drive");
            }
            finally
            {
                DriveDeviceMonitor.Instance.DriveDeviceChangedEvent -= count;
            }
            Assert.Equal(1, raised);
            // The drive-change event cleared the cached entry for the fake path.
            Assert.False(CachedVolumeIdPathMapper.IsPathToVolumeExisted4Test(fake));
        }

        [Fact]
        public void StringListsGiveBackTheirStringsInOrder()
        {
            // The enumerable yields the strings in their given order, not sorted.
            Assert.Equal(new[] { "b", "a", "c" }, new NMCFStringListEnumerable(new NMCFConstStringList(new[] { "b", "a", "c" })));
        }
    }
}
