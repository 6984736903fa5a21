#define CODE_ANALYSIS
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellemex.Framework.SmmContracts;

namespace Ellemex.Framework.SmmBasics
{
	public static class PropertyConverter
	{
		#region Constants
		/// <summary>
		/// Version used for writing properties
		/// </summary>
		public static short Version
		{
			// Compared with the stream's version on read. An unknown type in a stream of this
			// version or higher throws, while in a lower version it is skipped.
			get { return 3; }
		}

		/// <summary>
		/// Non-unicode character in property-section ensures a clean end of
		/// stream
		/// </summary>
		const short endOfStreamPropertyMark = 21317;
		#endregion Constants

		#region Restore (binary stream --> IPropertyContainer)

		/// <summary>
		/// Reads all the properties from a binary reader into the given
		/// PropertyContainer.
		/// </summary>
		/// <param name="propertyContainer">
		/// will be filled with properties read from the stream
		/// </param>
		/// <param name="binaryReader">
		/// <see cref="BinaryReader"/> containing serialized properties
		/// </param>
		/// <param name="propertyVersion">
		/// version of serialization format of properties
		/// </param>
		/// <exception cref="SmmDataCorruptException">
		/// if an error was found on deserializing data
		/// </exception>
		public static void ReadPropertiesFromStream(
			IPropertyContainer propertyContainer,
			BinaryReader binaryReader,
			short propertyVersion)
		{
			// Passes no key filter, so every property is read. It also passes no handler, so a
			// Link entry throws ArgumentNullException.
			ReadPropertiesFromStream(propertyContainer, binaryReader,
				propertyVersion, null, null);
		}

