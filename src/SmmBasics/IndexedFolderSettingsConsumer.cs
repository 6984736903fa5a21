namespace Ellemex.Framework.SmmBasics
{
  using SmmContracts;

  /// <summary>
  /// Contains the indexed folder settings for the consumer media center.
  /// </summary>
  internal class IndexedFolderSettingsConsumer : IndexedFolderSettings
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="IndexedFolderSettingsConsumer"/> class.
    /// </summary>
    public IndexedFolderSettingsConsumer()
    {
      // Id and ChangeMessageId must stay distinct from the advanced hobbyist variant, or both
      // settings share one store slot and message.
      Id = SharedObjectId.IndexedFolderSettingsConsumer;
      ChangeMessageId = SimpleIpcMessage.IndexedFolderSettingsConsumerChanged;
    }

    /// <summary>
    /// Returns a fresh, empty consumer instance.
    /// </summary>
    public override IndexedFolderSettings Create()
    {
      return new IndexedFolderSettingsConsumer();
    }

    public override void Initialize()
    {
    }
  }
}
