namespace Ellemex.Framework.SmmContracts
{
    /// <summary>
    /// Resolves binary data that a serialized property holds only as a link.
    /// </summary>
    public interface IBinaryDataHandler
    {
        /// <summary>
        /// Takes the stored bytes of the property named by key and returns the resolved bytes.
        /// </summary>
        byte[] DeserializeBytesInProperty(byte[] data, IPropertyKey key);
    }
}
