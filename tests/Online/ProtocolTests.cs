/*
 * Tests the game's SocketIOManager and WebSocketConnection at the wire level. A Scripted server
 * sends the Engine.IO open packet and queues every client message, and each test answers by hand
 * with packets 40, 2, 42 and 43. Next takes queued messages while game frames run, so a test
 * checks what the client sent and then sends the reply its next step needs. The tests also cover
 * the reconnect limit after a refused reconnect or a missing namespace connect, an old socket loop
 * reporting only its own close, and the polling fallback through a proxy that refuses websocket
 * upgrades. Dispose calls End.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;
using static Online;

/// <summary>SocketIOManager's Engine.IO 3 handling against a scripted server, its reconnect limit and its polling fallback.</summary>
public class ProtocolTests : IDisposable
{
    public void Dispose() => End();

    // A scripted server: the websocket at /socket.io/ gets "0{sid}" on open; what the client sends is queued.
    sealed class Scripted : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Filled by the receive loop on a pool thread and drained on the test thread by Next;
        /// BlockingCollection makes that hand-off thread-safe.
        /// </summary>
        public readonly BlockingCollection<string> Received = new BlockingCollection<string>();
        public readonly string Url = "http://127.0.0.1:" + FreePort();
        /// <summary>
        /// Holds only the latest accepted socket; Send, Cut and Drop act on it, and it is null
        /// until a client connects.
        /// </summary>
        WebSocket ws;

        public Scripted()
        {
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(Accept);
        }

        // One socket at a time; a socket that breaks ends its own loop, and the next one is taken until the listener stops.
        async Task Accept()
        {
            while (listener.IsListening)
            {
                try
                {
                    var ctx = await listener.GetContextAsync();
                    // Plain HTTP requests get a 404, so no polling session can start against this
                    // server.
                    if (!ctx.Request.IsWebSocketRequest) { ctx.Response.StatusCode = 404; ctx.Response.Close(); continue; }
                    ws = (await ctx.AcceptWebSocketAsync(null)).WebSocket;
                    // Every accepted socket gets the open packet at once, while the namespace
                    // connect 40 goes out only when a test sends it.
                    Send("0{\"sid\":\"s1\",\"pingInterval\":25000}");
                    var buf = new byte[65536];
                    while (ws.State == WebSocketState.Open)
                    {
                        var r = await ws.ReceiveAsync(buf, CancellationToken.None);
                        if (r.MessageType == WebSocketMessageType.Close) break;
                        Received.Add(Encoding.UTF8.GetString(buf, 0, r.Count));
                    }
                }
                catch (Exception) { }
            }
        }

        public void Send(string m) => ws.SendAsync(Encoding.UTF8.GetBytes(m), WebSocketMessageType.Text, true, CancellationToken.None).Wait();

        /// <summary>The next client message matching, with game frames running meanwhile.</summary>
        public string Next(Func<string, bool> match)
        {
            string got = null;
            // Messages that do not match are taken and dropped, not put back, so a test must ask
            // for messages in the order they arrive or match loosely.
            Assert.True(Until(() => Received.TryTake(out var m) && match(got = m), 5), "no matching client message");
            return got;
        }

        /// <summary>
        /// Aborting the socket and stopping the listener makes every later reconnect refused.
        /// </summary>
        public void Drop() { ws.Abort(); listener.Stop(); }

        /// <summary>Closes the open socket and keeps listening (a new socket gets "0{sid}", and "40" only if the test sends it).</summary>
        public void Cut() => ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait();

        public void Dispose() { try { listener.Close(); } catch { } }
    }

    [Fact]
    public void Packets_Acks_AndEventPayloads()
    {
        using var s = new Scripted();
        Start(s.Url, "P-1");
        var io = SocketIOManager.Instance;
        // The connect starts from OnlineGameManager, so the game's own login path runs after the
        // namespace connect.
        OnlineGameManager.Instance.ConnectToServer();
        Assert.Equal("40", s.Next(m => true));                       // 0 (open) is answered with 40
        // The client answered the open packet, but it does not count as connected until the
        // server's 40 arrives.
        Assert.False(io.IsConnected);
        s.Send("40");                                                 // 40: namespace connected, login follows
        var login = s.Next(m => m.StartsWith("42"));
        // The first emit carries ack id 1, along with the machine id given to Start as deviceId.
        Assert.Equal("421[\"login\",{\"deviceId\":\"P-1\",\"playerID\":\"\"}]", login);
        Assert.True(io.IsConnected);
        s.Send("4399[{\"success\":true,\"player\":{\"id\":5,\"name\":\"Wrong\"}}]");   // an ack nobody waits for
        s.Send("431[{\"success\":true,\"player\":{\"id\":7,\"name\":\"Neo\",\"points\":900,\"wins\":2,\"losses\":1,\"totalGames\":3}}]");
        Assert.True(Until(() => io.CurrentPlayer != null, 5));
        Assert.Equal((7, "Neo", 900, 2), (io.CurrentPlayer.id, io.CurrentPlayer.name, io.CurrentPlayer.points, io.CurrentPlayer.wins));

        s.Send("2");                                                  // Engine.IO ping
        Assert.Equal("3", s.Next(m => !m.StartsWith("42")));
        s.Send("42[\"server_ping\",{}]");
        // server_ping is an event, not the Engine.IO ping; it is answered with a client_pong event
        // that has no payload.
        Assert.Equal("42[\"client_pong\"]", s.Next(m => m.Contains("client_pong")));

        List<OnlineDefine.RoomListItem> rooms = null;
        OnlineDefine.ShotData shot = null;
        OnlineDefine.GameOverData over = null;
        (int round, float ms) sync = default;
        io.OnRoomListUpdated += r => rooms = r;
        io.OnShotFired += d => shot = d;
        io.OnGameOver += d => over = d;
        io.OnTimeSync += (r, ms) => sync = (r, ms);
        s.Send("42[\"room_list_updated\",{\"rooms\":[{\"id\":\"r1\",\"name\":\"A\",\"hostName\":\"Neo\",\"playerCount\":1,\"maxPlayers\":4,\"hasPassword\":true,\"status\":\"waiting\"}]}]");
        s.Send("42[\"shot_fired\",{\"playerId\":7,\"playerName\":\"Neo\",\"round\":2,\"shotNumber\":3,\"score\":9.5,\"bulletLocalX\":1.5,\"bulletLocalY\":80,\"roundScores\":[10,9.5],\"totalScore\":19.5}]");
        s.Send("42[\"time_sync\",{\"round\":2,\"remainingTime\":12000}]");
        s.Send("42[\"game_over\",{\"leaderboard\":[{\"playerId\":8,\"playerName\":\"B\",\"totalScore\":30},{\"playerId\":7,\"playerName\":\"Neo\",\"totalScore\":19.5}],\"pointChanges\":[{\"playerId\":7,\"netChange\":-100,\"totalPoints\":800}],\"isEarlyEnd\":false,\"countdown\":30}]");
        // Only game_over, which is sent last, is waited for before all four payloads are checked.
        Assert.True(Until(() => over != null, 5));
        var room = Assert.Single(rooms);
        Assert.Equal(("r1", "A", "Neo", 1, 4, true), (room.id, room.name, room.hostName, room.playerCount, room.maxPlayers, room.hasPassword));
        Assert.Equal((7, 2, 3, 9.5f, 1.5f, 80f, 19.5f), (shot.playerId, shot.round, shot.shotNumber, shot.score, shot.bulletLocalX, shot.bulletLocalY, shot.totalScore));
        Assert.Equal(new[] { 10f, 9.5f }, shot.roundScores);
        Assert.Equal((2, 12000f), sync);
        // Placements follow the leaderboard order: playerId 8 with 30 is placed 1, and playerId 7
        // with 19.5 is placed 2.
        Assert.Equal(new[] { (8, 1), (7, 2) }, over.leaderboard.Select(e => (e.playerId, e.placement)));
        Assert.Equal(-100, Assert.Single(over.pointChanges).netChange);

        bool? ok = null;
        List<OnlineDefine.RoomListItem> listed = null;
        io.GetRoomList((success, list) => { ok = success; listed = list; });
        var emit = s.Next(m => m.Contains("get_room_list"));          // 42<id>["get_room_list"]: the ack comes back under that id
        // In 42<id>[...] the id runs from index 2 up to the first bracket; for example, 425[ gives
        // 5.
        var id = emit.Substring(2, emit.IndexOf('[') - 2);
        s.Send("43" + id + "[{\"success\":true,\"rooms\":[{\"id\":\"r2\",\"name\":\"B\"}]}]");
        Assert.True(Until(() => ok != null, 5));
        Assert.True(ok);
        Assert.Equal("r2", Assert.Single(listed).id);
    }

    // Refused: the server is gone. Namespace timeout: each new socket opens, but "40" never comes (the socket left open
    // by one attempt is closed by the next, and that late close must not count as a drop of its own).
    [Theory, InlineData(false), InlineData(true)]
    public void ReconnectAttempts_StopAtTheLimit_ThenReconnectFailedOnce_AndTheDialogShows(bool namespaceTimeout)
    {
        using var s = new Scripted();
        Start(s.Url, "P-2");
        var io = SocketIOManager.Instance;
        // Attempts are counted from the manager's log lines, and the reconnect failure event is
        // counted by failed.
        int attempts = 0, failed = 0;
        float cutAt = 0, failedAt = 0;
        UnityEngine.Debug.Logged += Count;
        try
        {
            io.OnReconnectFailed += e => { failed++; failedAt = Time.time; };
            OnlineGameManager.Instance.ConnectToServer();
            s.Next(m => m == "40");
            s.Send("40");
            Assert.True(Until(() => io.IsConnected, 5));
            // Ten frames let the connection settle before the drop; cutAt marks the game time of
            // the drop.
            Frames(10);
            cutAt = Time.time;
            // Cut ends the socket but keeps listening, so each reconnect gets the open packet but
            // never 40; Drop stops the listener, so each reconnect is refused.
            if (namespaceTimeout) s.Cut(); else s.Drop();
            Assert.True(Until(() => failed > 0, 30));
            // Three hundred more frames give any extra attempt or second failure event time to
            // show up before the counts are checked.
            Frames(300);
            // The limit is three attempts, followed by exactly one failure event.
            Assert.Equal((3, 1), (attempts, failed));
            Assert.True(!namespaceTimeout || failedAt - cutAt > 3 * 5f);   // each attempt waited out its own 5 s for "40"
            Assert.True(ConnectionErrorDialog.Instance.IsActive);
        }
        finally { UnityEngine.Debug.Logged -= Count; }

        // A local function, so the very same delegate can be added to Debug.Logged and removed
        // from it again.
        void Count(LogType t, string m) { if (m.StartsWith("[SOCKET] Reconnecting... Attempt")) attempts++; }
    }

    [Fact]
    public void Websocket_ClosedThenConnectedAgain_TheOldLoopReportsOnlyItsOwnClose()
    {
        using var s = new Scripted();
        Start(s.Url, "P-4");
        // The connection is used directly, outside SocketIOManager, whose only role here is to run
        // its coroutines.
        var conn = new WebSocketConnection();
        string url = s.Url.Replace("http://", "ws://") + "/socket.io/?EIO=3&transport=websocket";
        int opened = 0, firstClosed = 0, secondClosed = 0;
        SocketIOManager.Instance.StartCoroutine(conn.Connect(url, () => opened++, null, null, () => firstClosed++));
        Assert.True(Until(() => opened == 1, 5));
        // Closing and reconnecting the same object means the first loop's close can arrive while
        // the second socket is open, and it must reach only the first close callback.
        conn.Close();
        SocketIOManager.Instance.StartCoroutine(conn.Connect(url, () => opened++, null, null, () => secondClosed++));
        Assert.True(Until(() => opened == 2 && firstClosed == 1, 5));
        // Thirty frames give the old loop time to report a second close if it were going to.
        Frames(30);
        Assert.Equal(0, secondClosed);
    }

    [Fact]
    public void WebsocketRefused_FallsBackToPolling_LogsInAndEmits()
    {
        using var server = new NodeServer();
        using var proxy = new HttpListener();
        string url = "http://127.0.0.1:" + FreePort();
        proxy.Prefixes.Add(url + "/");
        proxy.Start();
        var http = new HttpClient();
        _ = Task.Run(async () =>
        {
            // Passes HTTP (polling, notice) through to the server stand-in and refuses websocket upgrades.
            while (proxy.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await proxy.GetContextAsync(); } catch { return; }
                _ = Task.Run(async () =>
                {
                    try
                    {
                        // Every upgrade gets a 400, so the client's websocket attempt fails and it
                        // falls back to polling.
                        if (ctx.Request.IsWebSocketRequest) { ctx.Response.StatusCode = 400; ctx.Response.Close(); return; }
                        var req = new HttpRequestMessage(new HttpMethod(ctx.Request.HttpMethod), server.Url + ctx.Request.RawUrl);
                        if (ctx.Request.HasEntityBody)
                        {
                            var body = new System.IO.MemoryStream();
                            await ctx.Request.InputStream.CopyToAsync(body);
                            req.Content = new ByteArrayContent(body.ToArray());
                            req.Content.Headers.TryAddWithoutValidation("Content-Type", ctx.Request.ContentType);
                        }
                        var res = await http.SendAsync(req);
                        var bytes = await res.Content.ReadAsByteArrayAsync();
                        ctx.Response.StatusCode = (int)res.StatusCode;
                        ctx.Response.ContentType = res.Content.Headers.ContentType?.ToString();
                        await ctx.Response.OutputStream.WriteAsync(bytes);
                        ctx.Response.Close();
                    }
                    catch { }
                });
            }
        });

        Start(url, "P-3");
        ToLobby();
        // usePolling is private, so it is read by reflection; it being true shows the login went
        // over polling.
        Assert.True(Field<bool>(SocketIOManager.Instance, "usePolling"));
        Assert.StartsWith("Player", Text("playerNameText"));
        using var raw = new Raw(server.Url, "P-3-RAW");
        raw.Emit("create_room", new { roomName = "POLLED", maxPlayers = 2 });
        // Refresh pulls the room list over polling; the 10 s limit leaves room for the poll round
        // trips.
        Shot("RefreshButton");
        Assert.True(Until(() => Texts("RoomNameText").Contains("POLLED"), 10));
        // Stopping the proxy makes its GetContextAsync throw, which ends the accept loop.
        proxy.Stop();
    }
}
