namespace Ellemex.Framework.SmmBasics
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Extensions;
  using SmmContracts;

  /// <summary>
  /// Contains a list of recent files accessed by users.
  /// </summary>
  /// <remarks>
  /// This can be used to store a small history of files used from within the UI.
  /// </remarks>
  public class RecentFiles : IPropertyContainerStorable
  {
    #region Fields

    /// <summary>
    /// Contains the recent files as a <see cref="MediaObjectIdList"/> object.
    /// </summary>
    private MediaObjectIdList recentFileIds = new MediaObjectIdList("RecentFiles", true);

    #endregion

    #region Constructors and destructors

    /// <summary>
    /// Initializes a new instance of the <see cref="RecentFiles"/> class.
    /// </summary>
    public RecentFiles()
    {
      // Caps the history at 100 entries; once a 101st file is used, the oldest entry is dropped.
      this.recentFileIds.UseMaxCount = true;
      this.recentFileIds.MaxFilesCount = 100;
    }

    #endregion

    #region Public methods and properties

    /// <summary>
    /// Gets or sets the maximum files count. Setting this member greater zero will remove
    /// older files from the list that exceed the count.
    /// </summary>
    /// <value>The maximum files count.</value>
    public int MaxFilesCount
    {
      get
      {
        return recentFileIds.MaxFilesCount;
      }

      set
      {
        // Passed straight to the list. Per the summary, values greater than zero trim older
        // entries beyond the count.
        recentFileIds.MaxFilesCount = value;
      }
    }

    /// <summary>
    /// Gets the file ids where the newer files are at the beginning of the list.
    /// </summary>
    /// <value>The file ids.</value>
    public IList<IMediaObjectId> FileIds
    {
      get
      {
        return recentFileIds.MediaObjectIds;
      }
    }

    /// <summary>
    /// Fixed id under which this list is stored; it does not vary per instance.
    /// </summary>
    public SharedObjectId Id
    {
      get
      {
        return SharedObjectId.RecentFiles;
      }
    }

    /// <summary>
    /// Fixed message id reported as the change notification for this list.
    /// </summary>
    public SimpleIpcMessage ChangeMessageId
    {
      get
      {
        return SimpleIpcMessage.RecentFilesChanged;
      }
    }

    /// <summary>
    /// Called when a file was used and will be added to the recent files list.
    /// </summary>
    /// <param name="fileId">The id of the media file.</param>
    public void OnFileUsed(IMediaObjectId fileId)
    {
      recentFileIds.Add(fileId);
    }

    /// <summary>
    /// Called when a file was used and will be added to the recent files list.
    /// </summary>
    /// <param name="fileIds">The ids of the media files.</param>
    public void OnFilesUsed(IEnumerable<IMediaObjectId> fileIds)
    {
      recentFileIds.Add(fileIds);
    }

    /// <summary>
    /// Called when a file was removed of accessed by the user and insured that the file entry
    /// is removed.
    /// </summary>
    /// <param name="fileId">The id of the media file.</param>
    public void OnFileRemoved(IMediaObjectId fileId)
    {
      recentFileIds.Remove(fileId);
    }

    /// <summary>
    /// Called when a file was changed and updates the id of the recent files.
    /// </summary>
    /// <param name="oldFileId">The old file id.</param>
    /// <param name="newFileId">The new file id.</param>
    public void OnFileChanged(IMediaObjectId oldFileId, IMediaObjectId newFileId)
    {
      recentFileIds.Change(oldFileId, newFileId);
    }

    /// <summary>
    /// Merges the specified other recent files object.
    /// </summary>
    /// <param name="other">The other.</param>
    public void Merge(RecentFiles other)
    {
      if (other == null)
      {
        throw new ArgumentNullException("other");
      }

      // FileIds lists newer files first, so the other list is replayed oldest first. Its newest
      // file is then the last one added and ends up as the most recent entry.
      OnFilesUsed(other.FileIds.Reverse());
    }

    public void ToPropertyContainer(IPropertyContainer container)
    {
      // Serialization is left to the underlying list, which was created under the name
      // "RecentFiles".
      recentFileIds.AddToPropertyContainer(container);
    }

    public void FromPropertyContainer(IPropertyContainer container)
    {
      recentFileIds.ReadFromPropertyContainer(container);
    }
    #endregion
  }
}
