// The online part of the scene: the lobby (lists, create room, password, room, kick, range, name,
// ranking, error, loading, popups), Page3_Online (round info, scoreboard, close-ups, emotes, results)
// and the matchmaking overlay, with the object names the code matches and the list-item prefabs.
using System;
using UnityEngine;
using UnityEngine.UI;
using static SceneBuilder;

public static class OnlineScene
{
    public static void Build(Game_Mgr mgr, string serverUrl)
    {
        // Lobby takes the server address only to build the notice popup's address; everything it
        // makes hangs under the OnlineLobbyUI object, so the lobby's panels and dialogs share that
        // object's place in the canvas order.
        Lobby(mgr.onlineLobbyUI, serverUrl);
        // Page3's centerObj was set by SceneBuilder.BuildPage3 to the Center object of Target0, so
        // this call has to come after Page3 is built; SceneBuilder.Build calls OnlineScene.Build
        // after BuildPage3 and after it has filled mgr.page3 and mgr.page3_online.
        Match(mgr.page3_online, mgr.page3.centerObj);
        // One overlay over Page3 while matchmaking; Game_Mgr and Page3 both show and hide it.
        var overlay = Img("MatchmakingOverlay", mgr.m_canvas.transform, 540, 1650, 1000, 160, false);
        // The status text is a child of the overlay, so hiding the overlay hides the text with it.
        var status = Txt("matchmakingStatusText", overlay.transform, 540, 1650, "", 900);
        // Placing the overlay right after Page3 draws it over Page3 but under every later canvas
        // child. The canvas children are made in the order Page2, Page1, Page5_Regist,
        // Page4_record, Page3, Page3_Online, OnlineLobbyUI, so Page3 sits at index 4 and the
        // overlay moves from the end of the list to index 5, below Page3_Online, the lobby, the
        // dialogs and the cursor.
        overlay.transform.SetSiblingIndex(mgr.page3.transform.GetSiblingIndex() + 1);
        overlay.SetActive(false);
        mgr.matchmakingOverlay = overlay;
        // Game_Mgr gets the overlay through its public field and Page3 through Set by field name,
        // so both hold the same object and either can show or hide it.
        Set(mgr.page3, "matchmakingOverlay", overlay, "matchmakingStatusText", status);
    }

