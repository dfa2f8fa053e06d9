using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static Online;

/// <summary>Jobs 14-18 through the host's scene against the server stand-in; a raw client is the other player.</summary>
public class OnlineJobTests : IClassFixture<NodeServer>, IDisposable
{
    readonly NodeServer server;
    public OnlineJobTests(NodeServer server) { this.server = server; }
    public void Dispose() => End();

    static Define.GAMESTATE State => Define.eNowGameState;

    // Rooms of earlier tests leave the list once their players' grace (2 s) is over; a shot on a row must not race that.
    static void WaitOutEarlierRooms() => System.Threading.Thread.Sleep(2200);

    // A shot on the join button of the listed room whose name text matches.
    static void ShotJoin(Func<string, bool> roomText)
    {
        // Takes the first active room-name text the predicate accepts and finds JoinButton as a
        // sibling under the same parent; First throws if no such row is listed yet.
        var item = Engine.AllObjects.First(g => g.activeInHierarchy && g.name == "RoomNameText" && roomText(g.GetComponent<UnityEngine.UI.Text>().text));
        var join = item.transform.parent.Find("JoinButton").position;
        Shot(join.x, join.y);
    }

    [Fact]
    public void Connect_LogsIn_LobbyShowsNoticeNameAndPoints()
    {
        Start(server.Url, "J-CONNECT");
        Shot("Btn_Online");
        // ToLobby is not used here because it would close the notice, and this test has to read
        // the notice's message first.
        Assert.True(Until(() => State == Define.GAMESTATE.GAMESTATE_ONLINE_LOBBY && Shown("noticePopup/panel"), 10));
        Assert.Equal("Welcome to online play.", Text("noticePopup/panel/messageText"));
        Assert.StartsWith("Player", Text("playerNameText"));
        Assert.Equal("1000RP", Text("playerPointsText"));
        Assert.True(SocketIOManager.Instance.IsConnected);
        // A touch near the bottom of the screen closes the notice, the same touch ToLobby uses.
        Shot(540, 1900);
        Assert.False(Shown("noticePopup/panel"));
    }

    [Fact]
    public void CreateRoom_TypedOnKeyboard_ListedForOthers_HostKicksWithConfirmation()
    {
        Start(server.Url, "J-CREATE");
        ToLobby();
        Shot("CreateRoomButton");
        Shot("RoomNameInputField");
        Type("ALPHA");
        Shot("MaxPlayersDropdown");
        // In the opened dropdown, one up and a select pick the entry that the raw client later
        // reads as maxPlayers 3.
        Pad("U", "S");
        Shot("PasswordInputField");
        Type("42");
        Shot("ConfirmCreateButton");
        Assert.True(Until(() => Shown("roomPanel"), 5));

        using var raw = new Raw(server.Url, "R-CREATE");
        var room = raw.Emit("get_room_list")["rooms"].First(r => (string)r["name"] == "ALPHA");
        Assert.Equal(3, (int)room["maxPlayers"]);
        Assert.True((bool)room["hasPassword"]);
        // A wrong password has to fail before the right one succeeds, which shows that the room
        // really checks the typed password.
        Assert.False((bool)raw.Emit("join_room", new { roomId = (string)room["id"], password = "1" })["success"]);
        Assert.True((bool)raw.Emit("join_room", new { roomId = (string)room["id"], password = "42" })["success"]);
        Assert.True(Until(() => Texts("PlayerNameText").Length == 2, 5));

        // Three ups and a select land on the kick control of the second row; the confirmation must
        // name the raw player before the second select confirms the kick.
        Pad("U", "U", "U", "S");
        Assert.Contains((string)raw.Player["name"], Text("kickConfirmText"));
        Pad("S");
        // Both are required: the raw client must receive kicked_from_room, and the host's player
        // rows must drop back to one.
        Assert.True(Until(() => raw.Got("kicked_from_room") && Texts("PlayerNameText").Length == 1, 5));
    }

