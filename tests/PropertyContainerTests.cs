/*
 * Exercises PropertyContainer, a keyed store of typed values, through xUnit facts. The facts cover
 * typed setters and getters, conversion of DateTime to UTC by SetObject, errors for absent keys,
 * cloning, union, pruning, and path data that is replaced by file contents. Each fact builds its
 * own container, mostly through Make, so no state passes between facts. A and B are predefined
 * keys and C is a custom key.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Ellemex.Framework.SmmContracts;
using Xunit;
using F = Ellemex.Framework.SmmBasics.PropertyKeyFactory;
using P = Ellemex.Framework.SmmContracts.PredefinedPropertyKey;

namespace Ellemex.Framework.SmmBasics.Tests
{
    public class PropertyContainerTests
    {
        /// <summary>
        /// Keys shared by every fact: A and B come from predefined keys, and C comes from the
        /// custom name "c".
        /// </summary>
        static readonly IPropertyKey A = F.Create(P.Title), B = F.Create(P.Album), C = F.CreateFromCustomKey("c");

        /// <summary>
        /// Builds a container that holds A and B as strings, and a null argument leaves that key
        /// out. For example, Make("a", null) holds only A.
        /// </summary>
        static PropertyContainer Make(string a, string b)
        {
            var container = new PropertyContainer();
            if (a != null) container.SetString(A, a);
            if (b != null) container.SetString(B, b);
            return container;
        }

        [Fact]
        public void TypedSettersAndGettersRoundTrip()
        {
            var c = new PropertyContainer();
            Assert.True(c.IsEmpty);
            c.SetString(A, "s");
            c.SetInt32(B, 3);
            c.SetInt64(C, 4L);
            Assert.Equal("s", c.GetString(A));
            Assert.Equal(3, c.GetInt32(B));
            Assert.Equal(4L, c.GetInt64(C));
            // Setting a key again with a value of another type replaces the old value, so A now
            // reads back as a Boolean instead of "s".
            c.SetBoolean(A, true);
            c.SetDouble(B, 1.5);
            c.SetDimension(C, new Dimension { Width = 2, Height = 5 });
            Assert.True(c.GetBoolean(A));
            Assert.Equal(1.5, c.GetDouble(B));
            Assert.Equal(5, c.GetDimension(C).Height);
            c.SetStringList(A, new[] { "x", "y" });
            Assert.Equal(new[] { "x", "y" }, c.GetStringList(A));
            // ComSetStringList takes an object array and is expected to read back as a string list
            // that replaces the earlier one.
            c.ComSetStringList(A, new object[] { "z" });
            Assert.Equal(new[] { "z" }, c.GetStringList(A));
            // GetTypeInfo reports the runtime type of the stored value, here the Dimension set on
            // C above.
            Assert.Equal(typeof(Dimension), c.GetTypeInfo(C));
            // A boxed int passed to SetObject reads back through the typed GetInt32.
            c.SetObject(B, 7);
            Assert.Equal(7, c.GetInt32(B));
        }

        [Fact]
        public void SetObjectOfDateTimeStoresUtc()
        {
            var c = new PropertyContainer();
            var local = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Local);
            c.SetObject(A, local);
            // SetObject is expected to turn a Local DateTime into UTC before storing it, so both
            // the kind and the converted instant are checked.
            Assert.Equal(DateTimeKind.Utc, c.GetTimestamp(A).Kind);
            Assert.Equal(local.ToUniversalTime(), c.GetTimestamp(A));
            // Passing false to SetTimestamp is expected to keep the value's Local kind unchanged.
            c.SetTimestamp(B, local, false);
            Assert.Equal(DateTimeKind.Local, c.GetTimestamp(B).Kind);
        }

        [Fact]
        public void MissingKeyThrowsAndTryGetGivesNull()
        {
            var c = Make("a", null);
            // Reading an absent key throws ArgumentException and a null key throws
            // ArgumentNullException, while TryGetObject returns null for the absent key.
            Assert.Throws<ArgumentException>(() => c.GetGenericObject(B));
            Assert.Throws<ArgumentNullException>(() => c.GetGenericObject(null));
            Assert.Throws<ArgumentException>(() => c.GetTypeInfo(B));
            Assert.Null(c.TryGetObject(B));
            Assert.Equal("a", c.TryGetObject(A));
        }

        [Fact]
        public void CloneCopiesAllOrOnlyTheGivenKeys()
        {
            var c = Make("a", "b");
            // Clone(null) copies every key, and a key list copies only those keys. Changing c
            // afterwards must leave the clones untouched.
            var all = (PropertyContainer)c.Clone(null);
            var some = (PropertyContainer)c.Clone(new[] { B });
            c.SetString(A, "changed");
            Assert.Equal("a", all.GetString(A));
            Assert.Equal("b", all.GetString(B));
            Assert.Equal(new[] { B }, some.PropertyList);
        }

        [Fact]
        public void UnionKeepsTheFirstContainersValue()
        {
            // The first container's A ("a1") wins over the second's ("a2"), and B, which only the
            // second holds, is taken from it.
            var union = (PropertyContainer)Make("a1", null).Union(Make("a2", "b2"));
            Assert.Equal("a1", union.GetString(A));
            Assert.Equal("b2", union.GetString(B));
            // Union of an empty container with a filled one yields the filled one's values.
            Assert.Equal("b2", ((PropertyContainer)new PropertyContainer().Union(Make(null, "b2"))).GetString(B));
        }

        [Fact]
        public void RemoveOtherPropertiesLeavesOnlyTheGivenKeys()
        {
            var c = Make("a", "b");
            c.SetInt32(C, 1);
            // A newly created custom key "c" counts as the same key as C, so C survives while A is
            // removed.
            c.RemoveOtherProperties(new[] { B, F.CreateFromCustomKey("c") });
            // Sorting by ToString makes the comparison independent of the order in which
            // PropertyList enumerates keys.
            Assert.Equal(new[] { B, C }, c.PropertyList.OrderBy(k => k.ToString()));
        }

        [Fact]
        public void PathDataIsReplacedByFileBytesOnFirstRead()
        {
            // GetTempFileName creates an empty file. The ".missing" path is never created, so it
            // stands for a file that does not exist.
            string file = Path.GetTempFileName(), missing = file + ".missing";
            File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
            var c = new PropertyContainer();
            // Each path-data blob is built by PathData from the key's hash code followed by the
            // path.
            c.SetPathData(A, PathData(A, file));
            c.SetPathData(B, PathData(B, missing));
            c.SetObject(C, PathData(C, file));
            try
            {
                // The first read of A returns the file's bytes. After the file is deleted the
                // second read still returns 1, 2, 3, which shows the contents were kept in the
                // container.
                Assert.Equal(new byte[] { 1, 2, 3 }, c.GetBytes(A));
                File.Delete(file);
                Assert.Equal(new byte[] { 1, 2, 3 }, c.GetBytes(A));
                // Path data naming a file that does not exist reads back as an empty array.
                Assert.Empty(c.GetBytes(B));
                // Stored through SetObject rather than SetPathData, C reads back as the raw blob
                // with no file lookup.
                Assert.Equal(PathData(C, file), c.GetBytes(C));
                File.WriteAllBytes(file, new byte[] { 4, 5 });
                // Setting C again through SetPathData after rewriting the file makes the next read
                // return the new contents 4, 5.
                c.SetPathData(C, PathData(C, file));
                Assert.Equal(new byte[] { 4, 5 }, c.GetBytes(C));
            }
            finally
            {
                // File.Delete does not throw when the file is already gone, so this cleanup works
                // whether or not the try block deleted it.
                File.Delete(file);
            }
        }

        /// <summary>
        /// Builds path data as 4 bytes of the key's hash code (BitConverter, machine byte order)
        /// followed by the UTF-8 bytes of the path.
        /// </summary>
        static byte[] PathData(IPropertyKey key, string path)
        {
            return BitConverter.GetBytes(key.GetHashCode()).Concat(Encoding.UTF8.GetBytes(path)).ToArray();
        }
    }
}
