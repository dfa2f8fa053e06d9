// Stands in for the Unity Localization package's settings: the project's two locales and the
// string tables, read from the JSON files that ship with the game in Application.dataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization.Settings
{
    public class LocalizationSettings
    {
        static readonly LocalesProvider locales = new LocalesProvider();
        static readonly LocalizedStringDatabase database = new LocalizedStringDatabase();
        static Locale selected;

        public static AsyncOperation InitializationOperation => new DoneOperation();
        public static LocalesProvider AvailableLocales => locales;
        public static LocalizedStringDatabase StringDatabase => database;

        public static Locale SelectedLocale
        {
            get => selected ?? locales.Locales[0];
            set => selected = value;
        }

        class DoneOperation : AsyncOperation
        {
            public override bool isDone => true;
        }
    }

    public class LocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale> { new Locale("ko"), new Locale("en") };
    }

    public class LocalizedStringDatabase
    {
        // table name -> key -> locale code -> text; a file is read once, the first time it is asked for.
        readonly Dictionary<string, Dictionary<string, Dictionary<string, string>>> files = new();

        public StringTable GetTable(string tableName)
        {
            if (!files.TryGetValue(tableName, out var entries))
            {
                string path = Path.Combine(Application.dataPath, tableName + ".json");
                entries = File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path))
                    : null;
                files[tableName] = entries;
            }
            return entries == null ? null : new StringTable(entries, LocalizationSettings.SelectedLocale.Identifier.Code);
        }
    }
}
