/*
 * Checks that the consumer and advanced-hobbyist indexed-folder settings each persist their folder
 * ids and two flags across instances without leaking into each other, and that Clear empties the
 * stored state. The constructor calls Dispose to delete both stored objects, so every fact starts
 * with no saved settings.
 */
using System;
using System.Linq;
using Ellemex.Framework.SmmContracts;
using Xunit;

namespace Ellemex.Framework.SmmBasics.Tests
{
    public class SharedIndexedFolderSettingsTests : IDisposable
    {
        public SharedIndexedFolderSettingsTests()
        {
            this.Dispose();
        }

        public void Dispose()
        {
            using (var store = new SharedDataStore())
            {
                store.Delete(SharedObjectId.IndexedFolderSettingsConsumer);
                store.Delete(SharedObjectId.IndexedFolderSettingsAdvancedHobbyist);
            }
        }

        private static IMediaObjectId Id(string id)
        {
            return new MediaObjectId(id);
        }

        /// <summary>
        /// Shared by both facts: create makes the settings under test and other makes the other
        /// kind. Changes are expected to be saved by the time an instance is disposed, since each
        /// check uses a new instance.
        /// </summary>
        private static void Persists(Func<SharedIndexedFolderSettings> create, Func<SharedIndexedFolderSettings> other)
        {
            using (var settings = create())
            {
                settings.AddFolder(Id("a"));
                settings.AddFolders(new[] { Id("b"), Id("c") });
                settings.RemoveFolder(Id("b"));
                // The rename turns a into d. After b is removed, the stored ids are c then d.
                settings.MediaObjectIdsChanged(Id("a"), Id("d"));
                settings.IndexSmallFiles = true;
                settings.IncludeWindowsLibrary = true;
            }

            using (var settings = create())
            using (var others = other())
            {
                Assert.Equal("c d", string.Join(" ", settings.FolderIds));
                Assert.True(settings.IndexSmallFiles && settings.IncludeWindowsLibrary);
                // The other kind of settings stays empty, which shows the two persist apart.
                Assert.Empty(others.FolderIds);
                Assert.False(others.IndexSmallFiles || others.IncludeWindowsLibrary);
                // Clear must persist too, because the third instance sees no folders.
                settings.Clear();
            }

            using (var settings = create())
            {
                Assert.Empty(settings.FolderIds);
            }
        }

        [Fact]
        public void ConsumerSettingsPersistApartFromAdvancedHobbyist()
        {
            Persists(() => new SharedIndexedFolderSettingsConsumer(), () => new SharedIndexedFolderSettingsAdvancedHobbyist());
        }

        [Fact]
        public void AdvancedHobbyistSettingsPersistApartFromConsumer()
        {
            Persists(() => new SharedIndexedFolderSettingsAdvancedHobbyist(), () => new SharedIndexedFolderSettingsConsumer());
        }
    }
}
