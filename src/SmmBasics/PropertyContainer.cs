using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using Ellemex.Framework.SmmContracts;
using System.Runtime.InteropServices;
using System.IO;
using Ellemex.Framework.Toolkit;
using System.Text;
using System.Diagnostics;

namespace Ellemex.Framework.SmmBasics
{

/// <summary>
/// Implementation of the IPropertyContainer interface.
/// </summary>
[Guid("F06386A1-80E7-427B-9D01-72E4363E3DDC")]
[ComVisible(true)]
public class PropertyContainer : IPropertyContainer
{
	/// <summary>
	/// Guards internalContainer and handledBinaryProperties. The setters and getters take it, and
	/// HandleBytes runs while a getter holds it.
	/// </summary>
	object containerLocker = new object();

	#region Constructor

	// Constructor
	public PropertyContainer()
	{
		internalContainer = new Dictionary<IPropertyKey, object>();
	}

	// Internal constructor for Union method
	private PropertyContainer(Dictionary<IPropertyKey, object> internalContainer)
	{
		// Takes the passed dictionary without copying it; Union always hands in a new one.
		// handledBinaryProperties starts empty from its field initializer.
		this.internalContainer = internalContainer;
	}
	#endregion Constructor

	#region Methods

	public bool Remove(IPropertyKey propertyKey)
	{
		lock (containerLocker)
		{
			return internalContainer.Remove(propertyKey);
		}
	}

	/// <summary>
	/// Creates a copy of a container while copying only put
	/// elements of the container that contained in the passed keysToCopy.
	/// </summary>
	/// <param name="keysToCopy">
	/// Properties to copy to the cloned property container.
	/// </param>
	/// <returns><see cref="IPropertyContainer"/></returns>
	public IPropertyContainer Clone(IEnumerable<IPropertyKey> keysToCopy)
	{
		// A null keysToCopy copies every entry. A HashSet argument is used as it is, so its own
		// comparer decides membership.
		HashSet<IPropertyKey> keys = null;
		if (keysToCopy != null)
		{
			keys = keysToCopy as HashSet<IPropertyKey>;
			if (keys == null)
			{
				keys = new HashSet<IPropertyKey>(keysToCopy);
			}
		}

		PropertyContainer clone = new PropertyContainer();
		lock (containerLocker)
		{
			if (internalContainer.Any())
			{
				foreach (KeyValuePair<IPropertyKey, object> entry in internalContainer)
				{
					if (keys == null || keys.Contains(entry.Key))
					{
						clone.internalContainer[entry.Key] = entry.Value;
					}
				}
			}

			// The resolved-marks are filtered the same way. A cloned key already read from its
			// file, or set with SetBytes, is not resolved again, while an unresolved one still is.
			// Values are shared by reference, including byte arrays.
			foreach (IPropertyKey key in handledBinaryProperties)
			{
				if (keys == null || keys.Contains(key))
				{
					clone.handledBinaryProperties.Add(key);
				}

			}
		}

		return clone;
	}

	public void RemoveOtherProperties(IEnumerable<IPropertyKey> keysToLeave)
	{
		// PropertyList is a snapshot, so removing during the loop is allowed. Each Remove locks on
		// its own, so the call as a whole is not atomic. A null keysToLeave makes Except throw
		// ArgumentNullException.
		foreach (IPropertyKey key in PropertyList.Except(keysToLeave))
		{
			Remove(key);
		}
	}
	#endregion Methods

	#region Setter/SetObjectd method

	/// <summary>
	/// Set a generic object type property.
	/// </summary>
	/// <param name="propertyKey"><see cref="IPropertyKey"/></param>
	/// <param name="value"></param>
	public void SetObject(IPropertyKey propertyKey, object value)
	{
		if (value == null)
		{
			throw new ArgumentNullException("value");
		}

		// Exact type checks send DateTime through SetTimestamp, which converts it to UTC, and
		// byte[] through SetBytes, which marks it as never being a path. Other types are stored as
		// given.
		if (value.GetType() == typeof(DateTime))
		{
			SetTimestamp(propertyKey, (DateTime)value);
			return;
		}

		if (value.GetType() == typeof(byte[]))
		{
			SetBytes(propertyKey, (byte[])value);
			return;
		}

		lock (containerLocker)
		{
			this.internalContainer[propertyKey] = value;
		}
	}

