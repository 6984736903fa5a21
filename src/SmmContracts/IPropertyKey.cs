using System;
using System.Runtime.InteropServices;

namespace Ellemex.Framework.SmmContracts
{
    /// <summary>
    /// Identifies a property: a predefined key or, with <see cref="PredefinedPropertyKey.UnknownProperty"/>, a named one.
    /// </summary>
    [Guid("0C7A4E55-29B1-4D1B-8C5E-3F6E2B7D9A11"), ComVisible(true)]
    public interface IPropertyKey
    {
        PredefinedPropertyKey Key { get; }
        /// <summary>
        /// Meaningful when Key is PredefinedPropertyKey.UnknownProperty.
        /// </summary>
        string PropertyName { get; }
        string LegacyId { get; }
        ExtractionLevel ExtractionLevel { get; }
    }
}
