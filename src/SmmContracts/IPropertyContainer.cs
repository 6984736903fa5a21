/*
 * Stores typed values under property keys. Only Int32, Boolean and string-list values have typed
 * getters, so other types are read back through GetGenericObject.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ellemex.Framework.SmmContracts
{
    /// <summary>
    /// A set of typed properties, each stored under an <see cref="IPropertyKey"/>.
    /// </summary>
    [Guid("5E1D7C2A-8F43-4B6E-9A0D-71C3B5E8F422"), ComVisible(true)]
    public interface IPropertyContainer
    {
        void SetString(IPropertyKey propertyKey, string value);
        void SetInt32(IPropertyKey propertyKey, int value);
        void SetBoolean(IPropertyKey propertyKey, bool value);
        void SetDouble(IPropertyKey propertyKey, double value);
        void SetInt64(IPropertyKey propertyKey, Int64 value);
        void SetTimestamp(IPropertyKey propertyKey, DateTime time, bool toUtc);
        void SetDimension(IPropertyKey propertyKey, Dimension dimension);
        /// <summary>
        /// Generic enumerable members are hidden from COM, since COM interop can't expose generic
        /// interfaces; COM callers use the other members.
        /// </summary>
        [ComVisible(false)] void SetStringList(IPropertyKey propertyKey, IEnumerable<string> strings);
        object GetGenericObject(IPropertyKey propertyKey);
        int GetInt32(IPropertyKey propertyKey);
        bool GetBoolean(IPropertyKey propertyKey);
        [ComVisible(false)] IEnumerable<string> GetStringList(IPropertyKey propertyKey);
        /// <summary>
        /// Lets callers test for a key before calling a typed getter.
        /// </summary>
        bool HasProperty(IPropertyKey propertyKey);
        [ComVisible(false)] IEnumerable<IPropertyKey> PropertyList { get; }
    }
}
