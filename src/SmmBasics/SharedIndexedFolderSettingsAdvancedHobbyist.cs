namespace Ellemex.Framework.SmmBasics
{
  /// <summary>
  /// Contains the indexed folder settings of the advanced hobbyist media center for all users.
  /// </summary>
  public class SharedIndexedFolderSettingsAdvancedHobbyist : SharedIndexedFolderSettings
  {
    /// <summary>
    /// Initializes a new instance of the
    /// <see cref="SharedIndexedFolderSettingsAdvancedHobbyist"/> class.
    /// </summary>
    public SharedIndexedFolderSettingsAdvancedHobbyist()
      : base(new IndexedFolderSettingsAdvancedHobbyist())
    {
    }
  }
}