    /// <summary>
    /// Builds the lobby panel and every lobby dialog. Positions are absolute canvas pixels on the
    /// 1080 x 1920 screen, with y counted up from the bottom, so y 1840 is the top strip and y 100
    /// is the bottom. Panel and Dialog start hidden; lobbyPanel is left active.
    /// </summary>
    static void Lobby(OnlineLobbyUI l, string serverUrl)
    {
        var t = l.transform;
        var lobby = Img("lobbyPanel", t, 540, 960, 1080, 1920, false);
        var p = lobby.transform;
        // The stack is 990 px tall with a 110 px step, so nine room rows fit inside it (see
        // OnlineStack for the row positions).
        var rooms = Stack("RoomList", p, 540, 1150, 900, 990, 110);
        // Set receives name and value pairs and throws MissingFieldException on any name that
        // OnlineLobbyUI and its base types lack, so each string here must match a field exactly.
        // The row prefab is built with no parent, so it is not part of the canvas, and its text
        // names are paired with x offsets from the row centre.
        Set(l, "lobbyPanel", lobby, "roomListContent", rooms, "roomListItemPrefab", Item("RoomListItem", 900, 100,
                "RoomNameText", -250, "HostNameText", 50, "PlayerCountText", 250, "RoomStatusText", 380),
            "playerNameText", Txt("playerNameText", p, 170, 1840, "", 300), "playerPointsText", Txt("playerPointsText", p, 470, 1840, "", 250),
            "playerStatsText", Txt("playerStatsText", p, 740, 1840, "", 300), "editNameButton", B("EditNameButton", p, 980, 1840, 160, 80),
            "connectionStatusText", Txt("connectionStatusText", p, 540, 1760, "", 400),
            "emptyRoomListText", Txt("emptyRoomListText", p, 540, 1500, "No rooms", 600), "roomPageText", Txt("roomPageText", p, 540, 560, "", 200),
            "roomPrevButton", B("RoomPrevButton", p, 200, 560, 200, 90), "roomNextButton", B("RoomNextButton", p, 880, 560, 200, 90),
            "refreshButton", B("RefreshButton", p, 180, 420, 300, 120), "createRoomButton", B("CreateRoomButton", p, 540, 420, 300, 120),
            "rankPageButton", B("RankPageButton", p, 900, 420, 300, 120), "matchmakingButton", B("MatchmakingButton", p, 540, 270, 500, 120),
            "matchmakingStatusText", Txt("matchmakingStatusText", p, 540, 170, "", 800), "backButton", B("BackButton", p, 150, 100, 240, 110));
        // Field looks only at fields declared on OnlineLobbyUI itself (the binding flags are
        // DeclaredOnly), so this read needs matchmakingStatusText to be declared there and not on
        // a base class.
        Field<Text>(l, "matchmakingStatusText").gameObject.SetActive(false);

        var create = Panel("createRoomPanel", t);
        var c = create.transform;
        // Passing typeof(Dropdown) makes B add a Dropdown instead of a Button. The caption text is
        // a child, so the chosen option shows on the control.
        var maxPlayers = B("MaxPlayersDropdown", c, 540, 1350, 300, 100, typeof(Dropdown)).GetComponent<Dropdown>();
        maxPlayers.captionText = Txt("Label", maxPlayers.transform, 540, 1350, "", 280);
        // The option index is two below the text it shows: index 0 is "2" and index 4 is "6".
        maxPlayers.AddOptions(new System.Collections.Generic.List<string> { "2", "3", "4", "5", "6" });
        Set(l, "createRoomPanel", create, "maxPlayersDropdown", maxPlayers, "confirmCreateButton", B("ConfirmCreateButton", c, 300, 1000, 360, 130),
            "cancelCreateButton", B("CancelCreateButton", c, 780, 1000, 360, 130));
        // Input sets two fields on the lobby, roomNameInputField and roomNameInputField_btn, at x
        // 540 with the default width of 800.
        Input(l, "roomNameInputField", "RoomNameInputField", c, 1550);
        Input(l, "passwordInputField", "PasswordInputField", c, 1150);

        var pw = Panel("passwordDialog", t);
        Set(l, "passwordDialog", pw, "passwordDialogTitle", Txt("passwordDialogTitle", pw.transform, 540, 1550, "", 800),
            "passwordConfirmButton", B("PasswordConfirmButton", pw.transform, 300, 1100, 360, 130),
            "passwordCancelButton", B("PasswordCancelButton", pw.transform, 780, 1100, 360, 130));
        // The dialog's input sits between the title at y 1550 and the buttons at y 1100.
        Input(l, "passwordDialogInputField", "PasswordDialogInputField", pw.transform, 1350);

        var room = Panel("roomPanel", t);
        var r = room.transform;
        // The password text is a child of this panel, so hiding the panel also hides the password.
        var pwPanel = Img("roomPasswordTextPanel", r, 540, 1770, 600, 70, false);
        // The ScrollRect is added to this node inside the Set call below; arguments run left to
        // right, so it exists by the time Set stores it.
        var log = Node("logChat", r, 540, 800, 1080, 370);
        var ready = B("ReadyButton", r, 200, 250, 300, 130);
        var range = B("RangeSelectButton", r, 540, 400, 300, 100);
        // chatInputFieldPos1 and chatInputFieldPos2 are 10 x 10 empty nodes that carry only a
        // position, at (420, 540) and (420, 980). The player rows use a 1000 px wide prefab
        // stacked 110 px apart in a 660 px tall list, so six rows fit.
        Set(l, "roomPanel", room, "roomNameText", Txt("roomNameText", r, 540, 1850, "", 800),
            "roomPasswordTextPanel", pwPanel, "roomPasswordText", Txt("roomPasswordText", pwPanel.transform, 540, 1770, "", 580),
            "roomInfoText", Txt("roomInfoText", r, 540, 1700, "", 900),
            "playerListContent", Stack("PlayerList", r, 540, 1320, 1000, 660, 110), "playerListItemPrefab", Item("PlayerListItem", 1000, 100,
                "PlayerNameText", -330, "PointsText", -120, "WinRateText", 60, "StatusText", 250),
            "readyButton", ready, "readyButtonText", Txt("readyButtonText", ready.transform, 200, 250, "", 280),
            "startButton", B("StartButton", r, 540, 250, 300, 130), "leaveRoomButton", B("LeaveRoomButton", r, 880, 250, 300, 130),
            "rangeSelectButton", range, "currentRangeText", Txt("currentRangeText", range.transform, 540, 400, "", 280),
            "logChat", log.transform, "logText", Txt("logText", log.transform, 540, 800, "", 1000),
            "chatInputFieldPos1", Node("chatInputFieldPos1", r, 420, 540, 10, 10).transform,
            "chatInputFieldPos2", Node("chatInputFieldPos2", r, 420, 980, 10, 10).transform,
            "chatSendButton", B("ChatSendButton", r, 900, 540, 240, 110), "chatScrollRect", log.AddComponent<ScrollRect>());
        // Txt always makes an 80 px tall box, so the log text is resized to 1000 x 360 to fill the
        // 370 px tall log area.
        Field<Text>(l, "logText").GetComponent<RectTransform>().sizeDelta = new Vector2(1000, 360);
        // Input places this field at x 420 because its field name is "chatInputField", which lines
        // it up with chatInputFieldPos1 at (420, 540); with a width of 700 it ends at x 770, just
        // left of the send button at x 900.
        Input(l, "chatInputField", "chatInputField", r, 540, 700);

        var kick = Dialog("kickConfirmDialog", t);
        Set(l, "kickConfirmDialog", kick, "kickConfirmText", Txt("kickConfirmText", kick.transform, 540, 1050, "", 760),
            "kickConfirmYesButton", B("KickConfirmYesButton", kick.transform, 350, 850, 300, 120),
            "kickConfirmNoButton", B("KickConfirmNoButton", kick.transform, 730, 850, 300, 120));
        var ranges = Dialog("rangeSelectionDialog", t);
        var g = ranges.transform;
        // The field names and the object names differ in case and wording, for example
        // rangeCloseButton is the object named RangeCancelButton; code that finds objects by name
        // sees the object names, and Set sees the field names.
        Set(l, "rangeSelectionDialog", ranges, "range10mButton", B("Range10MButton", g, 350, 1100, 300, 110),
            "range8mButton", B("Range8MButton", g, 730, 1100, 300, 110), "range5mButton", B("Range5MButton", g, 350, 960, 300, 110),
            "range3mButton", B("Range3MButton", g, 730, 960, 300, 110), "rangeCloseButton", B("RangeCancelButton", g, 540, 820, 300, 100));
        var name = Dialog("nameEditDialog", t);
        // Unlike the other lobby text boxes, this one is a standard Unity InputField, and its
        // textComponent has to be a child Text for typed text to appear.
        var nameInput = B("nameInput", name.transform, 540, 1080, 600, 100, typeof(InputField)).GetComponent<InputField>();
        nameInput.textComponent = Txt("Text", nameInput.transform, 540, 1080, "", 580);
        Set(l, "nameEditDialog", name, "nameInput", nameInput, "confirmNameButton", B("ConfirmNameButton", name.transform, 350, 850, 300, 120),
            "cancelNameButton", B("CancelNameButton", name.transform, 730, 850, 300, 120));

        var rank = Panel("rankingPanel", t);
        Set(l, "rankingPanel", rank, "rankingListContent", Stack("RankingList", rank.transform, 540, 1250, 1000, 1100, 100),
            "rankingListItemPrefab", Item("RankingListItem", 1000, 90, "RankText", -400, "NameText", -150, "PointsText", 120, "WinRateText", 350),
            "rankingEmptyText", Txt("rankingEmptyText", rank.transform, 540, 1500, "No ranking", 600),
            "rankingBackButton", B("RankingBackButton", rank.transform, 540, 250, 360, 130));
        var err = Dialog("errorDialog", t);
        Set(l, "errorDialog", err, "errorText", Txt("errorText", err.transform, 540, 1050, "", 760),
            "errorCloseButton", B("ErrorCloseButton", err.transform, 540, 850, 300, 120));
        var load = Panel("loadingOverlay", t);
        Set(l, "loadingOverlay", load, "loadingText", Txt("loadingText", load.transform, 540, 960, "", 800));

        // The popup component sits on a 10 x 10 node. Its 800 x 500 panel catches raycasts, so
        // clicks on the panel do not reach the lobby behind it.
        var msg = Node("messagePopup", t, 540, 960, 10, 10).AddComponent<MessagePopup>();
        var mp = Img("panel", msg.transform, 540, 960, 800, 500, true);
        var close = B("closeButton", mp.transform, 540, 820, 300, 110);
        Set(msg, "panel", mp, "titleText", Txt("titleText", mp.transform, 540, 1130, "", 760), "messageText", Txt("messageText", mp.transform, 540, 1000, "", 760),
            "closeButton", close.GetComponent<Button>(), "buttonText", Txt("buttonText", close.transform, 540, 820, "", 280));
        var notice = Node("noticePopup", t, 540, 960, 10, 10).AddComponent<NoticePopup>();
        var np = Img("panel", notice.transform, 540, 960, 900, 700, true);
        // Trailing slashes are removed before "/notice" is appended, so an address ending in
        // "/api/" gives ".../api/notice" and not ".../api//notice". A null serverUrl falls back to
        // a fixed default address.
        Set(notice, "panel", np, "titleText", Txt("titleText", np.transform, 540, 1200, "", 800), "messageText", Txt("messageText", np.transform, 540, 1000, "", 800),
            "noticeUrl", (serverUrl ?? "http://game-server.example").TrimEnd('/') + "/notice");
        // The highlight image is 10 x 10 at the screen origin with raycasts off, so it is never
        // hit.
        Set(l, "messagePopup", msg, "noticePopup", notice, "Img_ButtonSelect", Img("Img_ButtonSelect", t, 0, 0, 10, 10, false));
    }

