/*
 * Exercises voice chat end to end against the loopback server: sending recorded bytes or a file
 * id, receiving pushed record notices, and downloading, playing and caching clips under
 * Util.DataPath/record/. It also covers the expiry message. Records are found in the chat list by
 * their displayed text.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class VoiceTests
{
    static RecordChatVO FindRecord(string message)
    {
        // A voice record's text is its length in seconds followed by a double quote, so the
        // 2-second clip sent below is found by 2".
        return (RecordChatVO)Array.Find(ChatManager.instance.GetAllChats(), c => c is RecordChatVO && c.message == message);
    }

    [Fact]
    public void AVoiceMessageIsStoredOnTheServerArrivesPlaysAndIsCached()
    {
        TestGame.Start();
        ChatManager chat = ChatManager.instance;
        chat.ClearRecordCache();
        chat.SendChatMessageToServer(new byte[16000], 2, SDO.ChatType.RoomChat);
        Assert.True(TestGame.Pump(() => FindRecord("2\"") != null));
        RecordChatVO record = FindRecord("2\"");
        Assert.Equal(2, record.recordTime);

        chat.PlayRecord(record.ChatId);
        Assert.True(TestGame.Pump(() => chat.GetComponent<AudioSource>() != null));
        AudioSource source = chat.GetComponent<AudioSource>();
        Assert.True(source.isPlaying);
        Assert.Equal(1f, source.clip.length);
        Assert.True(File.Exists(Util.DataPath + "record/" + record.guid));

        Const.ChatRecordDownloadUrl += "cache/";
        // Content is the file id and the seconds joined by an underscore. With cache/ added to the
        // URL, ../guid reaches the same file, and the check below shows it is saved under record/
        // by guid, not one folder up.
        TestGame.Server.Push("CHSChatNoti {\"chatType\":0,\"chatSytle\":65536,\"content\":\"../" + record.guid + "_1\",\"srcRoleInfo\":{\"roleID\":10002}}");
        Assert.True(TestGame.Pump(() => FindRecord("1\"") != null));
        File.Delete(Util.DataPath + "record/" + record.guid);
        chat.PlayRecord(FindRecord("1\"").ChatId);
        Assert.True(TestGame.Pump(() => File.Exists(Util.DataPath + "record/" + record.guid)));
        Assert.False(File.Exists(Util.DataPath + record.guid));

        // With the server stopped, replay must come from the cached file.
        TestGame.Server.Stop();
        source.Stop();
        chat.PlayRecord(record.ChatId);
        Assert.True(source.isPlaying);

        chat.ClearRecordCache();
        Assert.False(File.Exists(Util.DataPath + "record/" + record.guid));
    }

    [Fact]
    public void PrivateAndGVoiceMessagesAreSentAsRecordsAndAnEmptyFileIdSendsNothing()
    {
        TestGame.Start();
        ChatManager.instance.SendChatMessageToServer(new byte[8000], 3, 10002L);
        ChatManager.instance.SendChatMessageToServer_GVoice("file9", "see you", 4, SDO.ChatType.GuildChat);
        // An empty file id must send nothing, so no record with the text lost ever appears.
        ChatManager.instance.SendChatMessageToServer_GVoice("", "lost", 4, SDO.ChatType.GuildChat);
        Assert.True(TestGame.Pump(() => FindRecord("3\"") != null && FindRecord("see you") != null));
        TestGame.Wait(0.3f);

        Assert.Equal(10002, FindRecord("3\"").DestId);
        Assert.Equal("file9", FindRecord("see you").guid);
        Assert.Equal(4, FindRecord("see you").recordTime);
        Assert.Null(FindRecord("lost"));
    }

    [Fact]
    public void AnExpiredVoiceShowsTheExpiryMessage()
    {
        TestGame.Start();
        TestGame.Server.Push("CHSChatNoti {\"chatType\":0,\"chatSytle\":65536,\"content\":\"gone_5\",\"srcRoleInfo\":{\"roleID\":10002}}");
        Assert.True(TestGame.Pump(() => FindRecord("5\"") != null));

        // Clicking the record's rich-text link, 0| followed by its chat id, must show the expiry
        // text.
        ChatManager.RichTextClickHandler("0|" + FindRecord("5\"").ChatId);

        Assert.True(TestGame.Pump(() => TestGame.Message() == "你的语音已经过期"));
    }
}
