/*
 * Exercises the game's rank file, JSON-backed Config, MHJsonParser helper, MainThreadDispatcher
 * and serial input on top of the Engine frame loop. Tests that change shared state put it back in
 * finally blocks: the working directory and static rank list, the config.json text under
 * Application.dataPath, and SerialDevice's open delay. Engine.Reset at the start of a test clears
 * what earlier tests left in the engine. Frames only advance through Engine.RunFrames, so queued
 * main-thread work runs exactly where a test calls it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Json;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

namespace CoreTests
{
    public class CoreTests
    {
        /// <summary>
        /// Formats a record as class, name and score with the invariant culture, so 97.3f prints as
        /// "97.3" on any machine and whole lists compare as string arrays.
        /// </summary>
        static string Text(Define.ShooterData s) => s.Class + " " + s.Name + " " + s.Score.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Builds a fresh Config on each call through Activator with nonPublic true, which also
        /// reaches a private parameterless constructor; values seen after Save therefore come from
        /// what was written, not from the previous instance's memory.
        /// </summary>
        static Config NextStartConfig() => (Config)Activator.CreateInstance(typeof(Config), true);

        [Fact]
        public void RankFile_RoundIsSavedAndReadBack()
        {
            Engine.Reset();
            // The rank file is expected to resolve against the current directory, so switching
            // into a new temporary directory gives a first start with no file.
            string old = Directory.GetCurrentDirectory();
            string dir = Directory.CreateTempSubdirectory("core_rank").FullName;
            Directory.SetCurrentDirectory(dir);
            try
            {
                FileMgr fileMgr = Singleton<FileMgr>.Instance;
                // Seeded with one entry so that the empty result below proves
                // LoadShooterDataSetting clears the list rather than only appending to it.
                var loaded = new List<Define.ShooterData> { new Define.ShooterData() };
                fileMgr.LoadData(Define.strRankDataPath_0_5m);      // first start: no file
                fileMgr.LoadShooterDataSetting(loaded);
                Assert.Empty(loaded);

                // SavePlayData is expected to append the current shooterData to ShooterList_0_5m
                // while selectedTarget is 0; the read-back lists the existing entry first, then
                // the new one.
                Define.selectedTarget = 0;
                Define.ShooterList_0_5m = new List<Define.ShooterData> { new Define.ShooterData { Class = 2, Name = "Lee", Score = 88.5f } };
                Define.shooterData = new Define.ShooterData { Class = 3, Name = "Kim", Score = 97.3f };
                Define.SavePlayData();
                Define.shooterData.Score = 1f;                      // the stored entry is a copy
                Define.shooterData = null;
                Define.SavePlayData();                              // a round without a record adds nothing

                // Reading the file back shows the first round's score, 97.3, not the 1 set
                // afterwards, and nothing from the round with a null record.
                fileMgr.LoadData(Define.strRankDataPath_0_5m);
                fileMgr.LoadShooterDataSetting(loaded);
                Assert.Equal(new[] { "2 Lee 88.5", "3 Kim 97.3" }, loaded.ConvertAll(Text));

                Define.ShooterList_0_5m.RemoveAll(s => s.Name == "Lee");   // delete: saved without adding
                // SaveAllPlayData writes the list as it stands, so removing an entry and saving is
                // enough for the deletion to reach the file.
                Define.SaveAllPlayData();
                fileMgr.LoadData(Define.strRankDataPath_0_5m);
                fileMgr.LoadShooterDataSetting(loaded);
                Assert.Equal(new[] { "3 Kim 97.3" }, loaded.ConvertAll(Text));
            }
            finally
            {
                // The working directory goes back first so the temporary directory is no longer
                // current when it is deleted, and the static list is emptied so later tests do not
                // inherit these records.
                Directory.SetCurrentDirectory(old);
                Directory.Delete(dir, true);
                Define.ShooterList_0_5m = new List<Define.ShooterData>();
            }
        }

        [Fact]
        public void Config_GetSetSaveAndReadBack()
        {
            // The test edits the real config.json, so its shipped text is kept here and written
            // back in finally whatever the asserts do.
            string path = Path.Combine(Application.dataPath, "config.json");
            string shipped = File.ReadAllText(path);
            try
            {
                Config config = NextStartConfig();
                // 80 is the effectvolume value in the shipped file, read before anything is
                // changed.
                Assert.Equal(80, config.GetValueInt("effectvolume"));
                config.SetObjectValue("effectvolume", 35);
                config.SetObjectValue("language", "en");
                config.SetArrayValue("missing", 0, 5);              // missing key: unchanged
                config.Save();

                config = NextStartConfig();
                Assert.Equal(35, config.GetValueInt("effectvolume"));
                Assert.Equal("en", config.GetValueString("language"));
                // Save wrote nothing for the missing key, and an indexed read of an absent key
                // gives 0 instead of throwing.
                Assert.False(config.m_json.ContainsKey("missing"));
                Assert.Equal(0, config.GetValueInt("missing", 0));

                // Replaces the stored config with an array mixing int, double and string, plus a
                // bool; writing under the name "config" is expected to reach the same file Config
                // loads.
                MHFileManager.Write("config", JsonObject.Parse("{\"pos\": [1, 2.5, \"x\"], \"on\": true}"));
                config = NextStartConfig();
                // Only index 0 changes; the other elements must survive the save and reload.
                config.SetArrayValue("pos", 0, 7);
                config.Save();
                config = NextStartConfig();
                Assert.Equal(7, config.GetValueInt("pos", 0));
                Assert.Equal(2.5, config.GetValueDouble("pos", 1));
                var culture = CultureInfo.CurrentCulture;
                CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // comma decimals: the file's dot still reads
                try { Assert.Equal(2.5, config.GetValueDouble("pos", 1)); }
                finally { CultureInfo.CurrentCulture = culture; }
                // Index 5 is past the three-element array and gives 0, while index 2 holds "x",
                // which cannot be parsed as an int and throws FormatException rather than falling
                // back to a default.
                Assert.Equal(0, config.GetValueInt("pos", 5));
                Assert.Throws<FormatException>(() => config.GetValueInt("pos", 2));
                Assert.True(config.GetValueBool("on"));

                config.Release();                                   // released: reads give defaults
                Assert.Equal(0, config.GetValueInt("effectvolume"));
            }
            finally
            {
                File.WriteAllText(path, shipped);
            }
        }

        [Fact]
        public void JsonParser_ReadsConvertAndMissingGivesDefaults()
        {
            // The parser converts types on read: the string "12" reads as 12, an int reads back as
            // the string "75", and array elements come back as strings. A missing key, a null
            // object or an out-of-range index gives false, 0, 0.0 or null instead of an error, and
            // GetJsonObject gives null for a value that is a plain string.
            MHJsonParser p = SingletonA<MHJsonParser>.Instance;
            JsonObject json = JsonObject.Parse("{\"b\": true, \"i\": 75, \"d\": 0.25, \"s\": \"ko\", \"n\": \"12\", \"a\": [3, \"x\"]}");
            JsonObject arr = p.GetJsonObject(json, "a");
            Assert.True(p.GetBoolValue(json, "b"));
            Assert.Equal(75, p.GetIntegerValue(json, "i"));
            Assert.Equal(12, p.GetIntegerValue(json, "n"));
            Assert.Equal(0.25, p.GetDoubleValue(json, "d"));
            Assert.Equal("75", p.GetStringValue(json, "i"));
            Assert.Equal("3", p.GetArrayValue(arr, 0));
            Assert.Null(p.GetJsonObject(json, "s"));

            Assert.False(p.GetBoolValue(json, "none"));
            Assert.Equal(0, p.GetIntegerValue(json, "none"));
            Assert.Equal(0.0, p.GetDoubleValue(null, "d"));
            Assert.Null(p.GetStringValue(null, "s"));
            Assert.Null(p.GetJsonObject(null, "a"));
            Assert.Null(p.GetArrayValue(arr, 9));
            Assert.Null(p.GetArrayValue(null, 0));

            // Setters change nodes in place: the array fetched earlier through GetJsonObject is
            // the same node stored under "a", so its edits show when "a" is fetched again, and the
            // int 4 stored there reads back as "4".
            p.SetObjectValue(json, "s", "en");
            p.SetObjectValue(json, "i", 5);
            p.SetArrayValue(arr, 0, "y");
            p.SetArrayValue(arr, 1, 4);
            Assert.Equal("en", p.GetStringValue(json, "s"));
            Assert.Equal(5, p.GetIntegerValue(json, "i"));
            Assert.Equal("y", p.GetArrayValue(p.GetJsonObject(json, "a"), 0));
            Assert.Equal("4", p.GetArrayValue(p.GetJsonObject(json, "a"), 1));
        }

        [Fact]
        public void Dispatcher_AnActionQueuedByAnotherRunsInTheNextFrame()
        {
            Engine.Reset();
            new GameObject("MainThreadDispatcher").AddComponent<MainThreadDispatcher>();
            int runs = 0;
            // Poll counts a run and queues itself again from inside the dispatcher until it
            // reaches 100 runs.
            void Poll() { if (++runs < 100) MainThreadDispatcher.Enqueue(Poll); }
            MainThreadDispatcher.Enqueue(Poll);
            // One frame gives one run and two more frames give two more: an action queued while
            // the queue is being processed waits for the next frame instead of running in the same
            // pass, which here would loop straight to 100.
            Engine.RunFrames(1);
            Assert.Equal(1, runs);
            Engine.RunFrames(2);
            Assert.Equal(3, runs);
            // Reset again so this dispatcher, with Poll still queued, is cleared before later
            // tests.
            Engine.Reset();
        }

        [Fact]
        public void Serial_DeliversTouchAndKeyOnMainThread()
        {
            Engine.Reset();
            // With a 100 ms open delay the device has not answered after two frames; the 150 ms
            // sleep below passes the delay, and 500 is set back in finally.
            SerialDevice.Device.OpenDelayMs = 100;
            int mainThread = Environment.CurrentManagedThreadId;
            var got = new List<string>();
            MHSerialInterface serial = Singleton<MHSerialInterface>.Instance;
            // Each callback records whether it ran on the test's own thread, which is the thread
            // that runs the frames.
            serial.SetCallbackTouchEnded((x, y, isMouse) => got.Add($"touch {x} {y} {isMouse} {Environment.CurrentManagedThreadId == mainThread}"));
            serial.SetCallbackKeypadBegan(k => got.Add($"key {k} {Environment.CurrentManagedThreadId == mainThread}"));
            try
            {
                serial.StartA();
                Engine.RunFrames(2);
                Assert.False(MHSerialInterface.bIsSeriaPort);       // the device answers after a moment

                Thread.Sleep(150);
                // Touch and key are sent from a worker thread and waited for, yet nothing is
                // delivered until the next frame, which then reports the port open, stores the
                // device's machine ID and calls both callbacks on the main thread. The touch at
                // (540, 300) arrives as (540, -1620), that is y = 300 - 1920, with isMouse false.
                Task.Run(() => { SerialDevice.Device.Touch(540, 300); SerialDevice.Device.Key("NUM_5"); }).Wait();
                Assert.Empty(got);
                Engine.RunFrames(1);
                Assert.True(MHSerialInterface.bIsSeriaPort);
                Assert.Equal(SerialDevice.Device.MachineId, MHSerialInterface.strMachineID);
                Assert.Equal(new[] { "touch 540 -1620 False True", "key NUM_5 True" }, got);
            }
            finally
            {
                serial.Release();
                SerialDevice.Device.OpenDelayMs = 500;
            }
        }
    }
}
