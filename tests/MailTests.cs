/*
 * Checks ChatManager's mail list and stamina gifts against the started game's data and server
 * pushes. Mail finds a mail by id in the current list and returns null once it is gone. EditAlice
 * changes one field of the first role in the world data given to TestGame.Start, which shrinks the
 * bag or the gift counts before the game loads. Mail actions are driven to their end with
 * TestGame.Run before any assert.
 */
using System;
using System.Linq;
using LitJson;
using SDO;
using Xunit;

public class MailTests
{
    static MailVO Mail(long mailId)
    {
        return Array.Find(ChatManager.instance.GetAllMails(), m => m.mailDetail.nMailID == mailId);
    }

    static void EditAlice(JsonData world, string key, int value)
    {
        world["roles"][0][key] = value;
    }

    [Fact]
    public void MailsAreListedUnreadFirstThenByDeletionWithIconsAndRedPoints()
    {
        TestGame.Start();

        // The sort puts 102 ahead of 101 although its id is higher, and the mail red point counts
        // two.
        Assert.Equal(new long[] { 102, 101, 103 }, ChatManager.instance.GetAllMails().Select(m => m.mailDetail.nMailID));
        // Icons differ by mail: 101 maps to an npc icon path and 102 to guild 2001's icon.
        Assert.Equal("Icon/npc/kiki", ChatManager.instance.GetMailIcon(Mail(101)));
        Assert.Equal("Icon/guild/2001", ChatManager.instance.GetMailIcon(Mail(102)));
        Assert.Equal(2, RedpointProxy.instance.points[RedpointType.MiddlePart_Mail]);
        Assert.Equal(1, RedpointProxy.instance.points[RedpointType.Mail_Receive_Stamina]);
    }

    [Fact]
    public void ReadingAMailMarksItReadAndDeletingRemovesItOnce()
    {
        TestGame.Start();
        int changes = 0;
        ChatManager.instance.OnMailChangedAction.Add(() => changes++);
        TestGame.Run(ChatManager.instance.LoadMailDetail(Mail(102)));
        Assert.True(Mail(102).readed);
        Assert.Equal(1, RedpointProxy.instance.points[RedpointType.HandbookBtn]);

        TestGame.Run(ChatManager.instance.DeleteMail(102));
        // A second delete of the same id removes nothing more, so two of the three mails stay.
        TestGame.Run(ChatManager.instance.DeleteMail(102));
        TestGame.Wait(0.2f);
        Assert.Null(Mail(102));
        Assert.Equal(2, ChatManager.instance.GetAllMails().Length);
        // changes only has to be at least one, so the number of change events per delete is not
        // pinned.
        Assert.True(changes >= 1);
    }

    [Fact]
    public void ReceivingAMailShowsItsItemsAndEmptiesIt()
    {
        TestGame.Start();
        TestGame.Run(ChatManager.instance.ReceiveMail(Mail(101)));
        TestGame.Wait(0.2f);

        // Receiving 101 lists its two item stacks in RewardPanel, adds two of item 3001 to the
        // bag, empties the mail's item list and marks the mail read.
        Assert.Equal("Gold Pack x2, Stamina Potion x1", TestGame.Label("RewardPanel/ItemsLabel"));
        Assert.True(TestGame.Pump(() => ItemProxy.instance.GetItemCountByItemID(3001) == 2));
        Assert.Empty(Mail(101).mailDetail.arrItemBase);
        Assert.True(Mail(101).readed);
    }

    [Fact]
    public void ReceivingAllWithAFullBagSaysSoAndKeepsTheItems()
    {
        // A bag size of 3 makes receive-all fail with a message, keep both stacks of 101 and show
        // no RewardPanel.
        TestGame.Start(world => EditAlice(world, "bagSize", 3));
        TestGame.Run(ChatManager.instance.ReceiveAllMail(MailType.GeneralSystem));
        TestGame.Wait(0.2f);

        Assert.Equal("Your bag is full", TestGame.Message());
        Assert.Equal(2, Mail(101).mailDetail.arrItemBase.Count);
        Assert.Null(TestGame.Panel("RewardPanel"));
    }

