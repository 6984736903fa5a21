using System.Runtime.InteropServices;

namespace Ellemex.Framework.SmmContracts
{
    /// <summary>
    /// Identifies a media object (a file or a folder).
    /// </summary>
    [Guid("A2F3C1B7-6D54-4E8A-B9C0-2D7E4F1A5B33"), ComVisible(true)]
    public interface IMediaObjectId
    {
    }
}
