/*
 * Checks SharedRecentFiles, a most-recent-first list of media ids kept in the RecentFiles shared
 * object. The facts cover ordering, the capacity limit, renames and removals, merging when two
 * instances store, and the DataChanged notice to other instances. The constructor and Dispose
 * delete the stored object, and the collection attribute keeps these facts from running alongside
 * SharedDataStoreTests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ellemex.Framework.SmmContracts;
using Xunit;

namespace Ellemex.Framework.SmmBasics.Tests
{
    [Collection("RecentFiles.sds")]
    public class SharedRecentFilesTests : IDisposable
    {
        public SharedRecentFilesTests()
        {
            this.Dispose();
        }

        public void Dispose()
        {
            using (var store = new SharedDataStore())
            {
                store.Delete(SharedObjectId.RecentFiles);
            }
        }

        private static IMediaObjectId Id(string id)
        {
            return new MediaObjectId(id);
        }

        private static string Names(SharedRecentFiles files)
        {
            return string.Join(" ", files.FileIds);
        }

        /// <summary>
        /// Retrieve loads the stored state, and every fact except the merge one starts from an
        /// instance made this way.
        /// </summary>
        private static SharedRecentFiles Retrieved()
        {
            var files = new SharedRecentFiles();
            files.Retrieve();
            return files;
        }

        [Fact]
        public void UsedFilesComeFirstAndPersist()
        {
            using (var files = Retrieved())
            {
                files.OnFileUsed(Id("a"));
                files.OnFilesUsed(new[] { Id("b"), Id("c") });
                // The newest file comes first, and within a batch the last id listed ends up
                // first.
                Assert.Equal("c b a", Names(files));
                files.OnFileUsed(Id("a"));
                // Using a listed file again moves it to the front without duplicating it.
                Assert.Equal("a c b", Names(files));
                files.MaxFilesCount = 2;
                // Lowering MaxFilesCount to 2 drops the oldest entry, b.
                Assert.Equal("a c", Names(files));
                files.OnFileUsed(Id("d"));
                Assert.Equal("d a", Names(files));
                files.OnFileChanged(Id("a"), Id("e"));
                // OnFileChanged replaces the id in its place.
                Assert.Equal("d e", Names(files));
                files.OnFileChanged(Id("e"), Id("d"));
                // Renaming e to d, which is already listed, leaves a single d.
                Assert.Equal("d", Names(files));
                files.OnFileUsed(Id("f"));
                files.OnFileRemoved(Id("d"));
            }

            using (var files = Retrieved())
            {
                // Only f remains once d is removed, and the capacity of 2 was persisted as well.
                Assert.Equal("f", Names(files));
                Assert.Equal(2, files.MaxFilesCount);
            }
        }

        [Fact]
        public void StoreAfterAnotherInstanceStoredMerges()
        {
            using (var first = Retrieved())
            using (var second = new SharedRecentFiles())
            {
                first.OnFileUsed(Id("a"));
                // The second instance loads a and stores b. The first instance then stores c
                // without reloading, and the final "c a b" shows it merged b instead of
                // overwriting it.
                second.Retrieve();
                second.OnFileUsed(Id("b"));
                first.OnFileUsed(Id("c"));
            }

            using (var files = Retrieved())
            {
                Assert.Equal("c a b", Names(files));
            }
        }

        [Fact]
        public void DataChangedTellsTheOtherInstances()
        {
            using (var storing = Retrieved())
            using (var other = Retrieved())
            {
                var otherChanged = new ManualResetEventSlim();
                bool storingChanged = false;
                storing.DataChanged += (sender, e) => storingChanged = true;
                other.DataChanged += (sender, e) => otherChanged.Set();

                storing.OnFileUsed(Id("a"));

                // The other instance is notified asynchronously, hence the wait. The pause then
                // gives time for a wrongful notice to the storing instance, which must not be told
                // of its own store.
                Assert.True(otherChanged.Wait(10000));
                Thread.Sleep(200);
                Assert.False(storingChanged);
            }
        }
    }
}
