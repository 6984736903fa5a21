using System;
using System.IO;

namespace Ellemex.Framework.SmmBasics
{
  /// <summary>
  /// The folders where the SMM basics keep their files; each is created when missing.
  /// </summary>
  public static class DefaultSettings
  {
    /// <summary>
    /// Data shared by all users and instances (the shared data store).
    /// </summary>
    public static string BaseDirectoryForSharedData
    {
      get
      {
        return CreateDirectory(Environment.SpecialFolder.CommonApplicationData);
      }
    }

    /// <summary>
    /// Data of the current user (the SMM log).
    /// </summary>
    public static string BaseDirectoryForAppData
    {
      get
      {
        return CreateDirectory(Environment.SpecialFolder.LocalApplicationData);
      }
    }

    private static string CreateDirectory(Environment.SpecialFolder folder)
    {
      string path = Path.Combine(Environment.GetFolderPath(folder), "Ellemex", "SmmBasics");
      Directory.CreateDirectory(path);
      return path;
    }
  }
}
