using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SerialDevice;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The server stand-in on a free port (short rounds, break, countdown and grace), stopped at the end.</summary>
public sealed class NodeServer : IDisposable
{
    public readonly int Port = Online.FreePort();
    public string Url => "http://127.0.0.1:" + Port;
    readonly Process process;

    public NodeServer()
    {
        var dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "stubs/server/server.js"))) dir = Path.GetDirectoryName(dir);
        var psi = new ProcessStartInfo("node", "server.js " + Port)
        {
            WorkingDirectory = Path.Combine(dir, "stubs/server"), RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
        };
        foreach (var (k, v) in new[] { ("ROUND_SECONDS", "4"), ("BREAK_SECONDS", "1"), ("COUNTDOWN_SECONDS", "3"), ("GRACE_SECONDS", "2") }) psi.Environment[k] = v;
        var ready = new ManualResetEventSlim();
        process = Process.Start(psi);
        process.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains("listening")) ready.Set(); };
        process.ErrorDataReceived += (s, e) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        if (!ready.Wait(15000)) throw new Exception("server stand-in did not start (npm ci in stubs/server?)");
    }

    [DllImport("libc", SetLastError = true)] static extern int kill(int pid, int sig);

    /// <summary>SIGINT: the server tells its clients server_shutdown and exits 0.3 s later (frames must keep running meanwhile).</summary>
    public void Shutdown() => kill(process.Id, 2);

    public void Dispose()
    {
        if (!process.HasExited) process.Kill(true);
        process.WaitForExit(5000);
    }
}

/// <summary>A TCP relay to the server whose connections can be cut (the network drops; the relay keeps listening).</summary>
public sealed class Cuttable : IDisposable
{
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    readonly List<TcpClient> open = new List<TcpClient>();
    readonly int upstream;

    public Cuttable(int upstreamPort)
    {
        upstream = upstreamPort;
        listener.Start();
        Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        Task.Run(Accept);
    }

    public string Url { get; }

    async Task Accept()
    {
        while (true)
        {
            TcpClient a, b = new TcpClient();
            try { a = await listener.AcceptTcpClientAsync(); await b.ConnectAsync(IPAddress.Loopback, upstream); }
            catch (Exception) { return; }
            lock (open) { open.Add(a); open.Add(b); }
            _ = Pump(a, b);
            _ = Pump(b, a);
        }
    }

    static async Task Pump(TcpClient from, TcpClient to)
    {
        try { await from.GetStream().CopyToAsync(to.GetStream()); } catch (Exception) { }
        try { to.Close(); } catch (Exception) { }
    }

    public void Cut() { lock (open) { foreach (var c in open) c.Close(); open.Clear(); } }

    public void Dispose() { listener.Stop(); Cut(); }
}

/// <summary>A second player outside the game: a raw Engine.IO 3 websocket client.</summary>
public sealed class Raw : IDisposable
{
    readonly ClientWebSocket ws = new ClientWebSocket();
    readonly ConcurrentDictionary<int, TaskCompletionSource<JObject>> acks = new ConcurrentDictionary<int, TaskCompletionSource<JObject>>();
    readonly List<(string name, JObject data)> events = new List<(string, JObject)>();
    readonly ManualResetEventSlim connected = new ManualResetEventSlim();
    int ackId;

    public Raw(string url, string deviceId)
    {
        ws.ConnectAsync(new Uri(url.Replace("http://", "ws://") + "/socket.io/?EIO=3&transport=websocket"), CancellationToken.None).Wait(5000);
        Task.Run(Loop);
        if (!connected.Wait(5000)) throw new Exception("raw client: no namespace connect");
        Player = (JObject)Emit("login", new { deviceId, playerID = "" })["player"];
    }

    public JObject Player { get; }
    public int Id => (int)Player["id"];

    async Task Loop()
    {
        var buf = new byte[65536];
        var sb = new StringBuilder();
        try
        {
            while (ws.State == WebSocketState.Open)
            {
                var r = await ws.ReceiveAsync(buf, CancellationToken.None);
                if (r.MessageType == WebSocketMessageType.Close) break;
                sb.Append(Encoding.UTF8.GetString(buf, 0, r.Count));
                if (!r.EndOfMessage) continue;
                Handle(sb.ToString());
                sb.Clear();
            }
        }
        catch (Exception) { }
    }

    void Handle(string m)
    {
        if (m.StartsWith("0")) Send("40");
        else if (m == "2") Send("3");
        else if (m.StartsWith("40")) connected.Set();
        else if (m.StartsWith("42"))
        {
            var a = JArray.Parse(m.Substring(2));
            lock (events) events.Add(((string)a[0], a.Count > 1 ? a[1] as JObject : null));
        }
        else if (m.StartsWith("43"))
        {
            int i = m.IndexOf('[');
            if (acks.TryRemove(int.Parse(m.Substring(2, i - 2)), out var t)) t.SetResult((JObject)JArray.Parse(m.Substring(i))[0]);
        }
    }

    void Send(string m) { lock (ws) ws.SendAsync(Encoding.UTF8.GetBytes(m), WebSocketMessageType.Text, true, CancellationToken.None).Wait(); }

