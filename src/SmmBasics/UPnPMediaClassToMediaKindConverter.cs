/*
 * Maps a UPnP class string to a MediaKind by ordinal, case-sensitive prefix, so subclasses such as
 * object.item.audioItem.musicTrack give Audio. Null, empty or unmatched strings give None.
 */
using Ellemex.Framework.SmmContracts.MediaLibrary;
using System;
namespace Ellemex.Framework.SmmBasics
{
	public class UPnPMediaClassToMediaKindConverter : IMetadataValueConverter
	{
		public object Convert(object value)
		{
			// Non-string values become null here and so yield None.
			return Convert(value as string);
		}

		public static MediaKind Convert(string UPnPMediaClass)
		{
			if (!string.IsNullOrEmpty(UPnPMediaClass))
			{
				if (UPnPMediaClass.StartsWith("object.item.imageItem", StringComparison.Ordinal))
				{
					return MediaKind.Image;
				}
				else if (UPnPMediaClass.StartsWith("object.item.videoItem", StringComparison.Ordinal))
				{
					return MediaKind.Video;
				}
				else if (UPnPMediaClass.StartsWith("object.item.audioItem", StringComparison.Ordinal))
				{
					return MediaKind.Audio;
				}
			}

			return MediaKind.None;
		}
	}

}
