/*
 * Pushes a room-entry notification and checks the leisure waiting room panel: its labels, rows,
 * teams and map button, plus kicks, exit, joystick movement, seating, the buff bar and asset
 * popups. EnterRoom starts the game, pushes room 7 with the given scene id and team flag, and
 * waits for the third row plus 0.1 s. Row builds a child path inside one player row.
 */
using UnityEngine;
using Xunit;

public class RoomTests
{
    /// <summary>
    /// Three players: 10001 is host with no state or team, 10002 has state 1 and team 1, and 10003
    /// has neither.
    /// </summary>
    const string Players = "[{\"generalInfo\":{\"nRoleID\":10001},\"player\":{\"RoleID\":10001,\"Nick\":\"Alice\",\"Level\":12},\"isHost\":true},"
        + "{\"generalInfo\":{\"nRoleID\":10002,\"playerRoomState\":1,\"team\":1},\"player\":{\"RoleID\":10002,\"Nick\":\"Bob\",\"Level\":8}},"
        + "{\"generalInfo\":{\"nRoleID\":10003},\"player\":{\"RoleID\":10003,\"Nick\":\"Carol\",\"Level\":15}}]";

    static void EnterRoom(int sceneId, bool hasTeam)
    {
        TestGame.Start();
        TestGame.Server.Push("RMSEnterRoomNoti {\"roomInfo\":{\"nRoomId\":7,\"nRoomName\":\"Tea time\",\"waitingRoomSceneId\":" + sceneId
            + ",\"HasTeam\":" + hasTeam.ToString().ToLower() + ",\"nRoomPlayers\":" + Players + "}}");
        Assert.True(TestGame.Pump(() => TestGame.Panel("LeisureWaitingRoomPanel/PlayerWrap/Row2") != null));
        TestGame.Wait(0.1f);
    }

    static string Row(int row, string child)
    {
        return "LeisureWaitingRoomPanel/PlayerWrap/Row" + row + "/" + child;
    }

    [Fact]
    public void APushedRoomOpensThePanelWithItsPlayers()
    {
        EnterRoom(502, false);
        Assert.Equal("Tea time", TestGame.Label("LeisureWaitingRoomPanel/RoomNameLabel"));
        // The room id is zero-padded to six digits, so 7 becomes "000007".
        Assert.Equal("000007", TestGame.Label("LeisureWaitingRoomPanel/RoomIndexLabel"));
        Assert.Equal("Lv.8", TestGame.Label(Row(1, "LevelLabel")));
        // The host, state 1 and no state show Host, Ready and Busy.
        Assert.Equal(new[] { "Host", "Ready", "Busy" }, new[] { TestGame.Label(Row(0, "StateLabel")), TestGame.Label(Row(1, "StateLabel")), TestGame.Label(Row(2, "StateLabel")) });
        // Row 0, the player's own host row, has no kick button while Bob's row has one, and a room
        // without teams shows no team background.
        Assert.Null(TestGame.Panel(Row(0, "KickPlayerBtn")));
        Assert.NotNull(TestGame.Panel(Row(1, "KickPlayerBtn")));
        Assert.Null(TestGame.Panel(Row(1, "teamBg")));
        // Three players fill rows 0 to 2 only. Scene 502 shows the map button, and LevelBtn stays
        // hidden until the player sits.
        Assert.Null(TestGame.Panel("LeisureWaitingRoomPanel/PlayerWrap/Row3"));
        Assert.NotNull(TestGame.Panel("LeisureWaitingRoomPanel/LittleMapBtn"));
        Assert.Null(TestGame.Panel("LeisureWaitingRoomPanel/Buttons/LevelBtn"));
    }

    [Fact]
    public void ATeamRoomShowsTeamsAndOtherScenesHaveNoMap()
    {
        EnterRoom(501, true);
        // Team 1 shows blue_bg and the host with no team shows red_bg, while scene 501 has no map
        // button.
        Assert.Equal("blue_bg", TestGame.Panel(Row(1, "teamBg")).GetComponent<UISprite>().spriteName);
        Assert.Equal("red_bg", TestGame.Panel(Row(0, "teamBg")).GetComponent<UISprite>().spriteName);
        Assert.Null(TestGame.Panel("LeisureWaitingRoomPanel/LittleMapBtn"));
    }

    [Fact]
    public void AKickAndTheExitReachTheServerAndUpdateThePanel()
    {
        EnterRoom(502, false);
        // Kicking Bob removes row 2, and Carol moves up to row 1.
        TestGame.Click(Row(1, "KickPlayerBtn"));
        Assert.True(TestGame.Pump(() => TestGame.Panel("LeisureWaitingRoomPanel/PlayerWrap/Row2") == null));
        Assert.Equal("Carol", TestGame.Label(Row(1, "NameLabel")));

        TestGame.Click("LeisureWaitingRoomPanel/CloseBtn");
        Assert.Null(TestGame.Panel("LeisureWaitingRoomPanel"));
        // Closing the panel also empties the stored room players, and a later exit request for
        // room 7 gets error code 1.
        Assert.Empty(WaitingRoomManager.instance.roomInfo.nRoomPlayers);

        var exit = new WaitForResp<SDO.RMSExitRoomReq, SDO.RMSExitRoomResp>(new SDO.RMSExitRoomReq { nRoomId = 7, nRoleID = 10001 });
        TestGame.Run(exit);
        Assert.Equal(1, exit.resp.nErrorCode);
    }