    /// <summary>
    /// Builds the online match HUD with the same layout as Page3's. Here the Score_n texts are
    /// children of Img_Scoreboard0, so hiding that board also hides the scores, which Page3's
    /// layout does not do.
    /// </summary>
    static void Match(Page3_Online m, GameObject centre)
    {
        var t = m.transform;
        var board = Img("Img_Scoreboard0", t, 540, 130, 1080, 240, false);
        var scores = new Text[10];
        // Score_1..Score_10 sit at x = 60 + i * 106, from 60 up to 1014, inside the 1080 px board.
        for (int i = 0; i < 10; i++) scores[i] = Txt("Score_" + (i + 1), board.transform, 60 + i * 106, 170, "0", 100);
        var timer = Img("timerIMG", t, 540, 1880, 400, 60, false);
        var digits = new Text[5];
        // Timer_0..Timer_4 sit at x = 400 + i * 70 (400 to 680), inside the timer image, which
        // spans x 340..740.
        for (int i = 0; i < 5; i++) digits[i] = Txt("Timer_" + i, timer.transform, 400 + i * 70, 1880, "0", 60);
        m.timerIMG = timer;
        m.centerObj = centre;
        var status = Img("statusIndicatorPanel", t, 540, 1650, 500, 70, false);
        var sb = Img("playerScoreboardPanel", t, 540, 1480, 1080, 200, false);
        // The score and timer arrays are stored here and are not null, so SceneBuilder's filler
        // later leaves them alone instead of making new ones from its size table.
        Set(m, "txt0_score", scores, "Img_Scoreboard0", board, "Text_Timer", digits,
            "txt_shotcount", Txt("txt_shotcount", t, 180, 50, "", 300), "txt_totalscore", Txt("txt_totalscore", t, 540, 50, "", 300),
            "txt_score", Txt("txt_score", t, 900, 50, "", 300),
            "txt_roundInfo", Txt("txt_roundInfo", t, 200, 1800, "", 300), "txt_shotCountInfo", Txt("txt_shotCountInfo", t, 540, 1800, "", 200),
            "txt_roundTimer", Txt("txt_roundTimer", t, 880, 1800, "", 200), "roundTimerFill", Img("roundTimerFill", t, 540, 1740, 800, 20, false).GetComponent<Image>(),
            "statusIndicatorPanel", status, "txt_statusIndicator", Txt("txt_statusIndicator", status.transform, 560, 1650, "", 460),
            "indicator", Img("indicator", status.transform, 320, 1650, 40, 40, false).GetComponent<Image>(),
            "playerScoreboardPanel", sb, "playerScoreboardContent", Stack("playerScoreboardContent", sb.transform, 540, 1480, 1080, 200, 90),
            "playerScoreItemPrefab", ScoreItem("PlayerScoreItem", "ScoreGrid"),
            "Flash", Img("Flash", t, 540, 960, 1080, 1920, false));
        // The full-screen flash starts hidden; it has to be read back through Field because Set
        // only stores it.
        Field<GameObject>(m, "Flash").SetActive(false);
        // The four close-ups go to the corners of the middle area: the local player top left,
        // opponent1 top right, opponent2 bottom right, opponent3 bottom left. Each starts
        // inactive.
        Set(m, "closeupTarget_me", Closeup("closeupTarget_me", t, 150, 1250), "closeupTarget_opponent1", Closeup("closeupTarget_opponent1", t, 930, 1250),
            "closeupTarget_opponent2", Closeup("closeupTarget_opponent2", t, 930, 900), "closeupTarget_opponent3", Closeup("closeupTarget_opponent3", t, 150, 900));

        var brk = Img("roundBreakOverlay", t, 540, 960, 800, 300, false);
        var done = Img("shotCompleteOverlay", t, 540, 960, 800, 200, false);
        Set(m, "roundBreakOverlay", brk, "txt_roundBreakMessage", Txt("txt_roundBreakMessage", brk.transform, 540, 1000, "", 760),
            "txt_roundBreakCountdown", Txt("txt_roundBreakCountdown", brk.transform, 540, 900, "", 200),
            "shotCompleteOverlay", done, "txt_shotCompleteMessage", Txt("txt_shotCompleteMessage", done.transform, 540, 960, "", 760));

        var emotes = Node("emotePanel", t, 540, 330, 800, 120);
        var buttons = new Button[4];
        // The emote buttons are 180 px wide at x 240, 440, 640 and 840, inside the 800 px emote
        // panel centred at 540.
        for (int i = 0; i < 4; i++) buttons[i] = B("Emote_" + i, emotes.transform, 240 + i * 200, 330, 180, 110).GetComponent<Button>();
        // The toggle is a child of the page and not of the emote panel, so it stays visible when
        // the panel is hidden.
        var toggle = B("emoteToggleButton", t, 990, 330, 120, 110);
        var shown = Node("myEmoteDisplay", t, 150, 1050, 10, 10);
        var shownImage = Img("emoteImage", shown.transform, 150, 1050, 120, 120, false).GetComponent<Image>();
        var display = shown.AddComponent<EmoteDisplay>();
        // The display gets its own image and the four sprites Emote0..Emote3.
        Set(display, "emoteImage", shownImage, "emoteSprites", Sprites("Emote"));
        Set(m, "emotePanel", emotes, "emoteButtons", buttons, "emoteToggleButton", toggle.GetComponent<Button>(),
            "emoteToggleIcon", Img("emoteToggleIcon", toggle.transform, 990, 330, 60, 60, false).GetComponent<Image>(),
            "arrowUpSprite", Asset<Sprite>("arrowUp"), "arrowDownSprite", Asset<Sprite>("arrowDown"),
            "emoteFocusIndicator", Img("emoteFocusIndicator", t, 0, 0, 10, 10, false), "myEmoteDisplay", display);

        // The result panel is full screen and catches raycasts, so while it is shown the HUD under
        // it cannot be clicked.
        var res = Panel("resultPanel", t);
        var rp = res.transform;
        // Page3_Online gets its own Img_ButtonSelect, separate from the lobby's.
        Set(m, "resultPanel", res, "txt_resultTitle", Txt("txt_resultTitle", rp, 540, 1720, "", 800),
            "leaderboardContent", Stack("leaderboardContent", rp, 540, 1300, 1000, 600, 120),
            "leaderboardItemPrefab", ScoreItem("LeaderboardItem", "ScorePanel"),
            "txt_pointChange", Txt("txt_pointChange", rp, 540, 900, "", 800), "txt_earlyEndMessage", Txt("txt_earlyEndMessage", rp, 540, 820, "", 800),
            "txt_countdown", Txt("txt_countdown", rp, 540, 720, "", 800),
            "btn_returnToRoom", B("Btn_ReturnToRoom", rp, 300, 450, 380, 140).GetComponent<Button>(),
            "btn_leaveToLobby", B("Btn_LeaveToLobby", rp, 780, 450, 380, 140).GetComponent<Button>(),
            "Img_ButtonSelect", Img("Img_ButtonSelect", t, 0, 0, 10, 10, false));
    }

