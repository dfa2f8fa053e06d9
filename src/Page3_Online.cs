/*
 * Runs the online multiplayer shooting screen, driven by OnlineGameManager events that it
 * subscribes to while the component is enabled. A preparation coroutine moves the target and
 * camera, then sends ready_to_play through SocketIOManager, and clicks only fire after a
 * round_started event sets isGameStarted. A local hit is scored on the client, drawn as a bullet
 * in the player's color, copied to that player's CloseupTarget and sent with its local position
 * via FireShotWithScore. The server's echo and other players' shots return through OnShotReceived
 * and update the scoreboard cache keyed by player id. Round-break, shot-complete and result
 * overlays follow server events, and ScreenState decides whether clicks and arcade keys mean
 * shooting and emotes or result-button selection.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Online Game Page Script (Page3_Online)
/// 
/// UI Flow: First Round (Game Start) -> Second Round ~ Final Round -> Result Screen
/// 
/// Preparation Order (대기 순서):
/// 1. Server receives game_preparing event (with player order: [1,2,3,4])
/// 2. Display scoreboard for all players (ranking boxes with player names)
/// 3. Setup CloseupTarget for each player (나, 상대1, 상대2, 상대3)
/// 4. Execute target movement sequence (bTargetSet)
/// 5. Execute camera distance adjustment (bBtnReadyActive + 2.3 sec)
/// 6. Send ready_to_play to server -> Wait for other players
/// 7. Server broadcasts round_started event -> Allow shooting
/// 8. On shot: Send fire event with bulletLocalX, bulletLocalY
/// 9. Receive round_ended.shots -> Update scoreboard for each player
/// 10. round_break event -> Show countdown
/// 11. All rounds complete -> game_ended event -> Show result screen
/// 
/// CloseupTarget Usage (다중 플레이어):
/// - closeupTarget_me: 내 CloseupTarget
/// - closeupTarget_opponent1~3: 상대방 CloseupTarget (각각 자신들의 총알)
/// 
/// Coroutine Management:
/// - StopAllGameCoroutines(): Stop all game-related coroutines
/// - countdownCoroutine: Result screen countdown (CountdownRoutine)
/// - preparationCoroutine: Target/camera preparation (PreparationSequence)
/// - roundBreakCoroutine: Round transition countdown (RoundBreakCountdown)
/// </summary>
public class Page3_Online : MonoBehaviour
{
    // ========== Arcade Input ==========
    [Header("Arcade Input")]
    [SerializeField] private GameObject Img_ButtonSelect;

    // ========== Emote System ==========
    [Header("Emote System")]
    [SerializeField] private GameObject emotePanel;              // 이모트 패널 UI
    /// <summary>
    /// The array position is the emote id: clicks send it, MoveEmoteFocus wraps over this length,
    /// and the arcade "S" key sends currentEmoteIndex.
    /// </summary>
    [SerializeField] private Button[] emoteButtons;              // 이모트 버튼 배열 (0-3)
    [SerializeField] private Button emoteToggleButton;           // 이모트 토글 버튼 (▲/▽)
    [SerializeField] private Image emoteToggleIcon;              // 이모트 토글 버튼 아이콘
    [SerializeField] private Sprite arrowUpSprite;               // ▲ 화살표 스프라이트
    [SerializeField] private Sprite arrowDownSprite;             // ▽ 화살표 스프라이트
    [SerializeField] private GameObject emoteFocusIndicator;     // 이모트 포커스 표시기
    [SerializeField] private EmoteDisplay myEmoteDisplay;        // 내 캐릭터 이모트 표시
    IEnumerator IEnumerator_blockEmote;
    /// <summary>
    /// SendEmote sets this to true and IEnumerator_BlockEmote clears it after the wait below, so a
    /// second emote inside that window is dropped and the panel still closes.
    /// </summary>
    bool EmoteDelay = false;                             // 이모트 딜레이 체크
    /// <summary>
    /// One instance is shared by every block coroutine. It uses realtime, so the 2.5-second emote
    /// cooldown is not stretched or frozen by Time.timeScale.
    /// </summary>
    WaitForSecondsRealtime wait = new WaitForSecondsRealtime(2.5f); // 딜레이 체크 시간
    /// <summary>
    /// Gates the L/R/S arcade keys in HandlePlayingArcadeInput; only ToggleEmotePanel and
    /// InitializeEmoteSystem change it.
    /// </summary>
    private bool isEmotePanelOpen;
    private int currentEmoteIndex;

    // ========== Original Variables ==========
    private int shotcount;
    /// <summary>
    /// Score of the latest local click. It is set to 0 before each hit test, so misses and ring 0
    /// leave it at 0.
    /// </summary>
    private float _score;
    /// <summary>
    /// Running local total shown in txt_totalscore. OnShotReceived overwrites it with the server's
    /// totalScore when this player's shot is echoed back.
    /// </summary>
    private float totalscore;
    /// <summary>
    /// Only Score_Time_Clear writes this, setting it to 30 and pushing it into the digit display
    /// once.
    /// </summary>
    float m_fTimer;
    /// <summary>
    /// The same offset goes to Define.GetClickGameObject2D and Define.NewCreateBullet for local
    /// shots, so the hit test and the bullet placement use one value.
    /// </summary>
    private Vector2 missover = new Vector2(0f, 26f);

    [Header("Camera & Character")]
    [SerializeField] private Camera UICamera;
    [SerializeField] private GameObject Charactor;
    public CameraMoving camMove;

    [Header("Target")]
    [SerializeField] private GameObject TargetAll;
    [SerializeField] private GameObject Target0;
    [SerializeField] private GameObject Target1;
    /// <summary>
    /// Set to Target0 by TargetActive. CreateBulletMarkFromServer returns at once while it is null.
    /// </summary>
    GameObject Target;

    [Header("Flash Effect")]
    [SerializeField] private GameObject Flash;

    [Header("Score Display")]
    [SerializeField] private Text txt_shotcount;
    [SerializeField] private Text txt_totalscore;
    [SerializeField] private Text txt_score;
    public GameObject centerObj;

    [Header("Timer")]
    public GameObject timerIMG;
    [SerializeField] private Text[] Text_Timer;

    [Header("Scoreboard")]
    [SerializeField] private Text[] txt0_score;
    [SerializeField] private GameObject Img_Scoreboard0;

    [Header("Bullet Colors (Player 1-4)")]
    [SerializeField] private Color[] playerBulletColors = new Color[]
    {
        new Color(0.2f, 0.6f, 1f, 1f),      // Player 1 - Blue
        new Color(1f, 0.3f, 0.3f, 1f),      // Player 2 - Red
        new Color(0.3f, 0.9f, 0.3f, 1f),    // Player 3 - Green
        new Color(1f, 0.8f, 0.2f, 1f)       // Player 4 - Gold
    };
    /// <summary>
    /// Reset to true by Initialize and Score_Time_Clear, and cleared by the first click that hits
    /// an object whose name contains "Target".
    /// </summary>
    bool b_firstHit = true;

    // ========== Online UI Elements ==========

    [Header("Online UI - Round Info")]
    [SerializeField] private Text txt_roundInfo;           // "Round 1/5" or "First Round"
    [SerializeField] private Text txt_shotCountInfo;       // "3/5"
    [SerializeField] private Image roundTimerFill;         // Round timer (60s gauge)
    [SerializeField] private Text txt_roundTimer;          // Round time text display

    [Header("Online UI - Status Indicator")]
    [SerializeField] private GameObject statusIndicatorPanel;  // Status indicator panel
    [SerializeField] private Text txt_statusIndicator;         // "Preparing" / "Fire" / "Shot complete" / "Results"
    [SerializeField] private Image indicator;                  // Status indicator image (circle)

    [Header("Online UI - Round Break Overlay")]
    [SerializeField] private GameObject roundBreakOverlay;     // Round break overlay
    [SerializeField] private Text txt_roundBreakMessage;       // "Round 2 preparing..."
    [SerializeField] private Text txt_roundBreakCountdown;     // "5" countdown

    [Header("Online UI - Shot Complete Overlay")]
    [SerializeField] private GameObject shotCompleteOverlay;   // Shot complete overlay
    [SerializeField] private Text txt_shotCompleteMessage;     // "All 5 shots completed

    [Header("Online UI - Multi-Player Scoreboard")]
    [SerializeField] private GameObject playerScoreboardPanel; // Player scoreboard panel
    [SerializeField] private Transform playerScoreboardContent; // Player scoreboard content
    [SerializeField] private GameObject playerScoreItemPrefab;  // Player score item prefab
    
    // Cached items (player ID -> scoreboard item)
    private Dictionary<int, PlayerScoreboardItem> scoreboardItemsCache = new Dictionary<int, PlayerScoreboardItem>();
    /// <summary>
    /// Holds the instantiated rows so ClearPlayerScoreboard can destroy them. The cache above only
    /// keeps wrapper objects.
    /// </summary>
    private List<GameObject> scoreboardItemObjects = new List<GameObject>();  // Allow multiple scoreboard items list
    /// <summary>
    /// Overwritten by OnRoundEnded from the server's score map, one entry per player id.
    /// </summary>
    private Dictionary<int, float> playerScores = new Dictionary<int, float>(); // Player round scores (for calculating total score)
    /// <summary>
    /// Bullet GameObjects on the main target, keyed by player id. They are destroyed per player on
    /// disconnect or permanent leave, and all together in Score_Time_Clear and Release.
    /// </summary>
    private Dictionary<int, List<GameObject>> playerBullets = new Dictionary<int, List<GameObject>>(); // Player -> bullet instances

    // Structure to manage scoreboard items per player
    private class PlayerScoreboardItem
    {
        public GameObject gameObject;
        public Text nameText;
        public Text scoreText;
        /// <summary>
        /// One Text per child of the row's ScoreGrid, indexed by shot number minus one.
        /// </summary>
        public Text[] roundScoresText;
        public Text[] individualRoundScores;         // Individual scores for each round (round 1-5)
        /// <summary>
        /// Parallel to roundScoresText. Entry r is the first child of slot r's Text, shown when
        /// that score reaches 10.05.
        /// </summary>
        public GameObject[] highlight;
        public Image backgroundImage;

        /// <summary>
        /// Position in playerOrder at creation time. It selects the color, so opponent
        /// CloseupTargets look up this value instead of their own slot number.
        /// </summary>
        public int playerId;
        public int playerIndex;
        /// <summary>
        /// Replaced wholesale by the server's list in UpdatePlayerRoundScores.
        /// AddTimeoutShotToScoreboard pads it with zeros.
        /// </summary>
        public List<float> roundScoresList;
    }
    
    // ========== Multi-Player CloseupTarget Support ==========
    [Header("Online UI - CloseupTargets (다중)")]
    [SerializeField] private CloseupTarget closeupTarget_me;        // 내 CloseupTarget
    [SerializeField] private CloseupTarget closeupTarget_opponent1; // 상대방 1 CloseupTarget
    [SerializeField] private CloseupTarget closeupTarget_opponent2; // 상대방 2 CloseupTarget
    [SerializeField] private CloseupTarget closeupTarget_opponent3; // 상대방 3 CloseupTarget
    
    // Player ID -> CloseupTarget mapping
    private Dictionary<int, CloseupTarget> playerCloseupTargets = new Dictionary<int, CloseupTarget>();
    
    // Player ID -> List of bullet data mapping (for CloseupTarget rendering)
    private Dictionary<int, List<CloseupBulletData>> playerCloseupBullets = new Dictionary<int, List<CloseupBulletData>>();
    
    // Bullet data stored locally for CloseupTarget
    private struct CloseupBulletData
    {
        /// <summary>
        /// Position in the bullet's local space on the main target. UpdateCloseupTargetForPlayer
        /// replays it through addBullet on every redraw.
        /// </summary>
        public Vector3 localPosition;
        public int round;
        public int shotNumber;
    }

    // ========== Result Screen Elements ==========
    [Header("Result Panel")]
    [SerializeField] private GameObject resultPanel;
    [SerializeField] private Text txt_resultTitle;
    [SerializeField] private Transform leaderboardContent;
    [SerializeField] private GameObject leaderboardItemPrefab;
    [SerializeField] private Text txt_countdown;
    [SerializeField] private Button btn_returnToRoom;
    [SerializeField] private Button btn_leaveToLobby;
    [SerializeField] private Text txt_earlyEndMessage;
    [SerializeField] private Text txt_pointChange;

    [Header("Audio")]
    [SerializeField] private AudioClip[] scoreSound;
    [SerializeField] private AudioClip airPistolShot;

    // Game state
    private bool isGameStarted = false;
    /// <summary>
    /// OnClickEvent refuses to shoot while isPreparing is true or isGameStarted is false.
    /// OnGamePreparing and OnRoundStarted are the only handlers that flip both.
    /// </summary>
    private bool isPreparing = false;
    private Coroutine countdownCoroutine;
    private Coroutine preparationCoroutine;
    private Coroutine roundBreakCoroutine;
    /// <summary>
    /// Latest shot score of the most recently updated player, truncated to an int, with 10 and
    /// above stored as 11. CreateBulletMarkFromServer uses it to pick a "Target_" child.
    /// </summary>
    private int hitPoint;
    private enum ScreenState
    {
        Playing,        // 게임 플레이 중
        RoundBreak,     // 라운드 브레이크 (다음 라운드 준비)
        Result          // 결과 화면
    }

    private enum ResultSelectTab
    {
        ReturnToRoom,   // 대기실로 돌아가기
        LeaveToLobby    // 로비로 나가기
    }

    /// <summary>
    /// OnClickEvent and OnArcadePush branch on this. Only SetScreenState writes it, so the
    /// selection-cursor side effects stay in step with the state.
    /// </summary>
    private ScreenState currentScreenState = ScreenState.Playing;
    private ResultSelectTab resultSelect = ResultSelectTab.ReturnToRoom;

    #region Initialization

    /// <summary>
    /// Entry point before each online game. Target and score state are reset first, then the object
    /// is activated, which runs OnEnable and subscribes to events. The flags and UI are reset next,
    /// and a preparing state that the manager already entered is replayed last, so a game_preparing
    /// event that arrived before this call is not lost.
    /// </summary>
    public void Initialize()
    {
        TargetConstraintsNone();
        if (camMove != null)
        {
            camMove.ResetPos();
        }
        Score_Time_Clear();
        gameObject.SetActive(true);
        // Snaps the page back to the canvas origin in case it was moved while hidden.
        GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
        TargetActive();
        TargetSet();

        // Disable keyboard
        try { Game_Mgr.Instance.keyboard_online.gameObject.SetActive(false); } catch { }

        // Game state initialization
        b_firstHit = true;
        isGameStarted = false;
        isPreparing = false;
        // PreparationSequence polls both flags. Clearing them here stops a true value left over
        // from a previous game from skipping the target and camera waits.
        Define.bTargetSet = false;          // Target setup not completed
        Define.bBtnReadyActive = false;     // Camera setup not completed

        // Set camera to default position
        if (camMove != null)
        {
            // Places the camera at a fixed start pose with Define.cameraheight as its height
            // before PreparationSequence moves it.
            camMove.CameraMove(new Vector3(-77f, Define.cameraheight, 2500f), Quaternion.identity);
        }

        // Default UI state
        if (timerIMG != null)
        {
            timerIMG.SetActive(false);
        }
        if (statusIndicatorPanel != null)
        {
            statusIndicatorPanel.SetActive(true);
        }
        
        if (txt_statusIndicator != null)
        {
            txt_statusIndicator.text = Loc.Get("game.prepare");
            txt_statusIndicator.color = Color.yellow;
            if (indicator != null)
                indicator.color = Color.yellow;
        }
        if (playerScoreboardPanel != null)
        {
            playerScoreboardPanel.SetActive(true);
        }
        if (resultPanel != null)
        {
            resultPanel.SetActive(false);
        }
        if (roundBreakOverlay != null)
        {
            roundBreakOverlay.SetActive(false);
        }
        if (shotCompleteOverlay != null)
        {
            shotCompleteOverlay.SetActive(false);
        }

        // CloseupTarget initialization
        InitializeCloseupTargets();

        // Result Screen UI Setup
        SetScreenState(ScreenState.Playing);
        // Rebinds the result buttons; RemoveAllListeners inside keeps repeated Initialize calls
        // from stacking click handlers.
        SetupResultButtons();

        // OnlineGameManager events: OnEnable (SetActive above) has subscribed them
        InitializeEmoteSystem();

        // If gamePreparing event was already received, start handling it
        // (called before Page3 initialization)
        OnlineGameManager om = OnlineGameManager.Instance;
        // Passing null makes OnGamePreparing build the scoreboard and CloseupTargets from the
        // manager's stored PlayerOrder instead of event data.
        if (om != null && om.IsPreparing)
        {
            Debug.Log("[PAGE3_ONLINE] Already in preparing state - starting preparation sequence");
            OnGamePreparing(null);  // Start preparation sequence
        }
    }
    
    /// <summary>
    /// Hides all four CloseupTargets, clears their drawn bullets and empties the id-to-target map.
    /// The stored bullet data in playerCloseupBullets is cleared separately by Score_Time_Clear.
    /// </summary>
    private void InitializeCloseupTargets()
    {
        // Initialize and deactivate all CloseupTargets
        if (closeupTarget_me != null)
        {
            closeupTarget_me.gameObject.SetActive(false);
            closeupTarget_me.clearBullet();
        }
        if (closeupTarget_opponent1 != null)
        {
            closeupTarget_opponent1.gameObject.SetActive(false);
            closeupTarget_opponent1.clearBullet();
        }
        if (closeupTarget_opponent2 != null)
        {
            closeupTarget_opponent2.gameObject.SetActive(false);
            closeupTarget_opponent2.clearBullet();
        }
        if (closeupTarget_opponent3 != null)
        {
            closeupTarget_opponent3.gameObject.SetActive(false);
            closeupTarget_opponent3.clearBullet();
        }
        
        // Initialize player-CloseupTarget mapping
        playerCloseupTargets.Clear();
    }

    /// <summary>
    /// Clear all CloseupTarget bullets for a new round
    /// </summary>
    private void BulletClearALL_CloseupTargets()
    {
        // Clear all CloseupTarget bullets at the start of each round
        if (closeupTarget_me != null)
        {
            closeupTarget_me.clearBullet();
        }
        if (closeupTarget_opponent1 != null)
        {
            closeupTarget_opponent1.clearBullet();
        }
        if (closeupTarget_opponent2 != null)
        {
            closeupTarget_opponent2.clearBullet();
        }
        if (closeupTarget_opponent3 != null)
        {
            closeupTarget_opponent3.clearBullet();
        }
        // The stored data must be cleared together with the drawings. UpdateCloseupTargetForPlayer
        // redraws a player's whole list, so without this the next shot would bring back the
        // previous round's bullets.
        playerCloseupBullets.Clear();
    }

    /// <summary>
    /// Used for mouse and touch clicks. The arcade path reaches the same listeners through
    /// DelayButtonOnClick in ExecuteResultSelect and HandleResultClickEvent.
    /// </summary>
    private void SetupResultButtons()
    {
        if (btn_returnToRoom != null)
        {
            // Clearing before adding keeps one OnReturnToRoomClicked listener even after several
            // Initialize calls.
            btn_returnToRoom.onClick.RemoveAllListeners();
            btn_returnToRoom.onClick.AddListener(OnReturnToRoomClicked);
        }

        if (btn_leaveToLobby != null)
        {
            btn_leaveToLobby.onClick.RemoveAllListeners();
            btn_leaveToLobby.onClick.AddListener(OnLeaveToLobbyClicked);
        }
    }

    private void OnReturnToRoomClicked()
    {
        Debug.Log("[PAGE3_ONLINE] Return to room button clicked");
        OnlineGameManager.Instance?.RequestReturnToRoom();
        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);
    }

    private void OnLeaveToLobbyClicked()
    {
        Debug.Log("[PAGE3_ONLINE] Leave to lobby button clicked");
        OnlineGameManager.Instance?.LeaveToLobby();
        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);
    }

    /// <summary>
    /// Subscription follows the enabled state, so Initialize's SetActive(true) is what connects the
    /// page to server events.
    /// </summary>
    private void OnEnable()
    {
        SubscribeToOnlineEvents();
    }

    /// <summary>
    /// Disabling drops every server handler and stops the tracked coroutines, so no round-break or
    /// countdown text keeps ticking on a hidden page.
    /// </summary>
    private void OnDisable()
    {
        UnsubscribeFromOnlineEvents();
        StopAllGameCoroutines();
    }

    /// <summary>
    /// Stop all coroutine operations related to game
    /// </summary>
    private void StopAllGameCoroutines()
    {
        // Stop countdown coroutine
        if (countdownCoroutine != null)
        {
            StopCoroutine(countdownCoroutine);
            countdownCoroutine = null;
        }

        // Stop preparation coroutine
        if (preparationCoroutine != null)
        {
            StopCoroutine(preparationCoroutine);
            preparationCoroutine = null;
        }

        // Stop round break coroutine
        if (roundBreakCoroutine != null)
        {
            StopCoroutine(roundBreakCoroutine);
            roundBreakCoroutine = null;
        }
    }

    /// <summary>
    /// If the manager instance does not exist yet when the page is enabled, nothing is subscribed,
    /// and this class makes no second attempt until the next OnEnable.
    /// </summary>
    private void SubscribeToOnlineEvents()
    {
        OnlineGameManager om = OnlineGameManager.Instance;
        // A null manager also makes UnsubscribeFromOnlineEvents return early, so the two methods
        // stay symmetric.
        if (om == null) return;

        om.OnGamePreparingEvent += OnGamePreparing;
        om.OnRoundStartedEvent += OnRoundStarted;
        om.OnShotReceived += OnShotReceived;
        om.OnRoundEndedEvent += OnRoundEnded;
        om.OnRoundBreakEvent += OnRoundBreak;
        om.OnRoundTimerUpdated += OnRoundTimerUpdated;
        om.OnMyShotCountUpdated += OnMyShotCountUpdated;
        om.OnGameEnded += OnGameEnded;
        om.OnReturnToLobby += OnReturnToLobby;
        om.OnReturnToRoom += OnReturnToRoom;
        om.OnPlayerDisconnectedDuringGame += OnPlayerDisconnectedDuringGame;  // 게임 중 퇴장 처리
        om.OnPlayerReconnected += OnPlayerReconnected;      // 재접속 처리
        om.OnPlayerLeftPermanently += OnPlayerLeftPermanently; // 영구 퇴장 처리
        om.OnGameTerminatedDueToDisconnect += OnGameTerminatedDueToDisconnect;
        om.OnEmoteReceived += HandleEmoteReceived;  // 이모트 수신 처리
    }

    private void UnsubscribeFromOnlineEvents()
    {
        OnlineGameManager om = OnlineGameManager.Instance;
        if (om == null) return;

        om.OnGamePreparingEvent -= OnGamePreparing;
        om.OnRoundStartedEvent -= OnRoundStarted;
        om.OnShotReceived -= OnShotReceived;
        om.OnRoundEndedEvent -= OnRoundEnded;
        om.OnRoundBreakEvent -= OnRoundBreak;
        om.OnRoundTimerUpdated -= OnRoundTimerUpdated;
        om.OnMyShotCountUpdated -= OnMyShotCountUpdated;
        om.OnGameEnded -= OnGameEnded;
        om.OnReturnToLobby -= OnReturnToLobby;
        om.OnReturnToRoom -= OnReturnToRoom;
        om.OnPlayerDisconnectedDuringGame -= OnPlayerDisconnectedDuringGame;  // 구독 해제
        om.OnPlayerReconnected -= OnPlayerReconnected;      // 구독 해제
        om.OnPlayerLeftPermanently -= OnPlayerLeftPermanently; // 구독 해제
        om.OnGameTerminatedDueToDisconnect -= OnGameTerminatedDueToDisconnect;
        om.OnEmoteReceived -= HandleEmoteReceived;
    }

    /// <summary>
    /// Only switches Define.eNewGameState; this handler does no teardown of bullets, scoreboard or
    /// coroutines.
    /// </summary>
    private void OnReturnToLobby()
    {
        Debug.Log("[PAGE3_ONLINE] Returning to online lobby");

        // Just set the game state
        Define.eNewGameState = Define.GAMESTATE.GAMESTATE_ONLINE_LOBBY;
    }

    /// <summary>
    /// Hides the result panel but sets the same ONLINE_LOBBY game state as OnReturnToLobby; room is
    /// only used for the log line.
    /// </summary>
    private void OnReturnToRoom(OnlineDefine.RoomData room)
    {
        Debug.Log($"[PAGE3_ONLINE] Returning to room: {(room != null ? room.name : "null")}");

        // 결과 화면 비활성화
        if (resultPanel != null)
        {
            resultPanel.SetActive(false);
        }

        Define.eNewGameState = Define.GAMESTATE.GAMESTATE_ONLINE_LOBBY;
    }

    #endregion

    #region Preparation Sequence (대기 순서)
    
    /// <summary>
    /// Called when gamePreparing event is received
    /// </summary>
    private void OnGamePreparing(OnlineDefine.GamePreparingData data)
    {
        Debug.Log($"[PAGE3_ONLINE] Game preparing!");
        // Blocks shooting until OnRoundStarted clears isPreparing and sets isGameStarted.
        isPreparing = true;
        isGameStarted = false;

        // Status indicator update
        if (txt_statusIndicator != null)
        {
            txt_statusIndicator.text = Loc.Get("game.prepare");
            txt_statusIndicator.color = Color.yellow;
            if (indicator != null)
                indicator.color = Color.yellow;
        }

        // Initialize player scoreboard and setup CloseupTargets (null check)
        if (data != null && data.playerOrder != null)
        {
            // Order matters: SetupCloseupTargetsForPlayers reads each opponent's playerIndex from
            // scoreboardItemsCache, which InitializePlayerScoreboard fills.
            InitializePlayerScoreboard(data);
            SetupCloseupTargetsForPlayers(data.playerOrder);
        }
        else
        {
            // If data is null, use OnlineGameManager's PlayerOrder
            OnlineGameManager om = OnlineGameManager.Instance;
            if (om != null && om.PlayerOrder != null && om.PlayerOrder.Count > 0)
            {
                // Fallback path used when Initialize replays a preparing state with null data. The
                // manager's round time is multiplied by 1000 into roundTime, so 60 becomes 60000.
                Debug.Log($"[PAGE3_ONLINE] Using PlayerOrder from OnlineGameManager: {om.PlayerOrder.Count} players");
                // Create GamePreparingData manually and initialize scoreboard
                OnlineDefine.GamePreparingData tempData = new OnlineDefine.GamePreparingData
                {
                    totalRounds = om.TotalRounds,
                    shotsPerRound = om.ShotsPerRound,
                    roundTime = (int)(om.RoundTotalTime * 1000),
                    playerOrder = om.PlayerOrder,
                    scores = om.PlayerScores
                };
                // The same scoreboard-then-targets order as the event path above.
                InitializePlayerScoreboard(tempData);
                SetupCloseupTargetsForPlayers(om.PlayerOrder);
            }
            else
            {
                Debug.LogWarning("[PAGE3_ONLINE] No player order available for scoreboard/CloseupTarget setup!");
            }
        }

        // Round timer initialization
        if (txt_roundTimer != null)
            txt_roundTimer.text = "";  // Show blank before shooting starts

        // Shot count info initialization
        if (txt_shotCountInfo != null)
            txt_shotCountInfo.text = "0 / 5";

        // Run preparation sequence (target movement -> camera move -> ready)
        if (preparationCoroutine != null)
            StopCoroutine(preparationCoroutine);
        // Any earlier sequence is stopped first so two runs cannot race on Define.bTargetSet and
        // Define.bBtnReadyActive.
        preparationCoroutine = StartCoroutine(PreparationSequence());
    }
    
    /// <summary>
    /// Setup CloseupTargets for each player
    /// </summary>
    private void SetupCloseupTargetsForPlayers(List<OnlineDefine.GamePlayer> playerOrder)
    {
        // With no manager the local id falls back to 0, and the player whose id is 0 is treated as
        // this player.
        int myPlayerId = OnlineGameManager.Instance?.MyPlayerId ?? 0;
        Debug.Log($"[PAGE3_ONLINE] SetupCloseupTargetsForPlayers: MyPlayerId={myPlayerId}, PlayerCount={playerOrder.Count}");
        
        playerCloseupTargets.Clear();
        playerCloseupBullets.Clear();
        // Assign my CloseupTarget
        if (closeupTarget_me != null)
        {
            // My own target is keyed under my id even if my id is missing from playerOrder.
            playerCloseupTargets[myPlayerId] = closeupTarget_me;
            Debug.Log($"[PAGE3_ONLINE] My CloseupTarget set for player {myPlayerId}");
        }
        else
        {
            Debug.LogWarning("[PAGE3_ONLINE] closeupTarget_me is null!");
        }
        
        // Assign opponent CloseupTargets
        CloseupTarget[] opponentTargets = new CloseupTarget[]
        {
            closeupTarget_opponent1,
            closeupTarget_opponent2,
            closeupTarget_opponent3
        };
        
        // The slot index advances only when a slot is filled, and this player is skipped. Example:
        // order [3,1,4,2] with my id 1 maps 3 to opponent1, 4 to opponent2 and 2 to opponent3. A
        // fifth player gets no target and only a warning.
        int opponentIndex = 0;
        foreach (var player in playerOrder)
        {
            // Exclude myself
            if (player.id == myPlayerId)
                continue;
            
            if (opponentIndex < opponentTargets.Length && opponentTargets[opponentIndex] != null)
            {
                playerCloseupTargets[player.id] = opponentTargets[opponentIndex];
                
                // Opponent identification name display
                opponentTargets[opponentIndex].OnlineProfileActive(player.name);
                
                // The background follows the player's position in the order, not the opponent
                // slot. In the example above player 4 sits at index 2 and gets the green entry on
                // opponent2.
                Color bgColor = playerBulletColors[scoreboardItemsCache[player.id].playerIndex];
                bgColor.a = 1.0f;
                opponentTargets[opponentIndex].SetBgColor(bgColor);

                // Show CloseupTarget
                opponentTargets[opponentIndex].gameObject.SetActive(true);
                opponentTargets[opponentIndex].clearBullet();
                
                Debug.Log($"[PAGE3_ONLINE] Opponent CloseupTarget {opponentIndex} set for player {player.id} ({player.name})");
                opponentIndex++;
            }
            else
            {
                Debug.LogWarning($"[PAGE3_ONLINE] No available CloseupTarget for opponent {player.id} ({player.name})");
            }
        }
        
        // Mine is always on
        if (closeupTarget_me != null)
        {
            closeupTarget_me.gameObject.SetActive(true);
            closeupTarget_me.clearBullet();
        }
        
        Debug.Log($"[PAGE3_ONLINE] CloseupTargets setup complete: {playerCloseupTargets.Count} targets for {playerOrder.Count} players");
        foreach (var kvp in playerCloseupTargets)
        {
            Debug.Log($"[PAGE3_ONLINE]   - Player {kvp.Key} -> {(kvp.Value != null ? kvp.Value.name : "null")}");
        }
    }

    /// <summary>
    /// Preparation sequence coroutine
    /// 1. Execute Target_Range_Set (target movement)
    /// 2. Wait for bTargetSet
    /// 3. Execute Camera_Range_Set (camera distance)
    /// 4. Wait for bBtnReadyActive
    /// 5. Play standby sound (2.3 sec delay)
    /// 6. Send ready_to_play to server
    /// </summary>
    private IEnumerator PreparationSequence()
    {
        // Each wait below has a time limit, so a target or camera step that never reports
        // completion delays readiness by at most 10 and 5 seconds instead of blocking it.
        Debug.Log($"[PAGE3_ONLINE] Preparation sequence started");
        
        // Initialize flag
        Define.bTargetSet = false;
        // Both flags are cleared again here because OnGamePreparing can restart this coroutine
        // after a previous run already set them.
        Define.bBtnReadyActive = false;
        
        // Execute Target_Range_Set (target movement)
        if (Singleton<Target_Range_set>.Instance != null && Target0 != null)
        {
            Debug.Log("[PAGE3_ONLINE] Starting target movement...");
            // Starts the target move. The loop below waits for Define.bTargetSet to become true.
            Singleton<Target_Range_set>.Instance.Target_Range_Set(Target0, 0, Define.selectedRange);
        }

        // Wait for target setup completion
        float waitTime = 0f;
        // Waits at most 10 seconds of scaled time and then continues even if the flag is still
        // false.
        while (!Define.bTargetSet && waitTime < 10f)
        {
            if (txt_statusIndicator != null)
            {
                txt_statusIndicator.text = Loc.Get("game.preparing_target");
            }
            // Uses scaled frame time, so the limit counts game time rather than wall-clock time.
            waitTime += Time.deltaTime;
            yield return null;  // Wait for only 1 frame during target movement
        }

        Debug.Log($"[PAGE3_ONLINE] Target setup complete. bTargetSet: {Define.bTargetSet}");

        // Execute Camera_Range_Set (camera distance)
        if (Define.bTargetSet)
        {
            // The flag is consumed here so a later run sees a fresh false.
            Define.bTargetSet = false;  // Reset flag (for next round)
            
            // Execute camera movement
            if (Singleton<Target_Range_set>.Instance != null)
            {
                // Camera distance comes from Define.target0size for the selected range.
                Singleton<Target_Range_set>.Instance.Camera_Range_Set(Define.target0size[Define.selectedRange]);
            }
        }
        else
        {
            // If target setup doesn't complete, execute camera movement too
            if (Singleton<Target_Range_set>.Instance != null)
            {
                // The same camera call runs on timeout too, so the camera still moves when the
                // target step never finished.
                Singleton<Target_Range_set>.Instance.Camera_Range_Set(Define.target0size[Define.selectedRange]);
            }
        }

        // Wait for camera setup completion
        waitTime = 0f;
        // Camera wait is capped at 5 scaled seconds in the same way.
        while (!Define.bBtnReadyActive && waitTime < 5f)
        {
            if (txt_statusIndicator != null)
            {
                txt_statusIndicator.text = Loc.Get("game.preparing_camera");
            }
            waitTime += Time.deltaTime;
            yield return null;
        }

        // Scaled pause. The standby wait below uses realtime instead, so only this step depends on
        // Time.timeScale.
        yield return new WaitForSeconds(0.5f);  // Wait for camera setup to stabilize shortly

        // Restore status indicator
        if (txt_statusIndicator != null)
        {
            txt_statusIndicator.text = Loc.Get("game.prepare");
            txt_statusIndicator.color = Color.yellow;
            if (indicator != null)
                indicator.color = Color.yellow;
        }

        SoundMgr.Instance.Play_Eftsound(SoundMgr.eEFT_SOUND.eEFT_SOUND_STANDBY);
        // Standby sound plays for a fixed 2.3 real seconds before the client tells the server it
        // is ready.
        yield return new WaitForSecondsRealtime(2.3f);  // Standby display time

        // Send ready_to_play to server
        Debug.Log("[PAGE3_ONLINE] Sending ready_to_play to server...");
        
        // The status switches to waiting before ready_to_play goes out. The send's callback only
        // logs success, so shooting stays blocked until OnRoundStarted arrives, whatever the
        // reply.
        if (txt_statusIndicator != null)
        {
            txt_statusIndicator.text = Loc.Get("game.waiting_other_players");
        }

        // Send Socket.io event
        SocketIOManager.Instance?.SendReadyToPlay((success) =>
        {
            Debug.Log($"[PAGE3_ONLINE] SendReadyToPlay response: {success}");
        });

        // Wait for round_started event in OnRoundStarted handler
        // Shooting is allowed in OnRoundStarted
    }
    #endregion
    #region Round & Shot Events

    /// <summary>
    /// Called when round_started event is received
    /// </summary>
    private void OnRoundStarted(OnlineDefine.RoundStartData data)
    {
        // Opens shooting: OnClickEvent passes its state gates only after these two assignments.
        Debug.Log($"[PAGE3_ONLINE] Round {data.round} started!");
        isGameStarted = true;
        isPreparing = false;
        
        // Hide all overlays and show gameplay HUD
        if (roundBreakOverlay != null)
        {
            roundBreakOverlay.SetActive(false);
        }
        if (shotCompleteOverlay != null)
        {
            shotCompleteOverlay.SetActive(false);
        }
        
        // Shot count info update
        UpdateRoundInfo(data.round, data.totalRounds);
        // The shot counter resets to 0 for the new round. The call that follows wipes all
        // CloseupTarget drawings and stored bullet data, so each round's close-ups show only that
        // round's shots.
        UpdateShotCountInfo(0, data.shotsPerRound);
        // Clear all CloseupTarget bullets for new round
        BulletClearALL_CloseupTargets();
        // Status indicator update
        if (txt_statusIndicator != null)
        {
            txt_statusIndicator.text = Loc.Get("game.fire");
            txt_statusIndicator.color = Color.green;
            if (indicator != null)
                indicator.color = Color.green;
        }
        SoundMgr.Instance.Play_Eftsound(SoundMgr.eEFT_SOUND.eEFT_SOUND_BEEP);

        // Screen state transition
        SetScreenState(ScreenState.Playing);
    }

    /// <summary>
    /// Called when round_ended event is received - update scoreboard
    /// </summary>
    private void OnRoundEnded(OnlineDefine.RoundEndData data)
    {
        // Only timeout shots are applied here. Normal shots already reached the scoreboard one at
        // a time through OnShotReceived.
        Debug.Log($"[PAGE3_ONLINE] Round {data.round} ended");
        
        // Update scoreboard for each player (process increments in round order)
        foreach (var kvp in data.shots)
        {
            // Keys in data.shots are player ids, the same keys used by scoreboardItemsCache.
            int playerId = kvp.Key;
            List<OnlineDefine.ShotRecord> shots = kvp.Value;
            
            foreach (var shot in shots)
            {
                // Handle timeout shots (score 0)
                if (shot.isTimeout)
                {
                    Debug.Log($"[PAGE3_ONLINE] Timeout shot for player {playerId}: R{shot.round} Shot{shot.shotNumber} = 0");
                    // Add timeout shot to scoreboard
                    AddTimeoutShotToScoreboard(playerId, shot);
                }
            }
        }
        
        // Batch update at the end
        foreach (var kvp in data.scores)
        {
            // Scores replace earlier values per player id; players absent from data.scores keep
            // their old entry.
            playerScores[kvp.Key] = kvp.Value;
        }
    }

    /// <summary>
    /// Add timeout shot to scoreboard (score 0)
    /// </summary>
    private void AddTimeoutShotToScoreboard(int playerId, OnlineDefine.ShotRecord record)
    {
        // Players without a scoreboard row are ignored.
        if (!scoreboardItemsCache.TryGetValue(playerId, out PlayerScoreboardItem item))
            return;
        
        // Add 0-point shot
        while (item.roundScoresList.Count < record.shotNumber)
        {
            // Pads the score list with zeros up to the 1-based shot number. Example: two recorded
            // scores and a timeout on shot 5 add three zeros, making five entries, and text slot 4
            // shows "0".
            item.roundScoresList.Add(0f);
        }
        
        // Display UI text only if Round score text object is assigned (worst-case support when roundScoresText is null)
        if (item.roundScoresText != null && (record.shotNumber - 1) < item.roundScoresText.Length)
        {
            // The text write is skipped when the row has no ScoreGrid or the shot number exceeds
            // the grid's child count.
            item.roundScoresText[record.shotNumber - 1].text = "0";
        }
    }
    #endregion
    #region Round Break & Timer

    /// <summary>
    /// Called when round_break event is received
    /// </summary>
    private void OnRoundBreak(OnlineDefine.RoundBreakData data)
    {
        // Switching to RoundBreak first makes OnClickEvent reject shots for the rest of the break.
        Debug.Log($"[PAGE3_ONLINE] Round break - Next: Round {data.nextRound}");

        // Screen state transition
        SetScreenState(ScreenState.RoundBreak);

        // Shot complete overlay hide
        if (shotCompleteOverlay != null)
        {
            shotCompleteOverlay.SetActive(false);
        }

        // Round break overlay show
        if (roundBreakOverlay != null)
        {
            roundBreakOverlay.SetActive(true);
            if (txt_roundBreakMessage != null)
            {
                txt_roundBreakMessage.text = Loc.Get("game.round_preparing", new object[] { data.nextRound });
            }
        }

        // Countdown
        if (roundBreakCoroutine != null)
        {
            StopCoroutine(roundBreakCoroutine);
        }
        // breakTime is divided by 1000 into seconds, so 5000 counts down from 5. Any running
        // countdown is stopped first so two cannot write the same text.
        roundBreakCoroutine = StartCoroutine(RoundBreakCountdown(data.breakTime / 1000f));
    }

    /// <summary>
    /// Shows the ceiling of the remaining time once per scaled second, then "0". Example: 2.5 shows
    /// 3, 2, 1 and then 0 after three ticks, because remaining goes 2.5, 1.5, 0.5, -0.5.
    /// </summary>
    private IEnumerator RoundBreakCountdown(float seconds)
    {
        float remaining = seconds;
        while (remaining > 0)
        {
            if (txt_roundBreakCountdown != null)
            {
                // The ceiling keeps a fractional remainder from showing a smaller number than the
                // seconds still left.
                txt_roundBreakCountdown.text = Mathf.CeilToInt(remaining).ToString();
            }
            yield return new WaitForSeconds(1f);
            remaining -= 1f;
        }

        if (txt_roundBreakCountdown != null)
        {
            txt_roundBreakCountdown.text = "0";
        }
    }

    /// <summary>
    /// Called when round timer is updated
    /// </summary>
    private void OnRoundTimerUpdated(float timeRemaining)
    {
        // Fill timer update
        if (roundTimerFill != null)
        {
            // Without a manager the total falls back to OnlineDefine.ROUND_TIME.
            float totalTime = OnlineGameManager.Instance?.RoundTotalTime ?? OnlineDefine.ROUND_TIME;
            // Fraction of the round left. Example: 45 seconds remaining of 60 fills 0.75 of the
            // gauge.
            float fillAmount = timeRemaining / totalTime;
            // Gauge and status circle share one color band: above 20 seconds green, above 10 up to
            // 20 yellow, and 10 or less red.
            roundTimerFill.fillAmount = fillAmount;

            // Color change (warning at 10 seconds remaining)
            if (timeRemaining <= 10f)
            {
                roundTimerFill.color = Color.red;
                if (indicator != null)
                    indicator.color = Color.red;
            }
            else if (timeRemaining <= 20f)
            {
                roundTimerFill.color = Color.yellow;
                if (indicator != null)
                    indicator.color = Color.yellow;
            }
            else
            {
                roundTimerFill.color = Color.green;
                if (indicator != null)
                    indicator.color = Color.green;
            }
        }

        if (txt_roundTimer != null)
        {
            // Rounds up so the text never runs ahead of the clock. Example: 59.2 seconds becomes
            // 60 and shows "1:00", and 9.4 becomes 10 and shows "0:10".
            int totalSeconds = Mathf.CeilToInt(timeRemaining);
            int minutes = totalSeconds / 60;
            int seconds = totalSeconds % 60;
            txt_roundTimer.text = $"{minutes}:{seconds:D2}";
        }

        // Label display control based on timeRemaining
        UpdateTimerDisplay(timeRemaining);
    }

    /// <summary>
    /// Called when shot count is updated
    /// </summary>
    private void OnMyShotCountUpdated(int shotCount, int maxShots)
    {
        // Fires for this player's own count only; opponents' progress arrives through
        // OnShotReceived.
        Debug.Log($"[PAGE3_ONLINE] My shot count updated: {shotCount}/{maxShots}");
        
        UpdateShotCountInfo(shotCount, maxShots);
        
        // Show overlay when all shots are used
        if (shotCount >= maxShots)
        {
            // Uses >= so an over-reported count still shows the waiting overlay.
            ShowShotCompleteOverlay();
        }
    }

    /// <summary>
    /// Show shot complete overlay (overlay on top of timer)
    /// </summary>
    private void ShowShotCompleteOverlay()
    {
        // The overlay stays up until OnRoundStarted, OnRoundBreak or OnGameEnded hides it.
        if (shotCompleteOverlay != null)
        {
            shotCompleteOverlay.SetActive(true);
            if (txt_shotCompleteMessage != null)
            {
                txt_shotCompleteMessage.text = Loc.Get("game.shot_complete_waiting");
            }
        }
        
        if (txt_statusIndicator != null)
        {
            txt_statusIndicator.text = Loc.Get("game.shot_complete");
            txt_statusIndicator.color = Color.cyan;
            if (indicator != null)
                indicator.color = Color.cyan;
        }
    }

    /// <summary>
    /// Update round info display
    /// </summary>
    private void UpdateRoundInfo(int round, int totalRounds)
    {
        if (txt_roundInfo != null)
        {
            txt_roundInfo.text = "Shots " + round.ToString() + " / " + totalRounds.ToString();
        }
    }

    /// <summary>
    /// Update shot count info display
    /// </summary>
    private void UpdateShotCountInfo(int shotCount, int maxShots)
    {
        if (txt_shotCountInfo != null)
        {
            txt_shotCountInfo.text = $"{shotCount}/{maxShots}";
        }
    }
    #endregion
    #region Timer Display (Original Logic)

    /// <summary>
    /// Control label display based on remaining time
    /// </summary>
    private void UpdateTimerDisplay(float seconds)
    {
        // Needs at least five text slots: two minute digits, two second digits and one tenths
        // digit.
        if (Text_Timer == null || Text_Timer.Length < 5)
            return;

        // Whole seconds are rounded up while the fraction comes from the raw value. Example: 75.5
        // gives 76, so 1 minute and 16 seconds, with hundredths 50.
        int totalSeconds = Mathf.CeilToInt(seconds);
        int minutes = totalSeconds / 60;
        int secondsOfMinute = totalSeconds % 60;
        // The tenths digit shown is hundredths / 10, so 75.5 fills the slots with "0", "1", "1",
        // "6", "5".
        int hundredths = (int)((seconds % 1) * 100);

        Text_Timer[0].text = (minutes / 10).ToString();
        Text_Timer[1].text = (minutes % 10).ToString();
        Text_Timer[2].text = (secondsOfMinute / 10).ToString();
        Text_Timer[3].text = (secondsOfMinute % 10).ToString();
        Text_Timer[4].text = (hundredths / 10).ToString();
    }
    #endregion
    #region Player Scoreboard

    /// <summary>
    /// Initialize player scoreboard - reuse one item specialized for online version
    /// Use one scoreboard item prefab and assign player names according to player ID
    /// </summary>
    private void InitializePlayerScoreboard(OnlineDefine.GamePreparingData data)
    {
        // Clear existing items
        ClearPlayerScoreboard();

        // When either reference is missing, the method returns after clearing, which leaves the
        // cache empty.
        if (playerScoreboardContent == null || playerScoreItemPrefab == null)
        {
            Debug.LogWarning("[PAGE3_ONLINE] PlayerScoreboard UI references not set");
            return;
        }

        // Get my player ID
        int myPlayerId = OnlineGameManager.Instance?.MyPlayerId ?? 0;

        // Rows are created in playerOrder sequence, so the loop index becomes each player's color
        // index.
        Debug.Log($"[PAGE3_ONLINE] Initializing scoreboard with {data.playerOrder.Count} players");

        // Create scoreboard items for each player (based on playerOrder)
        for (int i = 0; i < data.playerOrder.Count; i++)
        {
            OnlineDefine.GamePlayer player = data.playerOrder[i];

            // Instantiate using one scoreboard item prefab
            GameObject itemObj = Instantiate(playerScoreItemPrefab, playerScoreboardContent);
            // Activated explicitly in case the prefab is stored inactive.
            itemObj.SetActive(true);
            scoreboardItemObjects.Add(itemObj);

            // Child lookups by name can yield null fields. The code below checks each one before
            // use.
            PlayerScoreboardItem item = new PlayerScoreboardItem
            {
                gameObject = itemObj,
                playerId = player.id,
                playerIndex = i,
                nameText = itemObj.transform.Find("NameText")?.GetComponent<Text>(),
                scoreText = itemObj.transform.Find("ScoreText")?.GetComponent<Text>(),
                backgroundImage = itemObj.GetComponent<Image>(),
                roundScoresList = new List<float>()
            };

            // Per-round score text list (including 5-round individual score text objects)
            Transform gridTransform = itemObj.transform.Find("ScoreGrid");
            // Each ScoreGrid child is one shot slot: its Text shows the score and its first child
            // is the highlight. Both arrays take the child count, so slot r in one matches slot r
            // in the other.
            if (gridTransform != null)
            {
                item.roundScoresText = new Text[gridTransform.childCount];
                item.highlight = new GameObject[gridTransform.childCount];
                for (int r = 0; r < gridTransform.childCount; r++)
                {
                    item.roundScoresText[r] =  gridTransform.GetChild(r).GetComponent<Text>();
                    item.highlight[r] = item.roundScoresText[r].transform.GetChild(0).gameObject;
                    if (item.roundScoresText[r] != null)
                    {
                        item.roundScoresText[r].text = "";
                        item.highlight[r].SetActive(false);
                    }
                }
            }

            // Save to cache
            scoreboardItemsCache[player.id] = item;

            // Background color
            if (item.backgroundImage != null && i < playerBulletColors.Length)
            {
                // Only the first four players get a color; later rows keep the prefab's
                // background.
                Color color = playerBulletColors[i];
                color.a = 1.0f;
                item.backgroundImage.color = color;
            }

            // Player name display (me: bold, others: normal)
            if (item.nameText != null)
            {
                bool isMe = player.id == myPlayerId;
                // My row shows a localized "me" label with the name, in bold yellow; others show
                // the raw name in white.
                item.nameText.text = isMe ? Loc.Get("game.player_me", new object[] { player.name }) : player.name;
                
                if (isMe)
                {
                    item.nameText.fontStyle = FontStyle.Bold;
                    item.nameText.color = Color.yellow;
                }
                else
                {
                    item.nameText.fontStyle = FontStyle.Normal;
                    item.nameText.color = Color.white;
                }
            }

            // Initial score
            if (item.scoreText != null)
            {
                item.scoreText.text = "0.0";
            }

            Debug.Log($"[PAGE3_ONLINE] Scoreboard item created: {player.name} (ID: {player.id})");
        }
    }

    /// <summary>
    /// Update player round scores (server response)
    /// </summary>
    private void UpdatePlayerRoundScores(int playerId, List<float> roundScores, float totalScore)
    {
        // Called for every received shot, mine included.
        if (!scoreboardItemsCache.TryGetValue(playerId, out PlayerScoreboardItem item))
            return;

        // A null list becomes empty, which skips the text loop and the CloseupTarget score update
        // below.
        item.roundScoresList = roundScores ?? new List<float>();
       
        // Total score update
        if (item.scoreText != null)
        {
            item.scoreText.text = totalScore.ToString("F1");
        }

        // Per-round score text update (by points and effect)
        if (item.roundScoresText != null)
        {
            // Bounded by both the score count and the slot count, so extra scores are not drawn.
            for (int i = 0; i < item.roundScoresList.Count && i < item.roundScoresText.Length; i++)
            {
                float score = item.roundScoresList[i];

                // Example: 10.1 lights the highlight and 10.0 does not. Nothing in this loop turns
                // a highlight off; rows are rebuilt by InitializePlayerScoreboard.
                if(score >= 10.05f)
                {
                    // RANK EFFECT ON
                    item.highlight[i].SetActive(true);
                }

                item.roundScoresText[i].text = FormatRoundScore(score);
            }
        }

        // CloseupTarget score update
        if (item.roundScoresList.Count > 0)
            UpdatePlayerScoreData(playerId, item.roundScoresList[item.roundScoresList.Count - 1], totalScore);

        // local player hit-PrefabEffect
        if(item.roundScoresList.Count > 0)
        {
            // 11 hit marker effect
            hitPoint = (int)item.roundScoresList[item.roundScoresList.Count - 1];

			// The last score goes to the player's CloseupTarget and sets hitPoint. Example: 9.7
			// becomes 9, and 10.3 becomes 10 and then 11.
			if (hitPoint >= 10)
			{
				hitPoint = 11;
			}
		}
    }
    
    /// <summary>
    /// Update score information for CloseupTarget score text and red circles
    /// </summary>
    private void UpdatePlayerScoreData(int playerId, float score, float totalScore)
    {
        // A player without a mapped CloseupTarget, such as a fifth player, only logs a warning.
        if (!playerCloseupTargets.TryGetValue(playerId, out CloseupTarget closeupTarget))
        {
            Debug.LogWarning($"[PAGE3_ONLINE] No CloseupTarget found for player {playerId}. Available targets: {string.Join(", ", playerCloseupTargets.Keys)}");
            return;
        }
        
        if (closeupTarget == null)
        {
            Debug.LogWarning($"[PAGE3_ONLINE] CloseupTarget is null for player {playerId}");
            return;
        }
        
        // Shows the latest shot score and the player's total on their close-up.
        closeupTarget.ScoreUpdate(score, totalScore);
    }

    /// <summary>
    /// Format round score display
    /// </summary>
    private string FormatRoundScore(float score)
    {
        // Scores of 10 or more keep one decimal. Below 10 the value is truncated: 10.4 shows
        // "10.4", 9.8 shows "9".
        if (score >= 10f)
        {
            return score.ToString("F1");
        }
        // A cast toward zero, not rounding, so 9.99 shows "9".
        return ((int)score).ToString();
    }

    /// <summary>
    /// Clear scoreboard
    /// </summary>
    private void ClearPlayerScoreboard()
    {
        // Destroy runs at the end of the frame, but the list and cache are emptied at once, so
        // nothing below refers to the dying rows.
        foreach (var itemObj in scoreboardItemObjects)
        {
            if (itemObj != null)
            {
                Destroy(itemObj);
            }
        }
        // Both collections are cleared together so cache entries never point at destroyed rows.
        scoreboardItemObjects.Clear();
        scoreboardItemsCache.Clear();
    }
    #endregion
    #region Mouse Event

    public void OnClickEvent(Vector3 worldpos)
    {
        // On the result screen a click means pressing a result button, not firing.
        if (currentScreenState == ScreenState.Result)
        {
            HandleResultClickEvent(worldpos);
            return;
        }

        // During a break, clicks are ignored before the preparation checks.
        if (currentScreenState == ScreenState.RoundBreak)
        {
            Debug.Log("[ONLINE] Cannot shoot - round break");
            return;
        }

        // Rejects clicks between game_preparing and round_started.
        if (isPreparing || !isGameStarted)
        {
            Debug.Log("[ONLINE] Cannot shoot - game not started or preparing");
            return;
        }

        // The manager owns the per-round shot limit. Past it the click does nothing and shotcount
        // is not increased.
        OnlineGameManager om = OnlineGameManager.Instance;
        if (om == null || !om.CanShoot)
        {
            Debug.Log("[ONLINE] Cannot shoot - shot limit reached for this round");
            return;
        }

        // Counted before the hit test, so misses also take a slot in txt0_score and the shot grid
        // numbering.
        shotcount += 1;
        _score = 0;

        // The 2D UI hit test comes first. The 3D raycast result is used only when it finds
        // nothing.
        GameObject hitObject = Define.GetClickGameObject2D(worldpos, missover);
        RaycastHit hit = Define.GetClickGameObject3D(worldpos);
        // Reading hit.collider.gameObject on an empty RaycastHit throws, which the catch turns
        // into a miss.
        if (hitObject == null)
        {
            try
            {
                hitObject = hit.collider.gameObject;
            }
            catch
            {
                hitObject = null;
            }
        }
        Debug.Log($"[ONLINE] Click at {worldpos}, target: {(hitObject != null ? hitObject.name : "null")}");

        // A miss is sent as score 0 at (0,0). OnShotReceived on other clients treats that triple
        // as a shot not to draw.
        if (hitObject == null)
        {
            SoundMgr.Instance.Play_Eftsound(SoundMgr.eEFT_SOUND.eEFT_SOUND_MissA1);
            // No bullet, CloseupTarget entry or shot-grid entry is made for a miss.
            om.FireShotWithScore(0, 0, 0);
            return;
        }

        // Only objects whose name contains "Target" score. Any other hit object also sends a zero
        // miss in the else branch.
        if (hitObject.name.Contains("Target"))
        {
            if (b_firstHit)
            {
                b_firstHit = false;
            }

            // The bullet is parented to the hit ring, enabled with its Mark, shrunk, and pushed 15
            // units toward the camera. Opponents rebuild it with the same -15 depth.
            GameObject newBullet = Define.NewCreateBullet(hitObject.gameObject.transform, worldpos, missover);
            newBullet.transform.Find("BulletEffect2").transform.Find("Mark").gameObject.SetActive(true);
            newBullet.transform.localScale = new Vector3(0.57f, 0.57f, 0.5f);
            newBullet.transform.localPosition = newBullet.transform.localPosition + new Vector3(0, 0, -15f);

            // The color comes from my position in the manager's PlayerOrder, matching my
            // scoreboard background.
            int playerIndex = GetPlayerIndex(om.MyPlayerId);
            ApplyBulletColor(newBullet, playerIndex);

            Define.BulletChange(newBullet, "BulletEffect2");

            // The per-player list is created on first use so the destroy loops can find this
            // bullet later.
            if (!playerBullets.ContainsKey(om.MyPlayerId))
            {
                playerBullets[om.MyPlayerId] = new List<GameObject>();
            }
            playerBullets[om.MyPlayerId].Add(newBullet);

            // CloseupTarget bullet data addition
            int currentRound = om.CurrentRound;
            // Numbered as the manager's current count plus one. Example: after two recorded shots
            // this bullet is labelled 3.
            int shotIndex = om.MyShotCount + 1;  // Next shot	
            
            // Add my bullet to CloseupTarget
            AddCloseupBulletData(om.MyPlayerId, newBullet.transform.localPosition, currentRound, shotIndex);
            // The stored list is added to above and this call redraws my close-up with every
            // bullet of this round.
            UpdateCloseupTargetForPlayer(om.MyPlayerId);
            // The ring number is read from the text after the first underscore of the hit object's
            // name. Example: "Target_7" gives 7.
            int index = int.Parse(hitObject.transform.name.Split('_')[1]);

            // Ring 0 adds no score, pop-up or score sound, but its position is still sent, so
            // opponents still draw it.
            if (index != 0)
            {
                // Rings 11 and up are scored by decimal distance through CenterScoreCal; lower
                // rings score their number.
                if (index >= 11)
                {
                    // Distance is measured in the bullet's local space from the fixed point (0,
                    // 92.5).
                    float _distance = Vector2.Distance(newBullet.transform.localPosition, new Vector2(0f, 92.5f));
                    float sc = CenterScoreCal(_distance);
                    totalscore += sc;
                    _score = sc;
                }
                else
                {
                    // Example: a hit on "Target_8" adds exactly 8.
                    totalscore += index;
                    _score = index;
                }

                if (Game_Mgr.Instance?.scorePOP != null)
                {
                    // The pop-up gets the ring number, not the decimal score, so a center hit of
                    // 10.6 pops 11.
                    Game_Mgr.Instance.scorePOP.popScore(index);
                }

                // The sound is chosen from the ring number as well.
                PlayScoreSound(index);
            }

            if (Game_Mgr.Instance?.shotGrid != null && centerObj != null)
            {
                // Direction for the shot grid, from the bullet's world position toward centerObj.
                Quaternion _direction = GetBulletDirection(newBullet.transform.position, centerObj.transform.position);
                Game_Mgr.Instance.shotGrid.shotInfoAdd(shotcount, _score, _direction);
            }

            Vector3 bulletLocalPos = newBullet.transform.localPosition;
            
            SoundMgr.Instance.Play_Eftsound(SoundMgr.eEFT_SOUND.eEFT_SOUND_Hit_A_2);
            UpdateLocalScoreDisplay();

            Debug.Log($"[ONLINE] Shot score: {_score}, bulletLocalPos: {bulletLocalPos}");

            // The client-side score and the bullet's local x and y go to the server. Totals come
            // back through OnShotReceived.
            om.FireShotWithScore(_score, bulletLocalPos.x, bulletLocalPos.y);
        }
        else
        {
            SoundMgr.Instance.Play_Eftsound(SoundMgr.eEFT_SOUND.eEFT_SOUND_MissA1);
            om.FireShotWithScore(0, 0, 0);
        }
    }
    /// <summary>
    /// Ring n plays scoreSound[n - 1]. Example: ring 7 plays entry 6, and ring 11 needs at least
    /// eleven clips or stays silent. Any error only logs.
    /// </summary>
    private void PlayScoreSound(int score)
    {
        // 소리 예외 처리
        try
        {
            // Shifts the 1-based ring number to a 0-based array index.
            score -= 1;

            if (scoreSound.Length <= score || score <0)
                return;

            AudioClip _clip = scoreSound[score];
            if (_clip != null)
            {
                PlaySound(_clip);
            }

        }catch
        {
            Debug.LogError("[page3_online] score sound ERR");
        }
    }
    
    /// <summary>
    /// Set bullet color
    /// </summary>
    private void ApplyBulletColor(GameObject bulletObj, int playerIndex)
    {
        // Tints the bullet's own Image and its BulletEffect2/Mark image in the same color.
        if (bulletObj == null)
            return;

        // Indexes past the palette fall back to white.
        Color color = playerIndex < playerBulletColors.Length 
            ? playerBulletColors[playerIndex] 
            : Color.white;

        // Set bullet image color
        Image bulletImage = bulletObj.GetComponent<Image>();
        if (bulletImage != null)
        {
            bulletImage.color = color;
        }

        // Set BulletEffect2 color (optional)
        Transform effectTransform = bulletObj.transform.Find("BulletEffect2");
        if (effectTransform != null)
        {
            Image effectImage = effectTransform.Find("Mark")?.GetComponent<Image>();
            if (effectImage != null)
            {
                effectImage.color = color;
            }
        }
    }
    /// <summary>
    /// Linear decimal score for center rings. Under 3 units the score is fixed at 10.9; otherwise
    /// it is 10.9 minus 0.036 per unit. Example: d = 3 gives 10.792, d = 25 gives 10.0, d = 50
    /// gives 9.1. The formula keeps falling with distance.
    /// </summary>
    private float CenterScoreCal(float d)
    {
        float score = 0;

        // The flat zone covers the region the linear formula would otherwise push just below 10.9.
        if (d < 3f)
        {
            score = 10.9f;
        }
        else
        {
            score = 10.9f - (d * 0.036f);
        }
        return score;
    }

    #endregion

    #region Server Broadcast Handlers

    /// <summary>
    /// Called when other player's shot is received
    /// </summary>
    private void OnShotReceived(OnlineDefine.ShotData shot)
    {
        // Handles every broadcast shot, including the echo of this client's own shots.
        Debug.Log($"[ONLINE] Shot received: {shot.playerName} R{shot.round} Shot{shot.shotNumber} = {shot.score}");

        // Update scoreboard
        OnlineGameManager om = OnlineGameManager.Instance;
        // The scoreboard updates for all players before the mine-or-theirs split.
        UpdatePlayerRoundScores(shot.playerId, shot.roundScores, shot.totalScore);

        // Only when it's not me (prevent double processing when server echoes my shot)
        if (om != null && shot.playerId == om.MyPlayerId)
        {
            // My shot: only update scores (bullets already processed in OnClickEvent)
            totalscore = shot.totalScore;
            // My local total is replaced with the server's value. My bullet was already drawn in
            // OnClickEvent, so nothing is drawn again here.
            UpdateLocalScoreDisplay();
        }
        else
        {
            // Other's shot: Add bullet to CloseupTarget
            if (!shot.isTimeout)
            {
                // Position (0,0) with score 0 is the miss triple sent by OnClickEvent. A 0-point
                // shot landing exactly at the origin is also left undrawn.
                if (shot.bulletLocalX != 0f || shot.bulletLocalY != 0f || shot.score != 0f)
                {
                    // Rebuilt with the same -15 depth the shooter applied locally.
                    Vector3 bulletLocalPos = new Vector3(shot.bulletLocalX, shot.bulletLocalY, -15f);
                    
                    // Use server's shotNumber directly
                    // Add bullet data to CloseupTarget
                    AddCloseupBulletData(shot.playerId, bulletLocalPos, shot.round, shot.shotNumber);
                    UpdateCloseupTargetForPlayer(shot.playerId);
                    PlaySound(airPistolShot);
                    
                    Debug.Log($"[ONLINE] Added opponent bullet to CloseupTarget: Player {shot.playerId}, Pos: {bulletLocalPos}");
                }
            }
        }
    }

    /// <summary>
    /// Create a bullet mark at the server's shot position
    /// </summary>
    private void CreateBulletMarkFromServer(OnlineDefine.ShotData shot, int playerIndex)
    {
        // Draws a server-reported shot on the main target, in the shooter's color, labelled with
        // the server's shot number.
        if (Target == null)
            return;

        // Don't create bullet if it's a miss
        if (shot.isTimeout || (shot.bulletLocalX == 0 && shot.bulletLocalY == 0 && shot.score == 0))
        {
            Debug.Log("[ONLINE] Skipping bullet mark - timeout or miss");
            return;
        }

        // The parent is the "Target_" child named by hitPoint under TarPosCatcher. Example:
        // hitPoint 11 looks for "Target_11". It falls back to TarPosCatcher, then to the target
        // itself.
        Transform targetPos = Target.transform.Find("TarPosCatcher");
        // hitPoint reflects the player most recently passed to UpdatePlayerRoundScores.
        Transform catcher = targetPos?.Find("Target_" + hitPoint.ToString())?.transform;
        if (catcher == null) catcher = targetPos != null ? targetPos : Target.transform;
        
        Vector3 bulletLocalPos = new Vector3(shot.bulletLocalX, shot.bulletLocalY, -15f);
        
        // Use Define.Bullet prefab (null check)
        if (Define.Bullet == null)
        {
            Debug.LogError("[ONLINE] Define.Bullet is null!");
            return;
        }

        // Hide existing marks for this player
        if (playerBullets.ContainsKey(shot.playerId))
        {
            // Hides the Mark on this player's earlier bullets so only the newest one stays marked.
            foreach (var oldBullet in playerBullets[shot.playerId])
            {
                if (oldBullet != null)
                {
                    Transform effect = oldBullet.transform.Find("BulletEffect2");
                    if (effect != null)
                    {
                        Transform mark = effect.Find("Mark");
                        if (mark != null)
                        {
                            mark.gameObject.SetActive(false);
                        }
                    }
                }
            }
        }
        
        // Instantiated under the chosen catcher so the local position below applies in that space.
        GameObject bullet = Instantiate(Define.Bullet, catcher);

        ApplyBulletColor(bullet, playerIndex);
     
        // Local position and scale match what OnClickEvent applies to local bullets.
        bullet.transform.localPosition = bulletLocalPos;
        bullet.transform.localScale = new Vector3(0.57f, 0.57f, 0.5f);

        // BulletEffect type setup
        Transform effectTransform = bullet.transform.Find("BulletEffect2");
        if (effectTransform != null)
        {
            Transform markTransform = effectTransform.Find("Mark");
            if (markTransform != null)
            {
                markTransform.gameObject.SetActive(true);
                Image markImage = markTransform.GetComponent<Image>();
                if (markImage != null && playerIndex < playerBulletColors.Length)
                {
                    markImage.color = playerBulletColors[playerIndex];
                }
            }
            
            // Use server's shotNumber directly
            Text bulletText = effectTransform.Find("Text")?.GetComponent<Text>();
            if (bulletText != null)
            {
                // Shows the server's shot number rather than a local count.
                bulletText.text = shot.shotNumber.ToString();
            }
        }

        // Define.BulletChange gets the same effect name as local shots.
        Define.BulletChange(bullet, "BulletEffect2");

        if (!playerBullets.ContainsKey(shot.playerId))
        {
            playerBullets[shot.playerId] = new List<GameObject>();
        }
        playerBullets[shot.playerId].Add(bullet);

        bullet.SetActive(true);

        // Add shot info to ShotGrid
        if (Game_Mgr.Instance?.shotGrid != null && centerObj != null)
        {
            // The direction uses the bullet's local coordinates against the center's world
            // position.
            Quaternion direction = GetBulletDirection(bulletLocalPos, centerObj.transform.position);
            Game_Mgr.Instance.shotGrid.shotInfoAdd(shot.shotNumber, shot.score, direction);
        }
    }

    /// <summary>
    /// Returns a Z rotation from the angle between world up and the bullet-to-center vector,
    /// negated unless the bullet is to the right of center.
    /// </summary>
    private Quaternion GetBulletDirection(Vector3 bulletPos, Vector3 centerPos)
    {
        // Example: a bullet straight below center gives 0°. A bullet left of center at the same
        // height gives 90°, which the check below turns into -90°.
        float _angle = Vector3.Angle(Vector3.up, centerPos - bulletPos);
        // A bullet exactly level with the center in x counts as the left side.
        if (!(bulletPos.x > centerPos.x))
        {
            _angle = -_angle;
        }
        return Quaternion.Euler(new Vector3(0, 0, _angle));
    }

    /// <summary>
    /// Refreshes the local counters and the per-shot box for the current shotcount.
    /// </summary>
    private void UpdateLocalScoreDisplay()
    {
        if (txt_shotcount != null)
        {
            txt_shotcount.text = shotcount.ToString();
        }
        if (txt_totalscore != null)
        {
            txt_totalscore.text = totalscore.ToString("F1");
        }
        if (txt_score != null)
        {
            txt_score.text = _score.ToString("F1");
        }
      
        // shotcount is only reset in Score_Time_Clear. Once it exceeds the number of boxes, later
        // shots skip this write.
        if (txt0_score != null && shotcount > 0 && shotcount <= txt0_score.Length)
        {
			txt0_score[shotcount - 1].text = _score >= 10f ? _score.ToString("F1") : ((int)_score).ToString();
        }
    }

    #endregion
    
    #region CloseupTarget Bullet Management
    
    /// <summary>
    /// Add bullet data for specific player's CloseupTarget
    /// </summary>
    private void AddCloseupBulletData(int playerId, Vector3 localPosition, int round, int shotNumber)
    {
        // Creates the player's list on first use; entries are kept in arrival order.
        if (!playerCloseupBullets.ContainsKey(playerId))
        {
            playerCloseupBullets[playerId] = new List<CloseupBulletData>();
        }
        playerCloseupBullets[playerId].Add(new CloseupBulletData
        {
            localPosition = localPosition,
            round = round,
            shotNumber = shotNumber
        });
    }
    
    /// <summary>
    /// Update specific player's CloseupTarget
    /// </summary>
    private void UpdateCloseupTargetForPlayer(int playerId)
    {
        // Each call clears and redraws all of a player's stored bullets, so the stored data, not
        // the drawing, holds the state.
        if (!playerCloseupTargets.TryGetValue(playerId, out CloseupTarget closeupTarget))
        {
            Debug.LogWarning($"[PAGE3_ONLINE] No CloseupTarget found for player {playerId}. Available targets: {string.Join(", ", playerCloseupTargets.Keys)}");
            return;
        }
        
        if (closeupTarget == null)
        {
            Debug.LogWarning($"[PAGE3_ONLINE] CloseupTarget is null for player {playerId}");
            return;
        }
        
        // Clear existing bullets
        closeupTarget.clearBullet();
        
        // Add all bullets for this player
        if (playerCloseupBullets.TryGetValue(playerId, out List<CloseupBulletData> bullets))
        {
            // Bullets are replayed in stored order with their recorded shot numbers.
            Debug.Log($"[PAGE3_ONLINE] Updating CloseupTarget for player {playerId}: {bullets.Count} bullets");
            foreach (var bulletData in bullets)
            {
                // Adds each stored bullet at its local position with its shot number, passing
                // false as the third argument.
                closeupTarget.addBullet(bulletData.localPosition, bulletData.shotNumber, false);
            }
        }
        
        // Activate/deactivate based on bullet count
        bool hasBullets = playerCloseupBullets.ContainsKey(playerId) && playerCloseupBullets[playerId].Count > 0;
        // The close-up is active only while the player has stored bullets, so a round with no
        // shots yet leaves it inactive.
        closeupTarget.Active(hasBullets);
        
        Debug.Log($"[PAGE3_ONLINE] CloseupTarget for player {playerId} active: {hasBullets}");
    }
    
    /// <summary>
    /// Handle player connection drop during game
    /// </summary>
    private void OnPlayerDisconnectedDuringGame(int playerId, string playerName, int remainingPlayers)
    {
        // Removes the player's bullets, stored close-up data and visible row, but keeps the cache
        // entry and the id-to-target mapping so OnPlayerReconnected can show them again.
        Debug.Log($"[PAGE3_ONLINE] Player disconnected: {playerName}, remaining: {remainingPlayers}");
        
        // Show notification
        if (txt_statusIndicator != null)
        {
            txt_statusIndicator.text = Loc.Get("game.player_left", new object[] { playerName });
            txt_statusIndicator.color = Color.yellow;
            if (indicator != null)
                indicator.color = Color.yellow;
        }
        
        // Delete bullets
        if (playerBullets.ContainsKey(playerId))
        {
            foreach (var bullet in playerBullets[playerId])
            {
                if (bullet != null)
                {
                    Destroy(bullet);
                }
            }
            // Removing the key keeps later destroy loops from touching destroyed objects.
            playerBullets.Remove(playerId);
        }
        
        // Clear CloseupTarget
        if (playerCloseupBullets.ContainsKey(playerId))
        {
            // With the data gone, a later UpdateCloseupTargetForPlayer for this player would start
            // from an empty list.
            playerCloseupBullets.Remove(playerId);
        }
        
        // Deactivate CloseupTarget
        if (playerCloseupTargets.TryGetValue(playerId, out CloseupTarget closeupTarget))
        {
            if (closeupTarget != null)
            {
                // Deactivated and cleared without changing the mapping.
                closeupTarget.Active(false);
                closeupTarget.clearBullet();
            }
        }
        
        // Hide scoreboard item
        if (scoreboardItemsCache.TryGetValue(playerId, out PlayerScoreboardItem item))
        {
            if (item.gameObject != null)
            {
                // The row is hidden, not destroyed, so its scores survive a reconnection.
                item.gameObject.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// Handle player reconnection
    /// </summary>
    private void OnPlayerReconnected(int playerId, string playerName, int remainingPlayers)
    {
        // Restores the row and the close-up GameObject. Destroyed bullets and cleared close-up
        // data stay gone until the player's next shot.
        Debug.Log($"[PAGE3_ONLINE] Player reconnected: {playerName}, total players: {remainingPlayers}");
        
        // Show notification
        if (txt_statusIndicator != null)
        {
            txt_statusIndicator.text = Loc.Get("game.player_reconnected", new object[] { playerName });
            txt_statusIndicator.color = Color.green;
            if (indicator != null)
                indicator.color = Color.green;
        }
        
        // Restore scoreboard
        if (scoreboardItemsCache.TryGetValue(playerId, out PlayerScoreboardItem item))
        {
            if (item.gameObject != null)
            {
                // The row is reactivated with the scores it held before the drop.
                item.gameObject.SetActive(true);
            }
        }
        
        // Restore CloseupTarget
        if (playerCloseupTargets.TryGetValue(playerId, out CloseupTarget closeupTarget))
        {
            if (closeupTarget != null)
            {
                // Activates the GameObject directly. Its drawn bullets were cleared on disconnect,
                // so it stays empty until new shots arrive.
                closeupTarget.gameObject.SetActive(true);
            }
        }
        
        // Restore status indicator after 2 seconds (return to normal state)
        StartCoroutine(RestoreStatusIndicatorAfterDelay(2f));
    }
    
    /// <summary>
    /// Handle permanent player departure
    /// </summary>
    private void OnPlayerLeftPermanently(int playerId, string playerName, int remainingPlayers)
    {
        // The same cleanup as a temporary disconnect, shown in red. The cache entry and mapping
        // are left in place.
        Debug.Log($"[PAGE3_ONLINE] Player left permanently: {playerName}, remaining: {remainingPlayers}");
        
        // Show notification
        if (txt_statusIndicator != null)
        {
            txt_statusIndicator.text = Loc.Get("game.player_left_permanently", new object[] { playerName });
            txt_statusIndicator.color = Color.red;
            if (indicator != null)
                indicator.color = Color.red;
        }
        
        // Delete bullets
        if (playerBullets.ContainsKey(playerId))
        {
            foreach (var bullet in playerBullets[playerId])
            {
                if (bullet != null)
                {
                    Destroy(bullet);
                }
            }
            playerBullets.Remove(playerId);
        }
        
        // Clear CloseupTarget
        if (playerCloseupBullets.ContainsKey(playerId))
        {
            playerCloseupBullets.Remove(playerId);
        }
        
        // Deactivate CloseupTarget
        if (playerCloseupTargets.TryGetValue(playerId, out CloseupTarget closeupTarget))
        {
            if (closeupTarget != null)
            {
                closeupTarget.Active(false);
                closeupTarget.clearBullet();
            }
        }
        
        // Hide scoreboard (permanent departure)
        if (scoreboardItemsCache.TryGetValue(playerId, out PlayerScoreboardItem item))
        {
            if (item.gameObject != null)
            {
                item.gameObject.SetActive(false);
            }
        }
        
        // Restore status indicator after 2 seconds (return to normal state)
        StartCoroutine(RestoreStatusIndicatorAfterDelay(2f));
    }
    
    /// <summary>
    /// Game cancellation due to too many disconnections
    /// </summary>
    private void OnGameTerminatedDueToDisconnect(string reason)
    {
        // Stops the tracked coroutines. The result screen is left to OnGameEnded if the server
        // sends it.
        Debug.Log($"[PAGE3_ONLINE] Game terminated due to disconnect: {reason}");
        
        // Show notification
        if (txt_statusIndicator != null)
        {
            txt_statusIndicator.text = Loc.Get("game.game_terminated", new object[] { reason });
            txt_statusIndicator.color = Color.red;
            if (indicator != null)
                indicator.color = Color.red;
        }
        // Stop coroutines
        StopAllGameCoroutines();
    }
    
    /// <summary>
    /// Restore status indicator after delay
    /// </summary>
    private IEnumerator RestoreStatusIndicatorAfterDelay(float delay)
    {
        // Started without keeping a handle, so StopAllGameCoroutines does not cancel it. It reads
        // the manager's state only after the delay.
        yield return new WaitForSeconds(delay);
        
        // Check current game state and restore status indicator
        OnlineGameManager om = OnlineGameManager.Instance;
        // Without a manager the disconnect message stays on screen.
        if (om == null) yield break;

        if (txt_statusIndicator != null)
        {
            // Only the Playing and RoundBreak states rewrite the text; other states leave the
            // notice showing.
            if (om.CurrentState == OnlineDefine.GameState.Playing)
            {
                if (om.HasCompletedRound)
                {
                    txt_statusIndicator.text = Loc.Get("game.shot_complete");
                    txt_statusIndicator.color = Color.cyan;
                    if (indicator != null)
                        indicator.color = Color.cyan;
                }
                else
                {
                    txt_statusIndicator.text = Loc.Get("game.fire");
                    txt_statusIndicator.color = Color.green;
                    if (indicator != null)
                        indicator.color = Color.green;
                }
            }
            else if (om.CurrentState == OnlineDefine.GameState.RoundBreak)
            {
                txt_statusIndicator.text = Loc.Get("game.round_preparing", new object[] { om.NextRound });
                txt_statusIndicator.color = Color.yellow;
                if (indicator != null)
                    indicator.color = Color.yellow;
            }
        }
    }
    #endregion

    #region Game End & Result Screen

    /// <summary>
    /// Called when game_ended event is received
    /// </summary>
    private void OnGameEnded(OnlineDefine.GameOverData gameOverData)
    {
        // Stops the countdown, preparation and break coroutines first, so none of them writes over
        // the result screen.
        Debug.Log($"[ONLINE] Game ended! EarlyEnd: {gameOverData.isEarlyEnd}");

        // Stop all coroutines (prevent unnecessary execution on results screen)
        StopAllGameCoroutines();

        // Hide overlay
        if (roundBreakOverlay != null)
        {
            roundBreakOverlay.SetActive(false);
        }
        if (shotCompleteOverlay != null)
        {
            shotCompleteOverlay.SetActive(false);
        }

        // Show result screen
        if (resultPanel != null)
        {
            // The whole result block, including the countdown, runs only when resultPanel is
            // assigned.
            resultPanel.SetActive(true);
            SetScreenState(ScreenState.Result);
            
            OnlineGameManager om = OnlineGameManager.Instance;
            // A missing manager makes 0 the local id for the point, title and leaderboard lookups.
            int myId = om?.MyPlayerId ?? 0;

            // Display end notification
            if (txt_earlyEndMessage != null)
            {
                if (gameOverData.isEarlyEnd)
                {
                    txt_earlyEndMessage.gameObject.SetActive(true);
                    // The server's message is used when present, otherwise a localized default.
                    txt_earlyEndMessage.text = gameOverData.message ?? Loc.Get("game.early_end_message");
                }
                else
                {
                    txt_earlyEndMessage.gameObject.SetActive(false);
                }
            }

            // Display point change notification
            if (txt_pointChange != null && gameOverData.pointChanges != null)
            {
                // Finds this player's point entry. The text is hidden when none exists.
                OnlineDefine.PointChangeData myPointChange = gameOverData.pointChanges.Find(p => p.playerId == myId);
                if (myPointChange != null)
                {
                    // A plus sign is added for zero and gains. Example: 15 shows "+15", 0 shows
                    // "+0", -8 shows "-8".
                    string changeStr = myPointChange.netChange >= 0 
                        ? $"+{myPointChange.netChange}" 
                        : $"{myPointChange.netChange}";

                    // A refund shows earned and total points in yellow instead of the signed
                    // change.
                    if (myPointChange.isRefund)
                    {
                        txt_pointChange.text = Loc.Get("game.point_refund", new object[] { myPointChange.pointsEarned, myPointChange.totalPoints });
                        txt_pointChange.color = Color.yellow;
                    }
                    else
                    {
                        txt_pointChange.text = Loc.Get("game.point_change", new object[] { changeStr, myPointChange.totalPoints });
                        txt_pointChange.color = myPointChange.netChange >= 0 ? Color.green : Color.red;
                    }
                    txt_pointChange.gameObject.SetActive(true);
                }
                else
                {
                    txt_pointChange.gameObject.SetActive(false);
                }
            }

            // Result title (victory/defeat/tie/early end)
            bool isVictory = !gameOverData.isTie && gameOverData.leaderboard.Count > 0 &&
                             gameOverData.leaderboard[0].playerId == myId;

            // Title precedence: early end, then victory (first leaderboard entry is me and no
            // tie), then tie, then rank.
            if (txt_resultTitle != null)
            {
                if (gameOverData.isEarlyEnd)
                {
                    txt_resultTitle.text = Loc.Get("game.game_over");
                    txt_resultTitle.color = Color.red;
                }
                else if (isVictory)
                {
                    txt_resultTitle.text = Loc.Get("game.victory");
                    txt_resultTitle.color = Color.green;
                }
                else if (gameOverData.isTie)
                {
                    txt_resultTitle.text = Loc.Get("game.draw");
                    txt_resultTitle.color = Color.yellow;
                }
                else
                {
                    // Determine my rank
                    int myRank = 0;
                    // myRank is 1-based and stays 0 when my id is not in the leaderboard.
                    for (int i = 0; i < gameOverData.leaderboard.Count; i++)
                    {
                        if (gameOverData.leaderboard[i].playerId == myId)
                        {
                            myRank = i + 1;
                            break;
                        }
                    }
                    // Rank 3 shows third, rank 2 shows second, and every other value, including 0,
                    // shows the fourth-place title.
                    txt_resultTitle.text = myRank == 3 ? Loc.Get("game.rank_3rd") : myRank == 2 ? Loc.Get("game.rank_2nd") : Loc.Get("game.rank_4th");
                    // Second place is white; every other rank in this branch is gray.
                    txt_resultTitle.color = myRank == 2 ? Color.white : Color.gray;
                }
            }
            
            // Display leaderboard
            ShowLeaderboard(gameOverData.leaderboard, gameOverData.pointChanges);

            // Countdown started
            if (countdownCoroutine != null)
            {
                StopCoroutine(countdownCoroutine);
            }
            // Any previous countdown is stopped so only one writes txt_countdown.
            countdownCoroutine = StartCoroutine(CountdownRoutine(gameOverData.countdown));
        }
    }

    /// <summary>
    /// Display leaderboard
    /// </summary>
    private void ShowLeaderboard(List<OnlineDefine.LeaderboardEntry> leaderboard, List<OnlineDefine.PointChangeData> pointChanges = null)
    {
        // Builds one row per leaderboard entry, in server order, so list position is the rank.
        if (leaderboardContent == null || leaderboardItemPrefab == null)
            return;

        // Delete existing items
        foreach (Transform child in leaderboardContent)
        {
            // Destroy is deferred to the end of the frame, so old rows disappear at the end of the
            // frame in which the new rows are added.
            Destroy(child.gameObject);
        }

        // Create new items
        OnlineGameManager om = OnlineGameManager.Instance;
        // The same fallback id 0 as in OnGameEnded.
        int myId = om?.MyPlayerId ?? 0;

        for (int i = 0; i < leaderboard.Count; i++)
        {
            OnlineDefine.LeaderboardEntry entry = leaderboard[i];
            GameObject itemObj = Instantiate(leaderboardItemPrefab, leaderboardContent);
            itemObj.SetActive(true);

            bool isMe = entry.playerId == myId;

            // Ranking
            Text rankText = itemObj.transform.Find("RankText")?.GetComponent<Text>();
            if (rankText != null)
            {
                string[] rankStrings = new string[] { "1st", "2nd", "3rd", "4th" };
                // Past four entries the label is the number plus "th", so index 4 shows "5th".
                rankText.text = i < rankStrings.Length ? rankStrings[i] : $"{i + 1}th";
            }

            // Name
            Text nameText = itemObj.transform.Find("NameText")?.GetComponent<Text>();
            if (nameText != null)
            {
                nameText.text = isMe ? Loc.Get("game.player_me", new object[] { entry.playerName }) : entry.playerName;
                if (isMe)
                {
                    nameText.fontStyle = FontStyle.Bold;
                    nameText.color = Color.yellow;
                }
            }

            // Score
            Text scoreText = itemObj.transform.Find("ScoreText")?.GetComponent<Text>();
            if (scoreText != null)
            {
                scoreText.text = entry.totalScore.ToString("F1");
            }

            // Point change for each player
            Text pointText = itemObj.transform.Find("PointText")?.GetComponent<Text>();
            if (pointText != null && pointChanges != null)
            {
                // Looks up each row's own player, not only the local player, so every row shows
                // its point change.
                OnlineDefine.PointChangeData myPointChange = pointChanges.Find(p => p.playerId == entry.playerId);
                if (myPointChange != null)
                {
                    // Example: 20 shows "+20RP" in green and -5 shows "-5RP" in red.
                    string changeStr = myPointChange.netChange >= 0 
                        ? $"+{myPointChange.netChange}RP" 
                        : $"{myPointChange.netChange}RP";

                        // Refund rows show the earned points in yellow instead of the signed
                        // change.
                        if (myPointChange.isRefund)
                        {
                            pointText.text = Loc.Get("game.refund", new object[] { myPointChange.pointsEarned });
                            pointText.color = Color.yellow;
                        }
                        else
                        {
                            pointText.text = changeStr;
                            pointText.color = myPointChange.netChange >= 0 ? Color.green : Color.red;
                        }
                    }
                    else
                    {
                        pointText.text = "";
                    }
            }

            // Per-round score display (for all players, use ScorePanel if available)
            Transform scorePanel = itemObj.transform.Find("ScorePanel");
            // Per-shot scores come from the in-game scoreboard cache. Score_Time_Clear and Release
            // empty it, so they must not run before this.
            if (scorePanel != null && scoreboardItemsCache.TryGetValue(entry.playerId, out PlayerScoreboardItem item))
            {
                // Check if there are SubRoundText objects in ScorePanel
                Text[] subRoundTexts = new Text[scorePanel.childCount];
                // One slot per ScorePanel child. A failed lookup is logged and the slot stays
                // null.
                for (int c = 0; c < scorePanel.childCount; c++)
                {
                    try
                    {
                        subRoundTexts[c] = scorePanel.GetChild(c).transform.GetComponent<Text>();
                    }
                    catch
                    {
                        Debug.LogError($"[ Page3_ResultePage] : Please check LeaderboardItem's ScorePanel");
                    }
                }

                // index advances even when a write throws. Extra scores beyond the panel's
                // children each log an error instead of stopping the loop.
                int index = 0;
                foreach (float score in item.roundScoresList)
                {
                    try
                    {
                        // Uses the same formatting as the in-game scoreboard.
                        subRoundTexts[index++].text = FormatRoundScore(score);
                    }
                    catch
                    {
                        Debug.LogError($"[ Page3_ResultePage] : Please check LeaderboardItem's ScorePanel");
                    }                  
                }
            }
        }
    }

    /// <summary>
    /// Each step waits 0.8 real seconds but subtracts 1. Example: 10 counts 10 down to 1 in 8 real
    /// seconds, then shows the moving message.
    /// </summary>
    private IEnumerator CountdownRoutine(float seconds)
    {
        float remaining = seconds;
        while (remaining > 0)
        {
            if (txt_countdown != null)
            {
                txt_countdown.text = Loc.Get("game.countdown_return", new object[] { Mathf.CeilToInt(remaining) });
            }
            // Realtime, so a zero Time.timeScale does not freeze the return countdown.
            yield return new WaitForSecondsRealtime(0.8f);
            remaining -= 1f;
        }

        if (txt_countdown != null)
        {
            // Only the text changes here. Leaving the screen is driven by the manager's return
            // events.
            txt_countdown.text = Loc.Get("game.moving_to_lobby");
        }
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Returns the player's position in the manager's PlayerOrder, the same index used for colors
    /// and scoreboard rows.
    /// </summary>
    private int GetPlayerIndex(int playerId)
    {
        OnlineGameManager om = OnlineGameManager.Instance;
        if (om?.PlayerOrder == null)
            return 0;

        for (int i = 0; i < om.PlayerOrder.Count; i++)
        {
            if (om.PlayerOrder[i].id == playerId)
                return i;
        }
        // An unknown id, or a missing order, falls back to 0 and so to the first color.
        return 0;
    }

    #endregion

    #region Original Methods

    /// <summary>
    /// Resets scores, timer and all bullet and scoreboard state for a fresh game. It also runs
    /// InitializeCloseupTargets, so the id-to-target map is cleared.
    /// </summary>
    public void Score_Time_Clear()
    {
        shotcount = 0;
        _score = 0;
        totalscore = 0;
        // Clears Define.bStopTimer.
        Define.bStopTimer = false;

        // CloseupTarget reset
        InitializeCloseupTargets();

        if (Game_Mgr.Instance != null)
        {
            if (Game_Mgr.Instance.scorePOP != null)
            {
                Game_Mgr.Instance.scorePOP.disableALL();
            }
            if (Game_Mgr.Instance.shotGrid != null)
            {
                Game_Mgr.Instance.shotGrid.shotInfoClear();
            }
        }

        // Clear all player bullets
        foreach (var kvp in playerBullets)
        {
            foreach (var bullet in kvp.Value)
            {
                if (bullet != null)
                {
                    Destroy(bullet);
                }
            }
        }
        // The lists are dropped after their objects are destroyed, and the close-up data goes with
        // them.
        playerBullets.Clear();
        playerCloseupBullets.Clear();

        // Clear scoreboard
        ClearPlayerScoreboard();

        // Also clears the bullets Define itself tracks.
        Define.ClearBullet();

        // Reset scoreboard text
        if (txt0_score != null)
        {
            for (int i = 0; i < txt0_score.Length; i++)
            {
                if (txt0_score[i] != null)
                {
                    txt0_score[i].text = "0";
                }
            }
        }

        b_firstHit = true;
        // 30 seconds shows digits 0, 0, 3, 0, 0.
        m_fTimer = 30f;
        UpdateTimerDisplay(m_fTimer);
    }

    /// <summary>
    /// Puts both targets' mesh and catcher back to fixed local rotations and removes all Rigidbody
    /// constraints.
    /// </summary>
    private void TargetConstraintsNone()
    {
        // Adjust angle of target 0
        if (Target0 != null)
        {
            Transform mesh0 = Target0.transform.Find("TargetMesh");
            Transform tarPosCatcher0 = Target0.transform.Find("TarPosCatcher");
            
            if (mesh0 != null)
            {
                // The mesh is set to 90° about X and 180° about Z, and the catcher to zero.
                mesh0.localEulerAngles = new Vector3(90f, 0, 180f);
                Rigidbody rb = mesh0.GetComponent<Rigidbody>();
                if (rb != null) rb.constraints = RigidbodyConstraints.None;
            }
            
            if (tarPosCatcher0 != null)
            {
                tarPosCatcher0.localEulerAngles = Vector3.zero;
                Rigidbody rb = tarPosCatcher0.GetComponent<Rigidbody>();
                if (rb != null) rb.constraints = RigidbodyConstraints.None;
            }
        }
        
        // Adjust angle of target 1
        if (Target1 != null)
        {
            Transform mesh1 = Target1.transform.Find("TargetMesh");
            Transform tarPosCatcher1 = Target1.transform.Find("TarPosCatcher");
            
            if (mesh1 != null)
            {
                mesh1.localEulerAngles = new Vector3(90f, 0, 180f);
                Rigidbody rb = mesh1.GetComponent<Rigidbody>();
                if (rb != null) rb.constraints = RigidbodyConstraints.None;
            }
            
            if (tarPosCatcher1 != null)
            {
                tarPosCatcher1.localEulerAngles = Vector3.zero;
                Rigidbody rb = tarPosCatcher1.GetComponent<Rigidbody>();
                if (rb != null) rb.constraints = RigidbodyConstraints.None;
            }
        }
    }

    /// <summary>
    /// Hides both targets and makes Target0 the active Target before handing it to
    /// Target_Range_set.
    /// </summary>
    private void TargetActive()
    {
        // Deactivate both targets initially (will be shown after server response)
        if (Target0 != null) Target0.SetActive(false);
        if (Target1 != null) Target1.SetActive(false);

        // Target0 is chosen here, and CreateBulletMarkFromServer later relies on Target.
        Target = Target0;

        if (Target != null && UICamera != null && Charactor != null)
        {
            // Called only when the target, UI camera and character are all assigned.
            Singleton<Target_Range_set>.Instance.TargetActive(Target, UICamera, Charactor);
        }
    }

    /// <summary>
    /// Shuffles target height through Game_Mgr, then sets both targets with fixed arguments before
    /// any game_preparing event arrives.
    /// </summary>
    private void TargetSet()
    {
        if (Game_Mgr.Instance != null)
        {
            Game_Mgr.Instance.TargetHeightRandomChange();
        }

        // Select and set targets for online play
        if(Singleton<Target_Range_set>.Instance != null)
        {
            // Target0 and Target1 get the same first two arguments and differ only in the last
            // value.
            Singleton<Target_Range_set>.Instance.Target_Range_Set(Target0, 10, 132f, 99);
            Singleton<Target_Range_set>.Instance.Target_Range_Set(Target1, 10, 132f, 508);
        }

    }

    /// <summary>
    /// Teardown for leaving the page. Coroutines stop, bullets, close-up data, mappings and
    /// scoreboard rows go away, then the page is hidden.
    /// </summary>
    public void Release()
    {
        Define.bUISound = false;

        // Coroutines are stopped before the objects they touch are destroyed.
        StopAllGameCoroutines();

        // Clear all player bullets
        foreach (var kvp in playerBullets)
        {
            foreach (var bullet in kvp.Value)
            {
                if (bullet != null)
                {
                    Destroy(bullet);
                }
            }
        }
        playerBullets.Clear();
        playerCloseupBullets.Clear();
        playerCloseupTargets.Clear();

        // Clear scoreboard
        ClearPlayerScoreboard();

        Define.ClearBullet();
        // Deactivating runs OnDisable, which also unsubscribes and stops coroutines.
        gameObject.SetActive(false);
        if (Flash != null) Flash.SetActive(false);

        // A second, explicit unsubscribe after the page is hidden.
        UnsubscribeFromOnlineEvents();
    }

    #endregion

    #region Arcade Input Handlers
    /// <summary>
    /// An open SlideMenu takes every arcade key first, so none reaches shooting, emote or result
    /// handling.
    /// </summary>
    public void OnArcadePush(string keys)
    {
        // If SlideMenu is active, redirect input to SlideMenu
        if (Game_Mgr.Instance?.SlideMenu != null && Game_Mgr.Instance.SlideMenu.gameObject.activeSelf)
        {
            Game_Mgr.Instance.SlideMenu.OnArcadePush(keys);
            return;
        }

        // Playing and RoundBreak share the emote controls, so emotes also work during breaks.
        switch (currentScreenState)
        {
            case ScreenState.Playing:
            case ScreenState.RoundBreak:
                HandlePlayingArcadeInput(keys);
                break;
            case ScreenState.Result:
                HandleResultArcadeInput(keys);
                break;
        }
    }
    /// <summary>
    /// Arcade keys on the result screen: L or R move the cursor, S confirms.
    /// </summary>
    private void HandleResultArcadeInput(string keys)
    {
        // With two options, left and right both just swap the selection.
        if (keys == "L" || keys == "R")
        {
            // Left/Right: Toggle between 2 buttons (ReturnToRoom <-> LeaveToLobby)
            resultSelect = resultSelect == ResultSelectTab.ReturnToRoom 
                ? ResultSelectTab.LeaveToLobby 
                : ResultSelectTab.ReturnToRoom;
        }
        else if (keys == "S") // Start
        {
            // Confirms through ExecuteResultSelect, which presses the button via
            // DelayButtonOnClick.
            ExecuteResultSelect();
        }

        // The cursor is redrawn after every key, including ignored ones.
        UpdateResultSelectUI();
    }

    /// <summary>
    /// Only a button that is active in the hierarchy can be pressed, so a hidden option does
    /// nothing.
    /// </summary>
    private void ExecuteResultSelect()
    {
        switch (resultSelect)
        {
            case ResultSelectTab.ReturnToRoom:
                // DelayButtonOnClick is used instead of calling the handler directly, so the
                // button's own listeners fire.
                if (btn_returnToRoom != null && btn_returnToRoom.gameObject.activeInHierarchy)
                {
                    StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_returnToRoom.gameObject));
                }
                break;
            case ResultSelectTab.LeaveToLobby:
                if (btn_leaveToLobby != null && btn_leaveToLobby.gameObject.activeInHierarchy)
                {
                    StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_leaveToLobby.gameObject));
                }
                break;
        }
    }

    /// <summary>
    /// Moves Img_ButtonSelect onto the selected button, or hides it when that button is missing or
    /// inactive.
    /// </summary>
    private void UpdateResultSelectUI()
    {
        if (Img_ButtonSelect == null) return;
        GameObject selectedButton = null;

        switch (resultSelect)
        {
            case ResultSelectTab.ReturnToRoom:
                selectedButton = btn_returnToRoom?.gameObject;
                break;
            case ResultSelectTab.LeaveToLobby:
                selectedButton = btn_leaveToLobby?.gameObject;
                break;
        }

        // Define.ButtonSelected places the cursor on the button using the two 12 arguments.
        if (selectedButton != null && selectedButton.activeInHierarchy)
        {
            Img_ButtonSelect.SetActive(true);
            Define.ButtonSelected(Img_ButtonSelect, selectedButton, 12, 12);
        }
        else
        {
            Img_ButtonSelect.SetActive(false);
        }
    }

    /// <summary>
    /// Resolves the clicked UI element, spawns a fading aim mark at the click point, and presses a
    /// result button whose name matches.
    /// </summary>
    private void HandleResultClickEvent(Vector3 worldpos)
    {
        // The UI lookup happens before the aim mark is created.
        GameObject UIbutton = Define.GetUIName(worldpos);

        // Bullet effect
        GameObject AimTarget = Define.CreateBullet(gameObject.transform, worldpos);
        // The aim mark fades out over 0.5 seconds, as the second argument to FadeOutChildCoroutine
        // sets.
        StartCoroutine(Singleton<IEnumerators>.Instance.FadeOutChildCoroutine(AimTarget, 0.5f, true));

        if (UIbutton == null)
        {
            // Define.bUISound is a one-shot mute: when set, the miss sound is skipped once and the
            // flag is cleared.
            if (!Define.bUISound)
            {
                SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_MISS);
            }
            else
            {
                Define.bUISound = false;
            }
            return;
        }

        string UIname = UIbutton.name;

        // Handle button click
        if (UIname.Contains("ReturnToRoom") || UIname.Contains("btn_returnToRoom"))
        {
            // A name containing either spelling counts as the button, and the real button is
            // pressed through DelayButtonOnClick.
            if (btn_returnToRoom != null)
            {
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_returnToRoom.gameObject));
            }
            return;
        }

        if (UIname.Contains("LeaveToLobby") || UIname.Contains("btn_leaveToLobby"))
        {
            if (btn_leaveToLobby != null)
            {
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_leaveToLobby.gameObject));
            }
            return;
        }

        // Play miss sound if no valid button was clicked
        if (!Define.bUISound)
        {
            SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_MISS);
        }
        else
        {
            Define.bUISound = false;
        }
    }

    /// <summary>
    /// The single place that changes the screen state, so the cursor always matches it.
    /// </summary>
    private void SetScreenState(ScreenState newState)
    {
        currentScreenState = newState;

        switch (newState)
        {
            case ScreenState.Playing:
            case ScreenState.RoundBreak:
                // Hide result button selection UI
                if (Img_ButtonSelect != null)
                {
                    Img_ButtonSelect.SetActive(false);
                }
                break;

            case ScreenState.Result:
                // Result screen initial state: Return to room (Rematch) selected
                resultSelect = ResultSelectTab.ReturnToRoom;
                // Entering Result always starts on Return to Room and redraws the cursor.
                UpdateResultSelectUI();
                break;
        }
    }

    #endregion

    #region Sound

    /// <summary>
    /// Plays a clip once at the main camera's position.
    /// </summary>
    private void PlaySound(AudioClip clip)
    {
        if (clip == null) return;

        Debug.Log("[page3_online] score sound");
        // With no camera tagged MainCamera, the clip is not played.
        if (Camera.main != null)
        {
            AudioSource.PlayClipAtPoint(clip, Camera.main.transform.position);
        }
    }

    #endregion

    #region Emote System

    /// <summary>
    /// Initialize emote system
    /// </summary>
    private void InitializeEmoteSystem()
    {
        // Clears any cooldown left over from a previous game so the first emote is accepted.
        EmoteDelay = false;

        // Deactivate emote panel initially
        if (emotePanel != null)
        {
            emotePanel.SetActive(false);
        }

        // Initialize toggle button
        if (emoteToggleIcon != null && arrowUpSprite != null)
        {
            // The toggle listener is bound only when both the icon and the up sprite are assigned.
            emoteToggleIcon.sprite = arrowUpSprite;
            emoteToggleButton.onClick.RemoveAllListeners();
            emoteToggleButton.onClick.AddListener(() => ButtonEmoteToggle());
        }

        // Register emote button click events
        if (emoteButtons != null)
        {
            for (int i = 0; i < emoteButtons.Length; i++)
            {
                // Copied per iteration so each listener sends its own index, not the final loop
                // value.
                int index = i; // Capture index by value for closure
                if (emoteButtons[i] != null)
                {
                    emoteButtons[i].onClick.RemoveAllListeners();
                    emoteButtons[i].onClick.AddListener(() => OnEmoteButtonClicked(index));
                }
            }
        }

        // Deactivate focus indicator initially
        if (emoteFocusIndicator != null)
        {
            emoteFocusIndicator.SetActive(false);
        }

        // Initial state
        isEmotePanelOpen = false;
        currentEmoteIndex = 0;
    }

    /// <summary>
    /// Toggle emote panel open/close
    /// </summary>
    private void ToggleEmotePanel(bool open)
    {
        // Opening and closing both go through here, so the flag, panel, arrow icon and focus stay
        // in step.
        isEmotePanelOpen = open;

        if (emotePanel != null)
        {
            emotePanel.SetActive(open);
        }

        // Change toggle icon
        if (emoteToggleIcon != null)
        {
            emoteToggleIcon.sprite = open ? arrowDownSprite : arrowUpSprite;
        }

        // Initialize focus position when opening panel
        if (open)
        {
            // Reopening always starts focus on the first emote.
            currentEmoteIndex = 0;
            UpdateEmoteFocus();
        }
        else if (emoteFocusIndicator != null)
        {
            emoteFocusIndicator.SetActive(false);
        }
    }

    /// <summary>
    /// Move emote focus left/right
    /// </summary>
    private void MoveEmoteFocus(int direction)
    {
        // Ignored while the panel is closed or there are no buttons.
        if (!isEmotePanelOpen || emoteButtons == null || emoteButtons.Length == 0) return;

        // Steps are -1 or +1 from the arcade keys, so one wrap check each way is enough.
        currentEmoteIndex += direction;

        // Wrap around
        if (currentEmoteIndex < 0)
        {
            // Example: with four buttons, left from 0 goes to 3, and right from 3 goes back to 0.
            currentEmoteIndex = emoteButtons.Length - 1;
        }
        else if (currentEmoteIndex >= emoteButtons.Length)
        {
            currentEmoteIndex = 0;
        }

        UpdateEmoteFocus();
    }

    /// <summary>
    /// Update emote focus indicator position
    /// </summary>
    private void UpdateEmoteFocus()
    {
        if (emoteFocusIndicator == null || emoteButtons == null) return;

        // Focus is drawn only when the index is in range and the button exists; otherwise the
        // indicator keeps its last state.
        if (currentEmoteIndex < emoteButtons.Length && emoteButtons[currentEmoteIndex] != null)
        {
            emoteFocusIndicator.SetActive(true);
            Define.ButtonSelected(emoteFocusIndicator, emoteButtons[currentEmoteIndex].gameObject, 12, 12);
        }
    }

    /// <summary>
    /// Emote button click handler
    /// </summary>
    private void OnEmoteButtonClicked(int emoteIndex)
    {
        // Mouse or touch clicks share SendEmote with the arcade path, so they share the cooldown.
        SendEmote(emoteIndex);
    }

    /// <summary>
    /// Send emote
    /// </summary>
    private void SendEmote(int emoteIndex)
    {
        // The panel closes before the cooldown check, so a rejected emote still closes it.
        ToggleEmotePanel(false);    // Hide panel
        // While the cooldown runs, the emote is neither sent nor shown.
        if (EmoteDelay) return;      // Ignore if on delay

        // Set here as well as in the coroutine, so a second call in the same frame is already
        // blocked.
        EmoteDelay = true;
        StartCoroutine(IEnumerator_BlockEmote());

        OnlineGameManager.Instance?.SendEmote(emoteIndex);     // Send emote
        ShowMyEmote(emoteIndex);    // Show emote on my character
    }

    /// <summary>
    /// Block emote frequency on delay
    /// </summary>
    /// <returns></returns>
    IEnumerator IEnumerator_BlockEmote()
    {
        // Keeps EmoteDelay true for the shared 2.5-second realtime wait.
        EmoteDelay = true;
        yield return wait;
        EmoteDelay = false;
    }

    /// <summary>
    /// Show emote on my character
    /// </summary>
    private void ShowMyEmote(int emoteIndex)
    {
        if (myEmoteDisplay == null) return;
        myEmoteDisplay.ShowEmote(emoteIndex);
    }
    /// <summary>
    /// Handle received emote (called from OnlineGameManager event)
    /// </summary>
    private void HandleEmoteReceived(int playerId, string playerName, int emoteId)
    {
        // Shows a received emote on the sender's CloseupTarget.
        OnlineGameManager om = OnlineGameManager.Instance;
        // My own echo is skipped because SendEmote already showed it on myEmoteDisplay.
        if (om != null && playerId == om.MyPlayerId) return; // Ignore my emote
        ShowEmoteOnCloseupTarget(playerId, emoteId);
    }
    /// <summary>
    /// Show emote on opponent's CloseupTarget
    /// </summary>
    private void ShowEmoteOnCloseupTarget(int playerId, int emoteId)
    {
        // Senders without a mapped CloseupTarget are ignored.
        if (!playerCloseupTargets.TryGetValue(playerId, out CloseupTarget closeupTarget)) return;
        if (closeupTarget == null) return;
        closeupTarget.ShowEmote(emoteId);
    }

    /// <summary>
    /// Handle emote input during play and round break
    /// </summary>
    private void HandlePlayingArcadeInput(string keys)
    {
        // U opens and D closes the panel; L, R and S only act while it is open.
        switch (keys)
        {
            case "U":
                if (!isEmotePanelOpen)
                {
                    ToggleEmotePanel(true);
                }
                break;

            case "D":
                if (isEmotePanelOpen)
                {
                    ToggleEmotePanel(false);
                }
                break;

            case "L":
                if (isEmotePanelOpen)
                {
                    MoveEmoteFocus(-1);
                }
                break;

            case "R":
                if (isEmotePanelOpen)
                {
                    MoveEmoteFocus(1);
                }
                break;

            // S sends the focused emote. With the panel closed, S does nothing here.
            case "S":
                // When panel is open: send emote
                if (isEmotePanelOpen)
                {
                    SendEmote(currentEmoteIndex);
                }
                break;
        }
    }

    /// <summary>
    /// Toggle emote panel (for mouse/touch input)
    /// </summary>
    private void ButtonEmoteToggle()
    {
        // Flips the panel for mouse or touch; arcade input uses U and D instead.
        if (!isEmotePanelOpen)
        {
            ToggleEmotePanel(true);
        }
        else
        {
            ToggleEmotePanel(false);
        }
    }

    #endregion
}
