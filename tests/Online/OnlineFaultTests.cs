using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Online;

/// <summary>Online faults once mended: a tie's result title, a refused start, and the edited name used at the next login.</summary>
public class OnlineFaultTests : IClassFixture<NodeServer>, IDisposable
{
    readonly NodeServer server;
    public OnlineFaultTests(NodeServer server) { this.server = server; }
    public void Dispose() => End();

    static Define.GAMESTATE State => Define.eNowGameState;

    [Fact]
    public void Tie_NobodyFiresInEitherRound_HostListedFirstSeesDraw_ThenARefusedStartLeavesTheRoomKeypadWorking()
    {
        Start(server.Url, "J-TIE");
        ToLobby();
        Shot("CreateRoomButton");
        Shot("RoomNameInputField");
        Type("TIE");
        Shot("ConfirmCreateButton");
        Assert.True(Until(() => Shown("roomPanel"), 5));
        using var raw = new Raw(server.Url, "R-TIE");
        var room = raw.Emit("get_room_list")["rooms"].First(r => (string)r["name"] == "TIE");
        Assert.True((bool)raw.Emit("join_room", new { roomId = (string)room["id"] })["success"]);
        raw.Emit("set_ready", new { isReady = true });
        Assert.True(Until(() => OnlineGameManager.Instance.CurrentRoom.playerCount == 2 && OnlineGameManager.Instance.AreAllPlayersReady(), 5));
        Shot("StartButton");
        Assert.True(Until(() => State == Define.GAMESTATE.GAMESTATE_PAGE3_ONLINE, 5));
        raw.Emit("client_ready_to_play");
        Assert.True(Until(() => raw.Got("round_break"), 15));
        raw.Emit("client_round_ready");
        Assert.True(Until(() => Shown("resultPanel"), 15));
        // isTie is read from the game_over the server sent to the raw client, and the host's
        // result title must then be the localized draw text.
        Assert.True((bool)raw.Last("game_over")["isTie"]);
        Assert.Equal(Loc.Get("game.draw"), Text("txt_resultTitle"));

        // Back in the room, the other player ready but still on the results: the server refuses the start, and the
        // room's keypad works again once the message shows.
        Shot("Btn_ReturnToRoom");
        Assert.True(Until(() => Shown("roomPanel"), 5));
        raw.Emit("set_ready", new { isReady = true });
        Assert.True(Until(() => OnlineGameManager.Instance.AreAllPlayersReady(), 5));
        Shot("StartButton");
        // Settle waits until every emit of the host has its ack, so the server's refusal has been
        // handled before the state and the keypad are checked.
        Settle();
        Assert.Equal(Define.GAMESTATE.GAMESTATE_ONLINE_LOBBY, State);
        // Three ups and a select reach the kick control of the other player's row, so a kick
        // confirmation naming the raw player shows that the room's keypad answers again.
        Pad("U", "U", "U", "S");
        Assert.Contains((string)raw.Player["name"], Text("kickConfirmText"));
    }

    [Fact]
    public void EditedName_IsTheNameOfTheNextLogin_OnAServerWithoutTheProfile()
    {
        using var fresh = new NodeServer();
        Start(server.Url, "J-NAME");
        ToLobby();
        Shot("EditNameButton");
        Engine.TypeText("BOB");
        Frames(2);
        Shot("ConfirmNameButton");
        Assert.True(Until(() => Text("playerNameText") == "BOB", 5));
        Shot("BackButton");
        Assert.True(Until(() => State == Define.GAMESTATE.GAMESTATE_PAGE1 && !SocketIOManager.Instance.IsConnected, 5));
        typeof(SocketIOManager).GetField("serverUrl", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(SocketIOManager.Instance, fresh.Url);
        Shot("Btn_Select_Online");
        Assert.True(Until(() => State == Define.GAMESTATE.GAMESTATE_ONLINE_LOBBY && SocketIOManager.Instance.CurrentPlayer != null, 10));
        Settle();
        Assert.Equal("BOB", SocketIOManager.Instance.CurrentPlayer.name);
        Assert.Equal("BOB", Text("playerNameText"));
    }
}
