/*
 * Opens UI panels by resource path and keeps each open panel as a child of the manager's
 * GameObject. A request starts a coroutine that looks for a child named after the last segment of
 * the path. If there is none, it creates the panel from the prefab in Resources, or as an empty
 * GameObject, and waits a frame. It then hands the panel to the optional callback. UIPath holds
 * the paths that callers pass in, and ClosePanel destroys a panel.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// Each path is relative to a Resources folder. Its last segment, such as "ChatPanel", is the child
/// name that AddPanel looks for, so no two paths may share that segment.
/// </summary>
public static class UIPath
{
    public const string LeftMenuPanel = "UI/LeftMenuPanel";
    public const string JoinGuildPanel = "UI/JoinGuildPanel";
    public const string LeisureWaitingRoomPanel = "UI/LeisureWaitingRoomPanel";
    public const string MessageBoxPanel = "UI/MessageBoxPanel";
    public const string RewardPanel = "UI/RewardPanel";
    public const string BuyItemPanel = "UI/BuyItemPanel";
    public const string SimplePlayerInfoPanel = "UI/SimplePlayerInfoPanel";
    public const string NumberKeyboardPanel = "UI/NumberKeyboardPanel";
    public const string ChatPanel = "UI/ChatPanel";
    public const string FatePanel = "UI/FatePanel";
    public const string LeisureMapPanel = "UI/LeisureMapPanel";
    public const string MyInfoPanel = "UI/MyInfoPanel";
    public const string WelfarePanel = "UI/WelfarePanel";
    public const string BagPanel = "UI/BagPanel";
    public const string StorePanel = "UI/StorePanel";
    public const string GuildPanel = "UI/GuildPanel";
    public const string CreateGuildPanel = "UI/CreateGuildPanel";
    public const string SettingPanel = "UI/SettingPanel";
    public const string MailPanel = "UI/MailPanel";
    public const string GardenPanel = "UI/GardenPanel";
    public const string PokedexMainPanel = "UI/PokedexMainPanel";
    public const string RedPacketPanel = "UI/RedPacketPanel";
    public const string AchievementPanel = "UI/AchievementPanel";
    public const string ModifyRoomInfoPanel = "UI/ModifyRoomInfoPanel";
    public const string InvitationPanel = "UI/InvitationPanel";
}

/// <summary>
/// Opens panels as children of its GameObject from their layouts; a path with no layout opens a
/// blank placeholder named after it (art this build does not have).
/// </summary>
public class UIManager : SingletonBehaviour<UIManager>
{
    public void AddPanelAsync(string path)
    {
        AddPanelStartAsync(path, null);
    }

    /// <summary>
    /// onStart runs once the panel has started; a panel already open is reused.
    /// </summary>
    public void AddPanelStartAsync(string path, Action<GameObject> onStart)
    {
        StartCoroutine(AddPanel(path, onStart));
    }

    IEnumerator AddPanel(string path, Action<GameObject> onStart)
    {
        string name = Path.GetFileName(path);
        // Find with a plain name checks direct children only, so a panel nested deeper is not
        // found and gets created again.
        Transform panel = transform.Find(name);
        if (panel == null)
        {
            GameObject prefab = Resources.Load<GameObject>(path);
            GameObject go = prefab != null ? Instantiate(prefab) : new GameObject(name);
            // Setting parent this way keeps the world position, not the prefab's local layout.
            go.transform.parent = transform;
            panel = go.transform;
            // This frame wait happens only for a new panel, so its Start has run before onStart.
            // For an open panel, onStart runs at once, inside StartCoroutine.
            yield return null;
        }
        if (onStart != null && panel != null)
        {
            onStart(panel.gameObject);
        }
    }

    public void ClosePanel(GameObject panel)
    {
        // Destroy takes effect at the end of the frame. Reopening the same path in that frame
        // finds the dying child and reuses it.
        Destroy(panel);
    }
}
