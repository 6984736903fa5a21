/*
 * Wraps a COM string-to-string dictionary of volume properties and builds it from drive names,
 * DriveInfo objects, volume URIs or XML text. Drive names with a volume separator in the second
 * character go through DriveInfo, and other names are parsed as URIs. Both routes end in
 * VolumeIdPathMapper.GetVolumeInfo, where COM failures become SmmException. XML conversion in both
 * directions goes through one static cache under a lock, so a dictionary serialized once is also
 * what Deserialize returns for that exact text while it stays cached. Comparison prefers a
 * perfect-identificator property and otherwise uses the mapper's score.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ellemex.Framework.Toolkit;
using Ellemex.Framework.SmmContracts;
using System.Xml;
using NMCoFoundationLib;
using System.Runtime.InteropServices;

namespace Ellemex.Framework.SmmBasics
{
    /// <summary>
    /// Describes a volume in terms where it is mounted, and its name, uuid etc.
    /// </summary>
    public class VolumeDescriptor : IVolumeDescriptor
    {
        // -----------------------------------------------------------------------------------

        #region private members

        private const string NamespaceUri = "http://www.ellemex.com/2009/volumedescriptor";
        private const string NamespacePrefix = "nmds";

        private const string VolumeDescriptorTag = "volume_descriptor";
        private const string DataTag = "data";
        private const string KeyAttribute = "key";
        private const string ValueAttribute = "value";
        /// <summary>
        /// A COMException with this code from GetValue is treated as a missing key rather than a
        /// failure.
        /// </summary>
        private const int ErrorNotFound = unchecked((int)0x80070490);
        /// <summary>
        /// Shared by all instances and used as the lock object for serialization in both
        /// directions.
        /// </summary>
        private static StringStringDictionarySerializationCache volumeDescriptorCache = new StringStringDictionarySerializationCache();
        private INMCFConstStringStringDictionary dictionary;
        #endregion

        // -----------------------------------------------------------------------------------

        #region internal constructors

        internal VolumeDescriptor(INMCFConstStringStringDictionary dictionary)
        {
            this.dictionary = dictionary;
        }

        public string VolumeLabel {
            get
            {
                // Unlike GetPropertyValue, this does not catch a COMException for a missing key.
                return dictionary.GetValue("NMDS.Vid.VolumeName");
            }
        }
        #endregion

        // -----------------------------------------------------------------------------------

        #region factory methods

        public static VolumeDescriptor FromDriveName(string driveName)
        {
            if (driveName == null)
                throw new ArgumentNullException("driveName");
            // A length of 2 is the least needed to read driveName[1] below.
            if (driveName.Length < 2)
                throw new ArgumentException("Invalid format, driveName must be at least 2 characters long.",
                                            "driveName");

            if (driveName[1] == Path.VolumeSeparatorChar)
            {
                return FromDriveInfo(new DriveInfo(driveName));
            }
            try
            {
                return FromVolumeUri(new Uri(driveName));
            }
            catch (UriFormatException ex)
            {
                throw new ArgumentException("Invalid driveName format.", ex);
            }
        }

        /// <summary>
        /// See FromDriveName, but doesn't throw exceptions if the name is malformed.
        /// </summary>
        /// <param name="driveName"></param>
        /// <returns>Null for invalid volume description, throws an exception otherwise.</returns>
        public static VolumeDescriptor TryFromDriveName(string driveName)
        {
            VolumeDescriptor result = null;

            try
            {
                // ArgumentException, which also covers ArgumentNullException, is logged, and
                // SmmException is ignored; both give null, while other exceptions still propagate.
                result = FromDriveName(driveName);
            }
            catch (ArgumentException ex)
            {
                Logger.Error(driveName, ex);
            }
            catch (SmmException)
            {
            }
            return result;
        }

        /// <summary>
        /// See FromDriveName, but throws different exceptions.
        /// </summary>
        /// <param name="driveInfo"></param>
        /// <returns>The volume descriptor.</returns>
        /// <exception cref="SmmException">If there are problems with the identification of the passed volume.</exception>
        public static VolumeDescriptor FromDriveInfo(DriveInfo driveInfo)
        {
            if (driveInfo == null)
                throw new ArgumentNullException("driveInfo");

            try
            {
                // A drive that isn't ready, or whose volume info comes back null, yields null
                // rather than an exception.
                if (driveInfo.IsReady)
                {
                    var volumeInfo = VolumeIdPathMapper.GetVolumeInfo(new Uri(driveInfo.Name));
                    if (volumeInfo != null)
                    {
                        return new VolumeDescriptor(volumeInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only COM errors are wrapped as SmmException here; FromVolumeUri also wraps
                // FileNotFoundException.
                if (ExceptionExtensions.IsComException(ex))
                {
                    throw new SmmException("VolumeIdPathMapper", ex);
                }
                throw;
            }
            return null;
        }

        /// <summary>
        /// See FromDriveInfo, but doesn't throw exceptions.
        /// </summary>
        /// <param name="driveInfo"></param>
        /// <returns>The volume descriptor.</returns>
        public static VolumeDescriptor TryFromDriveInfo(DriveInfo driveInfo)
        {
            VolumeDescriptor result = null;

            try
            {
                // Only SmmException is swallowed, so a null driveInfo still throws
                // ArgumentNullException.
                result = FromDriveInfo(driveInfo);
            }
            catch (SmmException)
            {
            }
            return result;
        }

        private static VolumeDescriptor FromVolumeUri(Uri volumeUri)
        {
            try
            {
                var volumeInfo = VolumeIdPathMapper.GetVolumeInfo(volumeUri);
                if (volumeInfo != null)
                {
                    return new VolumeDescriptor(volumeInfo);
                }
                return null;
            }
            catch (Exception ex)
            {
                if (ExceptionExtensions.IsComException(ex) || ex is FileNotFoundException)
                {
                    throw new SmmException("VolumeIdPathMapper", ex);
                }
                throw;
            }
        }
        #endregion

        // -----------------------------------------------------------------------------------

        #region IVolumeDescriptor Implementation

        private static NMCFStringStringDictionary RawDeserialize(string xml)
        {
            var ssd = new NMCFStringStringDictionaryClass();

            var xd = new XmlDocument();
            // With no resolver, external entities and DTDs referenced by the text are not fetched.
            xd.XmlResolver = null;
            try
            {
                // Malformed XML, a missing volume_descriptor element in NamespaceUri, or a
                // descriptor without data children all give null instead of an exception.
                xd.LoadXml(xml);
            }
            catch (XmlException)
            {
                Trace.TraceError("Invalid XML for a volume descriptor.");
                return null;
            }

            XmlNodeList volumeDescriptors = xd.GetElementsByTagName(VolumeDescriptorTag, NamespaceUri);
            if (volumeDescriptors.Count == 0)
                return null;

            // Only the first descriptor element is read; GetElementsByTagName on it also finds
            // data elements nested at any depth.
            var volumeDescriptor = volumeDescriptors[0] as XmlElement;
            if (volumeDescriptor == null)
                return null;

            XmlNodeList dataNodes = volumeDescriptor.GetElementsByTagName(DataTag, NamespaceUri);
            if (dataNodes.Count == 0)
                return null;

            foreach (var dataNode in dataNodes)
            {
                var dataNodeElement = dataNode as XmlElement;
                if (dataNodeElement != null)
                {
                    // GetAttribute returns an empty string for a missing attribute, so such
                    // entries are stored with an empty key or value.
                    var key = dataNodeElement.GetAttribute(KeyAttribute);
                    var value = dataNodeElement.GetAttribute(ValueAttribute);

                    ((INMCFCoStringStringDictionary) ssd).SetValue(key, value);
                }
            }

            return ssd;
        }

        /// <summary>
        /// Deserializes a string containing an xml document into a volume descriptor.
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static VolumeDescriptor Deserialize(string xml)
        {
            INMCFConstStringStringDictionary ssd;
            lock (volumeDescriptorCache)
            {
                // A null parse result is not cached, so invalid XML is parsed again on each call.
                // Descriptors built from the same cached text share one dictionary object.
                if (!volumeDescriptorCache.TryGetValue(xml, out ssd))
                {
                    ssd = RawDeserialize(xml);
                    if (ssd == null)
                        return null;
                    volumeDescriptorCache.Add(xml, ssd);
                }
            }
            return new VolumeDescriptor(ssd);
        }

        private string RawSerialize()
        {
            var xml = new XmlDocument();

            var volumeDescriptor = xml.CreateElement(NamespacePrefix, VolumeDescriptorTag, NamespaceUri);

            // Writes one prefixed data element per dictionary entry, in enumeration order, e.g.
            // <nmds:data key="NMDS.Vid.VolumeName" value="..."/>, all under a single
            // volume_descriptor root.
            var e = dictionary.GetEnumerator();
            while (e.MoveNext())
            {
                var data = xml.CreateElement(NamespacePrefix, DataTag, NamespaceUri);
                data.SetAttribute(KeyAttribute, e.GetKey());
                data.SetAttribute(ValueAttribute, e.GetValue());
                volumeDescriptor.AppendChild(data);
            }

            xml.AppendChild(volumeDescriptor);
            return xml.OuterXml;
        }

        /// <summary>
        /// Serializes a volume descriptor into an xml document.
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            string result;
            lock (volumeDescriptorCache)
            {
                if (!volumeDescriptorCache.TryGetValue(dictionary, out result))
                {
                    result = RawSerialize();
                    // Registers the pair in both directions, so a later Deserialize of this exact
                    // string returns this same dictionary.
                    volumeDescriptorCache.Add(result, dictionary);
                }
            }
            return result;
        }

        /// <summary>
        /// Compare volume descriptors, to know how similar they are. Example: The different partitions from the same physical
        /// hard disk have a higher matching score, then a volume descriptor from a different hard disk. It could also be that
        /// you're comparing a son with his father (one of them identifies already a volume, then both volume descriptors identify
        /// the same physical hard drive)
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public MatchingScore CompareTo(IVolumeDescriptor other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            // Only another VolumeDescriptor can be compared; other implementations throw
            // ArgumentException.
            var otherVd = other as VolumeDescriptor;
            if (otherVd == null)
                throw new ArgumentException("Wrong type.", "other");

            try
            {
                // If this descriptor has a perfect identificator, an equal value gives Exact, and
                // any other value, including null on the other side, gives Mismatch. A null or
                // not-found value here, or a not-found error for the other side, falls through to
                // the mapper's score.
                var perfectIdentificatorThis = dictionary.GetValue("NMDS.Vid.PerfectIdentificator");
                var perfectIdentificatorOther = otherVd.dictionary.GetValue("NMDS.Vid.PerfectIdentificator");
                if (perfectIdentificatorThis != null &&
                    perfectIdentificatorThis.Equals(perfectIdentificatorOther))
                {
                    return MatchingScore.Exact;
                }
                if (perfectIdentificatorThis != null &&
                    (perfectIdentificatorThis.Equals(perfectIdentificatorOther) == false))
                {
                    return MatchingScore.Mismatch;
                }
            }
            catch (COMException e)
            {
                // not found is a perfectly valid exception...
                if (e.ErrorCode != ErrorNotFound)
                    throw;
            }
            return VolumeIdPathMapper.CompareVolumeDescriptors(dictionary, otherVd.dictionary);
        }

        public string FindPathToVolume()
        {
            // Passes the raw dictionary to CachedVolumeIdPathMapper.
            return CachedVolumeIdPathMapper.FindPathToVolume(dictionary);
        }
        #endregion

        public override string ToString()
        {
            // Returns the cached XML form, so formatting a descriptor as text also fills the
            // serialization cache.
            return Serialize();
        }

        public string GetPropertyValue(string name)
        {
            try
            {
                return dictionary.GetValue(name);
            }
            catch (COMException e)
            {
                // Other COM errors propagate; a not-found error gives null.
                if (e.ErrorCode != ErrorNotFound)
                    throw;
            }

            return null;
        }

        public bool IsLocalFileSystem()
        {
            var provider = GetPropertyValue("NMDS.Vid.Provider");

            // The comparison is ordinal and case-sensitive, so only the exact text "LocalFS"
            // counts.
            return !string.IsNullOrEmpty(provider) && provider.Equals("LocalFS");
        }
    }
}
