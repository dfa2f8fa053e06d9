/*
 * Tracks the client's side of an online shooting match as one state machine driven by
 * SocketIOManager events. SetState moves it through connecting, lobby, room, preparing, playing,
 * round break and result states, and each real change clears bullets and raises OnStateChanged.
 * Server callbacks overwrite round settings, scores, player order and per-player shot lists, then
 * re-raise them as this class's own events for the UI. A reconnect path logs in, rejoins the last
 * room or game, and rebuilds local state from the server's snapshot. Coroutines count down the
 * round, send round-ready during breaks and delay the result page; ResetGameState stops all three.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using System.Collections;

/// <summary>
/// Main game state manager for online games.
/// Handles game flow, round management, and communication between UI and network.
/// </summary>
public class OnlineGameManager : MonoBehaviour
{
    // ========== Singleton ==========
    public static OnlineGameManager Instance { get; private set; }

    // ========== Target Reference (Page3) ==========
    [Header("Target Reference (Page3)")]
    [SerializeField] private GameObject Target0;
    [SerializeField] private Camera UICamera;

    // ========== Audio ==========
    [Header("Audio")]
    [SerializeField] private AudioClip roundStartSound;
    [SerializeField] private AudioClip gameOverSound;

    // ========== State Properties ==========
    public OnlineDefine.GameState CurrentState { get; private set; }
    public OnlineDefine.RoomData CurrentRoom { get; private set; }
    /// <summary>
    /// Falls back to 0 when there is no socket manager or no logged-in player, so IsHost and the
    /// roundShotCount lookup in RestoreGameState only match real ids after login.
    /// </summary>
    public int MyPlayerId => SocketIOManager.Instance?.CurrentPlayer?.id ?? 0;

    /// <summary>
    /// Reads hostId from CurrentRoom, which HandleHostChanged edits in place, so this flips as soon
    /// as the host changes without a new room object arriving.
    /// </summary>
    public bool IsHost => CurrentRoom != null && CurrentRoom.hostId == MyPlayerId;

    // ========== Game State ==========
    // Total rounds (synced from server via GamePreparingData)
    public int TotalRounds { get; private set; } = OnlineDefine.TOTAL_ROUNDS;
    /// <summary>
    /// Set from the server's round number on round start and on rejoin; HandleGamePreparing resets
    /// it to 0, and HandleTimeSync compares against it to drop syncs meant for another round.
    /// </summary>
    public int CurrentRound { get; private set; } = 0;
    /// <summary>
    /// Overwritten by game-preparing, round-start and rejoin data; CanShoot and HasCompletedRound
    /// both compare MyShotCount against it.
    /// </summary>
    public int ShotsPerRound { get; private set; } = OnlineDefine.SHOTS_PER_ROUND; // synced from server
    /// <summary>
    /// Changes only from server data (a confirmed shot number or the rejoin snapshot) or by a reset
    /// to 0, never by a local increment, so CanShoot keeps passing until a shot is confirmed.
    /// </summary>
    public int MyShotCount { get; private set; } = 0;
    /// <summary>
    /// Held in seconds; RoundTimerRoutine lowers it in whole-second steps and HandleTimeSync can
    /// snap it to the server's value.
    /// </summary>
    public float RoundTimeRemaining { get; private set; } = 0f;
    /// <summary>
    /// Stored in seconds because server round times arrive in milliseconds and are divided by 1000,
    /// e.g. 30000 becomes 30.
    /// </summary>
    public float RoundTotalTime { get; private set; } = OnlineDefine.ROUND_TIME; // synced from server

    // ========== Score State ==========
    public Dictionary<int, float> PlayerScores { get; private set; } = new Dictionary<int, float>();
    /// <summary>
    /// Order as sent by the server; mid-game disconnects remove entries and reconnects append them
    /// at the end, so positions can shift during a match. GetPlayerName and the name lookup in
    /// RestoreGameState search this list.
    /// </summary>
    public List<OnlineDefine.GamePlayer> PlayerOrder { get; private set; } = new List<OnlineDefine.GamePlayer>();
    /// <summary>
    /// Shot history per player id. HandleShotFired appends only to players that already have a
    /// list, so lists must first be created by HandleGamePreparing, RestoreGameState or
    /// HandleRoundEnded.
    /// </summary>
    private Dictionary<int, List<OnlineDefine.ShotData>> playerShots = new Dictionary<int, List<OnlineDefine.ShotData>>();

    // ========== Shooting State ==========
    public bool CanShoot => CurrentState == OnlineDefine.GameState.Playing && MyShotCount < ShotsPerRound;
    /// <summary>
    /// True once the confirmed count reaches the per-round limit, e.g. 3 of 3; unlike CanShoot it
    /// does not look at the state.
    /// </summary>
    public bool HasCompletedRound => MyShotCount >= ShotsPerRound;

    // ========== Round Transition State ==========
    public bool IsPreparing => CurrentState == OnlineDefine.GameState.Preparing;
    public float PreparationTime { get; private set; } = 0f;

    public string log = "";

    // ========== Round Break State ==========
    public bool IsRoundBreak => CurrentState == OnlineDefine.GameState.RoundBreak;
    /// <summary>
    /// Taken from round-break data; ResetGameState sets it back to 0.
    /// </summary>
    public int NextRound { get; private set; } = 0;
    /// <summary>
    /// Set in seconds from the round-break data, e.g. 10000 ms gives 10; ResetGameState zeroes it.
    /// </summary>
    public float BreakTimeRemaining { get; private set; } = 0f;

    // ========== Events ==========
    public event Action<OnlineDefine.GameState> OnStateChanged;
    public event Action<string> OnError;
    public event Action<OnlineDefine.RoomData> OnRoomUpdated;
    public event Action<string> OnStartGameFailed;
    public event Action<OnlineDefine.GamePreparingData> OnGamePreparingEvent;
    public event Action<OnlineDefine.RoundStartData> OnRoundStartedEvent;
    public event Action<OnlineDefine.ShotData> OnShotReceived;
    public event Action<OnlineDefine.RoundEndData> OnRoundEndedEvent;
    public event Action<OnlineDefine.RoundBreakData> OnRoundBreakEvent;
    public event Action<OnlineDefine.GameOverData> OnGameEnded;
    public event Action<float> OnRoundTimerUpdated;
    public event Action<int, int> OnMyShotCountUpdated; // current, total
    public event Action OnReturnToLobby;
    public event Action<OnlineDefine.RoomData> OnReturnToRoom;

    // ========== Disconnect/Reconnect Events ==========
    public event Action<int, string, int> OnPlayerDisconnectedDuringGame; // playerId, playerName, remainingPlayers
    public event Action<int, string, int> OnPlayerReconnected; // playerId, playerName, remainingPlayers
    public event Action<int, string, int> OnPlayerLeftPermanently; // playerId, playerName, remainingPlayers
    public event Action<string> OnGameTerminatedDueToDisconnect; // reason
    /// <summary>
    /// Passes playerId, playerName and emoteId from HandleEmoteReceived through unchanged.
    /// </summary>
    public event Action<int, string, int> OnEmoteReceived;
    /// <summary>
    /// Receives room log lines already wrapped in a rich-text color tag by ShowLogMsgToRoomPage.
    /// </summary>
    public event Action<string> OnLogUpdate;

    // ========== Coroutines ==========
    private Coroutine roundTimerCoroutine;
    /// <summary>
    /// Each timer handle is kept so its Stop method can cancel it before a new one starts, keeping
    /// at most one round timer and one break timer running.
    /// </summary>
    private Coroutine breakTimerCoroutine;
    private Coroutine delaySetPageCoroutine;
    /// <summary>
    /// One cached five-second realtime wait is reused by every DelaySetPage run, so the result page
    /// appears five unscaled seconds after game over.
    /// </summary>
    private WaitForSecondsRealtime wait = new WaitForSecondsRealtime(5);

    /// <summary>
    /// Keeps the first instance as the singleton and persists it across scene loads; a later copy
    /// destroys its whole GameObject and returns before touching Instance.
    /// </summary>
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Subscription happens only here, once; if SocketIOManager.Instance does not exist yet when
    /// Start runs, no socket events reach this manager.
    /// </summary>
    private void Start()
    {
        SubscribeToEvents();
    }

    /// <summary>
    /// Removes the handlers added in SubscribeToEvents so the socket manager keeps no delegates
    /// pointing at a destroyed object.
    /// </summary>
    private void OnDestroy()
    {
        UnsubscribeFromEvents();
    }

    #region Event Subscription

    /// <summary>
    /// Every handler added here needs a matching removal in UnsubscribeFromEvents; the two lists
    /// mirror each other one for one.
    /// </summary>
    private void SubscribeToEvents()
    {
        var socket = SocketIOManager.Instance;
        // With no socket manager it returns silently and nothing is subscribed.
        if (socket == null) return;

        // Connection events
        socket.OnConnected += HandleConnected;
        socket.OnDisconnected += HandleDisconnected;
        socket.OnError += HandleError;
        socket.OnReconnectFailed += HandleReconnectFailed;
        socket.OnConnectionFailed += HandleConnectionFailed;
        socket.OnServerShutdown += HandleServerShutdown;
        socket.OnForceLogout += HandleDuplicateUserKick;

        // Room events
        socket.OnRoomUpdated += HandleRoomUpdated;
        socket.OnPlayerJoined += HandlePlayerJoined;
        socket.OnPlayerLeft += HandlePlayerLeft;
        socket.OnPlayerReadyChanged += HandlePlayerReadyChanged;

        // Game events
        socket.OnGamePreparing += HandleGamePreparing;
        socket.OnRoundStarted += HandleRoundStarted;
        socket.OnShotFired += HandleShotFired;
        socket.OnRoundEnded += HandleRoundEnded;
        socket.OnRoundBreak += HandleRoundBreak;
        socket.OnGameOver += HandleGameOver;
        socket.OnTimeSync += HandleTimeSync;
        socket.OnReturnToLobby += HandleReturnToLobby;
        socket.OnReturnToRoom += HandleReturnToRoom;

        // Player disconnect/reconnect events
        socket.OnPlayerDisconnected += HandlePlayerDisconnected;
        socket.OnPlayerDisconnectedDuringGame += HandlePlayerDisconnectedDuringGame;
        socket.OnPlayerReconnected += HandlePlayerReconnected;
        socket.OnPlayerLeftPermanently += HandlePlayerLeftPermanently;
        socket.OnHostChanged += HandleHostChanged;
        socket.OnGameTerminatedDueToDisconnect += HandleGameTerminatedDueToDisconnect;
        socket.OnEmoteReceived += HandleEmoteReceived;
        socket.OnKickedFromRoom += HandleKickedFromRoom;
    }

    private void UnsubscribeFromEvents()
    {
        var socket = SocketIOManager.Instance;
        if (socket == null) return;

        // Connection events
        socket.OnConnected -= HandleConnected;
        socket.OnDisconnected -= HandleDisconnected;
        socket.OnError -= HandleError;
        socket.OnReconnectFailed -= HandleReconnectFailed;
        socket.OnConnectionFailed -= HandleConnectionFailed;
        socket.OnServerShutdown -= HandleServerShutdown;
        socket.OnForceLogout -= HandleDuplicateUserKick;

        // Room events
        socket.OnRoomUpdated -= HandleRoomUpdated;
        socket.OnPlayerJoined -= HandlePlayerJoined;
        socket.OnPlayerLeft -= HandlePlayerLeft;
        socket.OnPlayerReadyChanged -= HandlePlayerReadyChanged;

        // Game events
        socket.OnGamePreparing -= HandleGamePreparing;
        socket.OnRoundStarted -= HandleRoundStarted;
        socket.OnShotFired -= HandleShotFired;
        socket.OnRoundEnded -= HandleRoundEnded;
        socket.OnRoundBreak -= HandleRoundBreak;
        socket.OnGameOver -= HandleGameOver;
        socket.OnTimeSync -= HandleTimeSync;
        socket.OnReturnToLobby -= HandleReturnToLobby;
        socket.OnReturnToRoom -= HandleReturnToRoom;

        // Player disconnect/reconnect events
        socket.OnPlayerDisconnected -= HandlePlayerDisconnected;
        socket.OnPlayerDisconnectedDuringGame -= HandlePlayerDisconnectedDuringGame;
        socket.OnPlayerReconnected -= HandlePlayerReconnected;
        socket.OnPlayerLeftPermanently -= HandlePlayerLeftPermanently;
        socket.OnHostChanged -= HandleHostChanged;
        socket.OnGameTerminatedDueToDisconnect -= HandleGameTerminatedDueToDisconnect;
        socket.OnEmoteReceived -= HandleEmoteReceived;
        socket.OnKickedFromRoom -= HandleKickedFromRoom;
    }

    #endregion

    #region Connection Management

    /// <summary>
    /// Starts only from Disconnected, so repeated calls while connecting or connected do nothing.
    /// The Connecting state set here is left through the login result in HandleConnected or through
    /// a connection failure handler.
    /// </summary>
    public void ConnectToServer()
    {
        if (CurrentState != OnlineDefine.GameState.Disconnected) return;

        SetState(OnlineDefine.GameState.Connecting);
        SocketIOManager.Instance.Connect();
    }

    /// <summary>
    /// Runs on every successful connection and logs in with the saved nickname; reconnect recovery
    /// starts only from the success branch, after the player id is known.
    /// </summary>
    private void HandleConnected()
    {
        Debug.Log("[GAME] Connected to server");

        string nickname = OnlineDefine.GetSavedPlayerName();
        SocketIOManager.Instance.Login(nickname, (success, error) =>
        {
            if (success)
            {
                // 로그인 성공 후 재접속 회복 시도 (로그인 완료 후에만 가능 - playerId 필터링 필요)
                TryReconnectRecovery();
            }
            else
            {
                // Going back to Disconnected lets ConnectToServer be called again after a failed
                // login.
                OnError?.Invoke("Login failed: " + error);
                SetState(OnlineDefine.GameState.Disconnected);
            }
        });
    }

    // Inter - Server Reconnect
    private void TryReconnectRecovery()
    {
        // Every branch below ends with ClearReconnectState, so a later reconnect does not reuse
        // the old room id or in-game flag.
        var socket = SocketIOManager.Instance;

        // 재접속 상태 확인
        if (!socket.NeedsReconnectRecovery || string.IsNullOrEmpty(socket.LastRoomId))
        {
            // 재접속 불필요 - 바로 로비로
            socket.ClearReconnectState();
            SetState(OnlineDefine.GameState.Lobby);
            return;
        }

        // 재접속 시도
        string roomId = socket.LastRoomId;
        // Chooses RejoinGame or RejoinRoom; a room rejoin can still fall through to RejoinGame
        // when the server answers USE_REJOIN_GAME.
        bool wasInGame = socket.WasInGame;

        Debug.Log($"[GAME] Attempting reconnect recovery - roomId: {roomId}, wasInGame: {wasInGame}");

        if (wasInGame)
        {
            // 게임 중이었으면 RejoinGame 시도
            socket.RejoinGame(roomId, (success, gameData, error) =>
            {
                if (success && gameData != null)
                {
                    Debug.Log($"[GAME] Rejoin game successful - status: {gameData.status}, round: {gameData.round}");
                    socket.ClearReconnectState();

                    // 게임 상태 복원
                    RestoreGameState(gameData);
                }
                else
                {
                    Debug.Log($"[GAME] Rejoin game failed: {error} - falling back to lobby");
                    // RejoinGame 실패 시 로비로
                    socket.ClearReconnectState();
                    SetState(OnlineDefine.GameState.Lobby);
                }
            });
        }
        else
        {
            // 방에 있었으면 RejoinRoom 시도
            socket.RejoinRoom(roomId, (success, roomData, error) =>
            {
                if (success && roomData != null)
                {
                    Debug.Log($"[GAME] Rejoin room successful - room: {roomData.name}");
                    socket.ClearReconnectState();

                    // Same outcome as a normal join: the room is stored, the state becomes InRoom,
                    // and OnRoomUpdated informs the UI.
                    CurrentRoom = roomData;
                    SetState(OnlineDefine.GameState.InRoom);
                    OnRoomUpdated?.Invoke(roomData);
                }
                else if (error == "USE_REJOIN_GAME")
                {
                    // 방이 이미 게임으로 전환됨 - RejoinGame 시도
                    // (새로고침/재접속 시 게임 시작 직후 상태 변경에 대한 방어 코드)
                    Debug.Log("[GAME] Room became game - trying RejoinGame");
                    socket.RejoinGame(roomId, (gameSuccess, gameData, gameError) =>
                    {
                        if (gameSuccess && gameData != null)
                        {
                            Debug.Log($"[GAME] Rejoin game successful after USE_REJOIN_GAME - status: {gameData.status}");
                            socket.ClearReconnectState();
                            RestoreGameState(gameData);
                        }
                        else
                        {
                            Debug.Log($"[GAME] Rejoin game also failed: {gameError} - falling back to lobby");
                            socket.ClearReconnectState();
                            SetState(OnlineDefine.GameState.Lobby);
                        }
                    });
                }
                else
                {
                    Debug.Log($"[GAME] Rejoin room failed: {error} - falling back to lobby");
                    // RejoinRoom 실패 시 로비로
                    socket.ClearReconnectState();
                    SetState(OnlineDefine.GameState.Lobby);
                }
            });
        }
    }

    // 게임 상태 복원 (RejoinGame 성공 시)
    private void RestoreGameState(OnlineDefine.RejoinGameData gameData)
    {
        // 게임 데이터 복원
        PlayerOrder = gameData.playerOrder ?? new List<OnlineDefine.GamePlayer>();
        // A null score map becomes an empty one. PlayerOrder, set just above, must be in place
        // before the shot rebuild below, which takes player names from it.
        PlayerScores = gameData.scores ?? new Dictionary<int, float>();
        CurrentRound = gameData.round;
        TotalRounds = gameData.totalRounds;
        ShotsPerRound = gameData.shotsPerRound;

        // 내 라운드 샷 수 복원
        if (gameData.roundShotCount != null && gameData.roundShotCount.TryGetValue(MyPlayerId, out int shots))
        {
            // This relies on MyPlayerId being valid, which holds because recovery runs only after
            // login; a player missing from roundShotCount starts the round at 0 shots.
            MyShotCount = shots;
        }
        else
        {
            MyShotCount = 0;
        }

        // 플레이어별 샷 기록 복원
        playerShots.Clear();
        // playerShots was just cleared, so only players present in the snapshot get lists; any
        // other player's later shots update their score in HandleShotFired but are not recorded.
        if (gameData.shots != null)
        {
            foreach (var kvp in gameData.shots)
            {
                int playerId = kvp.Key;
                var shotRecords = kvp.Value;
                playerShots[playerId] = new List<OnlineDefine.ShotData>();

                foreach (var record in shotRecords)
                {
                    // Builds a full ShotData from each record; the name comes from PlayerOrder and
                    // is empty when the id is not found there.
                    var shotData = new OnlineDefine.ShotData
                    {
                        playerId = playerId,
                        playerName = GetPlayerNameFromOrder(playerId),
                        round = record.round,
                        shotNumber = record.shotNumber,
                        score = record.score,
                        bulletLocalX = record.bulletLocalX,
                        bulletLocalY = record.bulletLocalY,
                        timestamp = record.timestamp,
                        isTimeout = record.isTimeout
                    };
                    playerShots[playerId].Add(shotData);
                }
            }
            Debug.Log($"[GAME] Shot records restored for {playerShots.Count} players");
        }

        // 게임 상태에 따른 화면 전환
        if (gameData.status == "finished")
        {
            // 게임 종료 상태 - 결과 화면 표시
            Debug.Log("[GAME] Game already finished - showing results");
            // The state switches to GameResult at once, without the five-second delay
            // HandleGameOver uses.
            SetState(OnlineDefine.GameState.GameResult);

            // 결과 데이터가 있으면 이벤트 발생
            var gameOverData = new OnlineDefine.GameOverData
            {
                leaderboard = gameData.leaderboard ?? new List<OnlineDefine.LeaderboardEntry>(),
                pointChanges = gameData.pointChanges ?? new List<OnlineDefine.PointChangeData>(),
                isEarlyEnd = gameData.isEarlyEnd,
                earlyEndReason = gameData.earlyEndReason,
                countdown = 30f
            };

            // leaderboard 순서대로 순위 부여
            for (int i = 0; i < gameOverData.leaderboard.Count; i++)
            {
                // Placement follows list order alone: the first entry gets 1, the third gets 3.
                gameOverData.leaderboard[i].placement = i + 1;
            }

            OnGameEnded?.Invoke(gameOverData);
        }
        else
        {
            // Every status other than finished lands here; each case sets its state before any
            // follow-up call or timer that depends on it.
            switch (gameData.status)
            {
                case "preparing":
                    // Only the state changes here; the round settings come from the snapshot
                    // above, and OnGamePreparingEvent is not raised.
                    SetState(OnlineDefine.GameState.Preparing);

                    // Ready 상태를 서버에 다시 전송 (IN_PROGRESS 에서 ready 가 false 로 초기화되는걸 해결)
                    SocketIOManager.Instance.SendReadyToPlay((success) =>
                    {
                        Debug.Log($"[GAME] Rejoin ready to play sent: {success}");
                    });
                    break;

                case "playing":
                    // Playing is set before StartRoundTimer because RoundTimerRoutine loops only
                    // while the state is Playing. If the snapshot lacks roundTime or
                    // roundStartTime, no timer starts and RoundTimeRemaining keeps its previous
                    // value.
                    SetState(OnlineDefine.GameState.Playing);

                    // 남은 시간 계산 (라운드 시작 시각 기준)
                    if (gameData.roundTime > 0f && gameData.roundStartTime > 0L)
                    {
                        // Example: roundTime 30000 and a roundStartTime 12000 ms before now give
                        // remainingMs 18000, so RoundTimeRemaining is 18 and RoundTotalTime is 30.
                        // An overdue round clamps to 0, and the timer reports 0 at once. The
                        // result depends on the client clock agreeing with the server timestamp.
                        long elapsedMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - gameData.roundStartTime;
                        float remainingMs = gameData.roundTime - elapsedMs;
                        RoundTimeRemaining = Mathf.Max(0f, remainingMs / 1000f);
                        RoundTotalTime = gameData.roundTime / 1000f;
                        StartRoundTimer();
                        Debug.Log($"[GAME] Round timer restored - remaining: {RoundTimeRemaining:F1}s");
                    }

                    // Raised whether or not a timer was restored, so the UI shows the restored
                    // count, e.g. 2 of 3.
                    OnMyShotCountUpdated?.Invoke(MyShotCount, ShotsPerRound);
                    break;

                // No OnRoundBreakEvent fires and no break timer starts here; NextRound and
                // BreakTimeRemaining keep whatever values they already had.
                case "round_break":
                    // Round Break 상태로 전환 (OnRoundBreak 없이 재연결 시 처리)
                    SetState(OnlineDefine.GameState.RoundBreak);

                    // Round Ready 상태를 서버에 다시 전송
                    SocketIOManager.Instance.SendRoundReady((success) =>
                    {
                        Debug.Log($"[GAME] Rejoin round ready sent: {success}");
                    });
                    break;

                default:
                    // 알 수 없는 상태 - 기본적으로 Playing으로
                    SetState(OnlineDefine.GameState.Playing);
                    break;
            }

            Debug.Log($"[GAME] Game state restored - Round: {CurrentRound}, MyShotCount: {MyShotCount}, State: {CurrentState}");
        }
    }

    // playerId로 playerName 찾기 (PlayerOrder에서 검색)
    private string GetPlayerNameFromOrder(int playerId)
    {
        // Linear scan that returns the first matching name, or an empty string when the id is
        // absent.
        foreach (var p in PlayerOrder)
        {
            if (p.id == playerId) return p.name;
        }
        return "";
    }

    /// <summary>
    /// The state is set to Disconnected first; then match data is cleared and the timers and any
    /// pending result page are stopped. Unlike the failure handlers, this shows no dialog and
    /// changes no page.
    /// </summary>
    private void HandleDisconnected()
    {
        Debug.Log("[GAME] Disconnected from server");
        SetState(OnlineDefine.GameState.Disconnected);
        ResetGameState();
    }

    private void HandleError(string error)
    {
        Debug.LogError($"[GAME] Error: {error}");
        OnError?.Invoke(error);
    }

    /// <summary>
    /// Clears match data before switching state. When a dialog exists, the page change to PAGE1
    /// waits for its confirm callback; without one it happens immediately.
    /// </summary>
    private void HandleReconnectFailed(SocketIOManager.ConnectionErrorType errorType)
    {
        Debug.Log($"[GAME] Reconnect failed: {errorType}");
        ResetGameState();
        SetState(OnlineDefine.GameState.Disconnected);

        // 연결 오류 다이얼로그 표시 - 확인 버튼 누르면 메인화면으로
        if (ConnectionErrorDialog.Instance != null)
        {
            ConnectionErrorDialog.Instance.Show(errorType, false, () =>
            {
                Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE1;
            });
        }
        else
        {
            // 다이얼로그 없으면 바로 메인화면으로
            Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE1;
        }
    }

    /// <summary>
    /// Unlike the reconnect and shutdown handlers, this keeps match data, and with no dialog it
    /// changes no page. The confirm callback skips the page switch if PAGE1 is already the current
    /// page.
    /// </summary>
    private void HandleConnectionFailed(SocketIOManager.ConnectionErrorType errorType)
    {
        Debug.Log($"[GAME] Initial connection failed: {errorType}");
        SetState(OnlineDefine.GameState.Disconnected);

        // Hide loading indicator
        if (Game_Mgr.Instance?.onlineLobbyUI != null)
        {
            Game_Mgr.Instance.onlineLobbyUI.HideLoading();
            Game_Mgr.Instance.onlineLobbyUI.gameObject.SetActive(false);
        }

        // 연결 오류 다이얼로그 표시 - 확인 버튼 누르면 메인화면으로
        if (ConnectionErrorDialog.Instance != null)
        {
            ConnectionErrorDialog.Instance.Show(errorType, true, () =>
            {
                if (Define.eNowGameState != Define.GAMESTATE.GAMESTATE_PAGE1)
                {
                    Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE1;
                }
            });
        }
    }

    /// <summary>
    /// Follows the same reset, Disconnected, then dialog-or-immediate PAGE1 pattern as
    /// HandleReconnectFailed, showing the server's message after the lobby UI is hidden.
    /// </summary>
    private void HandleServerShutdown(string message)
    {
        Debug.Log($"[GAME] Server shutdown: {message}");
        ResetGameState();
        SetState(OnlineDefine.GameState.Disconnected);

        // 로딩바 숨기기
        if (Game_Mgr.Instance?.onlineLobbyUI != null)
        {
            Game_Mgr.Instance.onlineLobbyUI.HideLoading();
        }

        if (Game_Mgr.Instance?.onlineLobbyUI != null)
        {
            Game_Mgr.Instance.onlineLobbyUI.gameObject.SetActive(false);
        }
        // 서버 점검 다이얼로그 표시 - 확인 버튼 누르면 메인화면으로
        if (ConnectionErrorDialog.Instance != null)
        {
            ConnectionErrorDialog.Instance.Show("Server Maintenance", message, Loc.Get("common.confirm"), () =>
            {
                Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE1;
            });
        }
        else
        {
            // 다이얼로그 없으면 바로 메인화면으로
            Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE1;
        }
    }

    /// <summary>
    /// Disconnects the socket and hides the lobby UI and its keyboard. It then requests PAGE1
    /// straight away even when a dialog is shown, so the dialog's callback sets the same page
    /// again. Finally matchmaking is stopped; CurrentState is not changed here.
    /// </summary>
    private void HandleDuplicateUserKick(string message)
    {
        Debug.Log($"[GAME] Duplicate Connect Detect: {message}");
        
        // ⭐ 서버 연결 완전 종료
        if (SocketIOManager.Instance != null)
        {
            SocketIOManager.Instance.Disconnect();
        }
        if (Game_Mgr.Instance?.onlineLobbyUI != null)
        {
            Game_Mgr.Instance.onlineLobbyUI.HideLoading();
            Game_Mgr.Instance.onlineLobbyUI.gameObject.SetActive(false);
            Game_Mgr.Instance.onlineLobbyUI.KeyboardFalse();
        }

        // 중복 접속 다이얼로그 표시 - 확인 버튼 누르면 메인화면으로
        if (ConnectionErrorDialog.Instance != null)
        {
            ConnectionErrorDialog.Instance.Show("User Connect Error!", Loc.Get("error.DuplicateConnect"), Loc.Get("common.confirm"), () =>
            {
                Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE1;
            });
        }

        Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE1;
        Game_Mgr.Instance.SlideMenu.StopMatchMaking();
    }

    #endregion

    #region Room Actions

    /// <summary>
    /// Allowed only from Lobby. On success the server's room becomes CurrentRoom, the state moves
    /// to InRoom and OnRoomUpdated fires; on failure only OnError is raised and the state stays
    /// Lobby.
    /// </summary>
    public void CreateRoom(string roomName, int maxPlayers, string password = null)
    {
        if (CurrentState != OnlineDefine.GameState.Lobby)
        {
            OnError?.Invoke("Must be in lobby to create room");
            return;
        }

        SocketIOManager.Instance.CreateRoom(roomName, maxPlayers, password, (success, room, error) =>
        {
            if (success)
            {
                CurrentRoom = room;
                SetState(OnlineDefine.GameState.InRoom);
                OnRoomUpdated?.Invoke(room);
            }
            else
            {
                OnError?.Invoke("Failed to create room: " + error);
            }
        });
    }

    /// <summary>
    /// Same flow as CreateRoom. WRONG_PASSWORD, INSUFFICIENT_POINTS and the in-progress message map
    /// to localized texts; any other error is shown raw behind a prefix.
    /// </summary>
    public void JoinRoom(string roomId, string password = null)
    {
        if (CurrentState != OnlineDefine.GameState.Lobby)
        {
            OnError?.Invoke("Must be in lobby to join room");
            return;
        }

        SocketIOManager.Instance.JoinRoom(roomId, password, (success, room, error) =>
        {
            if (success)
            {
                CurrentRoom = room;
                SetState(OnlineDefine.GameState.InRoom);
                OnRoomUpdated?.Invoke(room);
            }
            else
            {
                if (error == "WRONG_PASSWORD") OnError?.Invoke(Loc.Get("error.wrong_password"));
                else if (error == "INSUFFICIENT_POINTS") OnError?.Invoke(Loc.Get("error.not_enough_points"));
                else if (error == "Game already in progress") OnError?.Invoke(Loc.Get("error.game_in_progress"));
                else
                {
                    OnError?.Invoke("Failed to join room: " + error);
                }
            }
        });
    }

    /// <summary>
    /// Works only in InRoom. The callback does not check the success flag: the room is dropped and
    /// the state returns to Lobby either way. Unlike LeaveToLobby, this neither resets match data
    /// nor raises OnReturnToLobby.
    /// </summary>
    public void LeaveRoom()
    {
        if (CurrentState != OnlineDefine.GameState.InRoom) return;

        SocketIOManager.Instance.LeaveRoom((success) =>
        {
            CurrentRoom = null;
            SetState(OnlineDefine.GameState.Lobby);
        });
    }

    /// <summary>
    /// Works only in InRoom; nothing local changes here, and a failed request only raises OnError.
    /// </summary>
    public void SetReady(bool isReady)
    {
        if (CurrentState != OnlineDefine.GameState.InRoom) return;

        SocketIOManager.Instance.SetReady(isReady, (success) =>
        {
            if (!success)
            {
                OnError?.Invoke("Failed to set ready state");
            }
        });
    }

    /// <summary>
    /// Checks host and readiness locally before asking the server, and the server's NOT_ALL_READY
    /// answer maps to the same text. The success callback does nothing; the game advances only when
    /// HandleGamePreparing runs.
    /// </summary>
    public void StartGame()
    {
        if (CurrentState != OnlineDefine.GameState.InRoom || !IsHost)
        {
            OnError?.Invoke("Only host can start the game");
            return;
        }

        if(AreAllPlayersReady() == false)
        {
            OnStartGameFailed?.Invoke("모든 플레이어가 준비 완료 상태여야 \n게임을 시작할 수 있습니다.");
            return;
        }

        SocketIOManager.Instance.StartGame((success, error) =>
        {
            if (!success)
            {
                if (error == "NOT_ALL_READY") OnStartGameFailed?.Invoke("모든 플레이어가 준비 완료 상태여야 \n게임을 시작할 수 있습니다.");
                else OnError?.Invoke("Failed to start game: " + error);
            }
        });
    }

    /// <summary>
    /// The host is skipped, so a room holding only the host, or an empty player list, counts as
    /// ready; a missing room or player list returns false.
    /// </summary>
    public bool AreAllPlayersReady()
    {
        if (CurrentRoom == null || CurrentRoom.players == null)
            return false;

        foreach (var player in CurrentRoom.players)
        {
            // Host는 제외, 나머지는 모두 Ready여야 함
            if (!player.isHost && !player.isReady)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Same check without the host exemption, so the host must be ready as well.
    /// </summary>
    public bool AreAllPlayersReady_WithHost()
    {
        if (CurrentRoom == null || CurrentRoom.players == null)
            return false;

        foreach (var player in CurrentRoom.players)
        {
            if (!player.isReady) return false;                
        }
        return true;
    }

    /// <summary>
    /// Replaces the room with the server's copy, so any in-place edits such as those from
    /// HandleHostChanged are superseded.
    /// </summary>
    private void HandleRoomUpdated(OnlineDefine.RoomData room)
    {
        CurrentRoom = room;
        OnRoomUpdated?.Invoke(room);
    }

    /// <summary>
    /// Join, leave and ready changes only produce colored log lines; room contents are refreshed
    /// separately through HandleRoomUpdated.
    /// </summary>
    private void HandlePlayerJoined(OnlineDefine.RoomPlayer player)
    {
        Debug.Log("[GAME] Player joined: " + player.name);

        string color = "white";

        ShowLogMsgToRoomPage(Loc.Get("lobby.roomLogJoin", new object[] { player.name }), color);
    }

    private void HandlePlayerLeft(string playerName)
    {
        Debug.Log("[GAME] Player left: " + playerName);

        string color = "red";

        ShowLogMsgToRoomPage(Loc.Get("lobby.roomLogLeft", new object[] { playerName }), color);
    }

    private void HandlePlayerReadyChanged(string playerName, bool isReady)
    {
        Debug.Log($"[GAME] Player {playerName} ready: {isReady}");

        if(isReady)
        {
            ShowLogMsgToRoomPage(Loc.Get("lobby.roomLogReady", new object[] { playerName }), "green");
        }
        else
        {
            ShowLogMsgToRoomPage(Loc.Get("lobby.roomLogNotReady", new object[] { playerName }), "yellow");
        }
    }

    #endregion

    #region Game Actions

    /// <summary>
    /// PlayerOrder and PlayerScores take the server's objects directly. Each listed player then
    /// gets an empty shot list and a 0 score if the server omitted one, e.g. scores {1: 5} with
    /// players 1 and 2 becomes {1: 5, 2: 0}.
    /// </summary>
    private void HandleGamePreparing(OnlineDefine.GamePreparingData data)
    {
        Debug.Log($"[GAME] Game preparing! {data.totalRounds} rounds, {data.shotsPerRound} shots/round");

        TotalRounds = data.totalRounds;
        ShotsPerRound = data.shotsPerRound;
        RoundTotalTime = data.roundTime / 1000f;
        PlayerOrder = data.playerOrder;
        PlayerScores = data.scores;
        playerShots.Clear();

        foreach (var player in data.playerOrder)
        {
            playerShots[player.id] = new List<OnlineDefine.ShotData>();
            if (!PlayerScores.ContainsKey(player.id))
            {
                PlayerScores[player.id] = 0f;
            }
        }

        // Round 리셋 (라운드 간 리셋 지점)
        CurrentRound = 0;
        MyShotCount = 0;

        SetState(OnlineDefine.GameState.Preparing);
        PlaySound(roundStartSound);
        // Raised after the state change, so listeners see Preparing while they handle the data.
        OnGamePreparingEvent?.Invoke(data);
    }
    /// <summary>
    /// Starts each round from the server's values: shots reset to 0, the remaining time is set to
    /// the full round time (e.g. 45000 ms gives 45 s), and scores are replaced.
    /// </summary>
    private void HandleRoundStarted(OnlineDefine.RoundStartData data)
    {
        Debug.Log($"[GAME] Round {data.round} started! Time: {data.roundTime}ms");

        CurrentRound = data.round;
        TotalRounds = data.totalRounds;
        ShotsPerRound = data.shotsPerRound;
        RoundTotalTime = data.roundTime / 1000f;
        RoundTimeRemaining = RoundTotalTime;
        MyShotCount = 0;
        PlayerScores = data.scores;

        // Playing must be set before StartRoundTimer, since RoundTimerRoutine exits at once in any
        // other state.
        SetState(OnlineDefine.GameState.Playing);
        StartRoundTimer();

        OnRoundStartedEvent?.Invoke(data);
        // Lets the UI reset its counter to 0 of ShotsPerRound for the new round.
        OnMyShotCountUpdated?.Invoke(MyShotCount, ShotsPerRound);
    }

    /// <summary>
    /// The stored score is the shot's running totalScore, not the single-shot score, so the latest
    /// shot sets the player's total even when no shot list exists for them.
    /// </summary>
    private void HandleShotFired(OnlineDefine.ShotData shot)
    {
        Debug.Log($"[GAME] Shot fired by {shot.playerName}: R{shot.round} Shot{shot.shotNumber} = {shot.score} (Total: {shot.totalScore})");

        // Record shot
        if (playerShots.TryGetValue(shot.playerId, out var shots))
        {
            shots.Add(shot);
        }

        // Update player score
        PlayerScores[shot.playerId] = shot.totalScore;

        OnShotReceived?.Invoke(shot);
    }

    /// <summary>
    /// Only timeout records are added here, as zero-score entries at position zero; regular shots
    /// are left to HandleShotFired. The round timer stops first so it cannot report after the round
    /// is over.
    /// </summary>
    private void HandleRoundEnded(OnlineDefine.RoundEndData data)
    {
        Debug.Log($"[GAME] Round {data.round} ended");

        // Stop timer before updating state
        StopRoundTimer();

        // Scores are replaced with the round-end totals before the shot records are merged.
        PlayerScores = data.scores;

        // Record timeout shots
        foreach (var kvp in data.shots)
        {
            int playerId = kvp.Key;
            var shotRecords = kvp.Value;

            if (!playerShots.ContainsKey(playerId))
            {
                playerShots[playerId] = new List<OnlineDefine.ShotData>();
            }

            foreach (var record in shotRecords)
            {
                if (record.isTimeout)
                {
                    var timeoutShot = new OnlineDefine.ShotData
                    {
                        playerId = playerId,
                        round = record.round,
                        shotNumber = record.shotNumber,
                        score = 0f,
                        bulletLocalX = 0f,
                        bulletLocalY = 0f,
                        isTimeout = true
                    };

                    // Check if already recorded
                    bool exists = false;
                    foreach (var s in playerShots[playerId])
                    {
                        // Matches on round and shot number, so a timeout already present, for
                        // example from a rejoin snapshot, is not added twice.
                        if (s.round == record.round && s.shotNumber == record.shotNumber)
                        {
                            exists = true;
                            break;
                        }
                    }

                    if (!exists)
                    {
                        playerShots[playerId].Add(timeoutShot);
                    }
                }
            }
        }

        OnRoundEndedEvent?.Invoke(data);
    }

    /// <summary>
    /// Converts the break time from milliseconds and switches to RoundBreak before starting the
    /// break timer and raising the event.
    /// </summary>
    private void HandleRoundBreak(OnlineDefine.RoundBreakData data)
    {
        Debug.Log($"[GAME] Round break - Next round: {data.nextRound}, Break time: {data.breakTime}ms");

        NextRound = data.nextRound;
        BreakTimeRemaining = data.breakTime / 1000f;
        PlayerScores = data.scores;

        SetState(OnlineDefine.GameState.RoundBreak);
        StartBreakTimer();

        OnRoundBreakEvent?.Invoke(data);
    }

    /// <summary>
    /// Example: local 18.0 s against server 16500 ms (16.5 s) is a 1.5 s gap, so the value snaps to
    /// 16.5; against 17400 ms the gap is 0.6 and the local value is kept. The running timer keeps
    /// ticking from whichever value stands.
    /// </summary>
    private void HandleTimeSync(int round, float remainingTimeMs)
    {
        // Only sync if round matches and we're in Playing state
        if (CurrentRound != round || CurrentState != OnlineDefine.GameState.Playing)
        {
            Debug.Log($"[GAME] Time sync ignored - round mismatch or not playing (current: {CurrentRound}, received: {round}, state: {CurrentState})");
            return;
        }

        float serverTimeRemaining = remainingTimeMs / 1000f;
        float timeDiff = Mathf.Abs(RoundTimeRemaining - serverTimeRemaining);

        // Only correct if difference is significant (> 1 second)
        if (timeDiff > 1f)
        {
            Debug.Log($"[GAME] Time sync: {RoundTimeRemaining:F1}s -> {serverTimeRemaining:F1}s (diff: {timeDiff:F1}s)");
            RoundTimeRemaining = serverTimeRemaining;
            OnRoundTimerUpdated?.Invoke(RoundTimeRemaining);
        }
        else
        {
            Debug.Log($"[GAME] Time sync: diff {timeDiff:F1}s - within tolerance, no adjustment");
        }
    }

    /// <summary>
    /// The timers stop at once, but the state change and OnGameEnded wait five realtime seconds in
    /// DelaySetPage.
    /// </summary>
    private void HandleGameOver(OnlineDefine.GameOverData gameOverData)
    {
        Debug.Log($"[GAME] Game over! EarlyEnd: {gameOverData.isEarlyEnd}, Reason: {gameOverData.earlyEndReason}");

        PlaySound(gameOverSound);
        StopRoundTimer();
        StopBreakTimer();

        delaySetPageCoroutine = StartCoroutine(DelaySetPage(gameOverData));
    }

    /// <summary>
    /// Kept in a field so ResetGameState stops it; a reset during the wait (lobby, room, kick or
    /// disconnect) is not overridden by GameResult.
    /// </summary>
    IEnumerator DelaySetPage(OnlineDefine.GameOverData gameOverData)
    {
        yield return wait;
        SetState(OnlineDefine.GameState.GameResult);
        OnGameEnded?.Invoke(gameOverData);
    }

    /// <summary>
    /// Reset happens before the state change, so listeners of OnStateChanged and OnReturnToLobby
    /// see no room and no scores.
    /// </summary>
    private void HandleReturnToLobby()
    {
        Debug.Log("[GAME] Returning to lobby");
        ResetGameState();
        SetState(OnlineDefine.GameState.Lobby);
        OnReturnToLobby?.Invoke();
    }

    /// <summary>
    /// When already InRoom, this only refreshes the room, and only for non-null data. Otherwise it
    /// resets match data and then stores the room; that order matters because ResetGameState clears
    /// CurrentRoom.
    /// </summary>
    private void HandleReturnToRoom(OnlineDefine.RoomData room)
    {
        if (CurrentState == OnlineDefine.GameState.InRoom)
        {
            if (room != null)
            {
                Debug.Log($"[GAME] Already in room, updating room data: {room.name}");
                CurrentRoom = room;
                OnReturnToRoom?.Invoke(room);
            }
            return;
        }
        Debug.Log($"[GAME] Returning to room: {room.name}");
        ResetGameState();
        CurrentRoom = room;
        SetState(OnlineDefine.GameState.InRoom);
        OnReturnToRoom?.Invoke(room);
    }

    /// <summary>
    /// Reported through OnError as a notice; PlayerOrder and the state are left unchanged.
    /// </summary>
    private void HandlePlayerDisconnected(int playerId, string playerName)
    {
        Debug.Log($"[GAME] Player disconnected: {playerName} ({playerId})");

        // Just show notification, game continues
        OnError?.Invoke($"{playerName} disconnected");
    }

    /// <summary>
    /// Removes the player from PlayerOrder at once, even during a grace period; the grace values
    /// are only logged. HandlePlayerReconnected adds the player back.
    /// </summary>
    private void HandlePlayerDisconnectedDuringGame(int playerId, string playerName, int remainingPlayers, int gracePeriod, bool isGracePeriod)
    {
        Debug.Log($"[GAME] Player disconnected during game: {playerName} ({playerId}), remaining: {remainingPlayers}, grace: {isGracePeriod}");

        PlayerOrder.RemoveAll(p => p.id == playerId);
        OnPlayerDisconnectedDuringGame?.Invoke(playerId, playerName, remainingPlayers);
    }

    private void HandlePlayerReconnected(int playerId, string playerName, int remainingPlayers)
    {
        Debug.Log($"[GAME] Player reconnected: {playerName} ({playerId}), total players: {remainingPlayers}");

        // Re-add to player order if not present
        if (!PlayerOrder.Exists(p => p.id == playerId))
        {
            // Re-added at the end with only id and name, so the player now appears last in
            // PlayerOrder; scores and shot lists are untouched.
            PlayerOrder.Add(new OnlineDefine.GamePlayer { id = playerId, name = playerName });
        }

        OnPlayerReconnected?.Invoke(playerId, playerName, remainingPlayers);
    }

    /// <summary>
    /// Same removal as a mid-game disconnect, but with no matching re-add path.
    /// </summary>
    private void HandlePlayerLeftPermanently(int playerId, string playerName, int remainingPlayers)
    {
        Debug.Log($"[GAME] Player left permanently: {playerName} ({playerId}), remaining: {remainingPlayers}");

        PlayerOrder.RemoveAll(p => p.id == playerId);
        OnPlayerLeftPermanently?.Invoke(playerId, playerName, remainingPlayers);
    }

    /// <summary>
    /// Edits CurrentRoom in place: hostId, hostName and every player's isHost flag are updated,
    /// then OnRoomUpdated is raised with the same object. Nothing happens when there is no room.
    /// </summary>
    private void HandleHostChanged(int newHostId, int oldHostId, string newHostName)
    {
        Debug.Log($"[GAME] Host changed: {oldHostId} -> {newHostId} ({newHostName})");

        if (CurrentRoom != null)
        {
            CurrentRoom.hostId = newHostId;
            CurrentRoom.hostName = newHostName;

            // Update player isHost flags
            if (CurrentRoom.players != null)
            {
                foreach (var player in CurrentRoom.players)
                {
                    player.isHost = (player.id == newHostId);
                }
            }

            OnRoomUpdated?.Invoke(CurrentRoom);
        }
    }

    /// <summary>
    /// Stops both timers but leaves the state and match data unchanged.
    /// </summary>
    private void HandleGameTerminatedDueToDisconnect(string reason)
    {
        Debug.Log($"[GAME] Game terminated due to disconnect: {reason}");

        StopRoundTimer();
        StopBreakTimer();

        OnGameTerminatedDueToDisconnect?.Invoke(reason);
    }

    /// <summary>
    /// The client supplies the score and bullet position. MyShotCount changes only when the server
    /// confirms, taking the server's shotNumber; e.g. a confirmed 2 sets it to 2 and reports 2 of
    /// ShotsPerRound. Calls made before the first reply still pass CanShoot, and a failure is only
    /// logged.
    /// </summary>
    public void FireShotWithScore(float score, float bulletLocalX, float bulletLocalY)
    {
        if (!CanShoot)
        {
            Debug.Log("[GAME] Cannot shoot right now");
            return;
        }

        Debug.Log($"[GAME] Sending shot: score={score:F1}, bulletLocal({bulletLocalX:F1}, {bulletLocalY:F1}), shot {MyShotCount + 1}/{ShotsPerRound}");

        SocketIOManager.Instance.SubmitShot(score, bulletLocalX, bulletLocalY, (success, serverScore, shotNumber, error) =>
        {
            if (success)
            {
                Debug.Log($"[GAME] Shot confirmed by server: {serverScore}, shotNumber: {shotNumber}");
                MyShotCount = shotNumber; // 서버 shotNumber 사용 (서버가 정확한 라운드를 결정: background 타이머 복귀 후에도 정확)
                OnMyShotCountUpdated?.Invoke(MyShotCount, ShotsPerRound);
            }
            else
            {
                Debug.LogError("[GAME] Shot submission failed: " + error);
            }
        });
    }

    #endregion

    #region Timer Methods

    /// <summary>
    /// Stopping first keeps a single round timer running even when a round starts or a rejoin
    /// restores while one is active.
    /// </summary>
    private void StartRoundTimer()
    {
        StopRoundTimer();
        roundTimerCoroutine = StartCoroutine(RoundTimerRoutine());
    }

    private void StopRoundTimer()
    {
        if (roundTimerCoroutine != null)
        {
            StopCoroutine(roundTimerCoroutine);
            roundTimerCoroutine = null;
        }
    }

    /// <summary>
    /// Counts in whole realtime seconds, so Time.timeScale does not slow it. Example: 3.5 s reports
    /// 3.5, 2.5, 1.5, 0.5, then drops to -0.5, which is clamped to 0 and reported once more.
    /// Leaving Playing ends the loop, and the final report happens only if time has also run out.
    /// </summary>
    private IEnumerator RoundTimerRoutine()
    {
        while (RoundTimeRemaining > 0 && CurrentState == OnlineDefine.GameState.Playing)
        {
            OnRoundTimerUpdated?.Invoke(RoundTimeRemaining);
            yield return new WaitForSecondsRealtime(1f);
            RoundTimeRemaining -= 1f;
        }

        if (RoundTimeRemaining <= 0)
        {
            RoundTimeRemaining = 0;
            OnRoundTimerUpdated?.Invoke(0);
            Debug.Log("[GAME] Round time expired!");
        }
    }

    /// <summary>
    /// Same stop-then-start rule as the round timer, so a new break replaces any pending one.
    /// </summary>
    private void StartBreakTimer()
    {
        StopBreakTimer();
        breakTimerCoroutine = StartCoroutine(BreakTimerRoutine());
    }

    private void StopBreakTimer()
    {
        if (breakTimerCoroutine != null)
        {
            StopCoroutine(breakTimerCoroutine);
            breakTimerCoroutine = null;
        }
    }

    /// <summary>
    /// Waits one second of scaled game time, unlike the realtime round timer, then sends
    /// round-ready to the server once; BreakTimeRemaining is not changed.
    /// </summary>
    private IEnumerator BreakTimerRoutine()
    {
        yield return new WaitForSeconds(1f);
        SocketIOManager.Instance.SendRoundReady((success) =>
        {
            if (success)
            {
                Debug.Log("[GAME] Round ready sent");
            }
            else
            {
                Debug.LogWarning("[GAME] Failed to send round ready");
            }
        });
    }

    #endregion

    #region Sound

    /// <summary>
    /// Plays a one-shot clip at the main camera's position; a null clip, or no camera tagged
    /// MainCamera, means no sound.
    /// </summary>
    private void PlaySound(AudioClip clip)
    {
        if (clip == null) return;
         
        if (Camera.main != null)
        {
            AudioSource.PlayClipAtPoint(clip, Camera.main.transform.position);
        }
    }

    #endregion

    #region State Management

    /// <summary>
    /// Setting the current state again is ignored, so bullets are cleared and OnStateChanged fires
    /// only on a real change. CurrentState is updated before the event, so listeners reading it see
    /// the new value.
    /// </summary>
    private void SetState(OnlineDefine.GameState newState)
    {
        if (CurrentState == newState) return;

        Define.ClearBullet();
        Debug.Log($"[GAME] State: {CurrentState} -> {newState}");
        CurrentState = newState;
        OnStateChanged?.Invoke(newState);
    }

    /// <summary>
    /// Clears match data and stops all three coroutines but leaves CurrentState, TotalRounds,
    /// ShotsPerRound and RoundTotalTime alone; callers set the state afterwards. Collections are
    /// cleared in place, so a list or dictionary that came from a server event and was assigned
    /// here is emptied too.
    /// </summary>
    private void ResetGameState()
    {
        CurrentRoom = null;
        CurrentRound = 0;
        MyShotCount = 0;
        RoundTimeRemaining = 0f;
        NextRound = 0;
        BreakTimeRemaining = 0f;
        PlayerScores.Clear();
        PlayerOrder.Clear();
        playerShots.Clear();
        StopRoundTimer();
        StopBreakTimer();
        if (delaySetPageCoroutine != null) StopCoroutine(delaySetPageCoroutine);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Returns a new list, so callers can add or remove entries without changing the stored
    /// history; an unknown id yields an empty list, not null.
    /// </summary>
    public List<OnlineDefine.ShotData> GetPlayerShots(int playerId)
    {
        if (playerShots.TryGetValue(playerId, out var shots))
        {
            return new List<OnlineDefine.ShotData>(shots);
        }
        return new List<OnlineDefine.ShotData>();
    }

    /// <summary>
    /// Unknown ids score 0.
    /// </summary>
    public float GetPlayerScore(int playerId)
    {
        if (PlayerScores.TryGetValue(playerId, out float score))
        {
            return score;
        }
        return 0f;
    }

    /// <summary>
    /// Returns an empty string when the id is not in PlayerOrder, for example after the player
    /// disconnected mid-game.
    /// </summary>
    public string GetPlayerName(int playerId)
    {
        foreach (var player in PlayerOrder)
        {
            if (player.id == playerId)
            {
                return player.name;
            }
        }
        return "";
    }

    /// <summary>
    /// 초기 Room 데이터 설정 (In - Server 연결 성공 후 방 정보만 있을 때)
    /// </summary>
    public void SetCurrentRoom(OnlineDefine.RoomData room)
    {
        if (room == null)
        {
            Debug.LogWarning("[GAME] SetCurrentRoom: room is null");
            return;
        }

        Debug.Log($"[GAME] SetCurrentRoom: {room.name}");
        // Same room, state and event sequence as a successful join, but without the Lobby-state
        // check.
        CurrentRoom = room;
        SetState(OnlineDefine.GameState.InRoom);
        OnRoomUpdated?.Invoke(room);
    }

    /// <summary>
    /// Request to return to the room from game result
    /// </summary>
    public void RequestReturnToRoom()
    {
        // On success, match data is reset before the new room is stored. INSUFFICIENT_POINTS sends
        // the client to Lobby and raises a localized error instead; other errors change nothing.
        if (CurrentState != OnlineDefine.GameState.GameResult)
        {
            Debug.LogWarning("[GAME] Can only return to room from GameResult state");
            return;
        }

        SocketIOManager.Instance.RequestReturnToRoom((success, room, error) =>
        {
            if (success)
            {
                Debug.Log("[GAME] Return to room success");
                ResetGameState();
                CurrentRoom = room;
                SetState(OnlineDefine.GameState.InRoom);
                OnReturnToRoom?.Invoke(room);
            }
            else
            {
                if (error == "INSUFFICIENT_POINTS")
                {
                    Debug.Log("[GAME] Insufficient points, returning to lobby");
                    ResetGameState();
                    SetState(OnlineDefine.GameState.Lobby);
                    OnReturnToLobby?.Invoke();
                    OnError?.Invoke(Loc.Get("error.not_enough_points"));
                }
                else
                {
                    OnError?.Invoke("Failed to return to room");
                }
            }
        });
    }

    /// <summary>
    /// Leave the room and go back to lobby
    /// </summary>
    public void LeaveToLobby()
    {
        // There is no state check, and the callback ignores the success flag, so this always ends
        // in Lobby with match data cleared and OnReturnToLobby raised.
        SocketIOManager.Instance.LeaveRoom((success) =>
        {
            ResetGameState();
            SetState(OnlineDefine.GameState.Lobby);
            OnReturnToLobby?.Invoke();
        });
    }

    /// <summary>
    /// Wraps the message in a rich-text color tag named by color, e.g. green, so the room page can
    /// tint each line.
    /// </summary>
    void ShowLogMsgToRoomPage(string msg, string color = "white")
    {
        msg = "<color=" + color + ">" + msg + "</color>";
        OnLogUpdate?.Invoke(msg);
    }

    private void HandleEmoteReceived(int playerId, string playerName, int emoteId)
    {
        Debug.Log($"[GAME] Emote received: {playerName} sent emote {emoteId}");
        OnEmoteReceived?.Invoke(playerId, playerName, emoteId);
    }

    public void SendEmote(int emoteId)
    {
        // Emotes are allowed only in Preparing, Playing and RoundBreak; the null-conditional call
        // makes this a silent no-op when there is no socket manager.
        if (CurrentState != OnlineDefine.GameState.Playing &&
            CurrentState != OnlineDefine.GameState.RoundBreak &&
            CurrentState != OnlineDefine.GameState.Preparing)
        {
            Debug.LogWarning("[GAME] Can only send emote during game");
            return;
        }

        SocketIOManager.Instance?.SendEmote(emoteId, (success) =>
        {
            Debug.Log($"[GAME] SendEmote result: {success}");
        });
    }

    /// <summary>
    /// Resets and moves to Lobby but, unlike HandleReturnToLobby, raises neither OnReturnToLobby
    /// nor an error, so listeners learn of it only through OnStateChanged.
    /// </summary>
    private void HandleKickedFromRoom()
    {
        Debug.Log("[GAME] Kicked from room!");
        ResetGameState();
        SetState(OnlineDefine.GameState.Lobby);
    }

    #endregion
}
