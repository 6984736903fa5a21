namespace Ellemex.Framework.SmmBasics
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.InteropServices;
  using Extensions;
  using SmmContracts;

  /// <summary>
  /// Contains a list of recent files accessed by users as a
  /// <see cref="ISharedRecentFiles" /> object.
  /// </summary>
  /// <remarks>
  /// This can be used to store a small history of files used from within the UI.
  /// </remarks>
  [ComVisible(true)]
  [Guid("AC8A3F9D-9D95-4126-9E89-96543B7E6737")]
  public class SharedRecentFiles : ISharedRecentFiles, ISharedDataStoreObject, IDisposable
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="SharedRecentFiles"/> class.
    /// </summary>
    public SharedRecentFiles()
    {
      // The store object is created eagerly here. Stored values are only loaded by calling
      // Retrieve.
      SharedDataStoreRecentFiles = new SharedDataStoreObject<RecentFiles>(new RecentFiles());
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SharedRecentFiles"/> class.
    /// </summary>
    /// <param name="recentFiles">The recent files.</param>
    internal SharedRecentFiles(RecentFiles recentFiles)
    {
      // Used by Store to wrap a separate RecentFiles instance when it retries.
      SharedDataStoreRecentFiles = new SharedDataStoreObject<RecentFiles>(recentFiles);
    }
    
    #endregion

    #region Public methods

    public void Retrieve()
    {
      SharedDataStoreRecentFiles.Retrieve();
    }

    public void Store()
    {
      // If storing fails, the local list is merged into a freshly retrieved copy and stored again.
      // A second failure propagates to the caller.
      try
      {
        SharedDataStoreRecentFiles.Store();
      }
      catch (SharedDataStoreException)
      {
        var actualValues = new RecentFiles();
        using (var sds = new SharedRecentFiles(actualValues))
        {
          // Retrieve must run before Merge so that the local entries are merged onto the current
          // stored list.
          sds.Retrieve();
          actualValues.Merge(RecentFiles);
          sds.SharedDataStoreRecentFiles.Store();
        }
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
        return SharedDataStoreRecentFiles.DataVersion;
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
        // This is a fixed value of -1 and is not read from the store.
        return -1;
      }
    }

    /// <summary>
    /// The event to notify that the shared data has been changed.
    /// </summary>
    public event SharedDataChangedEventHandler DataChanged
    {
      add
      {
        SharedDataStoreRecentFiles.DataChanged += value;
      }

      remove
      {
        SharedDataStoreRecentFiles.DataChanged -= value;
      }
    }

    /// <summary>
    /// Called when a file was used and the file should get first position in the recent files list.
    /// </summary>
    /// <param name="fileId">The id of the media file.</param>
    public void OnFileUsed(IMediaObjectId fileId)
    {
      // Each call stores immediately. OnFilesUsed stores once for the whole batch.
      RecentFiles.OnFileUsed(fileId);
      Store();
    }

    /// <summary>
    /// Called when files were used and the files should get first positions in the recent files list.
    /// </summary>
    /// <param name="fileIds">The ids of the media files.</param>
    public void OnFilesUsed(IEnumerable<IMediaObjectId> fileIds)
    {
      RecentFiles.OnFilesUsed(fileIds);
      Store();
    }

    /// <summary>
    /// Called when a file was removed of accessed by the user and insured that the file entry
    /// is removed.
    /// </summary>
    /// <param name="fileId">The id of the media file.</param>
    public void OnFileRemoved(IMediaObjectId fileId)
    {
      RecentFiles.OnFileRemoved(fileId);
      Store();
    }

    /// <summary>
    /// Called when a file was changed and updates the id of the recent files.
    /// </summary>
    /// <param name="oldFileId">The old file id.</param>
    /// <param name="newFileId">The new file id.</param>
    public void OnFileChanged(IMediaObjectId oldFileId, IMediaObjectId newFileId)
    {
      RecentFiles.OnFileChanged(oldFileId, newFileId);
      Store();
    }

    /// <summary>
    /// Gets the file ids where the newer files are at the beginning of the list.
    /// </summary>
    /// <value>The file ids.</value>
    public IList<IMediaObjectId> FileIds
    {
      get
      {
        return RecentFiles.FileIds;
      }
    }

    /// <summary>
    /// Returns the same list as FileIds, typed as the non-generic IEnumerable.
    /// </summary>
    public System.Collections.IEnumerable ComFileIds
    {
      get
      {
        return RecentFiles.FileIds;
      }
    }
    /// <summary>
    /// Gets or sets the maximum files count. Setting this member greater zero will remove
    /// older files from the list that exceed the count.
    /// </summary>
    /// <value>The maximum files count.</value>
    public int MaxFilesCount
    {
      get
      {
        return RecentFiles.MaxFilesCount;
      }

      // Every set stores, even when the value is unchanged.
      set
      {
        RecentFiles.MaxFilesCount = value;
        Store();
      }
    }
    #endregion

    #region IDisposable Members

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (SharedDataStoreRecentFiles != null)
        {
          SharedDataStoreRecentFiles.Dispose();
        }
      }
    }
    #endregion
    
    #region Private Methods

    /// <summary>
    /// Gets the recent files as a <see cref="RecentFiles"/> object.
    /// </summary>
    /// <value>The recent files.</value>
    private RecentFiles RecentFiles
    {
      get
      {
        // Storable is the RecentFiles object wrapped by the store.
        return SharedDataStoreRecentFiles.Storable;
      }
    }

    /// <summary>
    /// Gets or sets the shared data store recent files.
    /// </summary>
    /// <value>The shared data store recent files.</value>
    private SharedDataStoreObject<RecentFiles> SharedDataStoreRecentFiles
    {
      get;
      set;
    }

    #endregion
  }
}
