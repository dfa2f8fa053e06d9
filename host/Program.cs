// The start: builds the scene, runs frames paced to real time (60 a second) and takes commands from
// standard input, one a line: key NAME | type TEXT | pad KEY | touch X Y | mouse X Y | mouse down|up | wait SECONDS | screen | quit.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Each frame advances the game by exactly 1/60 s, however long the frame took in real time.
    /// </summary>
    const float Dt = 1f / 60f;

    public static int Main(string[] args)
    {
        string server = null, machine = null;
        bool log = false;
        for (int i = 0; i < args.Length; i++)
        {
            // An unknown argument, or --server or --machine given last with no value, falls
            // through to the usage line and exit code 2.
            if (args[i] == "--server" && i + 1 < args.Length) server = args[++i];
            else if (args[i] == "--machine" && i + 1 < args.Length) machine = args[++i];
            else if (args[i] == "--log") log = true;
            else { Console.Error.WriteLine("usage: Host [--server URL] [--machine ID] [--log]"); return 2; }
        }
        Console.OutputEncoding = Encoding.UTF8;
        var lines = new BlockingCollection<string>();
        // Console input is read on its own thread so the frame loop never blocks on a pending
        // line. Being a background thread, it does not keep the process alive, and CompleteAdding
        // at end of input lets the loop stop.
        new Thread(() =>
        {
            string l;
            while ((l = Console.ReadLine()) != null) lines.Add(l);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        Engine.Reset();
        UnityEngine.Debug.Enabled = log; // the game's own log lines only with --log (errors always go to stderr)
        // The log switch is set before the scene is built, so log lines written while building
        // also follow --log.
        SceneBuilder.Build(server, machine);
        var watch = new Watch();
        var clock = Stopwatch.StartNew();
        // frameAt is the real time at which the next frame is due; waitUntil is the real time set
        // by the last wait command.
        double frameAt = 0, waitUntil = 0;
        while (!Engine.QuitRequested)
        {
            double now = clock.Elapsed.TotalSeconds;
            // One command a frame, so two keys never land in the same frame; `wait` holds the rest back.
            if (now >= waitUntil)
            {
                // When Run returns false (quit) the loop ends. IsCompleted is true only after end
                // of input and once every line has been taken, so queued commands still run before
                // the loop stops.
                if (lines.TryTake(out var line)) { if (!Run(line, now, ref waitUntil)) break; }
                else if (lines.IsCompleted) break;
            }
            Engine.Frame(Dt);
            watch.Check();
            frameAt += Dt;
            // When frames run ahead of real time the loop sleeps the difference. When they fall
            // more than 0.25 s behind, the schedule resets to now; for example, after a 1 s stall
            // the next ~60 frames would otherwise run back to back with no sleep.
            double ahead = frameAt - clock.Elapsed.TotalSeconds;
            if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
            else if (ahead < -0.25) frameAt = clock.Elapsed.TotalSeconds;
        }
        // Quit handling runs after the loop for every way it can end: quit, end of input or
        // Engine.QuitRequested.
        Engine.ApplicationQuit();
        Console.Out.Flush();
        return 0;
    }

    static bool Run(string line, double now, ref double waitUntil)
    {
        // A null separator splits on any whitespace, and empty entries are dropped, so runs of
        // spaces or tabs between words do not matter.
        var a = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines starting with # are ignored and do not use up a frame's command
        // slot.
        if (a.Length == 0 || a[0].StartsWith("#")) return true;
        try
        {
            switch (a[0].ToLowerInvariant())
            {
                // Key names match KeyCode members case-insensitively; an unknown name throws
                // ArgumentException and is reported as a bad command.
                case "key": Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), a[1], true)); break;
                // The text is cut from the trimmed line after its first four characters, so the
                // spacing inside the text is kept: "type  a  b" types "a  b".
                case "type": Engine.TypeText(line.Trim().Substring(4).Trim()); break;
                case "pad": SerialDevice.Device.Key(a[1].ToUpperInvariant()); break;
                case "touch": SerialDevice.Device.Touch(F(a[1]), F(a[2])); break;
                case "mouse":
                    // Only "down" and "up" press or release the left mouse button; anything else
                    // is read as X Y, so "mouse 10" with one number throws and is reported as a
                    // bad command.
                    if (a[1] == "down" || a[1] == "up") Engine.SetMouseButton(0, a[1] == "down");
                    else Engine.SetMouse(new Vector3(F(a[1]), F(a[2]), 0));
                    break;
                // Frames keep running during a wait; only the taking of further commands is held
                // back until the wait ends.
                case "wait": waitUntil = now + F(a[1]); break;
                case "screen": Console.Write(ScreenText()); break;
                case "quit": return false;
                default: Console.WriteLine("? commands: key NAME, type TEXT, pad KEY, touch X Y, mouse X Y, mouse down|up, wait S, screen, quit"); break;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
        {
            Console.WriteLine("? bad command: " + line);
        }
        return true;
    }

    /// <summary>
    /// The invariant culture makes "1.5" parse the same whatever the machine's locale is.
    /// </summary>
    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>The current page, then every visible text, button and image under the canvas by name.</summary>
    public static string ScreenText()
    {
        var sb = new StringBuilder();
        sb.AppendLine("== screen: " + Watch.PageName(Define.eNowGameState) + (Game_Mgr.Instance != null && Game_Mgr.Instance.DialogPage.gameObject.activeSelf ? " + dialog" : ""));
        var canvas = Game_Mgr.Instance != null ? Game_Mgr.Instance.m_canvas : null;
        if (canvas != null) Dump(canvas.transform, 0, sb);
        // The target centre is only reported while Page3 is active, because GameObject.Find
        // returns only active objects.
        var t0 = Game_Mgr.Instance?.page3 != null && Game_Mgr.Instance.page3.gameObject.activeInHierarchy ? GameObject.Find("Target_11") : null;
        if (t0 != null && Camera.main != null)
        {
            var c = Camera.main.WorldToScreenPoint(t0.transform.Find("Center").position);
            sb.AppendLine($"  target centre at ({c.x:0},{c.y:0}); rings {SceneBuilder.RingPx:0} px wide once the camera has closed in");
        }
        return sb.ToString();
    }

    static void Dump(Transform t, int depth, StringBuilder sb)
    {
        // An inactive object is skipped together with its whole subtree.
        if (!t.gameObject.activeInHierarchy) return;
        var text = t.GetComponent<Text>();
        var button = t.GetComponent<Button>();
        var image = t.GetComponent<Image>();
        string pad = new string(' ', 2 + depth * 2);
        bool shown = true;
        // A keyboard key prints once and returns without visiting its children, so its label text
        // is not listed again. An empty text prints nothing.
        if (button != null) sb.AppendLine($"{pad}[button] {t.name} at ({t.position.x:0},{t.position.y:0}){(button.interactable ? "" : " (disabled)")}");
        else if (t.GetComponent<KeyButton>() != null) { sb.AppendLine($"{pad}[key] {t.name} at ({t.position.x:0},{t.position.y:0})"); return; }
        else if (text != null && text.text.Length == 0) shown = false;
        else if (text != null) sb.AppendLine($"{pad}[text] {t.name}: \"{text.text.Replace("\n", "\\n")}\"");
        else if (image != null) sb.AppendLine($"{pad}[image] {t.name}");
        else shown = false;
        // Children of a printed node are indented one level deeper; children of an unprinted node
        // keep that node's depth, so an unprinted Node's children line up with the Node's parent.
        for (int i = 0; i < t.childCount; i++) Dump(t.GetChild(i), shown ? depth + 1 : depth, sb);
    }
}

