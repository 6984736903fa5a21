/*
 * COM-visible enumerable collection of property keys, filled from a ready key, a predefined key or
 * a custom name.
 */
using System;
using System.Runtime.InteropServices;

using Ellemex.Framework.SmmContracts;

namespace Ellemex.Framework.SmmBasics
{
    [Guid("5B03DD70-B56E-4075-A1EB-D5173070646D"), ComVisible(true)]
    public interface IPropertyKeyCollection : System.Collections.IEnumerable
    {
        void AddPropertyKey(IPropertyKey key);
        void AddPredefinedPropertyKey(PredefinedPropertyKey propertyKey);
        void AddCustomPropertyKey(string name);
    }
}
