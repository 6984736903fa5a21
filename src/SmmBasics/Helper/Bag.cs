using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ellemex.Framework.SmmBasics.Helper
{
	/// <summary>
	/// Class Bag<T>.  is a data structure very similar to a Set. 
	/// But it also remember how many time an item has been added. 
	/// Unlike Set it does not hold something like a HashSet structure, is a simply dictionary.
	/// </summary>
	/// <typeparam name="T">The type of item to hold</typeparam>
	public class Bag<T>
	{
		/// <summary>
		/// Maps each distinct item to its count. A stored count is always at least 1, because Add
		/// starts at 1 and Remove deletes the key when the count is 1. A null key throws from the
		/// dictionary.
		/// </summary>
		private Dictionary<T, Int32> dictionary = new Dictionary<T, Int32>();

		/// <summary>Adds an item to the Bag.</summary>
		/// <param name="item">The item to add.</param>
		public void Add(T item)
		{
			Int32 times;
			if (this.dictionary.TryGetValue(item, out times))
			{
				// Prefix increment stores the new count, so a count of 2 becomes 3.
				this.dictionary[item] = ++times;
				return;
			}

			this.dictionary[item] = 1;
		}

		/// <summary>Removes an item to the Bag. Will throw an InvalidDataException if item is not part of the bag</summary>
		/// <param name="item">The item to remove. Will throw an InvalidDataException if item is not part of the bag.</param>
		/// <exception cref="System.IO.InvalidDataException">Thrown only if the function try to remove an entry not part of the Bag<T>.</exception>
		public void Remove(T item)
		{
			Int32 times;
			if (this.dictionary.TryGetValue(item, out times))
			{
				if (times == 1)
				{
					// Removing the last occurrence drops the key, so NumberOfDifferentEntries
					// shrinks by one.
					this.dictionary.Remove(item);
				}
				else if (times > 0)
				{
					this.dictionary[item] = --times;
				}
				else
				{
					// Reached only if a stored count were zero or negative, and Add and Remove
					// never store such a count.
					throw new InvalidDataException("Bag<T> trying to remove a non-existing item location 1.");
				}
			}
			else
			{
				throw new InvalidDataException("Bag<T> trying to remove a non-existing item, location 2.");
			}
		}

		/// <summary>Returns how many times this item has been added.</summary>
		/// <param name="item">The item to query.</param>
		/// <returns>returns how many times this item has been added.</returns>
		public Int32 HowMany(T item)
		{
			Int32 count;
			dictionary.TryGetValue(item, out count);
			// For an absent item, TryGetValue leaves count at 0.
			return count;
		}

		/// <summary>Number of different item added. It doesn't tell how many time and item has been added.</summary>
		/// <value>How many entries an item has.</value>
		public Int32 NumberOfDifferentEntries
		{
			get { return dictionary.Count; }
		}

		/// <summary>Total number of added items, regardless of how many per item.</summary>
		/// <value>The total number of items added.</value>
		public Int32 Count
		{
			get
			{
				// Recomputed on every read. Adding A twice and B once gives Count 3 and
				// NumberOfDifferentEntries 2. LINQ's int Sum is checked, so a total above
				// Int32.MaxValue throws OverflowException.
				return dictionary.Values.Sum();
			}
		}
	}
}