    [Fact]
    public void Join_ThroughPasswordDialog_ChatGoesBothWays()
    {
        WaitOutEarlierRooms();
        using var raw = new Raw(server.Url, "R-JOIN");
        // The raw client owns a room with a password, so the host's join has to go through the
        // password dialog.
        raw.Emit("create_room", new { roomName = "BRAVO", maxPlayers = 2, password = "7" });
        Start(server.Url, "J-JOIN");
        ToLobby();
        ShotJoin(t => t.StartsWith("BRAVO"));
        Assert.True(Shown("passwordDialog"));
        Shot("PasswordDialogInputField");
        Type("7");
        Shot("PasswordConfirmButton");
        Assert.True(Until(() => Shown("roomPanel") && Texts("PlayerNameText").Length == 2, 5));

        Shot("chatInputField");
        Type("HI");
        // The null-conditional keeps the condition false until some chat message has arrived at
        // the raw client.
        Assert.True(Until(() => (string)raw.Last("chat_message_received")?["message"] == "HI", 5));
        raw.Emit("send_chat_message", new { message = "YO" });
        // The raw client's line in the host's chat log ends with its message after a colon.
        Assert.True(Until(() => Text("logText").Contains(": YO"), 5));
    }

    [Fact]
    public void EditName_TypedOnTheMachineKeyboard_ReplacesTheName_LobbyAndOtherPlayersSeeIt()
    {
        WaitOutEarlierRooms();
        using var raw = new Raw(server.Url, "R-NAME");
        raw.Emit("create_room", new { roomName = "ECHO", maxPlayers = 2 });
        Start(server.Url, "J-NAME-EDIT");
        ToLobby();
        Shot("EditNameButton");
        // Engine.TypeText feeds the characters, space included, as machine keyboard input; the two
        // frames let the field take them before the confirm touch.
        Engine.TypeText("Ace Kim");
        Frames(2);
        Shot("ConfirmNameButton");
        Assert.True(Until(() => Text("playerNameText") == "Ace Kim", 5));
        Pad("U");                                                          // the lobby has the keypad again: Matchmaking -> Refresh
        // The lobby UI's private selection frame is read by reflection; being within 20 units of
        // RefreshButton shows that a single up moved the focus there.
        var frame = Field<GameObject>(Game_Mgr.Instance.onlineLobbyUI, "Img_ButtonSelect");
        Assert.True(Vector3.Distance(frame.transform.position, Find("RefreshButton").transform.position) < 20);
        ShotJoin(t => t == "ECHO");
        Assert.True(Until(() => raw.Got("player_joined"), 5));
        // player_joined comes from the server, so the name it carries shows that the server itself
        // took the edit.
        Assert.Equal("Ace Kim", (string)raw.Last("player_joined")["player"]["name"]);
    }

    [Fact]
    public void EditName_DeletedToEmpty_ShowsTheEnterNameError_AndSendsNothing()
    {
        Start(server.Url, "J-NAME-EMPTY");
        ToLobby();
        string name = Text("playerNameText");
        int sent = 0;
        // update_name sends are counted through their log lines; the handler is removed in finally
        // so that a failing step cannot leave it counting in later tests.
        Action<LogType, string> count = (t, m) => { if (m.Contains("update_name")) sent++; };
        UnityEngine.Debug.Logged += count;
        try
        {
            Shot("EditNameButton");
            // A backspace on the dialog's field, then two frames so the field takes it before the
            // confirm touch.
            Engine.PressKey(KeyCode.Backspace);
            Frames(2);
            Shot("ConfirmNameButton");
            // Thirty frames leave time for an update_name send, so a count still at zero
            // afterwards means nothing was sent.
            Frames(30);
        }
        finally { UnityEngine.Debug.Logged -= count; }
        Assert.Equal(Loc.Get("lobby.enter_name"), Text("errorText"));
        Assert.Equal(0, sent);
        // The lobby still shows the name from before the dialog was opened.
        Assert.Equal(name, Text("playerNameText"));
        Pad("S");                                                          // closes the error: the keypad is the name dialog's again
        Pad("R", "S");                                                     // Cancel
        Assert.False(Shown("nameEditDialog"));
        Assert.True(Shown("RefreshButton"));
    }