    // ---- prefabs ----

    // A list row: a background, the named texts at x offsets, the icons and buttons the lobby looks up.
    static GameObject Item(string name, float w, float h, params object[] texts)
    {
        var go = Img(name, null, 0, 0, w, h, false);
        // The texts arrive as name and offset pairs. Each offset is a boxed int, so it is unboxed
        // as int before becoming a float: a float literal there throws InvalidCastException, and
        // an odd count throws IndexOutOfRangeException. The row is built at the origin, so an
        // offset such as RoomNameText -250 is a distance from the row centre.
        for (int i = 0; i < texts.Length; i += 2) Txt((string)texts[i], go.transform, (float)(int)texts[i + 1], 0, "", 200);
        if (name == "RoomListItem")
        {
            // The join button covers the whole row. As the first sibling it is drawn and hit under
            // the texts and icons, and since those texts and non-raycast images do not catch hits,
            // a click anywhere on the row reaches it.
            B("JoinButton", go.transform, 0, 0, w, h).transform.SetAsFirstSibling();
            // For the 900 px room row the lock icon sits at -w/2 + 30 = -420, just inside the left
            // edge.
            Img("LockIcon", go.transform, -w / 2 + 30, 0, 40, 40, false);
        }
        if (name == "PlayerListItem")
        {
            Img("HostIcon", go.transform, -w / 2 + 30, 0, 40, 40, false);
            // For the 1000 px player row the host icon sits at -470, the ready icon at 330 and the
            // kick button at 430; the kick button spans 370..490, inside the half-width of 500.
            Img("ReadyIcon", go.transform, w / 2 - 170, 0, 40, 40, false);
            B("KickButton", go.transform, w / 2 - 70, 0, 120, 80);
        }
        return Engine.MarkAsPrefab(go);
    }

