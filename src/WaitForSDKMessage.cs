/*
 * Builds one SDK request that a coroutine can yield on. Each instance takes the next sequence
 * number, and the named constructor writes that number and the function name into the request
 * JSON. SendMessage hands the object to SDKManager, and Complete later stores the result code and
 * response, which ends the wait.
 */
using System.Collections;
using UnityEngine;
using LitJson;

public class WaitForSDKMessage : IEnumerator
{
   
    private int mMessageIndex;
    /// <summary>
    /// 调用接口名字
    /// </summary>
    private string mFunName;
    private bool	  completed 	= false;
	internal int	  mCode;
	internal JsonData mRespData;

    protected JsonData  mReqData    = new JsonData(); // 请求参数


	private static int totalIndex   = 0;

    /// <summary>
    /// 构造方法生成顺序id
    /// </summary>
    public WaitForSDKMessage()
    {
        // 让每个WaitForMessage都有一个固定的index标记
        mMessageIndex = totalIndex;
        // Indices start at 0 and rise per instance; the plain constructor also uses up one.
        totalIndex++;
    }

    /// <summary>
    /// 具备方法名的构造方法
    /// </summary>
    /// <param name="funName"></param>
    public WaitForSDKMessage( string funName ) : this()
    {
        this.mFunName = funName;
        // The index is stored as a string, so 5 becomes "5".
        mReqData["messageIndex"] = mMessageIndex.ToString();
        mReqData["funcName"] = mFunName;
    }

    internal virtual void Complete(int code, JsonData respData)
    {
        mCode = code;
        mRespData = respData;
        // Set last, so the code and response are already stored once MoveNext returns false.
        completed = true;
    }

	// error码 可以用来表明是成功还是失败
	public int ErrorCode
	{
		get
		{
			return mCode;
		}
    }

    internal int MessageIndex
    {
        get
        {
            return mMessageIndex;
        }
    }

    internal JsonData ReqData
    {
        get
        {
            return mReqData;
        }
    }

    internal string FunName
    {
        get
        {
            return mFunName;
        }
    }

    public void SendMessage()
    {
        SDKManager.SendMessageToSDK(this);
    }

    #region IEnumerator 方法

    public object Current
    {
        get { return null; }
    }

    public bool MoveNext()
    {
        // 返回true表示需要等待,直到MoveNext返回false，表示通知接收到.
        return !completed;
    }

    public void Reset()
    {
    }
    #endregion

}