    [Fact]
    public void TheJoystickMovesTheRoleAndLeavingTheSeatHidesItsButtons()
    {
        EnterRoom(502, false);
        LeisureRoom3DProxy role = TestGame.Panel("LeisureWaitingRoomPanel").GetComponent<LeisureRoom3DProxy>();
        // A one-second drag of (10, 0) moves the role to an x between 2.5 and 3.5. Releasing stops
        // it, so x is unchanged a second later.
        UICamera.Notify(TestGame.Panel("LeisureWaitingRoomPanel/JoyStick"), "OnDrag", new Vector2(10, 0));
        TestGame.Wait(1);
        UICamera.Notify(TestGame.Panel("LeisureWaitingRoomPanel/JoyStick"), "OnPress", false);
        float x = role.MyRolePosition.x;
        TestGame.Wait(1);
        Assert.InRange(x, 2.5f, 3.5f);
        Assert.Equal(x, role.MyRolePosition.x);

        // Sitting down shows InvitationBtn, and LevelBtn leaves the seat and hides both buttons.
        role.MyPlayerOnSeat = true;
        TestGame.Panel("LeisureWaitingRoomPanel").GetComponent<LeisureWaitingRoomPanel>().SitDown(true);
        Assert.NotNull(TestGame.Panel("LeisureWaitingRoomPanel/Buttons/InvitationBtn"));
        TestGame.Click("LeisureWaitingRoomPanel/Buttons/LevelBtn");
        Assert.False(role.MyPlayerOnSeat);
        Assert.Null(TestGame.Panel("LeisureWaitingRoomPanel/Buttons/InvitationBtn"));
        Assert.Null(TestGame.Panel("LeisureWaitingRoomPanel/Buttons/LevelBtn"));
    }

    [Fact]
    public void TheBarFillsInAMinuteAndHoldsAndALeisureRewardRefillsItWithPopups()
    {
        EnterRoom(502, false);
        UISlider bar = TestGame.Panel("LeisureWaitingRoomPanel/BuffBar").GetComponent<UISlider>();
        // Each long frame is followed by a short one before the bar is read. The bar is near half
        // at 30 s and stays at 1 after 90 s.
        EngineLoop.Frame(30);
        EngineLoop.Frame(0.05f);
        Assert.InRange(bar.value, 0.45f, 0.55f);
        EngineLoop.Frame(60);
        EngineLoop.Frame(0.05f);
        Assert.Equal(1f, bar.value);

        // Source 1 brings no popup. Source 0, with coins going 100 to 120 and exp 50 to 80, shows
        // "coin+20" at once, resets the bar below 0.1 with an effect, and shows "exp+30" only
        // after a delay.
        TestGame.Server.Push("PDBUpdateRoleAssetNoti {\"source\":1,\"arrAssetType\":[0],\"arrOldAsset\":[1],\"arrNewAsset\":[9]}");
        TestGame.Wait(0.3f);
        Assert.Null(TestGame.Panel("LeisureWaitingRoomPanel/CoinLabel"));

        TestGame.Server.Push("PDBUpdateRoleAssetNoti {\"source\":0,\"arrAssetType\":[0,1],\"arrOldAsset\":[100,50],\"arrNewAsset\":[120,80]}");
        Assert.True(TestGame.Pump(() => TestGame.Panel("LeisureWaitingRoomPanel/CoinLabel") != null));
        Assert.Equal("coin+20", TestGame.Label("LeisureWaitingRoomPanel/CoinLabel"));
        Assert.NotNull(TestGame.Panel("LeisureWaitingRoomPanel/BuffBar/Effect"));
        Assert.Null(TestGame.Panel("LeisureWaitingRoomPanel/ExpLabel"));
        Assert.True(bar.value < 0.1f);
        TestGame.Wait(1.2f);
        Assert.Equal("exp+30", TestGame.Label("LeisureWaitingRoomPanel/ExpLabel"));
    }

    [Fact]
    public void TheBuffTooltipShowsAndHides()
    {
        EnterRoom(502, false);
        // The tooltip appears while OnTooltip is true and is removed when it is false.
        UICamera.Notify(TestGame.Panel("LeisureWaitingRoomPanel/BuffBar"), "OnTooltip", true);
        Assert.Equal("Stay in the room: every minute brings coins and exp", TestGame.Label("Tooltip"));
        UICamera.Notify(TestGame.Panel("LeisureWaitingRoomPanel/BuffBar"), "OnTooltip", false);
        Assert.Null(TestGame.Panel("Tooltip"));
    }
}
