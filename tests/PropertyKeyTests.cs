/*
 * Checks PropertyKeyFactory, which hands out one cached key instance per predefined or extended
 * enum value and also makes keys from custom names and legacy ids. It also checks the fixed key
 * sets (writable, stream-only, inseparable, dependent and multi-mapped), the equality and hash
 * rules, and sorting. The COM-facing factory and collection and MetadataIdentifierAttribute are
 * tested too. Assert.Same is used wherever the factory is expected to return the very same
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellemex.Framework.SmmContracts;
using Xunit;
using E = Ellemex.Framework.SmmContracts.ExtendedPropertyKey;
using F = Ellemex.Framework.SmmBasics.PropertyKeyFactory;
using P = Ellemex.Framework.SmmContracts.PredefinedPropertyKey;

namespace Ellemex.Framework.SmmBasics.Tests
{
    public class PropertyKeyTests
    {
        /// <summary>
        /// Shorthand for the factory's predefined-key overload.
        /// </summary>
        static IPropertyKey K(P p) { return F.Create(p); }

        [Fact]
        public void CreateReturnsOneInstancePerPredefinedAndExtendedKey()
        {
            // Assert.Same checks reference identity, so Create must return a cached instance for
            // each enum value.
            Assert.Same(K(P.Title), K(P.Title));
            Assert.Equal(P.Title, K(P.Title).Key);
            var gpano = F.Create(E.GPanoProjectionType);
            Assert.Same(gpano, F.Create(E.GPanoProjectionType));
            // An extended key has no predefined counterpart, so Key is Unknown, while PropertyName
            // carries the extended enum's name.
            Assert.Equal(P.Unknown, gpano.Key);
            Assert.Equal("GPanoProjectionType", gpano.PropertyName);
            // Unknown itself is not a valid key and makes Create throw SmmException.
            Assert.Throws<SmmException>(() => K(P.Unknown));
        }

        [Theory]
        [InlineData(null)]
        [InlineData(" ")]
        [InlineData("NMDS.MetaData.Title")]
        [InlineData("NMDS.UserData.Rating")]
        public void CreateFromCustomKeyRefusesBlankAndLegacyNames(string name)
        {
            // Null, whitespace-only names and names with the legacy NMDS.MetaData or NMDS.UserData
            // prefixes are each refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => F.CreateFromCustomKey(name));
        }

        [Fact]
        public void CreateFromLegacyIdFindsKeyOrThrows()
        {
            // Legacy ids resolve to the same cached instances as predefined and extended keys.
            Assert.Same(K(P.ExifGPSLatitude), F.CreateFromLegacyId("NMDS.MetaData.Exif.GPSLatitude"));
            Assert.Same(F.Create(E.GPanoCroppedAreaTopPixels), F.CreateFromLegacyId("NMDS.MetaData.GPano.CroppedAreaTopPixels"));
            // The throwing lookup raises SmmException for an unknown id, while the Try form
            // returns null.
            Assert.Throws<SmmException>(() => F.CreateFromLegacyId("NMDS.MetaData.NoSuchId"));
            Assert.Null(F.TryCreateFromLegacyId("NMDS.MetaData.NoSuchId"));
        }

        [Fact]
        public void TryCreateFromLegacyIdDisambiguatesMultiMappedPair()
        {
            const string id = "NMDS.MetaData.Duration";
            // Duration's legacy id maps to both Duration and DurationFast. At the Fast level,
            // Duration is chosen when it is in the supplied key list and DurationFast otherwise.
            // At the Thorough level with no list, Duration is chosen.
            Assert.Same(K(P.Duration), F.TryCreateFromLegacyId(id, new[] { K(P.Title), K(P.Duration) }, ExtractionLevel.Fast));
            Assert.Same(K(P.DurationFast), F.TryCreateFromLegacyId(id, new[] { K(P.Title) }, ExtractionLevel.Fast));
            Assert.Same(K(P.Duration), F.TryCreateFromLegacyId(id, null, ExtractionLevel.Thorough));
            // Without a key list or extraction level, the ambiguous id cannot be settled and gives
            // null.
            Assert.Null(F.TryCreateFromLegacyId(id));
        }

        [Fact]
        public void WritableAndStreamOnlyPropertiesResolveAllIds()
        {
            // The counts are compared with the raw id arrays from WritableProperties.Get and
            // StreamOnlyProperties.Get, so every id must resolve to a key.
            var writable = F.WritableProperties.ToList();
            Assert.Equal(WritableProperties.Get().Length, writable.Count);
            Assert.Contains(K(P.CoverArtOtherDescription0), writable);
            Assert.Contains(K(P.Rating), writable);
            Assert.Contains(F.Create(E.GPanoFullPanoWidthPixels), writable);
            var streamOnly = F.StreamOnlyProperties.ToList();
            Assert.Equal(StreamOnlyProperties.Get().Length, streamOnly.Count);
            Assert.Contains(K(P.FourCC), streamOnly);
        }

        [Fact]
        public void InseparablePropertiesPairImageAndMimeTypeBothWays()
        {
            var map = F.InseparableProperties;
            // The map holds each image and mime-type pair in both directions, so the ten entries
            // are five pairs.
            Assert.Equal(10, map.Count);
            Assert.Same(K(P.CoverArtBookletMimeType0), map[K(P.CoverArtBookletImage0)]);
            Assert.Same(K(P.CoverArtBookletImage0), map[K(P.CoverArtBookletMimeType0)]);
            Assert.Same(K(P.ChapterMimeType0), map[K(P.ChapterImage0)]);
            Assert.Same(K(P.ChapterImage0), map[K(P.ChapterMimeType0)]);
        }

        [Fact]
        public void DependentPropertiesGiveTheCountKey()
        {
            // Image and start keys of a counted series give their count key, ChapterImage0 gives
            // none, and a null key throws.
            Assert.Same(K(P.CoverArtBackCount), F.TryGetAssociatedCountProperty(K(P.CoverArtBackImage0)));
            Assert.Same(K(P.ChapterCount), F.TryGetAssociatedCountProperty(K(P.ChapterStart0)));
            Assert.Null(F.TryGetAssociatedCountProperty(K(P.ChapterImage0)));
            Assert.Throws<ArgumentNullException>(() => F.TryGetAssociatedCountProperty(null));
            var map = F.DependentProperties;
            Assert.Equal(5, map.Count);
            Assert.Same(K(P.CoverArtFrontCount), map[K(P.CoverArtFrontImage0)]);
            Assert.Same(K(P.ChapterCount), map[K(P.ChapterStart0)]);
        }

        [Fact]
        public void MultiMappedPropertiesSeparateFastAndThorough()
        {
            // The multi-mapped map goes from the fast key to its thorough counterpart, and each of
            // the two lists holds only that one key.
            Assert.Same(K(P.Duration), F.MultiMappedProperties[K(P.DurationFast)]);
            Assert.Equal(new[] { K(P.DurationFast) }, F.MultiMappedFastProperties);
            Assert.Equal(new[] { K(P.Duration) }, F.MultiMappedThoroughProperties);
        }

        [Fact]
        public void SortOrdersByName()
        {
            var keys = new List<IPropertyKey> { K(P.Title), F.CreateFromCustomKey("b"), K(P.Album) };
            F.Sort(keys);
            // The expected order puts lowercase "b" after "Title", which matches an ordinal
            // comparison where 'T' sorts before 'b'.
            Assert.Equal(new[] { "Album", "Title", "b" }, keys.Select(k => k.ToString()));
            Assert.Throws<ArgumentNullException>(() => F.Sort(null));
        }

        [Fact]
        public void EqualsOverloadsCompareEnumsWithKeys()
        {
            var gpano = F.Create(E.GPanoProjectionType);
            // The enum-and-key overloads agree in both argument orders, and a null key on either
            // side gives false.
            Assert.True(F.Equals(P.Title, K(P.Title)) && F.Equals(K(P.Title), P.Title));
            Assert.False(F.Equals(P.Title, K(P.Album)) || F.Equals((IPropertyKey)null, P.Title) || F.Equals(P.Title, null));
            // The extended-enum overloads follow the same rules, and an extended enum never equals
            // a predefined key.
            Assert.True(F.Equals(E.GPanoProjectionType, gpano) && F.Equals(gpano, E.GPanoProjectionType));
            Assert.False(F.Equals(gpano, E.GPanoFullPanoWidthPixels) || F.Equals(E.GPanoProjectionType, K(P.Title)));
            Assert.False(F.Equals((IPropertyKey)null, E.GPanoProjectionType) || F.Equals(E.GPanoProjectionType, null));
        }

        [Fact]
        public void PropertyKeyEqualityAndHash()
        {
            IPropertyKey custom = F.CreateFromCustomKey("x"), other = F.CreateFromCustomKey("x");
            // Two separately created custom keys with the same name are equal and hash to the name
            // string's hash code.
            Assert.True(custom.Equals(other));
            Assert.Equal("x".GetHashCode(), custom.GetHashCode());
            Assert.False(custom.Equals(F.CreateFromCustomKey("y")));
            // A custom key never equals a predefined key in either direction, nor null.
            Assert.False(custom.Equals(K(P.Title)) || K(P.Title).Equals(custom) || custom.Equals(null));
            // The object overload of Equals matches a predefined key with the key found through
            // its legacy id.
            Assert.True(K(P.Title).Equals((object)F.CreateFromLegacyId("NMDS.MetaData.Title")));
            // A predefined key hashes to its enum's integer value.
            Assert.Equal((int)P.Title, K(P.Title).GetHashCode());
            Assert.Equal("x", custom.ToString());
        }

        [Fact]
        public void LegacyIdAndExtractionLevelComeFromAttribute()
        {
            // Legacy id and extraction level come from the enum member. Keys without a level
            // report Unknown, and custom keys have an empty legacy id.
            Assert.Equal("NMDS.MetaData.CoverArtFrontImage.0", K(P.CoverArtFrontImage0).LegacyId);
            Assert.Equal("NMDS.MetaData.GPano.ProjectionType", F.Create(E.GPanoProjectionType).LegacyId);
            Assert.Equal(ExtractionLevel.Fast, K(P.DurationFast).ExtractionLevel);
            Assert.Equal(ExtractionLevel.Thorough, K(P.Duration).ExtractionLevel);
            Assert.Equal(ExtractionLevel.Unknown, K(P.Title).ExtractionLevel);
            Assert.Equal("", F.CreateFromCustomKey("x").LegacyId);
            Assert.Equal(ExtractionLevel.Unknown, F.CreateFromCustomKey("x").ExtractionLevel);
        }

        [Fact]
        public void ComFactoryCollectionEnumeratesKeysAddedAllThreeWays()
        {
            var factory = new PropertyKeyFactoryCom();
            // The COM-facing factory returns the same cached instances as the static factory.
            Assert.Same(K(P.Genre), factory.CreateFromLegacyId("NMDS.MetaData.Genre"));
            var collection = factory.CreatePropertyKeyCollection();
            collection.AddPropertyKey(factory.CreateFromPredefinedKey(P.Title));
            collection.AddPredefinedPropertyKey(P.Album);
            collection.AddCustomPropertyKey("c");
            // The collection enumerates keys in insertion order, whichever of the three add
            // methods was used.
            Assert.Equal(new[] { K(P.Title), K(P.Album), factory.CreateFromCustomKey("c") }, collection.Cast<IPropertyKey>());
        }

        [Fact]
        public void MetadataIdentifierAttributeTurnsIdentifiersIntoKeys()
        {
            // The attribute accepts a mix of predefined, extended and custom identifiers. The
            // integer argument yields no key, so Keys holds three entries.
            var attribute = new MetadataIdentifierAttribute(P.Title, E.GPanoProjectionType, "c", 42);
            Assert.Equal(new[] { K(P.Title), F.Create(E.GPanoProjectionType), F.CreateFromCustomKey("c") }, attribute.Keys);
        }
    }
}
