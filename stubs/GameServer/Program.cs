// Stand-in for the game server: dotnet run --project stubs/GameServer -- [port] [httpPort] [world.json]
using System;
using System.IO;
using System.Threading;

/// <summary>
/// Starts a GameServer, then pushes each non-blank console line to it until input closes.
/// </summary>
internal static class Program
{
    private static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 9527;
        int httpPort = args.Length > 1 ? int.Parse(args[1]) : 9528;
        string worldPath = args.Length > 2 ? args[2] : Path.Combine(AppContext.BaseDirectory, "world.json");
        GameServer server = new GameServer(port, httpPort, worldPath);
        server.Start();
        Console.WriteLine("GameServer: TCP 127.0.0.1:" + port + ", voice http://127.0.0.1:" + httpPort + "/record/, world " + worldPath
            + ". Type <NotiName> <json> to push a notification.");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length > 0)
            {
                server.Push(line);
            }
        }
        Thread.Sleep(Timeout.Infinite);
    }
}
