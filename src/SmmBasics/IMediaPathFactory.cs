using System;
using System.Runtime.InteropServices;

using Ellemex.Framework.SmmContracts;

namespace Ellemex.Framework.SmmBasics
{
    /// <summary>
    /// Define mapping for the always trailing folder path and the file path. 
    /// </summary>
    
    [Guid ("3DD0483E-1BAD-4908-B2C3-44BD281512F9"), ComVisible (true)]
    public interface IMediaPathFactory
    {
        /// <summary>
        /// Each creation method takes isDirectory, so the caller states whether the path names a
        /// folder or a file.
        /// </summary>
        IMediaPath CreateFromFullPath (string path, bool isDirectory);
        IMediaPath CreateFromUri (Uri uri, bool isDirectory);
        IMediaPath CreateFromVolumeDescriptorAndPath (IVolumeDescriptor volumeDescriptor, string pathOnVolume, bool isDirectory);
        IMediaPath CreateFromWindowsPath (IVolumeDescriptor volume, string pathOnVolume, bool isDirectory);
    }
}
