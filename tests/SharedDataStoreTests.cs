/*
 * Checks SharedDataStore, which persists a PropertyContainer under a SharedObjectId as a ".sds"
 * file below DefaultSettings.BaseDirectoryForSharedData. Storing is versioned: storing a container
 * that was retrieved is accepted and raises the data version, while a container with an old
 * version or no version is refused once a versioned file exists. The constructor and Dispose
 * delete the object, so each fact starts with no file. The collection attribute serialises these
 * facts with SharedRecentFilesTests, which use the same RecentFiles object.
 */
using System;
using System.IO;
using Ellemex.Framework.SmmContracts;
using Xunit;

namespace Ellemex.Framework.SmmBasics.Tests
{
    [Collection("RecentFiles.sds")]
    public class SharedDataStoreTests : IDisposable
    {
        private const SharedObjectId Id = SharedObjectId.RecentFiles;

        private readonly SharedDataStore store = new SharedDataStore();

        private readonly IPropertyKey key = PropertyKeyFactory.CreateFromCustomKey("value");

        public SharedDataStoreTests()
        {
            // Clears anything left by an earlier run before the fact starts.
            this.store.Delete(Id);
        }

        public void Dispose()
        {
            this.store.Delete(Id);
            this.store.Dispose();
        }

        private static string FilePath(string extension)
        {
            // For example, ".sds" gives the file named RecentFiles.sds in the shared-data folder.
            return Path.Combine(DefaultSettings.BaseDirectoryForSharedData, Id + extension);
        }

        [Fact]
        public void StoredValuesAndDataVersionAreRetrieved()
        {
            var data = new PropertyContainer();
            data.SetString(this.key, "first");
            this.store.Store(Id, data);

            var read = this.store.Retrieve(Id);
            read.SetString(this.key, "second");
            // Storing the retrieved container is accepted because it carries the version that was
            // read.
            this.store.Store(Id, read);

            read = this.store.Retrieve(Id);
            int version;
            Assert.True(this.store.TryGetDataVersion(read, out version));
            // The first store wrote no version and the second wrote version 1, so the retrieved
            // data reports 1.
            Assert.Equal(1, version);
            Assert.Equal("second", read.GetGenericObject(this.key));
        }

        [Fact]
        public void ShorterDataLeavesNoOldBytesAndReadersShareTheFile()
        {
            var data = new PropertyContainer();
            data.SetString(this.key, new string('x', 100));
            this.store.Store(Id, data);
            // from the second store on, the data version is written too
            this.store.Store(Id, data);
            // The length is measured after the second store, so it already includes the written
            // data version.
            long length = new FileInfo(FilePath(".sds")).Length;

            data.SetString(this.key, "y");
            this.store.Store(Id, data);
            // The string shrank by 99 characters and the file by exactly 99 bytes, so no tail of
            // the longer old content is left behind.
            Assert.Equal(length - 99, new FileInfo(FilePath(".sds")).Length);

            // Another reader holding the file open with FileShare.Read must not stop Retrieve.
            using (new FileStream(FilePath(".sds"), FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Assert.Equal("y", this.store.Retrieve(Id).GetGenericObject(this.key));
            }
        }

        [Fact]
        public void StaleOrMissingDataVersionIsRefused()
        {
            var data = new PropertyContainer();
            data.SetString(this.key, "first");
            this.store.Store(Id, data);
            // This store raises the version, so data, which still has no version, is now stale.
            this.store.Store(Id, this.store.Retrieve(Id));

            Assert.Throws<SharedDataStoreException>(() => this.store.Store(Id, data));
            // A fresh container has no version and is refused as well.
            Assert.Throws<SharedDataStoreException>(() => this.store.Store(Id, new PropertyContainer()));
        }

        [Fact]
        public void NeverStoredOrDeletedIsNull()
        {
            Assert.Null(this.store.Retrieve(Id));

            this.store.Store(Id, new PropertyContainer());
            this.store.Delete(Id);

            Assert.False(File.Exists(FilePath(".sds")));
            Assert.Null(this.store.Retrieve(Id));
        }

        [Fact]
        public void CorruptFileIsRenamedToBackup()
        {
            this.store.Store(Id, new PropertyContainer());
            var bytes = File.ReadAllBytes(FilePath(".sds"));
            // Flipping every bit of the last byte makes the stored content unreadable.
            bytes[bytes.Length - 1] ^= 0xFF;
            File.WriteAllBytes(FilePath(".sds"), bytes);

            // Retrieve returns null instead of throwing, and it moves the unreadable file aside
            // with a ".bk" extension.
            Assert.Null(this.store.Retrieve(Id));
            Assert.True(File.Exists(FilePath(".bk")));
            Assert.False(File.Exists(FilePath(".sds")));
            File.Delete(FilePath(".bk"));
        }
    }
}