	/// <summary>
	/// Set a string type property;
	/// </summary>
	/// <exception cref="ArgumentNullException">
	/// Throws <see cref="ArgumentNullException"/> if the passed string is <c>null</c>,
	/// </exception>
	/// <param name="propertyKey"><see cref="IPropertyKey"/></param>
	/// <param name="value">A string with the property's value.</param>
	public void SetString(IPropertyKey propertyKey, string value)
	{
		if (value == null)
		{
			throw new ArgumentNullException("value");
		}

		lock (containerLocker)
		{
			this.internalContainer[propertyKey] = value;
		}
	}

	/// <summary>
	/// Set a 32Bit integer type property.
	/// </summary>
	/// <param name="propertyKey"><see cref="IPropertyKey"/></param>
	/// <param name="value"><value>An integer with the property's value.</value></param>
	public void SetInt32(IPropertyKey propertyKey, int value)
	{
		lock (containerLocker)
		{
			this.internalContainer[propertyKey] = value;
		}
	}

	/// <summary>
	/// Set a boolean type property.
	/// </summary>
	/// <param name="propertyKey"><see cref="IPropertyKey"/></param>
	/// <param name="value">
	/// A boolean with the property's value.
	/// </param>
	public void SetBoolean(IPropertyKey propertyKey, bool value)
	{
		lock (containerLocker)
		{
			this.internalContainer[propertyKey] = value;
		}
	}

	/// <summary>
	/// Set a double type property.
	/// </summary>
	/// <param name="propertyKey"><see cref="IPropertyKey"/></param>
	/// <param name="value">
	/// A double with the property's value.
	/// </param>
	public void SetDouble(IPropertyKey propertyKey, double value)
	{
		lock (containerLocker)
		{
			this.internalContainer[propertyKey] = value;
		}
	}

	/// <summary>
	/// Set a 64Bit integer type property;
	/// </summary>
	/// <param name="propertyKey"><see cref="IPropertyKey"/></param>
	/// <param name="value">
	/// A 64Bit integer with the property's value.
	/// </param>
	public void SetInt64(IPropertyKey propertyKey, Int64 value)
	{
		lock (containerLocker)
		{
			this.internalContainer[propertyKey] = value;
		}
	}

	/// <summary>
	/// Set a DateTime type property.
	/// </summary>
	/// <param name="propertyKey"><see cref="IPropertyKey"/></param>
	/// <param name="time">
	/// A DateTime with the property's value.
	/// </param>
	/// <param name="toUtc">
	/// (Optional, Default to true) - A boolean whether the given time is
	/// the equivalent Utc time. - If false, the time is handled as a
	/// local time.
	/// </param>
	public void SetTimestamp(IPropertyKey propertyKey, DateTime time, bool toUtc = true)
	{
		lock (containerLocker)
		{
			// ToUniversalTime treats an Unspecified kind as local and leaves Utc unchanged. With
			// toUtc false, the value and its Kind are stored untouched.
			if (toUtc)
			{
				// set the time as it is utc.
				time = time.ToUniversalTime();
			}
			this.internalContainer[propertyKey] = time;
		}
	}

	/// <summary>
	/// Set a Dimension type property.
	/// </summary>
	/// <param name="propertyKey"><see cref="IPropertyKey"/></param>
	/// <param name="dimension">
	/// A Dimension with the property's value.
	/// </param>
	public void SetDimension(IPropertyKey propertyKey, Dimension dimension)
	{
		lock (containerLocker)
		{
			this.internalContainer[propertyKey] = dimension;
		}
	}

	/// <summary>
	/// Set a binary type property.
	/// </summary>
	/// <param name="propertyKey"><see cref="IPropertyKey"/></param>
	/// <param name="value">
	/// A byte array with the property's value.
	/// </param>
	public void SetBytes(IPropertyKey propertyKey, byte[] value)
	{
		if (value == null)
		{
			throw new ArgumentNullException("value");
		}

		lock (containerLocker)
		{
			// Marking the key as handled makes HandleBytes return these bytes verbatim and never
			// read them as a path. SetPathData does the opposite.
			this.handledBinaryProperties.Add(propertyKey);
			this.internalContainer[propertyKey] = value;
		}
	}

	/// <summary>
	/// Set a property whose value is a string list.
	/// </summary>
	/// <param name="propertyKey"><see cref="IPropertyKey"/></param>
	/// <param name="strings">
	/// A IEnumerable(String) with the property's value.
	/// </param>
	public void SetStringList(IPropertyKey propertyKey, IEnumerable<string> strings)
	{
		if (strings == null)
		{
			throw new ArgumentNullException("strings");
		}

		lock (containerLocker)
		{
			// The enumerable reference itself is stored, so a lazy sequence is enumerated again
			// each time it is used.
			this.internalContainer[propertyKey] = strings;
		}
	}
	#endregion Setter methods

