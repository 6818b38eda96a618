/*
 * Drives ChatManager through a started test game by way of server pushes, direct calls and saved
 * PlayerPrefs, then reads back its chat lists, flags, red points and opened panels. Most tests
 * call TestGame.Start, then push or call, then use TestGame.Pump to wait until the asserted state
 * appears and TestGame.Wait to give late effects time to show. Find looks up a line by its exact
 * message text across every chat, so each test uses messages that no other line in that game
 * shares.
 */
using System;
using System.Collections.Generic;
using SDO;
using UnityEngine;
using Xunit;

public class ChatTests
{
    static ChatVO Find(string message)
    {
        return Array.Find(ChatManager.instance.GetAllChats(), c => c.message == message);
    }

    [Fact]
    public void LoadChatRestoresFiltersAndPartnersPerRoleAndAddsTheServersHistory()
    {
        // Both keys end in role 10001's id and are set before Start, which reads them while
        // loading.
        PlayerPrefs.SetString("ChatManager.ChatFilters_10001", "1_2");
        PlayerPrefs.SetString("ChatPrivateRole_10001", "10003");
        TestGame.Start();
        ChatManager chat = ChatManager.instance;
        // Cleared once Start has read them, so later starts in the same process do not inherit
        // these settings.
        PlayerPrefs.SetString("ChatManager.ChatFilters_10001", "");
        PlayerPrefs.SetString("ChatPrivateRole_10001", "");

        // The saved "1_2" comes back as exactly Private and Guild, in that order.
        Assert.Equal(new[] { ChatFilter.Private, ChatFilter.Guild }, chat.ChatFilters);
        Assert.Contains(chat.GetAllPrivateChatRoles(), r => r.roleId == 10003);
        // Role 10002 starts with two unread lines, and the chat red point shows the same total of
        // two.
        Assert.Equal(2, chat.GetAllPrivateChatRoles().Find(r => r.roleId == 10002).unReadMessageCount);
        Assert.Equal(2, RedpointProxy.instance.points[RedpointType.Handbook_Chat]);

        chat.LoadPlayerHistoryChat(10002);
        // Pump's result is asserted, so a history load that never yields three lines fails here
        // and not at the index below.
        Assert.True(TestGame.Pump(() => chat.GetPrivateChatList(10002).Length == 3));
        ChatVO older = chat.GetPrivateChatList(10002)[0];
        Assert.Equal("See you tomorrow!", older.message);
        // History lines arrive already read, while a live whisper arrives unread.
        Assert.True(older.isHistory && older.readed);

        // A fresh start with "bob" as the second argument gives all five filters, so the "1_2"
        // setting does not carry into it.
        TestGame.Start(null, "bob");
        Assert.Equal(new[] { ChatFilter.System, ChatFilter.Private, ChatFilter.Guild, ChatFilter.Current, ChatFilter.Horn }, ChatManager.instance.ChatFilters);
    }

