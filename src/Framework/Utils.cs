/*
 * Small helpers shared across the game: adds to action lists that skip duplicates, invoking those
 * lists over a snapshot, a dictionary upsert, a mutable box, a coroutine wait in real time, the
 * persistent data folder path, folder clearing and file saving, and a thin wrapper over Unity's
 * Debug log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class WeakAction
{
    public static void Add(List<Action> actions, Action action)
    {
        // Contains uses delegate equality, so the same method on the same target is added only
        // once.
        if (!actions.Contains(action))
        {
            actions.Add(action);
        }
    }

    public static void Add<T1, T2>(List<Action<T1, T2>> actions, Action<T1, T2> action)
    {
        if (!actions.Contains(action))
        {
            actions.Add(action);
        }
    }
}

public static class CollectionExtensions
{
    /// <summary>
    /// Calls each action on a copy of the list, so an action may add or remove others.
    /// </summary>
    public static void Execute(this List<Action> actions)
    {
        // ToArray takes a snapshot: an action removed during the loop still runs this time, and
        // one added runs from the next call.
        foreach (Action action in actions.ToArray())
        {
            action();
        }
    }

    public static void Execute<T>(this List<Action<T>> actions, T arg)
    {
        foreach (Action<T> action in actions.ToArray())
        {
            action(arg);
        }
    }

    public static void Execute<T1, T2>(this List<Action<T1, T2>> actions, T1 arg1, T2 arg2)
    {
        foreach (Action<T1, T2> action in actions.ToArray())
        {
            action(arg1, arg2);
        }
    }

    /// <summary>
    /// Adds the value, or replaces the value of a key that is already there.
    /// </summary>
    public static void TryAddValue<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
    {
        // Setting through the indexer replaces an existing value, where Dictionary.Add would
        // throw.
        dictionary[key] = value;
    }
}

public class RefData<T>
{
    public T data;
}

/// <summary>
/// Waits real seconds, whatever the game's time scale.
/// </summary>
public class WaitForRealSecends : IEnumerator
{
    readonly float endTime;

    public WaitForRealSecends(float seconds)
    {
        // The deadline is fixed when the object is constructed, so the wait counts from
        // construction, not from the first yield.
        endTime = Time.realtimeSinceStartup + seconds;
    }

    public object Current { get { return null; } }

    public bool MoveNext()
    {
        // Unity resumes the coroutine once this returns false; realtimeSinceStartup ignores
        // Time.timeScale.
        return Time.realtimeSinceStartup < endTime;
    }

    public void Reset()
    {
    }
}

public static class Util
{
    public static string DataPath
    {
        get { return Application.persistentDataPath + "/"; }
    }
}

public static class FileUtils
{
    public static void clearFolder(string path)
    {
        // A missing folder is left missing; an existing one is emptied by deleting it with its
        // contents and recreating it.
        if (Directory.Exists(path))
        {
            Directory.Delete(path, true);
            Directory.CreateDirectory(path);
        }
    }

    public static bool SaveAbsoluteFile(string path, byte[] bytes)
    {
        try
        {
            // Missing parent folders are created first; any exception is logged and reported as
            // false.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
            return false;
        }
    }
}

namespace sdolib
{
    public static class DebugerLog
    {
        public static void Log(string message)
        {
            Debug.Log(message);
        }

        public static void LogError(string message)
        {
            Debug.LogError(message);
        }
    }
}
