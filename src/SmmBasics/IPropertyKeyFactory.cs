/*
 * COM-visible factory that builds property keys from a predefined key, a custom name or a legacy
 * identifier, and creates property key collections.
 */
using System;
using System.Runtime.InteropServices;

using Ellemex.Framework.SmmContracts;

namespace Ellemex.Framework.SmmBasics
{
    [Guid("2B7F5F2D-1A0B-483A-9F51-18030AFC4222"), ComVisible(true)]
    public interface IPropertyKeyFactory
    {
        IPropertyKey CreateFromPredefinedKey (PredefinedPropertyKey propertyKey);
        IPropertyKey CreateFromCustomKey (string name);
        IPropertyKey CreateFromLegacyId (string legacyIdentifier);
        IPropertyKeyCollection CreatePropertyKeyCollection();
    }
}