/// <summary>Prints page changes, dialogs and played sounds as they happen.</summary>
public class Watch
{
    Define.GAMESTATE page = Define.GAMESTATE.GAMESTATE_NONE;
    Define.DIALOG_MESSAGE dialog = Define.DIALOG_MESSAGE.DIALOG_NONE;

    public Watch()
    {
        // The handler prints every sound that plays, and "?" when the clip is null.
        AudioSource.Played += (s, c) => Console.WriteLine("[sound] " + (c != null ? c.name : "?"));
    }

    /// <summary>
    /// Check is polled once per frame, so only the page and dialog as they stand at the end of a
    /// frame are printed; a change that reverts within one frame prints nothing.
    /// </summary>
    public void Check()
    {
        if (Define.eNowGameState != page) { page = Define.eNowGameState; Console.WriteLine("[page] " + PageName(page)); }
        // The dialog name loses its DIALOG_ prefix, so DIALOG_NONE prints as "NONE".
        if (Define.eDialogMessage != dialog) { dialog = Define.eDialogMessage; Console.WriteLine("[dialog] " + dialog.ToString().Replace("DIALOG_", "")); }
    }

    public static string PageName(Define.GAMESTATE s)
    {
        switch (s)
        {
            case Define.GAMESTATE.GAMESTATE_PAGE1: return "Page1 (target menu)";
            case Define.GAMESTATE.GAMESTATE_PAGE2: return "Page2 (distance menu)";
            // The Page3 label depends on Define.selectedTarget: 0 reads "slow fire" and any other
            // value "rapid fire".
            case Define.GAMESTATE.GAMESTATE_PAGE3: return "Page3 (" + (Define.selectedTarget == 0 ? "slow fire" : "rapid fire") + ")";
            case Define.GAMESTATE.GAMESTATE_PAGE4_RECORD: return "Page4_record (records)";
            case Define.GAMESTATE.GAMESTATE_PAGE5_REGIST: return "Page5_Regist (shooter registry)";
            case Define.GAMESTATE.GAMESTATE_ONLINE_LOBBY: return "OnlineLobbyUI (lobby)";
            case Define.GAMESTATE.GAMESTATE_PAGE3_ONLINE: return "Page3_Online (online match)";
            case Define.GAMESTATE.GAMESTATE_MATCHMAKING_PLAY: return "Page3 (matchmaking practice)";
            default: return "loading";
        }
    }
}