    [Fact]
    public void PushedMailsArriveWithAHintAndPushedDeletionsRemove()
    {
        TestGame.Start();
        // Mail type 1 arrives as MailType.Guild in the newest hint and brings the list to four
        // mails.
        TestGame.Server.Push("PDBMailUpdateNoti {\"arrMailList\":[{\"nMailID\":104,\"mailType\":1,\"nFromID\":2003,\"nSendTime\":1765800000,\"nDeleteTime\":1766400000}]}");
        Assert.True(TestGame.Pump(() => Mail(104) != null));
        Assert.Equal(MailType.Guild, HintProxy.instance.hints.Last().mailType);
        Assert.Equal(4, ChatManager.instance.GetAllMails().Length);

        TestGame.Server.Push("PDBDeleteMailNoti {\"nRoleID\":10001,\"nMailID\":101}");
        // This deletion names role 10002, not the player, so 103 must stay. The wait lets the push
        // be handled before the check.
        TestGame.Server.Push("PDBDeleteMailNoti {\"nRoleID\":10002,\"nMailID\":103}");
        Assert.True(TestGame.Pump(() => Mail(101) == null));
        TestGame.Wait(0.2f);
        Assert.Null(Mail(101));
        Assert.NotNull(Mail(103));
    }

    [Fact]
    public void StaminaIsSentOnceAFriendAndGiftsAreReceivedWithinTheCount()
    {
        TestGame.Start();
        ChatManager chat = ChatManager.instance;
        // The player starts with 20 sends. One send to 10002 uses one, and that friend cannot be
        // sent to again.
        Assert.Equal(20, chat.SendStaminaCount);
        Assert.True(chat.CanSendStamina(10002));
        Assert.True(chat.HasReceiveStamina());

        chat.SendStamina(10002);
        Assert.True(TestGame.Pump(() => TestGame.Message() == "Stamina sent"));
        Assert.False(chat.CanSendStamina(10002));
        Assert.Equal(19, chat.SendStaminaCount);

        // Receiving 10002's gift lowers the receive count to 19, clears the stamina red point and
        // blocks a second receive.
        chat.ReceiveStamina(10002);
        Assert.True(TestGame.Pump(() => chat.ReceiveStaminaCount == 19));
        Assert.False(chat.CanReceiveStamina(10002));
        Assert.Equal(0, RedpointProxy.instance.points[RedpointType.Mail_Receive_Stamina]);

        // A gift pushed from 10003 becomes receivable, and receiving it drops the count to 18.
        TestGame.Server.Push("RLSSendStaminaNoti {\"roleID\":10001,\"friendID\":10003,\"staminaCount\":8}");
        Assert.True(TestGame.Pump(() => chat.CanReceiveStamina(10003)));
        chat.ReceiveStamina(10003);
        Assert.True(TestGame.Pump(() => chat.ReceiveStaminaCount == 18));
    }

    [Fact]
    public void AllGiftsAreReceivedAndRebatedOnlyWithinTheRemainingCounts()
    {
        TestGame.Start(world =>
        {
            // One receive and one send are left, a second gift from 10003 is added, and the
            // records list 10003 before 10002.
            EditAlice(world, "receiveCnt", 1);
            EditAlice(world, "sendCnt", 1);
            world["gifts"].Add(JsonMapper.ToObject("{\"roleID\":10001,\"friendID\":10003,\"staminaCount\":8}"));
        });
        ChatManager chat = ChatManager.instance;
        Assert.Equal(new long[] { 10003, 10002 }, chat.GetAllSendStaminaRecords().Select(r => r.roleId));

        // Receive-all and rebate-all each stop at their single remaining count. Only one record
        // ends up got, both counts reach zero and neither action stays available.
        chat.ReceiveAllStamina();
        chat.RebateAllStamina();
        Assert.True(TestGame.Pump(() => chat.ReceiveStaminaCount == 0 && chat.SendStaminaCount == 0));
        TestGame.Wait(0.3f);

        Assert.Equal(1, chat.GetAllSendStaminaRecords().Count(r => r.got));
        Assert.Equal(10002, chat.GetAllSendStaminaRecords().Last().roleId);
        Assert.False(chat.HasReceiveStamina());
        Assert.False(chat.HasRebateStamina());
    }

    [Fact]
    public void AGiftArrivingWithNoReceiveCountLeftCannotBeReceived()
    {
        // With no receives left, a pushed gift still adds a record, but it cannot be received and
        // raises no red point.
        TestGame.Start(world => EditAlice(world, "receiveCnt", 0));
        TestGame.Server.Push("RLSSendStaminaNoti {\"roleID\":10001,\"friendID\":10003,\"staminaCount\":5}");
        Assert.True(TestGame.Pump(() => ChatManager.instance.GetAllSendStaminaRecords().Length == 2));

        ChatManager.instance.ReceiveStamina(10003);
        TestGame.Wait(0.3f);

        Assert.False(ChatManager.instance.CanReceiveStamina(10003));
        Assert.False(ChatManager.instance.GetAllSendStaminaRecords()[0].got);
        Assert.Equal(0, RedpointProxy.instance.points[RedpointType.Mail_Receive_Stamina]);
    }
}
