// The scene in code: what the Unity scene file holds (objects, names, positions, references, onClick
// wiring, prefabs and placeholder art). Screen is 1080 x 1920 portrait; UI positions are screen pixels.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class SceneBuilder
{
    /// <summary>
    /// RingPx sets the target scale in Target and is quoted in Program.ScreenText.
    /// </summary>
    public const float RingPx = 50f;            // ring width on screen once the camera has closed in
    public static readonly Vector2 TargetCentre = new Vector2(540, 960);
    /// <summary>
    /// The camera distance is the sum of two constants, 94.566533 world units, and is used for the
    /// scale and height sums in Target.
    /// </summary>
    const float CamDistance = 84.3379f + 10.228633f; // Target_Range_set.Camera_Range_Set with size 0, inch 0
    const float Fov = 60f;

    /// <summary>
    /// Every top-level object Root made. They stay inactive until the end of Build, and FillAll
    /// walks exactly these.
    /// </summary>
    static readonly List<GameObject> roots = new List<GameObject>();
    static Camera cam;
    static Canvas canvas;
    /// <summary>
    /// DeclaredOnly makes each GetField call see only the fields declared on that exact type; Set
    /// walks the base types itself, while Field and Fill's loop rely on this.
    /// </summary>
    static readonly BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    /// <summary>
    /// The order of steps matters. Resource prefabs are registered first; everything is built under
    /// inactive roots; the filler runs only after all explicit wiring, so it fills just the fields
    /// still empty; then the roots are turned on, so the components first become active on a fully
    /// wired scene.
    /// </summary>
    public static Game_Mgr Build(string serverUrl = null, string machineId = null)
    {
        if (machineId != null) SerialDevice.Device.MachineId = machineId;
        // Clearing the list makes a second Build walk only its own roots; earlier objects are not
        // destroyed here.
        roots.Clear();
        Prefabs();

        // 3D: the camera rig and the two targets.
        var rig = Root("Charactor");
        rig.transform.position = new Vector3(2000, Define.cameraheight, -2000);
        var camGo = new GameObject("Main Camera");
        camGo.tag = "MainCamera";
        camGo.transform.SetParent(rig.transform, false);
        // The camera is turned 180 degrees about y, so it looks along -z from the rig at (2000,
        // cameraheight, -2000).
        camGo.transform.localEulerAngles = new Vector3(0, 180, 0);
        cam = camGo.AddComponent<Camera>();
        cam.fieldOfView = Fov;
        cam.nearClipPlane = 0.3f;
        cam.farClipPlane = 20000f;
        camGo.AddComponent<CameraProjectionMetricx>();
        var targetAll = Root("TargetAll");
        var target0 = Target("Target0", targetAll.transform);
        var target1 = Target("Target1", targetAll.transform);
        var camMove = rig.AddComponent<CameraMoving>();
        Set(camMove, "charactor", rig, "Target0", target0, "Target1", target1);

        // Managers.
        var mgrGo = Root("Game_Mgr");
        mgrGo.AddComponent<Define>();
        var mgr = mgrGo.AddComponent<Game_Mgr>();
        var sound = Root("SoundMgr").AddComponent<SoundMgr>();
        sound.UI_audioclip = Clips("BTN", "MISS");
        // Effect clips follow the enum's declaration order, named after each member with
        // "eEFT_SOUND_" removed, so "eEFT_SOUND_X" gives a clip named "X" at that member's
        // position.
        sound.EFT_audioclip = Clips(Enum.GetNames(typeof(SoundMgr.eEFT_SOUND)).Select(n => n.Substring("eEFT_SOUND_".Length)).ToArray());
        Root("MainThreadDispatcher").AddComponent<MainThreadDispatcher>();
        Root("LocalizationManager").AddComponent<LocalizationManager>();
        var socket = Root("SocketIOManager").AddComponent<SocketIOManager>();
        // The server address field is written only when --server was given; otherwise
        // SocketIOManager keeps its own value.
        if (serverUrl != null) Set(socket, "serverUrl", serverUrl);
        var ogm = Root("OnlineGameManager").AddComponent<OnlineGameManager>();
        Set(ogm, "Target0", target0, "UICamera", cam);
        var es = Root("EventSystem");
        es.AddComponent<EventSystem>();
        es.AddComponent<CustomInputModule>();

        // The canvas: later siblings are drawn (and hit) on top.
        var cv = Root("Canvas");
        cv.AddComponent<RectTransform>();
        canvas = cv.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        cv.AddComponent<GraphicRaycaster>();
        Rect(cv, 540, 960, 1080, 1920);
        var c = cv.transform;

        // The pages are made in this order so they stack this way, Page2 lowest and the lobby
        // highest. The overlays made after them (score pop, slide menu, dialog, keyboards, error
        // dialog, loading page, cursor) all draw above every page.
        var page2 = Page<Page2>("Page2", c);
        var page1 = Page<Page1>("Page1", c);
        var page5 = Page<Page5_Regist>("Page5_Regist", c);
        var page4 = Page<Page4_record>("Page4_record", c);
        var page3 = Page<Page3>("Page3", c);
        var page3o = Page<Page3_Online>("Page3_Online", c);
        var lobby = Page<OnlineLobbyUI>("OnlineLobbyUI", c);
        BuildPage2(page2);
        BuildPage1(page1);
        BuildPage5(page5);
        BuildPage4(page4);
        BuildPage3(page3, rig, targetAll, target0, target1, camMove);
        // Both close-ups are 300 px squares at (180, 1740) and keep their objects active with the
        // mask hidden.
        var closeup = Closeup("CloseupTarget", page3.transform, 180, 1740, 300);
        var closeupOnline = Closeup("CloseupTarget_Online", page3o.transform, 180, 1740, 300);
        var grid = Node("ShotGrid", page3.transform, 900, 1650, 300, 500).AddComponent<ShotGrid>();
        grid.shotInfoPrefab = ShotInfoPrefab();
        var pop = Node("ScorePop", c, 540, 1500, 200, 120).AddComponent<ScorePop>();
        // Pop_1..Pop_11 sit on top of each other at (540, 1500), each labelled with its own
        // number, and each gets PopEvents so it hides itself one second after being shown.
        for (int i = 1; i <= 11; i++) Txt("Pop_" + i, pop.transform, 540, 1500, i.ToString()).gameObject.AddComponent<PopEvents>();
        var slide = Slide(c);
        var dialog = Dialog(c, target0, target1);
        var kb = Keyboard("Keyboard", c, page4);
        var kbRegist = Keyboard("Keyboard_Regist", c, page5);
        var kbOnline = Keyboard("Keyboard_Online", c, null);
        var connErr = Node("ConnectionErrorDialog", c, 540, 960, 1080, 1920).AddComponent<ConnectionErrorDialog>();
        var panel = Img("panel", connErr.transform, 540, 960, 1080, 1920, true);
        var confirm = Btn("confirmButton", panel.transform, 540, 700, null);
        Set(connErr, "panel", panel, "confirmButton", confirm.GetComponent<Button>(),
            "titleText", Txt("titleText", panel.transform, 540, 1200), "messageText", Txt("messageText", panel.transform, 540, 1000),
            "buttonText", Txt("buttonText", confirm.transform, 540, 700));
        var load = Img("Page_Load", c, 540, 960, 1080, 1920, false);
        var loadCtl = load.AddComponent<LoadingPageController>();
        Set(loadCtl, "stageText", Txt("stageText", load.transform, 540, 960, "", 800));
        var cursor = Node("Util", c, 540, 960, 10, 10).AddComponent<CursorEvent>();
        // The cursor node is the last canvas child, so the cursor image draws over everything
        // else.
        Set(cursor, "UICamera", cam, "util", cursor.gameObject, "cursor", Img("Cursor", cursor.transform, 540, 960, 48, 48, false).GetComponent<Image>());

        mgr.m_canvas = canvas;
        Set(mgr, "UICamera", cam);
        mgr.page1 = page1; mgr.page2 = page2; mgr.page3 = page3; mgr.page4 = page4; mgr.page5 = page5;
        mgr.onlineLobbyUI = lobby; mgr.page3_online = page3o;
        mgr.keyboard = kb; mgr.keyboard_regist = kbRegist; mgr.keyboard_online = kbOnline;
        mgr.closeupTarge = closeup; mgr.closeupTarge_online = closeupOnline;
        mgr.connectionErrorDialog = connErr;
        mgr.target = Node("target", page3.transform, 540, 1100, 10, 10);
        mgr.DialogPage = dialog; mgr.shotGrid = grid; mgr.scorePOP = pop; mgr.SlideMenu = slide;
        mgr.Page_Load = load; mgr.loadingPageController = loadCtl;

        Set(page3o, "UICamera", cam, "Charactor", rig, "TargetAll", targetAll, "Target0", target0, "Target1", target1, "camMove", camMove);
        // OnlineScene.Build reads mgr.page3, its centerObj, mgr.page3_online, mgr.onlineLobbyUI
        // and mgr.m_canvas, so it must run after they are assigned above.
        OnlineScene.Build(mgr, serverUrl);
        // The filler runs after every explicit reference is set, so it only creates objects for
        // fields still left empty.
        FillAll();

        foreach (var r in roots) r.SetActive(true);
        return mgr;
    }

    // ---- pages ----

    static void BuildPage2(Page2 p)
    {
        var t = p.transform;
        p.btn_5M = Btn("Btn_3M", t, 540, 1500, p.SelectTargetRange3M, 600, 180);
        p.btn_7M = Btn("Btn_5M", t, 540, 1250, p.SelectTargetRange5M, 600, 180);
        p.btn_10M = Btn("Btn_7M", t, 540, 1000, p.SelectTargetRange7M, 600, 180);
        p.btn_15M = Btn("Btn_10M", t, 540, 750, p.SelectTargetRange10M, 600, 180);
        p.btn_Online = Btn("Btn_Online", t, 540, 500, p.SelectOnline, 600, 180);
        // Each button's onClick calls the page method given to Btn; the highlight is a 10 x 10
        // image at the origin with raycasts off.
        Set(p, "Btn_CP", Btn("CP", t, 900, 180, p.Button_CP, 200, 120), "Img_ButtonSelect", Highlight(t));
    }

    static void BuildPage1(Page1 p)
    {
        var t = p.transform;
        Set(p, "Btn_Select_Target0", Btn("Btn_Select_Target0", t, 540, 1400, p.Select_Target0, 700, 200),
            "Btn_Select_Target1", Btn("Btn_Select_Target1", t, 540, 1100, p.Select_Target1, 700, 200),
            "Btn_Select_Online", Btn("Btn_Select_Online", t, 540, 800, p.SelectOnline, 700, 200),
            "Img_ButtonSelect", Highlight(t));
        p.btn_back = Btn("Btn_Back", t, 300, 300, p.Btn_Back, 300, 140);
        p.btn_CP = Btn("CP", t, 780, 300, p.Button_CP, 300, 140);
    }

    static void BuildPage5(Page5_Regist p)
    {
        var t = p.transform;
        p.Info = Txt("Info", t, 540, 1830, "", 900);
        p.btn_Class = Btn("Class", t, 170, 1680, p.Button_Class, 220, 110);
        p.NameInputField = InputBox(t, 480, 1680);
        // The method group is read from NameInputField when this line runs, so the input box must
        // be made on the line above first, or creating the delegate throws NullReferenceException.
        p.btn_Search = Btn("Btn_Search", t, 780, 1680, p.NameInputField.CheckInputField, 200, 110);
        p.btn_AddProfile = Btn("btn_AddProfile", t, 960, 1680, p.Button_AddUser, 200, 110);
        var rows = new GameObject[8];
        for (int i = 0; i < rows.Length; i++)
        {
            // Copying i into n gives each row's lambda its own index; capturing i itself would
            // hand every row the final value 8. Rows fall at y = 1530 - i * 110, from 1530 down to
            // 760.
            int n = i;
            rows[i] = Btn("PlayerData_" + i, t, 540, 1530 - i * 110, () => { p.MoveButtonSelect(n); p.Button_SelectPlayer(); }, 900, 100);
            Txt("Class", rows[i].transform, 250, 1530 - i * 110, "", 250);
            Txt("Name", rows[i].transform, 640, 1530 - i * 110, "", 500);
        }
        Set(p, "Btn_RecordSelect_Text", rows, "NoResult", Txt("NoResult", t, 540, 1200, "No result").gameObject);
        p.btn_Left = Btn("Left_Page", t, 150, 540, p.Button_Left_Page, 200, 110);
        p.btn_Right = Btn("Right_Page", t, 930, 540, p.Button_Right_Page, 200, 110);
        p.btn_Back = Btn("Btn_Back", t, 200, 300, p.Btn_Back, 300, 140);
        p.btn_Start_noRecord = Btn("Btn_Start_noRecord", t, 540, 300, p.Button_Start_noRecord, 300, 140);
        p.btn_5M_record = Btn("Btn_5M_record", t, 880, 300, p.SelectTargetRange5M_Record, 300, 140);

        // Shooter info (a selected row), the delete warning and the create panel lie over the list.
        p.Playerinfo = Info("Playerinfo", t, 540, 850, 1080, 1300);
        var pi = p.Playerinfo.transform;
        p.btn_Back_to_infos = Btn("Back_to_infos", pi, 200, 400, p.Btn_Back, 300, 140);
        p.btn_Start = Btn("Btn_Start", pi, 540, 400, p.Button_Start, 300, 140);
        p.btn_Delete = Btn("Delete", pi, 880, 400, p.Button_Delete, 300, 140);
        Set(p.Playerinfo, "btn_Start", p.btn_Start, "btn_Back_to_infos", p.btn_Back_to_infos, "btn_Delete", p.btn_Delete);
        p.PlayerDeleteNotice = Img("PlayerDeleteNotice", t, 540, 850, 1080, 700, true);
        Txt("Warning", p.PlayerDeleteNotice.transform, 540, 1000, "Delete?");
        p.btn_Warning_Yes = Btn("Warning_Yes", p.PlayerDeleteNotice.transform, 300, 750, p.Button_Warning_Yes, 300, 140);
        p.btn_Warning_No = Btn("Warning_No", p.PlayerDeleteNotice.transform, 780, 750, p.Button_Warning_No, 300, 140);
        p.PlayerCreate = Img("PlayerCreate", t, 540, 800, 1080, 1200, true);
        var pc = p.PlayerCreate.transform;
        p.btn_Create = Btn("btn_Create", pc, 540, 1320, p.Button_Create, 400, 110);
        p.btn_Create_Retype = Btn("Btn_Retype", pc, 540, 1180, p.Button_Retype, 400, 110);
        p.Playerinfo_Notice = Txt("Playerinfo_Notice", pc, 540, 1050, "Name already registered", 800).gameObject;
        p.Playerinfo_Page = Info("Playerinfo_Page", pc, 540, 750, 1080, 500);
        p.btn_Create_Back = Btn("Back", pc, 300, 300, p.Button_CreateUser_Back, 300, 140);
        p.btn_Create_Start = Btn("Btn_Start_Create", pc, 780, 300, p.Button_Start, 300, 140);
        Set(p, "selectClass", Classes(t), "Img_ButtonSelect", Highlight(t));
        // The info, delete-warning and create panels lie over the list, so they start hidden.
        foreach (var o in new[] { p.Playerinfo.gameObject, p.PlayerDeleteNotice, p.PlayerCreate }) o.SetActive(false);
    }

    static void BuildPage4(Page4_record p)
    {
        var t = p.transform;
        p.Info = Txt("Info", t, 540, 1830, "", 900);
        p.btn_Class = Btn("Class", t, 170, 1680, p.Button_Class, 220, 110);
        p.NameInputField = InputBox(t, 540, 1680);
        p.btn_Search = Btn("Btn_Search", t, 900, 1680, p.Button_Search, 240, 110);
        var rows = new GameObject[10];
        for (int i = 0; i < rows.Length; i++)
        {
            int n = i;
            // The ten record rows fall at y = 1540 - i * 95, from 1540 down to 685; n is copied
            // for the same reason as in BuildPage5.
            float y = 1540 - i * 95;
            rows[i] = Btn("RecordRow_" + i, t, 540, y, () => { p.MoveButtonSelect(n); p.Button_MasterSelect(); }, 900, 85);
            Txt("Rank", rows[i].transform, 150, y, "", 100);
            Txt("Class", rows[i].transform, 330, y, "", 200);
            Txt("Name", rows[i].transform, 620, y, "", 350);
            Txt("Score", rows[i].transform, 900, y, "", 150);
        }
        Set(p, "Btn_RecordSelect_Text", rows, "NoResult", Txt("NoResult", t, 540, 1200, "No result").gameObject);
        p.text_avg = Txt("text_avg", t, 300, 480, "", 300);
        p.text_playcount = Txt("text_playcount", t, 780, 480, "", 300);
        p.btn_Left = Btn("Left_Page", t, 150, 600, p.Button_Left_Page, 200, 100);
        p.btn_Right = Btn("Right_Page", t, 930, 600, p.Button_Right_Page, 200, 100);
        p.btn_Back = Btn("Btn_Back", t, 200, 300, p.Btn_Back, 300, 140);
        Set(p, "selectClass", Classes(t), "Img_ButtonSelect", Highlight(t));
    }

    static void BuildPage3(Page3 p, GameObject rig, GameObject all, GameObject t0, GameObject t1, CameraMoving camMove)
    {
        var t = p.transform;
        var board = Img("Img_Scoreboard0", t, 540, 130, 1080, 240, false);
        var scores = new Text[10];
        for (int i = 0; i < 10; i++) scores[i] = Txt("Score_" + (i + 1), t, 60 + i * 106, 170, "0", 100);
        var timer = Img("timerIMG", t, 540, 1860, 400, 100, false);
        var digits = new Text[5];
        for (int i = 0; i < 5; i++) digits[i] = Txt("Timer_" + i, timer.transform, 400 + i * 70, 1860, "0", 60);
        // The true argument includes inactive objects, which is needed because Target leaves
        // Target0 inactive. First throws if there is no Center.
        var centre = t0.GetComponentsInChildren<Transform>(true).First(x => x.name == "Center").gameObject;
        p.centerObj = centre;
        p.timerIMG = timer;
        p.camMove = camMove;
        Set(p, "UICamera", cam, "Charactor", rig, "TargetAll", all, "Target0", t0, "Target1", t1,
            "txt_shotcount", Txt("txt_shotcount", t, 180, 60, "", 300),
            "txt_totalscore", Txt("txt_totalscore", t, 540, 60, "", 300),
            "txt_score", Txt("txt_score", t, 900, 60, "", 300),
            "txt0_score", scores, "Img_Scoreboard0", board, "Text_Timer", digits,
            "Img_Scoreboard1", Img("Img_Scoreboard1", t, 540, 130, 1080, 240, false));
        // The second scoreboard starts hidden; it is read back through Field after Set has stored
        // it.
        Field<GameObject>(p, "Img_Scoreboard1").SetActive(false);
    }

    // ---- 3D targets ----

    // Target: [0] TarPosCatcher (moved by Target_Range_set, turned to (0,-90,0), box collider facing the
    // camera) holding the rings Target_1..Target_11 (concentric circles, the innermost
    // containing the hit wins; Target_11 is the centre disc); [1] TargetMesh.
    // Ring local units: ring width 25, centre at (0, 92.5) as Page3's centre score expects.
    static GameObject Target(string name, Transform parent)
    {
        // Pixels per world unit at the target's distance: the visible height is 2 * 94.5665 *
        // tan(30°) ≈ 109.2 units across 1920 px, about 17.58 px per unit.
        float pxPerWorld = 1920f / (2f * CamDistance * Mathf.Tan(Fov * 0.5f * Mathf.Deg2Rad));
        // The scale s makes 25 ring units span RingPx: 50 / 25 / 17.58 ≈ 0.1138 world units per
        // ring unit.
        float s = RingPx / 25f / pxPerWorld;
        // m11 = 1 / tan(30°) ≈ 1.732.
        float m11 = 1f / Mathf.Tan(Fov * 0.5f * Mathf.Deg2Rad);
        // The lens shift (m12 = -0.5) shows the camera axis at 3/4 height; drop the target to mid-screen.
        float centreY = Define.cameraheight - 0.5f * CamDistance / m11;
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        // The -92.5 * s term (about -10.5) cancels the rings' circle offset of 92.5 local units
        // after scaling.
        go.transform.localPosition = new Vector3(-77f - 10f, centreY - 132f - 92.5f * s, 0);
        var catcher = new GameObject("TarPosCatcher");
        catcher.transform.SetParent(go.transform, false);
        catcher.AddComponent<Rigidbody>();
        var box = catcher.AddComponent<BoxCollider>();
        // The collider is 0.1 units thick and 700 * s ≈ 79.6 units square, centred on the rings'
        // offset centre.
        box.size = new Vector3(0.1f, 700 * s, 700 * s);
        box.center = new Vector3(0, 92.5f * s, 0);
        var mesh = new GameObject("TargetMesh");
        mesh.transform.SetParent(go.transform, false);
        mesh.AddComponent<Rigidbody>();
        for (int n = 1; n <= 11; n++)
        {
            var ring = new GameObject("Target_" + n);
            ring.transform.SetParent(catcher.transform, false);
            ring.transform.localEulerAngles = new Vector3(0, -90, 0);
            ring.transform.localScale = new Vector3(s, s, s);
            var circle = ring.AddComponent<CircleCollider2D>();
            circle.offset = new Vector2(0, 92.5f);
            // The radius grows 25 units per ring outward: Target_11 is 25, Target_10 is 50 and
            // Target_1 is 275. At scale s each 25-unit step is 50 px on screen.
            circle.radius = 25f * (12 - n);
        }
        var centre = new GameObject("Center");
        centre.transform.SetParent(catcher.transform.Find("Target_11"), false);
        // Center sits under Target_11 at the circle offset, so its world position is the centre of
        // the disc.
        centre.transform.localPosition = new Vector3(0, 92.5f, 0);
        go.SetActive(false);
        return go;
    }

    // ---- overlays ----

    static SlideButton Slide(Transform c)
    {
        var go = Node("SlideMenu", c, 960, 1000, 240, 700);
        go.AddComponent<Animator>();
        var s = go.AddComponent<SlideButton>();
        go.AddComponent<SlideEvents>();
        var t = go.transform;
        s.Btn_SlideArrow = Btn("SlideArrow", t, 1040, 1000, s.SlideArrow, 80, 240);
        s.button = Node("Button", t, 900, 1000, 200, 500);
        // Stop and Stop2 call the same SlideButton.Stop; the two live in separate groups, button
        // and button2.
        s.Btn_Stop = Btn("Stop", s.button.transform, 900, 1150, s.Stop, 180, 110);
        s.button2 = Node("Button2", t, 900, 1000, 200, 500);
        s.Btn_Stop2 = Btn("Stop2", s.button2.transform, 900, 1150, s.Stop, 180, 110);
        s.Btn_Clear = Btn("Clear", s.button2.transform, 900, 1000, s.Clear, 180, 110);
        s.Btn_CP = Btn("CP", t, 900, 850, s.CP, 180, 110);
        Set(s, "Img_ButtonSelect", Highlight(t));
        go.SetActive(false);
        return s;
    }

    static Dialog_Page Dialog(Transform c, GameObject t0, GameObject t1)
    {
        var go = Node("DialogPage", c, 540, 960, 1080, 1920);
        var d = go.AddComponent<Dialog_Page>();
        var t = go.transform;
        var bg = Img("BackGround", t, 540, 960, 1080, 1920, false);
        var ready = Node("UI_Ready", t, 540, 700, 1080, 300);
        var result = Node("UI_Result", t, 540, 800, 1080, 500);
        var manual = Txt("ManualText", t, 540, 1200, "", 600).gameObject;
        var standby = Txt("Text_StandBy", t, 540, 1100, "Stand by", 600).gameObject;
        standby.AddComponent<Animator>();
        // Target_Check gets a null action, so Btn adds no listener to it.
        Set(d, "camera", cam, "Target0", t0, "Target1", t1, "BackGround", bg, "ManualText", manual, "Text_StandBy", standby,
            "UI_Ready", ready, "UI_Result", result,
            "Btn_Ready", Btn("Btn_Ready", ready.transform, 300, 700, d.Button_ImReady, 400, 160),
            "Btn_NotReady", Btn("Btn_NotReady", ready.transform, 780, 700, d.Button_NotReady, 400, 160),
            "Btn_Retry", Btn("Btn_Retry", result.transform, 300, 700, d.Button_TryAgain, 400, 160),
            "Btn_Home", Btn("Btn_Home", result.transform, 780, 700, d.Button_Home, 400, 160),
            "Btn_TargetCheck", Btn("Target_Check", result.transform, 540, 900, null, 400, 160),
            "Img_ButtonSelect", Highlight(t));
        go.SetActive(false);
        return d;
    }

    static CloseupTarget Closeup(string name, Transform c, float x, float y, float size)
    {
        var go = Node(name, c, x, y, size, size);
        var mask = Img("Mask", go.transform, x, y, size, size, false);
        var parent = Node("BulletParent", mask.transform, x, y, size, size);
        var bg = Img("BottomBg", go.transform, x, y - size / 2 - 25, size, 50, false);
        var cu = go.AddComponent<CloseupTarget>();
        cu.mask = mask; cu.bulletParents = parent; cu.BottomBg = bg.GetComponent<Image>();
        // The mask starts hidden while the close-up object stays active.
        mask.SetActive(false);
        return cu;
    }

    // A keyboard: rows of KeyButtons (Key_<label>), typing into a page's name box.
    static WifiInputPage Keyboard(string name, Transform c, MonoBehaviour page)
    {
        var go = Img(name, c, 540, 450, 1080, 900, true);
        var kb = go.AddComponent<WifiInputPage>();
        string[][] rows =
        {
            new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "0" },
            new[] { "Q", "W", "E", "R", "T", "Y", "U", "I", "O", "P" },
            new[] { "A", "S", "D", "F", "G", "H", "J", "K", "L" },
            new[] { "Z", "X", "C", "V", "B", "N", "M", "BACKSPACE" },
            new[] { "DELETE", "SPACE", "ENTER", "CLOSE" },
        };
        for (int r = 0; r < rows.Length; r++)
        {
            // Key rows fall at y 800, 650, 500, 350 and 200, each 140 px tall.
            float y = 800 - r * 150;
            var row = Node("Row" + r, go.transform, 540, y, 1080, 140);
            // Each row splits 1040 px evenly and starts at x 20. A row of ten keys has w = 104
            // with centres at 72, 176 … 1008; the row of four has w = 260 with centres at 150 …
            // 930. Keys are w - 8 wide, leaving 8 px between them.
            float w = 1040f / rows[r].Length;
            for (int k = 0; k < rows[r].Length; k++)
            {
                var key = Img("Key_" + rows[r][k], row.transform, 20 + w * (k + 0.5f), y, w - 8, 130, true);
                key.AddComponent<KeyButton>();
                Txt("Text", key.transform, 20 + w * (k + 0.5f), y, rows[r][k], w - 8);
            }
        }
        // The records and registry keyboards type into their page's name box; the lobby sets the online one.
        Text box = page is Page4_record p4 ? p4.NameInputField.inputField : page is Page5_Regist p5 ? p5.NameInputField.inputField : null;
        if (box != null)
        {
            kb.customInputField = Node("customInputField", go.transform, 540, 880, 10, 10).AddComponent<CustomInputField>();
            Set(kb.customInputField, "textComponent", box);
        }
        Set(kb, "Img_ButtonSelect", Highlight(go.transform));
        go.SetActive(false);
        return kb;
    }

    static _InputField InputBox(Transform t, float x, float y)
    {
        var box = Btn("Name_InputField", t, x, y, null, 360, 110);
        // The box is a Button holding _InputField; its typed text and its placeholder are separate
        // child texts at the same spot.
        var f = box.AddComponent<_InputField>();
        f.inputField = Txt("Text", box.transform, x, y, "", 340);
        Set(f, "placeholder", Txt("Placeholder", box.transform, x, y, "", 340).gameObject);
        return f;
    }

    static SelectClass Classes(Transform t)
    {
        var go = Node("SelectClass", t, 170, 1000, 10, 10);
        var sc = go.AddComponent<SelectClass>();
        var list = Img("ClassList", go.transform, 170, 1080, 260, 12 * 85, true);
        // Twelve class buttons fall at y = 1570 - i * 85 (1570 down to 635), each labelled by
        // Define.PoliceClassSetting(i). The list is 12 * 85 = 1020 px tall and starts hidden.
        for (int i = 0; i < 12; i++) Txt("Text", Btn("Class_" + i, list.transform, 170, 1570 - i * 85, null, 240, 80).transform, 170, 1570 - i * 85, Define.PoliceClassSetting(i), 240);
        Set(sc, "classList", list, "image", Highlight(go.transform), "text", Txt("ClassText", t, 170, 1610, "", 220));
        list.SetActive(false);
        return sc;
    }

    static PlayerInfo Info(string name, Transform t, float x, float y, float w, float h)
    {
        var go = Img(name, t, x, y, w, h, true);
        var pi = go.AddComponent<PlayerInfo>();
        var graph = Node("Graph", go.transform, x, y, 800, 300);
        string[] bars = { "my_TopScore", "my_LeastScore", "my_AvgScore", "All_AvgScore" };
        for (int i = 0; i < bars.Length; i++)
        {
            // The four bars sit at x - 300 + i * 200 (240 to 840 for the Playerinfo panel at x
            // 540); each is 3 px tall with its label 40 px above it.
            var bar = Img(bars[i], graph.transform, x - 300 + i * 200, y, 80, 3, false);
            Txt("Text", bar.transform, x - 300 + i * 200, y + 40, "", 180);
        }
        Set(pi, "Rank", Txt("Rank", go.transform, x - 300, y + h / 2 - 80, "", 300), "Name", Txt("Name", go.transform, x, y + h / 2 - 80, "", 300),
            "Mode", Txt("Mode", go.transform, x - 300, y + h / 2 - 160, "", 300), "Range", Txt("Range", go.transform, x, y + h / 2 - 160, "", 300),
            "Graph", graph);
        return pi;
    }

    // ---- prefabs and assets ----

    static void Prefabs()
    {
        var bullet = Img("Bullet", null, 0, 0, 40, 40, false);
        // The bullet's three effect children start hidden; BulletEffect2 also holds a hidden Mark.
        Img("BulletEffect", bullet.transform, 0, 0, 40, 40, false).SetActive(false);
        var e2 = Img("BulletEffect2", bullet.transform, 0, 0, 40, 40, false);
        Img("Mark", e2.transform, 0, 0, 40, 40, false).SetActive(false);
        e2.SetActive(false);
        Img("BulletEffect3", bullet.transform, 0, 0, 40, 40, false).SetActive(false);
        // Registering under these paths lets code that loads Prefabs/Bullet and the other paths
        // from Resources get these objects.
        Resources.Register("Prefabs/Bullet", Engine.MarkAsPrefab(bullet));
        var tb = Img("targetBullet", null, 0, 0, 20, 20, false);
        Img("BulletEffect", tb.transform, 0, 0, 20, 20, false);
        Txt("Count", tb.transform, 0, 0, "", 40);
        Resources.Register("Prefabs/targetBullet", Engine.MarkAsPrefab(tb));
        Resources.Register("Image/Bullet/targetBullet", Asset<Sprite>("targetBullet"));
        Resources.Register("Image/UI/Cursor", Asset<Sprite>("Cursor"));
        Resources.Register("Font/sui generis rg", Asset<Font>("sui generis rg"));
    }

    static GameObject ShotInfoPrefab()
    {
        var go = Node("ShotInfo", null, 0, 0, 300, 60);
        Txt("ShotNum", go.transform, -100, 0, "", 80);
        Txt("PointNum", go.transform, 0, 0, "", 100);
        Img("Arrow", go.transform, 100, 0, 40, 40, false);
        return Engine.MarkAsPrefab(go);
    }

    // One list-item prefab for the online lists, holding every child name the lobby and match look up.
    static GameObject ItemPrefab(string name)
    {
        // One shape serves every empty field named like a prefab. It carries every child name the
        // online lists look up, so a lookup by name finds a child whatever the list. All the texts
        // sit on top of each other at the centre.
        var go = Img(name, null, 0, 0, 900, 100, false);
        foreach (var n in new[] { "RoomNameText", "HostNameText", "PlayerCountText", "RoomStatusText", "PlayerNameText", "PointsText",
            "WinRateText", "StatusText", "RankText", "NameText", "ScoreText", "PointText", "Text" })
            Txt(n, go.transform, 0, 0);
        foreach (var n in new[] { "LockIcon", "HostIcon", "ReadyIcon" }) Img(n, go.transform, 0, 0, 40, 40, false);
        foreach (var n in new[] { "JoinButton", "KickButton" }) Btn(n, go.transform, 0, 0, null, 120, 80);
        return Engine.MarkAsPrefab(go);
    }

    static AudioClip[] Clips(params string[] names) => names.Select(n => Asset<AudioClip>(n)).ToArray();

    internal static T Asset<T>(string name) where T : UnityEngine.Object
    {
        // The true argument allows a non-public parameterless constructor.
        var a = (T)Activator.CreateInstance(typeof(T), true);
        a.name = name;
        return a;
    }

    // ---- the filler: every empty serialized field gets a child named after it ----

    static void FillAll()
    {
        // Fill can create objects that carry new game components, such as close-ups, so passes
        // repeat until one finds no new component. The done set makes each component filled once.
        // Objects built with no parent, such as the prefabs, are not under any root and are never
        // walked.
        var done = new HashSet<MonoBehaviour>();
        bool more = true;
        while (more)
        {
            more = false;
            foreach (var r in roots.ToList())
                foreach (var mb in r.GetComponentsInChildren<MonoBehaviour>(true))
                    if (mb.GetType().Assembly == typeof(Game_Mgr).Assembly && done.Add(mb)) { Fill(mb); more = true; }
        }
    }

    // Object arrays the code indexes; any other empty array stays empty, as Unity would have it.
    static readonly Dictionary<string, int> ArraySizes = new Dictionary<string, int>
    {
        { "Text_Timer", 5 }, { "txt0_score", 10 }, { "emoteButtons", 4 }, { "emoteSprites", 4 }, { "scoreSound", 11 },
    };

    /// <summary>
    /// Walks the component's type and its base types, stopping at the first type outside the game
    /// assembly or the first generic type.
    /// </summary>
    static void Fill(MonoBehaviour c)
    {
        for (var t = c.GetType(); t != null && t.Assembly == typeof(Game_Mgr).Assembly && !t.IsGenericType; t = t.BaseType)
            foreach (var f in t.GetFields(F))
            {
                // Fields are picked the way Unity serializes them: public or marked
                // [SerializeField], not static and not [NonSerialized].
                if (f.IsNotSerialized || f.IsStatic || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
                var ft = f.FieldType;
                var v = f.GetValue(c);
                if (typeof(UnityEngine.Object).IsAssignableFrom(ft))
                {
                    // A Unity object field is filled only while it is null (the Unity null test
                    // also counts destroyed objects) and only when its type can be created.
                    if ((v as UnityEngine.Object) == null && !ft.IsAbstract) f.SetValue(c, Make(ft, f.Name, c.transform));
                }
                else if (v != null) continue;
                else if (ft.IsArray)
                {
                    var et = ft.GetElementType();
                    // Only Unity object arrays listed in ArraySizes get elements; for example
                    // txt0_score, if still empty, becomes ten Texts named
                    // txt0_score_0..txt0_score_9. Every other empty array becomes length 0.
                    int n = typeof(UnityEngine.Object).IsAssignableFrom(et) && ArraySizes.TryGetValue(f.Name, out int k) ? k : 0;
                    var arr = Array.CreateInstance(et, n);
                    for (int i = 0; i < n; i++) arr.SetValue(Make(et, f.Name + "_" + i, c.transform), i);
                    f.SetValue(c, arr);
                }
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
                else if (ft == typeof(string)) f.SetValue(c, "");
            }
    }

    static UnityEngine.Object Make(Type t, string name, Transform parent)
    {
        // Camera and Canvas fields share the one camera and canvas built by Build instead of
        // getting new ones.
        if (t == typeof(Camera)) return cam;
        if (t == typeof(Canvas)) return canvas;
        // Types that are neither GameObjects nor components, such as sprites or clips, become new
        // named instances with no scene object.
        if (t != typeof(GameObject) && !typeof(Component).IsAssignableFrom(t))
        {
            var a = (UnityEngine.Object)Activator.CreateInstance(t, true);
            a.name = name;
            return a;
        }
        // A GameObject field whose name contains "prefab" in any case gets the shared list-item
        // prefab shape.
        if (t == typeof(GameObject) && name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0) return ItemPrefab(name);
        // A CloseupTarget field gets a 300 px close-up at the owner's position.
        if (t == typeof(CloseupTarget)) return Closeup(name, parent, parent.position.x, parent.position.y, 300);
        var p = parent.position;
        if (t == typeof(Text)) return Txt(name, parent, p.x, p.y);
        // Button fields and GameObject fields whose names start with "btn" become 200 x 80 buttons
        // at the owner's position; other fields become plain 200 x 80 nodes there.
        bool button = t == typeof(Button) || (t == typeof(GameObject) && name.StartsWith("btn", StringComparison.OrdinalIgnoreCase));
        var go = button ? Btn(name, parent, p.x, p.y, null, 200, 80) : Node(name, parent, p.x, p.y, 200, 80);
        // A plain GameObject node gets a non-raycast Image, so it shows in screen dumps but never
        // catches clicks.
        if (t == typeof(GameObject) && !button) go.AddComponent<Image>().raycastTarget = false;
        if (t == typeof(GameObject)) return go;
        if (t == typeof(Transform) || t == typeof(RectTransform)) return go.transform;
        if (typeof(Graphic).IsAssignableFrom(t) && go.GetComponent<Graphic>() != null && go.GetComponent(t) == null)
            return go.GetComponent(t);
        // Any other component type comes from the node, added if the node does not already have
        // it; an Image field, for example, gets a new Image on a fresh node.
        return go.GetComponent(t) ?? go.AddComponent(t);
    }

    // ---- small builders ----

    static GameObject Root(string name)
    {
        var go = new GameObject(name);
        // Roots start inactive so no component on them becomes active before Build has finished
        // wiring.
        go.SetActive(false);
        roots.Add(go);
        return go;
    }

    static T Page<T>(string name, Transform c) where T : MonoBehaviour
    {
        var go = Node(name, c, 540, 960, 1080, 1920);
        var p = go.AddComponent<T>();
        go.SetActive(false);
        return p;
    }

    internal static GameObject Node(string name, Transform parent, float x, float y, float w, float h)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        Rect(go, x, y, w, h);
        return go;
    }

    static void Rect(GameObject go, float x, float y, float w, float h)
    {
        var rt = go.GetComponent<RectTransform>();
        // Centre anchors and pivot make x and y the rectangle's centre. Because position is set in
        // world space after parenting, the numbers are absolute canvas pixels whatever the parent,
        // which is why children repeat their parent's coordinates.
        rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = new Vector2(w, h);
        rt.position = new Vector3(x, y, 0);
    }

    internal static GameObject Img(string name, Transform parent, float x, float y, float w, float h, bool raycast)
    {
        var go = Node(name, parent, x, y, w, h);
        // The raycast flag decides whether this image catches pointer hits and blocks what is
        // under it.
        go.AddComponent<Image>().raycastTarget = raycast;
        return go;
    }

    static GameObject Btn(string name, Transform parent, float x, float y, Action onClick, float w = 300, float h = 120)
    {
        var go = Img(name, parent, x, y, w, h, true);
        var b = go.AddComponent<Button>();
        // A null action adds no listener, so the button does nothing when clicked.
        if (onClick != null) b.onClick.AddListener(() => onClick());
        return go;
    }

    static GameObject Highlight(Transform t) => Img("Img_ButtonSelect", t, 0, 0, 10, 10, false);

    internal static Text Txt(string name, Transform parent, float x, float y, string text = "", float w = 400)
    {
        // Texts are always 80 px tall and never catch raycasts, so a label over a button never
        // takes its click.
        var go = Node(name, parent, x, y, w, 80);
        var t = go.AddComponent<Text>();
        t.raycastTarget = false;
        t.text = text;
        return t;
    }

    /// <summary>
    /// Only a field declared on the object's exact runtime type is found; if there is none,
    /// GetField returns null and the GetValue call throws NullReferenceException.
    /// </summary>
    internal static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, F).GetValue(o);

    /// <summary>
    /// Takes name and value pairs and searches the object's type and then each base type for every
    /// name, throwing MissingFieldException when none declares it.
    /// </summary>
    internal static void Set(object o, params object[] pairs)
    {
        for (int i = 0; i < pairs.Length; i += 2)
        {
            FieldInfo f = null;
            for (var t = o.GetType(); f == null && t != null; t = t.BaseType)
                f = t.GetField((string)pairs[i], F);
            if (f == null) throw new MissingFieldException(o.GetType().Name, (string)pairs[i]);
            var v = pairs[i + 1];
            // A GameObject given for a component field is replaced by its component of that field
            // type, which is null when the object lacks one.
            if (v is GameObject g && typeof(Component).IsAssignableFrom(f.FieldType)) v = g.GetComponent(f.FieldType);
            // A value whose type does not match the field makes SetValue throw ArgumentException.
            f.SetValue(o, v);
        }
    }
}