    // The host joins the raw client's room, gets ready; the raw client starts; both are ready to play.
    static void IntoMatch(Raw raw, string url, string machine, string roomName)
    {
        WaitOutEarlierRooms();
        // The raw client's room has two places, so the host's join fills it.
        raw.Emit("create_room", new { roomName, maxPlayers = 2 });
        Start(url, machine);
        ToLobby();
        ShotJoin(t => t == roomName);
        Assert.True(Until(() => Shown("roomPanel"), 5));
        // The host only readies; the raw client owns the room and starts the game, but only after
        // it has seen the ready change.
        Shot("ReadyButton");
        Assert.True(Until(() => raw.Got("player_ready_changed"), 5));
        Assert.True((bool)raw.Emit("start_game")["success"]);
        Assert.True(Until(() => State == Define.GAMESTATE.GAMESTATE_PAGE3_ONLINE, 5));
        raw.Emit("client_ready_to_play");
        Assert.True(Until(() => OnlineGameManager.Instance.CanShoot, 20));
    }

    [Fact]
    public void Match_ShotsScoredSubmittedAndShownOnTheOtherSide_RoundsEnd_ResultsThenBackToRoom_Ranking()
    {
        using var raw = new Raw(server.Url, "R-MATCH");
        IntoMatch(raw, server.Url, "J-MATCH", "CHARLIE");
        // Kept so the test can check later that returning from the results lands in this same
        // room.
        var roomId = OnlineGameManager.Instance.CurrentRoom.id;
        var c = SceneBuilder.TargetCentre;
        // The centre touch is expected to score 10.9 and the touch two and a half rings out to
        // score 9, for a total of 19.9.
        Shot(c.x, c.y);
        Shot(c.x, c.y + SceneBuilder.RingPx * 2.5f); // ring 9
        Assert.True(Until(() => raw.Count("shot_fired") == 2, 5));
        var mine = raw.Last("shot_fired");
        Assert.Equal(new[] { 10.9f, 9f }, mine["roundScores"].Select(s => (float)s));
        Assert.Equal(19.9f, (float)mine["totalScore"], 1);
        Assert.Equal("19.9", Text("txt_totalscore"));
        // The raw client's own shot: the host must show 8.5 in a score row and place exactly one
        // bullet on the opponent's close-up target.
        raw.Emit("submit_shot", new { score = 8.5, bulletLocalX = 10, bulletLocalY = 90 });
        Assert.True(Until(() => Texts("ScoreText").Contains("8.5"), 5));
        Assert.Single(Find("closeupTarget_opponent1").GetComponentsInChildren<Transform>(), t => t.name == "targetBullet(Clone)");

        // No further shots are fired; the 4 s round runs out into the break, and the overlay shows
        // once the host has handled it.
        Assert.True(Until(() => raw.Got("round_break"), 10));
        Assert.True(Until(() => Shown("roundBreakOverlay"), 5));
        raw.Emit("client_round_ready");
        // A second round_started at the raw client, after its client_round_ready, marks the start
        // of the next round; the overlay must be gone by then.
        Assert.True(Until(() => raw.Count("round_started") == 2 && OnlineGameManager.Instance.CanShoot, 10));
        Assert.False(Shown("roundBreakOverlay"));
        Assert.True(Until(() => Shown("resultPanel"), 20));
        // The host's 19.9 beats the raw client's 8.5, so the host sees victory and the rows read
        // 1st, then 2nd.
        Assert.Equal(Loc.Get("game.victory"), Text("txt_resultTitle"));
        Assert.Equal(new[] { "1st", "2nd" }, Texts("RankText"));
        Shot("Btn_ReturnToRoom");
        Assert.True(Until(() => State == Define.GAMESTATE.GAMESTATE_ONLINE_LOBBY && Shown("roomPanel"), 5));
        Assert.Equal(roomId, OnlineGameManager.Instance.CurrentRoom.id);
        Shot("LeaveRoomButton");
        Assert.True(Until(() => Shown("RankPageButton"), 5));
        Shot("RankPageButton");
        // After leaving the room, the ranking page must list both players' names, whatever other
        // players earlier tests have left on it.
        var names = new[] { SocketIOManager.Instance.CurrentPlayer.name, (string)raw.Player["name"] };
        Assert.True(Until(() => Texts("NameText").Intersect(names).Count() == 2, 5));
    }

