using Ellemex.Framework.Toolkit;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Ellemex.Framework.SmmBasics.Helper
{
	/// <summary>Little debugging helpers.</summary>
	public static class DebugHelper
	{
		/// <summary>Contact message shown with assertions.</summary>
		public const string ContactAW = "If you see this assertion, please contact J.D. If you are running Kwik or KwikClient in the Debugger, please press 'Retry' and copy the complete content of VSTS' Output-window! Please also save the stack trace. ";

		/// <summary>
		/// Reserved for checking whether a dispose() has been called once. Currently performs no check.
		/// </summary>
		/// <param name="disposable">The disposable.</param>
		/// <param name="disposing">if set to <c>true</c> [disposing].</param>
		/// <param name="message">The message. Default is NULL</param>
		public static void AssertDisposingOnce(this IDisposable disposable, bool disposing, string message = "")
		{
		}


		/// <summary>Converts a boolean into a string. Handy function to spot faster boolean in debug output.</summary>
		/// <param name="t">The t.</param>
		/// <returns>"T" if the boolean is TRUE, otherwise "F" for FALSE</returns>
		public static string DebugString(this bool t)
		{
			if (!t)
				return "F";

			return "T";
		}


		/// <summary>Converts a boolean into a string. Handy function to spot faster boolean in debug output.</summary>
		/// <param name="t">The t.</param>
		/// <returns>"T" if the boolean is TRUE,  "F" for FALSE, or "?" if it is Null</returns>
		public static string DebugString(this bool? t)
		{
			string text = "?";

			if (t.HasValue)
				text = t.Value.DebugString();

			return text;
		}

		/// <summary>Converts a number into string. Handy function to spot faster Int16 in debug output.</summary>
		/// <param name="t">The t.</param>
		/// <returns>Such a Int16 as text.</returns>
		public static string DebugString(this Int16 t)
		{
			return t.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>Converts a number into string. Handy function to spot faster Int32 in debug output.</summary>
		/// <param name="t">The t.</param>
		/// <returns>Such a Int32 as text.</returns>
		public static string DebugString(this Int32 t)
		{
			return t.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>Converts a number into string. Handy function to spot faster Int64 in debug output.</summary>
		/// <param name="t">The t.</param>
		/// <returns>Such a Int64 as text.</returns>
		public static string DebugString(this Int64 t)
		{
			return t.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>Converts an object to a string, if it is null it returns "(null)".</summary>
		/// <param name="t">The generic object.</param>
		/// <returns>Object ToString()</returns>
		public static string DebugString(this Object t)
		{
			if (t != null)
				return t.ToString();

			return "(null)";
		}

		/// <summary>Converts a timespan into string, eliminating all the leading zeros  to be more user friendly. </summary>
		/// <param name="t">The timespan object</param>
		/// <returns>Human readable text</returns>
		public static string DebugString(this TimeSpan t)
		{
			// For a span under a day, 01:02:03.5 becomes "1h02'03\"5", 00:05:00 becomes "5'0\"",
			// and zero becomes "0\"". The character positions below assume the hh:mm:ss layout of
			// a non-negative span.
			StringBuilder str = new StringBuilder(t.ToString());

			// we don't want days
			if (str.Length > 10)
			{
				str.Remove(10, str.Length - 10);
			}

			if (str.Length >= 8)
			{
				// hours
				if (str.Length > 8)
				{
					// The seconds mark replaces the dot before the first fraction digit.
					str[8] = '\"';
				}
				else
				{
					// With no fraction, the seconds mark is appended so that positions 2 and 5 are
					// still the separators.
					str.Append('\"');
				}

				str[5] = '\'';
				str[2] = 'h';
				str.Replace("00h", "");
				str.Replace("00'", "");
				str.Replace("00", "0");

				// A single leading zero is dropped only when a digit follows it, so a zero span
				// keeps "0\"".
				if (str[0] == '0' && "h'\"".Contains(str[1]) == false)
				{
					str.Remove(0, 1);
				}
			}

			return str.ToString();
		}


		internal static string GetNotDisposedMessage(IDisposable value, string message = "")
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
			else
			{
				string className = value.GetType().Name;

				// GetEntryAssembly returns null when the process was started from unmanaged code,
				// which falls back to "Unknown Application".
				Assembly assem = Assembly.GetEntryAssembly();
				string entryName = (assem == null) ? "Unknown Application" : assem.Location;

				// The caller's message is appended with no separator.
				return string.Format(CultureInfo.InvariantCulture, "Undisposed object ({0}) in {1}", className, entryName) + message;
			}
		}


		/// <summary>
		/// Asserts only once per file and line.
		/// </summary>
		/// <param name="condition">if set to <c>true</c> [condition].</param>
		/// <param name="message">Additional message passed by user, like variable states. NULL is fine</param>
		[Conditional("DEBUG")]
		public static void AssertOnce(bool condition, string message = "")
		{
			// Calls are compiled away, arguments included, in builds that do not define DEBUG. A
			// passing condition returns before any stack walk.
			if (condition)
			{
				return;
			}

			string id = GetCallerIdentifier();
			if (IsShown(id))
			{
				return;
			}
			// Recording the id makes a later failure from the same call site return at IsShown.
			SetShown(id);
		}



		#region Helper
		/// <summary>Returns how the function stack looks like.</summary>
		/// <returns>Human readable text</returns>
		public static string GetStackTrace()
		{
			var sb = new StringBuilder(256);
			var sf = new StackTrace().GetFrames();

			// Starts at 1 to leave out this method's own frame. A frame whose ReflectedType is
			// null prints with an empty type name.
			for (int i = 1; i < sf.Length; ++i)
			{
				var method = sf[i].GetMethod();
				sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}.{1} ", method.ReflectedType != null ? method.ReflectedType.Name : string.Empty, method.Name));
			}

			return sb.ToString();
		}

		/// <summary>Gets the stack trace.</summary>
		/// <param name="regexToIgnore">The regex to ignore.</param>
		/// <returns>System.String.</returns>
		public static string GetStackTrace(Regex regexToIgnore)
		{
			var sb = new StringBuilder(256);
			var sf = new StackTrace().GetFrames();

			for (int i = 1; i < sf.Length; ++i)
			{
				var method = sf[i].GetMethod();
				string name = string.Format(CultureInfo.InvariantCulture, "{0}.{1} ", method.ReflectedType != null ? method.ReflectedType.Name : string.Empty, method.Name);

				// A null regex keeps every frame. Each ignored frame leaves one '.', so two
				// skipped frames show as "..".
				if (regexToIgnore == null || !regexToIgnore.IsMatch(name))
				{
					sb.AppendLine(name);
				}
				else
				{
					sb.Append('.');
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Shared by all threads, and every access goes through a lock on this set.
		/// </summary>
		private static HashSet<string> markers = new HashSet<string>();

		/// <summary>Returns the caller's identifier.</summary>
		/// <returns>Namesace.ClassName.Method.ILOfset used in AssertOnce()</returns>
		private static string GetCallerIdentifier()
		{
			StackFrame frame = null;
			MethodBase method = null;

			// Frame 0 is this method. Frames whose method belongs to DebugHelper are skipped, so
			// the first frame outside it within the first five is used.
			for (int i = 0; i <= 4; ++i)
			{
				var sf = new StackFrame(i);
				if (sf != null)
				{
					frame = sf;
					method = sf.GetMethod();

					if (method == null || method.ReflectedType.Name == "DebugHelper")
						continue;
					else
						break;
				}
			}

			// Stays "???" when no frame or method was found.
			string id = "???";
			if ((method != null) && (frame != null))
			{
				var ns = (method != null) ? method.ReflectedType.FullName : "??";
				var fname = (method != null) ? method.Name : "??";

				// Gives an id such as "MyNs.MyClass.Load.17". The IL offset separates two call
				// sites inside the same method.
				id = ns + "." + fname + "." + frame.GetILOffset().ToString(CultureInfo.InvariantCulture);
			}
			return id;
		}

		private static bool IsShown(string marker)
		{
			bool result;
			lock (DebugHelper.markers)
			{
				result = DebugHelper.markers.Contains(marker);
			}
			return result;
		}

		private static void SetShown(string marker)
		{
			lock (DebugHelper.markers)
			{
				DebugHelper.markers.Add(marker);
			}
		}
		#endregion

	}
}
