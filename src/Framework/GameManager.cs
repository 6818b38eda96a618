/*
 * Keeps two pieces of shared state. One is the game's current state, whose setter calls every
 * registered listener with the old and new state. The other is a server clock, which TimeManager
 * extrapolates from the last time it was set; until SetServerTime is called, it counts from this
 * machine's UTC time at the moment the singleton is created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public enum GameState { None, Login, Lobby, GamePlay }

public class GameManager : Singleton<GameManager>
{
    public List<Action<GameState, GameState>> GameStateChangeAction = new List<Action<GameState, GameState>>();
    GameState mState;

    public GameState state
    {
        get { return mState; }
        set
        {
            GameState oldState = mState;
            mState = value;
            // Listeners run on every assignment, even when the new state equals the old one.
            GameStateChangeAction.Execute(oldState, value);
        }
    }
}

/// <summary>
/// The server's clock: the time the login reply gave, plus the time since.
/// </summary>
public class TimeManager : Singleton<TimeManager>
{
    int serverSeconds = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    float syncTime = Time.realtimeSinceStartup;

    public void SetServerTime(int seconds)
    {
        serverSeconds = seconds;
        syncTime = Time.realtimeSinceStartup;
    }

    public int GetServerSeconds()
    {
        // For example, a server time of 1000 set at realtime 20.0 reads as 1003 at realtime 23.7,
        // since elapsed seconds are truncated.
        return serverSeconds + (int)(Time.realtimeSinceStartup - syncTime);
    }

    public DateTime GetServerTime()
    {
        // The Unix seconds are shown in this machine's local time zone.
        return DateTimeOffset.FromUnixTimeSeconds(GetServerSeconds()).LocalDateTime;
    }
}
