using System;
using System.IO;
using Ellemex.Framework.SmmContracts;
using NMDataServicesLib;
using Xunit;

namespace Ellemex.Framework.SmmBasics.Tests
{
    public class MediaPathTests : IDisposable
    {
        private readonly MediaPathFactory factory = new MediaPathFactory();
        private readonly string dir = Path.Combine(Path.GetTempPath(), "mediapath" + Guid.NewGuid().ToString("N"));
        private readonly string file;
        private readonly Uri uri;

        public MediaPathTests()
        {
            Directory.CreateDirectory(this.dir);
            this.file = Path.Combine(this.dir, "File.txt");
            File.WriteAllText(this.file, "x");
            // The file URI of the absolute path, compared whole with the URIs the paths give back.
            this.uri = new Uri(this.file);
        }

        public void Dispose()
        {
            Directory.Delete(this.dir, true);
        }

        /// <summary>
        /// Checks existence and last write time, deletes the file, and then expects false and
        /// DateTime.MinValue rather than an error.
        /// </summary>
        private void AssertExistsUntilTheFileIsDeleted(IMediaPath path)
        {
            Assert.True(path.IsExisting());
            Assert.Equal(File.GetLastWriteTimeUtc(this.file), path.TryGetLastWriteTimeUtc());
            File.Delete(this.file);
            Assert.False(path.IsExisting());
            Assert.Equal(DateTime.MinValue, path.TryGetLastWriteTimeUtc());
        }

        [Fact]
        public void CreateFromUriOfAFile()
        {
            // The bool is true where the path names a folder, as the folder paths below show.
            var path = this.factory.CreateFromUri(this.uri, false);
            Assert.Equal(this.file, path.PathOnVolume);
            Assert.Equal(this.dir, path.DirectoryName);
            Assert.Equal("File.txt", path.BaseName);
            Assert.Equal("file://", path.FindPathToVolume());
            Assert.Equal(this.uri, path.FindUri());
            Assert.Equal(this.uri, path.FindUriRealFileName());
            this.AssertExistsUntilTheFileIsDeleted(path);
        }

        [Fact]
        public void FolderPathIsAncestorAndAppends()
        {
            var path = this.factory.CreateFromUri(this.uri, false);
            var folder = this.factory.CreateFromUri(new Uri(this.dir), true);
            Assert.True(folder.IsAncestorOf(path));
            Assert.False(path.IsAncestorOf(folder));
            // Append changes the folder path in place so that it names the file; once it names a
            // file, appending again throws.
            folder.Append("File.txt", false);
            Assert.Equal(path.PathOnVolume, folder.PathOnVolume);
            Assert.Throws<MediaPathException>(() => folder.Append("x", false));
        }

        [Fact]
        public void CompareToAndMatches()
        {
            var path = this.factory.CreateFromUri(this.uri, false);
            var same = this.factory.CreateFromUri(this.uri, false);
            var other = this.factory.CreateFromUri(new Uri(this.file + "2"), false);
            var asFolder = this.factory.CreateFromUri(this.uri, true);
            // The same URI scores Exact; another file name, or the same URI taken as a folder,
            // scores NoMatch.
            Assert.Equal(MatchingScore.Exact, path.CompareTo(same));
            Assert.True(path.Matches(same));
            Assert.Equal(MatchingScore.NoMatch, path.CompareTo(other));
            Assert.False(path.Matches(other));
            Assert.Equal(MatchingScore.NoMatch, path.CompareTo(asFolder));
        }

        [Fact]
        public void CreateFromVolumeDescriptor()
        {
            var volume = VolumeDescriptor.FromDriveName("file:///");
            // This path has no character that needs escaping; the path with a space below is
            // refused.
            var path = this.factory.CreateFromVolumeDescriptorAndPath(volume, this.file, false);
            Assert.Equal(this.uri, path.FindUri());
            Assert.True(path.IsExisting());

            var spaced = Path.Combine(this.dir, "a b.txt");
            File.WriteAllText(spaced, "x");
            var windowsPath = this.factory.CreateFromWindowsPath(volume, spaced, false);
            // CreateFromWindowsPath escapes the space, so PathOnVolume holds a%20b.txt, while the
            // URI's LocalPath has the space back.
            Assert.Equal(this.dir + "/a%20b.txt", windowsPath.PathOnVolume);
            Assert.Equal(spaced, windowsPath.FindUri().LocalPath);
            Assert.True(windowsPath.IsExisting());
            // Given the unescaped path with a space, CreateFromVolumeDescriptorAndPath throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => this.factory.CreateFromVolumeDescriptorAndPath(volume, spaced, false));
        }

        [Fact]
        public void NonlocalTesterReadsTheBasicInfoAccessor()
        {
            // Must give the same existence and time results as the paths the factory builds.
            var path = new NonlocalMediaPathTester(VolumeDescriptor.FromDriveName("file:///"), this.file);
            this.AssertExistsUntilTheFileIsDeleted(path);
        }

        [Fact]
        public void FixedDiskPathOnTheRootVolume()
        {
            var path = new FixedDiskMediaPath("", this.file);
            // The true argument makes this a folder path, which must contain the file path.
            var folder = new FixedDiskMediaPath("", this.dir, true);
            Assert.Equal(this.uri, path.FindUri());
            Assert.Equal(this.dir, path.DirectoryName);
            Assert.Equal("File.txt", path.BaseName);
            Assert.True(folder.IsAncestorOf(path));
            Assert.True(folder.IsExisting());
            this.AssertExistsUntilTheFileIsDeleted(path);
        }

        [Fact]
        public void UriAccessFactoryOpensAccessors()
        {
            // The stub serves source and basic info for any existing entry, and a directory
            // accessor only for folders.
            Assert.Equal(this.uri.AbsoluteUri, UriAccessFactory.OpenUriAs<INMDSDirEntrySourceInfo>(this.uri).GetUri());
            var folder = UriAccessFactory.OpenUriAs<INMDSDirectory>(new Uri(this.dir));
            Assert.Equal(this.uri.AbsoluteUri, folder.GetAccessorForId<INMDSDirEntrySourceInfo>("File.txt").GetUri());
            // For a missing entry, the stub's FileNotFoundException reaches the caller unchanged.
            Assert.Throws<FileNotFoundException>(() => folder.GetAccessorForId<INMDSDirEntryBasicInfo>("none"));
            // Where no accessor is served, here a directory on a file and then the media type
            // interface, OpenUriAs gives null.
            Assert.Null(UriAccessFactory.OpenUriAs<INMDSDirectory>(this.uri));
            Assert.Null(UriAccessFactory.OpenUriAs<INMDSGetObjectMediaType>(this.uri));
            // AddAccessor is static, and the directory mapping was already in use above. Adding
            // the same pair again is accepted and leaves the mappings as they were, while binding
            // the type to another name throws.
            UriAccessFactory.AddAccessor(typeof(INMDSDirectory), "NMDS.Accessor.Directory");
            Assert.Throws<ArgumentException>(() => UriAccessFactory.AddAccessor(typeof(INMDSDirectory), "NMDS.Accessor.Other"));
        }
    }
}