    // A scoreboard row (NameText, ScoreText, ScoreGrid) or a leaderboard row (also RankText, PointText,
    // ScorePanel): 10 shot scores, each with a highlight child.
    static GameObject ScoreItem(string name, string grid)
    {
        var go = Img(name, null, 0, 0, 1060, 80, false);
        // The grid name picks the variant: "ScorePanel" adds RankText and PointText for the
        // leaderboard, and any other name gives the plain scoreboard row.
        if (grid == "ScorePanel") Txt("RankText", go.transform, -470, 0, "", 80);
        Txt("NameText", go.transform, -330, 0, "", 220);
        Txt("ScoreText", go.transform, -170, 0, "", 100);
        if (grid == "ScorePanel") Txt("PointText", go.transform, 460, 0, "", 120);
        var g = Node(grid, go.transform, 150, 0, 600, 80);
        // Positions are absolute, so the Shot_n x values (-120 + i * 56, from -120 to 384) are
        // measured from the row centre, not from the grid node at x 150. Each shot text gets a
        // Highlight image at the same spot, hidden until the match code turns it on.
        for (int i = 0; i < 10; i++) Img("Highlight", Txt("Shot_" + (i + 1), g.transform, -120 + i * 56, 0, "", 54).transform, -120 + i * 56, 0, 54, 54, false).SetActive(false);
        return Engine.MarkAsPrefab(go);
    }