    [Fact]
    public void ChatNotificationsFollowTheirTypesRules()
    {
        TestGame.Start();
        List<ChatVO> raised = new List<ChatVO>();
        // raised collects every line passed to OnGotNewMessageAction, which lets the test count
        // how many pushes produced a line.
        ChatManager.instance.OnGotNewMessageAction.Add(raised.Add);
        string bob = "\"srcRoleInfo\":{\"roleID\":10002,\"rolename\":\"Bob\"}";
        // Placeholders are resolved by id: item 201 becomes "Big Speaker" and skill 101 becomes
        // "Fireball", as asserted below.
        TestGame.Server.Push("CHSChatNoti {\"chatType\":9,\"content\":\"{itemName:201} burns {skillName:101}\"}");
        // Item 999 resolves to no name, so the line keeps the bare id and reads "Enhanced 999".
        TestGame.Server.Push("CHSChatNoti {\"chatType\":16,\"content\":\"Enhanced {itemName:999}\"}");
        TestGame.Server.Push("CHSChatNoti {\"chatType\":2,\"content\":\"psst\"," + bob + ",\"dstRoleInfo\":{\"roleID\":10001}}");
        TestGame.Server.Push("CHSChatNoti {\"chatType\":4,\"content\":\"hear me\",\"speakerCardID\":201," + bob + "}");
        // The content "voice1_7" splits at the underscore into guid "voice1" and a record time of
        // 7, and the line's message becomes 7 followed by a double quote.
        TestGame.Server.Push("CHSChatNoti {\"chatType\":0,\"chatSytle\":65536,\"content\":\"voice1_7\"," + bob + "}");
        // Sender 10009 is the sixth push and must produce no line, so raised stays at five.
        TestGame.Server.Push("CHSChatNoti {\"chatType\":0,\"content\":\"spam\",\"srcRoleInfo\":{\"roleID\":10009}}");
        Assert.True(TestGame.Pump(() => raised.Count == 5));
        // The extra wait gives any late sixth line time to arrive before the counts are checked.
        TestGame.Wait(0.2f);

        ChatVO system = Find("Big Speaker burns Fireball");
        // Type 9 is flagged as system but kept off the system view, while type 16 on the next line
        // is shown there.
        Assert.True(system.isSystem && !system.showInSystem);
        Assert.True(Find("Enhanced 999").showInSystem);
        ChatVO whisper = Find("psst");
        Assert.True(whisper.isPrivate && !whisper.readed);
        // The name comes out as "Bobby" although the push says "Bob", so the displayed name is not
        // taken from the push's rolename.
        Assert.Equal("Bobby", whisper.RoleName);
        ChatVO horn = Find("hear me");
        Assert.True(horn.showInHorn);
        Assert.Equal(201u, horn.hornCardItemId);
        RecordChatVO voice = (RecordChatVO)Find("7\"");
        Assert.Equal("voice1", voice.guid);
        Assert.Equal(7, voice.recordTime);
        Assert.Null(Find("spam"));
        Assert.Equal(5, raised.Count);
    }

    [Fact]
    public void AtMostThirtyLinesAreKeptPerFilter()
    {
        TestGame.Start();
        for (int i = 0; i < 32; i++)
        {
            ChatManager.instance.AddRoomMessage("line " + i, 10003);
        }
        // A guild line counts against its own filter, so the full room filter does not push it
        // out.
        ChatManager.instance.AddGuildMessage("guild line", 10003);

        Assert.Equal(30, Array.FindAll(ChatManager.instance.GetAllChats(), c => c.chatFilter == ChatFilter.Current).Length);
        Assert.Null(Find("line 1"));
        Assert.NotNull(Find("line 2"));
        Assert.NotNull(Find("guild line"));
    }

    [Fact]
    public void LocalLinesAreAddedFoundAndRemoved()
    {
        TestGame.Start();
        ChatManager chat = ChatManager.instance;
        chat.AddSystemMessage("server restarts soon");
        chat.AddMessage("note to self");
        // The returned id resolves back to the question through GetChatVO until RemoveChat is
        // called.
        int questionId = chat.AddQuestionChat("quiz", 42, 10003);

        // Only the AddSystemMessage line appears in the system list, and the AddMessage line does
        // not.
        Assert.Equal(new[] { "server restarts soon" }, Array.ConvertAll(chat.GetAllSystemChatList(), c => c.message));
        Assert.Equal("Icon/npc/system", Find("server restarts soon").RolePhoto);
        Assert.Equal("Me", Find("note to self").RoleName);
        QuestionChatVO question = (QuestionChatVO)chat.GetChatVO(questionId);
        Assert.Equal(42, question.data);
        // The question is filed under role 10003's private list as its only line.
        Assert.Single(chat.GetPrivateChatList(10003));

        chat.RemoveChat(question);
        Assert.Null(chat.GetChatVO(questionId));
        Assert.DoesNotContain(question, chat.GetAllChats());
    }

