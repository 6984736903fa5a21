using Ellemex.Framework.Toolkit;
using Ellemex.Framework.Toolkit.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
namespace Ellemex.Framework.SmmBasics
{
	internal static class FileHelperEx
	{

		/// <summary>
		/// These are the file-name characters minus the separators, so nested relative paths pass
		/// while characters forbidden in a name fail.
		/// </summary>
		private static readonly char[] invalidPathOnVolumeCharacters = GetInvalidPathOnVolumeCharacters();

		public static bool IsValidWindowsPathOnVolume(String pathOnVol)
		{
			return pathOnVol.IndexOfAny(invalidPathOnVolumeCharacters) == -1;
		}
		private static char[] GetInvalidPathOnVolumeCharacters()
		{
			char[] withoutDirSeparator = new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };

			return Path.GetInvalidFileNameChars().Except(withoutDirSeparator).ToArray();
		}

		/// <summary>
		/// The root must be at least two characters long. "C:\" or a UNC share passes, while a bare
		/// "\" root or a relative path gives false.
		/// </summary>
		public static Boolean IsValidWindowsAbsolutePath(String path)
		{
			string pathRoot = Path.GetPathRoot(path);
			return (pathRoot != null) && pathRoot.Length > 1 && IsValidWindowsPathOnVolume(path.Substring(pathRoot.Length));
		}

		static char[] DirectorySeparatorChars = new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };

		static Boolean IsDirectorySeparator(this Char value)
		{
			return DirectorySeparatorChars.Contains(value);
		}

		/// <summary>
		/// The match must end at a separator. "C:\a" is an ancestor of "C:\a\b" but not of "C:\ab"
		/// or "C:\a\". An empty ancestor throws.
		/// </summary>
		public static Boolean IsAncestorPath(String ancestor, String descendant)
		{
			Boolean result = false;

			if (descendant.StartsWith(ancestor, StringComparison.OrdinalIgnoreCase))
			{
				if (IsDirectorySeparator(ancestor.Last()))
				{
					result = descendant.Length > ancestor.Length;
				}
				else
				{
					result = descendant.Length > ancestor.Length + 1 && IsDirectorySeparator(descendant[ancestor.Length]);
				}
			}

			return result;
		}

		/// <summary>
		/// Returns null unless the path starts with a drive letter mapped to a network share.
		/// "Z:\d\f.txt" with Z mapped to "\\srv\sh" gives "\\srv\sh\d\f.txt".
		/// </summary>
		public static String TryGetUncPath(String originalPath)
		{
			var sb = new StringBuilder(512);
			var size = sb.Capacity;
			String uncPath = null;

			if (originalPath.Length > 2 && originalPath[1] == ':')
			{
				var d = originalPath[0];
				if ((d >= 'a' && d <= 'z') || (d >= 'A' && d <= 'Z'))
				{
					var result = Helper.NativeMethods.WNetGetConnection(originalPath.Substring(0, 2), sb, ref size);
					if (result == 0)
					{
						var remoteRoot = Path.GetFullPath(originalPath).Substring(Path.GetPathRoot(originalPath).Length);
						// An empty trim array trims white space.
						uncPath = Path.Combine(sb.ToString().TrimEnd(new Char[] { }), remoteRoot);
					}
					else
					{
						Logger.Warn("WNetGetConnection returned:" + result);
					}
				}
			}

			return uncPath;
		}

		public static ICollection<KeyValuePair<String, String>> FindDuplicates(IEnumerable<String> filePaths)
		{
			var foundDuplicates = new List<KeyValuePair<string, string>>();
			IList<String> files = new List<String>();

			foreach (String file in filePaths)
			{
				if (File.Exists(file) && !Directory.Exists(file))
				{
					var normalizedPath = FileHelper.NormalizePath(file);
					files.Add(normalizedPath);
				}
			}

			// Each pair is compared once, and string-equal entries are skipped, so the same file
			// listed twice is not reported.
			var index1 = 1;
			foreach (var path in files)
			{
				for (var index2 = index1; index2 < files.Count; ++index2)
				{
					var otherPath = files[index2];
					if (path == otherPath)
					{
						continue;
					}

					if (FileHelper.AreEqual(path, otherPath))
					{
						var duplicate = new KeyValuePair<string, string>(path, otherPath);
						foundDuplicates.Add(duplicate);
					}
				}

				++index1;
			}

			return foundDuplicates;
		}

	}

}