	#region Getter methods

	/// <summary>
	/// Get a object from the propertycontainer with the given PropertyKeys.
	/// </summary>
	/// <param name="propertyKey"><see cref="IPropertyKey"/></param>
	/// <exception cref="ArgumentException">
	/// Throw ArgumentException if the given PropertyKey was not found.
	/// </exception>
	/// <returns>
	/// The requested object.
	/// </returns>
	public object GetGenericObject(IPropertyKey propertyKey)
	{
		if (propertyKey == null)
		{
			throw new ArgumentNullException("propertyKey");
		}

		lock (containerLocker)
		{
			object value;
			// Byte arrays are resolved by HandleBytes while the lock is held, so the file read and
			// the write-back don't interleave with other access.
			if (internalContainer.TryGetValue(propertyKey, out value))
			{
				if (value.GetType() == typeof(byte[]))
				{
					return HandleBytes(propertyKey, (byte[])value);
				}

				return value;
			}
		}
			
		throw new ArgumentException("propertyKey not found:" + propertyKey);
	}

	/// <summary>
	/// Get a object from the propertycontainer with the given PropertyKeys.
	/// </summary>
	/// <returns>
	/// Returns the value of the propertycontainer or null if there is no such property.
	/// </returns>
	public object TryGetObject(IPropertyKey propertyKey)
	{
		lock (containerLocker)
		{
			object value;
			// A null key makes TryGetValue throw ArgumentNullException. A missing key returns null
			// instead of throwing.
			if (internalContainer.TryGetValue(propertyKey, out value))
			{
				if (value.GetType() == typeof(byte[]))
				{
					return HandleBytes(propertyKey, (byte[])value);
				}

				return value;
			}
		}

		return null;
	}

	/// <summary>
	/// Get a string type property from the propertycontainer with the given PropertyKeys.
	/// </summary>
	public string GetString(IPropertyKey propertyKey)
	{
		return (string)GetGenericObject(propertyKey);
	}

	/// <summary>
	/// Get a 32Bit integer type property from the propertycontainer with the given PropertyKey
	/// </summary>
	public Int32 GetInt32(IPropertyKey propertyKey)
	{
		// Unboxing needs the exact stored type. A value set with SetInt32 makes GetInt64 throw
		// InvalidCastException, and a missing key throws ArgumentException from GetGenericObject.
		return (Int32)GetGenericObject(propertyKey);
	}

	/// <summary>
	/// Get a Boolean type property from the propertycontainer with the given PropertyKey
	/// </summary>
	public Boolean GetBoolean(IPropertyKey propertyKey)
	{
		return (Boolean)GetGenericObject(propertyKey);
	}

	/// <summary>
	/// Get a double type property from the propertycontainer with the given PropertyKey
	/// </summary>
	public double GetDouble(IPropertyKey propertyKey)
	{
		return (double)GetGenericObject(propertyKey);
	}

	/// <summary>
	/// Get a 64Bit integer type property from the propertycontainer with the given PropertyKey
	/// </summary>
	public Int64 GetInt64(IPropertyKey propertyKey)
	{
		return (Int64)GetGenericObject(propertyKey);
	}

	/// <summary>
	/// Get a Timestamp type property from the propertycontainer with the given PropertyKey
	/// </summary>
	public DateTime GetTimestamp(IPropertyKey propertyKey)
	{
		return (DateTime)GetGenericObject(propertyKey);
	}

	/// <summary>
	/// Get a Dimension type property from the propertycontainer with the given PropertyKey
	/// </summary>
	public Dimension GetDimension(IPropertyKey propertyKey)
	{
		return (Dimension)GetGenericObject(propertyKey);
	}

	/// <summary>
	/// Get a Binary type property from the propertycontainer with the given PropertyKey
	/// </summary>
	public byte[] GetBytes(IPropertyKey propertyKey)
	{
		return (byte[])GetGenericObject(propertyKey);
	}

	/// <summary>
	/// Get a property with a list of strings as its value from the
	/// propertycontainer with the given PropertyKey
	/// </summary>
	public IEnumerable<string> GetStringList(IPropertyKey propertyKey)
	{
		return (IEnumerable<string>)GetGenericObject(propertyKey);
	}

