namespace Ellemex.Framework.SmmBasics
{
  /// <summary>
  /// Contains the indexed folder settings of the consumer media center for all users.
  /// </summary>
  public class SharedIndexedFolderSettingsConsumer : SharedIndexedFolderSettings
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SharedIndexedFolderSettingsConsumer"/> class.
    /// </summary>
    public SharedIndexedFolderSettingsConsumer()
      : base(new IndexedFolderSettingsConsumer())
    {
    }
  }
}