		/// <summary>
		/// Reads all the metadata from a binary reader and fills the given
		/// PropertyContainer with the parsed data.
		/// The function sequentially reads a metadata cookie filled with
		/// preserialized PropertyKeys and values.
		/// </summary>
		/// <param name="propertyContainer">
		/// will be filled with properties read from the stream
		/// </param>
		/// <param name="binaryReader">
		/// <see cref="BinaryReader"/> containing serialized metadata
		/// </param>
		/// <param name="propertyVersion">
		/// version of serialization format of properties
		/// </param>
		/// <param name="keySet">
		/// Contains the subset of properties the calling function wants to get.
		/// Null means that all properties will be read.
		/// </param>
		/// <param name="handler">
		/// Resolves linked binary data.
		/// </param>
		/// <exception cref="SmmDataCorruptException">
		/// if an error was found on deserializing data
		/// </exception>
		[System.Diagnostics.CodeAnalysis.SuppressMessage(
			"Microsoft.Maintainability", "CA1502")]
		public static void ReadPropertiesFromStream(
			IPropertyContainer propertyContainer,
			BinaryReader binaryReader,
			short propertyVersion,
			IEnumerable<IPropertyKey> keySet,
			IBinaryDataHandler handler)
		{
			if (propertyContainer == null)
			{
				throw new System.ArgumentNullException("propertyContainer");
			}
			if (binaryReader == null)
			{
				throw new System.ArgumentNullException("binaryReader");
			}

			// Layout: an Int32 count, then for each property an Int32 key id, a length-prefixed
			// name when the id is UnknownProperty, a TypeCode byte, a TypeCodeEx byte when the
			// code is Object, and the payload. An Int16 end mark closes the block.
			try
			{
				// number of properties to read:
				Int32 propertyCount = binaryReader.ReadInt32();

				for (int i = 0; i < propertyCount; ++i)
				{
					// KeyName
					PredefinedPropertyKey predefinedKey =
						(PredefinedPropertyKey)binaryReader.ReadInt32();
					IPropertyKey key = null;
					if (predefinedKey == PredefinedPropertyKey.UnknownProperty)
					{
						// key is an userdefined name
						key = PropertyKeyFactory.CreateFromCustomKey(
							binaryReader.ReadString());
					}
					else
					{
						// An id this build does not know leaves key null. The property is then
						// skipped, but its payload is still consumed so the reader stays aligned
						// on the next entry.
						try
						{
							key = PropertyKeyFactory.Create(predefinedKey);
						}
						catch (SmmException)
						{
							// predefinedKey may be given by another product
							// version (higher or lower), its value is skipped
						}
					}

					// convert byte to type code,
					// type might be equal to prior definition by
					// PropertyContainer::Set... method
					TypeCode type = (TypeCode)binaryReader.ReadByte();
					// A null or empty keySet reads everything. A filtered-out property takes the
					// skip path below.
					bool skipProperty = (key == null)
						|| ((keySet != null)
						&& keySet.Any()
						&& !keySet.Contains(key));

					if (!skipProperty)
					{
						// store type-specific data
						// if it's a property from a newer version of program
						skipProperty = false;
						switch (type)
						{
							case TypeCode.String:
								propertyContainer.SetString(key,
									binaryReader.ReadString());
								break;
							case TypeCode.Int32:
								propertyContainer.SetInt32(key,
									binaryReader.ReadInt32());
								break;
							case TypeCode.Boolean:
								propertyContainer.SetBoolean(key,
									binaryReader.ReadBoolean());
								break;
							case TypeCode.Double:
								propertyContainer.SetDouble(key,
									binaryReader.ReadDouble());
								break;
							case TypeCode.Int64:
								propertyContainer.SetInt64(key,
									binaryReader.ReadInt64());
								break;
							case TypeCode.Object:
								{
									// read extended type code
									TypeCodeEx tcEx = (TypeCodeEx)binaryReader
										.ReadByte();
									// it's at the moment save to cast because
									// only one implementation exists
									PropertyContainer container =
										propertyContainer as PropertyContainer;

									switch (tcEx)
									{
										case TypeCodeEx.Bytes:
											int size = binaryReader.ReadInt32();
											// SetPathData leaves the bytes unresolved, so a path
											// stored here is replaced by the file contents on its
											// first read.
											container.SetPathData(key,
												binaryReader.ReadBytes(size));
											break;
										case TypeCodeEx.Dimension:
											propertyContainer.SetDimension(key,
												new Dimension
												{
													Width =
														binaryReader.ReadInt32(),
													Height =
														binaryReader.ReadInt32()
												});
											break;
										case TypeCodeEx.Link:
											int length = binaryReader.ReadInt32();
											byte[] raw =
												binaryReader.ReadBytes(length);
											// Link data needs the handler to turn the stored bytes
											// into what SetPathData keeps. Without one, the read
											// fails after the bytes were consumed.
											if (handler == null)
											{
												throw new System.ArgumentNullException(
													"handler");
											}
											raw = handler.
												DeserializeBytesInProperty(raw, key);
											container.SetPathData(key, raw);
											break;
										case TypeCodeEx.StringList:
											{
												Int32 numOfEntries = binaryReader
												.ReadInt32();
												List<string> values = new List
													<string>();
												for (int val = 0;
													val < numOfEntries;
													++val)
												{
													values.Add(binaryReader.
													ReadString());
												}
												propertyContainer.SetStringList
													(key, values);
											}
											break;
										default:
											{
												if (Version <= propertyVersion)
												{
													throw new SmmDataCorruptException
														("unexpected property type");
												}
												// skip, the skip below reads the extended type code again
												binaryReader.BaseStream.Seek(-1, SeekOrigin.Current);
												skipProperty = true;
											}
											break;
									}
								}
								break;
							case TypeCode.DateTime:
								// FromBinary restores the Kind kept by ToBinary, and SetTimestamp
								// then converts the value to UTC.
								propertyContainer.SetTimestamp(key, System.DateTime
									.FromBinary(binaryReader.ReadInt64()), true);
								break;
							default:
								if (Version <= propertyVersion)
								{
									throw new SmmDataCorruptException("unexpected "
										+ "property type");
								}
								// skip;
								skipProperty = true;
								break;
						}
					}

					// The skip must consume exactly what each type was written with: 4 bytes for
					// Int32, 1 for Boolean, 8 for Double, Int64, DateTime and Dimension, and a
					// length prefix plus data for bytes. Seek needs a seekable stream.
					if (skipProperty)
					{
						switch (type)
						{
							case TypeCode.String:
								binaryReader.ReadString();
								break;
							case TypeCode.Int32:
								binaryReader.BaseStream.Seek(4,
									SeekOrigin.Current);
								break;
							case TypeCode.Boolean:
								binaryReader.BaseStream.Seek(1,
									SeekOrigin.Current);
								break;
							case TypeCode.Double:
								binaryReader.BaseStream.Seek(8,
									SeekOrigin.Current);
								break;
							case TypeCode.Int64:
								binaryReader.BaseStream.Seek(8,
									SeekOrigin.Current);
								break;
							case TypeCode.Object:
								// read extended type code
								TypeCodeEx tcEx = (TypeCodeEx)
									binaryReader.ReadByte();
								// skipping current type:
								switch (tcEx)
								{
									case TypeCodeEx.Bytes:
									case TypeCodeEx.Link:
										binaryReader.BaseStream.Seek(
											binaryReader.ReadInt32(),
											SeekOrigin.Current);
										break;
									case TypeCodeEx.Dimension:
										binaryReader.BaseStream.Seek(8,
											SeekOrigin.Current);
										break;
									case TypeCodeEx.StringList:
										// skip all values
										Int32 numOfEntries = binaryReader
											.ReadInt32();
										for (int val = 0;
											val < numOfEntries;
											++val)
										{
											binaryReader.ReadString();
										}
										break;
									default:
										break;
								}
								break;
							case TypeCode.DateTime:
								binaryReader.BaseStream.Seek(8, SeekOrigin
									.Current);
								break;
							// An unknown TypeCode is assumed to carry an Int32 length before its
							// payload. A writer adding a type must keep that prefix for older
							// readers.
							default:
								// unknown/unvalid type: get size of containing
								// data and skip this area
								binaryReader.BaseStream.Seek(binaryReader
									.ReadInt32(), SeekOrigin.Current);
								break;
						} // no skip
					} // end skip
				} // end read properties

				// The mark is read as Int16 after the last property. Any other value means the
				// count and the data disagree.
				if (binaryReader.ReadInt16() != endOfStreamPropertyMark)
				{
					throw new SmmDataCorruptException("metadata block missing "
						+ "end of property");
				}
			}
			catch (EndOfStreamException eose)
			{
				// Running out of data anywhere in the block is reported as corruption. Other
				// exceptions pass through unwrapped.
				throw new SmmDataCorruptException("meeting end of "
					+ "metadata block unexpected",
					eose);
			}
		}
		#endregion Restore

