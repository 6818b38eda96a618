/*
 * Opens the guild list from the left menu and checks its rows, its highlight, search by a typed
 * id, the join replies and the other buttons, reading labels and sprites by panel path.
 * OpenGuildList waits until row 0 shows a non-empty rank, so every test starts with the first page
 * loaded. Row and Sprite read one row's label or its background sprite.
 */
using UnityEngine;
using Xunit;

public class GuildTests
{
    static void OpenGuildList()
    {
        TestGame.Start();
        TestGame.Click("LeftMenuPanel/GuildBtn");
        Assert.True(TestGame.Pump(() => TestGame.Panel("JoinGuildPanel/List/Row0/rank") != null && TestGame.Label("JoinGuildPanel/List/Row0/rank") != ""));
    }

    static string Row(int row, string label)
    {
        return TestGame.Label("JoinGuildPanel/List/Row" + row + "/" + label);
    }

    static string Sprite(int row)
    {
        return TestGame.Panel("JoinGuildPanel/List/Row" + row).GetComponent<UISprite>().spriteName;
    }

    [Fact]
    public void TheListShowsRanksFromOneAndLoadsTheNextPageWhenADragEnds()
    {
        OpenGuildList();
        Assert.Equal("1", Row(0, "rank"));
        Assert.Equal("Full House", Row(0, "name"));
        Assert.Equal("30/30", Row(0, "count"));

        // A release followed by a drag of (0, 300) loads the next page, after which row 3 holds
        // rank 7.
        UICamera.Notify(TestGame.Panel("JoinGuildPanel/List"), "OnPress", false);
        TestGame.Wait(0.3f);
        UICamera.Notify(TestGame.Panel("JoinGuildPanel/List"), "OnDrag", new Vector2(0, 300));
        Assert.Equal("7", Row(3, "rank"));
        Assert.Equal("Red Comet", Row(3, "name"));

        // Row 0, refilled through SetGuildItem after the drag, shows rank 4.
        TestGame.Panel("JoinGuildPanel").GetComponent<JoinGuildPanel>().SetGuildItem(0, "0", "2001", "Late", "1", "1/1", "Nobody");
        Assert.Equal("4", Row(0, "rank"));
    }

    [Fact]
    public void AClickedRowIsHighlightedShowsItsTagsAndThePreviousIsRestored()
    {
        OpenGuildList();
        TestGame.Click("JoinGuildPanel/List/Row1");
        // The clicked row switches to bg_6_9 and shows its guild's declaration and description
        // tags. Clicking another row returns the first one to bg_6_8.
        Assert.Equal("bg_6_9", Sprite(1));
        Assert.Equal("Play by night.", TestGame.Label("JoinGuildPanel/DeclTag"));
        Assert.Equal("Night owls.", TestGame.Label("JoinGuildPanel/DescTag"));

        TestGame.Click("JoinGuildPanel/List/Row2");
        Assert.Equal("bg_6_8", Sprite(1));
        Assert.Equal("bg_6_9", Sprite(2));
    }

    [Fact]
    public void SearchingByATypedIdShowsThatGuildOrNone()
    {
        OpenGuildList();
        // The id is typed key by key on the number keyboard, which is closed before the input is
        // read.
        TestGame.Click("JoinGuildPanel/Input");
        foreach (string key in new[] { "2", "0", "0", "4" })
        {
            TestGame.Click("NumberKeyboardPanel/Keys/" + key);
        }
        TestGame.Click("NumberKeyboardPanel/CloseBtn");
        Assert.Equal("2004", TestGame.Label("JoinGuildPanel/Input"));
        TestGame.Click("JoinGuildPanel/SearchBtn");
        Assert.Equal("Green Leaf", Row(0, "name"));
        Assert.Null(TestGame.Panel("JoinGuildPanel/List/Row1"));

        // An id with no guild empties the list and leaves no row 0.
        TestGame.Panel("JoinGuildPanel").GetComponent<JoinGuildPanel>().SetSearchID("9");
        TestGame.Click("JoinGuildPanel/SearchBtn");
        Assert.Null(TestGame.Panel("JoinGuildPanel/List/Row0"));
    }

    [Fact]
    public void JoiningNeedsASelectionAndTheServerSaysHowItWent()
    {
        OpenGuildList();
        // Without a selection the join is refused. Row 0 is the full 30/30 guild, row 1 accepts,
        // and a second application to row 1 is refused.
        TestGame.Click("JoinGuildPanel/JoinBtn");
        Assert.Equal("Select a guild first", TestGame.Message());
        TestGame.Click("JoinGuildPanel/List/Row0");
        TestGame.Click("JoinGuildPanel/JoinBtn");
        Assert.Equal("That guild is full", TestGame.Message());
        TestGame.Click("JoinGuildPanel/List/Row1");
        TestGame.Click("JoinGuildPanel/JoinBtn");
        Assert.Equal("Application sent", TestGame.Message());
        TestGame.Click("JoinGuildPanel/JoinBtn");
        Assert.Equal("You already applied to that guild", TestGame.Message());
        TestGame.Click("JoinGuildPanel/AutoApplyBtn");
        Assert.Equal("Application sent", TestGame.Message());
    }

    [Fact]
    public void TheLeaderIsContactedTheCreatePanelOpensAndExitCloses()
    {
        OpenGuildList();
        TestGame.Click("JoinGuildPanel/List/Row1");
        // Contacting row 1's leader opens ChatPanel with a private chat to role 10003.
        TestGame.Click("JoinGuildPanel/ConnectLeaderBtn");
        Assert.NotNull(TestGame.Panel("ChatPanel"));
        Assert.Contains(ChatManager.instance.GetAllPrivateChatRoles(), r => r.roleId == 10003);

        TestGame.Click("JoinGuildPanel/CreateBtn");
        Assert.NotNull(TestGame.Panel("CreateGuildPanel"));
        TestGame.Click("JoinGuildPanel/ExitBtn");
        Assert.Null(TestGame.Panel("JoinGuildPanel"));
    }
}
