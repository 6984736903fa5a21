namespace Ellemex.Framework.SmmBasics
{
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Globalization;
  using System.IO;
  using Extensions;
  using SmmContracts;
  using Toolkit;

  /// <summary>
  /// Generic class for saving smm serializable objects across instances. Read and write operations
  /// are thread safe.
  /// </summary>
  internal class SharedDataStore : ISharedDataStore
  {
    /// <summary>
    /// Invalid version number.
    /// </summary>
    private const int freshDataVersion = -1;

    #region Fields

    /// <summary>
    /// Key for dataversion property.
    /// This is a key in property container.
    /// </summary>
    private IPropertyKey dataVersionKey = PropertyKeyFactory.CreateFromCustomKey("SDSDataVersion");

    #endregion

    #region Constructors and destructors

    /// <summary>
    /// Initializes a new instance of the <see cref="SharedDataStore" /> class.
    /// </summary>
    public SharedDataStore()
    {
    }

    /// <summary>
    /// Finalizes an instance of the <see cref="SharedDataStore" /> class.
    /// </summary>
    ~SharedDataStore()
    {
      // Reached only when Dispose was not called, since Dispose suppresses finalization.
      this.NotDisposedError();
    }

    #endregion

    #region Public methods

    public short Version
    {
      get
      {
        return PropertyConverter.Version;
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (!disposing)
      {
        this.NotDisposedError();
      }
    }

    /// <summary>
    /// Retrieves the <paramref name="sharedObjectId"/> from shared storage.
    /// </summary>
    /// <param name="sharedObjectId">the sharedObjectId.</param>
    /// <returns>
    /// returns <see cref="IPropertyContainer"/> if the object is found in the sharedstore
    /// returns null if the object is not found.
    /// </returns>
    /// <exception cref="SharedDataStoreException">
    /// If the object cannot be deserialized, a SharedDataStoreException is thrown.
    /// </exception>
    public IPropertyContainer Retrieve(SharedObjectId sharedObjectId)
    {
      // Rejects integers cast to SharedObjectId that name no member, since the member name becomes
      // the file name.
      if (!Enum.IsDefined(typeof(SharedObjectId), sharedObjectId))
      {
        throw new SharedDataStoreException("invalid shared object id");
      }

      IPropertyContainer result = new PropertyContainer();

      try
      {
        using (FileStream fileStream = new FileStream(GetFilename(sharedObjectId), FileMode.Open, FileAccess.Read, FileShare.Read))
        {
          BinaryReader binaryReader = new BinaryReader(fileStream);

          // File layout is an Int32 data version, an Int16 format version, then the properties
          // written by PropertyConverter.
          int dataVersion = binaryReader.ReadInt32();
          short version = binaryReader.ReadInt16();

          PropertyConverter.ReadPropertiesFromStream(result, binaryReader, version);
          // The stored data version travels with the container so a later Store can detect a
          // concurrent write.
          result.SetInt32(this.dataVersionKey, dataVersion);
        }
      }
      catch (FileNotFoundException)
      {
        Logger.WarnFormat(
          "shared object not saved or deleted, filename='{0}'",
          GetFilename(sharedObjectId));
        result = null;
      }
      catch (FieldAccessException ex)
      {
        throw new SharedDataStoreException(
          "other app is saving the object", ex);
      }
      catch (IOException ex)
      {
        throw new SharedDataStoreException(
          "other app is saving the object", ex);
      }
      catch (SmmDataCorruptException ex)
      {
        Logger.WarnFormat("SharedDataStore is corrupted\n{0}", ex.Message);
        // The broken file is moved aside as .bk, so the next Retrieve finds no file and returns
        // null.
        SafeRenameSharedDataStore(GetFilename(sharedObjectId));
        result = null;
      }

      return result;
    }

    /// <summary>
    /// Saves a storable object.
    /// </summary>
    /// <param name="sharedObjectId">shared object id, predefined for a smm shared file.
    /// see <see cref="SharedObjectId"/>.</param>
    /// <param name="data">the object to save.</param>
    public void Store(SharedObjectId sharedObjectId, IPropertyContainer data)
    {
      if (!Enum.IsDefined(typeof(SharedObjectId), sharedObjectId))
      {
        throw new ArgumentException("illegal sharedObjectId", "sharedObjectId");
      }

      if (data == null)
      {
        throw new ArgumentNullException("data");
      }

      int expectedDataVersion;
      bool dataVersionSet = TryGetDataVersion(data, out expectedDataVersion);

      string filename = GetFilename(sharedObjectId);

      try
      {
        // FileShare.None keeps the version check and the rewrite exclusive. A second writer, or a
        // reader opening meanwhile, gets an IOException, which is rethrown as
        // SharedDataStoreException.
        using (FileStream fileStream = new FileStream(
          filename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
        {
          // A file longer than one int already holds data, so the caller must present the data
          // version it last read, and it has to match the stored one. Files of four bytes or less
          // are treated as fresh.
          if (fileStream.Length > sizeof(int))
          {
            BinaryReader binaryReader = new BinaryReader(fileStream);
            int dataVersion = binaryReader.ReadInt32();

            if (dataVersionSet)
            {
              if (expectedDataVersion != dataVersion)
              {
                throw new SharedDataStoreException("data was change during last read, reread and compare");
              }
            }
            else
            {
              throw new SharedDataStoreException("There was same setting before, read it before overwritten");
            }
          }

          // Fresh data starts at -1 and is written as version 0; data read at version 4 is written
          // as 5.
          expectedDataVersion++;

          // Reading the version moved the position by four bytes, so rewriting starts again at
          // offset zero.
          fileStream.Seek(0, SeekOrigin.Begin);
          BinaryWriter binaryWriter = new BinaryWriter(fileStream);
          binaryWriter.Write(expectedDataVersion);
          binaryWriter.Write(PropertyConverter.Version);
          PropertyConverter.WritePropertiesToStream(data, binaryWriter);
          // Truncates bytes left over when the new content is shorter than the previous file.
          fileStream.SetLength(fileStream.Position);

          // The container now carries the written version, so it can be stored again without
          // rereading.
          data.SetInt32(this.dataVersionKey, expectedDataVersion);
        }
      }
      catch (IOException ex)
      {
        throw new SharedDataStoreException(
          string.Format(CultureInfo.InvariantCulture, "cannot open file '{0}', another application must storing same object now", filename), ex);
      }
    }

    /// <summary>
    /// Deletes the specified shared Object Id.
    /// </summary>
    /// <param name="sharedObjectId">Id of the shared.</param>
    public void Delete(SharedObjectId sharedObjectId)
    {
      if (!Enum.IsDefined(typeof(SharedObjectId), sharedObjectId))
      {
        throw new SharedDataStoreException("invalid shared object id");
      }

      string pathFileName = GetFilename(sharedObjectId);

      if (File.Exists(pathFileName))
      {
        File.Delete(pathFileName);
      }
    }

    public void SetDataVersion(IPropertyContainer data, int dataVersion)
    {
      if (data == null)
      {
        throw new ArgumentNullException("data");
      }

      data.SetInt32(this.dataVersionKey, dataVersion);
    }

    public bool TryGetDataVersion(IPropertyContainer data, out int dataVersion)
    {
      bool result = false;
      dataVersion = freshDataVersion;

      if (data != null && data.HasProperty(this.dataVersionKey))
      {
        dataVersion = data.GetInt32(this.dataVersionKey);
        result = true;
      }

      return result;
    }

    /// <summary>
    /// Gets the filename.
    /// </summary>
    /// <param name="sharedObjectId">The shared object id.</param>
    /// <returns>Returns the full filename with sharedobjectId as filename. Use a .sds extension
    /// to identify a shared datastore file.</returns>
    private static string GetFilename(SharedObjectId sharedObjectId)
    {
      return Path.Combine(
        DefaultSettings.BaseDirectoryForSharedData,
        sharedObjectId.ToString()) + ".sds";
    }

    /// <summary>
    /// Safes the rename of the shared data store.
    /// </summary>
    /// <param name="path">The path.</param>
    private static void SafeRenameSharedDataStore(string path)
    {
      try
      {
        if (File.Exists(path))
        {
          // We use a single backup copy because we don't want files to just accumulate if errors
          // happen multiple times.
          string pathFileName = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + ".bk");
          // File.Move throws when the target exists, so the previous backup is removed first.
          if (File.Exists(pathFileName))
          {
            File.Delete(pathFileName);
          }

          File.Move(path, pathFileName);
        }
      }
      catch (Exception ex)
      {
        // in this time we don't care about exceptions, because there are worse things happen when
        // the assembly is corrupted
        // Anyhow, we log it
        Logger.WarnFormat(
          "error renaming broken shared data storing file: {0}", ex.ToString());

        // IO-related failures are only logged; any other exception is rethrown to the caller of
        // Retrieve.
        if (ex.IsIORelatedException() == false)
        {
          throw;
        }
      }
    }

    #endregion
  }
}
