using System.Runtime.InteropServices;

namespace Ellemex.Framework.SmmContracts
{
    /// <summary>
    /// Describes a volume: where it is mounted, its name, its provider.
    /// </summary>
    [Guid("C4B8E2D1-3A7F-4F96-8E15-9B2D6C0A7E44"), ComVisible(true)]
    public interface IVolumeDescriptor
    {
        string Serialize();
        /// <summary>
        /// Higher is better; NoMatch and Mismatch are both 0.
        /// </summary>
        MatchingScore CompareTo(IVolumeDescriptor other);
        string FindPathToVolume();
        string GetPropertyValue(string name);
    }
}
