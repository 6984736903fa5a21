namespace Ellemex.Framework.SmmBasics.Example
{
  using System;
  using System.Linq;
  using SmmContracts;

  /// <summary>
  /// Records the media object ids given on the command line as recent files and as indexed
  /// folders of the consumer edition, and prints what was stored before and what is stored now.
  /// </summary>
  internal static class Program
  {
    private static void Main(string[] args)
    {
      var ids = args.Select(arg => (IMediaObjectId)new MediaObjectId(arg)).ToList();

      using (var recentFiles = new SharedRecentFiles())
      {
        recentFiles.Retrieve();
        Console.WriteLine("Recent files stored before: " + string.Join(" ", recentFiles.FileIds));
        recentFiles.OnFilesUsed(ids);
        Console.WriteLine("Recent files, newest first: " + string.Join(" ", recentFiles.FileIds));
      }

      using (var folders = new SharedIndexedFolderSettingsConsumer())
      {
        Console.WriteLine("Indexed folders stored before: " + string.Join(" ", folders.FolderIds));
        folders.AddFolders(ids);
        Console.WriteLine("Indexed folders: " + string.Join(" ", folders.FolderIds));
      }
    }
  }
}