    /// <summary>
    /// A 260 px close-up with the nickname, score texts, indicator and emote display. Its mask
    /// stays active and the whole object starts hidden, unlike SceneBuilder's close-up, which keeps
    /// the object active and hides the mask.
    /// </summary>
    static CloseupTarget Closeup(string name, Transform parent, float x, float y)
    {
        const float size = 260;
        var go = Node(name, parent, x, y, size, size);
        var mask = Img("Mask", go.transform, x, y, size, size, false);
        var bullets = Node("BulletParent", mask.transform, x, y, size, size);
        // The bottom bar sits 25 px below the square, at y - 155; for the local player at y 1250
        // that is 1095, and the two score texts sit on it at x - 60 and x + 60.
        var bg = Img("BottomBg", go.transform, x, y - size / 2 - 25, size, 50, false);
        var cu = go.AddComponent<CloseupTarget>();
        cu.mask = mask; cu.bulletParents = bullets; cu.BottomBg = bg.GetComponent<Image>();
        // The indicator sits 20 px in from the top-left corner; for the local player at (150,
        // 1250) it lands at (40, 1360).
        cu.indicator = Img("indicator", go.transform, x - size / 2 + 20, y + size / 2 - 20, 30, 30, false);
        cu.playerNickText = Txt("playerNickText", go.transform, x, y + size / 2 + 20, "", size);
        cu.curScoreText = Txt("curScoreText", go.transform, x - 60, y - size / 2 - 25, "", 120);
        cu.totalScoreText = Txt("totalScoreText", go.transform, x + 60, y - size / 2 - 25, "", 120);
        var shown = Node("emoteDisplay", go.transform, x, y, 10, 10);
        Img("emoteImage", shown.transform, x, y, 120, 120, false);
        cu.emoteDisplay = shown.AddComponent<EmoteDisplay>();
        // The emoteDisplay node itself has no Image, so GetComponentInChildren returns its
        // emoteImage child. The true argument also finds it while the close-up is inactive.
        Set(cu.emoteDisplay, "emoteImage", shown.GetComponentInChildren<Image>(true), "emoteSprites", Sprites("Emote"));
        go.SetActive(false);
        return cu;
    }

