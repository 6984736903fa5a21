using System;
using System.IO;
using System.Linq;
using Ellemex.Framework.SmmContracts;
using Xunit;

namespace Ellemex.Framework.SmmBasics.Tests
{
    public class PropertyConverterTests
    {
        private static IPropertyKey K(string name)
        {
            return PropertyKeyFactory.CreateFromCustomKey(name);
        }

        /// <summary>
        /// Returns every byte the converter wrote for the container.
        /// </summary>
        private static byte[] Write(IPropertyContainer container)
        {
            var stream = new MemoryStream();
            PropertyConverter.WritePropertiesToStream(container, new BinaryWriter(stream));
            return stream.ToArray();
        }

        /// <summary>
        /// Reads with the current format version. keySet limits which properties are kept; with no
        /// keys given, every property is read back.
        /// </summary>
        private static PropertyContainer Read(byte[] bytes, params IPropertyKey[] keySet)
        {
            var result = new PropertyContainer();
            PropertyConverter.ReadPropertiesFromStream(result, new BinaryReader(new MemoryStream(bytes)), PropertyConverter.Version, keySet, null);
            return result;
        }

        /// <summary>
        /// Holds one property of each type the converter writes, so a single round trip covers
        /// every type.
        /// </summary>
        private static PropertyContainer OneOfEachType()
        {
            var container = new PropertyContainer();
            container.SetString(K("s"), "text");
            container.SetInt32(K("i"), -7);
            container.SetBoolean(K("b"), true);
            container.SetDouble(K("d"), 1.5);
            container.SetInt64(K("l"), 1L << 40);
            // Set as local time, but the round trip is expected to give it back with kind Utc.
            container.SetTimestamp(K("t"), new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Local), true);
            container.SetBytes(K("y"), new byte[] { 1, 2, 3 });
            container.SetDimension(K("m"), new Dimension { Width = 640, Height = 480 });
            container.SetStringList(K("x"), new[] { "p", "q" });
            return container;
        }

        [Fact]
        public void EveryTypeIsReadBackEqual()
        {
            var written = OneOfEachType();
            var read = Read(Write(written));

            Assert.Equal(written.PropertyList.Count(), read.PropertyList.Count());
            foreach (var key in written.PropertyList)
            {
                Assert.Equal(written.GetGenericObject(key), read.GetGenericObject(key));
            }

            Assert.Equal(DateTimeKind.Utc, read.GetTimestamp(K("t")).Kind);
        }

        [Fact]
        public void PropertiesNotAskedForAreSkipped()
        {
            var read = Read(Write(OneOfEachType()), K("i"));

            Assert.Equal(new[] { K("i") }, read.PropertyList);
            Assert.Equal(-7, read.GetInt32(K("i")));
        }

        [Fact]
        public void StreamWithoutEndMarkThrows()
        {
            var bytes = Write(OneOfEachType());

            // Dropping the last two bytes removes the end mark, and the reader must throw rather
            // than return what it has read so far.
            Assert.Throws<SmmDataCorruptException>(() => Read(bytes.Take(bytes.Length - 2).ToArray()));
        }

        [Fact]
        public void ValueOfOtherTypeIsRefused()
        {
            var container = new PropertyContainer();
            // float is not one of the written types, so writing is refused with ArgumentException.
            container.SetObject(K("f"), 1.5f);

            Assert.Throws<ArgumentException>(() => Write(container));
        }
    }
}