	#endregion

	/// <summary>
	/// Determines whether a contianer has a property with the given PropertyKey
	/// </summary>
	public bool HasProperty(IPropertyKey propertyKey)
	{
		lock (containerLocker)
		{
			return internalContainer.ContainsKey(propertyKey);
		}
	}

	/// <summary>
	/// Get the list of property keys of a property container.
	/// </summary>
	public IEnumerable<IPropertyKey> PropertyList
	{
		get
		{
			lock (containerLocker)
			{
				// Returns a copy, so callers can enumerate while the container changes.
				var tempList = new List<IPropertyKey>(internalContainer.Count);
				tempList.AddRange(internalContainer.Keys);
				return tempList;
			}
		}
	}

	/// <summary>
	/// Get the type for a given property.
	/// </summary>
	public Type GetTypeInfo(IPropertyKey propertyKey)
	{
		lock (containerLocker)
		{
			object value;
			if (internalContainer.TryGetValue(propertyKey, out value))
			{
				// Reports the stored type without resolving path data. An unresolved file
				// reference reports byte[], and a string list reports the concrete collection type
				// that was set.
				return value.GetType();
			}
		}

		throw new ArgumentException("propertyKey not found");
	}

	/// <summary>
	/// Adds a second property container to this one in the following way:
	/// If both containers have the same key, the value of the first container
	/// is used. This operation is not symmetrical (in difference to the well-
	/// known intersection)
	/// </summary>
	/// <param name="second">
	/// The second container.
	/// </param>
	/// <returns>
	/// A new <see cref="IPropertyContainer"/> with the union of both.
	/// </returns>
	public IPropertyContainer Union(IPropertyContainer second)
	{
		lock (containerLocker)
		{
			PropertyContainer result = null;
			PropertyContainer secondContainer = second as PropertyContainer;
			// A null argument also lands here, because "as" yields null.
			if (secondContainer == null)
			{
				throw new NotImplementedException(
					"Different implementation of IPropertyContainer");
			}

			// Keys of this container win. This {A:1} united with {A:2, B:3} gives {A:1, B:3}.
			if (internalContainer.Any() == true)
			{
				result = new PropertyContainer(
					new Dictionary<IPropertyKey, object>(internalContainer));
				foreach (KeyValuePair<IPropertyKey, object> item in
					secondContainer.internalContainer)
				{
					if (internalContainer.ContainsKey(item.Key) == false)
					{
						result.internalContainer[item.Key] = item.Value;
					}
				}
			}
			else
			{
				result = new PropertyContainer(
					new Dictionary<IPropertyKey, object>(
						secondContainer.internalContainer));
			}

			// Resolved-marks follow the values. All of this container's marks are kept, and the
			// second's are added only for keys this container does not hold, since only those
			// values came from the second.
			result.handledBinaryProperties =
				new HashSet<IPropertyKey>(this.handledBinaryProperties);
			foreach (IPropertyKey key in secondContainer.handledBinaryProperties)
			{
				if (internalContainer.ContainsKey(key) == false)
				{
					result.handledBinaryProperties.Add(key);
				}
			}

			return result;
		}
	}

	public IEnumerable ComPropertyList
	{
		get { return PropertyList; }
	}

	public bool IsEmpty
	{
		get { return !internalContainer.Any(); }
	}

	#region COM bridge methods

	public void ComSetStringList(IPropertyKey propertyKey, System.Collections.IEnumerable strings)
	{
		// A non-generic sequence is copied into a List<string>. A non-string element throws
		// InvalidCastException there, and null falls through to the ArgumentNullException in
		// SetStringList.
		SetStringList(propertyKey, strings as IEnumerable<string> ?? strings?.Cast<string>().ToList());
	}

	public System.Collections.IEnumerable ComGetStringList(IPropertyKey propertyKey)
	{
		return GetStringList(propertyKey);
	}

	#endregion

	#region IMetadataContainer2 members

	public void SetPathData(IPropertyKey propertyKey, byte[] value)
	{
		if (value == null)
		{
			throw new ArgumentNullException("value");
		}

		lock (containerLocker)
		{
			// Clearing the mark lets the first read check whether the bytes name a file and, if
			// so, replace them with its contents.
			this.handledBinaryProperties.Remove(propertyKey);
			this.internalContainer[propertyKey] = value;
		}
	}

	#endregion

