/*
 * Exercises WaitForResp and server pushes against the test server. A request gets Bob's role info,
 * a typed chat push reaches ChatManager, and once the server is stopped a request that is run ends
 * with Disconnected and a lost-connection message.
 */
using System;
using SDO;
using Xunit;

public class NetTests
{
    [Fact]
    public void ARequestGetsItsReplyFromTheWorldFile()
    {
        TestGame.Start();
        var net = new WaitForResp<PDBGetRoleInfoReq, PDBGetRoleInfoResp>(new PDBGetRoleInfoReq { nRoleID = 10002 });
        TestGame.Run(net);

        Assert.Null(net.error);
        Assert.Equal("Bob", net.resp.stPublicInfo.Nick);
    }

    [Fact]
    public void ANotificationTypedOnTheServerConsoleReachesChatManager()
    {
        TestGame.Start();
        TestGame.Server.Push("CHSChatNoti {\"chatType\":0,\"content\":\"hello room\",\"srcRoleInfo\":{\"roleID\":10003,\"rolename\":\"Carol\"}}");

        Assert.True(TestGame.Pump(() => Array.Exists(ChatManager.instance.GetAllChats(), c => c.message == "hello room" && c.RoleName == "Carol")));
    }

    [Fact]
    public void WithTheServerStoppedARequestEndsWithAnErrorInsteadOfWaiting()
    {
        TestGame.Start();
        TestGame.Server.Stop();
        var lost = new WaitForResp<PDBGetRoleInfoReq, PDBGetRoleInfoResp>(new PDBGetRoleInfoReq { nRoleID = 10002 }, true);
        TestGame.Run(lost);
        TestGame.Wait(0.2f);

        Assert.Equal(RespErrorType.Disconnected, lost.error);
        Assert.Equal("The connection to the server was lost", TestGame.Message());
        // A request built while the server is stopped already reports NotConnected, without being
        // run.
        Assert.Equal(RespErrorType.NotConnected, new WaitForResp<PDBGetRoleInfoReq, PDBGetRoleInfoResp>(new PDBGetRoleInfoReq()).error);
    }
}
