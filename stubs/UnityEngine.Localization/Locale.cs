// Stands in for the Unity Localization package's Locale, string table and table entry.
using System.Collections.Generic;

namespace UnityEngine.Localization
{
    public class Locale
    {
        public Locale(string code) { Identifier = new LocaleIdentifier(code); }
        public LocaleIdentifier Identifier { get; }
    }

    public struct LocaleIdentifier
    {
        public LocaleIdentifier(string code) { Code = code; }
        public string Code { get; }
    }
}

namespace UnityEngine.Localization.Tables
{
    public class StringTable
    {
        readonly Dictionary<string, Dictionary<string, string>> entries;
        readonly string code;

        public StringTable(Dictionary<string, Dictionary<string, string>> entries, string code)
        {
            this.entries = entries;
            this.code = code;
        }

        // null when the key, or its text in this table's locale, is missing.
        public StringTableEntry GetEntry(string key)
        {
            return key != null && entries.TryGetValue(key, out var texts) && texts.TryGetValue(code, out var text)
                ? new StringTableEntry(text) : null;
        }
    }

    public class StringTableEntry
    {
        public StringTableEntry(string value) { LocalizedValue = value; }
        public string LocalizedValue { get; }
    }
}
