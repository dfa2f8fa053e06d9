/*
 * Runs the online lobby UI: the paged room list, the create-room form, the password prompt, the
 * room screen with its player list, log, chat, kick and range dialogs, and the name edit, ranking,
 * error and loading overlays. Server events from SocketIOManager and OnlineGameManager come in
 * through handlers that rebuild the affected panel from the manager's current data. Player actions
 * arrive in two ways. Unity button clicks run the handlers directly. Arcade input arrives through
 * OnClickEvent, a world-space hit by UI object name, and OnArcadePush, with key strings U, D, L, R
 * and S. Both move one shared highlight image and then press buttons through DelayButtonOnClick,
 * so both paths end in the same handlers. currentScreenState decides which input handler gets the
 * keys, and SetScreenState resets that screen's cursor. The first lobby display waits for
 * ShowConnectingLoading's notice fetch to finish.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using HI.SensorNetwork;
using static OnlineDefine;

/// <summary>
/// Online lobby UI manager (Page1_Online)
/// Handles main lobby and create room panels
/// </summary>
public class OnlineLobbyUI : MonoBehaviour
{
    #region Enums
    /// <summary>
    /// Cursor positions on the lobby screen. RoomList_0 is 0, so the first ten values cast to int
    /// are indexes into roomListItems for the page now shown; ExecuteLobbySelect and
    /// UpdateLobbySelectUI rely on this, so these members must stay first and in order.
    /// </summary>
    private enum LobbySelectTab
    {
        RoomList_0 = 0,
        RoomList_1,
        RoomList_2,
        RoomList_3,
        RoomList_4,
        RoomList_5,
        RoomList_6,
        RoomList_7,
        RoomList_8,
        RoomList_9,
        RefreshButton,
        CreateRoomButton,
        MatchmakingButton,
        RankingButton,
        EditNameButton,
        BackButton
    }

    /// <summary>
    /// Cursor positions on the create-room form, top to bottom, with the two buttons sharing the
    /// last row.
    /// </summary>
    private enum CreateRoomSelectTab
    {
        RoomNameInput = 0,
        MaxPlayersDropdown,
        PasswordInput,
        ConfirmButton,
        CancelButton
    }

    /// <summary>
    /// Cursor positions in the password prompt shown before joining a locked room.
    /// </summary>
    private enum PasswordSelectTab
    {
        InputField,
        ConfirmButton,
        CancelButton
    }

    /// <summary>
    /// Cursor positions on the room screen. KickButton stands for a whole column;
    /// kickButtonSelectedIndex picks which visible kick button in that column is meant.
    /// </summary>
    private enum RoomSelectTab
    {
        ReadyButton = 0,
        StartButton,
        LeaveButton,
        NextButton,
        PrevButton,
        ChatInput,
        ChatSendButton,
        RangeSelectButton,
        KickButton
    }

    private enum NameEditSelectTab
    {
        ConfirmButton = 0,
        CancelButton
    }

    private enum ErrorSelectTab
    {
        CloseButton = 0
    }

    private enum RankingSelectTab
    {
        BackButton = 0
    }

    private enum KickConfirmSelectTab
    {
        YesButton,
        NoButton
    }

    /// <summary>
    /// Cursor positions in the range dialog. The arcade navigation treats them as a grid: Range10m
    /// and Range8m on the top row, Range5m and Range3m below them, and CloseButton under the lower
    /// row.
    /// </summary>
    private enum RangeSelectTab
    {
        Range3m,
        Range5m,
        Range8m,
        Range10m,
        CloseButton
    }

    /// <summary>
    /// Decides which handler OnArcadePush calls. Loading and Notice have no handler there, so keys
    /// are dropped while either is current. Only SetScreenState should change it, because that call
    /// also resets the cursor for the new screen.
    /// </summary>
    private enum ScreenState
    {
        Lobby,
        CreateRoom,
        PasswordInput,
        Room,
        NameEdit,
        Error,
        Loading,
        Ranking,
        KickConfirm,
        RangeSelection,
        Notice
    }

    /// <summary>
    /// Which input field the shared on-screen keyboard is writing into. OpenKeyboardForInput sets
    /// it, and OnKeyboardOnlineClosed reads it to unfocus and refresh the right field before
    /// setting it back to None.
    /// </summary>
    private enum KeyboardTarget
    {
        None,
        RoomName,
        Password,
        PasswordDialog,
        ChatInput
    }
    #endregion
    /// <summary>
    /// Log/chat area sizes. Index 0 is used while the chat input sits at chatInputFieldPos1. Index
    /// 1, the taller size, is used while the chat keyboard is open and the input has moved to
    /// chatInputFieldPos2.
    /// </summary>
    private Vector2[] logChatSize = new Vector2[2] { new Vector2(1080, 370), new Vector2(1080, 600) };
    #region Inspector Fields - Main Lobby Panel
    [Header("Main Lobby Panel")]
    [SerializeField] private GameObject lobbyPanel;
    [SerializeField] private Transform roomListContent;
    [SerializeField] private GameObject roomListItemPrefab;
    [SerializeField] private Button refreshButton;
    [SerializeField] private Button createRoomButton;
    [SerializeField] private Button rankPageButton;
    [SerializeField] private Button matchmakingButton;  // Random match button
    [SerializeField] private Text matchmakingStatusText;  // Matchmaking status text
    [SerializeField] private Button backButton;
    [SerializeField] private Text playerNameText;
    [SerializeField] private Text playerPointsText;
    [SerializeField] private Text playerStatsText;
    [SerializeField] private Button editNameButton;
    [SerializeField] private Text connectionStatusText;
    [SerializeField] private Text emptyRoomListText;  // Text shown when no rooms available
    [SerializeField] private Text roomPageText;  // Page indicator text (e.g., "1/3")
    #endregion

    #region Inspector Fields - Create Room Panel
    [Header("Create Room Panel")]
    [SerializeField] private GameObject createRoomPanel;
    [SerializeField] private OnlineInputField roomNameInputField;
    /// <summary>
    /// Clicking this button opens the on-screen keyboard for the room name field and moves the
    /// create-room cursor onto that field.
    /// </summary>
    [SerializeField] private Button roomNameInputField_btn;
    /// <summary>
    /// The selected index is turned into a player count by adding 2 in OnConfirmCreateClicked, so
    /// index 0 is 2 players.
    /// </summary>
    [SerializeField] private Dropdown maxPlayersDropdown;
    [SerializeField] private OnlineInputField passwordInputField;  // Optional - for private rooms
    [SerializeField] private Button passwordInputField_btn;
    [SerializeField] private Button confirmCreateButton;
    [SerializeField] private Button cancelCreateButton;
    #endregion

    #region Inspector Fields - Password Dialog
    [Header("Password Input Dialog")]
    [SerializeField] private GameObject passwordDialog;
    [SerializeField] private Text passwordDialogTitle;
    [SerializeField] private OnlineInputField passwordDialogInputField;
    [SerializeField] private Button passwordDialogInputField_btn;
    [SerializeField] private Button passwordConfirmButton;
    [SerializeField] private Button passwordCancelButton;
    #endregion

    #region Inspector Fields - Room Panel
    [Header("Room Panel")]
    [SerializeField] private GameObject roomPanel;
    [SerializeField] private Text roomNameText;
    [SerializeField] private Text roomPasswordText;
    /// <summary>
    /// Shown only to the host of a room that has a non-empty password; UpdateRoomInfo toggles it on
    /// every room refresh.
    /// </summary>
    [SerializeField] private GameObject roomPasswordTextPanel;
    [SerializeField] private Transform playerListContent;
    [SerializeField] private GameObject playerListItemPrefab;
    [SerializeField] private Button readyButton;
    [SerializeField] private Text readyButtonText;
    [SerializeField] private Button startButton;
    [SerializeField] private Button leaveRoomButton;
    [SerializeField] private Button roomNextButton;
    [SerializeField] private Button roomPrevButton;
    [SerializeField] private Text roomInfoText;
    /// <summary>
    /// Shared by game manager log lines and chat lines. OnChatMessageReceived trims the combined
    /// text to its last 10 lines, so log lines can be dropped by chat as well.
    /// </summary>
    [SerializeField] private Text logText;
    #endregion

    #region Inspector Fields - Chat
    [Header("Chat")]
    [SerializeField] private Transform logChat;
    [SerializeField] private GameObject chatMessagePrefab;
    [SerializeField] private OnlineInputField chatInputField;
    /// <summary>
    /// Resting position of the chat input while no chat keyboard is shown.
    /// </summary>
    [SerializeField] private Transform chatInputFieldPos1;
    /// <summary>
    /// Position the chat input moves to while the chat keyboard is open.
    /// </summary>
    [SerializeField] private Transform chatInputFieldPos2;
    [SerializeField] private Button chatInputField_btn;
    [SerializeField] private Button chatSendButton;
    /// <summary>
    /// Read only by ScrollToBottom.
    /// </summary>
    [SerializeField] private ScrollRect chatScrollRect;
    #endregion

    #region Inspector Fields - Kick Confirmation
    [Header("Kick Confirmation")]
    [SerializeField] private GameObject kickConfirmDialog;
    [SerializeField] private Text kickConfirmText;
    [SerializeField] private Button kickConfirmYesButton;
    [SerializeField] private Button kickConfirmNoButton;
    #endregion

    #region Inspector Fields - Range Selection
    [Header("Range Selection")]
    [SerializeField] private Button rangeSelectButton;
    [SerializeField] private Text currentRangeText;
    /// <summary>
    /// Opened from the room screen; while it is open currentScreenState is RangeSelection.
    /// </summary>
    [SerializeField] private GameObject rangeSelectionDialog;
    [SerializeField] private Button range3mButton;
    [SerializeField] private Button range5mButton;
    [SerializeField] private Button range8mButton;
    [SerializeField] private Button range10mButton;
    [SerializeField] private Button rangeCloseButton;
    #endregion

    #region Inspector Fields - Name Edit Dialog
    [Header("Name Edit Dialog")]
    [SerializeField] private GameObject nameEditDialog;
    [SerializeField] private InputField nameInput;
    [SerializeField] private Button confirmNameButton;
    [SerializeField] private Button cancelNameButton;
    #endregion

    #region Inspector Fields - Error Dialog
    [Header("Error Dialog")]
    [SerializeField] private GameObject errorDialog;
    [SerializeField] private Text errorText;
    [SerializeField] private Button errorCloseButton;
    #endregion

    #region Inspector Fields - Loading
    [Header("Loading")]
    [SerializeField] private GameObject loadingOverlay;
    [SerializeField] private Text loadingText;
    #endregion

    #region Inspector Fields - Message Popup
    [Header("Message Popup")]
    [SerializeField] private MessagePopup messagePopup;
    #endregion

    #region Inspector Fields - Ranking Panel
    [Header("Ranking Panel")]
    [SerializeField] private GameObject rankingPanel;
    [SerializeField] private Transform rankingListContent;
    [SerializeField] private GameObject rankingListItemPrefab;
    [SerializeField] private Button rankingBackButton;
    [SerializeField] private Text rankingEmptyText;
    #endregion

    #region Inspector Fields - Notice
    [Header("Notice Popup")]
    [SerializeField] private NoticePopup noticePopup;
    #endregion

    #region Inspector Fields - Arcade Input UI
    [Header("Arcade Input - Button Select Image")]
    [SerializeField] private GameObject Img_ButtonSelect;
    #endregion

    #region Private Fields
    /// <summary>
    /// Stays true until ShowLobbyPanel runs past the notice gate once. ShowConnectingLoading sets
    /// it back to true so the notice runs again on each fresh connection.
    /// </summary>
    private bool isFirstLobbyEntry = true;
    /// <summary>
    /// Local copy of this player's ready flag. OnReadyClicked flips it before the server answers,
    /// and SyncMyReadyState overwrites it from room data on every room update.
    /// </summary>
    private bool isReady = false;

    // Notice state
    private bool isNoticeFetched = false;
    /// <summary>
    /// Set when ShowLobbyPanel was asked for before the notice fetch ended. OnNoticeFetchComplete
    /// replays the call and clears the flag.
    /// </summary>
    private bool pendingLobbyShow = false;

    /// <summary>
    /// Rows for the current page only, in display order, so position N here matches LobbySelectTab
    /// RoomList_N.
    /// </summary>
    private List<GameObject> roomListItems = new List<GameObject>();
    /// <summary>
    /// Rebuilt from scratch by UpdatePlayerList. The kick-button helpers walk it in this order.
    /// </summary>
    private List<GameObject> playerListItems = new List<GameObject>();

    // Pagination
    private int currentRoomPage = 0;
    /// <summary>
    /// With 9 per page, 20 rooms give pages of 9, 9 and 2.
    /// </summary>
    private const int ROOMS_PER_PAGE = 9;

    // Pending join data
    private string pendingJoinRoomId = null;

    // Matchmaking
    private bool isMatchmaking = false;
    /// <summary>
    /// Handle of the running queue-status poll, kept so a second start or a stop can end it; null
    /// when no poll runs.
    /// </summary>
    private Coroutine matchmakingStatusCoroutine;

    // Ranking
    private List<GameObject> rankingListItems = new List<GameObject>();

    // Room list cache (stores RoomListItem by id for hasPassword check)
    private Dictionary<string, RoomListItem> roomListCache = new Dictionary<string, RoomListItem>();

    // Info
    List<RoomListItem> allRooms = new List<RoomListItem>();

    // Kick confirmation
    private int pendingKickPlayerId = -1;
    /// <summary>
    /// pendingKickPlayerId is -1 when no kick is waiting for confirmation, and OnKickConfirmYes
    /// does nothing in that case. HideKickConfirmDialog resets both fields.
    /// </summary>
    private string pendingKickPlayerName = "";

    // Arcade Input - Selection State
    private ScreenState currentScreenState = ScreenState.Lobby;
    /// <summary>
    /// Only the value before the first SetScreenState. Entering the Lobby state always moves the
    /// cursor to MatchmakingButton.
    /// </summary>
    private LobbySelectTab lobbySelect = LobbySelectTab.CreateRoomButton;
    private CreateRoomSelectTab createRoomSelect = CreateRoomSelectTab.ConfirmButton;
    private PasswordSelectTab passwordSelect = PasswordSelectTab.ConfirmButton;
    private RoomSelectTab roomSelect = RoomSelectTab.ReadyButton;
    private NameEditSelectTab nameEditSelect = NameEditSelectTab.ConfirmButton;
    private ErrorSelectTab errorSelect = ErrorSelectTab.CloseButton;
    private RankingSelectTab rankingSelect = RankingSelectTab.BackButton;
    /// <summary>
    /// SetScreenState(KickConfirm) moves this to YesButton each time the dialog opens.
    /// </summary>
    private KickConfirmSelectTab kickConfirmSelect = KickConfirmSelectTab.NoButton;
    /// <summary>
    /// SetScreenState(RangeSelection) resets this to Range10m each time the dialog opens, whatever
    /// range is currently chosen.
    /// </summary>
    private RangeSelectTab rangeSelect = RangeSelectTab.Range10m;
    /// <summary>
    /// Counts only kick buttons that are visible, not player rows. 0 is the first visible kick
    /// button in player list order.
    /// </summary>
    private int kickButtonSelectedIndex = 0;
    /// <summary>
    /// The three dropdown fields move together: OpenDropdown sets them, and every close path resets
    /// them to false, null and 0.
    /// </summary>
    private bool isDropdownOpen = false;
    private Dropdown activeDropdown = null;
    private int dropdownSelectedIndex = 0;
    /// <summary>
    /// Set before the keyboard is shown and cleared to None when it closes.
    /// </summary>
    private KeyboardTarget currentKeyboardTarget = KeyboardTarget.None;
    #endregion

    #region Unity Lifecycle

    /// <summary>
    /// Buttons are wired and events subscribed once. If a manager singleton does not exist yet at
    /// this point, its events are never subscribed by this component.
    /// </summary>
    private void Start()
    {
        SetupButtons();
        SubscribeToEvents();
    }

    /// <summary>
    /// Backup for dropdown lists closed by something other than arcade input. Polling every frame
    /// keeps isDropdownOpen from staying true, which would otherwise send all create-room keys to
    /// HandleDropdownArcadeInput.
    /// </summary>
    private void Update()
    {
        // Check if dropdown was closed externally (e.g., ESC key or UI click on Dimmer)
        // Only auto-close when currently in dropdown state
        if (isDropdownOpen && activeDropdown != null)
        {
            // Unity's Dropdown creates a child named "Dropdown List" when it is shown and removes
            // it when it is hidden, so a missing child means the list is gone.
            if (activeDropdown.transform.Find("Dropdown List") == null)
            {
                Debug.Log("[LOBBY_UI] Dropdown closed externally");
                isDropdownOpen = false;
                activeDropdown = null;
                dropdownSelectedIndex = 0;
                UpdateCreateRoomSelectUI();
            }
        }
    }

    /// <summary>
    /// Removes the same handlers Start added, so that the singletons, which can outlive this
    /// object, do not call into a destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        UnsubscribeFromEvents();
    }

    #endregion

    #region Setup & Events

    /// <summary>
    /// Every reference is null-checked, so a button left unassigned in the inspector just stays
    /// inert. The arcade paths still dereference several of these buttons without checks.
    /// </summary>
    private void SetupButtons()
    {
        // Main lobby
        if (refreshButton != null)
            refreshButton.onClick.AddListener(OnRefreshClicked);
        if (createRoomButton != null)
            createRoomButton.onClick.AddListener(OnCreateRoomClicked);
        if (matchmakingButton != null)
            matchmakingButton.onClick.AddListener(OnMatchmakingClicked);
        if (backButton != null)
            backButton.onClick.AddListener(OnBackButtonClicked);
        if (editNameButton != null)
            editNameButton.onClick.AddListener(OnEditNameClicked);

        // Create room
        if (confirmCreateButton != null)
            confirmCreateButton.onClick.AddListener(OnConfirmCreateClicked);
        if (cancelCreateButton != null)
            cancelCreateButton.onClick.AddListener(OnCancelCreateClicked);
        if (roomNameInputField_btn != null)
            roomNameInputField_btn.onClick.AddListener(OnRoomNameInputfieldClicked);

        // Password dialog
        if (passwordInputField_btn != null)
            passwordInputField_btn.onClick.AddListener(OnRoomPW_InputfieldClicked);
        if (passwordConfirmButton != null)
            passwordConfirmButton.onClick.AddListener(OnPasswordConfirmClicked);
        if (passwordCancelButton != null)
            passwordCancelButton.onClick.AddListener(OnPasswordCancelClicked);
        if (passwordDialogInputField_btn != null)
            passwordDialogInputField_btn.onClick.AddListener(OnPasswordInputfieldClicked);

        // Room
        if (readyButton != null)
            readyButton.onClick.AddListener(OnReadyClicked);
        if (startButton != null)
            startButton.onClick.AddListener(OnStartClicked);
        if (leaveRoomButton != null)
            leaveRoomButton.onClick.AddListener(OnLeaveRoomClicked);
        if (roomNextButton != null)
            roomNextButton.onClick.AddListener(GoToNextRoomPage);
        if (roomPrevButton != null)
            roomPrevButton.onClick.AddListener(GoToPrevRoomPage);

        // Name edit
        if (confirmNameButton != null)
            confirmNameButton.onClick.AddListener(OnConfirmNameClicked);
        if (cancelNameButton != null)
            cancelNameButton.onClick.AddListener(OnCancelNameClicked);

        // Error
        if (errorCloseButton != null)
            errorCloseButton.onClick.AddListener(OnErrorCloseClicked);

        // Ranking
        if (rankPageButton != null)
            rankPageButton.onClick.AddListener(OnRankingButtonClicked);
        if (rankingBackButton != null)
            rankingBackButton.onClick.AddListener(OnRankingBackClicked);

        // Dropdown close handling - intercept when dropdown UI is clicked (backup)
        if (maxPlayersDropdown != null)
            maxPlayersDropdown.onValueChanged.AddListener(OnDropdownValueChanged);

        // Chat
        if (chatInputField_btn != null)
            chatInputField_btn.onClick.AddListener(OnChatInputFieldClicked);
        if (chatSendButton != null)
            chatSendButton.onClick.AddListener(OnChatSendClicked);

        // Kick confirmation
        if (kickConfirmYesButton != null)
            kickConfirmYesButton.onClick.AddListener(OnKickConfirmYes);
        if (kickConfirmNoButton != null)
            kickConfirmNoButton.onClick.AddListener(OnKickConfirmNo);

        // Range selection
        if (rangeSelectButton != null)
            rangeSelectButton.onClick.AddListener(ShowRangeSelectionDialog);
        // The ranges are passed as index values: 3m is 3, 5m is 2, 8m is 1 and 10m is 0.
        // ExecuteRangeSelect and UpdateRangeButtons use the same mapping and must be kept in step
        // with it.
        if (range3mButton != null)
            range3mButton.onClick.AddListener(() => OnRangeSelected(3));
        if (range5mButton != null)
            range5mButton.onClick.AddListener(() => OnRangeSelected(2));
        if (range8mButton != null)
            range8mButton.onClick.AddListener(() => OnRangeSelected(1));
        if (range10mButton != null)
            range10mButton.onClick.AddListener(() => OnRangeSelected(0));
        if (rangeCloseButton != null)
            rangeCloseButton.onClick.AddListener(HideRangeSelectionDialog);
    }

    /// <summary>
    /// Hooks the room, player, matchmaking, chat and kick events of SocketIOManager and the state,
    /// error and log events of OnlineGameManager. All of these handlers redraw UI from the
    /// managers' current data rather than from state held here.
    /// </summary>
    private void SubscribeToEvents()
    {
        // Socket.IO events
        var socketManager = SocketIOManager.Instance;
        if (socketManager != null)
        {
            socketManager.OnConnected += OnConnected;
            socketManager.OnDisconnected += OnDisconnected;
            socketManager.OnRoomListUpdated += OnRoomListUpdated;
            socketManager.OnRoomUpdated += OnRoomUpdated;
            socketManager.OnPlayerJoined += OnPlayerJoined;
            socketManager.OnPlayerLeft += OnPlayerLeft;
            socketManager.OnPlayerReadyChanged += OnPlayerReadyChanged;
            socketManager.OnGamePreparing += OnGamePreparing;
            socketManager.OnMatchmakingFound += OnMatchmakingFound;
            socketManager.OnChatMessageReceived += OnChatMessageReceived;
            socketManager.OnPlayerKicked += OnPlayerKicked;
            socketManager.OnKickedFromRoom += OnKickedFromRoom;
        }

        // Game manager events
        var gameManager = OnlineGameManager.Instance;
        if (gameManager != null)
        {
            gameManager.OnStateChanged += OnGameStateChanged;
            // ShowError is used directly as the error handler, so every game manager error
            // replaces the current screen state with Error.
            gameManager.OnError += ShowError;
            gameManager.OnStartGameFailed += OnStartGameFailed;
            gameManager.OnLogUpdate += OnLogUpdate;
        }
    }

    /// <summary>
    /// Must list exactly the handlers that SubscribeToEvents adds; a handler left out here stays
    /// attached to the singleton after this object is destroyed.
    /// </summary>
    private void UnsubscribeFromEvents()
    {
        var socketManager = SocketIOManager.Instance;
        if (socketManager != null)
        {
            socketManager.OnConnected -= OnConnected;
            socketManager.OnDisconnected -= OnDisconnected;
            socketManager.OnRoomListUpdated -= OnRoomListUpdated;
            socketManager.OnRoomUpdated -= OnRoomUpdated;
            socketManager.OnPlayerJoined -= OnPlayerJoined;
            socketManager.OnPlayerLeft -= OnPlayerLeft;
            socketManager.OnPlayerReadyChanged -= OnPlayerReadyChanged;
            socketManager.OnGamePreparing -= OnGamePreparing;
            socketManager.OnMatchmakingFound -= OnMatchmakingFound;
            socketManager.OnChatMessageReceived -= OnChatMessageReceived;
            socketManager.OnPlayerKicked -= OnPlayerKicked;
            socketManager.OnKickedFromRoom -= OnKickedFromRoom;
        }

        var gameManager = OnlineGameManager.Instance;
        if (gameManager != null)
        {
            gameManager.OnStateChanged -= OnGameStateChanged;
            gameManager.OnError -= ShowError;
            gameManager.OnStartGameFailed -= OnStartGameFailed;
            gameManager.OnLogUpdate -= OnLogUpdate;
        }
    }

    #endregion

    #region Show/Hide Panels

    /// <summary>
    /// Shows the lobby and hides every other panel. On the first entry it first waits for the
    /// notice fetch: it shows the loading overlay, records pendingLobbyShow and returns.
    /// OnNoticeFetchComplete then calls back in.
    /// </summary>
    private void ShowLobbyPanel()
    {
        // First entry: wait for notice fetch before showing lobby
        if (isFirstLobbyEntry && !isNoticeFetched)
        {
            Debug.Log("[LOBBY_UI] Waiting for notice fetch to complete...");
            ShowLoading(Loc.Get("lobby.joining"));
            pendingLobbyShow = true;
            return;
        }

        if (lobbyPanel != null) lobbyPanel.SetActive(true);
        if (createRoomPanel != null) createRoomPanel.SetActive(false);
        if (roomPanel != null) roomPanel.SetActive(false);
        if (nameEditDialog != null) nameEditDialog.SetActive(false);
        if (errorDialog != null) errorDialog.SetActive(false);
        if (loadingOverlay != null) loadingOverlay.SetActive(false);
        if (passwordDialog != null) passwordDialog.SetActive(false);
        if (rankingPanel != null) rankingPanel.SetActive(false);

        // Puts this UI back at its anchor origin whenever the lobby is shown.
        GetComponent<RectTransform>().anchoredPosition = Vector3.zero;

        // Sets the state first so the cursor is reset and highlighted before the asynchronous
        // player and room refreshes come back.
        SetScreenState(ScreenState.Lobby);
        UpdateMatchmakingUI();

        RefreshPlayerInfo();
        RefreshRoomList();

        // The flag is cleared before the notice is shown, so later returns to the lobby skip both
        // the gate and the notice.
        if (isFirstLobbyEntry)
        {
            isFirstLobbyEntry = false;

            // Show notice after player info is loaded (if enabled and not already shown today)
            if (noticePopup != null)
            {
                noticePopup.ShowIfNeeded();
            }
        }

        // Hides the overlay that either the gate path or ShowConnectingLoading left up.
        HideLoading();
    }

    /// <summary>
    /// Marks the fetch done before replaying ShowLobbyPanel, because that method checks the flag
    /// again and would otherwise wait forever. The ShowLoading call puts the screen in the Loading
    /// state until the lobby takes over.
    /// </summary>
    private void OnNoticeFetchComplete()
    {
        Debug.Log("[LOBBY_UI] Notice fetch complete");
        ShowLoading(Loc.Get("lobby.joining"));
        isNoticeFetched = true;

        if (pendingLobbyShow)
        {
            pendingLobbyShow = false;
            ShowLobbyPanel();
        }
    }

    /// <summary>
    /// Does nothing while disconnected, and updates the name, points and stats texts only when the
    /// server call succeeds. Define.ClearBullet runs even when disconnected.
    /// </summary>
    private void RefreshPlayerInfo()
    {
        Define.ClearBullet();
        var socketManager = SocketIOManager.Instance;
        if (socketManager == null || !socketManager.IsConnected)
        {
            return;
        }

        socketManager.RefreshPlayerInfo((success) =>
        {
            if (success)
            {
                UpdatePlayerName();
            }
        });
    }

    /// <summary>
    /// The create-room panel opens on top of the lobby panel, which stays active. Both text fields
    /// are emptied and unfocused so no stale text or cursor remains from the last use.
    /// </summary>
    private void ShowCreateRoomPanel()
    {
        if (createRoomPanel != null)
        {
            createRoomPanel.SetActive(true);
            if (roomNameInputField != null)
            {
                roomNameInputField.Clear();
                // Explicitly deactivate CustomInputField focus (fixes cursor display issue)
                if (roomNameInputField.customInputField != null)
                    roomNameInputField.customInputField.isFocused = false;
            }
            // Index 2 becomes 4 players only because OnConfirmCreateClicked adds 2; changing the
            // option list or that offset changes this default.
            if (maxPlayersDropdown != null)
                maxPlayersDropdown.value = 2; // Default to 4 players
            if (passwordInputField != null)
            {
                passwordInputField.Clear();
                if (passwordInputField.customInputField != null)
                    passwordInputField.customInputField.isFocused = false;
            }
            SetScreenState(ScreenState.CreateRoom);
        }
    }

    /// <summary>
    /// Switches to the room panel and rebuilds everything in it from OnlineGameManager.CurrentRoom.
    /// The ready state is synced before the ready button text is set so the label matches the
    /// server.
    /// </summary>
    private void ShowRoomPanel()
    {
        if (lobbyPanel != null) lobbyPanel.SetActive(false);
        if (createRoomPanel != null) createRoomPanel.SetActive(false);
        if (roomPanel != null) roomPanel.SetActive(true);
        if (rankingPanel != null) rankingPanel.SetActive(false);
        if (kickConfirmDialog != null) kickConfirmDialog.SetActive(false);
        // Puts the chat input back in its resting place, shrinks the log and hides the keyboard,
        // in case the keyboard was open when the room screen appeared.
        KeyboardFalse();

        // Reset and sync ready state
        SyncMyReadyState();
        UpdateReadyButton();
        UpdateRoomInfo();
        UpdatePlayerList();
        UpdateButtons();
        LogClear();
        ClearChatContent();
        UpdateRangeButtons();
        SetScreenState(ScreenState.Room);
    }

    /// <summary>
    /// Looks up this player's entry in the current room by MyPlayerId and copies its ready flag.
    /// With no room, or with no entry for this player, the flag becomes false.
    /// </summary>
    private void SyncMyReadyState()
    {
        var gameManager = OnlineGameManager.Instance;
        if (gameManager?.CurrentRoom == null)
        {
            isReady = false;
            return;
        }

        int myId = gameManager.MyPlayerId;
        var myPlayer = gameManager.CurrentRoom.players.Find(p => p.id == myId);
        if (myPlayer != null)
        {
            isReady = myPlayer.isReady;
            Debug.Log($"[LOBBY_UI] Synced my ready state: {isReady}");
        }
        else
        {
            isReady = false;
        }
    }

    /// <summary>
    /// Fills the field with the current name, or an empty string when no profile is loaded, before
    /// switching the arcade state to NameEdit.
    /// </summary>
    private void ShowNameEditDialog()
    {
        if (nameEditDialog != null)
        {
            nameEditDialog.SetActive(true);
            if (nameInput != null)
            {
                nameInput.text = SocketIOManager.Instance?.CurrentPlayer?.name ?? "";
                nameInput.Select();
            }
            SetScreenState(ScreenState.NameEdit);
        }
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// After a reconnect, the player info and room list are fetched again; both calls return at
    /// once if the socket is not connected.
    /// </summary>
    private void OnConnected()
    {
        UpdateConnectionStatus(true);
        RefreshPlayerInfo();
        RefreshRoomList();
    }

    private void OnDisconnected()
    {
        UpdateConnectionStatus(false);
    }

    /// <summary>
    /// The colour follows the same flag as the text: green when connected, red when not.
    /// </summary>
    private void UpdateConnectionStatus(bool connected)
    {
        if (connectionStatusText != null)
        {
            connectionStatusText.text = connected ? Loc.Get("lobby.connected") : Loc.Get("lobby.disconnected");
            connectionStatusText.color = connected ? Color.green : Color.red;
        }
    }

    /// <summary>
    /// Does nothing without a profile. Stats show wins, losses and win rate only when totalGames is
    /// above 0; otherwise the no-record text is shown.
    /// </summary>
    private void UpdatePlayerName()
    {
        var profile = SocketIOManager.Instance?.CurrentPlayer;
        if (profile == null) return;

        if (playerNameText != null)
            playerNameText.text = profile.name;

        if (playerPointsText != null)
            playerPointsText.text = $"{profile.points}RP";

        if (playerStatsText != null)
        {
            if (profile.totalGames > 0)
            {
                playerStatsText.text = Loc.Get("lobby.player_stats", new object[] { profile.wins, profile.losses, profile.winRate });
            }
            else
            {
                playerStatsText.text = Loc.Get("lobby.no_record");
            }
        }
    }

    #endregion

    #region Room List

    /// <summary>
    /// Replaces both the ordered list and the id cache. A null list leaves both empty. With
    /// duplicate ids the later entry wins in the cache. The view always returns to page 0, so a
    /// refresh from any page lands on the first page.
    /// </summary>
    private void OnRoomListUpdated(List<RoomListItem> rooms)
    {
        allRooms.Clear();
        roomListCache.Clear();

        if (rooms != null)
        {
            allRooms.AddRange(rooms);
            foreach (var room in rooms)
            {
                roomListCache[room.id] = room; // Cache by id
            }
        }

        // Reset to first page
        currentRoomPage = 0;
        DisplayCurrentPageRooms();
    }

    /// <summary>
    /// Destroys the old rows and builds the rows for currentRoomPage. Example: 20 rooms on page
    /// index 2 give startIndex 18 and endIndex Min(27, 20) = 20, so two rows are made.
    /// </summary>
    private void DisplayCurrentPageRooms()
    {
        ClearRoomList();

        int totalRooms = allRooms.Count;
        int totalPages = GetTotalPages();
        UpdatePageDisplay();

        if (totalRooms == 0)
        {
            if (emptyRoomListText != null)
                emptyRoomListText.gameObject.SetActive(true);
            return;
        }

        if (emptyRoomListText != null)
            emptyRoomListText.gameObject.SetActive(false);

        // currentRoomPage is expected to lie between 0 and GetTotalPages() - 1. OnRoomListUpdated
        // and the page buttons keep it there.
        int startIndex = currentRoomPage * ROOMS_PER_PAGE;
        int endIndex = Mathf.Min(startIndex + ROOMS_PER_PAGE, totalRooms);

        for (int i = startIndex; i < endIndex; i++)
        {
            CreateRoomListItem(allRooms[i]);
        }
    }

    /// <summary>
    /// Returns 1 for an empty list so that the page buttons return early. Otherwise it rounds up,
    /// for example 20 rooms / 9 = 2.22, giving 3 pages.
    /// </summary>
    private int GetTotalPages()
    {
        if (allRooms.Count == 0) return 1;
        return Mathf.CeilToInt((float)allRooms.Count / ROOMS_PER_PAGE);
    }

    /// <summary>
    /// An empty list shows "0/0" even though GetTotalPages reports 1. Otherwise the display is
    /// one-based, so page index 2 of 3 shows "3/3".
    /// </summary>
    private void UpdatePageDisplay()
    {
        if (roomPageText != null)
        {
            int totalPages = GetTotalPages();
            if (allRooms.Count == 0)
            {
                roomPageText.text = "0/0";
            }
            else
            {
                roomPageText.text = $"{currentRoomPage + 1}/{totalPages}";
            }
        }
    }

    /// <summary>
    /// Wraps from the last page back to the first, and does nothing when there is only one page.
    /// The cursor is moved to the first row of the new page.
    /// </summary>
    private void GoToNextRoomPage()
    {
        int totalPages = GetTotalPages();
        if (totalPages <= 1) return;

        currentRoomPage++;
        if (currentRoomPage >= totalPages) currentRoomPage = 0;
        DisplayCurrentPageRooms();
        lobbySelect = LobbySelectTab.RoomList_0;
        // The highlight is placed one frame later, after the newly created rows have been through
        // a layout pass.
        StartCoroutine(Coroutine_UpdateLobbySelectUI());
    }

    private void GoToPrevRoomPage()
    {
        int totalPages = GetTotalPages();
        if (totalPages <= 1) return;

        currentRoomPage--;
        if (currentRoomPage < 0) currentRoomPage = totalPages - 1;
        DisplayCurrentPageRooms();
        lobbySelect = LobbySelectTab.RoomList_0;
        StartCoroutine(Coroutine_UpdateLobbySelectUI());
    }
    /// <summary>
    /// Waits one frame so that the lobby highlight is placed on rows that have already been laid
    /// out.
    /// </summary>
    IEnumerator Coroutine_UpdateLobbySelectUI()
    {
        yield return null;
        UpdateLobbySelectUI();
    }
    /// <summary>
    /// Null entries are skipped in case a row was already destroyed elsewhere; the list is emptied
    /// either way.
    /// </summary>
    private void ClearRoomList()
    {
        foreach (var item in roomListItems)
        {
            if (item != null) Destroy(item);
        }
        roomListItems.Clear();
    }

    /// <summary>
    /// Fills a row by looking up child objects by name. Any child that is missing is skipped
    /// without error, so prefab names must match these strings exactly.
    /// </summary>
    private void CreateRoomListItem(RoomListItem room)
    {
        if (roomListContent == null || roomListItemPrefab == null) return;

        var item = Instantiate(roomListItemPrefab, roomListContent);
        item.SetActive(true);
        roomListItems.Add(item);

        // Room name
        var roomNameText = item.transform.Find("RoomNameText")?.GetComponent<Text>();
        if (roomNameText != null)
        {
            string lockIcon = room.hasPassword ? " [Lock]" : "";
            roomNameText.text = room.name + lockIcon;
        }

        // Lock icon
        var lockIconObj = item.transform.Find("LockIcon")?.gameObject;
        if (lockIconObj != null)
            lockIconObj.SetActive(room.hasPassword);

        // Host name
        var hostNameText = item.transform.Find("HostNameText")?.GetComponent<Text>();
        if (hostNameText != null)
            hostNameText.text = Loc.Get("lobby.host") + " " + room.hostName;

        // Player count
        var playerCountText = item.transform.Find("PlayerCountText")?.GetComponent<Text>();
        if (playerCountText != null)
            playerCountText.text = $"{room.playerCount}/{room.maxPlayers}";

        // Join button
        var joinButton = item.transform.Find("JoinButton")?.GetComponent<Button>();
        if (joinButton != null)
        {
            // Captures only the id string, so the button joins the room this row was built for.
            string roomId = room.id;
            joinButton.onClick.AddListener(() => OnJoinRoomClicked(roomId));
        }

        var roomStatusText = item.transform.Find("RoomStatusText")?.GetComponent<Text>();
        if (roomStatusText != null)
        {
            // Only the "playing" status shows a red label; every other status leaves the label
            // blank.
            if (room.status == "playing")
            {
                roomStatusText.text = Loc.Get("room.status");
                roomStatusText.color = Color.red;
            }
            else
            {
                roomStatusText.text = "";
            }
        }
    }

    #endregion

    #region Room Panel

    /// <summary>
    /// Rebuilds the room screen from the latest room data and then checks for auto-start. The order
    /// matters: the ready flag is synced before the button text and lists are drawn.
    /// </summary>
    private void OnRoomUpdated(RoomData room)
    {
        // Sync my ready state with server data
        SyncMyReadyState();
        UpdateReadyButton();

        UpdateRoomInfo();
        UpdatePlayerList();
        UpdateButtons();

        // Check if all players (including host) are ready and auto-start game
        OnAllPlayerReady();
    }

    /// <summary>
    /// A join changes the count and the list but not this player's ready state or the host buttons,
    /// so only those two parts are redrawn.
    /// </summary>
    private void OnPlayerJoined(RoomPlayer player)
    {
        UpdateRoomInfo();
        UpdatePlayerList();
    }

    /// <summary>
    /// A leave can change who is host, so the start button is redrawn along with the list.
    /// </summary>
    private void OnPlayerLeft(string playerName)
    {
        UpdateRoomInfo();
        UpdatePlayerList();
        UpdateButtons();
    }

    /// <summary>
    /// The ready state shown per player comes from room data, so redrawing the list is enough.
    /// </summary>
    private void OnPlayerReadyChanged(string playerName, bool ready)
    {
        UpdatePlayerList();
    }

    /// <summary>
    /// Only hides the overlay. Moving to the game screen is handled by OnGameStateChanged.
    /// </summary>
    private void OnGamePreparing(GamePreparingData data)
    {
        HideLoading();

        // Log game info for debugging
        Debug.Log($"[LOBBY_UI] Game preparing received");
    }

    /// <summary>
    /// Lobby and InRoom redraw panels here. Preparing and Playing both request the online game page
    /// through Define.eNewGameState. Any other state is ignored.
    /// </summary>
    private void OnGameStateChanged(GameState state)
    {
        switch (state)
        {
            case GameState.Lobby:
                ShowLobbyPanel();
                break;
            case GameState.InRoom:
                ShowRoomPanel();
                break;
            case GameState.Preparing:
                Debug.Log("[LOBBY_UI] Game preparing - switching to Page3_Online");
                HideLoading(); // Hide loading when transitioning to game
                Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE3_ONLINE;
                break;
            case GameState.Playing:
                // Game started
                Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE3_ONLINE;
                break;
        }
    }

    /// <summary>
    /// Returns without change when there is no current room. The range shown comes from the global
    /// Define.selectedRange, so it reflects this client's choice and not room data.
    /// </summary>
    private void UpdateRoomInfo()
    {
        var room = OnlineGameManager.Instance?.CurrentRoom;
        if (room == null) return;

        if (roomNameText != null)
            roomNameText.text = room.name;

        // Show password only for host
        if (roomPasswordText != null && roomPasswordTextPanel != null)
        {
            bool isHost = OnlineGameManager.Instance?.IsHost ?? false;
            // Three things must all hold for the password to be shown: this client is host, the
            // room is marked locked, and the password text is present.
            if (isHost && room.hasPassword && !string.IsNullOrEmpty(room.password))
            {
                roomPasswordTextPanel.gameObject.SetActive(true);
                roomPasswordText.text = Loc.Get("lobby.room_pw", new object[] { room.password });
            }
            else
            {
                roomPasswordTextPanel.gameObject.SetActive(false);
            }
        }

        if (roomInfoText != null)
        {
            string lockIcon = room.hasPassword ? " [Lock]" : "";
            string rangeName = OnlineDefine.GetRangeName(Define.selectedRange);
            roomInfoText.text = Loc.Get("lobby.room_info", new object[] { room.playerCount, room.maxPlayers, rangeName }) + lockIcon;
            Debug.Log($"[LOBBY_UI] Range selected: {rangeName}");
        }
    }

    /// <summary>
    /// Destroys and rebuilds every row on each call, so any reference to an old kick button is
    /// stale after the list is redrawn. A kick button is shown only when this client is host and
    /// the row is another player.
    /// </summary>
    private void UpdatePlayerList()
    {
        // Clear existing items
        foreach (var item in playerListItems)
        {
            if (item != null) Destroy(item);
        }
        playerListItems.Clear();

        var room = OnlineGameManager.Instance?.CurrentRoom;
        if (room == null || playerListContent == null || playerListItemPrefab == null) return;

        bool isHost = OnlineGameManager.Instance?.IsHost ?? false;
        int myPlayerId = OnlineGameManager.Instance?.MyPlayerId ?? -1;

        foreach (var player in room.players)
        {
            var item = Instantiate(playerListItemPrefab, playerListContent);
            item.SetActive(true);
            playerListItems.Add(item);

            // Host icon
            var hostIcon = item.transform.Find("HostIcon")?.gameObject;
            if (hostIcon != null) hostIcon.SetActive(player.isHost);

            // Player name
            var playerNameText = item.transform.Find("PlayerNameText")?.GetComponent<Text>();
            if (playerNameText != null)
                playerNameText.text = player.name;

            // Points
            var pointsText = item.transform.Find("PointsText")?.GetComponent<Text>();
            if (pointsText != null)
                pointsText.text = $"{player.points}RP";

            // Win rate
            var winRateText = item.transform.Find("WinRateText")?.GetComponent<Text>();
            if (winRateText != null)
            {
                // Players with no finished games show "--" instead of stats.
                if (player.wins + player.losses > 0)
                {
                    winRateText.text = Loc.Get("lobby.player_stats_short", new object[] { player.wins, player.losses, player.winRate });
                }
                else
                {
                    winRateText.text = "--";
                }
            }

            // Ready status text
            var statusText = item.transform.Find("StatusText")?.GetComponent<Text>();
            if (statusText != null)
            {
                statusText.text = player.isReady ? Loc.Get("lobby.ready") : Loc.Get("lobby.waiting");
                statusText.color = player.isReady ? Color.green : Color.gray;
            }

            // Ready icon (green ready icon / gray not-ready icon)
            var readyIcon = item.transform.Find("ReadyIcon")?.GetComponent<Image>();
            if (readyIcon != null)
            {
                readyIcon.color = player.isReady ? Color.green : Color.gray;
            }

            // Kick button (host only, not for self)
            var kickButton = item.transform.Find("KickButton")?.GetComponent<Button>();
            if (kickButton != null)
            {
                // Example: with the host and two others, the host sees two kick buttons and the
                // other players see none.
                bool showKickButton = isHost && player.id != myPlayerId;
                kickButton.gameObject.SetActive(showKickButton);

                if (showKickButton)
                {
                    int targetId = player.id;
                    string targetName = player.name;
                    // The row is newly instantiated, but any listeners that came with the prefab
                    // are removed first so a press only opens the dialog for this row's player.
                    kickButton.onClick.RemoveAllListeners();
                    kickButton.onClick.AddListener(() => ShowKickConfirmDialog(targetId, targetName));
                }
            }
        }
    }

    /// <summary>
    /// The start button is visible to the host only. It can be pressed only when the room has at
    /// least 2 players, so a host alone sees it disabled.
    /// </summary>
    private void UpdateButtons()
    {
        var gameManager = OnlineGameManager.Instance;
        if (gameManager == null) return;

        bool isHost = gameManager.IsHost;

        // Start button (host only, min 2 players)
        if (startButton != null)
        {
            bool canStart = isHost && gameManager.CurrentRoom != null &&
                            gameManager.CurrentRoom.playerCount >= 2;
            startButton.gameObject.SetActive(isHost);
            startButton.interactable = canStart;
        }
    }

    /// <summary>
    /// The label offers the opposite action: "ready cancel" while ready, "ready" while not ready.
    /// </summary>
    private void UpdateReadyButton()
    {
        if (readyButtonText != null)
        {
            readyButtonText.text = isReady ? Loc.Get("lobby.ready_cancel") : Loc.Get("lobby.ready");
        }
    }

    /// <summary>
    /// Clears both the on-screen log and the game manager's log string, so a new room starts with
    /// an empty log.
    /// </summary>
    private void LogClear()
    {
        var gameManager = OnlineGameManager.Instance;
        if (gameManager == null) return;

        logText.text = "";
        gameManager.log = "";
    }

    /// <summary>
    /// Adds a newline only when text is already present, so the first line has no leading blank
    /// line.
    /// </summary>
    private void OnLogUpdate(string msg)
    {
        if (!string.IsNullOrEmpty(logText.text))
        {
            logText.text += "\n" + msg;
        }
        else
        {
            logText.text = msg;
        }
        // Scroll to bottom (toggle off then on)
        logText.gameObject.SetActive(false);
        logText.gameObject.SetActive(true);
    }

    #endregion

    #region Button Handlers


    private void OnRefreshClicked()
    {
        RefreshRoomList();
        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);
    }

    /// <summary>
    /// Does nothing while disconnected. On success the result goes through OnRoomListUpdated, so
    /// every refresh also resets the view to page 0.
    /// </summary>
    private void RefreshRoomList()
    {
        if (SocketIOManager.Instance?.IsConnected != true) return;

        SocketIOManager.Instance.GetRoomList((success, rooms) =>
        {
            if (success)
                OnRoomListUpdated(rooms);
        });
        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);
    }

    private void OnCreateRoomClicked()
    {
        ShowCreateRoomPanel();
        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);
    }

    /// <summary>
    /// Checks the room name, works out the player count, turns an empty password into null,
    /// unfocuses the inputs, and sends the create request behind a loading overlay. An empty name
    /// shows an error and leaves the form open.
    /// </summary>
    private void OnConfirmCreateClicked()
    {
        string roomName = roomNameInputField?.GetTrimmedText() ?? "";
        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);

        if (string.IsNullOrEmpty(roomName))
        {
            ShowError(Loc.Get("lobby.enter_room_name"));
            return;
        }

        // With no dropdown the base is 2, so the result is still 4 players.
        int maxPlayers = (maxPlayersDropdown?.value ?? 2) + 2; // 0->2, 1->3, 2->4, 3->5, 4->6

        string password = passwordInputField?.GetTrimmedText() ?? "";
        // Null means "no password" to CreateRoom, matching how joins pass null for unlocked rooms.
        if (string.IsNullOrEmpty(password)) password = null;

        // Note: Range selection is done in Page2 via dialog
        Debug.Log($"[LOBBY] Host creating room with range from Page2: {OnlineDefine.GetRangeName(Define.selectedRange)}");

        // Clear focus from both input fields (required for CustomInputField PC click issue)
        if (roomNameInputField?.customInputField != null)
            roomNameInputField.customInputField.isFocused = false;
        if (passwordInputField?.customInputField != null)
            passwordInputField.customInputField.isFocused = false;

        // The overlay is hidden later by the room or lobby panel, by ShowError, or by
        // OnStartGameFailed.
        ShowLoading(Loc.Get("lobby.creating_room"));
        OnlineGameManager.Instance?.CreateRoom(roomName, maxPlayers, password);

        // The form closes as soon as the request is sent. If creation fails, closing the error
        // dialog finds the form inactive and falls back to the Lobby state.
        if (createRoomPanel != null) createRoomPanel.SetActive(false);
    }

    /// <summary>
    /// Unfocuses both fields before hiding the form, so neither cursor remains on the next visit;
    /// the typed text stays until ShowCreateRoomPanel clears it.
    /// </summary>
    private void OnCancelCreateClicked()
    {
        // Clear focus from both input fields (required for CustomInputField PC click issue)
        if (roomNameInputField?.customInputField != null)
            roomNameInputField.customInputField.isFocused = false;
        if (passwordInputField?.customInputField != null)
            passwordInputField.customInputField.isFocused = false;

        if (createRoomPanel != null) createRoomPanel.SetActive(false);
        SetScreenState(ScreenState.Lobby);
        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);

    }

    /// <summary>
    /// Keeps the arcade cursor in step with a direct click on the room name field before the
    /// keyboard opens.
    /// </summary>
    private void OnRoomNameInputfieldClicked()
    {
        createRoomSelect = CreateRoomSelectTab.RoomNameInput;
        OpenKeyboardForInput(KeyboardTarget.RoomName);
        UpdateCreateRoomSelectUI();
        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);
    }
    private void OnRoomPW_InputfieldClicked()
    {
        createRoomSelect = CreateRoomSelectTab.PasswordInput;
        OpenKeyboardForInput(KeyboardTarget.Password);
        UpdateCreateRoomSelectUI();
        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);
    }

    /// <summary>
    /// Puts the password prompt's cursor on its input field and opens the keyboard for it.
    /// </summary>
    private void OnPasswordInputfieldClicked()
    {
        passwordSelect = PasswordSelectTab.InputField;
        OpenKeyboardForInput(KeyboardTarget.PasswordDialog);
        ExecutePasswordSelect();
        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);
    }

    /// <summary>
    /// Stores the room id for the password prompt, then joins directly or asks for a password. A
    /// room missing from the cache is treated as having no password, so the server decides in that
    /// case.
    /// </summary>
    private void OnJoinRoomClicked(string roomId)
    {
        pendingJoinRoomId = roomId;

        // Check hasPassword from cached room data
        bool hasPassword = false;
        if (roomListCache.TryGetValue(roomId, out var roomInfo))
        {
            hasPassword = roomInfo.hasPassword;
            Debug.Log($"[LOBBY] OnJoinRoomClicked - roomId: {roomId}, hasPassword: {hasPassword}, range: {OnlineDefine.GetRangeName(Define.selectedRange)} (from Page2)");

        }
        else
        {
            Debug.LogWarning($"[LOBBY] Room {roomId} not found in cache, assuming no password");
        }

        if (hasPassword)
        {
            ShowPasswordDialog();
        }
        else
        {
            // No password needed, join directly (pass null for password)
            JoinRoomWithPassword(roomId, null);
        }
        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);
    }

    /// <summary>
    /// Each time the prompt opens, the input is emptied and unfocused and the cursor starts on the
    /// input field.
    /// </summary>
    private void ShowPasswordDialog()
    {
        if (passwordDialog != null)
        {
            passwordDialog.SetActive(true);
            if (passwordDialogInputField != null)
            {
                passwordDialogInputField.Clear();
                if (passwordDialogInputField.customInputField != null)
                    passwordDialogInputField.customInputField.isFocused = false;
            }
            if (passwordDialogTitle != null)
                passwordDialogTitle.text = Loc.Get("lobby.password_input_title");

            SetScreenState(ScreenState.PasswordInput);
        }
    }

    /// <summary>
    /// An empty password shows an error and keeps the prompt open. Closing that error returns to
    /// PasswordInput because the prompt is still active.
    /// </summary>
    private void OnPasswordConfirmClicked()
    {
        string password = passwordDialogInputField?.GetTrimmedText() ?? "";
        if (string.IsNullOrEmpty(password))
        {
            ShowError(Loc.Get("lobby.enter_password"));
            return;
        }

        if (passwordDialogInputField?.customInputField != null)
            passwordDialogInputField.customInputField.isFocused = false;

        if (passwordDialog != null) passwordDialog.SetActive(false);
        JoinRoomWithPassword(pendingJoinRoomId, password);
    }

    /// <summary>
    /// Forgets the pending room, so a later confirm cannot join it by mistake.
    /// </summary>
    private void OnPasswordCancelClicked()
    {
        if (passwordDialogInputField?.customInputField != null)
            passwordDialogInputField.customInputField.isFocused = false;

        if (passwordDialog != null) passwordDialog.SetActive(false);
        pendingJoinRoomId = null;
        SetScreenState(ScreenState.Lobby);

    }

    /// <summary>
    /// Passes null rather than an empty string when there is no password. The pending id is cleared
    /// once the request has been sent.
    /// </summary>
    private void JoinRoomWithPassword(string roomId, string password)
    {
        // Keep actual null, don't convert to empty string
        Debug.Log($"[LOBBY] JoinRoomWithPassword - roomId: {roomId}, password: {(string.IsNullOrEmpty(password) ? "(none)" : "****")}");

        ShowLoading(Loc.Get("lobby.joining"));
        OnlineGameManager.Instance?.JoinRoom(roomId, password);
        pendingJoinRoomId = null;
    }

    /// <summary>
    /// Flips the flag and label before the server replies. The next room update runs
    /// SyncMyReadyState, which replaces the flag with the server's value.
    /// </summary>
    private void OnReadyClicked()
    {
        isReady = !isReady;
        UpdateReadyButton();
        OnlineGameManager.Instance?.SetReady(isReady);
        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);
    }

    /// <summary>
    /// Starts the game only for a host with a room of at least 2 players where AreAllPlayersReady
    /// is true. Otherwise the press does nothing.
    /// </summary>
    private void OnStartClicked()
    {
        var gameManager = OnlineGameManager.Instance;
        if (!(gameManager.IsHost && gameManager.CurrentRoom != null &&
            gameManager.CurrentRoom.playerCount >= 2)) return;
        
        if (gameManager != null && !gameManager.AreAllPlayersReady()) return;

        ShowLoading(Loc.Get("lobby.starting_game"));
        gameManager?.StartGame();
        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);
    }

    /// <summary>
    /// Runs after every room update. Once the host and all others are ready, per
    /// AreAllPlayersReady_WithHost, the host's client starts the game without a button press.
    /// </summary>
    private void OnAllPlayerReady()
    {
        var gameManager = OnlineGameManager.Instance;
        if (!(gameManager.IsHost && gameManager.CurrentRoom != null &&
            gameManager.CurrentRoom.playerCount >= 2)) return;
        
        if (gameManager != null && !gameManager.AreAllPlayersReady_WithHost()) return;

        ShowLoading(Loc.Get("lobby.starting_game"));
        gameManager?.StartGame();
        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);
    }

    /// <summary>
    /// Nothing here changes panels; the lobby appears only if the game manager then reports
    /// GameState.Lobby through OnGameStateChanged.
    /// </summary>
    private void OnLeaveRoomClicked()
    {
        OnlineGameManager.Instance?.LeaveRoom();
        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);
    }

    private void OnEditNameClicked()
    {
        ShowNameEditDialog();
        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);
    }

    /// <summary>
    /// Cancels any matchmaking and closes the socket. Exceptions are only logged, so the return to
    /// the first page and the button sound always happen.
    /// </summary>
    private void OnBackButtonClicked()
    {
        Debug.Log("[LOBBY_UI] Back button clicked - returning to Page1");
        try
        {
            // 매칭 중이면 취소
            if (isMatchmaking)
            {
                CancelMatchmakingInternal();
            }

            // 서버 연결 종료 (방에서 나가는 것과 동일)
            if (SocketIOManager.Instance != null)
            {
                SocketIOManager.Instance.Disconnect();
            }
        }
        catch(Exception e)
        {
            Debug.LogError(e.ToString());
        }

        // Page1으로 복귀
        Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE1;
        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);
    }

    /// <summary>
    /// Ignored while already matchmaking. On success it marks matchmaking on in both flags, starts
    /// the queue poll and switches the game state. On failure it shows a specific message for
    /// INSUFFICIENT_POINTS or the server's error text.
    /// </summary>
    private void OnMatchmakingClicked()
    {
        if (isMatchmaking)
        {
            Debug.Log("[LOBBY_UI] Already in matchmaking");
            return;
        }

        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);

        Debug.Log("[LOBBY_UI] Starting matchmaking...");

        SocketIOManager.Instance?.StartMatchmaking((success, queuePosition, error) =>
        {
            if (success)
            {
                // Covers a match that arrives before this callback: OnMatchmakingFound has already
                // cleared Define.isMatchmaking and set the room, so starting the queue UI and
                // switching state would be wrong.
                if (Define.isMatchmaking == false)
                {
                    if (OnlineGameManager.Instance?.CurrentState == OnlineDefine.GameState.InRoom)
                    {
                        Debug.Log("[LOBBY_UI] Match already found before callback, skipping Page3 transition");
                        return;
                    }
                }

                isMatchmaking = true;
                Define.isMatchmaking = true;
                SetMatchMakingStatusGameOBJ_SetActive(Define.isMatchmaking);
                UpdateMatchmakingUI();
                StartMatchmakingStatusUpdate();
                Debug.Log($"[LOBBY_UI] Matchmaking started, queue position: {queuePosition}");
                // Setting this state moves the whole game off the lobby page while the queue runs.
                Define.eNewGameState = Define.GAMESTATE.GAMESTATE_MATCHMAKING_PLAY;
            }
            else
            {
                if (error == "INSUFFICIENT_POINTS")
                {
                    ShowError(Loc.Get("error.not_enough_points"));
                }
                else
                {
                    ShowError(Loc.Get("lobby.matchmaking_failed", new object[] { error }));
                }
            }
        });
    }

    private void OnCancelMatchmakingClicked()
    {
        CancelMatchmakingInternal();
        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);
    }

    /// <summary>
    /// Stops the status poll right away, but clears the flags and hides the status only when the
    /// server replies. The reset runs whether or not the cancel succeeded.
    /// </summary>
    private void CancelMatchmakingInternal()
    {
        if (!isMatchmaking) return;

        Debug.Log("[LOBBY_UI] Cancelling matchmaking...");
        StopMatchmakingStatusUpdate();

        SocketIOManager.Instance?.CancelMatchmaking(success =>
        {
            isMatchmaking = false;
            Define.isMatchmaking = false;
            SetMatchMakingStatusGameOBJ_SetActive(Define.isMatchmaking);
            UpdateMatchmakingUI();
            if (success)
            {
                Debug.Log("[LOBBY_UI] Matchmaking cancelled");
            }
        });
    }

    /// <summary>
    /// Public, and also overwrites this.isMatchmaking. Any outside caller therefore changes the
    /// flag that the status poll loop checks.
    /// </summary>
    public void SetMatchMakingStatusGameOBJ_SetActive(bool isMatchmaking)
    {
        this.isMatchmaking = isMatchmaking;
        matchmakingStatusText.gameObject.SetActive(isMatchmaking);
    }

    /// <summary>
    /// Ends the queue UI and the poll, resets the local ready flag for the new room, stores the
    /// room and switches to the online lobby state.
    /// </summary>
    private void OnMatchmakingFound(RoomData room)
    {
        Debug.Log($"[LOBBY_UI] Matchmaking found! Room: {room.name}");
        isMatchmaking = false;
        Define.isMatchmaking = false;
        StopMatchmakingStatusUpdate();
        UpdateMatchmakingUI();
        SetMatchMakingStatusGameOBJ_SetActive(false);
        // Server already joined us to the room, don't call JoinRoom again
        // Reset isReady state as this is a new room
        isReady = false;
        OnlineGameManager.Instance?.SetCurrentRoom(room);
        Define.eNewGameState = Define.GAMESTATE.GAMESTATE_ONLINE_LOBBY;
    }

    /// <summary>
    /// The text is set only when starting; while matchmaking, the poll replaces it with queue
    /// position and size.
    /// </summary>
    private void UpdateMatchmakingUI()
    {
        if (matchmakingStatusText != null)
        {
            matchmakingStatusText.gameObject.SetActive(isMatchmaking);
            if (isMatchmaking)
            {
                matchmakingStatusText.text = Loc.Get("lobby.matchmaking");
            }
        }
    }

    /// <summary>
    /// Stops any earlier loop first so that at most one poll runs at a time.
    /// </summary>
    private void StartMatchmakingStatusUpdate()
    {
        StopMatchmakingStatusUpdate();
        matchmakingStatusCoroutine = StartCoroutine(MatchmakingStatusUpdateRoutine());
    }

    private void StopMatchmakingStatusUpdate()
    {
        if (matchmakingStatusCoroutine != null)
        {
            StopCoroutine(matchmakingStatusCoroutine);
            matchmakingStatusCoroutine = null;
        }
    }

    /// <summary>
    /// Asks for the queue status every 2 seconds while isMatchmaking is true. The loop ends at its
    /// next check after the flag is cleared, so a reply that was already on its way can still
    /// update the text.
    /// </summary>
    private IEnumerator MatchmakingStatusUpdateRoutine()
    {
        while (isMatchmaking)
        {
            SocketIOManager.Instance?.GetMatchmakingStatus((success, inQueue, queuePosition, queueSize) =>
            {
                if (success && inQueue)
                {
                    if (matchmakingStatusText != null)
                    {
                        matchmakingStatusText.text = Loc.Get("lobby.matchmaking_status", new object[] { queuePosition, queueSize });
                    }
                }
            });
            yield return new WaitForSeconds(2f);
        }
    }

    public bool IsMatchmaking => isMatchmaking;

    /// <summary>
    /// The name is trimmed, and an empty result shows an error. The dialog closes only after the
    /// server accepts the change; on failure it stays open behind the error.
    /// </summary>
    private void OnConfirmNameClicked()
    {
        string newName = nameInput?.text?.Trim() ?? "";
        if (string.IsNullOrEmpty(newName))
        {
            ShowError(Loc.Get("lobby.enter_name"));
            return;
        }

        SocketIOManager.Instance?.UpdateName(newName, (success) =>
        {
            if (success)
            {
                UpdatePlayerName();
                if (nameEditDialog != null) nameEditDialog.SetActive(false);
                SetScreenState(ScreenState.Lobby);
            }
            else
            {
                ShowError(Loc.Get("lobby.name_change_failed"));
            }
        });
    }

    private void OnCancelNameClicked()
    {
        if (nameEditDialog != null) nameEditDialog.SetActive(false);
        SetScreenState(ScreenState.Lobby);
    }

    /// <summary>
    /// Returns to the screen whose panel is still active, checked in this order: room, create form,
    /// password prompt, ranking, name edit, then lobby. Example: an empty-password error in the
    /// prompt finds the prompt active and returns to PasswordInput.
    /// </summary>
    private void OnErrorCloseClicked()
    {
        if (errorDialog != null) errorDialog.SetActive(false);

        //에러에서 빠져나 왔을때, 기존 화면의 상태로 돌아가기 위해
        if (roomPanel.activeInHierarchy == true)
        {
            SetScreenState(ScreenState.Room);
            return;
        }
        else if (createRoomPanel.activeInHierarchy == true)
        {
            SetScreenState(ScreenState.CreateRoom);
            return;
        }
        else if (passwordDialog.activeInHierarchy == true)
        {
            SetScreenState(ScreenState.PasswordInput);
            return;
        }
        else if (rankingPanel != null && rankingPanel.activeInHierarchy == true)
        {
            SetScreenState(ScreenState.Ranking);
            return;
        }
        else if (nameEditDialog != null && nameEditDialog.activeInHierarchy == true)
        {
            SetScreenState(ScreenState.NameEdit);
            return;
        }
        else
        {
            SetScreenState(ScreenState.Lobby);
            return;
        }

    }
    #endregion
    #region Loading & Error

    /// <summary>
    /// The state changes to Loading only when the overlay exists, so without an overlay arcade keys
    /// keep going to the previous screen.
    /// </summary>
    private void ShowLoading(string message)
    {
        if (loadingOverlay != null)
        {
            loadingOverlay.SetActive(true);
            if (loadingText != null)
                loadingText.text = message;
            SetScreenState(ScreenState.Loading);
        }
    }

    /// <summary>
    /// Hide loading overlay. Called externally when game scene is ready.
    /// </summary>
    public void HideLoading()
    {
        // Only hides the overlay. currentScreenState stays Loading until a caller such as
        // ShowLobbyPanel, ShowError or OnStartGameFailed sets a new state, so arcade keys are
        // ignored until then.
        if (loadingOverlay != null)
            loadingOverlay.SetActive(false);
    }

    /// <summary>
    /// Show loading overlay immediately on game start (before notice fetch)
    /// to prevent flash of Page1 lobby content behind DontDestroyOnLoad canvas
    /// </summary>
    public void ShowConnectingLoading()
    {
        // Hide all panels immediately to prevent Page1 UI from flashing
        if (lobbyPanel != null) lobbyPanel.SetActive(false);
        // Everything behind the overlay is hidden so nothing shows through while connecting.
        if (createRoomPanel != null) createRoomPanel.SetActive(false);
        if (roomPanel != null) roomPanel.SetActive(false);
        if (nameEditDialog != null) nameEditDialog.SetActive(false);
        if (errorDialog != null) errorDialog.SetActive(false);
        if (passwordDialog != null) passwordDialog.SetActive(false);
        if (rankingPanel != null) rankingPanel.SetActive(false);

        // The overlay stays up until the first ShowLobbyPanel gets past the notice gate.
        ShowLoading(Loc.Get("lobby.connecting"));

        // Reset notice + lobby sequence state for fresh entry
        isFirstLobbyEntry = true;
        // These three flags start the notice-then-lobby sequence afresh for each connection.
        isNoticeFetched = false;
        pendingLobbyShow = false;

        // Fetch notice first, then show lobby after notice is resolved
        if (noticePopup != null)
        {
            // OnNoticeFetchComplete marks the fetch done and shows any lobby request that was held
            // back.
            noticePopup.FetchNotice(OnNoticeFetchComplete);
        }
        else
        {
            // With no popup there is nothing to wait for, so the first ShowLobbyPanel goes
            // straight through.
            isNoticeFetched = true;
        }
    }

    /// <summary>
    /// Hides the loading overlay, resets the chat keyboard and shows the message. A message
    /// containing NOT_SERVICE_TIME is replaced by its localized text, and any other message is
    /// shown as given.
    /// </summary>
    private void ShowError(string message)
    {
        HideLoading();
        if (errorDialog != null)
        {
            errorDialog.SetActive(true);
            KeyboardFalse();
            if (errorText != null)
            {
                if (message.Contains("NOT_SERVICE_TIME"))
                {
                    errorText.text = Loc.Get("Not_service_time");
                }
                else
                {
                    errorText.text = message;
                }

            }
            SetScreenState(ScreenState.Error);
        }
    }

    /// <summary>
    /// Returns the arcade state to the room screen and reports the failure in the first place
    /// available: the assigned popup, then the shared MessagePopup instance, then the error dialog.
    /// </summary>
    private void OnStartGameFailed(string message)
    {
        HideLoading();
        SetScreenState(ScreenState.Room);
        // Use MessagePopup for game start failure (MatchAndPlay failure should show popup)
        if (messagePopup != null)
        {
            messagePopup.Show(Loc.Get("common.info"), message, Loc.Get("common.confirm"), null);
        }
        else if (MessagePopup.Instance != null)
        {
            MessagePopup.Instance.Show(Loc.Get("common.info"), message, Loc.Get("common.confirm"), null);
        }
        else
        {
            // Fallback to error dialog
            ShowError(message);
        }
    }

    #endregion

    #region Arcade Input Methods

    /// <summary>
    /// Handles an arcade hit at a world position. It draws a fading hit marker, finds the UI object
    /// under it, and sends the hit on by name. While the notice popup is open every hit goes to it
    /// instead.
    /// </summary>
    public void OnClickEvent(Vector3 worldpos)
    {
        // When popup is active, block direct button input and broadcast to popup
        if (noticePopup != null && noticePopup.IsActive)
        {
            noticePopup.OnClickEvent(worldpos);
            return;
        }

        GameObject ui_obj = Define.GetUIName(worldpos);
        GameObject circle_go = Define.CreateBullet(gameObject.transform, worldpos);
        StartCoroutine(Singleton<IEnumerators>.Instance.FadeOutChildCoroutine(circle_go, 0.5f, true));

        // GetUIName이 null을 반환할 수 있으므로 null 체크 추가
        if (ui_obj == null)
        {
            // Define.bUISound suppresses one miss sound: when it is set, the flag is consumed
            // instead of playing the sound.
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

        // Dropdown isOn toggle handling - when clicking Dropdown item
        if (isDropdownOpen && activeDropdown != null)
        {
            // Check if clicked object is the Dropdown's main object
            Transform clickedTransform = ui_obj.transform;
            // Close if it's the Dropdown's main object itself
            if (clickedTransform.name.Contains("MaxPlayersDropdown") || clickedTransform.name.Contains("maxPlayersDropdown"))
            {
                CloseDropdown();
                return;
            }

            var toggle = clickedTransform.GetComponent<Toggle>();
            // Check parent object's Toggle if not found
            if (toggle == null)
            {
                // Searches up to three parents, because the object hit may be a child of the
                // item's Toggle rather than the Toggle itself.
                for (int i = 0; i < 3 && clickedTransform.parent != null; i++)
                {
                    clickedTransform = clickedTransform.parent;
                    toggle = clickedTransform.GetComponent<Toggle>();
                    if (toggle != null) break;
                }
            }

            if (toggle != null)
            {
                Debug.Log($"[LOBBY_UI] Dropdown item clicked: {toggle.name}");
                // Setting isOn fires the item's change listener, which selects the option and
                // hides the list. If the value changes, OnDropdownValueChanged resets the open
                // state; otherwise Update notices that the list is gone.
                toggle.isOn = true;
                return;
            }
            else
            {
                // Scroll bar etc. - just close Dropdown
                CloseDropdown();
            }
        }

        // Branches test names with Contains and the first match wins. A name that holds two keys
        // goes to the earlier branch, which is why the back button check excludes names containing
        // "Ranking".
        string name = ui_obj.name;

        if (name.Contains("RefreshButton"))
        {
            // This branch also moves the lobby cursor onto Refresh and runs the lobby action for
            // it before the button press.
            lobbySelect = LobbySelectTab.RefreshButton;
            ExecuteLobbySelect();
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(refreshButton.gameObject));
        }
        else if (name.Contains("CreateRoomButton"))
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(createRoomButton.gameObject));
        }
        else if (name.Contains("EditNameButton"))
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(editNameButton.gameObject));
        }
        else if (name.Contains("BackButton") && !name.Contains("Ranking"))
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(backButton.gameObject));
        }
        else if (name.Contains("MatchmakingButton"))
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(matchmakingButton.gameObject));
        }
        else if (name.Contains("RankPageButton"))
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(rankPageButton.gameObject));
        }
        else if (name.Contains("RankingBackButton"))
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(rankingBackButton.gameObject));
        }
        else if (name.Contains("PrevButton"))
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(roomPrevButton.gameObject));
        }
        else if (name.Contains("NextButton"))
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(roomNextButton.gameObject));
        }
        else if (name.Contains("JoinButton"))
        {
            // Join buttons are created per row, so the button comes from the object hit rather
            // than from a field.
            var btn = ui_obj.GetComponent<UnityEngine.UI.Button>();
            if (btn != null)
            {
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn.gameObject));
            }
        }
        else if (name.Contains("RoomNameInput") || name.Contains("roomNameInput"))
        {
            createRoomSelect = CreateRoomSelectTab.RoomNameInput;
            OpenKeyboardForInput(KeyboardTarget.RoomName);

            UpdateCreateRoomSelectUI();
        }
        else if (name.Contains("PasswordInput") || name.Contains("passwordInput"))
        {
            createRoomSelect = CreateRoomSelectTab.PasswordInput;
            OpenKeyboardForInput(KeyboardTarget.Password);
            UpdateCreateRoomSelectUI();
        }
        else if (name.Contains("MaxPlayersDropdown") || name.Contains("maxPlayersDropdown"))
        {
            // OpenDropdown starts its item cursor at the dropdown's current value.
            OpenDropdown(maxPlayersDropdown);
            // Dropdown is opened here, selection is adjusted within OpenDropdown
        }

        else if (name.Contains("ConfirmCreateButton"))
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(confirmCreateButton.gameObject));
        }
        else if (name.Contains("CancelCreateButton"))
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(cancelCreateButton.gameObject));
        }
        else if (name.Contains("PasswordDialogInput") || name.Contains("passwordDialogInput"))
        {
            passwordSelect = PasswordSelectTab.InputField;
            OpenKeyboardForInput(KeyboardTarget.PasswordDialog);
        }
        else if (name.Contains("PasswordConfirmButton"))
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(passwordConfirmButton.gameObject));
        }
        else if (name.Contains("PasswordCancelButton"))
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(passwordCancelButton.gameObject));
        }
        else if (name.Contains("ReadyButton"))
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(readyButton.gameObject));
        }
        else if (name.Contains("StartButton"))
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(startButton.gameObject));
        }
        else if (name.Contains("LeaveRoomButton"))
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(leaveRoomButton.gameObject));
        }
        else if (name.Contains("chatInputField"))
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(chatInputField_btn.gameObject));
        }
        else if (name.Contains("SendButton"))
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(chatSendButton.gameObject));
        }
        else if (name.Contains("Range10MButton"))
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(range10mButton.gameObject));
        }
        else if (name.Contains("Range8MButton"))
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(range8mButton.gameObject));
        }
        else if (name.Contains("Range5MButton"))
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(range5mButton.gameObject));
        }
        else if (name.Contains("Range3MButton"))
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(range3mButton.gameObject));
        }
        else if (name.Contains("RangeCancelButton"))
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(rangeCloseButton.gameObject));
        }
        else if (name.Contains("ConfirmNameButton"))
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(confirmNameButton.gameObject));
        }
        else if (name.Contains("CancelNameButton"))
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(cancelNameButton.gameObject));
        }
        else if (name.Contains("ErrorCloseButton"))
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(errorCloseButton.gameObject));
        }
        else
        {
            if (!Define.bUISound)
            {
                SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_MISS);
            }
            else
            {
                Define.bUISound = false;
            }
        }
    }

    /// <summary>
    /// Routes one arcade key to the handler for the current screen. While the notice popup is open,
    /// all keys go to it.
    /// </summary>
    public void OnArcadePush(string keys)
    {
        // When popup is active, ignore direct arrow key input and forward to popup
        if (noticePopup != null && noticePopup.IsActive)
        {
            noticePopup.OnArcadePush(keys);
            return;
        }

        // 모든 화면에서 arcade 입력 활성화
        switch (currentScreenState)
        {
            case ScreenState.Lobby:
                HandleLobbyArcadeInput(keys);
                break;

            case ScreenState.CreateRoom:
                HandleCreateRoomArcadeInput(keys);
                break;

            case ScreenState.PasswordInput:
                HandlePasswordArcadeInput(keys);
                break;

            case ScreenState.Room:
                HandleRoomArcadeInput(keys);
                break;

            case ScreenState.NameEdit:
                HandleNameEditArcadeInput(keys);
                break;

            case ScreenState.Error:
                HandleErrorArcadeInput(keys);
                break;

            case ScreenState.Ranking:
                HandleRankingArcadeInput(keys);
                break;
            case ScreenState.KickConfirm:
                HandleKickConfirmArcadeInput(keys);
                break;
            case ScreenState.RangeSelection:
                HandleRangeSelectionArcadeInput(keys);
                break;
            default:
            case ScreenState.Loading:
                break;
        }
    }

    #region 로비 Arcade 입력 처리

    /// <summary>
    /// Lobby key handling. Up and Down move through the room rows and the right-hand buttons, Left
    /// and Right change pages on the rows or move along the bottom button row, and S activates the
    /// cursor.
    /// </summary>
    private void HandleLobbyArcadeInput(string keys)
    {
        int roomCount = roomListItems.Count;
        // Highest row the Up key can reach from Ranking. With 4 rows this is Min(3, 8) = 3; with
        // an empty page it is -1, and the roomCount check below keeps the cursor on Ranking.
        int lastRoomIndex = Mathf.Min(roomCount - 1, (int)LobbySelectTab.RoomList_8);
        bool isRoomListTab = lobbySelect >= LobbySelectTab.RoomList_0 && lobbySelect <= LobbySelectTab.RoomList_9;

        if (keys == "U")
        {
            switch (lobbySelect)
            {
                case LobbySelectTab.RoomList_1: lobbySelect = LobbySelectTab.RoomList_0; break;
                case LobbySelectTab.RoomList_2: lobbySelect = LobbySelectTab.RoomList_1; break;
                case LobbySelectTab.RoomList_3: lobbySelect = LobbySelectTab.RoomList_2; break;
                case LobbySelectTab.RoomList_4: lobbySelect = LobbySelectTab.RoomList_3; break;
                case LobbySelectTab.RoomList_5: lobbySelect = LobbySelectTab.RoomList_4; break;
                case LobbySelectTab.RoomList_6: lobbySelect = LobbySelectTab.RoomList_5; break;
                case LobbySelectTab.RoomList_7: lobbySelect = LobbySelectTab.RoomList_6; break;
                case LobbySelectTab.RoomList_8: lobbySelect = LobbySelectTab.RoomList_7; break;
                case LobbySelectTab.RoomList_9: lobbySelect = LobbySelectTab.RoomList_8; break;
                case LobbySelectTab.RefreshButton:
                    lobbySelect = LobbySelectTab.RankingButton; // 맨 아래
                    break;
                case LobbySelectTab.CreateRoomButton:
                case LobbySelectTab.MatchmakingButton:
                case LobbySelectTab.BackButton:
                    lobbySelect = LobbySelectTab.RefreshButton; // 맨 위로
                    break;
                case LobbySelectTab.RankingButton:
                    if (roomCount > 0)
                        lobbySelect = (LobbySelectTab)lastRoomIndex;
                    break;
            }
        }
        else if (keys == "D")
        {
            switch (lobbySelect)
            {
                case LobbySelectTab.RankingButton:
                    lobbySelect = LobbySelectTab.RefreshButton; // 맨 위로
                    break;
                case LobbySelectTab.RefreshButton:
                    lobbySelect = LobbySelectTab.MatchmakingButton; // 맨 아래
                    break;
                case LobbySelectTab.RoomList_0:
                    // Each row moves down only when a row exists below it; from the last row, Down
                    // goes to the Ranking button. RoomList_8 moves to RoomList_9 only when more
                    // than nine rows are on screen.
                    if (roomCount > 1) lobbySelect = LobbySelectTab.RoomList_1;
                    else lobbySelect = LobbySelectTab.RankingButton; // 방 없으면 아래로
                    break;
                case LobbySelectTab.RoomList_1:
                    if (roomCount > 2) lobbySelect = LobbySelectTab.RoomList_2;
                    else lobbySelect = LobbySelectTab.RankingButton;
                    break;
                case LobbySelectTab.RoomList_2:
                    if (roomCount > 3) lobbySelect = LobbySelectTab.RoomList_3;
                    else lobbySelect = LobbySelectTab.RankingButton;
                    break;
                case LobbySelectTab.RoomList_3:
                    if (roomCount > 4) lobbySelect = LobbySelectTab.RoomList_4;
                    else lobbySelect = LobbySelectTab.RankingButton;
                    break;
                case LobbySelectTab.RoomList_4:
                    if (roomCount > 5) lobbySelect = LobbySelectTab.RoomList_5;
                    else lobbySelect = LobbySelectTab.RankingButton;
                    break;
                case LobbySelectTab.RoomList_5:
                    if (roomCount > 6) lobbySelect = LobbySelectTab.RoomList_6;
                    else lobbySelect = LobbySelectTab.RankingButton;
                    break;
                case LobbySelectTab.RoomList_6:
                    if (roomCount > 7) lobbySelect = LobbySelectTab.RoomList_7;
                    else lobbySelect = LobbySelectTab.RankingButton;
                    break;
                case LobbySelectTab.RoomList_7:
                    if (roomCount > 8) lobbySelect = LobbySelectTab.RoomList_8;
                    else lobbySelect = LobbySelectTab.RankingButton;
                    break;
                case LobbySelectTab.RoomList_8:
                    if (roomCount > 9) lobbySelect = LobbySelectTab.RoomList_9;
                    else lobbySelect = LobbySelectTab.RankingButton;
                    break;
                case LobbySelectTab.RoomList_9:
                    lobbySelect = LobbySelectTab.RankingButton; // 맨 아래
                    break;
            }
        }
        else if (keys == "L")
        {
            // On a room row, Left and Right change pages instead of moving the cursor, and return
            // early because the page change already places the highlight.
            if (isRoomListTab)
            {
                GoToPrevRoomPage();
                return;
            }
            else
            {
                switch (lobbySelect)
                {
                    case LobbySelectTab.CreateRoomButton:
                        lobbySelect = LobbySelectTab.MatchmakingButton;
                        break;
                    case LobbySelectTab.MatchmakingButton:
                        lobbySelect = LobbySelectTab.BackButton;
                        break;
                    default:
                        break;
                }
            }
        }
        else if (keys == "R")
        {
            if (isRoomListTab)
            {
                GoToNextRoomPage();
                return;
            }
            else
            {
                switch (lobbySelect)
                {
                    case LobbySelectTab.MatchmakingButton:
                        lobbySelect = LobbySelectTab.CreateRoomButton;
                        break;
                    case LobbySelectTab.BackButton:
                        lobbySelect = LobbySelectTab.MatchmakingButton;
                        break;
                    default:
                        break;
                }
            }
        }
        else if (keys == "S")
        {
            ExecuteLobbySelect();
            return;
        }
        // Reached for every key except S, including unknown keys, so the highlight is redrawn even
        // when the cursor did not move.
        UpdateLobbySelectUI();
    }

    /// <summary>
    /// While a dropdown list is open, every key goes to it. Otherwise the form runs top to bottom:
    /// name, player count, password, then Confirm with Cancel to its right.
    /// </summary>
    private void HandleCreateRoomArcadeInput(string keys)
    {
        // Handle dropdown popup state
        if (isDropdownOpen && activeDropdown != null)
        {
            HandleDropdownArcadeInput(keys);
            return;
        }

        if (keys == "U")
        {
            switch (createRoomSelect)
            {
                case CreateRoomSelectTab.MaxPlayersDropdown:
                    createRoomSelect = CreateRoomSelectTab.RoomNameInput;
                    break;
                case CreateRoomSelectTab.PasswordInput:
                    createRoomSelect = CreateRoomSelectTab.MaxPlayersDropdown;
                    break;
                case CreateRoomSelectTab.ConfirmButton:
                case CreateRoomSelectTab.CancelButton:
                    createRoomSelect = CreateRoomSelectTab.PasswordInput;
                    break;
            }
        }
        else if (keys == "D")
        {
            switch (createRoomSelect)
            {
                case CreateRoomSelectTab.RoomNameInput:
                    createRoomSelect = CreateRoomSelectTab.MaxPlayersDropdown;
                    break;
                case CreateRoomSelectTab.MaxPlayersDropdown:
                    createRoomSelect = CreateRoomSelectTab.PasswordInput;
                    break;
                case CreateRoomSelectTab.PasswordInput:
                    createRoomSelect = CreateRoomSelectTab.ConfirmButton;
                    break;
            }
        }
        else if (keys == "L")
        {
            if (createRoomSelect == CreateRoomSelectTab.CancelButton)
                createRoomSelect = CreateRoomSelectTab.ConfirmButton;
        }
        else if (keys == "R")
        {
            if (createRoomSelect == CreateRoomSelectTab.ConfirmButton)
                createRoomSelect = CreateRoomSelectTab.CancelButton;
        }
        else if (keys == "S")
        {
            ExecuteCreateRoomSelect();
            return;
        }

        UpdateCreateRoomSelectUI();
    }

    /// <summary>
    /// Up and Down wrap around the option list. Example: with 5 options, Up from index 0 goes to 4.
    /// S picks the highlighted option; Left and Right only redraw.
    /// </summary>
    private void HandleDropdownArcadeInput(string keys)
    {
        if (activeDropdown == null) return;

        int itemCount = activeDropdown.options.Count;

        if (keys == "U")
        {
            dropdownSelectedIndex--;
            if (dropdownSelectedIndex < 0) dropdownSelectedIndex = itemCount - 1;
        }
        else if (keys == "D")
        {
            dropdownSelectedIndex++;
            if (dropdownSelectedIndex >= itemCount) dropdownSelectedIndex = 0;
        }
        else if (keys == "S")
        {
            SelectDropdownItem();
            return;
        }

        UpdateDropdownSelectionUI();
    }

    /// <summary>
    /// Does nothing for a null dropdown. Otherwise it records the dropdown and its current value
    /// before showing the list, so arcade keys apply to that dropdown from the next key on.
    /// </summary>
    private void OpenDropdown(Dropdown dropdown)
    {
        if (dropdown == null) return;

        activeDropdown = dropdown;
        dropdownSelectedIndex = dropdown.value;
        isDropdownOpen = true;

        dropdown.Show();
        Debug.Log($"[LOBBY_UI] Dropdown opened: {dropdown.name}, current value: {dropdownSelectedIndex}");

        // Delay to update selection UI after Dropdown creation is complete
        StartCoroutine(DelayedDropdownSelectionUI());
    }

    private IEnumerator DelayedDropdownSelectionUI()
    {
        yield return null; // wait one frame
        UpdateDropdownSelectionUI();
    }

    /// <summary>
    /// Copies the dropdown and index into locals, then clears the fields before Hide and the value
    /// assignment. The value change fires OnDropdownValueChanged, which then finds the list already
    /// closed and does nothing more.
    /// </summary>
    private void SelectDropdownItem()
    {
        if (activeDropdown == null) return;

        var dropdownRef = activeDropdown;
        int selectedIndex = dropdownSelectedIndex;

        // Set state first, then close Dropdown (event order)
        isDropdownOpen = false;
        activeDropdown = null;
        dropdownSelectedIndex = 0;

        dropdownRef.Hide();
        dropdownRef.value = selectedIndex;
        Debug.Log($"[LOBBY_UI] Dropdown item selected via Arcade: {selectedIndex}");
        UpdateCreateRoomSelectUI();
    }

    /// <summary>
    /// Safe to call with no dropdown open: it still resets the fields and redraws the create-room
    /// highlight.
    /// </summary>
    private void CloseDropdown()
    {
        if (activeDropdown != null)
        {
            activeDropdown.Hide();
        }
        isDropdownOpen = false;
        activeDropdown = null;
        dropdownSelectedIndex = 0;
        UpdateCreateRoomSelectUI();
    }

    /// <summary>
    /// Covers a choice made by clicking an item. The value change is taken as the close of the
    /// list.
    /// </summary>
    private void OnDropdownValueChanged(int value)
    {
        // If dropdown closes when UI item is clicked (outside Arcade input)
        if (isDropdownOpen)
        {
            Debug.Log($"[LOBBY_UI] Dropdown value changed to {value}, closing dropdown state");
            isDropdownOpen = false;
            activeDropdown = null;
            dropdownSelectedIndex = 0;
            UpdateCreateRoomSelectUI();
        }
    }

    /// <summary>
    /// Open keyboard for input field
    /// </summary>
    private void OpenKeyboardForInput(KeyboardTarget target)
    {
        // Needs Game_Mgr.Instance.keyboard_online. The target is stored before the field lookup so
        // that OnKeyboardOnlineClosed knows which field to finish. If the field is null, the
        // target stays set and the keyboard is not shown.
        if (Game_Mgr.Instance.keyboard_online == null)
        {
            Debug.LogError("[LOBBY_UI] keyboard_online is null!");
            return;
        }

        currentKeyboardTarget = target;
        CustomInputField targetField = null;

        switch (target)
        {
            case KeyboardTarget.RoomName:
                targetField = roomNameInputField?.customInputField;
                break;
            case KeyboardTarget.Password:
                targetField = passwordInputField?.customInputField;
                break;
            case KeyboardTarget.PasswordDialog:
                targetField = passwordDialogInputField?.customInputField;
                break;
            case KeyboardTarget.ChatInput:
                targetField = chatInputField?.customInputField;
                // keyboard move to top
                chatInputField.transform.position = chatInputFieldPos2.position;
                logChat.TryGetComponent<RectTransform>(out RectTransform logRect);
                logRect.sizeDelta = logChatSize[1];
                break;
        }
        if (targetField != null)
        {
            // The keyboard writes into this field. Its buffer is cleared first, so each keyboard
            // session starts from empty input.
            Game_Mgr.Instance.keyboard_online.customInputField = targetField;
            targetField.ClearBuffer();
            targetField.isFocused = true;
        }
        else
        {
            Debug.LogError($"[LOBBY_UI] CustomInputField is null for target: {target}");
            return;
        }

        Game_Mgr.Instance.keyboard_online.gameObject.SetActive(true);
        Debug.Log($"[LOBBY_UI] Keyboard opened for: {target}");
    }

    /// <summary>
    /// Called when keyboard is closed (receives input value)
    /// </summary>
    public void OnKeyboardOnlineClosed(string inputValue)
    {
        // inputValue is used only for this log line, with passwords masked. The fields take their
        // text from their own CustomInputField.
        string loggedValue = (currentKeyboardTarget == KeyboardTarget.Password || currentKeyboardTarget == KeyboardTarget.PasswordDialog) ? "****" : inputValue;
        Debug.Log($"[LOBBY_UI] Keyboard closed, target: {currentKeyboardTarget}, value: {loggedValue}");

        // Clear focus from CustomInputField
        // (RefreshDisplay doesn't set isFocused = false, causing cursor issue in other input fields)
        switch (currentKeyboardTarget)
        {
            case KeyboardTarget.RoomName:
                if (roomNameInputField?.customInputField != null)
                    roomNameInputField.customInputField.isFocused = false;
                roomNameInputField?.RefreshDisplay();
                break;
            case KeyboardTarget.Password:
                if (passwordInputField?.customInputField != null)
                    passwordInputField.customInputField.isFocused = false;
                passwordInputField?.RefreshDisplay();
                break;
            case KeyboardTarget.PasswordDialog:
                if (passwordDialogInputField?.customInputField != null)
                    passwordDialogInputField.customInputField.isFocused = false;
                passwordDialogInputField?.RefreshDisplay();
                break;
            case KeyboardTarget.ChatInput:
                if (chatInputField?.customInputField != null)
                    chatInputField.customInputField.isFocused = false;
                // Closing the chat keyboard puts the input back and then presses the send button,
                // so a chat message goes out as soon as the keyboard closes. OnChatSendClicked
                // ignores text that is empty after trimming.
                ChatInputFieldPosChange();
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(chatSendButton?.gameObject));
                chatInputField?.RefreshDisplay();
                break;
        }

        // Clear target (preserve input state - keyboard just closed after reception)
        currentKeyboardTarget = KeyboardTarget.None;

        // Restore UI
        switch (currentScreenState)
        {
            // Redraws the highlight on the screens that have keyboard inputs, since the keyboard
            // may have covered or moved it.
            case ScreenState.CreateRoom:
                UpdateCreateRoomSelectUI();
                break;
            case ScreenState.PasswordInput:
                UpdatePasswordSelectUI();
                break;
            case ScreenState.Room:
                UpdateRoomSelectUI();
                break;
        }
    }

    /// <summary>
    /// Public counterpart of the chat branch in OpenKeyboardForInput. It puts the input back in its
    /// resting place, restores the short log size and redraws the highlight for the current screen.
    /// </summary>
    public void ChatInputFieldPosChange()
    {
        chatInputField.transform.position = chatInputFieldPos1.position;
        logChat.TryGetComponent<RectTransform>(out RectTransform logRect);
        logRect.sizeDelta = logChatSize[0];

        switch (currentScreenState)
        {
            case ScreenState.CreateRoom:
                UpdateCreateRoomSelectUI();
                break;
            case ScreenState.PasswordInput:
                UpdatePasswordSelectUI();
                break;
            case ScreenState.Room:
                UpdateRoomSelectUI();
                break;
        }
    }
    /// <summary>
    /// Arcade input UI for Dropdown popup item
    /// Highlight is shown on the Dropdown while its list is open
    /// </summary>
    private void UpdateDropdownSelectionUI()
    {
        // Returns without changing the highlight until the list child exists, which is why
        // OpenDropdown calls this one frame later. dropdownSelectedIndex must be a valid option
        // index, or the options lookup below throws.
        if (Img_ButtonSelect == null || activeDropdown == null) return;

        // Find Dropdown List directly in Dropdown's transform
        Transform dropdownList = activeDropdown.transform.Find("Dropdown List");
        if (dropdownList == null)
        {
            return;
        }

        // Find Viewport/Content
        Transform content = dropdownList.Find("Viewport/Content");
        if (content == null)
        {
            return;
        }

        // Can find item by name: "Item {index}: {text}" pattern
        string expectedItemName = $"Item {dropdownSelectedIndex}: {activeDropdown.options[dropdownSelectedIndex].text}";
        Transform targetItem = content.Find(expectedItemName);

        // Find by index
        if (targetItem == null && dropdownSelectedIndex < content.childCount)
        {
            targetItem = content.GetChild(dropdownSelectedIndex);
        }
        if (activeDropdown != null)
        {
            Img_ButtonSelect.SetActive(true);
            Define.ButtonSelected(Img_ButtonSelect, activeDropdown.gameObject, 12, 12);
        }
        else
        {
            Img_ButtonSelect.SetActive(false);
        }
    }

    /// <summary>
    /// The input field is above the two buttons, and Cancel is to the right of Confirm. Up from
    /// either button goes to the input.
    /// </summary>
    private void HandlePasswordArcadeInput(string keys)
    {
        if (keys == "U")
        {
            if (passwordSelect == PasswordSelectTab.ConfirmButton || passwordSelect == PasswordSelectTab.CancelButton)
                passwordSelect = PasswordSelectTab.InputField;
        }
        else if (keys == "D")
        {
            if (passwordSelect == PasswordSelectTab.InputField)
                passwordSelect = PasswordSelectTab.ConfirmButton;
        }
        else if (keys == "L")
        {
            if (passwordSelect == PasswordSelectTab.CancelButton)
                passwordSelect = PasswordSelectTab.ConfirmButton;
        }
        else if (keys == "R")
        {
            if (passwordSelect == PasswordSelectTab.ConfirmButton)
                passwordSelect = PasswordSelectTab.CancelButton;
        }
        else if (keys == "S")
        {
            ExecutePasswordSelect();
            return;
        }

        UpdatePasswordSelectUI();
    }

    /// <summary>
    /// 룸 화면 방향키 처리
    /// </summary>
    private void HandleRoomArcadeInput(string keys)
    {
        // Room key handling. The rows from top to bottom are the kick column (host only), chat
        // input and send, the range button, and Ready/Start/Leave. Example: a host with three
        // other players has 3 kick buttons; Down from index 2 goes to ChatInput.
        bool isHost = OnlineGameManager.Instance?.IsHost ?? false;
        int kickButtonCount = GetActiveKickButtonCount();

        if (keys == "U")
        {
            switch (roomSelect)
            {
                case RoomSelectTab.RangeSelectButton:
                    roomSelect = RoomSelectTab.ChatInput;
                    break;
                case RoomSelectTab.ReadyButton:
                case RoomSelectTab.StartButton:
                case RoomSelectTab.LeaveButton:
                    roomSelect = RoomSelectTab.RangeSelectButton;
                    break;
                case RoomSelectTab.ChatInput:
                case RoomSelectTab.ChatSendButton:
                    // Check if can enter KickButton row (host with kickable players)
                    if (isHost && kickButtonCount > 0)
                    {
                        roomSelect = RoomSelectTab.KickButton;
                        kickButtonSelectedIndex = 0;
                    }
                    break;
                case RoomSelectTab.KickButton:
                    if (kickButtonSelectedIndex > 0)
                    {
                        kickButtonSelectedIndex--;
                    }
                    break;

            }
        }
        else if (keys == "D")
        {
            switch (roomSelect)
            {
                case RoomSelectTab.RangeSelectButton:
                    roomSelect = RoomSelectTab.ReadyButton;
                    break;
                case RoomSelectTab.ChatInput:
                case RoomSelectTab.ChatSendButton:
                    roomSelect = RoomSelectTab.RangeSelectButton;
                    break;
                case RoomSelectTab.KickButton:
                    if (kickButtonSelectedIndex < kickButtonCount - 1)
                    {
                        kickButtonSelectedIndex++;
                    }
                    else
                    {
                        // Move to chat input after the last kick button
                        roomSelect = RoomSelectTab.ChatInput;
                        kickButtonSelectedIndex = 0;
                    }
                    break;
            }
        }
        else if (keys == "L")
        {
            switch (roomSelect)
            {
                case RoomSelectTab.StartButton:
                    roomSelect = RoomSelectTab.ReadyButton;
                    break;
                case RoomSelectTab.LeaveButton:
                    // Start is visible only to the host, so for other players Ready and Leave are
                    // next to each other.
                    roomSelect = isHost ? RoomSelectTab.StartButton : RoomSelectTab.ReadyButton;
                    break;
                case RoomSelectTab.ChatSendButton:
                    roomSelect = RoomSelectTab.ChatInput;
                    break;
            }
        }
        else if (keys == "R")
        {
            switch (roomSelect)
            {
                case RoomSelectTab.ReadyButton:
                    roomSelect = isHost ? RoomSelectTab.StartButton : RoomSelectTab.LeaveButton;
                    break;
                case RoomSelectTab.StartButton:
                    roomSelect = RoomSelectTab.LeaveButton;
                    break;
                case RoomSelectTab.ChatInput:
                    roomSelect = RoomSelectTab.ChatSendButton;
                    break;
            }
        }
        else if (keys == "S")
        {
            ExecuteRoomSelect();
            return;
        }

        UpdateRoomSelectUI();
    }

    /// <summary>
    /// Get count of currently active kickable player buttons
    /// </summary>
    private int GetActiveKickButtonCount()
    {
        // Counts by activeInHierarchy, so it returns 0 while the room panel is hidden even if rows
        // exist.
        int count = 0;
        foreach (var item in playerListItems)
        {
            if (item == null) continue;
            var kickButton = item.transform.Find("KickButton")?.GetComponent<Button>();
            if (kickButton != null && kickButton.gameObject.activeInHierarchy)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Get kick button of player at specific index
    /// </summary>
    private Button GetKickButtonAtIndex(int index)
    {
        // Maps a position among the visible kick buttons, in player list order, to the button.
        // Returns null when the index is past the last one, which can happen after the list is
        // rebuilt.
        int currentIndex = 0;
        foreach (var item in playerListItems)
        {
            if (item == null) continue;
            var kickButton = item.transform.Find("KickButton")?.GetComponent<Button>();
            if (kickButton != null && kickButton.gameObject.activeInHierarchy)
            {
                if (currentIndex == index)
                {
                    return kickButton;
                }
                currentIndex++;
            }
        }
        return null;
    }

    /// <summary>
    /// 이름 편집 화면 방향키 처리
    /// </summary>
    private void HandleNameEditArcadeInput(string keys)
    {
        // Left and Right both toggle between the two buttons, and the cursor never stays still.
        if (keys == "L" || keys == "R")
        {
            nameEditSelect = (nameEditSelect == NameEditSelectTab.ConfirmButton)
                ? NameEditSelectTab.CancelButton
                : NameEditSelectTab.ConfirmButton;
        }
        else if (keys == "S")
        {
            ExecuteNameEditSelect();
            return;
        }

        UpdateNameEditSelectUI();
    }

    /// <summary>
    /// 에러 화면 방향키 처리
    /// </summary>
    private void HandleErrorArcadeInput(string keys)
    {
        // The dialog has only its close button, so any other key just redraws the highlight.
        if (keys == "S")
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(errorCloseButton.gameObject));
            return;
        }

        UpdateErrorSelectUI();
    }

    #endregion

    #region Execute Selected Action Methods

    /// <summary>
    /// 로비에서 선택된 버튼 실행
    /// </summary>
    private void ExecuteLobbySelect()
    {
        // Presses the control under the cursor through DelayButtonOnClick, so the same click
        // handlers run as for direct input.
        switch (lobbySelect)
        {
            case LobbySelectTab.RoomList_0:
            case LobbySelectTab.RoomList_1:
            case LobbySelectTab.RoomList_2:
            case LobbySelectTab.RoomList_3:
            case LobbySelectTab.RoomList_4:
            case LobbySelectTab.RoomList_5:
            case LobbySelectTab.RoomList_6:
            case LobbySelectTab.RoomList_7:
            case LobbySelectTab.RoomList_8:
            case LobbySelectTab.RoomList_9:
                // The enum value is the row index on this page. A cursor past the last row, for
                // example RoomList_0 on an empty page, does nothing.
                int roomIndex = (int)lobbySelect;
                if (roomIndex < roomListItems.Count)
                {
                    // 방 목록에서 Join 버튼을 찾아서 클릭
                    var roomItem = roomListItems[roomIndex];
                    var joinButton = roomItem.transform.Find("JoinButton")?.GetComponent<Button>();
                    if (joinButton != null)
                    {
                        StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(joinButton.gameObject));
                    }
                }
                break;
            case LobbySelectTab.RefreshButton:
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(refreshButton.gameObject));
                break;
            case LobbySelectTab.CreateRoomButton:
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(createRoomButton.gameObject));
                break;
            case LobbySelectTab.MatchmakingButton:
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(matchmakingButton.gameObject));
                break;
            case LobbySelectTab.RankingButton:
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(rankPageButton.gameObject));
                break;
            case LobbySelectTab.EditNameButton:
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(editNameButton.gameObject));
                break;
            case LobbySelectTab.BackButton:
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(backButton.gameObject));
                break;
        }
    }

    /// <summary>
    /// 방 생성 화면에서 선택된 행동 실행
    /// </summary>
    private void ExecuteCreateRoomSelect()
    {
        // The two input rows open the keyboard and the dropdown row opens its list directly; only
        // the buttons are pressed through DelayButtonOnClick.
        switch (createRoomSelect)
        {
            case CreateRoomSelectTab.RoomNameInput:
                OpenKeyboardForInput(KeyboardTarget.RoomName);
                break;
            case CreateRoomSelectTab.MaxPlayersDropdown:
                OpenDropdown(maxPlayersDropdown);
                break;
            case CreateRoomSelectTab.PasswordInput:
                OpenKeyboardForInput(KeyboardTarget.Password);
                break;
            case CreateRoomSelectTab.ConfirmButton:
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(confirmCreateButton.gameObject));
                break;
            case CreateRoomSelectTab.CancelButton:
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(cancelCreateButton.gameObject));
                break;
        }
    }

    /// <summary>
    /// 비밀번호 입력 팝업에서 선택된 행동 실행
    /// </summary>
    private void ExecutePasswordSelect()
    {
        switch (passwordSelect)
        {
            case PasswordSelectTab.InputField:
                OpenKeyboardForInput(KeyboardTarget.PasswordDialog);
                break;
            case PasswordSelectTab.ConfirmButton:
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(passwordConfirmButton.gameObject));
                break;
            case PasswordSelectTab.CancelButton:
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(passwordCancelButton.gameObject));
                break;
        }
    }

    /// <summary>
    /// 룸 화면에서 선택된 행동 실행
    /// </summary>
    private void ExecuteRoomSelect()
    {
        // Start is pressed only while it is visible, that is, only for the host.
        switch (roomSelect)
        {
            case RoomSelectTab.ReadyButton:
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(readyButton.gameObject));
                break;
            case RoomSelectTab.StartButton:
                if (startButton.gameObject.activeInHierarchy)
                {
                    StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(startButton.gameObject));
                }
                break;
            case RoomSelectTab.LeaveButton:
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(leaveRoomButton.gameObject));
                break;
            case RoomSelectTab.ChatInput:
                OpenKeyboardForInput(KeyboardTarget.ChatInput);
                break;
            case RoomSelectTab.ChatSendButton:
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(chatSendButton?.gameObject));
                break;
            case RoomSelectTab.RangeSelectButton:
                // The range dialog is opened directly rather than through a button press.
                ShowRangeSelectionDialog();
                break;
            case RoomSelectTab.KickButton:
                var kickButton = GetKickButtonAtIndex(kickButtonSelectedIndex);
                if (kickButton != null)
                {
                    StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(kickButton.gameObject));
                }
                break;
        }
    }

    /// <summary>
    /// 이름 편집 화면에서 선택된 행동 실행
    /// </summary>
    private void ExecuteNameEditSelect()
    {
        switch (nameEditSelect)
        {
            case NameEditSelectTab.ConfirmButton:
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(confirmNameButton.gameObject));
                break;
            case NameEditSelectTab.CancelButton:
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(cancelNameButton.gameObject));
                break;
        }
    }

    #endregion

    #region UI Selection Update Methods

    /// <summary>
    /// 로비 화면 선택 UI 업데이트
    /// </summary>
    private void UpdateLobbySelectUI()
    {
        // Hides the highlight when the cursor points at nothing, such as a room row on an empty
        // page.
        if (Img_ButtonSelect == null) return;

        GameObject selectedButton = null;
        switch (lobbySelect)
        {
            case LobbySelectTab.RoomList_0:
            case LobbySelectTab.RoomList_1:
            case LobbySelectTab.RoomList_2:
            case LobbySelectTab.RoomList_3:
            case LobbySelectTab.RoomList_4:
            case LobbySelectTab.RoomList_5:
            case LobbySelectTab.RoomList_6:
            case LobbySelectTab.RoomList_7:
            case LobbySelectTab.RoomList_8:
            case LobbySelectTab.RoomList_9:
                int roomIndex = (int)lobbySelect;
                if (roomIndex < roomListItems.Count)
                {
                    var roomItem = roomListItems[roomIndex];
                    selectedButton = roomItem.transform.Find("JoinButton")?.gameObject;
                }
                break;
            case LobbySelectTab.RefreshButton:
                selectedButton = refreshButton?.gameObject;
                break;
            case LobbySelectTab.CreateRoomButton:
                selectedButton = createRoomButton?.gameObject;
                break;
            case LobbySelectTab.MatchmakingButton:
                selectedButton = matchmakingButton?.gameObject;
                break;
            case LobbySelectTab.RankingButton:
                selectedButton = rankPageButton?.gameObject;
                break;
            case LobbySelectTab.EditNameButton:
                selectedButton = editNameButton?.gameObject;
                break;
            case LobbySelectTab.BackButton:
                selectedButton = backButton?.gameObject;
                break;
        }

        if (selectedButton != null)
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
    /// 방 생성 화면 선택 UI 업데이트
    /// </summary>
    private void UpdateCreateRoomSelectUI()
    {
        // While a dropdown list is open, the highlight is drawn for the list instead of the form
        // controls.
        if (Img_ButtonSelect == null) return;

        // Dropdown is open - handle dropdown item UI separately
        if (isDropdownOpen)
        {
            UpdateDropdownSelectionUI();
            return;
        }

        GameObject selected = null;
        switch (createRoomSelect)
        {
            case CreateRoomSelectTab.RoomNameInput:
                selected = roomNameInputField?.gameObject;
                break;
            case CreateRoomSelectTab.MaxPlayersDropdown:
                selected = maxPlayersDropdown?.gameObject;
                break;
            case CreateRoomSelectTab.PasswordInput:
                selected = passwordInputField?.gameObject;
                break;
            case CreateRoomSelectTab.ConfirmButton:
                selected = confirmCreateButton?.gameObject;
                break;
            case CreateRoomSelectTab.CancelButton:
                selected = cancelCreateButton?.gameObject;
                break;
        }

        if (selected != null)
        {
            Img_ButtonSelect.SetActive(true);
            Define.ButtonSelected(Img_ButtonSelect, selected, 12, 12);
        }
        else
        {
            Img_ButtonSelect.SetActive(false);
        }
    }

    /// <summary>
    /// 비밀번호 입력 팝업 선택 UI 업데이트
    /// </summary>
    private void UpdatePasswordSelectUI()
    {
        if (Img_ButtonSelect == null) return;

        GameObject selected = null;
        switch (passwordSelect)
        {
            case PasswordSelectTab.InputField:
                selected = passwordDialogInputField?.gameObject;
                break;
            case PasswordSelectTab.ConfirmButton:
                selected = passwordConfirmButton?.gameObject;
                break;
            case PasswordSelectTab.CancelButton:
                selected = passwordCancelButton?.gameObject;
                break;
        }

        if (selected != null)
        {
            Img_ButtonSelect.SetActive(true);
            Define.ButtonSelected(Img_ButtonSelect, selected, 12, 12);
        }
        else
        {
            Img_ButtonSelect.SetActive(false);
        }
    }

    /// <summary>
    /// 룸 화면 선택 UI 업데이트
    /// </summary>
    private void UpdateRoomSelectUI()
    {
        // Unlike the lobby version, this leaves the highlight where it was when nothing is found,
        // for example for a kick index that no longer exists.
        if (Img_ButtonSelect == null) return;

        GameObject selected = null;
        switch (roomSelect)
        {
            case RoomSelectTab.ReadyButton:
                selected = readyButton?.gameObject;
                break;
            case RoomSelectTab.StartButton:
                selected = startButton?.gameObject;
                break;
            case RoomSelectTab.LeaveButton:
                selected = leaveRoomButton?.gameObject;
                break;
            case RoomSelectTab.NextButton:
                selected = roomNextButton?.gameObject;
                break;
            case RoomSelectTab.PrevButton:
                selected = roomPrevButton?.gameObject;
                break;
            case RoomSelectTab.ChatInput:
                selected = chatInputField?.gameObject;
                break;
            case RoomSelectTab.ChatSendButton:
                selected = chatSendButton?.gameObject;
                break;
            case RoomSelectTab.RangeSelectButton:
                selected = rangeSelectButton?.gameObject;
                break;
            case RoomSelectTab.KickButton:
                var kickButton = GetKickButtonAtIndex(kickButtonSelectedIndex);
                if (kickButton != null)
                {
                    selected = kickButton.gameObject;
                }
                break;
        }

        if (selected != null)
        {
            Img_ButtonSelect.SetActive(true);
            Define.ButtonSelected(Img_ButtonSelect, selected, 12, 12);
        }
    }

    /// <summary>
    /// 이름 편집 화면 선택 UI 업데이트
    /// </summary>
    private void UpdateNameEditSelectUI()
    {
        if (Img_ButtonSelect == null) return;

        GameObject selected = null;
        switch (nameEditSelect)
        {
            case NameEditSelectTab.ConfirmButton:
                selected = confirmNameButton?.gameObject;
                break;
            case NameEditSelectTab.CancelButton:
                selected = cancelNameButton?.gameObject;
                break;
        }

        if (selected != null)
        {
            Img_ButtonSelect.SetActive(true);
            Define.ButtonSelected(Img_ButtonSelect, selected, 12, 12);
        }
    }

    /// <summary>
    /// 에러 화면 선택 UI 업데이트
    /// </summary>
    private void UpdateErrorSelectUI()
    {
        if (Img_ButtonSelect == null) return;

        // Always highlights the close button, with no null check on errorCloseButton.
        Img_ButtonSelect.SetActive(true);
        Define.ButtonSelected(Img_ButtonSelect, errorCloseButton.gameObject, 12, 12);

    }

    #endregion

    /// <summary>
    /// 화면 상태 변경 시 선택 초기화
    /// </summary>
    private void SetScreenState(ScreenState newState)
    {
        // Each state gets a fixed starting cursor: Lobby starts on matchmaking, Room on Ready,
        // KickConfirm on Yes, RangeSelection on 10m. CreateRoom also forgets any open dropdown or
        // keyboard target left from an earlier visit.
        Define.ClearBullet();
        currentScreenState = newState;

        switch (newState)
        {
            case ScreenState.Lobby:
                lobbySelect = LobbySelectTab.MatchmakingButton;
                UpdateLobbySelectUI();
                break;
            case ScreenState.CreateRoom:
                createRoomSelect = CreateRoomSelectTab.RoomNameInput;
                isDropdownOpen = false;
                activeDropdown = null;
                currentKeyboardTarget = KeyboardTarget.None;
                UpdateCreateRoomSelectUI();
                break;
            case ScreenState.PasswordInput:
                passwordSelect = PasswordSelectTab.InputField;
                UpdatePasswordSelectUI();
                break;
            case ScreenState.Room:
                roomSelect = RoomSelectTab.ReadyButton;
                UpdateRoomSelectUI();
                break;
            case ScreenState.NameEdit:
                nameEditSelect = NameEditSelectTab.ConfirmButton;
                UpdateNameEditSelectUI();
                break;
            case ScreenState.Error:
                errorSelect = ErrorSelectTab.CloseButton;
                UpdateErrorSelectUI();
                break;
            // Nothing can be chosen while loading, so the highlight is hidden.
            case ScreenState.Loading:
                if (Img_ButtonSelect != null)
                {
                    Img_ButtonSelect.SetActive(false);
                }
                break;

            case ScreenState.Ranking:
                rankingSelect = RankingSelectTab.BackButton;
                UpdateRankingSelectUI();
                break;
            case ScreenState.KickConfirm:
                kickConfirmSelect = KickConfirmSelectTab.YesButton;
                UpdateKickConfirmSelectUI();
                break;
            case ScreenState.RangeSelection:
                rangeSelect = RangeSelectTab.Range10m;
                UpdateRangeSelectUI();
                break;
        }
    }

    #endregion

    #region Ranking Methods

    private void OnRankingButtonClicked()
    {
        ShowRankingPanel();
    }

    private void OnRankingBackClicked()
    {
        HideRankingPanel();
    }

    /// <summary>
    /// Hides the lobby and starts on the back button before asking the server. The rows arrive
    /// later through the callback.
    /// </summary>
    private void ShowRankingPanel()
    {
        if (rankingPanel != null)
        {
            rankingPanel.SetActive(true);
            lobbyPanel?.SetActive(false);
            SetScreenState(ScreenState.Ranking);
            RequestRankingData();
        }
    }

    private void HideRankingPanel()
    {
        if (rankingPanel != null)
        {
            rankingPanel.SetActive(false);
            lobbyPanel?.SetActive(true);
            SetScreenState(ScreenState.Lobby);
        }
    }

    /// <summary>
    /// A failed request, or a null list, clears the rows and shows the empty text. With no socket
    /// manager nothing happens and old rows stay.
    /// </summary>
    private void RequestRankingData()
    {
        if (SocketIOManager.Instance != null)
        {
            SocketIOManager.Instance.GetRanking((success, rankingList) =>
            {
                if (success && rankingList != null)
                {
                    UpdateRankingList(rankingList);
                }
                else
                {
                    ClearRankingList();
                    if (rankingEmptyText != null)
                    {
                        rankingEmptyText.gameObject.SetActive(true);
                    }
                }
            });
        }
    }

    /// <summary>
    /// Rebuilds every row from the given list, with the server's order kept as the display order.
    /// </summary>
    private void UpdateRankingList(List<RankingPlayer> rankingList)
    {
        ClearRankingList();

        if (rankingList == null || rankingList.Count == 0)
        {
            if (rankingEmptyText != null)
            {
                rankingEmptyText.gameObject.SetActive(true);
            }
            return;
        }

        if (rankingEmptyText != null)
        {
            rankingEmptyText.gameObject.SetActive(false);
        }

        foreach (var player in rankingList)
        {
            CreateRankingListItem(player);
        }
    }

    private void ClearRankingList()
    {
        foreach (var item in rankingListItems)
        {
            if (item != null) Destroy(item);
        }
        rankingListItems.Clear();
    }

    /// <summary>
    /// Unlike the room and player rows, the instance is not explicitly activated, so the prefab
    /// must be saved active for rows to appear.
    /// </summary>
    private void CreateRankingListItem(RankingPlayer player)
    {
        if (rankingListContent == null || rankingListItemPrefab == null) return;

        var item = Instantiate(rankingListItemPrefab, rankingListContent);
        rankingListItems.Add(item);

        // Rank
        var rankText = item.transform.Find("RankText")?.GetComponent<Text>();
        if (rankText != null)
            rankText.text = player.rank.ToString();

        // Name
        var nameText = item.transform.Find("NameText")?.GetComponent<Text>();
        if (nameText != null)
            nameText.text = player.name;

        // Points
        var pointsText = item.transform.Find("PointsText")?.GetComponent<Text>();
        if (pointsText != null)
            pointsText.text = $"{player.points}RP";

        // Win/Loss/Winrate
        var winRateText = item.transform.Find("WinRateText")?.GetComponent<Text>();
        if (winRateText != null)
            winRateText.text = Loc.Get("lobby.player_stats", new object[] { player.wins, player.losses, player.winRate });
    }

    /// <summary>
    /// The back button is the only control, so only S does anything.
    /// </summary>
    private void HandleRankingArcadeInput(string keys)
    {
        if (keys == "S")
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(rankingBackButton?.gameObject));
        }
    }

    private void UpdateRankingSelectUI()
    {
        if (Img_ButtonSelect == null) return;

        if (rankingBackButton != null)
        {
            Img_ButtonSelect.SetActive(true);
            Define.ButtonSelected(Img_ButtonSelect, rankingBackButton.gameObject, 12, 12);
        }
    }

    #endregion

    #region Chat Methods

    /// <summary>
    /// Moves the room cursor to the chat input before the keyboard opens, so the highlight matches
    /// the input being edited.
    /// </summary>
    private void OnChatInputFieldClicked()
    {
        roomSelect = RoomSelectTab.ChatInput;

        OpenKeyboardForInput(KeyboardTarget.ChatInput);
        UpdateRoomSelectUI();
        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);
    }


    /// <summary>
    /// Text that is empty after trimming is not sent. The input is cleared only after the server
    /// confirms, so a failed send keeps the text for another try.
    /// </summary>
    private void OnChatSendClicked()
    {
        string content = chatInputField?.GetTrimmedText() ?? "";
        if (string.IsNullOrEmpty(content))
        {
            return;
        }

        SocketIOManager.Instance?.SendChatMessage(content, (success) =>
        {
            if (success)
            {
                chatInputField?.Clear();
            }
        });
        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);
    }

    private void OnChatMessageReceived(int playerId, string playerName, string message, long timestamp)
    {
        // Append chat to log text (direct text append + scroll refresh)
        if (logText != null)
        {
            // The name is wrapped in a Unity rich-text colour tag, so the log text must have rich
            // text enabled for it to show in colour.
            string chatLine = $"<color=#FFD700>{playerName}</color>: {message}";

            if (!string.IsNullOrEmpty(logText.text))
            {
                logText.text += "\n" + chatLine;
            }
            else
            {
                logText.text = chatLine;
            }

            // Keep only last 10 lines (prevent infinite accumulation)
            var lines = logText.text.Split('\n');
            if (lines.Length > 10)
            {
                logText.text = string.Join("\n", lines, lines.Length - 10, 10);
            }

            // Scroll to bottom (toggle off then on)
            logText.gameObject.SetActive(false);
            logText.gameObject.SetActive(true);
        }

        Debug.Log($"[CHAT] {playerName}: {message}");
    }

    /// <summary>
    /// Waits one frame for new text to lay out, forces a canvas update, and then moves the scroll
    /// view.
    /// </summary>
    private System.Collections.IEnumerator ScrollToBottom()
    {
        yield return null; // wait one frame
        if (chatScrollRect != null)
        {
            Canvas.ForceUpdateCanvases();
            chatScrollRect.verticalNormalizedPosition = 0f;  // bottom
        }
    }

    private void ClearChatContent()
    {
    }

    #endregion

    #region Kick Methods

    /// <summary>
    /// Show kick confirmation dialog
    /// </summary>
    private void ShowKickConfirmDialog(int playerId, string playerName)
    {
        // Stores the target, resets the chat keyboard and switches to the KickConfirm state with
        // the cursor on Yes. Without the dialog object only the target is stored.
        pendingKickPlayerId = playerId;
        pendingKickPlayerName = playerName;

        if (kickConfirmDialog != null)
        {
            kickConfirmDialog.SetActive(true);
            KeyboardFalse();
            if (kickConfirmText != null)
            {
                kickConfirmText.text = Loc.Get("room.kick_confirm", new object[] { playerName });
            }
            SetScreenState(ScreenState.KickConfirm);
        }
    }

    /// <summary>
    /// Confirm kick
    /// </summary>
    private void OnKickConfirmYes()
    {
        // The dialog closes right away. A failure shows an error later, using the server's message
        // when there is one.
        if (pendingKickPlayerId < 0) return;

        SocketIOManager.Instance?.KickPlayer(pendingKickPlayerId, (success, error) =>
        {
            if (!success)
            {
                ShowError(error ?? Loc.Get("room.kick_failed"));
            }
        });

        HideKickConfirmDialog();
        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);
    }

    /// <summary>
    /// Cancel kick
    /// </summary>
    private void OnKickConfirmNo()
    {
        // HideKickConfirmDialog already clears the target and returns to the Room state.
        HideKickConfirmDialog();
        // Restore selection to ReadyButton (prevent KickButton index out of bounds)
        roomSelect = RoomSelectTab.ReadyButton;
        UpdateRoomSelectUI();
        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);
    }

    /// <summary>
    /// Hide kick confirmation dialog
    /// </summary>
    private void HideKickConfirmDialog()
    {
        // Cleared before the dialog hides, so a second press of Yes does nothing.
        pendingKickPlayerId = -1;
        pendingKickPlayerName = "";

        if (kickConfirmDialog != null)
        {
            kickConfirmDialog.SetActive(false);
        }
        SetScreenState(ScreenState.Room);
    }

    /// <summary>
    /// Called when a player was kicked (host side)
    /// </summary>
    private void OnPlayerKicked(int playerId, string playerName)
    {
        // Only logged; the player list is updated through the room update that follows.
        Debug.Log($"[LOBBY_UI] Player kicked: {playerName}");
    }

    /// <summary>
    /// Called when kicked from room (victim side)
    /// </summary>
    private void OnKickedFromRoom()
    {
        // Shows the kicked message as an error. Leaving the room screen depends on the game state
        // change that follows.
        Debug.Log("[LOBBY_UI] I was kicked from the room");
        ShowError(Loc.Get("room.kicked"));
    }

    /// <summary>
    /// Handle arrow keys in kick confirmation dialog
    /// </summary>
    private void HandleKickConfirmArcadeInput(string keys)
    {
        // Left and Right both toggle between Yes and No.
        if (keys == "L" || keys == "R")
        {
            kickConfirmSelect = (kickConfirmSelect == KickConfirmSelectTab.YesButton)
                ? KickConfirmSelectTab.NoButton
                : KickConfirmSelectTab.YesButton;
        }
        else if (keys == "S")
        {
            ExecuteKickConfirmSelect();
            return;
        }

        UpdateKickConfirmSelectUI();
    }

    /// <summary>
    /// Execute selected action in kick confirmation dialog
    /// </summary>
    private void ExecuteKickConfirmSelect()
    {
        // Both choices go through DelayButtonOnClick, so OnKickConfirmYes and OnKickConfirmNo run
        // as for a click.
        switch (kickConfirmSelect)
        {
            case KickConfirmSelectTab.YesButton:
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(kickConfirmYesButton?.gameObject));
                break;
            case KickConfirmSelectTab.NoButton:
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(kickConfirmNoButton?.gameObject));
                break;
        }
    }

    /// <summary>
    /// Update kick confirmation dialog selection UI
    /// </summary>
    private void UpdateKickConfirmSelectUI()
    {
        if (Img_ButtonSelect == null) return;

        GameObject selected = null;
        switch (kickConfirmSelect)
        {
            case KickConfirmSelectTab.YesButton:
                selected = kickConfirmYesButton?.gameObject;
                break;
            case KickConfirmSelectTab.NoButton:
                selected = kickConfirmNoButton?.gameObject;
                break;
        }

        if (selected != null)
        {
            Img_ButtonSelect.SetActive(true);
            Define.ButtonSelected(Img_ButtonSelect, selected, 12, 12);
        }
    }

    #endregion

    #region Range Selection Methods

    /// <summary>
    /// Show range selection dialog
    /// </summary>
    private void ShowRangeSelectionDialog()
    {
        // Colours the buttons for the current range before showing them. The click sound plays
        // even when the dialog is not assigned.
        if (rangeSelectionDialog != null)
        {
            rangeSelectionDialog.SetActive(true);
            UpdateRangeButtons();
            SetScreenState(ScreenState.RangeSelection);
        }
        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);
    }

    /// <summary>
    /// Hide range selection dialog
    /// </summary>
    private void HideRangeSelectionDialog()
    {
        // Always returns to the Room state, which also puts the room cursor back on Ready.
        if (rangeSelectionDialog != null)
        {
            rangeSelectionDialog.SetActive(false);
        }
        SetScreenState(ScreenState.Room);
        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);
    }

    /// <summary>
    /// Moves around the grid. Example: from Range3m, Up goes to Range8m and Left to Range5m; from
    /// either lower button, Down goes to Close, and Up from Close goes to Range5m.
    /// </summary>
    private void HandleRangeSelectionArcadeInput(string keys)
    {
        if (keys == "U")
        {
            switch (rangeSelect)
            {
                case RangeSelectTab.Range3m:
                    rangeSelect = RangeSelectTab.Range8m;
                    break;
                case RangeSelectTab.Range5m:
                    rangeSelect = RangeSelectTab.Range10m;
                    break;
                case RangeSelectTab.CloseButton:
                    rangeSelect = RangeSelectTab.Range5m;
                    break;
            }
        }
        else if (keys == "D")
        {
            switch (rangeSelect)
            {
                case RangeSelectTab.Range8m:
                    rangeSelect = RangeSelectTab.Range3m;
                    break;
                case RangeSelectTab.Range10m:
                    rangeSelect = RangeSelectTab.Range5m;
                    break;
                case RangeSelectTab.Range3m:
                case RangeSelectTab.Range5m:
                    rangeSelect = RangeSelectTab.CloseButton;
                    break;
            }
        }
        else if (keys == "L")
        {
            switch (rangeSelect)
            {
                case RangeSelectTab.Range3m:
                    rangeSelect = RangeSelectTab.Range5m;
                    break;
                case RangeSelectTab.Range8m:
                    rangeSelect = RangeSelectTab.Range10m;
                    break;
            }
        }
        else if (keys == "R")
        {
            switch (rangeSelect)
            {
                case RangeSelectTab.Range5m:
                    rangeSelect = RangeSelectTab.Range3m;
                    break;
                case RangeSelectTab.Range10m:
                    rangeSelect = RangeSelectTab.Range8m;
                    break;
            }
        }
        else if (keys == "S")
        {
            ExecuteRangeSelect();
            return;
        }

        UpdateRangeSelectUI();
    }

    /// <summary>
    /// Uses the same index mapping as the button listeners in SetupButtons, so an arcade choice and
    /// a click set the same value.
    /// </summary>
    private void ExecuteRangeSelect()
    {
        switch (rangeSelect)
        {
            case RangeSelectTab.Range3m:
                OnRangeSelected(3);
                break;
            case RangeSelectTab.Range5m:
                OnRangeSelected(2);
                break;
            case RangeSelectTab.Range8m:
                OnRangeSelected(1);
                break;
            case RangeSelectTab.Range10m:
                OnRangeSelected(0);
                break;
            case RangeSelectTab.CloseButton:
                HideRangeSelectionDialog();
                break;
        }
    }

    private void UpdateRangeSelectUI()
    {
        if (Img_ButtonSelect == null) return;

        GameObject selected = null;
        switch (rangeSelect)
        {
            case RangeSelectTab.Range3m:
                selected = range3mButton?.gameObject;
                break;
            case RangeSelectTab.Range5m:
                selected = range5mButton?.gameObject;
                break;
            case RangeSelectTab.Range8m:
                selected = range8mButton?.gameObject;
                break;
            case RangeSelectTab.Range10m:
                selected = range10mButton?.gameObject;
                break;
            case RangeSelectTab.CloseButton:
                selected = rangeCloseButton?.gameObject;
                break;
        }

        if (selected != null)
        {
            Img_ButtonSelect.SetActive(true);
            Define.ButtonSelected(Img_ButtonSelect, selected, 12, 12);
        }
    }

    /// <summary>
    /// Select range
    /// </summary>
    private void OnRangeSelected(int range)
    {
        // Stores the choice in the global Define.selectedRange, which UpdateRoomInfo and
        // UpdateRangeButtons read, and then closes the dialog back to the Room state.
        Define.selectedRange = range;
        UpdateRoomInfo();
        UpdateRangeButtons();
        SetScreenState(ScreenState.Room);
        HideRangeSelectionDialog();
        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);
    }

    /// <summary>
    /// Update range button visuals
    /// </summary>
    private void UpdateRangeButtons()
    {
        // The button whose index equals Define.selectedRange is yellow and the rest are white.
        // Example: index 1 turns the 8m button yellow.
        Color selectedColor = Color.yellow;
        Color normalColor = Color.white;

        if (range3mButton != null)
        {
            var img3m = range3mButton.GetComponent<Image>();
            if (img3m != null) img3m.color = (Define.selectedRange == 3) ? selectedColor : normalColor;
        }
        if (range5mButton != null)
        {
            var img5m = range5mButton.GetComponent<Image>();
            if (img5m != null) img5m.color = (Define.selectedRange == 2) ? selectedColor : normalColor;
        }
        if (range8mButton != null)
        {
            var img8m = range8mButton.GetComponent<Image>();
            if (img8m != null) img8m.color = (Define.selectedRange == 1) ? selectedColor : normalColor;
        }
        if (range10mButton != null)
        {
            var img10m = range10mButton.GetComponent<Image>();
            if (img10m != null) img10m.color = (Define.selectedRange == 0) ? selectedColor : normalColor;
        }

        if (currentRangeText != null)
        {
            currentRangeText.text = OnlineDefine.GetRangeName(Define.selectedRange);
        }
    }

    #endregion
    #region keyboard close_OnlineGame Mode

    /// <summary>
    /// Public. It puts the chat input back in its resting place, sets the log to its short size and
    /// hides the keyboard. chatInputField, chatInputFieldPos1, logChat and the keyboard must all
    /// exist, because none is null-checked here. currentKeyboardTarget is left unchanged.
    /// </summary>
    public void KeyboardFalse()
    {
        //keyboard current position is bottom
        chatInputField.transform.position = chatInputFieldPos1.position;
        logChat.TryGetComponent<RectTransform>(out RectTransform logRect);
        logRect.sizeDelta = logChatSize[0];
        Game_Mgr.Instance.keyboard_online.gameObject.SetActive(false);
    }
    #endregion
}
