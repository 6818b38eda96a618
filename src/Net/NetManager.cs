/*
 * Connect must finish first: until then, and after a disconnect, socket is null and Send returns
 * false. Send numbers each request and keeps its callback in waiting. Update runs once per frame,
 * moves whatever the socket has ready into received, cuts it at newlines and dispatches each whole
 * line. Disconnect closes the socket, drops any partial input and calls every waiting callback
 * with RespErrorType.Disconnected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using LitJson;
using UnityEngine;

/// <summary>
/// TCP to the game server, one JSON message a line: {"name","seq","data"}. A reply carries its
/// request's seq; a notification (seq 0) goes to every registered GameObject through the method
/// named after it.
/// </summary>
public class NetManager : SingletonMonoBehaviour<NetManager>
{
    Socket socket;
    int lastSeq;
    readonly byte[] readBuffer = new byte[8192];
    readonly List<byte> received = new List<byte>();
    readonly Dictionary<int, Action<string, RespErrorType?>> waiting = new Dictionary<int, Action<string, RespErrorType?>>();
    readonly List<GameObject> receivers = new List<GameObject>();

    public IEnumerator Connect()
    {
        TcpClient client = new TcpClient();
        Task connecting = client.ConnectAsync(Const.ServerHost, Const.ServerPort);
        // The task is polled once per frame, so the main thread never blocks while connecting.
        while (!connecting.IsCompleted)
        {
            yield return null;
        }
        if (connecting.IsFaulted)
        {
            // A failed connect leaves socket null, and the coroutine ends normally; the cause is
            // the task's inner exception.
            Debug.LogError("connect " + Const.ServerHost + ":" + Const.ServerPort + " failed: " + connecting.Exception.InnerException.Message);
            client.Close();
        }
        else
        {
            socket = client.Client;
        }
    }

    public void Register(GameObject go)
    {
        if (!receivers.Contains(go))
        {
            receivers.Add(go);
        }
    }

    /// <summary>
    /// false when the request cannot leave; otherwise onResp gets the reply's data, or the error
    /// when the connection is lost first.
    /// </summary>
    public bool Send(string name, object data, Action<string, RespErrorType?> onResp)
    {
        if (socket == null)
        {
            return false;
        }
        // Sequence numbers start at 1, so a request never uses 0, the number that marks a
        // notification.
        int seq = ++lastSeq;
        string line = "{\"name\":\"" + name + "\",\"seq\":" + seq + ",\"data\":" + JsonMapper.ToJson(data) + "}\n";
        try
        {
            socket.Send(Encoding.UTF8.GetBytes(line));
        }
        catch (SocketException)
        {
            Disconnect();
            return false;
        }
        // The callback is kept only after the write succeeds; a failed write returns false, and
        // its callback is never called.
        waiting[seq] = onResp;
        return true;
    }

    void Update()
    {
        try
        {
            // Poll with a zero timeout does not block, and the loop reads until nothing more is
            // ready; a read of 0 bytes means the peer closed the connection.
            while (socket != null && socket.Poll(0, SelectMode.SelectRead))
            {
                int count = socket.Receive(readBuffer);
                if (count == 0)
                {
                    Disconnect();
                    return;
                }
                // Bytes are kept until a newline arrives, so a message split across reads or
                // frames is joined before parsing.
                received.AddRange(new ArraySegment<byte>(readBuffer, 0, count));
            }
        }
        catch (SocketException)
        {
            Disconnect();
            return;
        }
        int end;
        // Every complete line is dispatched in order within the same frame, and an incomplete tail
        // stays in received.
        while ((end = received.IndexOf((byte)'\n')) >= 0)
        {
            string line = Encoding.UTF8.GetString(received.GetRange(0, end).ToArray());
            received.RemoveRange(0, end + 1);
            Dispatch(JsonMapper.ToObject(line));
        }
    }

    void Dispatch(JsonData message)
    {
        string name = (string)message["name"];
        int seq = (int)message["seq"];
        // data is turned back into JSON text so each callback can map it into its own response
        // type.
        string data = message["data"].ToJson();
        Action<string, RespErrorType?> onResp;
        if (seq != 0)
        {
            // A reply whose seq has no waiting callback is dropped.
            if (waiting.TryGetValue(seq, out onResp))
            {
                waiting.Remove(seq);
                onResp(data, null);
            }
            return;
        }
        // The notification's type is found by name in the SDO namespace of this assembly: a name N
        // maps to type SDO.N.
        Type notiType = typeof(NetManager).Assembly.GetType("SDO." + name);
        if (notiType == null)
        {
            Debug.LogWarning("unknown notification " + name);
            return;
        }
        object noti = JsonMapper.ToObject(data, notiType);
        // Destroyed GameObjects compare equal to null in Unity and are dropped here; looping over
        // a copy lets a receiver register others during dispatch.
        receivers.RemoveAll(go => go == null);
        foreach (GameObject go in receivers.ToArray())
        {
            if (go != null)
            {
                go.SendMessage(name, noti, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    void Disconnect()
    {
        socket.Close();
        socket = null;
        received.Clear();
        // The callbacks are copied and waiting is cleared before any of them runs, so each is
        // called exactly once with the Disconnected error.
        List<Action<string, RespErrorType?>> lost = new List<Action<string, RespErrorType?>>(waiting.Values);
        waiting.Clear();
        foreach (Action<string, RespErrorType?> onResp in lost)
        {
            onResp(null, RespErrorType.Disconnected);
        }
    }
}
