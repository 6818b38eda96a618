/*
 * Checks that a pending platform request ends only on a reply to the SDKManager object that
 * carries its own message index. Replies are injected as JSON strings; one request is awaited by a
 * coroutine, and the other is stepped by hand with MoveNext.
 */
using System.Collections;
using LitJson;
using UnityEngine;
using Xunit;

public class SdkTests
{
    [Fact]
    public void AWaitingMessageEndsOnlyWithThePlatformsAnswerForItsIndex()
    {
        WaitForSDKMessage message = new WaitForSDKMessage("Login");
        WaitForCOS cos = new WaitForCOS(new COSData { type = COS.OPType.load, fileId = "f1" });
        message.SendMessage();
        string seen = null;
        SDKManager.instance.StartCoroutine(Wait(message, () => seen = message.ErrorCode + " " + message.mRespData["token"]));
        GameObject platformTarget = GameObject.Find("SDKManager");

        // Index 99999 belongs to no request, so the awaiting coroutine must not resume and seen
        // stays null.
        platformTarget.SendMessage("OnSDKMessage", "{\"messageIndex\":\"99999\",\"code\":5,\"data\":{}}");
        TestGame.Wait(0.2f);
        Assert.Null(seen);

        platformTarget.SendMessage("OnSDKMessage", "{\"messageIndex\":\"" + message.MessageIndex + "\",\"code\":0,\"data\":{\"token\":\"abc\"}}");
        // A later reply for the same index, with code 3, must not replace the first one's values.
        platformTarget.SendMessage("OnSDKMessage", "{\"messageIndex\":\"" + message.MessageIndex + "\",\"code\":3,\"data\":{}}");
        TestGame.Wait(0.1f);
        Assert.Equal("0 abc", seen);

        Assert.True(cos.MoveNext());
        // Here the index is a JSON number, not a string.
        platformTarget.SendMessage("OnSDKMessage", "{\"messageIndex\":" + cos.MessageIndex + ",\"code\":0,\"data\":{\"filePath\":\"/tmp/f1\",\"fileId\":\"f1\"}}");
        Assert.False(cos.MoveNext());
        Assert.Equal("/tmp/f1", cos.FilePath);
        Assert.Null(cos.Error);
    }

    static IEnumerator Wait(WaitForSDKMessage message, System.Action then)
    {
        yield return message;
        then();
    }
}