    static Sprite[] Sprites(string name)
    {
        var s = new Sprite[4];
        // The sprites are new named objects from Asset and are not loaded from files; the names
        // run name0..name3.
        for (int i = 0; i < 4; i++) s[i] = Asset<Sprite>(name + i);
        return s;
    }

    // ---- small builders ----

    // The lobby's own on-screen text boxes: OnlineInputField + CustomInputField on a Button, the text a child.
    static void Input(OnlineLobbyUI l, string field, string name, Transform parent, float y, float w = 800)
    {
        // The x position is chosen by field name: only the chat field goes to 420, to leave room
        // for the send button; every other field is centred at 540.
        float x = field == "chatInputField" ? 420 : 540;
        var go = B(name, parent, x, y, w, 110);
        var custom = go.AddComponent<CustomInputField>();
        // The text child is 20 px narrower than the box, leaving a 10 px margin on each side.
        Set(custom, "textComponent", Txt("Text", go.transform, x, y, "", w - 20));
        var input = go.AddComponent<OnlineInputField>();
        input.customInputField = custom;
        // OnlineLobbyUI must have both a field with this name and one with the same name plus
        // "_btn", or Set throws MissingFieldException.
        Set(l, field, input, field + "_btn", go.GetComponent<Button>());
    }

    static RectTransform Stack(string name, Transform parent, float x, float y, float w, float h, float step)
    {
        var go = Node(name, parent, x, y, w, h);
        // The step value is read on every LateUpdate, so it can be changed after the stack is
        // built.
        go.AddComponent<OnlineStack>().step = step;
        return go.GetComponent<RectTransform>();
    }

    static GameObject Panel(string name, Transform parent)
    {
        // Full-screen panels catch raycasts, so they block clicks on everything drawn under them
        // while shown.
        var go = Img(name, parent, 540, 960, 1080, 1920, true);
        go.SetActive(false);
        return go;
    }

    static GameObject Dialog(string name, Transform parent)
    {
        var go = Img(name, parent, 540, 960, 860, 600, true);
        go.SetActive(false);
        return go;
    }

    static GameObject B(string name, Transform parent, float x, float y, float w, float h, Type kind = null)
    {
        var go = Img(name, parent, x, y, w, h, true);
        // A null kind gives a Button; Lobby passes Dropdown or InputField to get those components
        // on the same raycast image instead.
        go.AddComponent(kind ?? typeof(Button));
        return go;
    }
}

// Stands in for a VerticalLayoutGroup: lays the active children out top-down from the top of its rect.
public class OnlineStack : MonoBehaviour
{
    /// <summary>
    /// The default of 100 only applies when a stack is not made through OnlineScene.Stack, which
    /// always sets the step.
    /// </summary>
    public float step = 100;

    /// <summary>
    /// LateUpdate runs after every Update in the frame, so rows added or shown during Update are
    /// placed before that frame is drawn.
    /// </summary>
    void LateUpdate()
    {
        var rt = GetComponent<RectTransform>();
        // The first row's centre is half a step below the top edge. For RoomList (centre y 1150,
        // height 990, step 110) the top is 1645, so rows fall at 1590, 1480 and so on down to the
        // ninth at 710, whose bottom edge at 655 is the list's bottom edge.
        float y = rt.position.y + rt.sizeDelta.y / 2 - step / 2;
        for (int i = 0; i < transform.childCount; i++)
        {
            var c = transform.GetChild(i);
            // Inactive rows are skipped and take no slot, so hiding a row closes the gap. Only the
            // row's own active flag is checked.
            if (!c.gameObject.activeSelf) continue;
            // Each row is centred on the stack's x and placed at z 0; whatever x the row had
            // before is overwritten.
            c.position = new Vector3(rt.position.x, y, 0);
            y -= step;
        }
    }
}
