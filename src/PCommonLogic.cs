using UnityEngine;

public class PCommonLogic
{
	public static Platform_Type PlatformID
    {
        get
        {
			Platform_Type type = Platform_Type.None;
            #if UNITY_EDITOR
            type = Platform_Type.Internal;
            #elif UNITY_IPHONE
            type = Platform_Type.APPLE;
            #endif
            return type;
        }
    }

	/// <summary>
	/// 发送登录请求
	/// </summary>
	public static void SendLoginMessage()
	{
        SendPlatformMessage(PEventMessage.Login);
    }
	/// <summary>
	/// 发送支付请求
	/// </summary>
	public static void SendPaymentMessage()
	{
        SendPlatformMessage(PEventMessage.Payment);
    }
	/// <summary>
	/// 发送退出
	/// </summary>
	public static void SendLoginOutMessage()
	{
        SendPlatformMessage(PEventMessage.LoginOut);
    }
	/// <summary>
	/// 发送切换账户
	/// </summary> 
	public static void SendSwitchAccountMessage()
	{
        SendPlatformMessage(PEventMessage.SwitchAccount);
    }

    public static void SendPlatformMessage(PEventMessage nWhat)
    {

    }

    public static void CallPlatformMethod(string methodName, params string[] args)
    {

    }

    public static string CallPlatformMethodString(string methodName, params string[] args)
    {
        return null;
    }

    public static void SendPlatformUnityMsg(int nWhat)
	{
    }
	

    public static string GetIOS_PlatformName()
    {
        string platformName = string.Empty;
        if (PlatformID == Platform_Type.None || PlatformID == Platform_Type.Internal)
        {
            platformName = "Internal";
        }
        else if (PlatformID == Platform_Type.APPLE)
        {
            platformName = "IOS";
        }

        return platformName;
    }

    public static void ClearUnusedView()
    {
    }
}


public class PIOSInterface
{
}





public class PPhotoLogic
{
	public static void setAccount(string accountid,int accounttime,string sessionkey,string roleid)
	{
		#if NO_ZXING
		#else
		PCommonLogic.CallPlatformMethod("setAccount",accountid,accounttime.ToString(),sessionkey,roleid);
		#endif
	}

	public static void takePhoto(int width,int height,string extraData)
	{
		#if NO_ZXING
		#else
		PCommonLogic.CallPlatformMethod("takePhoto",width.ToString(),height.ToString(),extraData);
		#endif
	}
	
	public static void pickPhoto(int width,int height,string extraData)
	{
		#if NO_ZXING
		#else
		PCommonLogic.CallPlatformMethod("pickPhoto",width.ToString(),height.ToString(),extraData);
		#endif
	}
	
	public static void uploadPhoto(string filePath,string extraData)
	{
		#if NO_ZXING
		#else
		PCommonLogic.CallPlatformMethod("uploadPhoto",filePath,extraData);
		#endif
	}
	
	public static void deletePhoto(string fileId,string extraData)
	{
		#if NO_ZXING
		#else
		PCommonLogic.CallPlatformMethod("deletePhoto",fileId,extraData);
		#endif
	}
	
	public static void queryPhoto(string fileId,string extraData)
	{
		#if NO_ZXING
		#else
		PCommonLogic.CallPlatformMethod("queryPhoto",fileId,extraData);
		#endif
	}
	
	public static void downloadPhoto(string fileId,string imgUrl,string extraData)
	{
		#if NO_ZXING
		#else
		PCommonLogic.CallPlatformMethod("downloadPhoto",fileId,imgUrl,extraData);
		#endif
	}
	
	public static void uploadFile(int fileType,string filePath,string extraData)
	{
		#if NO_ZXING
		#else
		PCommonLogic.CallPlatformMethod("uploadFile",fileType.ToString(),filePath,extraData);
		#endif
	}
	
	public static void deleteFile(string fileId,string extraData)
	{
		#if NO_ZXING
		#else
		PCommonLogic.CallPlatformMethod("deleteFile",fileId,extraData);
		#endif
	}
	
	public static void queryFile(string fileId,string extraData)
	{
		#if NO_ZXING
		#else
		PCommonLogic.CallPlatformMethod("queryFile",fileId,extraData);
		#endif
	}
	
	public static void downloadFile(string fileId,string fileUrl,string extraData)
	{
		#if NO_ZXING
		#else
		PCommonLogic.CallPlatformMethod("downloadFile",fileId,fileUrl,extraData);
		#endif
	}
}
