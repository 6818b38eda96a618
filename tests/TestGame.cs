using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LitJson;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the host: a fresh server stand-in on free loopback ports from world.json (edited by a
/// test), the start scene's Launcher, and the frame loop.
/// </summary>
public static class TestGame
{
    static readonly string[] SceneRoots = { "Launcher", "NetManager", "UIManager", "ChatManager", "RoleManager", "SDKManager", "CoroutineProvider", "TooltipsManager" };

    public static GameServer Server { get; private set; }

    /// <summary>
    /// Logs in as account and runs until the side menu is open (or the start has failed).
    /// </summary>
    public static void Start(Action<JsonData> editWorld = null, string account = "alice")
    {
        if (Server != null)
        {
            Server.Stop();
        }
        foreach (string root in SceneRoots)
        {
            UnityEngine.Object.Destroy(GameObject.Find(root));
        }
        JsonData world = JsonMapper.ToObject(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "world.json")));
        if (editWorld != null)
        {
            editWorld(world);
        }
        string worldPath = Path.GetTempFileName();
        File.WriteAllText(worldPath, world.ToJson());
        int port = FreePort();
        int httpPort = FreePort();
        Server = new GameServer(port, httpPort, worldPath);
        File.Delete(worldPath);
        Server.Start();
        Const.ServerPort = port;
        Const.ChatRecordUploadUrl = "http://127.0.0.1:" + httpPort + "/record/upload";
        Const.ChatRecordDownloadUrl = "http://127.0.0.1:" + httpPort + "/record/";
        Const.Account = account;
        Const.RespTimeOut = 600;
        new GameObject("Launcher").AddComponent<Launcher>();
        Pump(() => Panel("LeftMenuPanel") != null || Panel("MessageBoxPanel") != null);
        Wait(0.5f);
    }

    static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Runs frames until the condition holds, for at most 10 real seconds.
    /// </summary>
    public static bool Pump(Func<bool> until)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!until())
        {
            if (watch.Elapsed.TotalSeconds > 10)
            {
                return false;
            }
            EngineLoop.Frame(0.05f);
            Thread.Sleep(1);
        }
        return true;
    }

    /// <summary>
    /// Runs frames for seconds of game time.
    /// </summary>
    public static void Wait(float seconds)
    {
        for (float time = 0; time < seconds; time += 0.05f)
        {
            EngineLoop.Frame(0.05f);
            Thread.Sleep(1);
        }
    }

    /// <summary>
    /// Runs a coroutine on the ChatManager to its end.
    /// </summary>
    public static void Run(IEnumerator routine)
    {
        bool done = false;
        ChatManager.instance.StartCoroutine(Then(routine, () => done = true));
        Xunit.Assert.True(Pump(() => done));
    }

    static IEnumerator Then(IEnumerator routine, Action then)
    {
        yield return routine;
        then();
    }

    public static GameObject Panel(string path)
    {
        return GameObject.Find("UIManager/" + path);
    }

    public static void Click(string path)
    {
        UICamera.Notify(Panel(path), "OnClick", null);
        Wait(0.2f);
    }

    public static string Label(string path)
    {
        return Panel(path).GetComponent<UILabel>().text;
    }

    public static string Message()
    {
        return Panel("MessageBoxPanel") == null ? null : Label("MessageBoxPanel/TextLabel");
    }
}