    [Fact]
    public void Match_ConnectionDropsMidRound_ReconnectsAndRejoinsTheGame()
    {
        using var raw = new Raw(server.Url, "R-REJOIN");
        using var cut = new Cuttable(server.Port);
        // The host connects through the relay, so Cut drops only the host's connection while the
        // raw client stays connected to the server directly.
        IntoMatch(raw, cut.Url, "J-REJOIN", "DELTA");
        var c = SceneBuilder.TargetCentre;
        Shot(c.x, c.y);
        Assert.True(Until(() => raw.Count("shot_fired") == 1, 5));
        cut.Cut();
        // player_reconnected at the raw client, together with CanShoot turning true again, shows
        // that the host rejoined the running game.
        Assert.True(Until(() => raw.Got("player_reconnected") && OnlineGameManager.Instance.CanShoot, 10));
        // The shot count survives the drop, so the next shot is number 2 and the total reaches
        // 19.9 as in the other match.
        Assert.Equal(1, OnlineGameManager.Instance.MyShotCount);
        Shot(c.x, c.y + SceneBuilder.RingPx * 2.5f);
        Assert.True(Until(() => raw.Count("shot_fired") == 2, 5));
        Assert.Equal((2, 19.9f), ((int)raw.Last("shot_fired")["shotNumber"], (float)raw.Last("shot_fired")["totalScore"]));
    }

    [Fact]
    public void Matchmaking_WaitingHostPractisesUnderTheOverlay_ThenIsPairedIntoARoom()
    {
        Start(server.Url, "J-MM");
        ToLobby();
        Shot("MatchmakingButton");
        Assert.True(Until(() => State == Define.GAMESTATE.GAMESTATE_MATCHMAKING_PLAY, 5));
        Assert.True(Shown("MatchmakingOverlay"));
        // Six hundred frames are 10 s of game time spent waiting in matchmaking; the host can
        // still shoot for practice under the overlay.
        Frames(600);
        var c = SceneBuilder.TargetCentre;
        Shot(c.x, c.y);
        Assert.Equal("1", Text("txt_shotcount"));

        using var raw = new Raw(server.Url, "R-MM");
        // A second player entering matchmaking pairs the two into a room, which shows as two
        // player rows back in the lobby.
        Assert.True((bool)raw.Emit("start_matchmaking")["success"]);
        Assert.True(Until(() => State == Define.GAMESTATE.GAMESTATE_ONLINE_LOBBY && Texts("PlayerNameText").Length == 2, 10));
        Assert.True(raw.Got("matchmaking_found"));
        Assert.False(Shown("MatchmakingOverlay"));
    }

    [Fact]
    public void ServerStopped_ShowsTheConnectionErrorDialog_ConfirmGoesToTheTargetMenu()
    {
        using var own = new NodeServer();
        Start(own.Url, "J-STOP");
        ToLobby();
        own.Shutdown();
        // The 10 s limit allows for the shutdown notice and the process exiting after it.
        Assert.True(Until(() => ConnectionErrorDialog.Instance.IsActive, 10));
        Assert.Equal(Loc.Get("error.ServerInMaintenance"), Text("ConnectionErrorDialog/panel/messageText"));
        Shot("confirmButton");
        Assert.True(Until(() => State == Define.GAMESTATE.GAMESTATE_PAGE1 && !ConnectionErrorDialog.Instance.IsActive, 5));
    }

    [Fact]
    public void SecondLoginOfTheSameMachine_LogsTheFirstOut()
    {
        Start(server.Url, "J-DUP");
        ToLobby();
        // This login uses the same machine id as the host's Start, so the server sees a second
        // login from that machine.
        using var raw = new Raw(server.Url, "J-DUP");
        Assert.True(Until(() => ConnectionErrorDialog.Instance.IsActive && State == Define.GAMESTATE.GAMESTATE_PAGE1, 5));
        Assert.Equal(Loc.Get("error.DuplicateConnect"), Text("ConnectionErrorDialog/panel/messageText"));
        Assert.False(SocketIOManager.Instance.IsConnected);
    }
}
