using System;

namespace Ellemex.Framework.SmmContracts
{
    /// <summary>
    /// Keeps property containers across instances, one per <see cref="SharedObjectId"/>, guarded by a data version.
    /// </summary>
    public interface ISharedDataStore : IDisposable
    {
        short Version { get; }
        IPropertyContainer Retrieve(SharedObjectId sharedObjectId);
        void Store(SharedObjectId sharedObjectId, IPropertyContainer data);
        void Delete(SharedObjectId sharedObjectId);
        void SetDataVersion(IPropertyContainer data, int dataVersion);
        /// <summary>
        /// Try pattern: false means the container holds no data version.
        /// </summary>
        bool TryGetDataVersion(IPropertyContainer data, out int dataVersion);
    }
}
