namespace Ellemex.Framework.SmmBasics
{
  using System.Diagnostics.CodeAnalysis;
  using SmmContracts;

  /// <summary>
  /// Contains the indexed folder settings for the advanced hobbyist media center.
  /// </summary>
  internal class IndexedFolderSettingsAdvancedHobbyist : IndexedFolderSettings
  {
    /// <summary>
    /// Initializes a new instance of the
    /// <see cref="IndexedFolderSettingsAdvancedHobbyist"/> class.
    /// </summary>
    public IndexedFolderSettingsAdvancedHobbyist()
    {
      // Id picks the slot in the shared data store, and ChangeMessageId picks the broadcast
      // receivers react to. Both must differ from the consumer variant, or the two settings share
      // one slot and message.
      Id = SharedObjectId.IndexedFolderSettingsAdvancedHobbyist;
      ChangeMessageId = SimpleIpcMessage.IndexedFolderSettingsAdvancedHobbyistChanged;
    }

    /// <summary>
    /// Returns a fresh, empty advanced hobbyist instance.
    /// </summary>
    public override IndexedFolderSettings Create()
    {
      return new IndexedFolderSettingsAdvancedHobbyist();
    }

    public override void Initialize()
    {
    }
  }
}
