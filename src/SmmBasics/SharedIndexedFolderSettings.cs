namespace Ellemex.Framework.SmmBasics
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using SmmContracts;

  /// <summary>
  /// Contains the indexed folder settings for all users.
  /// </summary>
  public class SharedIndexedFolderSettings : ISharedIndexedFolderSettings, ISharedDataStoreObject, IDisposable
  {
    #region Fields

    /// <summary>
    /// Contains the indexed folder settings as a <see cref="IndexedFolderSettings"/> object.
    /// </summary>
    private IndexedFolderSettings folderSettings;

    /// <summary>
    /// Contains the data store settings as a <see cref="SharedDataStoreObject{T}"/> object.
    /// </summary>
    private SharedDataStoreObject<IndexedFolderSettings> sharedDataStoreIndexedFolderSettings;

    #endregion

    #region Constructors and Destructors

    /// <summary>
    /// Initializes a new instance of the <see cref="SharedIndexedFolderSettings"/> class.
    /// </summary>
    /// <param name="indexFolderSetting">The indexed folder settings.</param>
    protected SharedIndexedFolderSettings(IndexedFolderSettings indexFolderSetting)
    {
      // The store object is not created here; the first access to
      // SharedDataStoreIndexedFolderSettings creates it, so constructing this object never touches
      // the shared store.
      this.folderSettings = indexFolderSetting;
    }
    #endregion
    
    #region Public events and properties

    /// <summary>
    /// Stores the current settings.
    /// </summary>
    public void Store()
    {
      // If storing fails, the local changes are merged into a freshly retrieved copy and stored
      // again. A second failure propagates to the caller.
      try
      {
        this.SharedDataStoreIndexedFolderSettings.Store();
      }
      catch (SharedDataStoreException)
      {
        // A separate settings object receives the stored values, so the local values are merged on
        // top of them rather than replacing them.
        var actualSettings = this.IndexedFolderSettings.Create();
        using (var sharedDataStore = new SharedIndexedFolderSettings(actualSettings))
        {
          // Retrieve must run before Merge so that the merge starts from the current stored state.
          sharedDataStore.Retrieve();
          actualSettings.Merge(this.IndexedFolderSettings);
          sharedDataStore.SharedDataStoreIndexedFolderSettings.Store();
        }
      }
    }

    /// <summary>
    /// Retrieves the settings.
    /// </summary>
    public void Retrieve()
    {
      this.SharedDataStoreIndexedFolderSettings.Retrieve();
    }

    /// <summary>
    /// The event to notify that the shared data has been changed.
    /// </summary>
    public event SharedDataChangedEventHandler DataChanged
    {
      add
      {
        this.SharedDataStoreIndexedFolderSettings.DataChanged += value;
      }

      remove
      {
        this.SharedDataStoreIndexedFolderSettings.DataChanged -= value;
      }
    }

    /// <summary>
    /// Gets the data version.
    /// </summary>
    /// <value>The data version.</value>
    public int DataVersion
    {
      get
      {
        return this.SharedDataStoreIndexedFolderSettings.DataVersion;
      }
    }

    /// <summary>
    /// Gets the fresh data version.
    /// </summary>
    /// <value>The fresh data version.</value>
    public int FreshDataVersion
    {
      get
      {
        return this.SharedDataStoreIndexedFolderSettings.FreshDataVersion;
      }
    }

    /// <summary>
    /// Adds a folder to the list.
    /// </summary>
    /// <param name="folderId">The id of the folder to add to the indexed folder list.</param>
    public void AddFolder(IMediaObjectId folderId)
    {
      // Add reports whether the list changed. A duplicate add therefore writes nothing.
      if (this.IndexedFolderSettings.Folders.Add(folderId))
      {
        Store();
      }
    }

    /// <summary>
    /// Adds a folders to the list.
    /// </summary>
    /// <param name="folderIds">The ids of the folders to add to the indexed folder list.</param>
    public void AddFolders(IEnumerable<IMediaObjectId> folderIds)
    {
      if (this.IndexedFolderSettings.Folders.Add(folderIds))
      {
        Store();
      }
    }

    /// <summary>
    /// Removes the folder from the list.
    /// </summary>
    /// <param name="folderId">The id of the folder to remove from the indexed folder list.</param>
    public void RemoveFolder(IMediaObjectId folderId)
    {
      // Unlike AddFolder, this always stores, even when the id was not in the list.
      this.IndexedFolderSettings.Folders.Remove(folderId);
      Store();
    }

    /// <summary>
    /// Clears the list of indexed folders.
    /// </summary>
    public void Clear()
    {
      // Stores even when the list was already empty.
      this.IndexedFolderSettings.Folders.Clear();
      Store();
    }

    /// <summary>
    /// Handles the change of a old folder id to a new folder id.
    /// </summary>
    /// <param name="oldId">The old id of the changed folder.</param>
    /// <param name="newId">The new id of the changed folder.</param>
    public void MediaObjectIdsChanged(IMediaObjectId oldId, IMediaObjectId newId)
    {
      this.IndexedFolderSettings.Folders.Change(oldId, newId);
      Store();
    }

    /// <summary>
    /// Gets the folder ids of the indexed folders.
    /// </summary>
    /// <value>The folder ids of the indexed folders.</value>
    public IList<IMediaObjectId> FolderIds
    {
      get
      {
        return this.IndexedFolderSettings.FolderList;
      }
    }

    /// <summary>
    /// Gets the com folder ids of the indexed folders.
    /// </summary>
    /// <value>The com folder ids of the indexed folders.</value>
    public System.Collections.IEnumerable ComFolderIds
    {
      get
      {
        // Returns the same list as FolderIds, typed as the non-generic IEnumerable.
        return FolderIds;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to index small files.
    /// </summary>
    /// <value><c>true</c> if small files are to be indexed, otherwise <c>false</c>.</value>
    public bool IndexSmallFiles
    {
      get
      {
        return this.IndexedFolderSettings.IndexSmallFiles;
      }

      // Every set stores, even when the value is unchanged.
      set
      {
        this.IndexedFolderSettings.IndexSmallFiles = value;
        Store();
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to include windows library for indexing.
    /// </summary>
    /// <value>
    /// <c>true</c> if windows library should be indexed, otherwise <c>false</c>.
    /// </value>
    public bool IncludeWindowsLibrary
    {
      get
      {
        return this.IndexedFolderSettings.IncludeWindowsLibrary;
      }

      set
      {
        this.IndexedFolderSettings.IncludeWindowsLibrary = value;
        Store();
      }
    }

    #endregion

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        // The field is only set once the lazy property has run, so it can still be null here.
        if (this.sharedDataStoreIndexedFolderSettings != null)
        {
          this.sharedDataStoreIndexedFolderSettings.Dispose();
        }
      }
    }

    #region Private Methods

    /// <summary>
    /// Gets the shared data store indexed folder settings as a <see cref="SharedDataStoreObject{T}"/>
    /// object. This function creates a shared data store indexed folder settings object if necessary.
    /// </summary>
    /// <value>The shared data store indexed folder settings.</value>
    private SharedDataStoreObject<IndexedFolderSettings> SharedDataStoreIndexedFolderSettings
    {
      get
      {
        // On first access this creates the store object and retrieves it. Any failure propagates
        // as SharedDataStoreException, so any member of this class can throw it.
        try
        {
          if (this.sharedDataStoreIndexedFolderSettings == null)
          {
            this.sharedDataStoreIndexedFolderSettings = new SharedDataStoreObject<IndexedFolderSettings>(this.folderSettings);
            this.sharedDataStoreIndexedFolderSettings.Retrieve();

            // DataVersion and FreshDataVersion read back through this property. The field is
            // already assigned at this point, so this does not create a second store object. When
            // the versions are equal after Retrieve, the settings are initialized.
            if (this.DataVersion == this.FreshDataVersion)
            {
              this.IndexedFolderSettings.Initialize();
            }
          }
        }
        catch (SharedDataStoreException)
        {
          // The field is reset before disposing so that the next access retries creation rather
          // than returning a half-initialized object. The bare throw keeps the original exception
          // and its stack.
          var temp = this.sharedDataStoreIndexedFolderSettings;
          this.sharedDataStoreIndexedFolderSettings = null;
          if (temp != null)
          {
            temp.Dispose();
          }

          throw;
        }

        return this.sharedDataStoreIndexedFolderSettings;
      }
    }

    /// <summary>
    /// Gets the shared data store indexed folder settings as a <see cref="IndexedFolderSettings"/>
    /// object.
    /// </summary>
    /// <value>The shared data store indexed folder settings.</value>
    private IndexedFolderSettings IndexedFolderSettings
    {
      get
      {
        // Storable is the settings object that is wrapped by the store, not a copy made here.
        return this.SharedDataStoreIndexedFolderSettings.Storable;
      }
    }
    #endregion
  }
}
