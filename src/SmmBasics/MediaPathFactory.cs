/*
 * COM-visible factory that hands IMediaPath creation to the matching MediaPath constructors, or to
 * MediaPath.CreateFromWindowsPath for raw Windows text. Callers outside .NET can therefore build
 * paths through the interface without the default-valued parameters.
 */
using Ellemex.Framework.SmmContracts;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;

namespace Ellemex.Framework.SmmBasics
{
  [Guid("9B9EC9CA-BAC0-4986-8DC6-CD620436BA2E")]
  [ComVisible(true)]
  public class MediaPathFactory : IMediaPathFactory
  {
    public IMediaPath CreateFromVolumeDescriptorAndPath(IVolumeDescriptor volumeDescriptor, string pathOnVolume, bool isDirectory)
    {
      return new MediaPath(volumeDescriptor, pathOnVolume, isDirectory);
    }

    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Ellemex.Framework.SmmBasics.SMMTrace.TraceInformation(System.String)")]
    public IMediaPath CreateFromFullPath(string path, bool isDirectory)
    {
      if (!isDirectory)
        File.Exists(path);
      return new MediaPath(path, isDirectory);
    }

    public IMediaPath CreateFromWindowsPath(IVolumeDescriptor volume, string pathOnVolume, bool isDirectory)
    {
      return MediaPath.CreateFromWindowsPath(volume, pathOnVolume, isDirectory);
    }

    public IMediaPath CreateFromUri(Uri uri, bool isDirectory)
    {
      return new MediaPath(uri, isDirectory);
    }
  }
}
