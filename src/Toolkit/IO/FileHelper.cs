/*
 * Offers path normalization that treats separators as text, a byte-by-byte file comparison, and
 * conversion of simple glob patterns to anchored regular expressions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Ellemex.Framework.Toolkit.IO
{
    /// <summary>
    /// Path and file helpers.
    /// </summary>
    public static class FileHelper
    {
        private static readonly char[] separators = { '\\', '/' };

        /// <summary>
        /// Folds repeated separators and '.' and '..' segments and drops a trailing separator.
        /// </summary>
        public static string NormalizePath(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            int first = path.IndexOfAny(separators);
            if (first < 0)
                return path;

            // The first separator found is the one used in the output, so a/b\c becomes a/b/c.
            char separator = path[first];
            // Only a leading separator counts as rooted; C:\x is treated as relative here.
            bool rooted = first == 0;
            var segments = new List<string>();
            foreach (string segment in path.Split(separators, StringSplitOptions.RemoveEmptyEntries))
            {
                if (segment == ".")
                    continue;
                // '..' drops the previous real segment. With none left, it is dropped in a rooted
                // path but kept in a relative one: /a/../../b gives /b, and a/../../b gives ../b.
                if (segment == ".." && segments.Count > 0 && segments[segments.Count - 1] != "..")
                    segments.RemoveAt(segments.Count - 1);
                else if (segment != ".." || !rooted)
                    segments.Add(segment);
            }

            string result = string.Join(separator.ToString(), segments);
            // Empty segments were removed, so a trailing separator disappears; the path / alone
            // returns /.
            return rooted ? separator + result : result;
        }

        /// <summary>
        /// Two files with the same content.
        /// </summary>
        public static bool AreEqual(string path1, string path2)
        {
            var file1 = new FileInfo(path1);
            var file2 = new FileInfo(path2);
            // Different lengths settle it without opening either file.
            if (file1.Length != file2.Length)
                return false;

            using (var stream1 = file1.OpenRead())
            using (var stream2 = file2.OpenRead())
            {
                int byte1;
                do
                {
                    byte1 = stream1.ReadByte();
                    // Both streams reach the end together since the lengths match, so -1 from both
                    // ends the loop as equal.
                    if (byte1 != stream2.ReadByte())
                        return false;
                }
                while (byte1 != -1);
            }

            return true;
        }

        /// <summary>
        /// Turns a glob ('*', '?', '{a,b,}' alternatives) into a regular expression for the whole text.
        /// </summary>
        public static Regex Glob2Regex(string glob, RegexOptions options)
        {
            if (glob == null)
                throw new ArgumentNullException("glob");

            var pattern = new StringBuilder("^");
            int depth = 0;
            foreach (char c in glob)
            {
                switch (c)
                {
                    case '*': pattern.Append(".*"); break;
                    case '?': pattern.Append('.'); break;
                    case '{': pattern.Append("(?:"); ++depth; break;
                    // Outside braces, '}' and ',' fall to the default and are matched literally.
                    case '}' when depth > 0: pattern.Append(')'); --depth; break;
                    case ',' when depth > 0: pattern.Append('|'); break;
                    default: pattern.Append(Regex.Escape(c.ToString())); break;
                }
            }

            // an alternative left open ends with the text
            return new Regex(pattern.Append(')', depth).Append('$').ToString(), options);
        }
    }
}
