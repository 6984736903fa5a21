using Ellemex.Framework.SmmBasics.Helper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace Ellemex.Framework.SmmBasics.Extensions
{
	/// <summary>
	/// Class CustomExtensions. This class cannot be inherited.
	/// </summary>
	public static class CustomExtensions
	{
		/// <summary>Called when [not disposed] - builds the not-disposed message.</summary>
		/// <param name="value">The value to disposed.</param>
		public static void NotDisposedError(this IDisposable value)
		{
			DebugHelper.GetNotDisposedMessage(value);
		}

		/// <summary>Asserts the disposing.</summary>
		/// <param name="disposable">The disposable.</param>
		/// <param name="disposing">if set to <c>true</c> [disposing].</param>
		public static void AssertDisposing(this IDisposable disposable, bool disposing)
		{
			if (!disposing)
			{
				NotDisposedError(disposable);
			}
		}

		/// <summary>Determines whether the specified eunumerable is null or empty.</summary>
		/// <param name="self">The eunumerable to check.</param>
		/// <returns><c>true</c> if the specified eunumerable is null or empty; otherwise, <c>false</c>.</returns>
		public static bool IsNullOrEmpty(this IEnumerable self)
		{
			// OfType<object>() lets the non-generic sequence use LINQ, and it also skips null
			// elements, so a sequence holding only nulls counts as empty. Any() stops at the first
			// element, so a long sequence is not fully walked.
			return (self == null) || !self.OfType<object>().Any();
		}

		/// <summary>
		/// Verifies that the specified index is valid in that collection, i.e. it points to one of its elements.
		/// </summary>
		/// <param name="self">Instance of <see cref="ICollection"/> to test.</param>
		/// <param name="index">The index to check.</param>
		/// <returns>True if valid, false otherwise.</returns>
		public static bool IsValidIndex(this ICollection self, int index)
		{
			if (self == null)
			{
				// Unlike IsNullOrEmpty, a null collection throws here instead of returning false.
				throw new ArgumentNullException("self");
			}
			// With Count 3, indexes 0 to 2 are valid, while -1 and 3 give false.
			return ((index >= 0) && (index < self.Count));
		}

	}
}
