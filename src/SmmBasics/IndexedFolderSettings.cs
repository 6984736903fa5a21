namespace Ellemex.Framework.SmmBasics
{
  using System;
  using System.Collections.Generic;
  using SmmContracts;

  /// <summary>
  /// Contains the indexed folder settings for the <see cref="IndexedFolderSettings"/> class.
  /// </summary>
  public abstract class IndexedFolderSettings : IPropertyContainerStorable
  {
    /// <summary>
    /// Contains the folder-MediaObjectIDs as a list of <see cref="IMediaObjectId"/> objects.
    /// </summary>
    private MediaObjectIdList folderListInternal;

    /// <summary>
    /// Contains a <see cref="IPropertyKey"/> object to save the property key for indexing
    /// of small files.
    /// </summary>
    private IPropertyKey indexSmallFilesKey = PropertyKeyFactory.CreateFromCustomKey("indexSmallFiles");

    /// <summary>
    /// Contains a <see cref="IPropertyKey"/> object to save the property key for indexing
    /// of the Windows library.
    /// </summary>
    private IPropertyKey includeWindowsLibraryKey = PropertyKeyFactory.CreateFromCustomKey("includeWindowsLibrary");

    /// <summary>
    /// Initializes a new instance of the <see cref="IndexedFolderSettings"/> class.
    /// </summary>
    protected IndexedFolderSettings()
    {
      // Folders hands out this same instance, so callers see every later load and merge.
      // FolderList exposes its ids.
      folderListInternal = new MediaObjectIdList("IndexedFolderSettings", false);
    }

    /// <summary>
    /// Returns a new, empty instance of the same concrete type, not a copy of this one. Subclass
    /// constructors set Id and ChangeMessageId.
    /// </summary>
    public abstract IndexedFolderSettings Create();

    public abstract void Initialize();

    /// <summary>
    /// Gets the <see cref="SharedObjectId"/> for this settings object.
    /// </summary>
    /// <value>The shared object id.</value>
    public SharedObjectId Id { get; protected set; }

    /// <summary>
    /// Gets the identifier changed message as <see cref="SimpleIpcMessage"/>.
    /// </summary>
    /// <value> The shared changed message identifier changed message.</value>
    public SimpleIpcMessage ChangeMessageId { get; protected set; }

    /// <summary>
    /// Gets the list of folder media object ids.
    /// </summary>
    /// <value>The folder list.</value>
    public IList<IMediaObjectId> FolderList
    {
      get
      {
        return folderListInternal.MediaObjectIds;
      }
    }

    /// <summary>
    /// Exposes the list object itself rather than only its ids, so callers can use its own
    /// container and merge methods.
    /// </summary>
    public MediaObjectIdList Folders
    {
      get
      {
        return folderListInternal;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to index small files.
    /// </summary>
    /// <value><c>true</c> if indexing of small files should be done, otherwise <c>false</c>.
    /// </value>
    public bool IndexSmallFiles { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to include windows library for indexing.
    /// </summary>
    /// <value>
    /// <c>true</c> if windows library should be indexed, otherwise <c>false</c>.
    /// </value>
    public bool IncludeWindowsLibrary { get; set; }

    /// <summary>
    /// Persists this instance on the specified container.
    /// </summary>
    /// <param name="container">The container where this instance should be persisted on.</param>
    public void ToPropertyContainer(IPropertyContainer container)
    {
      if (container == null)
      {
        throw new ArgumentNullException("container");
      }

      // The key strings are the stored identifiers. Renaming either one stops previously stored
      // values from being found. FromPropertyContainer must read with the same keys.
      container.SetBoolean(this.indexSmallFilesKey, IndexSmallFiles);
      container.SetBoolean(this.includeWindowsLibraryKey, IncludeWindowsLibrary);
      folderListInternal.AddToPropertyContainer(container);
    }

    /// <summary>
    /// Load this instance from the specified container.
    /// </summary>
    /// <param name="container">The container where this instance should be loaded from.</param>
    public void FromPropertyContainer(IPropertyContainer container)
    {
      if (container == null)
      {
        throw new ArgumentNullException("container");
      }

      IndexSmallFiles = container.GetBoolean(this.indexSmallFilesKey);
      IncludeWindowsLibrary = container.GetBoolean(this.includeWindowsLibraryKey);
      // Fills the existing list instead of replacing it. Whether earlier entries survive depends
      // on MediaObjectIdList.
      folderListInternal.ReadFromPropertyContainer(container);
    }

    /// <summary>
    /// Merges only the folder list. IndexSmallFiles and IncludeWindowsLibrary keep this instance's
    /// values, and the other settings' flags are ignored.
    /// </summary>
    public void Merge(IndexedFolderSettings settings)
    {
      if (settings == null)
      {
        throw new ArgumentNullException("settings");
      }

      // Duplicate handling is left to MediaObjectIdList.Add.
      folderListInternal.Add(settings.folderListInternal.MediaObjectIds);
    }
  }
}
