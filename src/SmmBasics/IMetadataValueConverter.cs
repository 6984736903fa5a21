/*
 * Contract for turning one metadata value into another untyped object.
 */
using System;

namespace Ellemex.Framework.SmmBasics
{
    public interface IMetadataValueConverter
    {
        object Convert(object value);
    }
}
