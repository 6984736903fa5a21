/*
 * Caches XML text and string dictionaries in both directions, so repeated serialize and
 * deserialize calls reuse earlier results. It does no locking of its own; callers must serialize
 * access, and VolumeDescriptor locks on the cache instance.
 */
using System.Collections.Generic;
using NMCoFoundationLib;

namespace Ellemex.Framework.SmmBasics
{
    /// <summary>
    /// Cache for StringStringDictionaries and their xml serialization forms.
    /// </summary>
    internal class StringStringDictionarySerializationCache
    {
        private Dictionary<string, INMCFConstStringStringDictionary> xmlSsdCache = 
            new Dictionary<string, INMCFConstStringStringDictionary>();
        private Dictionary<INMCFConstStringStringDictionary, string> ssdXmlCache = 
            new Dictionary<INMCFConstStringStringDictionary, string>();

        public bool TryGetValue(string xml, out INMCFConstStringStringDictionary dictionary)
        {
            return xmlSsdCache.TryGetValue(xml, out dictionary);
        }

        public bool TryGetValue(INMCFConstStringStringDictionary ssd, out string xml)
        {
            return ssdXmlCache.TryGetValue(ssd, out xml);
        }

        public void Add(string xml, INMCFConstStringStringDictionary ssd)
        {
            // An existing entry is never replaced, so a second Add for the same XML keeps the
            // first dictionary.
            if (!xmlSsdCache.ContainsKey(xml))
            {
                xmlSsdCache.Add(xml, ssd);
            }
            // Only this direction is capped: once it holds over 100 entries it is emptied before
            // the next new key, so it never exceeds 101 entries. The XML-to-dictionary map keeps
            // every entry.
            if (!ssdXmlCache.ContainsKey(ssd))
            {
                // keep us from eating up all the memory
                if (ssdXmlCache.Count > 100)
                {
                    ssdXmlCache.Clear();
                }
                ssdXmlCache.Add(ssd, xml);
            }
        }
    }
}
