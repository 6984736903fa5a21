/*
 * Adds a conversion overload that also receives the value's property key.
 */
using System;
using Ellemex.Framework.SmmContracts;

namespace Ellemex.Framework.SmmBasics
{
    public interface IMetadataValueConverterWithKey: IMetadataValueConverter
    {
        object Convert(object value, IPropertyKey key);
    }
}
