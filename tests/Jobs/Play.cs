using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using SerialDevice;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Drives the host's scene in game time: start-up, keypad, shots, and what the screen shows.</summary>
public static class Play
{
    public const string RankFile = "Output/RankData_Game101_0_5m";
    public static int DeviceDelayMs = 0; // real time before the serial device answers its id

    public static Game_Mgr Start(params Define.ShooterData[] records)
    {
        Engine.Reset();
        ResetStatics();
        if (File.Exists(RankFile)) File.Delete(RankFile);
        if (records.Length > 0)
        {
            Directory.CreateDirectory("Output");
            File.WriteAllText(RankFile, JsonConvert.SerializeObject(records));
        }
        Device.OpenDelayMs = DeviceDelayMs;
        var mgr = SceneBuilder.Build(null, "TEST-1");
        Engine.RunFor(0.5f);
        return mgr;
    }

    public static void End()
    {
        if (File.Exists(RankFile)) File.Delete(RankFile);
        DeviceDelayMs = 0;
        Engine.Reset();
        if (Directory.Exists("Output/Log")) Directory.Delete("Output/Log", true);
    }

    // Game statics outlive a scene; a fresh process would start with these values.
    public static void ResetStatics()
    {
        foreach (var f in typeof(Define).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            if (!f.IsInitOnly && !f.IsLiteral) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
        Define.cameraheight = 350;
        Define.target0size = new float[5];
        Define.target1size = new float[4];
        Define.BulletList = new List<GameObject>();
        Define.TargetBulletList = new List<GameObject>();
        Define.TargetPaperList = new List<GameObject>();
        Define.ShooterList_0_5m = new List<Define.ShooterData>();
        MHSerialInterface.bIsSeriaPort = false;
    }

    public static Define.ShooterData Rec(string name, int cls, float score) => new Define.ShooterData { Name = name, Class = cls, Score = score };

    public static List<Define.ShooterData> Saved() =>
        File.Exists(RankFile) ? JsonConvert.DeserializeObject<List<Define.ShooterData>>(File.ReadAllText(RankFile)) : null;

    public static Define.GAMESTATE State => Define.eNowGameState;

    public static void Pad(params string[] keys)
    {
        foreach (var k in keys) { Device.Key(k); Engine.RunFor(0.35f); }
    }

    public static void Shot(float x, float y, float after = 0.35f)
    {
        Device.Touch(x, y);
        Engine.RunFor(after);
    }

    public static void Shot(string name) { var p = Obj(name).transform.position; Shot(p.x, p.y); }

    /// <summary>Screen point on ring n (1..10), straight above the centre; 11 is the centre itself.</summary>
    public static Vector2 Ring(int n) => SceneBuilder.TargetCentre + new Vector2(0, n >= 11 ? 0 : SceneBuilder.RingPx * (11 - n) + SceneBuilder.RingPx / 2);

    /// <summary>The active object of that name (pages keep same-named children; only the shown one counts).</summary>
    public static GameObject Obj(string name) => GameObject.Find(name);

    public static bool Shown(string name) => Obj(name) != null;

    public static string Text(string name) => Obj(name).GetComponent<Text>().text;

    public static string[] Texts(string parent, string child) =>
        Obj(parent).GetComponentsInChildren<Transform>().Where(t => t.name == child && t.GetComponent<Text>() != null).Select(t => t.GetComponent<Text>().text).ToArray();

    public static T Field<T>(object o, string name) =>
        (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o);

    /// <summary>From the distance menu: range by shot on its button, target by keypad, on to the round start.</summary>
    public static void ToRound(int target, string rangeButton = "Btn_10M")
    {
        Shot(rangeButton);
        if (target == 0) Pad("S", "S"); else Pad("D", "S"); // slow fire goes by the registry: start without a record
        Engine.RunFor(10f);
    }
}
