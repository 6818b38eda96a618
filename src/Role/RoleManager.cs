/*
 * Keeps the logged-in role's public info, which RoleId and RoleVipLevel read, and runs the short
 * player info popup. ShowSimplePlayerInfo starts a coroutine that sends PDBGetRoleInfoReq through
 * WaitForResp. Only when the reply arrives with nErrorCode 0 does it open the panel and fill its
 * name and level labels. Item notifications go straight to ItemProxy.SetCounts, which overwrites
 * the count of each listed item id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SDO;
using UnityEngine;

public enum SourceChannel { Chat_List, Room }

public class PlayerPublicInfo
{
    public long RoleID;
    public string Nick;
    public int Level;
    public int VipLevel;
    public int RoleNameColor;
    public long GuildID;

    /// <summary>
    /// For example, Level 12 gives "Lv.12".
    /// </summary>
    public string LevelString
    {
        get { return "Lv." + Level; }
    }
}

public class PlayerData
{
    public PlayerPublicInfo publicInfo = new PlayerPublicInfo();
}

/// <summary>
/// The logged-in role, filled from the login reply; its bag follows the server's notifications.
/// </summary>
public class RoleManager : NetSingletonMonoBehaviour<RoleManager>
{
    public PlayerData myPlayerData = new PlayerData();
    public List<Action> OnRoleLoginAction = new List<Action>();

    public long RoleId
    {
        get { return myPlayerData.publicInfo.RoleID; }
    }

    public int RoleVipLevel
    {
        get { return myPlayerData.publicInfo.VipLevel; }
    }

    public void ShowSimplePlayerInfo(long roleId, SourceChannel channel)
    {
        StartCoroutine(ShowSimplePlayerInfoNet(roleId));
    }

    public void ShowRoomSimplePlayerInfo(long roleId)
    {
        ShowSimplePlayerInfo(roleId, SourceChannel.Room);
    }

    /// <summary>
    /// Only the listed items change; every item not in the notification keeps its count.
    /// </summary>
    void PDBUpdateItemNoti(PDBUpdateItemNoti noti)
    {
        ItemProxy.instance.SetCounts(noti.arrItem);
    }

    IEnumerator ShowSimplePlayerInfoNet(long roleId)
    {
        // Passing true makes WaitForResp show a message box when the request is not connected,
        // disconnected or timed out; a nonzero nErrorCode from the server shows nothing here.
        var net = new WaitForResp<PDBGetRoleInfoReq, PDBGetRoleInfoResp>(new PDBGetRoleInfoReq { nRoleID = roleId }, true);
        yield return StartCoroutine(net);
        // error is checked first because on failure resp keeps its default, so reading nErrorCode
        // then would read through null.
        if (!net.error.HasValue && net.resp.nErrorCode == 0)
        {
            PlayerPublicInfo info = net.resp.stPublicInfo;
            UIManager.instance.AddPanelStartAsync(UIPath.SimplePlayerInfoPanel, (GameObject go) =>
            {
                GameUtils.GetComponentInChildrenByName<UILabel>(go, "NameLabel").text = info.Nick;
                GameUtils.GetComponentInChildrenByName<UILabel>(go, "LevelLabel").text = info.LevelString;
            });
        }
    }
}
