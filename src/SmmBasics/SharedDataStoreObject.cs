namespace Ellemex.Framework.SmmBasics
{
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.InteropServices;
  using SmmContracts;

  /// <summary>
  /// The class <see cref="SharedDataStoreObject{T}"/> provides functions to store a storable object. 
  /// </summary>
  /// <typeparam name="T">
  /// The storable object inherit form <see cref="IPropertyContainerStorable"/>.
  /// </typeparam>
  [ComVisible(false)]
  internal class SharedDataStoreObject<T> : IDisposable
    where T : IPropertyContainerStorable
  {
    #region Fields
    /// <summary>
    /// The shared data store which is used to store the free spaces.
    /// </summary>
    private ISharedDataStore sharedDataStore;

    /// <summary>
    /// The simple IPC object.
    /// </summary>
    private ISimpleIpc ipc;

    /// <summary>
    /// The version of the shared data store object.
    /// </summary>
    private int dataVersion;

    /// <summary>
    /// The ipc channel to send notfication such data change.
    /// </summary>
    private Guid ipcChannel = SimpleIpc.SharedDataStoreChannelId;
    #endregion
    
    #region Constructors and Destructors

    /// <summary>
    /// Initializes a new instance of the <see cref="SharedDataStoreObject{T}"/> class.
    /// </summary>
    /// <param name="storable">The object which inherit form <see cref="IPropertyContainerStorable"/>.
    /// </param>
    public SharedDataStoreObject(T storable)
    {
      this.sharedDataStore = new SharedDataStore();
      this.Storable = storable;            
      // One channel carries messages for every storable, so the handler filters by message and
      // sender.
      this.ipc = new SimpleIpc(this.ipcChannel, -111);
      this.ipc.MessageReceived += new IpcMessageReceivedEventHandler(this.ipc_MessageReceived);
      // The version starts at FreshDataVersion, so a Store before any Retrieve sends that value.
      this.dataVersion = this.FreshDataVersion;
    }

    #endregion

    #region Public events and properties

    /// <summary>
    /// The event to notify that the shared data has been changed.
    /// </summary>
    public event SharedDataChangedEventHandler DataChanged;

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    } 

    /// <summary>
    /// Stores the currentn data to the shared data store.
    /// </summary>
    public virtual void Store()
    {
      IPropertyContainer container = new PropertyContainer();
      this.Storable.ToPropertyContainer(container);

      // The version from the last Retrieve or Store travels with the data. After Store it is read
      // back from the container, so the next Store sends what Store left there.
      this.sharedDataStore.SetDataVersion(container, this.dataVersion);
      this.sharedDataStore.Store(this.Storable.Id, container);
      this.sharedDataStore.TryGetDataVersion(container, out this.dataVersion);

      // Broadcast only after the data is stored, so a receiver that retrieves on the message gets
      // the new data.
      this.ipc.Broadcast(this.Storable.ChangeMessageId);
    }

    /// <summary>
    /// Retrieves the data from the shared store. 
    /// The <see cref="Storable"/> is the filled object. 
    /// </summary>
    public virtual void Retrieve()
    {
      // A null container means nothing is stored under this Id yet. Storable and the version are
      // then left unchanged.
      IPropertyContainer container = this.sharedDataStore.Retrieve(this.Storable.Id);
      if (container != null)
      {
        this.Storable.FromPropertyContainer(container);

        this.sharedDataStore.TryGetDataVersion(container, out this.dataVersion);
      }
    }

    /// <summary>
    /// Gets or sets the storable object.
    /// </summary>
    /// <value>The storable object.</value>
    public T Storable { get; protected set; }

    /// <summary>
    /// Gets the data version.
    /// </summary>
    /// <value>The data version.</value>
    public int DataVersion
    {
      get
      {
        return this.dataVersion;
      }
    }

    /// <summary>
    /// Gets the fresh data version.
    /// </summary>
    /// <value>The fresh data version.</value>
    [SuppressMessage(
      "Microsoft.Performance",
      "CA1822:MarkMembersAsStatic",
      Justification = "Not performance critical and must be non-static.")]
    public int FreshDataVersion
    {
      get
      {
        // Always -1. It marks that no version has been read from the store yet.
        return -1;
      }
    }

    #endregion
    #region Event
    /// <summary>
    /// The ipc event to receive notifaction such the session.
    /// </summary>
    /// <param name="sender">The object of the simpleipc.</param>
    /// <param name="eventArguments">The eventargs for this event.</param>
    private void ipc_MessageReceived(
      object sender, ISimpleIpcEventArgs eventArguments)
    {
      if (eventArguments != null)
      {
        // This process's own Broadcast from Store is dropped by the sender check, so storing never
        // raises DataChanged on this object. Other storables' messages are ignored too.
        if (eventArguments.Message 
          == this.Storable.ChangeMessageId 
          && eventArguments.SenderId != this.ipc.SenderId)
        {
          if (this.DataChanged != null)
          {
            this.DataChanged.Invoke(this, new EventArgs());
          }
        }
      }
    }

    #endregion
   
    #region Protected Functions

    /// <summary>
    /// Disposes the specified disposing.
    /// </summary>
    /// <param name="disposing">if set to <c>true</c> [disposing].</param>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {        
        if (this.ipc != null)
        {
          // The handler is detached before the IPC object is disposed. A removal with a new
          // delegate works because delegates for the same method and target compare equal.
          this.ipc.MessageReceived -= new IpcMessageReceivedEventHandler(this.ipc_MessageReceived);
          this.ipc.Dispose();
        }

        if (this.sharedDataStore != null)
        {
          this.sharedDataStore.Dispose();          
        }
      }
    }

    #endregion
  }
}
