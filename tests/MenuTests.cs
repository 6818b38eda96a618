/*
 * Clicks LeftMenuPanel's buttons and checks which panels open, the message for a locked function,
 * the block on clicks during the open animation and the guide steps. ReopenMenu sets the guide
 * type, resets its step, rebuilds the panel and runs one 0.05 s frame, so the menu is still
 * animating when the test acts.
 */
using UnityEngine;
using Xunit;

public class MenuTests
{
    static void ReopenMenu(GuideType guide)
    {
        GuideProxy.instance.curType = guide;
        GuideProxy.instance.step = 0;
        Object.Destroy(TestGame.Panel("LeftMenuPanel"));
        UIManager.instance.AddPanelAsync(UIPath.LeftMenuPanel);
        EngineLoop.Frame(0.05f);
    }

    [Fact]
    public void EachButtonOpensItsPanel()
    {
        TestGame.Start();
        // Eleven buttons are clicked in turn. The test then waits for AchievementPanel and checks
        // ten other panels, two finished achievements and that no message appeared.
        string[] buttons = { "MyInfoBtn", "WelfareBtn", "BagBtn", "StoreBtn", "GuildBtn", "SettingBtn", "MailBtn", "GardenBtn", "MarriageBtn", "RaffleBtn", "RechargeActivityBtn" };
        foreach (string button in buttons)
        {
            TestGame.Click("LeftMenuPanel/" + button);
        }
        Assert.True(TestGame.Pump(() => TestGame.Panel("AchievementPanel") != null));

        foreach (string panel in new[] { "MyInfoPanel", "WelfarePanel", "BagPanel", "StorePanel", "JoinGuildPanel", "SettingPanel", "MailPanel", "GardenPanel", "FatePanel", "PokedexMainPanel" })
        {
            Assert.NotNull(TestGame.Panel(panel));
        }
        Assert.Equal(new[] { 1, 2 }, AchievementProxy.instance.finishedIds);
        Assert.Null(TestGame.Message());
    }

    [Fact]
    public void ALockedFunctionShowsItsLevelAndOpensNothing()
    {
        TestGame.Start();
        // A locked button shows its unlock level and opens nothing.
        TestGame.Click("LeftMenuPanel/RedPacketBtn");

        Assert.Equal("Unlocks at level 20", TestGame.Message());
        Assert.Null(TestGame.Panel("RedPacketPanel"));
    }

    [Fact]
    public void ClicksDuringTheOpenAnimationAreIgnored()
    {
        TestGame.Start();
        ReopenMenu(GuideType.None);
        // Notify sends the click straight to the button. About 0.25 s into opening it is ignored,
        // while a click after another 0.3 s opens BagPanel.
        UICamera.Notify(TestGame.Panel("LeftMenuPanel/BagBtn"), "OnClick", null);
        TestGame.Wait(0.2f);
        Assert.Null(TestGame.Panel("BagPanel"));

        TestGame.Wait(0.3f);
        TestGame.Click("LeftMenuPanel/BagBtn");
        Assert.NotNull(TestGame.Panel("BagPanel"));
    }

    [Fact]
    public void TheOpenedMenuMovesTheGuideOnAndGuidesRefuseTheCloseOnlyWhileItAnimates()
    {
        TestGame.Start();
        ReopenMenu(GuideType.CompositeGuide);
        // Under both guides, a close during the animation leaves the menu open. The step then
        // advances to 1 for CompositeGuide and to 2 for GameGoGuide, after which close works.
        TestGame.Click("LeftMenuPanel/CloseBtn");
        Assert.NotNull(TestGame.Panel("LeftMenuPanel"));
        TestGame.Wait(0.3f);
        Assert.Equal(1, GuideProxy.instance.step);

        ReopenMenu(GuideType.GameGoGuide);
        UICamera.Notify(TestGame.Panel("LeftMenuPanel/CloseBtn"), "OnClick", null);
        Assert.NotNull(TestGame.Panel("LeftMenuPanel"));
        TestGame.Wait(0.5f);
        Assert.Equal(2, GuideProxy.instance.step);
        TestGame.Click("LeftMenuPanel/CloseBtn");
        Assert.Null(TestGame.Panel("LeftMenuPanel"));
    }
}