    [Fact]
    public void SentLinesComeBackFromTheServerAndTheLastFiveCycle()
    {
        TestGame.Start();
        string[] lines = { "one", "two", "three", "four", "five", "six" };
        foreach (string line in lines)
        {
            // Each send returns true at once, but a line only appears in the chat list when the
            // server echoes it back.
            Assert.True(ChatManager.instance.SendChatMessageToServer(line, SDO.ChatType.GuildChat, SpeakerSourceType.Manual));
        }
        ChatManager.instance.SendChatMessageToServer("psst", 10002);
        Assert.True(TestGame.Pump(() => Find("six") != null && Find("psst") != null));
        TestGame.Wait(0.2f);

        Assert.Equal(SDO.ChatType.GuildChat, Find("one").chatType);
        // Echoed lines carry sender 10001 and, for the private line, destination 10002, and that
        // line is filed under role 10002.
        Assert.Equal(10001, Find("one").RoleId);
        Assert.Equal(10002, Find("psst").DestId);
        Assert.Contains(Find("psst"), ChatManager.instance.GetPrivateChatList(10002));
        // GetLastChatMessage steps back through the five most recent sent texts, newest first:
        // psst, six, five, four, three. The sixth call wraps back to psst, and "one" and "two" are
        // no longer kept.
        string[] recalled = new string[6];
        for (int i = 0; i < 6; i++)
        {
            recalled[i] = ChatManager.instance.GetLastChatMessage();
        }
        Assert.Equal(new[] { "psst", "six", "five", "four", "three", "psst" }, recalled);
    }

    [Fact]
    public void AHornUsesTheCurrentCardAndSkinAndWithoutACardOpensTheBuyPanel()
    {
        TestGame.Start();
        // Card 201 with skin 2 is stored as the current choice and later shows up as the horn's
        // card id and style.
        ChatManager.instance.SaveHornSpeakerCardIdSkin(201, 2);
        Assert.True(ChatManager.instance.SendChatMessageToServer("big news", SDO.ChatType.CenterBroadCast, SpeakerSourceType.Manual));
        // A rare broadcast returns false, opens the buy panel on "Ultimate Speaker" and never
        // reaches the chat list.
        Assert.False(ChatManager.instance.SendChatMessageToServer("huge news", SDO.ChatType.CenterBroadCastRare, SpeakerSourceType.Manual));
        Assert.True(TestGame.Pump(() => Find("big news") != null));
        TestGame.Wait(0.3f);

        ChatVO horn = Find("big news");
        Assert.Equal(201u, horn.hornCardItemId);
        Assert.Equal(2, horn.style);
        Assert.True(horn.showInHorn);
        Assert.Equal("Ultimate Speaker", TestGame.Label("BuyItemPanel/NameLabel"));
        Assert.Null(Find("huge news"));
    }

    [Fact]
    public void HornsUseUpTheBagsCardsThenTheNextOpensTheBuyPanel()
    {
        TestGame.Start();
        ChatManager.instance.SaveHornSpeakerCardIdSkin(201, 0);
        // The bag holds cards for these two horns only, and each horn waits for its echo before
        // the next one is sent.
        foreach (string news in new[] { "first horn", "second horn" })
        {
            Assert.True(ChatManager.instance.SendChatMessageToServer(news, SDO.ChatType.CenterBroadCast, SpeakerSourceType.Manual));
            Assert.True(TestGame.Pump(() => Find(news) != null));
        }

        // With the cards used up, the third send returns false and opens the buy panel on "Big
        // Speaker", which is the same name item 201 resolves to in chat text.
        Assert.False(ChatManager.instance.SendChatMessageToServer("third horn", SDO.ChatType.CenterBroadCast, SpeakerSourceType.Manual));
        TestGame.Wait(0.3f);
        Assert.Equal("Big Speaker", TestGame.Label("BuyItemPanel/NameLabel"));
        Assert.Null(Find("third horn"));
    }

