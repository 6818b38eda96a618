/*
 * Runs the full start through the Launcher against the loopback server and checks the state it
 * leaves behind. That state is the role, items, friends, blacklist, lobby state, mails and private
 * chats, or a refusal that stops the start.
 */
using Xunit;

public class StartTests
{
    [Fact]
    public void LauncherLogsInLoadsChatAndMailAndOpensTheSideMenu()
    {
        TestGame.Start();

        Assert.NotNull(TestGame.Panel("LeftMenuPanel"));
        Assert.Equal(10001, RoleManager.instance.RoleId);
        Assert.Equal(2, ItemProxy.instance.GetItemCountByItemID(201));
        Assert.Equal("Bobby", FriendManager.instance.GetFriendNickName(10002));
        Assert.True(FriendManager.instance.isBlackList(10009));
        Assert.Equal(GameState.Lobby, GameManager.instance.state);
        Assert.Equal(3, ChatManager.instance.GetAllMails().Length);
        Assert.Equal(2, ChatManager.instance.GetPrivateChatList(10002).Length);
    }

    [Fact]
    public void AnAccountTheWorldLacksIsRefusedAndTheStartStops()
    {
        // An account the world lacks must end on the message box, with no side menu and role id 0.
        TestGame.Start(null, "mallory");

        Assert.Equal("The server refused the account mallory", TestGame.Message());
        Assert.Null(TestGame.Panel("LeftMenuPanel"));
        Assert.Equal(0, RoleManager.instance.RoleId);
    }
}
