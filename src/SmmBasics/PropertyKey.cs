/*
 * Identifies a property either by a predefined enum value or by a custom name that
 * IsAllowedCustomKey accepts. Equality, hashing and ToString use the enum value unless it is
 * UnknownProperty, in which case they use the name. A static table filled through
 * AddLookupAttribute maps keys to mapping attributes, from which LegacyId and ExtractionLevel are
 * read.
 */
using System;
using System.Collections.Generic;
using Ellemex.Framework.SmmContracts;
using Ellemex.Framework.Toolkit;

namespace Ellemex.Framework.SmmBasics
{
	internal class PropertyKey : IPropertyKey, IEquatable<IPropertyKey>
	{
		PredefinedPropertyKey predefinedPropertyKey;
		string propertyName;

		#region Lookup initialisation

		static readonly Dictionary<PropertyKey, MetadataIdMappingAttribute>
			lookupAttribute =
			new Dictionary<PropertyKey, MetadataIdMappingAttribute>();

		internal static void AddLookupAttribute(PropertyKey key,
			object[] attributes)
		{
			// Only the first attribute is examined; an empty array registers nothing, and a first
			// attribute of another type is only logged.
			if (attributes.Length != 0)
			{
				MetadataIdMappingAttribute info
					= attributes[0] as MetadataIdMappingAttribute;
				if (info != null)
				{
					// Dictionary.Add throws ArgumentException if an equal key was already
					// registered.
					lookupAttribute.Add(key, info);
				}
				else
				{
					Logger.Error(
						"Predefinded property key with unknown attribute.");
				}
			}
		}
		#endregion Lookup initialisation

		internal PropertyKey(PredefinedPropertyKey propertyKey)
		{
			this.predefinedPropertyKey = propertyKey;
		}

		internal PropertyKey(ExtendedPropertyKey propertyKey)
			: this(propertyKey.ToString())
		{
		}

		internal PropertyKey(string customKey)
		{
			if (!IsAllowedCustomKey(customKey))
			{
				throw new ArgumentException("Invalid customKey. null? empty? Is it a LegacyId?", "customKey");
			}
			this.propertyName = customKey;
		}

		// only use to filter 3.x ids, otherwise use gdfs.
		public static bool IsAllowedCustomKey(string customKey)
		{
			bool check = true;
			// Whitespace-only names are rejected too; the prefix checks are ordinal, so
			// "nmds.MetaData.X" passes while "NMDS.MetaData.X" does not.
			if (string.IsNullOrWhiteSpace(customKey))
			{
				check = false;
			}
			else if (customKey.StartsWith("NMDS.MetaData", StringComparison.Ordinal)) // case sensitive
			{
				check = false;
			}
			else if (customKey.StartsWith("NMDS.UserData", StringComparison.Ordinal)) // case sensitive
			{
				check = false;
			}
			return check;
		}

		#region IPropertyKey Member

		public PredefinedPropertyKey Key
		{
			get { return predefinedPropertyKey; }
		}

		public string PropertyName
		{
			get { return propertyName; }
		}

		public string LegacyId
		{
			get
		{
				MetadataIdMappingAttribute attribute;
				if (lookupAttribute.TryGetValue(this, out attribute))
				{
				return attribute.LegacyId;
			}

			// Keys without a registered attribute yield an empty string rather than null.
			return "";
			}
		}

		public ExtractionLevel ExtractionLevel
		{
			get
			{
				MetadataIdMappingAttribute attribute;
				if (lookupAttribute.TryGetValue(this, out attribute))
				{
					return attribute.ExtractionLevel;
				}

				return ExtractionLevel.Unknown;
			}
		}


		public bool Equals(IPropertyKey other)
		{
			if (other == null)
			{
				return false;
			}

			PropertyKey test = other as PropertyKey;
			if (test != null)
			{
				// Names are compared only when both sides are UnknownProperty; otherwise two keys
				// are equal exactly when their enum values match.
				if (this.predefinedPropertyKey == PredefinedPropertyKey.UnknownProperty &&
					test.predefinedPropertyKey == PredefinedPropertyKey.UnknownProperty)
				{
					return (this.propertyName == test.propertyName);
				}
				else
				{
					return (this.predefinedPropertyKey == test.predefinedPropertyKey);
				}
			}

			// A non-null IPropertyKey of another implementation is logged and throws instead of
			// comparing unequal.
			Logger.Error("Unknown implementation of IPropertyKey");
			throw new NotImplementedException();
		}


		#endregion
		public override bool Equals(object other)
		{
			return Equals(other as IPropertyKey);
		}

		public override int GetHashCode()
		{
			if (predefinedPropertyKey != PredefinedPropertyKey.UnknownProperty)
			{
				// Using the enum's integer value keeps the hash consistent with Equals, which
				// ignores the name for predefined keys.
				return (int)predefinedPropertyKey;
			}

			return propertyName.GetHashCode();
		}

		public override string ToString()
		{
			if (this.predefinedPropertyKey == PredefinedPropertyKey.UnknownProperty)
			{
				return propertyName;
			}
			return predefinedPropertyKey.ToString();
		}
	}
}