    [Fact]
    public void PrivateChatsOpenListReadAndDelete()
    {
        TestGame.Start();
        ChatManager chat = ChatManager.instance;
        List<long> opened = new List<long>();
        chat.OnPrivateChatRoleAction.Add(role => opened.Add(role.roleId));
        TestGame.Wait(2);
        // Opening a chat with 10003 shows ChatPanel, fires OnPrivateChatRoleAction once and puts
        // 10003 ahead of 10002 in the role list.
        chat.PrivateChat(10003);
        TestGame.Wait(0.2f);

        Assert.NotNull(TestGame.Panel("ChatPanel"));
        Assert.Equal(new long[] { 10003 }, opened);
        Assert.Equal(new long[] { 10003, 10002 }, chat.GetAllPrivateChatRoles().ConvertAll(r => r.roleId));

        chat.ReadMessage(10002);
        Assert.True(TestGame.Pump(() => chat.GetUnReadChatCount(10002) == 0));
        // Reading role 10002 clears its unread count and drops the chat red point from two to
        // zero.
        Assert.Equal(0, RedpointProxy.instance.points[RedpointType.Handbook_Chat]);

        chat.DeletePrivateRole(10002);
        TestGame.Wait(0.2f);
        Assert.Equal(new long[] { 10003 }, chat.GetAllPrivateChatRoles().ConvertAll(r => r.roleId));
        Assert.Empty(chat.GetPrivateChatList(10002));
        // After DeletePrivateRole, loading that role's history again still leaves its list empty.
        chat.LoadPlayerHistoryChat(10002);
        TestGame.Wait(0.3f);
        Assert.Empty(chat.GetPrivateChatList(10002));

        // Adds 31 roles, 20000 to 20030, on top of 10003, and the role list stops at 30.
        for (long roleId = 20000; roleId < 20031; roleId++)
        {
            chat.PrivateChat(roleId);
        }
        Assert.Equal(30, chat.GetAllPrivateChatRoles().Count);
    }

    [Fact]
    public void AnAutoHornCountsUpPausesOnAStateChangeResumesMergesAndStops()
    {
        TestGame.Start();
        ChatManager chat = ChatManager.instance;
        // Two sends of "sale" are queued, and each sent line is numbered in full-width brackets,
        // starting with "sale （1）".
        chat.StartAutoHorn("sale", SDO.ChatType.BroadCast, 2);
        Assert.True(TestGame.Pump(() => Find("sale （1）") != null));
        Assert.True(chat.CurrentAutoHorn.isSending);

        // Changing the game state pauses the horn, so six seconds pass with no second line.
        GameManager.instance.state = GameState.GamePlay;
        TestGame.Wait(6);
        Assert.Null(Find("sale （2）"));

        // Resuming with one remaining send posts "sale （2）" and then finishes, which clears
        // isSending.
        chat.ResumeCurrentAutoHorn("sale", 1);
        Assert.True(TestGame.Pump(() => Find("sale （2）") != null));
        Assert.True(TestGame.Pump(() => !chat.CurrentAutoHorn.isSending));

        // Starting the same text again merges the counts, so 2 plus 3 gives a total of 5 and
        // numbering goes on from 3.
        chat.StartAutoHorn("sale", SDO.ChatType.BroadCast, 3);
        Assert.Equal(5, chat.CurrentAutoHorn.totalCount);
        Assert.True(TestGame.Pump(() => Find("sale （3）") != null));
        chat.StopCurrentAutoHorn();
        TestGame.Wait(6);
        Assert.Null(Find("sale （4）"));
        Assert.False(chat.CurrentAutoHorn.isSending);
    }