    /// <summary>Emits with an ack and waits for it (the game keeps running meanwhile).</summary>
    public JObject Emit(string ev, object data = null)
    {
        int id = Interlocked.Increment(ref ackId);
        var t = acks[id] = new TaskCompletionSource<JObject>();
        Send("42" + id + JsonConvert.SerializeObject(new[] { ev, data ?? new { } }));
        if (!Online.Until(() => t.Task.IsCompleted, 5)) throw new TimeoutException("no ack for " + ev);
        return t.Task.Result;
    }

    public JObject Last(string name) { lock (events) return events.LastOrDefault(e => e.name == name).data; }
    public int Count(string name) { lock (events) return events.Count(e => e.name == name); }
    public bool Got(string name) => Count(name) > 0;

    public void Dispose() { try { ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(1000); } catch { } ws.Dispose(); }
}

/// <summary>Drives the host's scene against a server: frames run while real time passes for the network.</summary>
public static class Online
{
    public static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int p = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return p;
    }

    public static Game_Mgr Start(string url, string machine)
    {
        // The game's async void socket loops must not count as the test's own pending work.
        SynchronizationContext.SetSynchronizationContext(null);
        Engine.Reset();
        Play.ResetStatics();
        ClearDispatcher();
        PlayerPrefs.FilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "online-tests-prefs-" + Environment.ProcessId + ".json");
        File.Delete(PlayerPrefs.FilePath);
        UnityEngine.Debug.Enabled = UnityEngine.Debug.ErrorsEnabled = false;
        Device.OpenDelayMs = 0;
        var mgr = SceneBuilder.Build(url, machine);
        Until(() => Define.eNowGameState == Define.GAMESTATE.GAMESTATE_PAGE2, 5);
        return mgr;
    }

    /// <summary>From the distance menu to the lobby (notice closed when it shows).</summary>
    public static void ToLobby()
    {
        Shot("Btn_Online");
        Until(() => Define.eNowGameState == Define.GAMESTATE.GAMESTATE_ONLINE_LOBBY && Shown("RefreshButton"), 10);
        Settle();
        if (Shown("noticePopup/panel")) Shot(540, 1900);
    }

    /// <summary>Until every emit has its ack (a room list arriving late rebuilds the rows under a shot).</summary>
    public static void Settle()
    {
        var pending = Field<System.Collections.IDictionary>(SocketIOManager.Instance, "pendingCallbacks");
        Until(() => pending.Count == 0, 5);
        Frames(2);
    }

    static void ClearDispatcher()
    {
        var queue = (Queue<Action>)typeof(MainThreadDispatcher).GetField("actionQueue", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        lock (queue) queue.Clear();
    }

    public static void End()
    {
        // The closed sockets' loops may still hand their close to the dispatcher's queue:
        // let them, then clear that too, so nothing of this scene reaches the next test.
        Engine.Reset();
        Thread.Sleep(200);
        ClearDispatcher();
        Engine.Reset();
        PlayerPrefs.FilePath = null;
        UnityEngine.Debug.Enabled = UnityEngine.Debug.ErrorsEnabled = true;
    }

    /// <summary>Runs frames (with real time passing) until cond holds; false after the real-time limit.</summary>
    public static bool Until(Func<bool> cond, float seconds)
    {
        var sw = Stopwatch.StartNew();
        while (!cond())
        {
            if (sw.Elapsed.TotalSeconds > seconds) return false;
            Frames(1);
        }
        return true;
    }

    /// <summary>Frames of 1/60 s, game time at most about 4 times real time: the game's own timeouts (connect 10 s,
    /// handshake 5 s) are game time, the server's answers real time.</summary>
    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++) { Engine.Frame(1f / 60f); Thread.Sleep(4); }
    }

    public static void Shot(float x, float y) { Device.Touch(x, y); Frames(20); }

    public static void Shot(string name) { var p = Find(name).transform.position; Shot(p.x, p.y); }

    public static void Pad(params string[] keys) { foreach (var k in keys) { Device.Key(k); Frames(20); } }

    /// <summary>Types on the open lobby keyboard by shots on its keys, then Enter.</summary>
    public static void Type(string text)
    {
        foreach (var c in text) Shot("Key_" + (c == ' ' ? "SPACE" : c.ToString().ToUpperInvariant()));
        Shot("Key_ENTER");
    }

    /// <summary>An active object by name or path ("parent/child").</summary>
    public static GameObject Find(string name) => GameObject.Find(name) ?? Engine.AllObjects.FirstOrDefault(g => g.activeInHierarchy && Path(g.transform).EndsWith("/" + name));

    static string Path(Transform t) => t.parent == null ? "/" + t.name : Path(t.parent) + "/" + t.name;

    public static bool Shown(string name) => Find(name) != null;

    public static string Text(string name) => Find(name).GetComponent<Text>().text;

    public static string[] Texts(string child) =>
        Engine.AllObjects.Where(g => g.activeInHierarchy && g.name == child && g.GetComponent<Text>() != null).Select(g => g.GetComponent<Text>().text).ToArray();

    public static T Field<T>(object o, string name) =>
        (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o);
}
