using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Ellemex.Framework.SmmContracts
{
    /// <summary>
    /// Describes the basic functionality for the interplay between a method that stores datain the ~DataStore 
    /// and a call to access that data
    /// </summary>
    [Guid("61756ABD-F362-4F52-95A1-BBBA0CA85F5A"), ComVisible(true)]
    public interface ISharedDataStoreObject
    {
        /// <summary>
        /// Store writes this object's data to the shared store and Retrieve reads it back;
        /// DataChanged reports changes to other holders.
        /// </summary>
        void Store();
        void Retrieve();

        [SuppressMessage("Microsoft.Design", "CA1009:DeclareEventHandlersCorrectly",
        Justification = "Handler needs to be accessible from COM"
        )]
        event SharedDataChangedEventHandler DataChanged;
        int DataVersion { get; }
        int FreshDataVersion { get; }
       }
}
