namespace Ellemex.Framework.SmmBasics
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Extensions;
  using SmmContracts;

  /// <summary>
  /// Implements lists of ordered MediaObjectIDs (corresponding to their access time, newer
  /// objects are located at the beginning) that are loaded and stored.
  /// </summary>
  public class MediaObjectIdList
  {
    #region Fields

    /// <summary>
    /// Contains the maximum number of last used files that should be stored. Older files that
    /// are not accessed will be deleted.
    /// </summary>
    private int maxFilesCount;

    /// <summary>
    /// Contains the information whether files added to the list already existing in this list
    /// should be moved to the beginning of the list.
    /// </summary>
    private bool moveToFrontIfExisting;

    /// <summary>
    /// Contains a <see cref="IPropertyKey"/> object for the maximum count of files entry.
    /// </summary>
    private IPropertyKey maxCountKey;

    /// <summary>
    /// Contains a <see cref="IPropertyKey"/> object for the MediaObjectIds entry.
    /// </summary>
    private IPropertyKey mediaObjectIdsKey;

    /// <summary>
    /// Contains a <see cref="IPropertyKey"/> object for the use-max entry.
    /// </summary>
    private IPropertyKey useMaxKey;

    /// <summary>
    /// Contains the list of sorted MediaObjectIDs of this object.
    /// </summary>
    private List<IMediaObjectId> mediaObjectIds = new List<IMediaObjectId>();

    #endregion

    #region Constructors and destructors

    /// <summary>
    /// Initializes a new instance of the <see cref="MediaObjectIdList" /> class.
    /// </summary>
    /// <param name="keyPrefix">The key prefix.</param>
    /// <param name="moveToFrontIfExisting">If set to <c>true</c> move new added media object id
    /// to the front of the <see cref="mediaObjectIds"/> if it existed before.</param>
    /// <exception cref="System.ArgumentNullException">
    /// If <paramref name="keyPrefix"/> is <c>null</c>.
    /// </exception>
    public MediaObjectIdList(string keyPrefix, bool moveToFrontIfExisting)
    {
      // An empty prefix is rejected too, with the same exception.
      if (string.IsNullOrEmpty(keyPrefix))
      {
        throw new ArgumentNullException("keyPrefix");
      }

      // A prefix of "Recent" gives "Recent.MaxCount", "Recent.MediaObjectIds" and
      // "Recent.UseMaxCount". Two lists with the same prefix overwrite each other in a container.
      this.maxCountKey = PropertyKeyFactory.CreateFromCustomKey(keyPrefix + ".MaxCount");
      this.mediaObjectIdsKey = PropertyKeyFactory.CreateFromCustomKey(keyPrefix + ".MediaObjectIds");
      this.useMaxKey = PropertyKeyFactory.CreateFromCustomKey(keyPrefix + ".UseMaxCount");
      this.moveToFrontIfExisting = moveToFrontIfExisting;
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Adds the specified media object id to the list. When already contained within the list,
    /// the id is moved to the first place.
    /// </summary>
    /// <param name="mediaObjectId">The media object id.</param>
    /// <returns><c>true</c> if media object id was added, <c>false</c> otherwise.</returns>
    public bool Add(IMediaObjectId mediaObjectId)
    {
      if (mediaObjectId == null)
      {
        throw new ArgumentNullException("mediaObjectId");
      }

      bool result = false;
      // An existing id stays in place and false is returned, unless moveToFrontIfExisting is set.
      // In that case the id moves to the front and true is returned, although the count is
      // unchanged.
      if (!this.mediaObjectIds.Contains(mediaObjectId) || this.moveToFrontIfExisting)
      {
        this.mediaObjectIds.Remove(mediaObjectId);
        this.mediaObjectIds.Insert(0, mediaObjectId);

        // At most one entry, the oldest, is dropped. With UseMaxCount set and MaxFilesCount at 0,
        // the new id itself is removed again, yet true is returned.
        if (this.mediaObjectIds.Count > this.maxFilesCount && UseMaxCount)
        {
          this.mediaObjectIds.RemoveAt(this.mediaObjectIds.Count - 1);
        }

        result = true;
      }

      return result;
    }

    /// <summary>
    /// Adds the specified media object ids  to the list. When already contained within the list,
    /// the id is moved to the first place.
    /// </summary>
    /// <param name="fileIds">The media object ids.</param>
    /// <returns><c>true</c> if media object id was added, <c>false</c> otherwise.</returns>
    public bool Add(IEnumerable<IMediaObjectId> fileIds)
    {
      if (fileIds == null)
      {
        throw new ArgumentNullException("fileIds");
      }

      bool result = false;
      // Ids are inserted in order, so the last one ends up first. A null element throws after the
      // earlier ones were already added.
      foreach (IMediaObjectId fileId in fileIds)
      {
        if (Add(fileId))
        {
          result = true;
        }
      }

      return result;
    }

    /// <summary>
    /// Removes the specified media object id from the list.
    /// </summary>
    /// <param name="mediaObjectId">The media object id.</param>
    public void Remove(IMediaObjectId mediaObjectId)
    {
      this.mediaObjectIds.Remove(mediaObjectId);
    }

    /// <summary>
    /// Changes the id in the list at the matching position.
    /// </summary>
    /// <param name="oldMediaObjectId">The old file id.</param>
    /// <param name="newMediaObjectId">The new file id.</param>
    public void Change(IMediaObjectId oldMediaObjectId, IMediaObjectId newMediaObjectId)
    {
      // newMediaObjectId must not be null, because the duplicate check below calls Equals on it
      // even when oldMediaObjectId is absent.
      int index = this.mediaObjectIds.FindIndex(fileid => fileid.Equals(oldMediaObjectId));
      if (index >= 0 && index < this.mediaObjectIds.Count)
      {
        this.mediaObjectIds[index] = newMediaObjectId;
      }

      // clean up duplicates
      while (this.mediaObjectIds.Count(moid => newMediaObjectId.Equals(moid)) > 1)
      {
        int i;
        // Searching from the end keeps the copy nearest the front. For example, [B, A, C] with A
        // changed to C ends as [B, C].
        for (i = this.mediaObjectIds.Count - 1; i >= 0; i--)
        {
          if (newMediaObjectId.Equals(this.mediaObjectIds[i]))
          {
            break;
          }
        }

        if (i >= 0)
        {
          this.mediaObjectIds.RemoveAt(i);
        }
      }
    }

    /// <summary>
    /// Clears the list.
    /// </summary>
    public void Clear()
    {
      this.mediaObjectIds.Clear();
    }

    #endregion

    #region Public properties

    /// <summary>
    /// Gets or sets the maximum files count. Setting this member greater zero will remove
    /// older files from the list that exceed the count.
    /// </summary>
    /// <value>The maximum files count.</value>
    public int MaxFilesCount
    {
      get
      {
        return this.maxFilesCount;
      }

      set
      {
        // Negative values become zero. Trimming drops the oldest entries and happens only while
        // UseMaxCount is true, and turning UseMaxCount on later does not trim.
        this.maxFilesCount = value < 0 ? 0 : value;
        while (this.mediaObjectIds.Count > this.maxFilesCount && UseMaxCount)
        {
          this.mediaObjectIds.RemoveAt(this.mediaObjectIds.Count - 1);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to use the maximum count of files. When set
    /// to <c>true</c> the <see cref="MaxFilesCount"/> should be greater zero.
    /// </summary>
    /// <value><c>true</c> if max files count should be used, otherwise <c>false</c>.</value>
    public bool UseMaxCount { get; set; }

    /// <summary>
    /// Gets a list of all media object ids in order.
    /// </summary>
    /// <value>List of all media object ids in order.</value>
    public IList<IMediaObjectId> MediaObjectIds
    {
      get
      {
        // This is the live list, so changes made through it bypass the count limit and the
        // duplicate handling.
        return this.mediaObjectIds;
      }
    }

    #endregion

    #region Internal methods

    /// <summary>
    /// Adds this object to a service message object.
    /// </summary>
    /// <param name="container">The property container object.</param>
    public void AddToPropertyContainer(IPropertyContainer container)
    {
      if (container == null)
      {
        throw new ArgumentNullException("container");
      }

      container.SetInt32(this.maxCountKey, MaxFilesCount);
      container.SetBoolean(this.useMaxKey, UseMaxCount);

      List<string> fileIdList = new List<string>();
      foreach (IMediaObjectId fileId in this.mediaObjectIds)
      {
        // This ToString output is what ReadFromPropertyContainer passes back to the MediaObjectId
        // constructor.
        fileIdList.Add(fileId.ToString());
      }

      container.SetStringList(this.mediaObjectIdsKey, fileIdList);
    }

    /// <summary>
    /// Reads from property container.
    /// </summary>
    /// <param name="container">The property container object.</param>
    public void ReadFromPropertyContainer(IPropertyContainer container)
    {
      if (container == null)
      {
        throw new ArgumentNullException("container");
      }

      MaxFilesCount = container.GetInt32(this.maxCountKey);
      UseMaxCount = container.GetBoolean(this.useMaxKey);

      // Loaded ids bypass Add, so neither the count limit nor the duplicate handling applies to
      // them. The trim in the MaxFilesCount setter above acted on the old list.
      mediaObjectIds.Clear();
      foreach (string fileIdString in container.GetStringList(this.mediaObjectIdsKey))
      {
        mediaObjectIds.Add(new MediaObjectId(fileIdString));
      }
    }

    #endregion
  }
}
