// Stand-in for the NMDS COM type library NMCoFoundationLib, which can't be had here.
using System;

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
        public string GetValue(string key) { throw new NotImplementedException(); }
        public INMCFStringStringDictionaryEnumerator GetEnumerator() { throw new NotImplementedException(); }
        public void SetValue(string key, string value) { throw new NotImplementedException(); }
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
