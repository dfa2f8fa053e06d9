/*
 * Routes touch and key input to whichever page or dialog currently owns it, and drives the page
 * state machine. Start connects the serial interface's touch and keypad callbacks to OnClickEvent
 * and OnArcadePush. Update feeds mouse and keyboard input into the same two methods as string
 * codes. Pages never switch directly: code writes Define.eNewGameState, and StagePlay, run at the
 * end of each Update, releases the page for Define.eNowGameState, commits the new state and
 * initializes the new page. StartMatchmaking requests the matchmaking play state,
 * InitializeMatchmakingPlay subscribes to the socket's match event, and OnMatchmakingFound
 * requests the online lobby.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Game_Mgr : MonoBehaviour
{

    /// <summary>
    /// Converts touch positions into world points for hit testing in OnClickEvent.
    /// </summary>
    [SerializeField] Camera UICamera = null;
    [SerializeField] InputField inputField = null;

    /// <summary>
    /// Assigned in Start rather than Awake, so it stays null until this object's Start has run;
    /// StartMatchmaking reads onlineLobbyUI through it.
    /// </summary>
    public static Game_Mgr Instance;

    public Canvas m_canvas;
    public Page1 page1;
    public Page2 page2;
    public Page3 page3;
    public Page4_record page4;
    public Page5_Regist page5;

    [Header("Online Multiplayer")]
    public OnlineLobbyUI onlineLobbyUI;
    public Page3_Online page3_online;
    /// <summary>
    /// keyboard and keyboard_regist are dereferenced without null checks in OnClickEvent,
    /// OnArcadePush and KeyboardSearch, so both must be assigned; keyboard_online is checked for
    /// null everywhere it is used.
    /// </summary>
    public WifiInputPage keyboard;
    public WifiInputPage keyboard_regist;
    public WifiInputPage keyboard_online;
    public CloseupTarget closeupTarge;
    public CloseupTarget closeupTarge_online;

    [Header("Matchmaking UI")]
    public GameObject matchmakingOverlay;

    [Header("Connection Error Dialog")]
    public ConnectionErrorDialog connectionErrorDialog;

    public GameObject target;
    public Dialog_Page DialogPage;
    public ShotGrid shotGrid;
    public ScorePop scorePOP;
    public SlideButton SlideMenu;

    /// <summary>
    /// While this object is active, OnClickEvent ignores every touch, and OnArcadePush ignores keys
    /// that no visible keyboard takes. SerialPortChecking only finishes while it is active.
    /// </summary>
    public GameObject Page_Load;
    public LoadingPageController loadingPageController;

    [System.NonSerialized] public Vector3 Bulletsize = Vector3.one;
    [System.NonSerialized] public Vector3 preMousePos = Vector3.zero;

    [System.NonSerialized] public static bool isInitgame = false;
    [System.NonSerialized] public bool isAning = false;
    [System.NonSerialized] public Vector3 vecOriginScale = new Vector3(1.0f, 1.0f, 1.0f);

    private bool isSendRequest = false;
    private bool bIsInstallBootCheck = false;
    private float fCursorTime = 0.0f;
    private float deltaTime = 0.0f;

    /// <summary>
    /// Keeps the display from sleeping and requests a 1080 by 1920 full-screen resolution before
    /// any Start runs.
    /// </summary>
    private void Awake()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Screen.SetResolution(1080, 1920, true);

    }

    /// <summary>
    /// Page_Load must be active before SerialPortChecking starts, because that coroutine only
    /// leaves its loop while the loading page is active.
    /// </summary>
    private void Start()
    {
        if(Instance == null)
        {
            Instance = this;
        }
        else if(Instance != this)
        {
            Destroy(gameObject);
        }

        // LocalizationManager 초기화 (게임 시작 시 바로 생성하고 초기화 시작)
        LocalizationManager locMgr = LocalizationManager.Instance;

        // 로딩 페이지 컴포넌트 캐싱
        loadingPageController = Page_Load.GetComponent<LoadingPageController>();
        // Adds a controller when the loading page has none, so SerialPortChecking can report
        // DeviceConnected instead of using the DelayBackGroundOut fade.
        if(loadingPageController == null)
        {
            loadingPageController = Page_Load.AddComponent<LoadingPageController>();
        }

        // The loading page stays visible until SerialPortChecking sees the serial port; while it is
        // active, every touch and key is ignored.
        Page_Load.SetActive(true);

        SingletonA<MHAlwaysOnTop>.Instance.BringWindowToTop();
        Singleton<MHSerialInterface>.Instance.StartA();
        // Serial touches arrive with isMouse left false, which is the only path in OnClickEvent
        // that reaches hit testing.
        Singleton<MHSerialInterface>.Instance.SetCallbackTouchEnded(OnClickEvent);
        Singleton<MHSerialInterface>.Instance.SetCallbackKeypadBegan(OnArcadePush);
        MHLogManager.LoadLog();

        // The config value is a percentage; for example, 80 becomes a listener volume of 0.8.
        AudioListener.volume = SingletonA<Config>.Instance.GetValueInt("effectvolume") * 0.01f;

        Singleton<IEnumerators>.Instance.Initialize();

        // With both states NONE, StagePlay finds nothing to change, and input is ignored until
        // SerialPortChecking or DelayBackGroundOut requests PAGE2.
        Define.eNowGameState = Define.GAMESTATE.GAMESTATE_NONE;
        Define.eNewGameState = Define.GAMESTATE.GAMESTATE_NONE;

        Cursor.visible = false;

        UserID_Checking();
        // Both coroutines run on this object, so deactivating or destroying it stops them.
        StartCoroutine(SerialPortChecking());
        StartCoroutine(FullScreenCheck());

        LoadAllPlayData();
    }

    private void Update()
    {
        // Mouse releases pass isMouse true, and OnClickEvent returns before hit testing for that
        // flag, so they never reach a page.
        if (Input.GetKeyUp(KeyCode.Mouse0))
            OnClickEvent(Input.mousePosition.x, Input.mousePosition.y, true);

        // Because of the else-if chain, at most one key code is sent per frame, and keys earlier
        // in the chain win. For example, Up and Enter pressed together send only "U". Return and
        // KeypadEnter both send "S".
        if(Input.GetKeyDown(KeyCode.UpArrow))
        {
            OnArcadePush("U");
        }
        else if(Input.GetKeyDown(KeyCode.DownArrow))
        {
            OnArcadePush("D");
        }
        else if(Input.GetKeyDown(KeyCode.LeftArrow))
        {
            OnArcadePush("L");
        }
        else if(Input.GetKeyDown(KeyCode.RightArrow))
        {
            OnArcadePush("R");
        }
        else if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            OnArcadePush("S");
        }
        else if (Input.GetKeyDown(KeyCode.LeftControl))
        {
            OnArcadePush("M");
        }
        else if (Input.GetKeyDown(KeyCode.Space))
        {
            OnArcadePush("SPACE");
        }
        else if (Input.GetKeyDown(KeyCode.Backspace))
        {
            OnArcadePush("BACKSPACE");
        }
        else if (Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Keypad1))
        {
            OnArcadePush("NUM_1");            
        }
        else if ( Input.GetKeyDown(KeyCode.Alpha2) || Input.GetKeyDown(KeyCode.Keypad2))
        {
            OnArcadePush("NUM_2");
        }
        else if ( Input.GetKeyDown(KeyCode.Alpha3) || Input.GetKeyDown(KeyCode.Keypad3))
        {
            OnArcadePush("NUM_3");
        }
        else if (Input.GetKeyDown(KeyCode.Alpha4) || Input.GetKeyDown(KeyCode.Keypad4))
        {
            OnArcadePush("NUM_4");
        }
        else if ( Input.GetKeyDown(KeyCode.Alpha5) || Input.GetKeyDown(KeyCode.Keypad5))
        {
            OnArcadePush("NUM_5");
        }
        else if (Input.GetKeyDown(KeyCode.Alpha6) || Input.GetKeyDown(KeyCode.Keypad6))
        {
            OnArcadePush("NUM_6");
        }
        else if (Input.GetKeyDown(KeyCode.Alpha7) || Input.GetKeyDown(KeyCode.Keypad7))
        {
            OnArcadePush("NUM_7");
        }
        else if (Input.GetKeyDown(KeyCode.Alpha8) || Input.GetKeyDown(KeyCode.Keypad8))
        {
            OnArcadePush("NUM_8");
        }
        else if (Input.GetKeyDown(KeyCode.Alpha9) || Input.GetKeyDown(KeyCode.Keypad9))
        {
            OnArcadePush("NUM_9");
        }
        else if (Input.GetKeyDown(KeyCode.Alpha0) || Input.GetKeyDown(KeyCode.Keypad0))
        {
            OnArcadePush("NUM_0");
        }
        else if (Input.GetKeyDown(KeyCode.Delete))
        {
            OnArcadePush("DELETE");
        }

        // A one-shot flag set outside this class. Clearing it right after DialogSetting keeps the
        // dialog from being set up again on every frame.
        if (Define.bDialog_Start)
        {
            DialogPage.DialogSetting();
            Define.bDialog_Start = false;
        }


        // Runs after the input dispatch above, so a state requested by a touch or key this frame
        // is applied within the same Update.
        StagePlay();
    }

    /// <summary>
    /// Gives precedence in this order: no-state and loading checks, the dialog page, the connection
    /// error dialog, hit-tested keyboard and slide menu objects, and finally the page for the
    /// current state.
    /// </summary>
    public void OnClickEvent(float pointx, float pointy, bool isMouse = false)
    {
        if (Define.GAMESTATE.GAMESTATE_NONE == Define.eNowGameState) return;

        if (Page_Load.gameObject.activeSelf) return;

        // The z value places the point 50 units past the camera's near plane, the depth at which
        // ScreenToWorldPoint converts the touch.
        Vector3 v = new Vector3(pointx, pointy
            , UICamera.nearClipPlane + 50.0f);
        if (!isMouse)
        {
            // Shifts the incoming y by the screen height before conversion. For example, on a
            // 1920-pixel-high screen a y of -300 becomes 1620.
            v.y += Screen.height;
        }
        else
        {
            return;
        }


        Vector3 p = UICamera.ScreenToWorldPoint(v);

        // Handle dialog if active
        if (DialogPage.gameObject.activeSelf)
        {
            DialogPage.OnClickEvent(p);
            return;
        }

        // Handle connection error dialog if active
        if (connectionErrorDialog != null && connectionErrorDialog.IsActive)
        {
            connectionErrorDialog.OnClickEvent(p);
            return;
        }

        // This local hides the target field moved by TargetHeightRandomChange and
        // TargetHeightToCenter. When nothing is hit, it is null and the click goes straight to the
        // state switch.
        GameObject target = Define.GetUIObj(p);
        if (null != target)
        {
            // While any keyboard is visible, every hit is consumed here, even one on an object
            // without a KeyButton, so pages never see clicks behind the keyboard. The hit marker
            // fades in 0.1 s.
            if (keyboard.gameObject.activeInHierarchy || keyboard_regist.gameObject.activeInHierarchy || (keyboard_online != null && keyboard_online.gameObject.activeInHierarchy))
            {
                GameObject obj = Define.CreateBullet(gameObject.transform, p);
                StartCoroutine(Singleton<IEnumerators>.Instance.FadeOutChildCoroutine(obj, 0.1f, true));

                KeyButton keyButton;
                if (target.transform.TryGetComponent<KeyButton>(out keyButton))
                {
                    keyButton.OnPointerDown(null);
                }
                return;
            }
            else if(target.name.Contains("SlideArrow"))
            {
                GameObject obj = Define.CreateBullet(gameObject.transform, p);
                StartCoroutine(Singleton<IEnumerators>.Instance.FadeOutChildCoroutine(obj, 0.5f, true));

                Button arrowButton = SlideMenu.transform.Find("SlideArrow").GetComponent<Button>();
                arrowButton.onClick.Invoke();
                return;
            }
            else if(Define.bSlide)
            {
                GameObject obj = Define.CreateBullet(gameObject.transform, p);
                StartCoroutine(Singleton<IEnumerators>.Instance.FadeOutChildCoroutine(obj, 0.5f, true));

                if (target.name.Contains("Stop"))
                {
                    Button stopButton = target.GetComponent<Button>();
                    stopButton.onClick.Invoke();
                }
                else if (target.name.Contains("CP"))
                {
                    Button personButton = target.GetComponent<Button>();
                    personButton.onClick.Invoke();
                }
                else if (target.name.Contains("Clear"))
                {
                    Button clearButton = target.GetComponent<Button>();
                    clearButton.onClick.Invoke();
                }
                return;
            }
        }

        // Reached when nothing was hit or the hit matched none of the cases above. The matchmaking
        // play state shares page3 with PAGE3.
        switch (Define.eNowGameState)
        {
            case Define.GAMESTATE.GAMESTATE_PAGE1:
                page1.OnClickEvent(p);
                break;
            case Define.GAMESTATE.GAMESTATE_PAGE2:
                page2.OnClickEvent(p);
                break;
            case Define.GAMESTATE.GAMESTATE_PAGE3:
            case Define.GAMESTATE.GAMESTATE_MATCHMAKING_PLAY:
                page3.OnClickEvent(p);
                break;
            case Define.GAMESTATE.GAMESTATE_PAGE4_RECORD:
                page4.OnClickEvent(p);
                break;
            case Define.GAMESTATE.GAMESTATE_PAGE5_REGIST:
                page5.OnClickEvent(p);
                break;
            case Define.GAMESTATE.GAMESTATE_ONLINE_LOBBY:
                if (onlineLobbyUI != null)
                {
                    onlineLobbyUI.OnClickEvent(p);
                }
                break;
            case Define.GAMESTATE.GAMESTATE_PAGE3_ONLINE:
                if (page3_online != null)
                {
                    page3_online.OnClickEvent(p);
                }
                break;
        }
    }
    /// <summary>
    /// The keyboard checks come before the NONE-state and loading-page checks, so a visible
    /// keyboard receives keys even then. When several keyboards are visible, the first in this
    /// order takes the key.
    /// </summary>
    public void OnArcadePush(string keys)
    {
        if (keyboard.gameObject.activeInHierarchy)
        {
            keyboard.Global_PassOnArcadeEvent(keys);
            return;
        }
        else if(keyboard_regist.gameObject.activeInHierarchy)
        {
            keyboard_regist.Global_PassOnArcadeEvent(keys);
            return;
        }
        else if (keyboard_online != null && keyboard_online.gameObject.activeInHierarchy)
        {
            keyboard_online.Global_PassOnArcadeEvent(keys);
            return;
        }

        if (Define.GAMESTATE.GAMESTATE_NONE == Define.eNowGameState) return;
        if (Page_Load.gameObject.activeSelf) return;

        // Handle dialog if active
        if (DialogPage.gameObject.activeSelf)
        {
            DialogPage.OnArcadePush(keys);
            return;
        }

        // Handle connection error dialog if active
        if (connectionErrorDialog != null && connectionErrorDialog.IsActive)
        {
            connectionErrorDialog.OnArcadePush(keys);
            return;
        }

        // Only reached when no keyboard or dialog is visible; states without a case, such as NONE,
        // are dropped.
        switch (Define.eNowGameState)
        {
            case Define.GAMESTATE.GAMESTATE_PAGE1:
                page1.OnArcadePush(keys);
                break;
            case Define.GAMESTATE.GAMESTATE_PAGE2:
                page2.OnArcadePush(keys);
                break;
            case Define.GAMESTATE.GAMESTATE_PAGE3:
            case Define.GAMESTATE.GAMESTATE_MATCHMAKING_PLAY:
                page3.OnArcadePush(keys);
                break;
            case Define.GAMESTATE.GAMESTATE_PAGE4_RECORD:
                page4.OnArcadePush(keys);
                break;
            case Define.GAMESTATE.GAMESTATE_PAGE5_REGIST:
                page5.OnArcadePush(keys);
                break;
            case Define.GAMESTATE.GAMESTATE_ONLINE_LOBBY:
                if (onlineLobbyUI != null)
                {
                    onlineLobbyUI.OnArcadePush(keys);
                }
                break;
            case Define.GAMESTATE.GAMESTATE_PAGE3_ONLINE:
                if (page3_online != null)
                {
                    page3_online.OnArcadePush(keys);
                }
                break;
        }
    }
    /// <summary>
    /// Releases the serial interface and shuts down the log manager before Application.Quit.
    /// </summary>
    public void QuitGame()
    {
        Singleton<MHSerialInterface>.Instance.Release();
        MHLogManager.Destroy();
        Application.Quit();
    }

    /// <summary>
    /// Waits three seconds after Start before calling the native full-screen check.
    /// </summary>
    private IEnumerator FullScreenCheck()
    {
        bIsInstallBootCheck = true;

        yield return new WaitForSeconds(3f);

        Singleton<NativeInternaluart>.Instance.FullScreenCheck();
    }
    /// <summary>
    /// Loads the ranking data and the shooter settings from the paths held in Define.
    /// </summary>
    private void LoadAllPlayData()
    {
        Singleton<FileMgr>.Instance.LoadData(Define.strRankDataPath_0_5m);
        Singleton<FileMgr>.Instance.LoadShooterDataSetting(Define.ShooterList_0_5m);
    }
    /// <summary>
    /// Sets MHSerialInterface.userID from the "UserID" value of the ATS data, but only when ats.bin
    /// exists in the fixed folder; otherwise the current value is kept.
    /// </summary>
    private void UserID_Checking()
    {
        string BootATS = "ats.bin";

        if(MHFileManager.IsFile("C:\\FentaDor\\Fentador\\Launcher\\Output", BootATS))
        {
            MHSerialInterface.userID = SingletonA<MHJsonParser>.Instance.GetStringValue(MHFileManager.LoadATS(), "UserID");
        }

    }
    /// <summary>
    /// Does nothing while the two states match. On a change it releases the outgoing page before
    /// initializing the incoming one, so page3, shared by PAGE3 and MATCHMAKING_PLAY, is torn down
    /// before it is set up again.
    /// </summary>
    private void StagePlay()
    {
        if(Define.eNowGameState != Define.eNewGameState)
        {
            // No NONE case exists, so the first change from NONE to PAGE2 releases nothing and
            // only calls page2.Initialize.
            switch(Define.eNowGameState)
            {
                case Define.GAMESTATE.GAMESTATE_PAGE1:
                    page1.Release();
                    break;
                case Define.GAMESTATE.GAMESTATE_PAGE2:
                    page2.Release();
                    break;
                case Define.GAMESTATE.GAMESTATE_PAGE3:
                    page3.Release();
                    break;
                case Define.GAMESTATE.GAMESTATE_PAGE4_RECORD:
                    page4.Release();
                    break;
                case Define.GAMESTATE.GAMESTATE_PAGE5_REGIST:
                    page5.Release();
                    break;
                case Define.GAMESTATE.GAMESTATE_ONLINE_LOBBY:
                    // The online lobby is left by deactivating its object rather than by a Release
                    // call.
                    if (onlineLobbyUI != null)
                    {
                        onlineLobbyUI.gameObject.SetActive(false);
                    }
                    break;
                case Define.GAMESTATE.GAMESTATE_PAGE3_ONLINE:
                    if (page3_online != null)
                    {
                        page3_online.Release();
                    }
                    break;
                case Define.GAMESTATE.GAMESTATE_MATCHMAKING_PLAY:
                    page3.Release();
                    break;
            }
            Define.eNowGameState = Define.eNewGameState;     // 현재 상태 갱신
            switch (Define.eNewGameState)                    // 다음 상태 진입
            {
                case Define.GAMESTATE.GAMESTATE_PAGE1:
                    // Entering PAGE1 also hides the lobby if it is still showing, whatever the
                    // outgoing state was.
                    if (onlineLobbyUI != null && onlineLobbyUI.gameObject.activeSelf)
                    {
                        onlineLobbyUI.gameObject.SetActive(false);
                    }
                    page1.Initialize();
                    break;
                case Define.GAMESTATE.GAMESTATE_PAGE2:
                    page2.Initialize();
                    break;
                case Define.GAMESTATE.GAMESTATE_PAGE3:
                    page3.Initialize();
                    break;
                case Define.GAMESTATE.GAMESTATE_PAGE4_RECORD:
                    page4.Initialize();
                    break;
                case Define.GAMESTATE.GAMESTATE_PAGE5_REGIST:
                    page5.Initialize();
                    break;
                case Define.GAMESTATE.GAMESTATE_ONLINE_LOBBY:
                    //   Release PAGE3 dialog state
                    DialogPage.Release();
                    // Stopping the dialog's coroutines after Release keeps a pending dialog
                    // routine from running while the lobby is shown.
                    DialogPage.StopAllCoroutines();

                    if (onlineLobbyUI != null)
                    {
                        onlineLobbyUI.gameObject.SetActive(true);
                    }
                    break;
                case Define.GAMESTATE.GAMESTATE_PAGE3_ONLINE:
                    if (page3_online != null)
                    {
                        page3_online.Initialize();
                    }
                    break;
                case Define.GAMESTATE.GAMESTATE_MATCHMAKING_PLAY:
                    InitializeMatchmakingPlay();
                    break;
            }
        }
    }

    /// <summary>
    /// Polls once per frame until the serial port flag is set while the loading page is active,
    /// then requests PAGE2 through one of two paths and ends. If the loading page is inactive when
    /// the port appears, the loop keeps running.
    /// </summary>
    private IEnumerator SerialPortChecking()
    {
        while(true)
        {
            if(MHSerialInterface.bIsSeriaPort && Page_Load.gameObject.activeSelf)
            {
                if (loadingPageController != null)
                {
                    // On this path the loading page object is not deactivated here; only its stage
                    // is set before PAGE2 is requested.
                    loadingPageController.SetStage(LoadingPageController.LoadingStage.DeviceConnected);
                    Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE2;
                }
                else
                {
                    StartCoroutine(DelayBackGroundOut(Page_Load));
                }
                break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Requires an Image on obj. Starts from full opacity, waits 0.5 s of real time, then lowers
    /// alpha by 1/51 per step, about 51 steps to reach zero. Each realtime wait resumes on a frame,
    /// so the fade takes about 0.85 s at 60 frames per second, even when timeScale is zero.
    /// </summary>
    private IEnumerator DelayBackGroundOut(GameObject obj)
    {
        Color fadeColor = obj.GetComponent<Image>().color;

        fadeColor.a = 1f;
        obj.GetComponent<Image>().color = fadeColor;

        yield return new WaitForSecondsRealtime(0.5f);

        while (true)
        {
            yield return new WaitForSecondsRealtime(0.001f);
            fadeColor.a -= (1.0f / 51.0f) * 1.0f;
            obj.GetComponent<Image>().color = fadeColor;

            if (0.0f >= fadeColor.a)
            {
                fadeColor.a = 0.0f;
                obj.SetActive(false);
                // The PAGE2 request comes only after the fade, so input stays blocked by the
                // active loading page until then.
                Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE2;
                break;
            }
        }
    }  

    /// <summary>
    /// Starts a search on the page that owns the visible keyboard: page4 for keyboard and page5 for
    /// keyboard_regist. Does nothing when neither is visible.
    /// </summary>
    public void KeyboardSearch()
    {
        if(keyboard.gameObject.activeInHierarchy)
        {
            page4.Button_Search();
        }
        else if (keyboard_regist.gameObject.activeInHierarchy)
        {
            page5.Button_Search();
        }
    }

    /// <summary>
    /// Hands the online keyboard's current text to the lobby; nothing happens if that keyboard is
    /// missing or hidden.
    /// </summary>
    public void KeyboardSearchOnline()
    {
        if (keyboard_online != null && keyboard_online.gameObject.activeInHierarchy)
        {
            string keyboardText = keyboard_online.customInputField.text;
            if (onlineLobbyUI != null)
            {
                onlineLobbyUI.OnKeyboardOnlineClosed(keyboardText);
            }
        }
    }

    public void TargetHeightRandomChange()
    {
        Vector3 targetLocalPos = target.transform.localPosition;
        // Random.Range with int arguments excludes the upper bound, so the result is 0, 1 or 2,
        // each mapping to one of the three heights below.
        int RandomNumber = Random.Range(0, 3);

        switch(RandomNumber)
        {
            case 0: //down
                targetLocalPos.y = 1193;
                break;
            case 1: //center
                targetLocalPos.y = 1100;
                break;
            case 2: //up
                targetLocalPos.y = 1018;
                break;
        }

        target.transform.localPosition = targetLocalPos;
    }

    public void TargetHeightToCenter()
    {
        Vector3 targetLocalPos = target.transform.localPosition;
        // Uses the same 1100 local y as the center case of TargetHeightRandomChange.
        targetLocalPos.y = 1100;
        target.transform.localPosition = targetLocalPos;
    }

    /// <summary>
    /// Initialize matchmaking play state
    /// </summary>
    private void InitializeMatchmakingPlay()
    {
        // Reached through StagePlay after StartMatchmaking's success callback requests
        // MATCHMAKING_PLAY.
        Debug.Log("[GAME_MGR] Initializing matchmaking play");

        // Initialize Page3 for gameplay
        Define.selectedTarget = 1;
        // Define.selectedTarget is set to 1 before page3.Initialize runs.
        page3.Initialize();

        if (matchmakingOverlay != null)
        {
            matchmakingOverlay.SetActive(true);
        }

        // Subscribe to matchmaking found event
        if (SocketIOManager.Instance != null)
        {
            // Removing the handler before adding it keeps repeated entries into this state from
            // stacking duplicate handlers.
            SocketIOManager.Instance.OnMatchmakingFound -= OnMatchmakingFound;
            SocketIOManager.Instance.OnMatchmakingFound += OnMatchmakingFound;
        }
    }

    /// <summary>
    /// Handle matchmaking found
    /// </summary>
    private void OnMatchmakingFound(OnlineDefine.RoomData room)
    {
        // Skips the event when matchmaking was already cleared and the game is no longer in the
        // matchmaking play state, so a late or repeated event does not leave the current page.
        Debug.Log($"[GAME_MGR] Matchmaking found! Room: {room.name}");

        // Check if matchmaking is still active (not already handled)
        if (!Define.isMatchmaking && Define.eNowGameState != Define.GAMESTATE.GAMESTATE_MATCHMAKING_PLAY)
        {
            Debug.Log("[GAME_MGR] Matchmaking already handled, skipping");
            return;
        }

        // Clear matchmaking state
        Define.isMatchmaking = false;

        // Hide matchmaking overlay if exists
        if (onlineLobbyUI != null)
        {
            onlineLobbyUI.SetMatchMakingStatusGameOBJ_SetActive(false);
        }

        // Hides the overlay from every place it can be shown: the lobby's status object, this
        // manager's overlay and page3's overlay.
        if (matchmakingOverlay != null)
        {
            matchmakingOverlay.SetActive(false);
        }

        // Also hide overlay from Page3
        if (page3 != null)
        {
            page3.HideMatchmakingOverlay();
        }

        // Stop timer
        Define.bStopTimer = true;

        // Close SlideMenu
        if (SlideMenu != null && SlideMenu.gameObject.activeInHierarchy)
        {
            SlideMenu.Release();
        }

        // Set current room for OnlineGameManager - if not already set by JoinRoom
        if (OnlineGameManager.Instance != null && OnlineGameManager.Instance.CurrentRoom == null)
        {
            // A room already set on OnlineGameManager is kept; the event's room is used only when
            // none is set.
            OnlineGameManager.Instance.SetCurrentRoom(room);
        }

        // Change to online lobby state
        Define.eNewGameState = Define.GAMESTATE.GAMESTATE_ONLINE_LOBBY;

        // Unsubscribe
        if (SocketIOManager.Instance != null)
        {
            // Unsubscribing makes the handler fire once for each entry into the matchmaking play
            // state.
            SocketIOManager.Instance.OnMatchmakingFound -= OnMatchmakingFound;
        }
    }

    /// <summary>
    /// Start matchmaking
    /// </summary>
    public void StartMatchmaking()
    {
        Debug.Log("[GAME_MGR] Starting matchmaking");
        Define.isMatchmaking = true;
        // Dereferences Instance.onlineLobbyUI without a null check, so the lobby UI must be
        // assigned on the live instance.
        Instance.onlineLobbyUI.SetMatchMakingStatusGameOBJ_SetActive(Define.isMatchmaking);

        if (SocketIOManager.Instance != null)
        {
            // The callback switches to MATCHMAKING_PLAY on success; on failure it clears the flag
            // and hides the status object shown above.
            SocketIOManager.Instance.StartMatchmaking((success, queuePos, error) =>
            {
                if (success)
                {
                    Debug.Log($"[GAME_MGR] Matchmaking started, queue position: {queuePos}");
                    Define.eNewGameState = Define.GAMESTATE.GAMESTATE_MATCHMAKING_PLAY;
                }
                else
                {
                    Debug.LogError($"[GAME_MGR] Matchmaking failed: {error}");
                    Define.isMatchmaking = false;
                    Instance.onlineLobbyUI.SetMatchMakingStatusGameOBJ_SetActive(Define.isMatchmaking);
                }
            });
        }
    }

}
