/*
 * Caches lookups made by VolumeIdPathMapper in two static dictionaries guarded by one lock. One
 * maps volume descriptors, flattened to strings, to volume paths. The other maps volume-root keys
 * derived from URIs to VolumePathInfo. On a miss, the uncached mapper is called inside the lock
 * and its result is stored. Any drive device change clears both caches.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using NMCoFoundationLib;
using Ellemex.Framework.Toolkit;
using Ellemex.Framework.SmmContracts.MediaLibrary;
using Ellemex.Framework.SmmBasics.Helper;


namespace Ellemex.Framework.SmmBasics
{
	internal static class CachedVolumeIdPathMapper
	{
		private static object syncRoot = new object();
		private static Dictionary<string, string> volumeDescriptorUriCache = new Dictionary<string, string>();
		private static Dictionary<string, VolumePathInfo> localPathVolumePathInfoCache = new Dictionary<string, VolumePathInfo>();

		static CachedVolumeIdPathMapper()
		{
			// Runs once, on first use of the class, so from then on every drive change reported by
			// the monitor empties both caches.
			DriveDeviceMonitor.Instance.DriveDeviceChangedEvent += new EventHandler<DriveDeviceEventArgs>(DriveDeviceChanged);
		}

		public static void DriveDeviceChanged(object sender, DriveDeviceEventArgs args)
		{
			CachedVolumeIdPathMapper.Clear();
		}

		public static string StringStringDictToString(INMCFConstStringStringDictionary ssd)
		{
			StringBuilder strBld = new StringBuilder();

			INMCFStringStringDictionaryEnumerator ssdEnumerator = ssd.GetEnumerator();
			while (ssdEnumerator.MoveNext())
			{
				strBld.Append(ssdEnumerator.GetKey());
				// Key and value are joined by one separator and each pair is closed by another.
				// This turns the descriptor into a single string usable as a dictionary key; pair
				// order follows the enumerator.
				strBld.Append('ä');
				strBld.Append(ssdEnumerator.GetValue());
				strBld.Append("öö");
			}

			if (Marshal.IsComObject(ssdEnumerator))
				Marshal.ReleaseComObject(ssdEnumerator);

			return strBld.ToString();
		}

		public static string FindPathToVolume(INMCFConstStringStringDictionary volumeDescriptor)
		{
			string pathToVolume = null;
			string volumeDescriptorAsString = CachedVolumeIdPathMapper.StringStringDictToString(volumeDescriptor);
			lock (CachedVolumeIdPathMapper.syncRoot)
			{
				if (!volumeDescriptorUriCache.TryGetValue(volumeDescriptorAsString, out pathToVolume))
				{
					// Runs while the lock is held, so concurrent misses wait for it. If it throws,
					// nothing is cached; whatever it returns, null included, is stored.
					pathToVolume = VolumeIdPathMapper.FindPathToVolume(volumeDescriptor);
					volumeDescriptorUriCache.Add(volumeDescriptorAsString, pathToVolume);
				}
			}
			return pathToVolume;
		}

		public static VolumePathInfo GetVolumeAndPathInfo(Uri uri)
		{
			string pathToVol = GetPathToVolFromUri(uri);
			VolumePathInfo volPathInfo;
			lock (CachedVolumeIdPathMapper.syncRoot)
			{
				if (!localPathVolumePathInfoCache.TryGetValue(pathToVol, out volPathInfo))
				{
					volPathInfo = VolumeIdPathMapper.GetVolumeAndPathInfo(uri);
					// The key covers only the volume part of the URI, so the per-URI path is
					// cleared before the info is stored for every URI on that volume.
					volPathInfo.PathOnVolume = null;
					localPathVolumePathInfoCache.Add(pathToVol, volPathInfo);
				}
			}
			return volPathInfo;
		}

		public static void Clear()
		{
			lock (CachedVolumeIdPathMapper.syncRoot)
			{
				volumeDescriptorUriCache.Clear();
				localPathVolumePathInfoCache.Clear();
			}
		}

		internal static string GetPathToVolFromUri(Uri uri)
		{
			string localPathToVol = uri.Scheme + Uri.SchemeDelimiter;
			if (uri.IsFile && !uri.IsUnc)
			{
				localPathToVol += "/";
				localPathToVol += Path.GetPathRoot(uri.LocalPath);
			}
			else
			{
				localPathToVol += uri.Host;
				if (uri.Segments.Length >= 2)
				{
					localPathToVol += uri.Segments[0];
					localPathToVol += uri.Segments[1];
				}
				else
				{
					throw new VolumeIdPathMapperException("Invalid uri path");
				}
			}
			return localPathToVol;
		}

		internal static bool IsPathToVolumeExisted4Test(System.Uri uri)
		{
			string pathToVolume = GetPathToVolFromUri(uri);

			lock (CachedVolumeIdPathMapper.syncRoot)
				return localPathVolumePathInfoCache.ContainsKey(pathToVolume) || volumeDescriptorUriCache.Any(kvPair => kvPair.Value == pathToVolume);
		}

		internal static void AddPathToVolume4Test(System.Uri uri, VolumePathInfo vInfo)
		{
			string pathToVolume = GetPathToVolFromUri(uri);

			lock (CachedVolumeIdPathMapper.syncRoot)
			{
				localPathVolumePathInfoCache[pathToVolume] = vInfo;
				volumeDescriptorUriCache[CachedVolumeIdPathMapper.StringStringDictToString(vInfo.VolumeInfo)] = pathToVolume;
			}
		}

		internal static int Count
		{
			get
			{
				// Read without the lock, so a concurrent add or Clear can make it stale.
				return localPathVolumePathInfoCache.Count + volumeDescriptorUriCache.Count;
			}
		}

	}
}
