using System;
using System.Runtime.InteropServices;

namespace Ellemex.Framework.SmmBasics
{
    /// <summary>
    /// Global atoms are shared across processes and reference counted, so each GlobalAddAtom needs
    /// a matching GlobalDeleteAtom. GlobalAddAtom and GlobalGetAtomName return zero on failure; the
    /// reason is then in Marshal.GetLastWin32Error.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Retrieves a copy of the string associated with the specified atom.
        /// </summary>


        [DllImport("kernel32.dll", CharSet = CharSet.Unicode,
        SetLastError = true)]
        internal static extern UInt32 GlobalGetAtomName(UInt16 nAtom, System.Text.StringBuilder lpBuffer, Int32 nSize);

        /// <summary>
        /// Adds a character string to the global atom table and returns a unique value 
        /// (an atom) identifying the string.
        /// </summary>

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode,
        SetLastError = true)]
        internal static extern UInt16 GlobalAddAtom(String lpString);      // Atom string


        /// <summary>
        /// Decrements the reference count of a global string atom.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true,
        SetLastError = true)]
        internal static extern UInt16 GlobalDeleteAtom(UInt16 nAtom);       // Atom id



    }
}
