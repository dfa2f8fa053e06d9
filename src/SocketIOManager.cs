/*
 * Keeps one Socket.IO client over Engine.IO v3 for the online mode. Connect opens a websocket and
 * switches to HTTP long polling when the socket never opens; the link counts as usable only once a
 * 40 namespace packet arrives. Incoming text goes through HandleMessage, which answers pings,
 * finishes the handshake, sends 42 event packets to HandleEvent and 43 acknowledgements to
 * callbacks stored by Emit, and queues handlers and callbacks on MainThreadDispatcher. The public
 * request methods wrap Emit and turn the ack dictionary into typed results. When a live session
 * drops, HandleDisconnect saves the room and game state and retries through ReconnectRoutine up to
 * maxReconnectAttempts, then reports whether the internet or the server failed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using MiniJSON;

/// <summary>
/// Awake keeps one instance across scene loads, and other code reaches it through Instance. All
/// connection state below belongs to that single instance.
/// </summary>
public class SocketIOManager : MonoBehaviour
{
    /// <summary>
    /// The first Awake sets this. A later duplicate destroys its own GameObject and leaves this
    /// value unchanged.
    /// </summary>
    public static SocketIOManager Instance { get; private set; }

    /// <summary>
    /// CheckConnectionErrorAndNotify sets this once attempts run out. InternetError means the
    /// outside probe request also failed; ServerError means the probe succeeded. Connect and a
    /// successful namespace connect reset it to None.
    /// </summary>
    public enum ConnectionErrorType
    {
        None,
        InternetError,
        ServerError
    }

    /// <summary>
    /// The current websocket. The onClose handler compares it with its own captured socket, so
    /// closes from replaced sockets are ignored. In polling mode this still holds the failed
    /// socket, which is why Send tests usePolling as well as null.
    /// </summary>
    private WebSocketConnection webSocket;

    // Connection state
    public OnlineDefine.ConnectionState ConnectionState { get; private set; } = OnlineDefine.ConnectionState.Disconnected;
    /// <summary>
    /// True only after the 40 namespace reply. Connecting and Reconnecting both count as not
    /// connected.
    /// </summary>
    public bool IsConnected => ConnectionState == OnlineDefine.ConnectionState.Connected;
    /// <summary>
    /// Login and RefreshPlayerInfo fill this from server data. Disconnect and a forced logout set
    /// it to null, so readers must allow null.
    /// </summary>
    public OnlineDefine.PlayerProfile CurrentPlayer { get; private set; }
    public ConnectionErrorType LastConnectionError { get; private set; } = ConnectionErrorType.None;

    // Events
    public event Action OnConnected;
    public event Action OnDisconnected;
    /// <summary>
    /// OnError is declared for subscribers. The handlers shown here raise the other events below.
    /// </summary>
    public event Action<string> OnError;
    /// <summary>
    /// OnReconnectFailed fires when every retry of a dropped session has failed. OnConnectionFailed
    /// fires when a first connection fails. Both carry LastConnectionError and are raised through
    /// MainThreadDispatcher.
    /// </summary>
    public event Action<ConnectionErrorType> OnReconnectFailed;
    public event Action<ConnectionErrorType> OnConnectionFailed;
    /// <summary>
    /// Carries the server's message, or the localized maintenance text when none is sent. The same
    /// packet also blocks automatic reconnects.
    /// </summary>
    public event Action<string> OnServerShutdown;

    /// <summary>
    /// Lobby and room events, raised by HandleEvent on the main-thread queue. Handlers whose packet
    /// includes a room snapshot also raise OnRoomUpdated after the specific event.
    /// </summary>
    public event Action<List<OnlineDefine.RoomListItem>> OnRoomListUpdated;
    public event Action<OnlineDefine.RoomData> OnRoomUpdated;
    public event Action<OnlineDefine.RoomPlayer> OnPlayerJoined;
    public event Action<string> OnPlayerLeft;
    public event Action<string, bool> OnPlayerReadyChanged;
    public event Action<OnlineDefine.GamePreparingData> OnGamePreparing;


    /// <summary>
    /// In-game events. OnTimeSync passes the round number and the remaining time in milliseconds.
    /// </summary>
    public event Action<OnlineDefine.RoundStartData> OnRoundStarted;
    public event Action<OnlineDefine.ShotData> OnShotFired;
    public event Action<OnlineDefine.RoundEndData> OnRoundEnded;
    public event Action<OnlineDefine.RoundBreakData> OnRoundBreak;
    public event Action<OnlineDefine.GameOverData> OnGameOver;
    public event Action<int, float> OnTimeSync;
    public event Action OnReturnToLobby;
    public event Action<OnlineDefine.RoomData> OnReturnToRoom;
    public event Action<int, string> OnPlayerDisconnected;
    /// <summary>
    /// Arguments: player id, name, remaining player count, grace period in milliseconds, and
    /// whether a grace period is already running.
    /// </summary>
    public event Action<int, string, int, int, bool> OnPlayerDisconnectedDuringGame;
    /// <summary>
    /// OnPlayerReconnected and OnPlayerLeftPermanently pass player id, name and the remaining
    /// player count.
    /// </summary>
    public event Action<int, string, int> OnPlayerReconnected;
    public event Action<int, string, int> OnPlayerLeftPermanently;
    /// <summary>
    /// Arguments: new host id, the id of the player who left, new host name.
    /// </summary>
    public event Action<int, int, string> OnHostChanged;
    public event Action<string> OnGameTerminatedDueToDisconnect;


    /// <summary>
    /// Sender id, name and emote id. OnChatMessageReceived adds the text and the server timestamp,
    /// which is 0 when absent.
    /// </summary>
    public event Action<int, string, int> OnEmoteReceived;
    public event Action<int, string, string, long> OnChatMessageReceived;
    /// <summary>
    /// OnPlayerKicked reports another player being removed from the room. OnKickedFromRoom reports
    /// that this client itself was removed.
    /// </summary>
    public event Action<int, string> OnPlayerKicked;
    public event Action OnKickedFromRoom;
    public event Action<OnlineDefine.RoomData> OnMatchmakingFound;
    /// <summary>
    /// Passes the server's reason string, or "UNKNOWN" when none is sent.
    /// </summary>
    public event Action<string> OnForceLogout;


    [Header("Server Settings")]
    [SerializeField] private string serverUrl = "http://game-server.example";
    /// <summary>
    /// Seconds ReconnectRoutine waits before each retry.
    /// </summary>
    [SerializeField] private float reconnectInterval = 2f;
    /// <summary>
    /// Number of retries after a dropped session. With 3, attempts 1 to 3 are scheduled, and the
    /// failure after the third reports OnReconnectFailed.
    /// </summary>
    [SerializeField] private int maxReconnectAttempts = 3;

    /// <summary>
    /// True from Connect until the first 40 reply. While it is true, a drop is reported as a failed
    /// first connection and not retried. ReconnectRoutine sets it false so its failures count as
    /// retries.
    /// </summary>
    private bool isInitialConnection = true; //  연결 성공 여부 추적

    // Internal state
    private int reconnectAttempts = 0;
    /// <summary>
    /// Handle of the pending retry, kept so Disconnect can stop it.
    /// </summary>
    private Coroutine reconnectCoroutine;
    /// <summary>
    /// Set by server_shutdown and force_logout, and makes HandleDisconnect skip retries. Only
    /// Connect clears it.
    /// </summary>
    private bool isServerShutdown = false;
    /// <summary>
    /// Last ack id issued. Emit pre-increments it, so the first id is 1.
    /// </summary>
    private int callbackId = 0;
    /// <summary>
    /// Ack callbacks keyed by id. Emit adds each entry and ProcessAck removes it when the matching
    /// 43 packet arrives; an id that never gets an ack stays in the map.
    /// </summary>
    private Dictionary<int, Action<Dictionary<string, object>>> pendingCallbacks = new Dictionary<int, Action<Dictionary<string, object>>>();
    /// <summary>
    /// Engine.IO session id from the handshake. Every polling request carries it as sid, and Send
    /// drops polling messages while it is empty.
    /// </summary>
    private string sessionId;
    /// <summary>
    /// Only the 40 reply sets this. It gates Emit and keeps the heartbeat loop running.
    /// </summary>
    private bool isNamespaceConnected = false;
    /// <summary>
    /// Also serves as StartPolling's success signal. ConnectRoutine clears it first, and only a
    /// completed polling handshake sets it again.
    /// </summary>
    private Coroutine pollingCoroutine;

    // Socket.io polling mode
    private bool usePolling = false;
    /// <summary>
    /// Runs HeartbeatRoutine while the namespace is connected. StartHeartbeat and StopHeartbeat
    /// keep at most one loop alive.
    /// </summary>
    private Coroutine heartbeatCoroutine;
    /// <summary>
    /// Seconds between heartbeat pings.
    /// </summary>
    private const float HEARTBEAT_INTERVAL = 20f;

    // 재접속 시 복원 필요 여부
    private bool needsReconnectRecovery = false;
    /// <summary>
    /// SaveStateForReconnect writes this snapshot together with the fields around it when a session
    /// drops. It is read through NeedsReconnectRecovery, LastRoomId and WasInGame. It survives the
    /// reconnect itself; ClearReconnectState or a force_logout clears it.
    /// </summary>
    private string lastRoomId = null;
    private bool wasInGame = false;

    #region Unity Lifecycle

    void Awake()
    {
        // A second manager (for example, from reloading a scene that contains one) destroys
        // itself, so only one socket ever exists.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        // Keeps the connection alive across scene changes.
        DontDestroyOnLoad(gameObject);
    }

    void OnDestroy()
    {
        // On an instance whose state is already Disconnected, this raises no OnDisconnected.
        Disconnect();
    }

    #endregion

    #region Connection

    /// <summary>
    /// Does nothing while Connecting or Connected. From Disconnected or Reconnecting it resets the
    /// retry count, the shutdown flag and the last error, and marks the attempt as initial. A
    /// failure then goes to OnConnectionFailed instead of being retried.
    /// </summary>
    public void Connect()
    {
        if (ConnectionState == OnlineDefine.ConnectionState.Connecting ||
            ConnectionState == OnlineDefine.ConnectionState.Connected)
        {
            return;
        }

        Debug.Log($"[SOCKET] Connecting to {serverUrl}");
        ConnectionState = OnlineDefine.ConnectionState.Connecting;
        isNamespaceConnected = false;
        isInitialConnection = true; // 초기 연결 시작
        isServerShutdown = false;
        reconnectAttempts = 0; // 첫 연결 시도이므로 초기화
        LastConnectionError = ConnectionErrorType.None;

        // The outcome arrives later through OnConnected, or through OnDisconnected followed by
        // OnConnectionFailed.
        StartCoroutine(ConnectRoutine());
    }



    /// <summary>
    /// Shared by Connect and ReconnectRoutine. It clears the previous transport, tries the
    /// websocket for up to 10 seconds, switches to polling if the socket never opened, then waits
    /// up to 5 more seconds for the 40 reply. Every failure ends in HandleDisconnect, which uses
    /// isInitialConnection and reconnectAttempts to choose between reporting and retrying.
    /// </summary>
    private IEnumerator ConnectRoutine()
    {
        // 이전 연결 완전 정리
        usePolling = false;
        // Cleared so that Send, SendPollingMessage and PollRoutine cannot reuse a session id from
        // the previous connection.
        sessionId = null;

        // 폴링 코루틴 정리
        if (pollingCoroutine != null)
        {
            // Stops the previous long-poll loop so two loops never poll with different session
            // ids.
            StopCoroutine(pollingCoroutine);

            pollingCoroutine = null;
        }

        // WebSocket 정리
        if (webSocket != null)
        {
            // Closes the previous socket before a new one is assigned. Its late close is then
            // filtered out by the onClose comparison.
            webSocket.Close();
            webSocket = null;
        }

        // WebSocket URL 생성 (Engine.IO v3)
        string wsUrl = serverUrl
            .Replace("http://", "ws://")
            .Replace("https://", "wss://");
        string url = $"{wsUrl}/socket.io/?EIO=3&transport=websocket";
        Debug.Log($"[SOCKET] WebSocket URL: {url}");

        // WebSocket 연결
        WebSocketConnection connection = webSocket = new WebSocketConnection();
        // onOpen sets both flags. onError sets only the second, so the wait below ends at once and
        // falls through to polling.
        bool connected = false;
        bool connectionAttemptDone = false;

        yield return StartCoroutine(webSocket.Connect(
            url,
            onOpen: () =>
            {
                connected = true;
                connectionAttemptDone = true;
                Debug.Log("[SOCKET] WebSocket connected, waiting for handshake...");
            },
            onMessage: (msg) =>
            {
                // Logs at most the first 100 characters of each frame, then passes the full frame
                // on. The Engine.IO open packet that follows the socket open is handled there.
                Debug.Log($"[SOCKET] Received: {(msg.Length > 100 ? msg.Substring(0, 100) + "..." : msg)}");
                HandleMessage(msg);
            },
            onError: (error) =>
            {
                Debug.LogError($"[SOCKET] WebSocket error: {error}");
                connectionAttemptDone = true;
            },
            onClose: () =>
            {
                Debug.Log("[SOCKET] WebSocket closed");
                // Any close of the current socket, including one caused by a failed handshake,
                // goes through HandleDisconnect. Its Disconnected-state guard keeps the reconnect
                // logic from running twice for one drop; a replaced socket's late close is ignored.
                if (webSocket != connection) return;
                HandleDisconnect();
            }
        ));

        // 연결 시도 완료 대기 (handshake까지)
        float timeout = 10f;
        // Checks every 0.1 seconds, about 100 checks in all. If neither onOpen nor onError fires
        // in that time, connected stays false and polling is tried.
        while (!connectionAttemptDone && timeout > 0)
        {
            yield return new WaitForSeconds(0.1f);
            timeout -= 0.1f;
        }

        if (!connected)
        {
            // The websocket failed: Engine.IO long polling takes over (StartPolling reports its own failure).
            usePolling = true;
            yield return StartPolling();
            // StartPolling returns without setting pollingCoroutine on each of its failure paths,
            // after calling HandleDisconnect itself, so the routine stops here.
            if (pollingCoroutine == null) yield break;
        }

        // 백엔드가 40 핸드셰이크를 보내면 HandleMessage에서 처리함
        // handshake 완료 대기 (최대 5초)
        timeout = 5f;
        // On either transport the 40 reply comes through HandleMessage, which sets
        // isNamespaceConnected.
        while (!isNamespaceConnected && timeout > 0)
        {
            yield return new WaitForSeconds(0.1f);
            timeout -= 0.1f;
        }

        if (!isNamespaceConnected)
        {
            Debug.LogError("[SOCKET] Namespace connection timeout");
            // Ends a connection that opened but never finished the namespace handshake. If a close
            // already handled the drop, HandleDisconnect's state check makes this return at once.
            HandleDisconnect();
        }
    }

    // ─────────────────────────────────────────────────────────
    // Socket.io Polling Mode (Fallback)
    // ─────────────────────────────────────────────────────────

    private IEnumerator StartPolling()
    {
        // Polling handshake. A GET without sid returns the open packet, and its JSON holds the sid
        // that every later request needs.
        string url = $"{serverUrl}/socket.io/?EIO=3&transport=polling";
        Debug.Log($"[SOCKET] Polling handshake: {url}");

        UnityWebRequest request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();

        bool success = request.result == UnityWebRequest.Result.Success;
        string response = success ? request.downloadHandler.text : null;
        string error = success ? null : request.error;
        // The result, text and error are copied out before Dispose releases the request and its
        // handlers.
        request.Dispose();

        if (!success)
        {
            Debug.LogError($"[SOCKET] Polling handshake failed: {error}");
            HandleDisconnect();
            yield break;
        }

        Debug.Log($"[SOCKET] Polling response: {response}");

        // Engine.IO v3 형식: 길이:메시지 또는 바로 메시지
        string jsonData = ExtractJsonFromEIO3Response(response);

        // Null when the body is empty or contains no '{'.
        if (string.IsNullOrEmpty(jsonData))
        {
            Debug.LogError("[SOCKET] Invalid handshake response");
            HandleDisconnect();
            yield break;
        }

        // JSON 파싱 (예: {"sid":"xxx","upgrades":[],...})
        string sid = ParseSessionId(jsonData);
        if (string.IsNullOrEmpty(sid))
        {
            Debug.LogError("[SOCKET] No session ID in response");
            HandleDisconnect();
            yield break;
        }

        // Stored before the 40 post because SendPollingMessage and PollRoutine read sessionId for
        // the sid query. The poll loop starts only after that post completes.
        sessionId = sid;
        Debug.Log($"[SOCKET] Session ID: {sessionId}");

        // Socket.io 네임스페이스 연결 (40)
        yield return SendPollingMessage("40");

        // 폴링 루프 시작
        pollingCoroutine = StartCoroutine(PollRoutine());
    }

    /// <summary>
    /// Drops the length prefix and the packet type by cutting at the first '{'. For 53:0{"sid":...}
    /// the result is {"sid":...}. Everything from the brace onward is returned, including any
    /// packet that follows in the same body.
    /// </summary>
    private string ExtractJsonFromEIO3Response(string response)
    {
        if (string.IsNullOrEmpty(response)) return null;

        // EIO v3 형식: 길이:메시지 또는 바로 메시지
        // 예: 53:0{"sid":"xxx","upgrades":[],"pingTimeout":5000}
        int jsonStart = response.IndexOf('{');
        if (jsonStart < 0) return null;

        return response.Substring(jsonStart);
    }

    /// <summary>
    /// Returns the sid value as text. Returns null when the JSON is not an object, has no sid key,
    /// or fails to parse; a parse failure is logged.
    /// </summary>
    private string ParseSessionId(string json)
    {
        // {"sid":"xxx","upgrades":[],"pingTimeout":5000,...}
        try
        {
            var dict = Json.Deserialize(json) as Dictionary<string, object>;
            if (dict != null && dict.TryGetValue("sid", out object sid))
            {
                return sid.ToString();
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"[SOCKET] Parse error: {e.Message}");
        }
        return null;
    }

    /// <summary>
    /// Long-poll loop. Each GET with the sid may wait up to 30 seconds for queued packets, passes
    /// any body to ProcessPollingResponse, then pauses 0.5 seconds. It ends when usePolling or
    /// sessionId is cleared or the coroutine is stopped. A failed request is only logged and
    /// polling continues.
    /// </summary>
    private IEnumerator PollRoutine()
    {
        while (usePolling && !string.IsNullOrEmpty(sessionId))
        {
            string url = $"{serverUrl}/socket.io/?EIO=3&transport=polling&sid={sessionId}";

            UnityWebRequest request = UnityWebRequest.Get(url);
            request.timeout = 30;

            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                string response = request.downloadHandler.text;
                if (!string.IsNullOrEmpty(response))
                {
                    ProcessPollingResponse(response);
                }
            }
            else
            {

                Debug.LogWarning($"[SOCKET] Poll failed: {request.error}");
            }

            request.Dispose();
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Splits an Engine.IO v3 body made of length:packet pairs. For "2:401:2": the colon at 1 gives
    /// length 2 and the packet "40", and i becomes 4. The colon at 5 gives length 1 and the packet
    /// "2", and i becomes 7, which ends the loop. The length counts string characters. A prefix is
    /// accepted only when its colon lies 1 to 9 characters past i. A length that runs past the end
    /// is cut off at the end of the body.
    /// </summary>
    private void ProcessPollingResponse(string response)
    {
        Debug.Log($"[SOCKET] Poll received: {response}");

        // EIO v3 형식: 길이:메시지 (여러 메시지 가능)
        int i = 0;
        while (i < response.Length)
        {
            // 길이 파싱 시도
            int colonIdx = response.IndexOf(':', i);
            if (colonIdx > i && colonIdx < i + 10) // 길이는 보통 10자 이하
            {
                string lenStr = response.Substring(i, colonIdx - i);
                if (int.TryParse(lenStr, out int msgLen))
                {
                    int msgEnd = Math.Min(colonIdx + 1 + msgLen, response.Length);
                    string msg = response.Substring(colonIdx + 1, msgEnd - colonIdx - 1);
                    HandleMessage(msg);
                    i = colonIdx + 1 + msgLen;
                    continue;
                }
            }

            // 길이 형식이 아니면 전체를 하나의 메시지로
            HandleMessage(response);
            break;
        }
    }

    /// <summary>
    /// Manual teardown. It stops the retry, polling and heartbeat coroutines, closes the socket and
    /// clears the player and session. The reconnect snapshot and pending ack callbacks are kept.
    /// OnDisconnected fires only if the state was not already Disconnected.
    /// </summary>
    public void Disconnect()
    {
        // 코루틴 정리
        if (reconnectCoroutine != null)
        {
            StopCoroutine(reconnectCoroutine);
            reconnectCoroutine = null;
        }
        if (pollingCoroutine != null)
        {
            StopCoroutine(pollingCoroutine);
            pollingCoroutine = null;
        }

        StopHeartbeat();

        // WebSocket 닫기
        if (webSocket != null)
        {
            webSocket.Close();
            webSocket = null;
        }

        // 상태 초기화
        var wasConnected = ConnectionState != OnlineDefine.ConnectionState.Disconnected;
        // With the state set to Disconnected, any later call to HandleDisconnect returns at its
        // guard, so a manual disconnect starts no retry and saves no reconnect snapshot.
        ConnectionState = OnlineDefine.ConnectionState.Disconnected;
        isNamespaceConnected = false;
        CurrentPlayer = null;
        sessionId = null;

        if (wasConnected)
        {
            Debug.Log($"[SOCKET] Disconnected manually");
            OnDisconnected?.Invoke();
        }
    }

    /// <summary>
    /// Single path for unexpected drops and failed attempts; the state check returns early if the
    /// drop was already handled. Otherwise it stops the heartbeat, saves room state and raises
    /// OnDisconnected. Then: nothing more after a shutdown or forced logout; a failure report if
    /// the first connection never succeeded; otherwise a retry while attempts remain, and a failure
    /// report when none remain.
    /// </summary>
    private void HandleDisconnect()
    {
        if (ConnectionState == OnlineDefine.ConnectionState.Disconnected) return;

        // 하트비트 정지
        StopHeartbeat();

        // 재접속 복원을 위한 상태 보존
        SaveStateForReconnect();

        // A retry sets Reconnecting, not Disconnected, so when it fails this method passes its
        // guard again and schedules the next attempt.
        ConnectionState = OnlineDefine.ConnectionState.Disconnected;
        isNamespaceConnected = false;


        // 이벤트는 한 번만 발생하도록 처리
        OnDisconnected?.Invoke();

        if (isServerShutdown)
        {
            Debug.Log("[SOCKET] Server shutdown - no reconnect attempt");
            return;
        }

        if (isInitialConnection)
        {
            Debug.Log("[SOCKET] Initial connection failed");
            StartCoroutine(CheckConnectionErrorAndNotify(isInitial: true));
        }
        else if (reconnectAttempts < maxReconnectAttempts)
        {
            // Example with maxReconnectAttempts = 3: the drop schedules attempt 1, and its failure
            // schedules attempt 2, then 3. The next failure finds 3 < 3 false and reports
            // OnReconnectFailed.
            reconnectCoroutine = StartCoroutine(ReconnectRoutine());
        }
        else
        {
            Debug.Log("[SOCKET] Max reconnect attempts reached");
            StartCoroutine(CheckConnectionErrorAndNotify(isInitial: false));
        }
    }

    /// <summary>
    /// Calls ConnectRoutine directly instead of Connect. Connect would reset reconnectAttempts and
    /// mark the attempt as initial, which would end the retry count after the first retry.
    /// </summary>
    private IEnumerator ReconnectRoutine()
    {
        reconnectAttempts++;
        ConnectionState = OnlineDefine.ConnectionState.Reconnecting;

        Debug.Log($"[SOCKET] Reconnecting... Attempt {reconnectAttempts}/{maxReconnectAttempts}");
        yield return new WaitForSeconds(reconnectInterval);

        // A Connect during the delay changes the state to Connecting, so this check fails and the
        // retry steps aside.
        if (ConnectionState == OnlineDefine.ConnectionState.Reconnecting)
        {
            isInitialConnection = false; // 재접속 시도 중임을 표시
            yield return ConnectRoutine();
            if (ConnectionState == OnlineDefine.ConnectionState.Connected)
            {
                Debug.Log("[SOCKET] Reconnection successful");
                reconnectAttempts = 0;
            }
        }
    }

    /// <summary>
    /// Tells a dead network from a dead server with a HEAD request, timed out after 5 seconds, to a
    /// well-known public website. Failure gives InternetError and success gives ServerError. The
    /// event is queued on MainThreadDispatcher, and isInitial chooses between OnConnectionFailed
    /// and OnReconnectFailed.
    /// </summary>
    private IEnumerator CheckConnectionErrorAndNotify(bool isInitial)
    {
        // Check for internet connection
        using (UnityWebRequest request = new UnityWebRequest("https://www.google.com", "HEAD"))
        {
            request.timeout = 5;
            yield return request.SendWebRequest();

            bool hasInternet = (request.result == UnityWebRequest.Result.Success);
            request.Dispose();

            if (!hasInternet)
            {
                LastConnectionError = ConnectionErrorType.InternetError;
                Debug.Log("[SOCKET] Connection error: Internet Error");
            }
            else
            {
                LastConnectionError = ConnectionErrorType.ServerError;
                Debug.Log("[SOCKET] Connection error: Server Error");
            }

            MainThreadDispatcher.Enqueue(() => {
                if (isInitial)
                    OnConnectionFailed?.Invoke(LastConnectionError);
                else
                    OnReconnectFailed?.Invoke(LastConnectionError);
            });
        }
    }

    #endregion

    #region Message Handling

    /// <summary>
    /// Sorts packets by prefix. The Engine.IO types 0, 2 and 3 are tested first; the Socket.IO
    /// packets all begin with 4, so they never match those tests. 41, other 4x codes and unknown
    /// types are only logged.
    /// </summary>
    private void HandleMessage(string message)
    {
        if (string.IsNullOrEmpty(message)) return;

        // Engine.IO packet types:
        // 0 = open, 1 = close, 2 = ping, 3 = pong, 4 = message
        if (message.StartsWith("0"))
        {
            // Engine.IO handshake - 백엔드가 sid를 보냄
            string json = message.Substring(1);
            // The open packet is 0 followed by JSON with the sid. The client answers by requesting
            // the default namespace with 40.
            var sid = ParseSessionId(json);
            if (!string.IsNullOrEmpty(sid))
            {
                sessionId = sid;
                Debug.Log($"[SOCKET] Engine.IO connected, sid: {sessionId}");

                // 클라이언트가 핸드셰이크 시작 (40)
                Send("40");
            }
        }
        else if (message.StartsWith("2"))
        {
            // Ping from server - respond with pong
            Send("3");
            Debug.Log("[SOCKET] Engine.IO send Pong");
        }
        else if (message.StartsWith("3"))
        {
            // Engine.IO Pong received
        }
        else if (message.StartsWith("40"))
        {
            // 네임스페이스 연결 완료
            if (isNamespaceConnected)
            {
                // A second 40, for example one the server sends on its own besides its reply to
                // the client's 40, is ignored. OnConnected and the heartbeat therefore start once
                // per connection.
                Debug.Log("[SOCKET] Namespace already connected, ignoring duplicate");
                return;
            }
            Debug.Log("[SOCKET] Namespace connected!");
            isNamespaceConnected = true;
            ConnectionState = OnlineDefine.ConnectionState.Connected;
            reconnectAttempts = 0;
            // With this cleared, any later drop takes the retry branch of HandleDisconnect.
            isInitialConnection = false;

            LastConnectionError = ConnectionErrorType.None;
            // StartHeartbeat calls StartCoroutine and OnConnected subscribers work with Unity
            // objects, so both are queued for the main thread instead of running in the receive
            // callback.
            MainThreadDispatcher.Enqueue(() => {
                StartHeartbeat();
                OnConnected?.Invoke();
            });
        }
        else if (message.StartsWith("44"))
        {
            // Socket.io Connect Error - 인증 실패
            Debug.LogError($"[SOCKET] Connect error: {message.Substring(2)}");
        }
        else if (message.StartsWith("42"))
        {
            // Socket.io Event - 이벤트 처리
            string eventData = message.Substring(2);
            // The payload after 42 is a JSON array of the form [eventName, data].
            ProcessEvent(eventData);
        }
        else if (message.StartsWith("43"))
        {
            // Socket.io Ack (Response)
            string ackData = message.Substring(2);
            // The payload after 43 is the ack id followed by a JSON array.
            ProcessAck(ackData);
            // Every ack hides the lobby loading indicator, whichever request it answers.
            Game_Mgr.Instance.onlineLobbyUI.HideLoading();
        }
        else
        {
            Debug.LogWarning($"[SOCKET] Unknown message: {message}");
        }
    }

    /// <summary>
    /// Element 0 becomes the event name. Element 1 becomes the data only when it is a JSON object;
    /// otherwise the data is null. The handler is queued on the main thread. A parse error is
    /// logged and the packet is dropped.
    /// </summary>
    private void ProcessEvent(string jsonData)
    {
        try
        {
            var parsed = Json.Deserialize(jsonData) as List<object>;
            if (parsed == null || parsed.Count < 1) return;

            string eventName = parsed[0].ToString();
            var eventData = parsed.Count > 1 ? parsed[1] as Dictionary<string, object> : null;

            Debug.Log($"[SOCKET] Event: {eventName}");

            MainThreadDispatcher.Enqueue(() => HandleEvent(eventName, eventData));
        }
        catch (Exception e)
        {
            Debug.LogError($"[SOCKET] Error processing event: {e.Message}");
        }
    }

    /// <summary>
    /// Runs on the main thread. Unlisted event names are ignored. Most handlers return early on
    /// null data; room_list_updated, server_shutdown, server_ping, force_logout, return_to_lobby
    /// and kicked_from_room still act on it.
    /// </summary>
    private void HandleEvent(string eventName, Dictionary<string, object> data)
    {
        switch (eventName)
        {
            case "room_list_updated":
                HandleRoomListUpdated(data);
                break;
            case "player_joined":
                HandlePlayerJoined(data);
                break;
            case "player_left":
                HandlePlayerLeft(data);
                break;
            case "player_ready_changed":
                HandlePlayerReadyChanged(data);
                break;
            case "game_preparing":
                HandleGamePreparing(data);
                break;
            case "round_started":
                HandleRoundStarted(data);
                break;
            case "shot_fired":
                // shot_fired is converted here directly and skipped when it carries no data.
                if (data != null) OnShotFired?.Invoke(OnlineDefine.ShotData.FromDictionary(data));
                break;
            case "round_ended":
                HandleRoundEnded(data);
                break;
            case "round_break":
                HandleRoundBreak(data);
                break;
            case "game_over":
                HandleGameOver(data);
                break;
            case "time_sync":
                HandleTimeSync(data);
                break;
            case "return_to_lobby":
                OnReturnToLobby?.Invoke();
                break;
            case "return_to_room":
                HandleReturnToRoom(data);
                break;
            case "player_disconnected":
                HandlePlayerDisconnected(data);
                break;
            case "player_disconnected_during_game":
                HandlePlayerDisconnectedDuringGame(data);
                break;
            case "player_disconnected_in_room":
                HandlePlayerDisconnectedInRoom(data);
                break;
            case "player_reconnected":
                HandlePlayerReconnected(data);
                break;
            case "player_rejoined_room":
                HandlePlayerRejoinedRoom(data);
                break;
            case "player_left_permanently":
                HandlePlayerLeftPermanently(data);
                break;


            case "matchmaking_found":
                HandleMatchmakingFound(data);
                break;
            case "emote_received":
                HandleEmoteReceived(data);
                break;
            case "chat_message_received":
                HandleChatMessageReceived(data);
                break;
            case "player_kicked":
                HandlePlayerKicked(data);
                break;
            case "kicked_from_room":
                OnKickedFromRoom?.Invoke();
                break;
            case "server_shutdown":
                HandleServerShutdown(data);
                break;
            case "server_ping":
                HandleServerPing(data);
                break;
            case "force_logout":
                HandleForceLogout(data);
                break;
        }
    }

    /// <summary>
    /// Raises OnMatchmakingFound only when the packet contains a room object.
    /// </summary>
    private void HandleMatchmakingFound(Dictionary<string, object> data)
    {
        if (data == null) return;

        // Parse the room data that was created/joined
        if (data.TryGetValue("room", out object roomObj) && roomObj is Dictionary<string, object> roomDict)
        {
            OnlineDefine.RoomData room = OnlineDefine.RoomData.FromDictionary(roomDict);
            Debug.Log($"[SOCKET] Matchmaking found: Room {room.name}");
            OnMatchmakingFound?.Invoke(room);
        }
    }

    /// <summary>
    /// playerId and emoteId are required, because the dictionary indexer throws
    /// KeyNotFoundException when a key is missing. playerName defaults to an empty string.
    /// </summary>
    private void HandleEmoteReceived(Dictionary<string, object> data)
    {
        if (data == null) return;
        int playerId = Convert.ToInt32(data["playerId"]);
        string playerName = data.TryGetValue("playerName", out var n) ? n.ToString() : "";
        int emoteId = Convert.ToInt32(data["emoteId"]);

        Debug.Log($"[SOCKET] Emote received: {playerName} sent emote {emoteId}");
        OnEmoteReceived?.Invoke(playerId, playerName, emoteId);
    }

    /// <summary>
    /// Only playerId is required. A missing name or message becomes an empty string, and a missing
    /// timestamp becomes 0.
    /// </summary>
    private void HandleChatMessageReceived(Dictionary<string, object> data)
    {
        if (data == null) return;
        int playerId = Convert.ToInt32(data["playerId"]);
        string playerName = data.TryGetValue("playerName", out var n) ? n.ToString() : "";
        string message = data.TryGetValue("message", out var m) ? m.ToString() : "";
        long timestamp = data.TryGetValue("timestamp", out var t) ? Convert.ToInt64(t) : 0;

        Debug.Log($"[SOCKET] Chat received: {playerName}: {message}");
        OnChatMessageReceived?.Invoke(playerId, playerName, message, timestamp);
    }

    /// <summary>
    /// Raises OnPlayerKicked first, then OnRoomUpdated when the updated room snapshot is included.
    /// </summary>
    private void HandlePlayerKicked(Dictionary<string, object> data)
    {
        if (data == null) return;
        int playerId = Convert.ToInt32(data["playerId"]);
        string playerName = data.TryGetValue("playerName", out var n) ? n.ToString() : "";

        Debug.Log($"[SOCKET] Player kicked: {playerName}");
        OnPlayerKicked?.Invoke(playerId, playerName);

        // 갱신된 방 정보도 같이 처리 (options 상태갱신됨)
        if (data.TryGetValue("room", out var roomObj) && roomObj is Dictionary<string, object> roomDict)
        {
            OnRoomUpdated?.Invoke(OnlineDefine.RoomData.FromDictionary(roomDict));
        }
    }

    /// <summary>
    /// Uses the localized maintenance text unless the server sends its own message.
    /// </summary>
    private void HandleServerShutdown(Dictionary<string, object> data)
    {
        string message = Loc.Get("error.ServerInMaintenance");
        if (data != null && data.TryGetValue("message", out object msgObj))
        {
            message = msgObj.ToString();
        }
        Debug.Log($"[SOCKET] Server shutdown: {message}");
        // Makes the next HandleDisconnect skip retries, so the drop caused by the shutdown is not
        // followed by reconnect attempts.
        isServerShutdown = true;
        OnServerShutdown?.Invoke(message);
    }

    /// <summary>
    /// Does not close the connection itself. It blocks future retries, drops the local player and
    /// the reconnect snapshot, then reports the reason.
    /// </summary>
    private void HandleForceLogout(Dictionary<string, object> data)
    {
        string reason = "UNKNOWN";
        if (data != null && data.TryGetValue("reason", out object reasonObj))
        {
            reason = reasonObj.ToString();
        }

        Debug.LogWarning($"[SOCKET] Force logout received. Reason: {reason}");

        // Mark as shutdown (offline) to prevent reconnection
        isServerShutdown = true;

        // Clear session
        CurrentPlayer = null;
        ClearReconnectState();

        OnForceLogout?.Invoke(reason);
    }


    /// <summary>
    /// Answers with a client_pong event sent straight through Send. No ack id is used and Emit's
    /// namespace check is bypassed.
    /// </summary>
    private void HandleServerPing(Dictionary<string, object> data)
    {
        // Respond with pong
        Send("42[\"client_pong\"]");
        Debug.Log("[SOCKET] Server ping received, pong sent");
    }

    private void HandleGamePreparing(Dictionary<string, object> data)
    {
        if (data == null) return;
        var preparingData = OnlineDefine.GamePreparingData.FromDictionary(data);
        // playerOrder.Count is the number of players taking part.
        Debug.Log($"[SOCKET] Game preparing: {preparingData.totalRounds} rounds, {preparingData.shotsPerRound} shots/round, {preparingData.playerOrder.Count} players");
        OnGamePreparing?.Invoke(preparingData);
    }

    private void HandleRoundStarted(Dictionary<string, object> data)
    {
        if (data == null) return;
        var roundData = OnlineDefine.RoundStartData.FromDictionary(data);
        // roundTime is logged in milliseconds.
        Debug.Log($"[SOCKET] Round {roundData.round} started (Time: {roundData.roundTime}ms, Shots: {roundData.shotsPerRound})");
        OnRoundStarted?.Invoke(roundData);
    }

    private void HandleRoundEnded(Dictionary<string, object> data)
    {
        if (data == null) return;
        var roundData = OnlineDefine.RoundEndData.FromDictionary(data);
        Debug.Log($"[SOCKET] Round {roundData.round} ended");
        OnRoundEnded?.Invoke(roundData);
    }

    private void HandleRoundBreak(Dictionary<string, object> data)
    {
        if (data == null) return;
        var breakData = OnlineDefine.RoundBreakData.FromDictionary(data);
        // breakTime is in milliseconds.
        Debug.Log($"[SOCKET] Round break - Next round: {breakData.nextRound}, Break time: {breakData.breakTime}ms");
        OnRoundBreak?.Invoke(breakData);
    }

    /// <summary>
    /// A missing round or remainingTime is passed on as 0.
    /// </summary>
    private void HandleTimeSync(Dictionary<string, object> data)
    {
        if (data == null) return;
        int round = data.TryGetValue("round", out var r) ? Convert.ToInt32(r) : 0;
        float remainingTime = data.TryGetValue("remainingTime", out var rt) ? Convert.ToSingle(rt) : 0f;
        Debug.Log($"[SOCKET] Time sync - Round: {round}, Remaining: {remainingTime}ms");
        OnTimeSync?.Invoke(round, remainingTime);
    }

    /// <summary>
    /// Without data or a rooms key, an empty list is sent so listeners still get an update. A rooms
    /// value that is not a list also becomes an empty list through ParseRoomList.
    /// </summary>
    private void HandleRoomListUpdated(Dictionary<string, object> data)
    {
        if (data != null && data.TryGetValue("rooms", out object roomsObj))
        {
            var rooms = ParseRoomList(roomsObj as List<object>);
            OnRoomListUpdated?.Invoke(rooms);
        }
        else
        {
            // 빈 리스트라도 이벤트 발생 (로딩 UI 숨김 트리거 역할)
            OnRoomListUpdated?.Invoke(new List<OnlineDefine.RoomListItem>());
        }
    }

    /// <summary>
    /// Raises OnPlayerJoined before OnRoomUpdated, each only when its object is present.
    /// </summary>
    private void HandlePlayerJoined(Dictionary<string, object> data)
    {
        if (data == null) return;

        if (data.TryGetValue("player", out object playerObj) && playerObj is Dictionary<string, object> playerDict)
            OnPlayerJoined?.Invoke(OnlineDefine.RoomPlayer.FromDictionary(playerDict));

        if (data.TryGetValue("room", out object roomObj) && roomObj is Dictionary<string, object> roomDict)
            OnRoomUpdated?.Invoke(OnlineDefine.RoomData.FromDictionary(roomDict));
    }

    /// <summary>
    /// Only the player's name is forwarded. The room snapshot, when present, follows as
    /// OnRoomUpdated.
    /// </summary>
    private void HandlePlayerLeft(Dictionary<string, object> data)
    {
        if (data == null) return;

        if (data.TryGetValue("playerName", out object nameObj))
            OnPlayerLeft?.Invoke(Convert.ToString(nameObj));

        if (data.TryGetValue("room", out object roomObj) && roomObj is Dictionary<string, object> roomDict)
            OnRoomUpdated?.Invoke(OnlineDefine.RoomData.FromDictionary(roomDict));
    }

    /// <summary>
    /// playerId, playerName and isReady are required keys. playerId is read but only the name and
    /// ready flag are forwarded.
    /// </summary>
    private void HandlePlayerReadyChanged(Dictionary<string, object> data)
    {
        if (data == null) return;

        int playerId = Convert.ToInt32(data["playerId"]);
        string playerName = Convert.ToString(data["playerName"]);
        bool isReady = Convert.ToBoolean(data["isReady"]);

        OnPlayerReadyChanged?.Invoke(playerName, isReady);

        if (data.TryGetValue("room", out object roomObj) && roomObj is Dictionary<string, object> roomDict)
            OnRoomUpdated?.Invoke(OnlineDefine.RoomData.FromDictionary(roomDict));
    }

    /// <summary>
    /// Places are numbered from the leaderboard order: index 0 gets 1, index 1 gets 2, and so on,
    /// replacing any placement the parser set.
    /// </summary>
    private void HandleGameOver(Dictionary<string, object> data)
    {
        if (data == null) return;
        var gameOverData = OnlineDefine.GameOverData.FromDictionary(data);

        // Assign placements based on ranking (1, 2, 3...) as server might not send placement
        for (int i = 0; i < gameOverData.leaderboard.Count; i++)
        {
            gameOverData.leaderboard[i].placement = i + 1;
        }

        Debug.Log($"[SOCKET] Game over - EarlyEnd: {gameOverData.isEarlyEnd}, Players: {gameOverData.leaderboard.Count}");
        OnGameOver?.Invoke(gameOverData);
    }

    /// <summary>
    /// gracePeriod is the planned length in milliseconds. isGracePeriod says whether that period is
    /// now running; it is false when the key is missing.
    /// </summary>
    private void HandlePlayerDisconnectedDuringGame(Dictionary<string, object> data)
    {
        if (data == null) return;

        int playerId = Convert.ToInt32(data["playerId"]);
        string playerName = data.TryGetValue("playerName", out var name) ? name.ToString() : "";
        int remainingPlayers = data.TryGetValue("remainingPlayers", out var rp) ? Convert.ToInt32(rp) : 0;

        // gracePeriod: 유예 시간 (ms) - "예정"
        int gracePeriod = data.TryGetValue("gracePeriod", out var gp) ? Convert.ToInt32(gp) : 0;
        // isGracePeriod: 플래그 기반 - 확정 진행 중인지
        bool isGracePeriod = data.TryGetValue("isGracePeriod", out var igp) && Convert.ToBoolean(igp);

        Debug.Log($"[SOCKET] Player disconnected during game: {playerName}, remaining: {remainingPlayers}, grace: {gracePeriod}ms, isGrace: {isGracePeriod}");
        OnPlayerDisconnectedDuringGame?.Invoke(playerId, playerName, remainingPlayers, gracePeriod, isGracePeriod);
    }

    /// <summary>
    /// Only playerId is required. A missing name is empty and a missing count is 0.
    /// </summary>
    private void HandlePlayerReconnected(Dictionary<string, object> data)
    {
        if (data == null) return;

        int playerId = Convert.ToInt32(data["playerId"]);
        string playerName = data.TryGetValue("playerName", out var name) ? name.ToString() : "";
        int remainingPlayers = data.TryGetValue("remainingPlayers", out var rp) ? Convert.ToInt32(rp) : 0;

        Debug.Log($"[SOCKET] Player reconnected: {playerName}, remaining: {remainingPlayers}");
        OnPlayerReconnected?.Invoke(playerId, playerName, remainingPlayers);
    }

    /// <summary>
    /// Raises OnPlayerLeftPermanently and then, if a new host is named, OnHostChanged.
    /// </summary>
    private void HandlePlayerLeftPermanently(Dictionary<string, object> data)
    {
        if (data == null) return;

        int playerId = Convert.ToInt32(data["playerId"]);
        string playerName = data.TryGetValue("playerName", out var name) ? name.ToString() : "";
        int remainingPlayers = data.TryGetValue("remainingPlayers", out var rp) ? Convert.ToInt32(rp) : 0;
        // A JSON null value is treated like a missing key, giving 0 for the id and null for the
        // name.
        int newHostId = data.TryGetValue("newHostId", out var nh) && nh != null ? Convert.ToInt32(nh) : 0;
        string newHostName = data.TryGetValue("newHostName", out var nhn) && nhn != null ? nhn.ToString() : null;

        Debug.Log($"[SOCKET] Player left permanently: {playerName}, remaining: {remainingPlayers}, newHost: {newHostName}");
        OnPlayerLeftPermanently?.Invoke(playerId, playerName, remainingPlayers);

        // 호스트 변경 알림 (newHostId > 0이면 호스트가 변경됨)
        if (newHostId > 0 && !string.IsNullOrEmpty(newHostName))
        {
            Debug.Log($"[SOCKET] Host changed to: {newHostName} ({newHostId})");
            OnHostChanged?.Invoke(newHostId, playerId, newHostName);
        }
    }

    /// <summary>
    /// Reuses OnPlayerLeft with the name. The remaining count is only logged.
    /// </summary>
    private void HandlePlayerDisconnectedInRoom(Dictionary<string, object> data)
    {
        if (data == null) return;

        int playerId = Convert.ToInt32(data["playerId"]);
        string playerName = data.TryGetValue("playerName", out var name) ? name.ToString() : "";
        int remainingPlayers = data.TryGetValue("remainingPlayers", out var rp) ? Convert.ToInt32(rp) : 0;

        Debug.Log($"[SOCKET] Player disconnected in room: {playerName}, remaining: {remainingPlayers}");
        OnPlayerLeft?.Invoke(playerName);
    }

    /// <summary>
    /// Handled like player_joined: player first, then the room snapshot.
    /// </summary>
    private void HandlePlayerRejoinedRoom(Dictionary<string, object> data)
    {
        if (data == null) return;

        // Room 정보 업데이트
        if (data.TryGetValue("player", out object playerObj) && playerObj is Dictionary<string, object> playerDict)
            OnPlayerJoined?.Invoke(OnlineDefine.RoomPlayer.FromDictionary(playerDict));

        if (data.TryGetValue("room", out object roomObj) && roomObj is Dictionary<string, object> roomDict)
            OnRoomUpdated?.Invoke(OnlineDefine.RoomData.FromDictionary(roomDict));

        Debug.Log("[SOCKET] Player rejoined room");
    }

    /// <summary>
    /// Only playerId is required. A missing name is passed as an empty string.
    /// </summary>
    private void HandlePlayerDisconnected(Dictionary<string, object> data)
    {
        if (data == null) return;

        int playerId = Convert.ToInt32(data["playerId"]);
        string playerName = data.TryGetValue("playerName", out var name) ? name.ToString() : "";

        OnPlayerDisconnected?.Invoke(playerId, playerName);
    }

    /// <summary>
    /// Raises OnReturnToRoom only when a room object is present.
    /// </summary>
    private void HandleReturnToRoom(Dictionary<string, object> data)
    {
        if (data == null) return;

        if (data.TryGetValue("room", out object roomObj) && roomObj is Dictionary<string, object> roomDict)
        {
            var room = OnlineDefine.RoomData.FromDictionary(roomDict);
            OnReturnToRoom?.Invoke(room);
        }
    }

    /// <summary>
    /// For "5[{\"success\":true}]", the id is 5 and the response is the first array element, or
    /// null when that element is not an object. The callback is removed before it is queued, so a
    /// repeated ack with that id finds nothing. An ack with no id fails int.Parse and is logged.
    /// </summary>
    private void ProcessAck(string ackData)
    {
        try
        {
            int bracketIdx = ackData.IndexOf('[');
            if (bracketIdx < 0) return;

            int id = int.Parse(ackData.Substring(0, bracketIdx));
            string jsonData = ackData.Substring(bracketIdx);

            Debug.Log($"[SOCKET] Ack {id}: {jsonData}");

            var parsed = Json.Deserialize(jsonData) as List<object>;
            if (parsed == null || parsed.Count < 1) return;

            var responseData = parsed[0] as Dictionary<string, object>;

            if (pendingCallbacks.TryGetValue(id, out var callback))
            {
                pendingCallbacks.Remove(id);
                MainThreadDispatcher.Enqueue(() => callback?.Invoke(responseData));
            }
        }
        catch (Exception e)
        {

            Debug.LogError($"[SOCKET] Error processing ack: {e.Message}");
        }
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Items that are not JSON objects are skipped. A null list gives an empty result.
    /// </summary>
    private List<OnlineDefine.RoomListItem> ParseRoomList(List<object> list)
    {
        var result = new List<OnlineDefine.RoomListItem>();
        if (list == null) return result;

        foreach (var item in list)
        {
            if (item is Dictionary<string, object> dict)
                result.Add(OnlineDefine.RoomListItem.FromDictionary(dict));
        }
        return result;
    }

    /// <summary>
    /// Returns the server's error field as text. Otherwise it returns defaultMessage, which also
    /// covers a null response from Emit's not-connected path.
    /// </summary>
    private string GetErrorMessage(Dictionary<string, object> response, string defaultMessage)
    {
        return response != null && response.TryGetValue("error", out object error)
            ? error.ToString()
            : defaultMessage;
    }

    #endregion

    #region WebSocket Send

    /// <summary>
    /// Uses the websocket unless polling is active. In polling mode it needs a session id; a
    /// message that fits neither case is dropped without a log. The check order matters because the
    /// websocket field stays set in polling mode.
    /// </summary>
    private void Send(string message)
    {
        if (webSocket != null && !usePolling)
        {
            Debug.Log($"[SOCKET] Sending: {message}");
            webSocket.Send(message);
        }
        else if (usePolling && !string.IsNullOrEmpty(sessionId))
        {
            StartCoroutine(SendPollingMessage(message));
        }
    }

    /// <summary>
    /// Each outgoing packet is its own POST with a length prefix, so "40" is sent as "2:40". The
    /// length is message.Length in characters, not in UTF-8 bytes. A failed post is only logged.
    /// </summary>
    private IEnumerator SendPollingMessage(string message)
    {
        string url = $"{serverUrl}/socket.io/?EIO=3&transport=polling&sid={sessionId}";
        // Engine.IO v3 형식: length:data
        string packet = $"{message.Length}:{message}";
        byte[] postData = Encoding.UTF8.GetBytes(packet);

        Debug.Log($"[SOCKET] Poll sending: {packet}");

        UnityWebRequest request = new UnityWebRequest(url, "POST");
        request.uploadHandler = new UploadHandlerRaw(postData);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "text/plain;charset=UTF-8");

        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError($"[SOCKET] Poll send error: {request.error}");
        }

        request.Dispose();
    }

    /// <summary>
    /// With a callback, the packet gets an ack id: with id 7 it reads 427["login",{...}] and the
    /// reply arrives as 437[...]. Without data the array holds only the event name.
    /// </summary>
    private void Emit(string eventName, object data, Action<Dictionary<string, object>> callback = null)
    {
        if (!isNamespaceConnected)
        {
            Debug.LogWarning("[SOCKET] Cannot emit - not connected to namespace");
            // The callback runs at once with null, before Emit returns, so a caller's null check
            // is its failure path.
            callback?.Invoke(null);
            return;
        }

        var payload = new List<object> { eventName };
        if (data != null) payload.Add(data);
        string json = Json.Serialize(payload);

        if (callback != null)
        {
            // The id is registered before sending so ProcessAck can find the callback whatever the
            // ack's timing.
            int id = ++callbackId;
            pendingCallbacks[id] = callback;
            Send($"42{id}{json}");
            Debug.Log($"[SOCKET] Emit (with ack {id}): {eventName}");
        }
        else
        {
            Send($"42{json}");
            Debug.Log($"[SOCKET] Emit: {eventName}");
        }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Sends the device id with the player ID. A success reply without a player object still
    /// reports true and leaves CurrentPlayer as it was.
    /// </summary>
    public void Login(string playerID, Action<bool, string> callback)
    {
        string deviceId = OnlineDefine.GetDeviceId();
        Debug.Log($"[SOCKET] Login: {playerID}, deviceId: {deviceId}");

        Emit("login", new Dictionary<string, object>
        {
            { "deviceId", deviceId },
            { "playerID", playerID }           
        }, response =>
        {
            Debug.Log($"[SOCKET] Login response: {(response != null ? Json.Serialize(response) : "null")}");

            if (response != null && response.TryGetValue("success", out object success) && Convert.ToBoolean(success))
            {
                if (response.TryGetValue("player", out object playerObj) && playerObj is Dictionary<string, object> playerData)
                {
                    CurrentPlayer = OnlineDefine.PlayerProfile.FromDictionary(playerData);
                    OnlineDefine.SavePlayerName(CurrentPlayer.name);
                    Debug.Log($"[SOCKET] Logged in as: {CurrentPlayer.name} (ID: {CurrentPlayer.id})");
                }
                callback?.Invoke(true, null);
            }
            else
            {
                // The server's error text, or "Login failed" when none is given or the request
                // never went out.
                string error = GetErrorMessage(response, "Login failed");
                Debug.LogError($"[SOCKET] Login failed: {error}");
                callback?.Invoke(false, error);
            }
        });
    }

    /// <summary>
    /// The local name and the saved name change only on success and only when CurrentPlayer exists.
    /// </summary>
    public void UpdateName(string newName, Action<bool> callback)
    {
        Emit("update_name", new Dictionary<string, object> { { "newName", newName } }, response =>
        {
            bool success = response != null && response.TryGetValue("success", out object s) && Convert.ToBoolean(s);
            if (success && CurrentPlayer != null)
            {
                CurrentPlayer.name = newName;
                OnlineDefine.SavePlayerName(newName);
            }
            callback?.Invoke(success);
        });
    }

    /// <summary>
    /// A success reply with no rooms list gives an empty list. A failure gives null.
    /// </summary>
    public void GetRoomList(Action<bool, List<OnlineDefine.RoomListItem>> callback)
    {

        Emit("get_room_list", null, response =>
        {
            if (response != null && response.TryGetValue("success", out object s) && Convert.ToBoolean(s))
            {
                List<OnlineDefine.RoomListItem> rooms = new List<OnlineDefine.RoomListItem>();
                if (response.TryGetValue("rooms", out object roomsObj) && roomsObj is List<object> roomsList)
                {
                    rooms = ParseRoomList(roomsList);
                }
                callback?.Invoke(true, rooms);
            }
            else
            {
                callback?.Invoke(false, null);
            }
        });
    }

    /// <summary>
    /// The password key is sent only when the password is non-empty. A success reply without a room
    /// object is reported as a failure with "Invalid room data".
    /// </summary>
    public void CreateRoom(string roomName, int maxPlayers, string password, Action<bool, OnlineDefine.RoomData, string> callback)
    {
        var data = new Dictionary<string, object>
        {
            { "roomName", roomName },
            { "maxPlayers", maxPlayers }
        };
        if (!string.IsNullOrEmpty(password))
        {
            data["password"] = password;
        }

        Emit("create_room", data, response =>
        {
            if (response != null && response.TryGetValue("success", out object s) && Convert.ToBoolean(s))
            {
                if (response.TryGetValue("room", out object roomObj) && roomObj is Dictionary<string, object> roomDict)
                {
                    callback?.Invoke(true, OnlineDefine.RoomData.FromDictionary(roomDict), null);
                    return;
                }
                callback?.Invoke(false, null, "Invalid room data");
            }
            else
            {
                callback?.Invoke(false, null, GetErrorMessage(response, "Failed to create room"));
            }
        });
    }



    /// <summary>
    /// Same rules as CreateRoom: an empty password is omitted, and success also requires a room
    /// object.
    /// </summary>
    public void JoinRoom(string roomId, string password, Action<bool, OnlineDefine.RoomData, string> callback)
    {
        var data = new Dictionary<string, object> { { "roomId", roomId } };
        if (!string.IsNullOrEmpty(password))
        {
            data["password"] = password;
        }

        Emit("join_room", data, response =>
        {
            if (response != null && response.TryGetValue("success", out object s) && Convert.ToBoolean(s))
            {
                if (response.TryGetValue("room", out object roomObj) && roomObj is Dictionary<string, object> roomDict)
                {
                    callback?.Invoke(true, OnlineDefine.RoomData.FromDictionary(roomDict), null);
                    return;
                }
                callback?.Invoke(false, null, "Invalid room data");
            }
            else
            {
                callback?.Invoke(false, null, GetErrorMessage(response, "Failed to join room"));
            }
        });
    }

    /// <summary>
    /// Reports true only when the ack carries success true. A null response from the not-connected
    /// path gives false.
    /// </summary>
    public void LeaveRoom(Action<bool> callback)
    {
        Emit("leave_room", null, response =>
        {
            bool success = response != null && response.TryGetValue("success", out object s) && Convert.ToBoolean(s);
            callback?.Invoke(success);
        });
    }

    /// <summary>
    /// Sends the desired ready flag. Other players see the change through player_ready_changed.
    /// </summary>
    public void SetReady(bool isReady, Action<bool> callback)
    {
        Emit("set_ready", new Dictionary<string, object> { { "isReady", isReady } }, response =>
        {
            bool success = response != null && response.TryGetValue("success", out object s) && Convert.ToBoolean(s);
            callback?.Invoke(success);
        });
    }

    /// <summary>
    /// Failure carries the server's error text or a default message.
    /// </summary>
    public void StartGame(Action<bool, string> callback)
    {
        Emit("start_game", null, response =>
        {
            if (response != null && response.TryGetValue("success", out object s) && Convert.ToBoolean(s))
            {
                callback?.Invoke(true, null);
            }
            else
            {
                callback?.Invoke(false, GetErrorMessage(response, "Failed to start game"));
            }
        });
    }

    /// <summary>
    /// The callback receives the score and shot number the server returns, 0 when absent, not the
    /// values sent.
    /// </summary>
    public void SubmitShot(float score, float bulletLocalX, float bulletLocalY, Action<bool, float, int, string> callback)
    {
        Emit("submit_shot", new Dictionary<string, object>
        {
            { "score", score },
            { "bulletLocalX", bulletLocalX },
            { "bulletLocalY", bulletLocalY }
        }, response =>
        {
            if (response != null && response.TryGetValue("success", out object s) && Convert.ToBoolean(s))
            {
                // 서버에서 받은 점수
                float score = 0f;
                if (response.TryGetValue("score", out object scoreObj))
                    score = Convert.ToSingle(scoreObj);

                int shotNumber = 0;
                if (response.TryGetValue("shotNumber", out object shotObj))
                    shotNumber = Convert.ToInt32(shotObj);

                callback?.Invoke(true, score, shotNumber, null);
            }
            else
            {
                callback?.Invoke(false, 0f, 0, GetErrorMessage(response, "Failed to submit shot"));
            }
        });
    }

    /// <summary>
    /// 게임 시작 시 PlayManager 준비 완료 신호 전송
    /// </summary>
    public void SendReadyToPlay(Action<bool> callback)
    {
        // Reports only whether the server acknowledged with success.
        Emit("client_ready_to_play", null, response =>
        {
            bool success = response != null && response.TryGetValue("success", out object s) && Convert.ToBoolean(s);
            callback?.Invoke(success);
        });
    }

    /// <summary>
    /// 라운드 시작 시 PlayManager 준비 완료 신호 전송
    /// </summary>
    public void SendRoundReady(Action<bool> callback)
    {
        // Reports only whether the server acknowledged with success.
        Emit("client_round_ready", null, response =>
        {
            bool success = response != null && response.TryGetValue("success", out object s) && Convert.ToBoolean(s);
            callback?.Invoke(success);
        });
    }

    /// <summary>
    /// 게임 종료 후 로비로 돌아오지 않고 방으로 돌아가기 요청
    /// </summary>
    public void RequestReturnToRoom(Action<bool, OnlineDefine.RoomData, string> callback)
    {
        // A success reply may come without a room object. The callback then gets true with a null
        // room.
        Emit("return_to_room", null, response =>
        {
            if (response != null && response.TryGetValue("success", out object s) && Convert.ToBoolean(s))
            {
                OnlineDefine.RoomData room = null;
                if (response.TryGetValue("room", out object roomObj) && roomObj is Dictionary<string, object> roomDict)
                {
                    room = OnlineDefine.RoomData.FromDictionary(roomDict);
                }
                callback?.Invoke(true, room, null);
            }
            else
            {
                string error = GetErrorMessage(response, "Failed to return to room");
                callback?.Invoke(false, null, error);
            }
        });
    }

    /// <summary>
    /// The queue position defaults to 0 when the reply omits it. The error text follows the same
    /// rule as GetErrorMessage.
    /// </summary>
    public void StartMatchmaking(Action<bool, int, string> callback)
    {
        Emit("start_matchmaking", null, response =>
        {
            if (response != null && response.TryGetValue("success", out object s) && Convert.ToBoolean(s))
            {
                int queuePosition = 0;
                if (response.TryGetValue("queuePosition", out object posObj))
                {
                    queuePosition = Convert.ToInt32(posObj);
                }
                Debug.Log($"[SOCKET] Matchmaking started, queue position: {queuePosition}");
                callback?.Invoke(true, queuePosition, null);
            }
            else
            {
                string error = response != null && response.TryGetValue("error", out object e) ? e.ToString() : "Failed to start matchmaking";
                Debug.LogError($"[SOCKET] Matchmaking failed: {error}");
                callback?.Invoke(false, 0, error);
            }
        });
    }


    public void CancelMatchmaking(Action<bool> callback)
    {
        Emit("cancel_matchmaking", null, response =>
        {
            bool success = response != null && response.TryGetValue("success", out object s) && Convert.ToBoolean(s);
            if (success)
            {
                Debug.Log("[SOCKET] Matchmaking cancelled");
            }
            callback?.Invoke(success);
        });
    }

    /// <summary>
    /// On failure every value is false or 0. On success, missing fields become false or 0.
    /// </summary>
    public void GetMatchmakingStatus(Action<bool, bool, int, int> callback)
    {
        Emit("get_matchmaking_status", null, response =>
        {
            if (response != null && response.TryGetValue("success", out object s) && Convert.ToBoolean(s))
            {
                bool inQueue = response.TryGetValue("inQueue", out object iq) && Convert.ToBoolean(iq);
                int position = response.TryGetValue("queuePosition", out object pos) ? Convert.ToInt32(pos) : 0;
                int queueSize = response.TryGetValue("queueSize", out object qs) ? Convert.ToInt32(qs) : 0;
                callback?.Invoke(true, inQueue, position, queueSize);
            }
            else
            {
                callback?.Invoke(false, false, 0, 0);
            }
        });
    }

    /// <summary>
    /// Half the round trip. Sent at 1000 ms and answered at 1080 ms, it reports 40 ms. The response
    /// content is ignored. While not connected, Emit calls back at once, so about 0 is reported
    /// instead of a failure.
    /// </summary>
    public void PingServer(Action<float> callback)
    {
        long clientTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        Emit("ping_server", new Dictionary<string, object> { { "clientTime", clientTime } }, response =>
        {
            float latency = (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - clientTime) / 2f;
            callback?.Invoke(latency);
        });
    }

    /// <summary>
    /// Reports only whether the server acknowledged with success.
    /// </summary>
    public void SendEmote(int emoteId, Action<bool> callback)
    {
        Emit("send_emote", new Dictionary<string, object> { { "emoteId", emoteId } }, response =>
        {
            bool success = response != null && response.TryGetValue("success", out object s) && Convert.ToBoolean(s);
            callback?.Invoke(success);
        });
    }

    /// <summary>
    /// Reports only whether the server acknowledged with success. Received messages arrive through
    /// OnChatMessageReceived.
    /// </summary>
    public void SendChatMessage(string message, Action<bool> callback)
    {
        Emit("send_chat_message", new Dictionary<string, object> { { "message", message } }, response =>
        {
            bool success = response != null && response.TryGetValue("success", out object s) && Convert.ToBoolean(s);
            callback?.Invoke(success);
        });
    }

    /// <summary>
    /// 방장 전용: 플레이어 강퇴
    /// </summary>
    public void KickPlayer(int targetPlayerId, Action<bool, string> callback)
    {
        // Failure carries the server's error text or "Failed to kick player". The result for the
        // room arrives as player_kicked.
        Emit("kick_player", new Dictionary<string, object> { { "targetPlayerId", targetPlayerId } }, response =>
        {
            if (response != null && response.TryGetValue("success", out object s) && Convert.ToBoolean(s))
            {
                callback?.Invoke(true, null);
            }
            else
            {
                string error = GetErrorMessage(response, "Failed to kick player");
                callback?.Invoke(false, error);
            }
        });
    }

    /// <summary>
    /// Stops any running loop first, so a repeated 40 or reconnect never leaves two heartbeat
    /// loops.
    /// </summary>
    private void StartHeartbeat()
    {
        StopHeartbeat();
        heartbeatCoroutine = StartCoroutine(HeartbeatRoutine());
        Debug.Log("[SOCKET] Heartbeat started");
    }

    private void StopHeartbeat()
    {
        if (heartbeatCoroutine != null)
        {
            StopCoroutine(heartbeatCoroutine);
            heartbeatCoroutine = null;
            Debug.Log("[SOCKET] Heartbeat stopped");
        }
    }

    /// <summary>
    /// Pings every 20 seconds. It re-checks the flag after each wait so a drop during the wait
    /// sends no ping.
    /// </summary>
    private IEnumerator HeartbeatRoutine()
    {
        while (isNamespaceConnected)
        {
            yield return new WaitForSeconds(HEARTBEAT_INTERVAL);
            if (!isNamespaceConnected) break;

            PingServer(latency =>
            {
                Debug.Log($"[SOCKET] Heartbeat ping - latency: {latency:F0}ms");
            });
        }
    }

    // ─── 재접속 상태 보존 ────────────────────────────────────

    /// <summary>
    /// 연결 끊김 시 현재 상태 보존 (재접속 후 복원용)
    /// </summary>
    private void SaveStateForReconnect()
    {
        // Saves only for InRoom, Preparing, Playing, RoundBreak and GameResult. wasInGame is true
        // only for the three in-game states. Example: Playing in room "r1" gives lastRoomId "r1",
        // wasInGame true and recovery needed; GameResult gives wasInGame false but still needs
        // recovery. Without a room id, no recovery is flagged.
        if (OnlineGameManager.Instance != null)
        {
            var state = OnlineGameManager.Instance.CurrentState;
            var room = OnlineGameManager.Instance.CurrentRoom;

            // 방, 대기, 게임 중일 때만 복원 시도
            if (state == OnlineDefine.GameState.InRoom ||
                state == OnlineDefine.GameState.Preparing ||
                state == OnlineDefine.GameState.Playing ||
                state == OnlineDefine.GameState.RoundBreak ||
                state == OnlineDefine.GameState.GameResult)
            {
                lastRoomId = room?.id;
                wasInGame = (state == OnlineDefine.GameState.Preparing ||
                            state == OnlineDefine.GameState.Playing ||
                            state == OnlineDefine.GameState.RoundBreak);
                needsReconnectRecovery = !string.IsNullOrEmpty(lastRoomId);

                Debug.Log($"[SOCKET] State saved for reconnect - roomId: {lastRoomId}, wasInGame: {wasInGame}, state: {state}, needsRecovery: {needsReconnectRecovery}");
            }
            else
            {
                // Any other state, such as the lobby, or a missing OnlineGameManager clears the
                // snapshot so an old room is not restored.
                ClearReconnectState();
            }
        }
        else
        {
            ClearReconnectState();
        }
    }

    /// <summary>
    /// 재접속 상태 초기화
    /// </summary>
    public void ClearReconnectState()
    {
        // Public so the recovery caller can clear the snapshot once it has been used.
        // SaveStateForReconnect and a force_logout also call it.
        needsReconnectRecovery = false;
        lastRoomId = null;
        wasInGame = false;
        Debug.Log($"[SOCKET] Reconnect state cleared");
    }

    /// <summary>
    /// 재접속 복원 필요 여부 확인
    /// </summary>
    public bool NeedsReconnectRecovery => needsReconnectRecovery;

    /// <summary>
    /// 마지막 방 ID
    /// </summary>
    public string LastRoomId => lastRoomId;

    /// <summary>
    /// 게임 중이었는지 여부
    /// </summary>
    public bool WasInGame => wasInGame;

    // ─── 재접속 API ──────────────────────────────────────

    /// <summary>
    /// 게임 중 재접속 시도
    /// </summary>
    public void RejoinGame(string roomId, Action<bool, OnlineDefine.RejoinGameData, string> callback)
    {
        // A success reply may lack gameState. The callback then gets true with null data. Failure
        // defaults to "REJOIN_FAILED".
        Emit("rejoin_game", new Dictionary<string, object>
        {
            { "roomId", roomId }
        }, response =>
        {
            if (response != null && response.TryGetValue("success", out object s) && Convert.ToBoolean(s))
            {
                OnlineDefine.RejoinGameData rejoinData = null;
                if (response.TryGetValue("gameState", out object gameStateObj) && gameStateObj is Dictionary<string, object> gameStateDict)
                {
                    rejoinData = OnlineDefine.RejoinGameData.FromDictionary(gameStateDict);
                }
                Debug.Log($"[SOCKET] Rejoin game successful");
                callback?.Invoke(true, rejoinData, null);
            }
            else
            {
                string error = GetErrorMessage(response, "REJOIN_FAILED");
                Debug.Log($"[SOCKET] Rejoin game failed: {error}");
                callback?.Invoke(false, null, error);
            }
        });
    }

    /// <summary>
    /// 대기방 재접속 시도
    /// </summary>
    public void RejoinRoom(string roomId, Action<bool, OnlineDefine.RoomData, string> callback)
    {
        // A success reply may lack a room object, giving true with a null room. Failure defaults
        // to "REJOIN_FAILED".
        Emit("rejoin_room", new Dictionary<string, object>
        {
            { "roomId", roomId }
        }, response =>
        {
            if (response != null && response.TryGetValue("success", out object s) && Convert.ToBoolean(s))
            {
                OnlineDefine.RoomData roomData = null;
                if (response.TryGetValue("room", out object roomObj) && roomObj is Dictionary<string, object> roomDict)
                {
                    roomData = OnlineDefine.RoomData.FromDictionary(roomDict);
                }
                Debug.Log($"[SOCKET] Rejoin room successful");
                callback?.Invoke(true, roomData, null);
            }
            else
            {
                string error = GetErrorMessage(response, "REJOIN_FAILED");
                Debug.Log($"[SOCKET] Rejoin room failed: {error}");
                callback?.Invoke(false, null, error);
            }
        });
    }

    /// <summary>
    /// 포인트 및 플레이어 정보 갱신
    /// </summary>
    public void RefreshPlayerInfo(Action<bool> callback)
    {
        // Replaces the whole CurrentPlayer with the returned profile. A success reply without
        // playerInfo still reports true and leaves it unchanged.
        Emit("get_points", null, response =>
        {
            if (response != null && response.TryGetValue("success", out object s) && Convert.ToBoolean(s))
            {
                if (response.TryGetValue("playerInfo", out object playerInfoObj) && playerInfoObj is Dictionary<string, object> playerInfoDict)
                {
                    CurrentPlayer = OnlineDefine.PlayerProfile.FromDictionary(playerInfoDict);
                    Debug.Log($"[SOCKET] Player info refreshed: {CurrentPlayer.name}, {CurrentPlayer.points}P, {CurrentPlayer.wins}W/{CurrentPlayer.losses}L");
                }
                callback?.Invoke(true);
            }
            else
            {
                callback?.Invoke(false);
            }
        });
    }

    /// <summary>
    /// 랭킹 조회
    /// </summary>
    public void GetRanking(Action<bool, List<OnlineDefine.RankingPlayer>> callback)
    {
        // Entries that are not JSON objects are skipped. A success reply without a ranking list
        // gives an empty list, and a failure gives null.
        Emit("get_ranking", null, response =>
        {
            if (response != null && response.TryGetValue("success", out object s) && Convert.ToBoolean(s))
            {
                List<OnlineDefine.RankingPlayer> ranking = new List<OnlineDefine.RankingPlayer>();
                if (response.TryGetValue("ranking", out object rankingObj) && rankingObj is List<object> rankingList)
                {
                    foreach (var item in rankingList)
                    {
                        if (item is Dictionary<string, object> dict)
                        {
                            ranking.Add(OnlineDefine.RankingPlayer.FromDictionary(dict));
                        }
                    }
                }
                Debug.Log($"[SOCKET] Ranking received: {ranking.Count} players");
                callback?.Invoke(true, ranking);
            }
            else
            {
                Debug.LogError("[SOCKET] Failed to get ranking");
                callback?.Invoke(false, null);
            }
        });
    }

    #endregion
}