// Stands in for the slide menu's animation clip event: once "RightSlide" has played its 0.3 s, the
// clip calls SlideButton.AnimationPause, which holds the menu open until a key or shot lets it slide back.
public class SlideEvents : MonoBehaviour
{
    string last;
    float t;

    void Update()
    {
        string state = GetComponent<Animator>().CurrentState;
        // A new animator state resets the timer. On entering RightSlide the frame returns early,
        // so that frame's time is not counted.
        if (state != last) { last = state; t = 0; if (state == "RightSlide") return; }
        // The timer only runs while below 0.3 s, so AnimationPause fires once per entry into
        // RightSlide; at 1/60 s per frame that is about 18 frames after entry.
        if (last == "RightSlide" && t < 0.3f && (t += Time.deltaTime) >= 0.3f) GetComponent<SlideButton>().AnimationPause();
    }
}

// Stands in for the score label's enable-time clip: the label shows for a moment, then hides itself.
public class PopEvents : MonoBehaviour
{
    float t;

    /// <summary>
    /// Each enable restarts the timer, so a label shown again gets a full second.
    /// </summary>
    void OnEnable() => t = 0;

    /// <summary>
    /// One second after being enabled the label hides itself, which is 60 frames at the host's
    /// fixed 1/60 s step.
    /// </summary>
    void Update() { if ((t += Time.deltaTime) >= 1f) gameObject.SetActive(false); }
}
