// Stand-in for the NMDS COM type library NMCoFoundationLib, which can't be had here.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NMCoFoundationLib
{
    public interface INMCFStringStringDictionaryEnumerator
    {
        bool MoveNext();
        string GetKey();
        string GetValue();
    }

    public interface INMCFConstStringStringDictionary
    {
        string GetValue(string key);
        INMCFStringStringDictionaryEnumerator GetEnumerator();
    }

    public interface INMCFStringStringDictionary : INMCFConstStringStringDictionary
    {
    }

    public interface INMCFCoStringStringDictionary
    {
        void SetValue(string key, string value);
    }

    public interface NMCFStringStringDictionary : INMCFStringStringDictionary, INMCFCoStringStringDictionary
    {
    }

    public class NMCFStringStringDictionaryClass : NMCFStringStringDictionary
    {
        private const int ErrorNotFound = unchecked((int)0x80070490);
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public string GetValue(string key)
        {
            string value;
            if (!this.values.TryGetValue(key, out value))
                throw new COMException("Element not found: " + key, ErrorNotFound);
            return value;
        }

        public INMCFStringStringDictionaryEnumerator GetEnumerator()
        {
            return new Enumerator(new List<KeyValuePair<string, string>>(this.values));
        }

        public void SetValue(string key, string value)
        {
            this.values[key] = value;
        }

        private class Enumerator : INMCFStringStringDictionaryEnumerator
        {
            private readonly List<KeyValuePair<string, string>> entries;
            private int index = -1;

            public Enumerator(List<KeyValuePair<string, string>> entries)
            {
                this.entries = entries;
            }

            public bool MoveNext()
            {
                return ++this.index < this.entries.Count;
            }

            public string GetKey()
            {
                return this.entries[this.index].Key;
            }

            public string GetValue()
            {
                return this.entries[this.index].Value;
            }
        }
    }

    public interface INMCFStringEnumerator
    {
        string GetCurrent();
        bool MoveNext();
    }

    public interface INMCFConstStringList
    {
        INMCFStringList Copy();
        int GetCount();
        INMCFStringEnumerator GetEnumerator();
        string GetItem(int lIndex);
    }

    public interface INMCFStringList : INMCFConstStringList
    {
    }
}
