/*
 * Attribute that tags a method or property with the metadata property keys it stands for, plus an
 * optional source and converter types. Identifiers given as predefined-key values, extended-key
 * values or custom key strings are turned into IPropertyKey objects through PropertyKeyFactory
 * when the attribute is constructed.
 */
using Ellemex.Framework.SmmContracts;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Ellemex.Framework.SmmBasics
{
  /// <summary>
  /// Base class that exposes the keys; ConverterTypes stays null until SetConverterTypes is called,
  /// which the two-argument derived constructor does.
  /// </summary>
  public abstract class BasicMetadataIdentifierAttribute : Attribute
  {
    public abstract System.Collections.Generic.IEnumerable<IPropertyKey> Keys { get; }

    public MetadataSource Source { get; set; }

    public Type ConverterType { get; set; }

    public IList<Type> ConverterTypes { get; private set; }

    internal void SetConverterTypes(IEnumerable<Type> converterTypes)
    {
      // Copies the sequence, so later changes to the caller's array do not reach the attribute.
      this.ConverterTypes = new List<Type>(converterTypes);
    }
  }

  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
  public sealed class MetadataIdentifierAttribute : BasicMetadataIdentifierAttribute
  {
    private List<IPropertyKey> propertyKeys = new List<IPropertyKey>();

    public MetadataIdentifierAttribute(params object[] propertyIdentifiers)
    {
      this.SetKeys(propertyIdentifiers);
    }

    public MetadataIdentifierAttribute(object[] propertyIdentifiers, Type[] converterTypes)
    {
      this.SetKeys(propertyIdentifiers);
      this.SetConverterTypes(converterTypes);
    }

    public override IEnumerable<IPropertyKey> Keys
    {
      get
      {
        return this.propertyKeys;
      }
    }

    [SuppressMessage("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
    internal void SetKeys(IEnumerable<object> propertyIdentifiers)
    {
      foreach (object propertyIdentifier in propertyIdentifiers)
      {
        if (propertyIdentifier is PredefinedPropertyKey)
          this.propertyKeys.Add(PropertyKeyFactory.Create((PredefinedPropertyKey) propertyIdentifier));
        else if (propertyIdentifier is ExtendedPropertyKey)
          this.propertyKeys.Add(PropertyKeyFactory.Create((ExtendedPropertyKey) propertyIdentifier));
        else if (propertyIdentifier is string)
          this.propertyKeys.Add(PropertyKeyFactory.CreateFromCustomKey((string) propertyIdentifier));
      }
    }
  }
}