	public override string ToString()
	{
		StringBuilder sb = new StringBuilder();
		// Keys are ordered by their text so the output is stable. GetGenericObject resolves path
		// data, so this can read files.
		foreach (IPropertyKey key in
			this.PropertyList.OrderBy(k => k.ToString()))
		{
			sb.Append(key);
			sb.Append(":");
			object value = GetGenericObject(key);
			if (value.GetType() == typeof(DateTime))
			{
				sb.Append(value);
				// Appends the first three letters of the Kind name, such as "Utc", "Loc" or "Uns".
				sb.Append(((DateTime)value).Kind.ToString().Substring(0, 3));
			}
			else if (value.GetType() == typeof(byte[]))
			{
				sb.Append("bytes");
			}
			else
			{
				sb.Append(value);
			}
			sb.Append(", \n");
		}
		return sb.ToString();
	}

	/// <summary>
	/// Calls to this method, their arguments included, are compiled out unless DEBUG is defined.
	/// </summary>
	[Conditional("DEBUG")]
	internal static void CheckPathOnVolume(string pov)
	{
		if (pov != null)
		{
			if (!pov.Contains("&amp") && !pov.Contains("&AMP"))
			{
				pov.IndexOfAny("abcdefghijklmnopqrstuvwxyz".ToCharArray());
			}
		}
	}

	/// <summary>
	/// Replaces a binary value with miniqueid by value from file.
	/// This is replaced only once in a container.
	/// </summary>
	/// <param name="key">Property key to store value.</param>
	/// <param name="valueData">Data to replaces.</param>
	/// <returns>
	///	Actual value.
	///	</returns>
	private byte[] HandleBytes(IPropertyKey key, byte[] valueData)
	{
		// Each key is examined once. It is marked handled after the attempt whether or not a path
		// was found, so later reads return the stored value directly.
		if (!handledBinaryProperties.Contains(key))
		{

			// find path in data
			string path = GetPath(valueData, key);

			if (path != null)
			{
				try
				{
					using (BinaryReader rdr = new BinaryReader(
						new FileStream(path, FileMode.Open, FileAccess.Read)))
					{
						valueData = rdr.ReadBytes((int)rdr.BaseStream.Length);
						if (valueData != null)
						{
							internalContainer[key] = valueData;
						}
					}
				}
				catch (IOException)
				{
					// A failed read replaces the value with an empty array and still marks the
					// key, so the file is not tried again. Exceptions other than IOException
					// propagate and leave the key unmarked, so the next read retries.
					valueData = new byte[0];
					internalContainer[key] = valueData;
					Logger.Error("Can't open binary file: '" + path + "'");
				}
			}
			handledBinaryProperties.Add(key);
		}
		return valueData;
	}

	private static string GetPath(byte[] data, IPropertyKey key)
	{
		// Path data is 4 to 1024 bytes: a 4-byte Int32 equal to key.GetHashCode() followed by the
		// path in UTF-8. A 24-byte array carries a 20-byte path.
		if (data.Length > binarySizeThreshold || data.Length < 4)
		{
			// it's not a path, if it doesn't fit or it's too short
			return null;
		}
		// The prefix ties the data to its key. It only matches where the key's GetHashCode gives
		// the same value as when the data was built, and BitConverter reads it in the machine's
		// byte order.
		if (key.GetHashCode() != BitConverter.ToInt32(data, 0))
		{
			// it's not a path, when checksup miniqueid doesn't with key
			return null;
		}
		string value = System.Text.Encoding.UTF8.GetString(data, 4,
			data.Length - 4);

		string path = null;
		try
		{
			// Only a path that is already absolute and normalized is accepted. A relative path, or
			// one containing "..", changes under GetFullPath and is rejected.
			if (System.IO.Path.GetFullPath(value) == value)
			{
				path = value;
			}
		}
		catch (ArgumentException)
		{
			// not a valid value
		}
		catch (NotSupportedException)
		{
			// not a valid value
		}
		catch (System.IO.PathTooLongException)
		{
			// not a valid value
		}

		return path;
	}

	#region Fields

	Dictionary<IPropertyKey, object> internalContainer;
	/// <summary>
	/// Larger arrays are always treated as real binary values, never as paths.
	/// </summary>
	private const int binarySizeThreshold = 1024; // 1k

	#endregion Fields

	#region Attributes

	/// <summary>
	/// Keys of the binary properties whose values are already resolved.
	/// </summary>
	private HashSet<IPropertyKey> handledBinaryProperties =
		new HashSet<IPropertyKey>();

	#endregion Properties
}

}
