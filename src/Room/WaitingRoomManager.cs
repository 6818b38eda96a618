using System.Collections;
using System.Collections.Generic;
using SDO;
using UnityEngine;

public class RoleRoomDetail
{
    public RoomRoleGeneralInfo generalInfo;
    public PlayerPublicInfo player;
    public bool isHost;
}

public class RoomInfo
{
    public int nRoomId;
    public string nRoomName;
    public List<RoleRoomDetail> nRoomPlayers = new List<RoleRoomDetail>();
    public int waitingRoomSceneId;
    public bool HasTeam;

    /// <summary>
    /// Whether the logged-in role hosts the room.
    /// </summary>
    public bool isHost
    {
        get { return nRoomPlayers.Exists(p => p.isHost && p.generalInfo.nRoleID == RoleManager.instance.RoleId); }
    }
}

/// <summary>
/// The song a room plays; a casual room has none.
/// </summary>
public class SongInfo
{
}

/// <summary>
/// Keeps the room the server put the role in, and opens its panel.
/// </summary>
public class WaitingRoomManager : NetSingletonMonoBehaviour<WaitingRoomManager>
{
    public RoomInfo roomInfo = new RoomInfo();

    public static string GetRoomIdString(int roomId)
    {
        return roomId.ToString("D6");
    }

    void RMSEnterRoomNoti(RMSEnterRoomNoti noti)
    {
        roomInfo = noti.roomInfo;
        UIManager.instance.AddPanelAsync(UIPath.LeisureWaitingRoomPanel);
    }
}

/// <summary>
/// What the room proxy calls on its panel.
/// </summary>
public interface IWaitingRoomProxy
{
    void SetRoomInfo(RoomInfo roomInfo, SongInfo song, string sceneName, string sceneIcon);
    void SetDetail(long roleId, RoleRoomDetail detail);
}

/// <summary>
/// What the 3D room proxy calls on its panel.
/// </summary>
public interface IRoom3DProxy
{
    void SitDown(bool sit);
}

/// <summary>
/// The room's server side for the panel: its info once it starts, kicks and the exit.
/// </summary>
public class LeisureWaitingRoomProxy : MonoBehaviour
{
    IWaitingRoomProxy panel;

    void Start()
    {
        panel = GetComponent<IWaitingRoomProxy>();
        panel.SetRoomInfo(WaitingRoomManager.instance.roomInfo, null, null, null);
    }

    public void OpenModifyRoomInfoHandler()
    {
        UIManager.instance.AddPanelAsync(UIPath.ModifyRoomInfoPanel);
    }

    public void KickPlayer(long roleId)
    {
        StartCoroutine(KickPlayerNet(roleId));
    }

    IEnumerator KickPlayerNet(long roleId)
    {
        RoomInfo room = WaitingRoomManager.instance.roomInfo;
        var net = new WaitForResp<RMSKickPlayerReq, RMSKickPlayerResp>(new RMSKickPlayerReq { nRoomId = room.nRoomId, nRoleID = roleId }, true);
        yield return StartCoroutine(net);
        if (!net.error.HasValue && net.resp.nErrorCode == 0)
        {
            room.nRoomPlayers.RemoveAll(p => p.generalInfo.nRoleID == roleId);
            panel.SetDetail(roleId, null);
        }
    }

    /// <summary>
    /// Tells the server the role leaves, forgets the room and closes the panel.
    /// </summary>
    public void ExitRoom()
    {
        WaitingRoomManager manager = WaitingRoomManager.instance;
        new WaitForResp<RMSExitRoomReq, RMSExitRoomResp>(new RMSExitRoomReq { nRoomId = manager.roomInfo.nRoomId, nRoleID = RoleManager.instance.RoleId });
        manager.roomInfo = new RoomInfo();
        UIManager.instance.ClosePanel(gameObject);
    }
}

/// <summary>
/// The role in the room's 3D scene: the joystick moves it at speed, and it leaves a seat or mount.
/// The scene seats or mounts it; the renderer's stand-in never does.
/// </summary>
public class LeisureRoom3DProxy : MonoBehaviour
{
    public bool MyPlayerOnSeat;
    public bool MyPlayerOnSelfMount;
    public bool MyPlayerOnOtherMount;
    public Vector3 MyRolePosition;
    public float speed = 3;
    Vector3 moveDirection;

    public void MyRoleMove(Vector3 direction)
    {
        moveDirection = direction;
    }

    public void MyRoleStop()
    {
        moveDirection = Vector3.zero;
    }

    void Update()
    {
        MyRolePosition += moveDirection * (speed * Time.deltaTime);
    }

    public void MyRoleLevel()
    {
        MyPlayerOnSeat = false;
        MyPlayerOnSelfMount = false;
        MyPlayerOnOtherMount = false;
        GetComponent<IRoom3DProxy>().SitDown(false);
    }

    /// <summary>
    /// Opens the list of players to invite to the seat or mount.
    /// </summary>
    public void InvitationBtnHandler()
    {
        UIManager.instance.AddPanelAsync(UIPath.InvitationPanel);
    }
}
