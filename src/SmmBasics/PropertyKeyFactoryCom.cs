namespace Ellemex.Framework.SmmBasics
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;
	using SmmContracts;

	#region public class PropertyKeyFactoryCom : IPropertyKeyFactory

	/// <summary>
	/// COM-visible factory class for IPropertyKey objects.
	/// </summary>
	/// <seealso cref="Ellemex.Framework.SmmContracts.IPropertyKey"/>
	/// <seealso cref="IPropertyKeyFactory"/>
	[ComVisible(true)]
	[Guid("7B307F94-8861-44F3-8512-F5B81B662153")]
	public class PropertyKeyFactoryCom : IPropertyKeyFactory
	{
		#region IPropertyKeyFactory implementation

		/// <summary>
		/// Creates an IPropertyKey from the specified predefined key
		/// </summary>
		/// <param name="propertyKey">the PredefinedPropertyKey</param>
		/// <returns>the IPropertyKey</returns>
		public IPropertyKey CreateFromPredefinedKey(PredefinedPropertyKey propertyKey)
		{
			// Pass-through, so COM clients get exactly what managed callers of
			// PropertyKeyFactory.Create get for the same predefined key.
			return PropertyKeyFactory.Create(propertyKey);
		}

		/// <summary>
		/// Creates an IPropertyKey for a custom key. 
		/// </summary>
		/// <seealso cref="IPropertyKey"/>
		/// <seealso cref="PropertyKeyFactory.LargeThumbnailPropertyKey"/>
		/// <param name="name">Name of the property</param>
		/// <returns>the IPropertyKey</returns>
		public IPropertyKey CreateFromCustomKey(string name)
		{
			return PropertyKeyFactory.CreateFromCustomKey(name);
		}

		/// <summary>
		/// Creates an IPropertyKey from the specified legacy id as used in IMediaMetaData.get
		/// </summary>
		/// <param name="legacyIdentifier">legacy id</param>
		/// <returns>the IPropertyKey; an SmmException is thrown if the legacy id is unknown</returns>
		public IPropertyKey CreateFromLegacyId(string legacyIdentifier)
		{
			// An SmmException for an unknown legacy id is not caught here; COM interop turns it
			// into a failure HRESULT for the caller.
			return PropertyKeyFactory.CreateFromLegacyId(legacyIdentifier);
		}

		/// <summary>
		/// Creates an IPropertyKeyCollection
		/// </summary>
		/// <returns>the IPropertyKeyCollection</returns>
		public IPropertyKeyCollection CreatePropertyKeyCollection()
		{
			// Every call returns a new, empty collection, so callers never share one.
			return new PropertyKeyCollection();
		}

		#endregion
	}

	#endregion

	#region internal class PropertyKeyCollection : IPropertyKeyCollection

	/// <summary>
	/// COM-visible collection class for PropertyKeys
	/// </summary>
	/// <seealso cref="Ellemex.Framework.SmmContracts.IPropertyKey"/>
	/// <seealso cref="IPropertyKeyCollection"/>
	internal class PropertyKeyCollection : IPropertyKeyCollection, IEnumerable
	{
		/// <summary>
		/// Keeps insertion order and does not remove duplicates; the same key added twice is
		/// enumerated twice.
		/// </summary>
		private List<IPropertyKey> propertyKeyList = new List<IPropertyKey>();

		/// <summary>
		/// Adds a key to the collection.
		/// </summary>
		/// <param name="key">New IPropertyKey instance</param>
		public void AddPropertyKey(IPropertyKey key)
		{
			propertyKeyList.Add(key);
		}

		/// <summary>
		/// Adds a predefined key to the collection.
		/// </summary>
		/// <param name="propertyKey">The PredefinedPropertyKey to add</param>
		public void AddPredefinedPropertyKey(PredefinedPropertyKey propertyKey)
		{
			// The key is built before List.Add runs, so if creating it throws, the collection
			// stays unchanged. The same holds for custom keys.
			propertyKeyList.Add(PropertyKeyFactory.Create(propertyKey));
		}

		/// <summary>
		/// Adds a custom key to the collection.
		/// </summary>
		/// <seealso cref="IPropertyKey"/>
		/// <seealso cref="PropertyKeyFactory.LargeThumbnailPropertyKey"/>
		/// <param name="name">Name of the property</param>
		public void AddCustomPropertyKey(string name)
		{
			propertyKeyList.Add(PropertyKeyFactory.CreateFromCustomKey(name));
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			// Enumerates the live list. Adding a key while an enumeration is in progress makes the
			// next MoveNext throw InvalidOperationException.
			return propertyKeyList.GetEnumerator();
		}
	}
	#endregion
}