		#region Store (IPropertyContainer --> binary stream)

		/// <summary>
		/// Writes all properties of the given container to a binary writer
		/// in the form that <see cref="ReadPropertiesFromStream(
		/// IPropertyContainer, BinaryReader, short)"/> reads.
		/// </summary>
		/// <param name="propertyContainer">the properties to write</param>
		/// <param name="binaryWriter">the stream to write to</param>
		/// <exception cref="System.ArgumentException">
		/// if a property holds a value of a type that can't be written
		/// </exception>
		public static void WritePropertiesToStream(
			IPropertyContainer propertyContainer,
			BinaryWriter binaryWriter)
		{
			if (propertyContainer == null)
			{
				throw new System.ArgumentNullException("propertyContainer");
			}
			if (binaryWriter == null)
			{
				throw new System.ArgumentNullException("binaryWriter");
			}

			// The count comes from the same snapshot that is iterated, so it matches the entries
			// written. If a value throws, a partial block is left in the stream.
			List<IPropertyKey> keys = propertyContainer.PropertyList.ToList();
			binaryWriter.Write(keys.Count);
			foreach (IPropertyKey key in keys)
			{
				binaryWriter.Write((Int32)key.Key);
				if (key.Key == PredefinedPropertyKey.UnknownProperty)
				{
					binaryWriter.Write(key.PropertyName);
				}

				// GetGenericObject resolves path data, so a file reference is written as the
				// file's contents, always as Bytes and never as Link.
				object value = propertyContainer.GetGenericObject(key);
				if (value is byte[])
				{
					byte[] bytes = (byte[])value;
					binaryWriter.Write((byte)TypeCode.Object);
					binaryWriter.Write((byte)TypeCodeEx.Bytes);
					binaryWriter.Write(bytes.Length);
					binaryWriter.Write(bytes);
				}
				else if (value is Dimension)
				{
					Dimension dimension = (Dimension)value;
					binaryWriter.Write((byte)TypeCode.Object);
					binaryWriter.Write((byte)TypeCodeEx.Dimension);
					binaryWriter.Write(dimension.Width);
					binaryWriter.Write(dimension.Height);
				}
				else if (value is IEnumerable<string>)
				{
					List<string> strings = ((IEnumerable<string>)value).ToList();
					binaryWriter.Write((byte)TypeCode.Object);
					binaryWriter.Write((byte)TypeCodeEx.StringList);
					binaryWriter.Write(strings.Count);
					foreach (string entry in strings)
					{
						binaryWriter.Write(entry);
					}
				}
				else
				{
					// A string implements IEnumerable<char>, not IEnumerable<string>, so it
					// reaches this branch. Types not matched above fall to the ArgumentException.
					TypeCode type = Convert.GetTypeCode(value);
					binaryWriter.Write((byte)type);
					switch (type)
					{
						case TypeCode.String:
							binaryWriter.Write((string)value);
							break;
						case TypeCode.Int32:
							binaryWriter.Write((Int32)value);
							break;
						case TypeCode.Boolean:
							binaryWriter.Write((bool)value);
							break;
						case TypeCode.Double:
							binaryWriter.Write((double)value);
							break;
						case TypeCode.Int64:
							binaryWriter.Write((Int64)value);
							break;
						case TypeCode.DateTime:
							binaryWriter.Write(((DateTime)value).ToBinary());
							break;
						default:
							throw new System.ArgumentException(
								"property '" + key + "' has a type that can't be "
								+ "written: " + value.GetType());
					}
				}
			}

			binaryWriter.Write(endOfStreamPropertyMark);
		}
		#endregion Store

		/// <summary>
		/// These values are written to the stream as bytes, so they must not be renumbered.
		/// </summary>
		private enum TypeCodeEx
		{
			Bytes = 0,
			Dimension = 1,
			Link = 2,
			StringList = 3
		}
	}
}
