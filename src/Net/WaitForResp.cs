using System.Collections;
using LitJson;
using UnityEngine;

public enum RespErrorType { NotConnected, Disconnected, TimeOut }

/// <summary>
/// Sends the request at once; as a coroutine it waits until resp holds the reply, or error says why
/// it cannot arrive. showError shows such a failure to the player.
/// </summary>
public class WaitForResp<TReq, TResp> : IEnumerator
{
    readonly bool showError;
    readonly float deadline;
    bool done;

    public TResp resp;
    public RespErrorType? error;

    public WaitForResp(TReq req, bool showError = false)
    {
        this.showError = showError;
        deadline = Time.realtimeSinceStartup + Const.RespTimeOut;
        if (!NetManager.instance.Send(typeof(TReq).Name, req, OnResp))
        {
            Fail(RespErrorType.NotConnected);
        }
    }

    void OnResp(string data, RespErrorType? e)
    {
        if (done)
        {
            return;
        }
        if (e.HasValue)
        {
            Fail(e.Value);
            return;
        }
        resp = JsonMapper.ToObject<TResp>(data);
        done = true;
    }

    void Fail(RespErrorType e)
    {
        error = e;
        done = true;
        if (showError)
        {
            MessageBoxManager.instance.ShowMessage(StringTableReader.instance.GetItem("net_" + e));
        }
    }

    public object Current { get { return null; } }

    public bool MoveNext()
    {
        if (!done && Time.realtimeSinceStartup > deadline)
        {
            Fail(RespErrorType.TimeOut);
        }
        return !done;
    }

    public void Reset()
    {
    }
}