    [Fact]
    public void SpeakerCardsSkinsFiltersAndInputFollowTheirRules()
    {
        TestGame.Start();
        ChatManager chat = ChatManager.instance;
        chat.SaveHornSpeakerCardIdSkin(201, 2);
        chat.SaveHornSpeakerCardIdSkin(209, 1);

        // Skin paths are built from the card and skin, here 201 and 2, and card 777 falls back to
        // "ChatHornBoxS_default".
        Assert.Equal("ChatHornBoxS_props_bill_bspk_suit_2", chat.GetHornSpeakerCardIdSkinPath(201));
        Assert.Equal("ChatHornBox_props_bill_bspk_001_2", chat.GetHornMessageSkinPath(201));
        Assert.Equal("ChatHornBoxS_default", ChatManager.GetChatSkinName(777, 0));
        Assert.Equal(new List<int> { 0, 1, 2 }, chat.GetSpeakerCardSkins(201));
        Assert.Equal(new List<int> { 0 }, chat.GetSpeakerCardSkins(208));
        Assert.True(chat.ChatCardIsShow(208));
        Assert.False(chat.ChatCardIsShow(209));
        // Each broadcast type has its own current card: the rare one uses the saved 209, the plain
        // center broadcast uses 201, and room chat has none, returned as 0.
        Assert.Equal(209u, chat.GetCurrentSpeakerCardId(SDO.ChatType.CenterBroadCastRare));
        Assert.Equal(201u, chat.GetCurrentSpeakerCardId(SDO.ChatType.CenterBroadCast));
        Assert.Equal(0u, chat.GetCurrentSpeakerCardId(SDO.ChatType.RoomChat));

        int changes = 0;
        chat.OnChatFilterChangeAction.Add(() => changes++);
        // Setting the filters saves them at once under role 10001's key, with Horn alone saved as
        // "4", and fires the change action exactly once.
        chat.ChatFilters = new[] { ChatFilter.Horn };
        Assert.Equal("4", PlayerPrefs.GetString("ChatManager.ChatFilters_10001", null));
        Assert.Equal(1, changes);
        PlayerPrefs.SetString("ChatManager.ChatFilters_10001", "");

        // A typed '[' is refused by returning '\0', while an ordinary letter is returned
        // unchanged.
        Assert.Equal('\0', ChatManager.ChatInputValidate("a", 1, '['));
        Assert.Equal('b', ChatManager.ChatInputValidate("a", 1, 'b'));
    }

    [Fact]
    public void LinksOpenWhatTheirTypeSaysExceptDuringPlayOrWhenUnknown()
    {
        TestGame.Start();
        // While the state is GamePlay, a player link opens no info panel.
        GameManager.instance.state = GameState.GamePlay;
        ChatManager.RichTextClickHandler("1|10002");
        TestGame.Wait(0.3f);
        Assert.Null(TestGame.Panel("SimplePlayerInfoPanel"));

        GameManager.instance.state = GameState.Lobby;
        // Links take the form "type|value". The unknown type 99 and the non-numeric type "x" are
        // ignored.
        ChatManager.RichTextClickHandler("99|10002");
        ChatManager.RichTextClickHandler("x|10002");
        // Type 1 opens player info for 10002, type 2 the buy panel for item 208, type 5 a private
        // chat with 10003, type 6 FatePanel, and type 7 the red packet panel with packet 12
        // selected.
        ChatManager.RichTextClickHandler("1|10002");
        ChatManager.RichTextClickHandler("2|208");
        ChatManager.RichTextClickHandler("5|10003");
        ChatManager.RichTextClickHandler("6|");
        ChatManager.RichTextClickHandler("7|12");
        TestGame.Wait(0.3f);

        Assert.Equal("Bob", TestGame.Label("SimplePlayerInfoPanel/NameLabel"));
        Assert.Equal("Small Speaker", TestGame.Label("BuyItemPanel/NameLabel"));
        Assert.Contains(ChatManager.instance.GetAllPrivateChatRoles(), r => r.roleId == 10003);
        Assert.NotNull(TestGame.Panel("FatePanel"));
        Assert.NotNull(TestGame.Panel("RedPacketPanel"));
        Assert.Equal(12, RedPacketProxy.instance.selectedRedPacketId);
        // A UIManager child count of six catches any extra panel that the ignored links might add.
        Assert.Equal(6, GameObject.Find("UIManager").transform.childCount);
    }
}
