/*
 * Checks the localization manager: the language picked from the launcher's ats.bin, lookups with
 * missing keys and format arguments, and run-time language switching. It also checks that every
 * Loc.Get key used in the game's sources has Korean and English text with as many placeholders as
 * its call passes. Start writes ats.bin and creates the manager, then restores whatever ats.bin
 * held before, so each test leaves the file as it found it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class LocalizationTests
{
    const string Ats = "Output/ats.bin";

    // Starts a fresh LocalizationManager with the launcher's ats.bin holding `language` (null: no file).
    static LocalizationManager Start(string language)
    {
        Engine.Reset();
        string saved = File.Exists(Ats) ? File.ReadAllText(Ats) : null;
        try
        {
            if (language == null) { if (File.Exists(Ats)) File.Delete(Ats); }
            else
            {
                Directory.CreateDirectory("Output");
                File.WriteAllText(Ats, "{\"UserID\":\"u1\",\"Language\":\"" + language + "\"}");
            }
            var manager = LocalizationManager.Instance;
            // Before any frame runs the table is not loaded, so the key comes back as itself; five
            // frames later it must be ready.
            Assert.Equal("common.confirm", Loc.Get("common.confirm"));
            Engine.RunFrames(5);
            Assert.True(Loc.IsReady);
            return manager;
        }
        finally
        {
            // The finally block restores the previous file even when an assertion throws.
            if (saved != null) File.WriteAllText(Ats, saved);
            else if (File.Exists(Ats)) File.Delete(Ats);
        }
    }

    [Fact]
    public void WithoutAtsKoreanTextsMissingKeyAndFormatting()
    {
        Start(null);
        Assert.Equal("ko", Loc.CurrentLanguage);
        Assert.Equal("확인", Loc.Get("common.confirm"));
        // An unknown key returns the key itself.
        Assert.Equal("no.such.key", Loc.Get("no.such.key"));
        Assert.Equal("인원 2/4 | 거리 10M", Loc.Get("lobby.room_info", new object[] { 2, 4, "10M" }));
        // Too few arguments: the unformatted text, not an exception.
        Assert.Equal("매칭 대기 중... ({0}/{1})", Loc.Get("lobby.matchmaking_status", new object[] { 3 }));
    }

    [Fact]
    public void LocaleChosenByAtsCodeElseFirstLocale()
    {
        Start("en");
        Assert.Equal("en", Loc.CurrentLanguage);
        Assert.Equal("Kim joined the room.", Loc.Get("lobby.roomLogJoin", new object[] { "Kim" }));

        Start("fr");
        // fr is no known locale, so the first one, Korean, is used.
        Assert.Equal("ko", Loc.CurrentLanguage);
        Assert.Equal("확인", Loc.Get("common.confirm"));
    }

    [Fact]
    public void SetLanguageSwitchesAndRaisesOnLanguageChanged()
    {
        var manager = Start(null);
        string changed = null;
        manager.OnLanguageChanged += code => changed = code;
        manager.SetLanguage("en");
        // The change event and the new text are checked only after frames have run.
        Engine.RunFrames(3);
        Assert.Equal("en", changed);
        Assert.Equal("OK", Loc.Get("common.confirm"));
    }

    [Fact]
    public void TableHasEveryKeyOfSrcInBothLanguagesWithItsPlaceholders()
    {
        var table = JObject.Parse(File.ReadAllText(Path.Combine(Application.dataPath, "UI_StringTable.json")));
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "src", "Game.csproj"))) dir = dir.Parent;
        // Group 1 is the key; group 2, when present, is the argument list inside new object[] {
        // ... }.
        var call = new Regex(@"Loc\.Get\(""([^""]+)""(?:,\s*new object\[\]\s*\{([^}]*)\})?");
        int count = 0;
        foreach (var file in Directory.GetFiles(Path.Combine(dir.FullName, "src"), "*.cs"))
            foreach (Match m in call.Matches(File.ReadAllText(file)))
            {
                // Counts the non-empty comma-separated arguments; for example { 2, 4, "10M" }
                // gives 3.
                int args = m.Groups[2].Success ? m.Groups[2].Value.Split(',').Count(a => a.Trim() != "") : 0;
                foreach (var lang in new[] { "ko", "en" })
                {
                    string text = (string)table[m.Groups[1].Value]?[lang];
                    Assert.False(string.IsNullOrEmpty(text), $"{m.Groups[1].Value} ({lang}) in {file}");
                    // Highest placeholder index plus one, so {0}..{2} gives 3, must equal the
                    // argument count; text with no placeholder counts as 0.
                    var used = Regex.Matches(text, @"\{(\d+)").Select(p => int.Parse(p.Groups[1].Value) + 1);
                    Assert.Equal(args, used.DefaultIfEmpty(0).Max());
                }
                count++;
            }
        // Requiring at least 64 calls keeps the scan from passing by finding none.
        Assert.True(count >= 64);
    }
}
