namespace Ellemex.Framework.SmmBasics
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using SmmContracts;
    using Toolkit;

    #region public static class PropertyKeyFactory

    /// <summary>
    /// Factory class for objects that implement the <see cref="IPropertyKey"/> interface
    /// </summary>
    public static class PropertyKeyFactory
    {
        #region Fields

        /// <summary>
        /// A hash from <see cref="PredefinedPropertyKey"/> to <see cref="IPropertyKey"/>
        /// </summary>
        private static readonly Dictionary<PredefinedPropertyKey, IPropertyKey> predefinedKeys = new Dictionary<PredefinedPropertyKey, IPropertyKey>();

        /// <summary>
        /// A hash from <see cref="ExtendedPropertyKey"/> to <see cref="IPropertyKey"/>
        /// </summary>
        private static readonly Dictionary<ExtendedPropertyKey, IPropertyKey> extendedKeys = new Dictionary<ExtendedPropertyKey, IPropertyKey>();

        /// <summary>
        /// The reverse lookup. It maps the legacy metadata IDs to the corresponding <see cref="IPropertyKey"/> values.
        /// </summary>
        private static readonly Dictionary<string, IList<IPropertyKey>> reverseLookup = new Dictionary<string, IList<IPropertyKey>>();

        /// <summary>
        /// Priority property information hash. It maps <see cref="ExtractionLevel.Fast"/> <see cref="IPropertyKey"/> values
        /// to the corresponding <see cref="ExtractionLevel.Thorough"/> values.
        /// </summary>
        private static readonly Dictionary<IPropertyKey, IPropertyKey> multiMappedProperties = new Dictionary<IPropertyKey, IPropertyKey>();

        private static IEnumerable<IPropertyKey> thumbnailKeys;

        private static IEnumerable<IPropertyKey> pathDependentKeys;

        private static IEnumerable<IPropertyKey> writableProperties;

        private static IEnumerable<IPropertyKey> streamOnlyProperties;

        private static Dictionary<IPropertyKey, IPropertyKey> inseparableProperties;

        private static Dictionary<IPropertyKey, IPropertyKey> dependentProperties;

        /// <summary>
        /// Predefined key used to add a large 100x100 thumbnail to the resulting ISmmPropertySet
        /// </summary>
        public static readonly IPropertyKey LargeThumbnailPropertyKey = CreateFromCustomKey(".thul");
        /// <summary>
        /// Predefined key used to add a small 32x32 thumbnail to the resulting ISmmPropertySet
        /// </summary>
        public static readonly IPropertyKey SmallThumbnailPropertyKey = CreateFromCustomKey(".thus");

        /// <summary>
        /// Regex for cover art 'Image' keys e.g. "CoverArtFrontImage3"
        /// </summary>
        private static readonly Regex coverArtImageRegex = new Regex("(CoverArt.*)Image([0-9]+)");

        /// <summary>
        /// Regex for chapter 'Image' keys e.g. "ChapterImage8"
        /// </summary>
        private static readonly Regex chapterImageRegex = new Regex("(Chapter.*)Image([0-9]+)");

        /// <summary>
        /// Regex for chapter 'Start' keys e.g. "ChapterStart8"
        /// </summary>
        private static readonly Regex chapterStartRegex = new Regex("(Chapter.*)Start([0-9]+)");

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes static members of the <see cref="PropertyKeyFactory"/> class.
        /// </summary>
        static PropertyKeyFactory()
        {
            // Order matters. Both key tables must be filled before the multi-map pass reads
            // reverseLookup, and predefined keys come first in each reverseLookup list. The static
            // field initializers above run before this body.
            CreatePredefinedKeys();
            CreateExtendedKeys();
            MapReverseLookupToMultiMappedProperties();
        }
        #endregion Constructors

        #region Private methods
        /// <summary>
        ///     Create an ISmmPropertyKey instance for each ExtendedPropertyKey value
        /// using reflection.
        /// If a `FieldInfo` contains a `MetadataIdMappingAttribute`, create a lookup entry
        /// in the 'reverseLookup' hash.
        /// Add the instance to the 'extendedKeys' hash so it can be mapped to the legacy ID.
        /// </summary>
        private static void CreateExtendedKeys()
        {
            // Filtering special names drops the enum's value__ instance field, on which
            // GetValue(null) would throw. What is left are the public static enum members.
            FieldInfo[] fieldInfos = typeof(ExtendedPropertyKey)
                .GetFields().Where(f => !f.IsSpecialName).ToArray();

            foreach (FieldInfo fieldInfo in fieldInfos)
            {
                var extendedPropertyKey = (ExtendedPropertyKey)fieldInfo.GetValue(null);

                // skip the Unknown value (if any)
                if (extendedPropertyKey == ExtendedPropertyKey.Unknown)
                    continue;
                
                var pkey = new PropertyKey(extendedPropertyKey);
                // Add throws when two members share a numeric value. The exception surfaces as a
                // TypeInitializationException for this class.
                extendedKeys.Add(extendedPropertyKey, pkey);

                var lookups = fieldInfo.GetCustomAttributes(typeof(MetadataIdMappingAttribute), false);
                if (lookups.Length == 0)
                    continue;

                PropertyKey.AddLookupAttribute(pkey, lookups);

                // Only the first mapping attribute supplies the legacy ID for the reverse lookup.
                // All of them go to AddLookupAttribute.
                var legacyId = ((MetadataIdMappingAttribute)lookups[0]).LegacyId;

                // is there already an IPropertyKey with this legacy ID?
                IList<IPropertyKey> pkeyList;
                // Keys sharing a legacy ID collect in one list, and the multi-map pass relies on
                // these lists.
                if (reverseLookup.TryGetValue(legacyId, out pkeyList))
                {
                    pkeyList.Add(pkey);
                }
                else
                {
                    reverseLookup.Add(legacyId, new List<IPropertyKey> { pkey });
                }
            }
        }
        /// <summary>
        ///     Create an ISmmPropertyKey instance for each PredefinedPropertyKey value
        /// using reflection.
        /// If a `FieldInfo` contains a `MetadataIdMappingAttribute`, create a lookup entry
        /// in the 'reverseLookup' hash.
        /// Add the instance to the 'predefinedKeys' hash so it can be mapped to the legacy ID.
        /// </summary>
        private static void CreatePredefinedKeys()
        {
            // Same scan as for extended keys. It runs first, so predefined keys precede extended
            // ones in shared lists.
            FieldInfo[] fieldInfos = typeof(PredefinedPropertyKey)
                .GetFields().Where(f => !f.IsSpecialName).ToArray();

            foreach (FieldInfo fieldInfo in fieldInfos)
            {
                PredefinedPropertyKey predefinedPropertyKey =
                    (PredefinedPropertyKey)fieldInfo.GetValue(null);

                // skip the Unknown value (if any)
                if (predefinedPropertyKey == PredefinedPropertyKey.Unknown)
                    continue;

                var pkey = new PropertyKey(predefinedPropertyKey);
                // Add throws when two members share a numeric value, which fails the static
                // constructor.
                predefinedKeys.Add(predefinedPropertyKey, pkey);

                var lookups = fieldInfo.GetCustomAttributes(typeof(MetadataIdMappingAttribute), false);
                if (lookups.Length == 0)
                    continue;

                PropertyKey.AddLookupAttribute(pkey, lookups);

                string legacyId = ((MetadataIdMappingAttribute)lookups[0]).LegacyId;
                
                // is there already an IPropertyKey with this legacy ID?
                IList<IPropertyKey> pkeyList;
                if (reverseLookup.TryGetValue(legacyId, out pkeyList))
                {
                    pkeyList.Add(pkey);
                }
                else
                {
                    reverseLookup.Add(legacyId, new List<IPropertyKey> { pkey });
                }
            }
        }

        /// <summary>
        /// Map all reverseLookup entries with a Count of 2 to the 
        /// multiMappedProperties hash, where Fast properties
        /// contain a pointer to the associated Thorough property.
        /// Entries with a count != 2 are skipped.
        /// </summary>
        private static void MapReverseLookupToMultiMappedProperties()
        {
            foreach (var kvp in reverseLookup)
            {
                // Only IDs shared by exactly two keys are mapped, from the Fast key to the other
                // one. If both are Fast, the first becomes the map key. If neither is Fast, or
                // three or more keys share an ID, nothing is mapped.
                if (kvp.Value.Count != 2)
                {
                    continue;
                }

                if (kvp.Value[0].ExtractionLevel == ExtractionLevel.Fast)
                {
                    multiMappedProperties[kvp.Value[0]] = kvp.Value[1];
                }
                else if (kvp.Value[1].ExtractionLevel == ExtractionLevel.Fast)
                {
                    multiMappedProperties[kvp.Value[1]] = kvp.Value[0];
                }
            }
        }

        #endregion  Private methods

        #region Public methods
        /// <summary>
        /// Create an <see cref="IPropertyKey"/> instance from a <see cref="PredefinedPropertyKey"/>
        /// </summary>
        /// <param name="propertyKey">The predefined property key</param>
        /// <returns>an <see cref="IPropertyKey"/> object</returns>
        /// <exception cref="SmmException">thrown if an error occurs</exception>
        public static IPropertyKey Create(PredefinedPropertyKey propertyKey)
        {
            IPropertyKey pkey;
            // Unknown is never registered, so Create(Unknown) throws as well.
            if (predefinedKeys.TryGetValue(propertyKey, out pkey))
            {
                return pkey;
            }

            throw new SmmException(string.Format(CultureInfo.InvariantCulture, "PropertyKeyFactory cannot create {0}", propertyKey.ToString()));
        }


        /// <summary>
        /// Sort the input list of <see cref="IPropertyKey"/> values by comparing the string representation of each key: <see cref="Object.ToString()"/>.
        /// </summary>
        /// <param name="keys">The list to sort</param>
        public static void Sort(List<IPropertyKey> keys)
        {
            if (keys == null)
            {
                throw new ArgumentNullException("keys");
            }

            // Ordinal comparison keeps the order independent of culture.
            keys.Sort((a, b) => string.Compare(a.ToString(), b.ToString(), StringComparison.Ordinal));
        }

        /// <summary>
        /// Create an <see cref="IPropertyKey"/> instance from an <see cref="ExtendedPropertyKey"/>
        /// </summary>
        /// <param name="extendedPropertyKey">The extended property key</param>
        /// <returns>an <see cref="IPropertyKey"/> object</returns>
        /// <exception cref="SmmException">thrown if an error occurs</exception>
        public static IPropertyKey Create(ExtendedPropertyKey extendedPropertyKey)
        {
            IPropertyKey pkey;
            if (extendedKeys.TryGetValue(extendedPropertyKey, out pkey))
            {
                return pkey;
            }
            
            throw new SmmException(string.Format(CultureInfo.InvariantCulture, "PropertyKeyFactory cannot create {0}", extendedPropertyKey.ToString()));
        }

        /// <summary>
        /// Check property equality between a key and a <see cref="PredefinedPropertyKey"/>.
        /// </summary>
        /// <param name="predefinedKey">A <see cref="PredefinedPropertyKey"/> instance</param>
        /// <param name="key">An <see cref="IPropertyKey"/> instance</param>
        /// <returns><c>true</c> if the keys are equal, <c>false</c> otherwise</returns>
        public static bool Equals(PredefinedPropertyKey predefinedKey, IPropertyKey key)
        {
            if (key == null)
            {
                return false;
            }

            return key.Key == predefinedKey;
        }

        /// <summary>
        /// Check property equality between a key and a <see cref="PredefinedPropertyKey"/>.
        /// </summary>
        /// <param name="key">An <see cref="IPropertyKey"/> instance</param>
        /// <param name="predefinedKey">A <see cref="PredefinedPropertyKey"/> instance</param>
        /// <returns><c>true</c> if the keys are equal, <c>false</c> otherwise</returns>
        public static bool Equals(IPropertyKey key, PredefinedPropertyKey predefinedKey)
        {
            if (key == null)
            {
                return false;
            }

            return key.Key == predefinedKey;
        }

        /// <summary>
        /// Check property equality between a key and an <see cref="ExtendedPropertyKey"/>.
        /// </summary>
        /// <param name="extendedKey">An <see cref="ExtendedPropertyKey"/> instance</param>
        /// <param name="key">An <see cref="IPropertyKey"/> instance</param>
        /// <returns><c>true</c> if the keys are equal, <c>false</c> otherwise</returns>
        public static bool Equals(ExtendedPropertyKey extendedKey, IPropertyKey key)
        {
            if (key == null)
            {
                return false;
            }

            // Extended keys are matched by name. The key must have no predefined id (Key is
            // Unknown), and its name must equal the enum member name.
            return key.Key == PredefinedPropertyKey.Unknown && key.PropertyName == extendedKey.ToString();
        }

        /// <summary>
        /// Check property equality between a key and an <see cref="ExtendedPropertyKey"/>.
        /// </summary>
        /// <param name="key">An <see cref="IPropertyKey"/> instance</param>
        /// <param name="extendedKey">An <see cref="ExtendedPropertyKey"/> instance</param>
        /// <returns><c>true</c> if the keys are equal, <c>false</c> otherwise</returns>
        public static bool Equals(IPropertyKey key, ExtendedPropertyKey extendedKey)
        {
            if (key == null)
            {
                return false;
            }

            return key.Key == PredefinedPropertyKey.Unknown && key.PropertyName == extendedKey.ToString();
        }

        /// <summary>
        /// Create a collection of <see cref="IPropertyKey"/> objects from a collection of
        /// <see cref="PredefinedPropertyKey"/> values
        /// </summary>
        /// <param name="propertyKeys">a collection of <see cref="PredefinedPropertyKey"/> values</param>
        /// <returns>the equivalent collection of <see cref="IPropertyKey"/> objects</returns>
        /// <exception cref="SmmException">thrown if an error occurs</exception>
        public static IEnumerable<IPropertyKey> Create(IEnumerable<PredefinedPropertyKey> propertyKeys)
        {
            // Duplicate inputs collapse into one key, and the result has no guaranteed order. The
            // first unregistered value throws and nothing is returned.
            HashSet<IPropertyKey> keys = new HashSet<IPropertyKey>();

            if (propertyKeys == null)
            {
                throw new ArgumentNullException("propertyKeys");
            }

            foreach (PredefinedPropertyKey predefinedKey in propertyKeys)
            {
                IPropertyKey key;
                if (predefinedKeys.TryGetValue(predefinedKey, out key))
                {
                    keys.Add(key);
                    continue;
                }
                
                throw new SmmException(string.Format(CultureInfo.InvariantCulture, "PropertyKeyFactory cannot create {0}", predefinedKey.ToString()));
            }

            return keys;
        }

        /// <summary>
        /// Create a custom key. <seealso cref="IPropertyKey"/> <seealso cref="PropertyKeyFactory.LargeThumbnailPropertyKey"/>.
        /// </summary>
        /// <seealso cref="IPropertyKey"/>
        /// <seealso cref="PropertyKeyFactory.LargeThumbnailPropertyKey"/>
        /// <param name="key">The custom key name</param>
        /// <returns>The <see cref="IPropertyKey"/> object</returns>
        public static IPropertyKey CreateFromCustomKey(string key)
        {
            // Builds a new instance on each call. The two thumbnail keys above are built through
            // here once.
            return new PropertyKey(key);
        }

        /// <summary>
        /// Create an IPropertyKey from a legacy ID. 'requestedKeys' can be used to disambiguate multiple matches.
        /// </summary>
        /// <param name="legacyIdentifier">The legacy identifier string</param>
        /// <param name="requestedKeys">An collection of <see cref="IPropertyKey"/> values, used to disambiguate multiple matches. Can be <c>null</c>.</param>
        /// <param name="extractionLevel">The requested extraction level of the key</param>
        /// <returns>the <see cref="IPropertyKey"/> object or <c>null</c></returns>
        public static IPropertyKey TryCreateFromLegacyId(string legacyIdentifier, IEnumerable<IPropertyKey> requestedKeys = null, ExtractionLevel extractionLevel = ExtractionLevel.Unknown)
        {
            IList<IPropertyKey> properties;
            // A null legacyIdentifier makes the lookup throw ArgumentNullException.
            if (reverseLookup.TryGetValue(legacyIdentifier, out properties))
            {
                // A single candidate is returned whatever extractionLevel was asked for.
                if (properties.Count == 1)
                {
                    // only one candidate - use that
                    return properties.First();
                }

                // Without a match in requestedKeys, the first candidate with exactly the requested
                // level is returned. The default Unknown matches only keys whose level is Unknown.
                // No match returns null, and a warning is logged only for an unknown ID.
                if (requestedKeys != null)
                {
                    // there are multiple candidates, try to disambiguate with the list of requested keys
                    var matchedKey = requestedKeys.Intersect(properties).FirstOrDefault();
                    // Intersect keeps the order of requestedKeys, so the first requested key that
                    // is a candidate wins.
                    if (matchedKey != null)
                    {
                        return matchedKey;
                    }
                }

                // no match or no requested keys, take a candidate with the right extraction level
                return properties.Where(key => key.ExtractionLevel == extractionLevel).FirstOrDefault();
            }

            Logger.WarnFormat("Can't create IPropertyKey from '{0}', extractionLevel={1}", 
                                legacyIdentifier, extractionLevel.ToString());
            return null;
        }

        /// <summary>
        /// Create an IPropertyKey from a legacy ID. 'requestedKeys' can be used to disambiguate multiple matches.
        /// </summary>
        /// <param name="legacyIdentifier">The legacy identifier string</param>
        /// <param name="requestedKeys">An collection of <see cref="IPropertyKey"/> values, used to disambiguate multiple matches. Can be <c>null</c>.</param>
        /// <param name="extractionLevel">The requested extraction level of the key</param>
        /// <returns>the <see cref="IPropertyKey"/> object or <c>null</c></returns>
        /// <exception cref="SmmException">thrown if an error occurs</exception>
        public static IPropertyKey CreateFromLegacyId(string legacyIdentifier, IEnumerable<IPropertyKey> requestedKeys = null, ExtractionLevel extractionLevel = ExtractionLevel.Unknown)
        {
            var key = TryCreateFromLegacyId(legacyIdentifier, requestedKeys, extractionLevel);
            // Throws where the Try variant returns null, both for an unknown ID and for several
            // candidates that can't be narrowed down.
            if (key == null)
            {
                throw new SmmException("Can't create IPropertyKey from '" + legacyIdentifier + "', extractionLevel=" + extractionLevel.ToString());
            }

            return key;
        }

        #endregion Public methods

        #region Public Properties

        /// <summary>
        /// Enumerate all thumbnail-related IPropertyKeys
        /// </summary>
        public static IEnumerable<IPropertyKey> ThumbnailPropertyKeys
        {
            get
            {
                // Built on first access and cached. The other lazy sets below work the same way.
                return thumbnailKeys ?? (thumbnailKeys = new HashSet<IPropertyKey>() { LargeThumbnailPropertyKey, SmallThumbnailPropertyKey });
            }
        }

        /// <summary>
        /// Enumerate all IPropertyKeys that are generally dependent on the current path 
        /// </summary>
        public static IEnumerable<IPropertyKey> PathDependentProperties
        {
            get
            {
                // Create throws if any of these keys is not registered.
                return pathDependentKeys ?? (pathDependentKeys = new HashSet<IPropertyKey>()
                {
                    Create(PredefinedPropertyKey.ArtworkUrl),
                    Create(PredefinedPropertyKey.FilterKey),
                    Create(PredefinedPropertyKey.UserData)
                });
            }
        }


        /// <summary>
        /// Return the list of writable properties.
        /// </summary>
        /// <value>The enumeration of writable property keys.</value>
        public static IEnumerable<IPropertyKey> WritableProperties
        {
            get
            {
                if (writableProperties == null)
                {
                    HashSet<IPropertyKey> keyset = new HashSet<IPropertyKey>();
                    foreach (string property in Ellemex.Framework.SmmBasics.WritableProperties.Get())
                    {
                        // Get() returns a list of legacy keys that end with '.'. these keys need to be appended with
                        // '.0' to match the string in the reverseLookup hash.
                        var legacyId = property.EndsWith(".", StringComparison.OrdinalIgnoreCase) ? property + "0" : property;
                        // An ID ending in "." gets "0" appended, so "X." becomes "X.0".
                        // CreateFromLegacyId throws for an ID it can't resolve; the field then
                        // stays null, so every later access rebuilds the set and throws again.
                        keyset.Add(CreateFromLegacyId(legacyId));
                    }
                    writableProperties = keyset;
                }
                return writableProperties;
            }
        }

        /// <summary>
        /// Enumerate the multi-mapped IPropertyKeys with ExtractionLevel.Thorough
        /// </summary>
        public static IEnumerable<IPropertyKey> MultiMappedThoroughProperties
        {
            get
            {
                return multiMappedProperties.Values;
            }
        }

        /// <summary>
        /// Enumerate the multi-mapped IPropertyKeys with ExtractionLevel.Fast
        /// </summary>
        public static IEnumerable<IPropertyKey> MultiMappedFastProperties
        {
            get
            {
                return multiMappedProperties.Keys;
            }
        }

        /// <summary>
        /// Dictionary of multi-mapped properties. Maps fast IPropertyKeys to thorough keys, if such a mapping
        /// exists. It works one way only, it doesn't map thorough properties to fast ones.
        /// </summary>
        public static IDictionary<IPropertyKey, IPropertyKey> MultiMappedProperties
        {
            get
            {
                // Returns the live dictionary, not a copy, so changes to it show up in the two
                // properties above.
                return multiMappedProperties;
            }
        }

        /// <summary>
        /// Enumerate the IPropertyKeys that are available from stream based retrieval only.
        /// </summary>
        /// <value>The enumeration of IPropertyKeys that are available from stream based retrieval only.</value>
        public static IEnumerable<IPropertyKey> StreamOnlyProperties
        {
            get
            {
                if (streamOnlyProperties == null)
                {
                    HashSet<IPropertyKey> keyset = new HashSet<IPropertyKey>();
                    foreach (string property in Ellemex.Framework.SmmBasics.StreamOnlyProperties.Get())
                    {
                        // Get() returns a list of legacy keys that end with '.'. these keys need to be appended with
                        // '.0' to match the string in the reverseLookup hash.
                        var legacyId = property.EndsWith(".", StringComparison.OrdinalIgnoreCase) ? property + "0" : property;
                        // Same rules as WritableProperties. IDs ending in "." get "0" appended,
                        // and an unresolved ID throws and leaves the cache empty.
                        keyset.Add(CreateFromLegacyId(legacyId));
                    }
                    streamOnlyProperties = keyset;
                }
                return streamOnlyProperties;
            }
        }

        /// <summary>
        /// Return a dictionary of <see cref="IPropertyKey"/>s that must be set either together or not at all.
        /// </summary>
        public static IDictionary<IPropertyKey, IPropertyKey> InseparableProperties
        {
            get
            {
                if (inseparableProperties == null)
                {
                    Dictionary<IPropertyKey, IPropertyKey> dictionary = new Dictionary<IPropertyKey, IPropertyKey>();
                    foreach (PredefinedPropertyKey key in Enum.GetValues(typeof(PredefinedPropertyKey)))
                    {
                        Match match = MatchInseparableProperty(key);
                        if (match.Success)
                        {
                            // construct a key for the corresponding MimeType
                            string s = match.Groups[1]+ "MimeType" + match.Groups[2];
                            // The MimeType name keeps the prefix and the number, so
                            // "CoverArtFrontImage3" pairs with "CoverArtFrontMimeType3".
                            // Enum.Parse throws if that member doesn't exist, and Add throws if a
                            // key is paired twice.
                            var mime = (PredefinedPropertyKey) Enum.Parse(typeof(PredefinedPropertyKey),s);
                            dictionary.Add(Create(key), Create(mime));
                            // Both directions are stored, so either key finds its partner.
                            dictionary.Add(Create(mime), Create(key));
                        }
                    }
                    inseparableProperties = dictionary;
                }

                return inseparableProperties;
            }
        }


        /// <summary>
        /// Return a dictionary of <see cref="Ellemex.Framework.SmmContracts.IPropertyKey">IPropertyKey</see>s that must create an associated count property.
        /// </summary>
        /// <value>The dictionary.</value>
        public static IDictionary<IPropertyKey, IPropertyKey> DependentProperties
        {
            get
            {
                if (dependentProperties == null)
                {
                    Dictionary<IPropertyKey, IPropertyKey> dictionary = new Dictionary<IPropertyKey, IPropertyKey>();
                    foreach (PredefinedPropertyKey key in Enum.GetValues(typeof(PredefinedPropertyKey)))
                    {
                        // Unknown is skipped because Create would throw for it.
                        if (key == PredefinedPropertyKey.Unknown)
                        {
                            //skip the Unknown value
                            continue;
                        }
                        IPropertyKey propertyKey = Create(key);
                        IPropertyKey countKey = TryGetAssociatedCountProperty(propertyKey);
                        if (countKey != null)
                        {
                            dictionary.Add(propertyKey, countKey);
                        }
                    }
                    dependentProperties = dictionary;
                }
                return dependentProperties;
            }
        }

        #endregion Properties

        #region Private Methods

        /// <summary>
        /// Tries to match regex for inseparable property key
        /// </summary>
        /// <param name="key">Key to apply to regex</param>
        /// <returns>Match object</returns>
        private static Match MatchInseparableProperty(PredefinedPropertyKey key)
        {
            // Cover art images are tried first, then chapter images. The patterns are not
            // anchored, so they can match anywhere in the name.
            Match match = coverArtImageRegex.Match(key.ToString());
            if (match.Success)
            {
                return match;
            }
            return chapterImageRegex.Match(key.ToString());
        }

        /// <summary>
        /// Tries a regex match for an associated property e.g. "CoverArtFrontImage3", "chapterStart2" etc
        /// </summary>
        /// <param name="key">Key to apply to regex</param>
        /// <returns>Match result</returns>
        private static Match MatchAssociatedProperty(PredefinedPropertyKey key)
        {
            // Chapter images are not tried here, only chapter starts, so a chapter image has no
            // count property.
            Match match = coverArtImageRegex.Match(key.ToString());
            if (match.Success)
            {
                return match;
            }
            return chapterStartRegex.Match(key.ToString());
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Try getting a count property that matches 'key', otherwise return <c>null</c>.
        /// </summary>
        /// <param name="key">The property key</param>
        /// <returns>the associated count property or <c>null</c>.</returns>
        public static IPropertyKey TryGetAssociatedCountProperty(IPropertyKey key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            IPropertyKey count = null;

            Match match = MatchAssociatedProperty(key.Key);
            if (match.Success)
            {
                // The count name keeps only the prefix: "CoverArtFrontImage3" gives
                // "CoverArtFrontCount" and "ChapterStart8" gives "ChapterCount".
                string s = match.Groups[1] + "Count";
                // Enum.Parse throws ArgumentException, rather than yielding null, when the derived
                // count member doesn't exist. A key matching neither pattern returns null.
                count = Create((PredefinedPropertyKey)Enum.Parse(typeof(PredefinedPropertyKey), s));
            }
            return count;
        }
        #endregion Public Methods
    }

    #endregion public static class PropertyKeyFactory
}
