// The Unity player's part, and no more: it creates the start scene's Launcher, runs the frame loop
// about 30 times a second, delivers input lines to widgets through UICamera.Notify, and after each
// line prints the screen (the open panels and the text of their active labels) in the renderer's place.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

class Program
{
    /// <summary>
    /// Seconds per simulated frame; Run advances the engine by this step and sleeps about as long,
    /// so 1/30 gives roughly 33 ms per frame.
    /// </summary>
    const float FrameTime = 1 / 30f;

    static void Main(string[] args)
    {
        // The first argument is the account; the port overrides below apply only with three or
        // more arguments, so exactly two leaves the ports at Const's defaults.
        if (args.Length > 0)
        {
            Const.Account = args[0];
        }
        if (args.Length > 2)
        {
            Const.ServerPort = int.Parse(args[1]);
            Const.ChatRecordUploadUrl = "http://127.0.0.1:" + args[2] + "/record/upload";
            Const.ChatRecordDownloadUrl = "http://127.0.0.1:" + args[2] + "/record/";
        }
        ConcurrentQueue<string> input = new ConcurrentQueue<string>();
        // Console input is read on its own thread so the frame loop never waits on it; the end of
        // input queues "quit", and IsBackground keeps this thread from holding the process open
        // once Main returns.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                input.Enqueue(line);
            }
            input.Enqueue("quit");
        }) { IsBackground = true }.Start();

        new GameObject("Launcher").AddComponent<Launcher>();
        // About 45 frames run before the first print, so the Launcher's start-up coroutine can
        // advance.
        Run(1.5f);
        PrintScreen();
        while (true)
        {
            string line;
            // With no line waiting, one frame runs and the queue is polled again.
            if (!input.TryDequeue(out line))
            {
                Run(FrameTime);
                continue;
            }
            string[] words = line.Trim().Split(' ');
            if (words[0] == "quit")
            {
                return;
            }
            // An empty line splits to a single empty word, so it lands here and is skipped.
            if (words.Length < 2)
            {
                continue;
            }
            // The path is tried under UIManager first and then as given; for example "click
            // ChatPanel/SendBtn" looks for "UIManager/ChatPanel/SendBtn" first. GameObject.Find
            // returns only active objects.
            GameObject go = GameObject.Find("UIManager/" + words[1]) ?? GameObject.Find(words[1]);
            if (go == null)
            {
                Console.WriteLine("nothing active at " + words[1]);
                continue;
            }
            switch (words[0])
            {
                case "click": UICamera.Notify(go, "OnClick", null); break;
                // drag reads words 2 and 3 as the x and y of the delta.
                case "drag": UICamera.Notify(go, "OnDrag", new Vector2(float.Parse(words[2]), float.Parse(words[3]))); break;
                case "release": UICamera.Notify(go, "OnPress", false); break;
                case "tooltip": UICamera.Notify(go, "OnTooltip", words[2] == "on"); break;
                // continue skips the settle-and-print step below, so only a known command prints
                // the screen again.
                default: Console.WriteLine("commands: click|release <path>, drag <path> <x> <y>, tooltip <path> on|off, quit"); continue;
            }
            // About 15 frames run so the command's effects can reach the labels before they are
            // printed.
            Run(0.5f);
            PrintScreen();
        }
    }

    static void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += FrameTime)
        {
            EngineLoop.Frame(FrameTime);
            Thread.Sleep((int)(FrameTime * 1000));
        }
    }

    static void PrintScreen()
    {
        Console.WriteLine("---- screen ----");
        GameObject ui = GameObject.Find("UIManager");
        for (int i = 0; ui != null && i < ui.transform.childCount; i++)
        {
            Transform panel = ui.transform.GetChild(i);
            // Only active panels are printed, and GetComponentsInChildren with false skips
            // inactive labels under them.
            if (panel.gameObject.activeSelf)
            {
                Console.WriteLine("[" + panel.gameObject.name + "]");
                foreach (UILabel label in panel.gameObject.GetComponentsInChildren<UILabel>(false))
                {
                    if (label.text != string.Empty)
                    {
                        Console.WriteLine("  " + PathIn(panel, label.transform) + ": " + label.text);
                    }
                }
            }
        }
    }

    static string PathIn(Transform panel, Transform t)
    {
        // The result is the label's path below its panel: a label at Panel/Top/Title gives
        // "Top/Title", and the panel itself gives its own name.
        return t == panel ? panel.gameObject.name : t.parent == panel ? t.gameObject.name : PathIn(panel, t.parent) + "/" + t.gameObject.name;
    }
}
