using System.Runtime.InteropServices;

namespace Ellemex.Framework.SmmBasics.Helper
{
    /// <summary>
    /// P/Invoke declarations for native methods
    /// </summary>
    static class NativeMethods
    {
        /// <summary>
        /// maps a local device name to a network name.
        /// </summary>
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/aa385453(v=vs.85).aspx
        /// <param name="localName">Specifies the device name of a local device. In Windows 95 and later, the name can specify a printer queue.</param>
        /// <param name="remoteName">Pointer to a buffer that receives the network name that is associated with the specified device.</param>
        /// <param name="length">In and out, contains the length of the buffer pointed to by the lpRemoteName parameter.</param>
        [DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int WNetGetConnection([MarshalAs(UnmanagedType.LPWStr)] string localName, [MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder remoteName, ref int length);
    }
}
