using System;
using System.IO;

namespace Ellemex.Framework.SmmBasics.Extensions
{
	/// <summary>
	/// Class FileInfoExtensions. This class cannot be inherited.
	/// </summary>
	public static class FileInfoExtensions
	{
		/// <summary>Gets a safe last write time UTC without any exceptions.</summary>
		/// <param name="fileInfo">The file information.</param>
		/// <returns>File.GetLastWriteTimeUtc</returns>
		public static DateTime SafeLastWriteTimeUtc(this FileInfo fileInfo)
		{
			try
			{
				// A null FileInfo is not an error and falls through to DateTime.MinValue.
				if (fileInfo != null)
				{
					// Only ArgumentOutOfRangeException is swallowed. Any other exception the
					// property throws still reaches the caller.
					return fileInfo.LastWriteTimeUtc;
				}
			}
			catch (ArgumentOutOfRangeException)
			{
			}
			// MinValue means either a null input or a timestamp that could not be represented.
			return DateTime.MinValue;
		}

		/// <summary>Gets a safe creation time UTC without any exceptions.</summary>
		/// <param name="fileInfo">The file information.</param>
		/// <returns>FileInfo.CreationTimeUtc</returns>
		public static DateTime SafeCreationTimeUtc(this FileInfo fileInfo)
		{
			try
			{
				if (fileInfo != null)
				{
					return fileInfo.CreationTimeUtc;
				}
			}
			catch (ArgumentOutOfRangeException)
			{
			}
			return DateTime.MinValue;
		}

		/// <summary>Gets a safe last write time UTC without any exceptions.</summary>
		/// <param name="file">The file path.</param>
		/// <returns>File.GetLastWriteTimeUtc</returns>
		public static DateTime SafeGetLastWriteTimeUtc(String file)
		{
			DateTime dt = DateTime.MinValue;
			try
			{
				// dt stays DateTime.MinValue when the call throws ArgumentOutOfRangeException.
				// Other exceptions propagate.
				dt = File.GetLastWriteTimeUtc(file);
			}
			catch (ArgumentOutOfRangeException)
			{
			}
			return dt;
		}

		/// <summary>Sets the last write time without any exceptions.</summary>
		/// <param name="filePath">The file path to the file.</param>
		/// <param name="time">The last write time.</param>
		public static void SafeSetLastWriteTimeUtc(string filePath, DateTime time)
		{
			try
			{
				// If the time is out of range, the file is left unchanged and no error is
				// reported. Other failures propagate.
				File.SetLastWriteTimeUtc(filePath, time);
			}
			catch (ArgumentOutOfRangeException)
			{
			}
		}
	}
}
