using System.Collections.Generic;
using LitJson;
using UnityEngine;

public enum Platform_Type { None, Internal, APPLE }

public enum PEventMessage { Login, Payment, LoginOut, SwitchAccount }

/// <summary>
/// The bridge to the phone platform: requests go out through PCommonLogic, and the platform answers
/// by calling OnSDKMessage on the GameObject named SDKManager.
/// </summary>
public class SDKManager : SingletonMonoBehaviour<SDKManager>
{
    readonly Dictionary<int, WaitForSDKMessage> waiting = new Dictionary<int, WaitForSDKMessage>();

    public static void SendMessageToSDK(WaitForSDKMessage message)
    {
        instance.waiting[message.MessageIndex] = message;
        PCommonLogic.CallPlatformMethod(message.FunName, message.ReqData.ToJson());
    }

    public static bool IsSupportQCloud()
    {
        return PCommonLogic.CallPlatformMethodString("IsSupportQCloud") == "1";
    }

    /// <summary>
    /// The platform's answer, {"messageIndex", "code", "data"}: completes that message once; an
    /// unknown index is ignored.
    /// </summary>
    void OnSDKMessage(string json)
    {
        JsonData answer = JsonMapper.ToObject(json);
        int index = int.Parse(answer["messageIndex"].ToString());
        WaitForSDKMessage message;
        if (waiting.TryGetValue(index, out message))
        {
            waiting.Remove(index);
            message.Complete(int.Parse(answer["code"].ToString()), answer.ContainsKey("data") ? answer["data"] : null);
        }
    }
}
