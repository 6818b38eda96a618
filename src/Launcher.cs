using System.Collections;
using SDO;
using UnityEngine;

/// <summary>
/// The start scene's one object: connects, logs in with Const's account, fills the role's managers
/// from the reply, loads chat and mail, and opens the side menu.
/// </summary>
public class Launcher : MonoBehaviour
{
    IEnumerator Start()
    {
        // The room manager lives in the start scene, so a room notification finds it from the start.
        gameObject.AddComponent<WaitingRoomManager>();
        GameManager.instance.state = GameState.Login;
        yield return StartCoroutine(NetManager.instance.Connect());
        var net = new WaitForResp<PDBRoleLoginReq, PDBRoleLoginResp>(new PDBRoleLoginReq { account = Const.Account }, true);
        yield return StartCoroutine(net);
        if (net.error.HasValue)
        {
            yield break;
        }
        PDBRoleLoginResp resp = net.resp;
        if (resp.nErrorCode != 0)
        {
            MessageBoxManager.instance.ShowMessage(string.Format(StringTableReader.instance.GetItem("login_refused"), Const.Account));
            yield break;
        }
        RoleManager.instance.myPlayerData.publicInfo = resp.stPublicInfo;
        ItemProxy.instance.SetCounts(resp.arrItem);
        foreach (FriendInfo friend in resp.arrFriend)
        {
            FriendManager.instance.friendNickNames[friend.nRoleID] = friend.strNickName;
        }
        FriendManager.instance.blackList = resp.arrBlackList;
        TimeManager.instance.SetServerTime(resp.nServerTime);
        GuideProxy.instance.curType = resp.nGuideType;
        GuideProxy.instance.step = resp.nGuideStep;
        GameManager.instance.state = GameState.Lobby;
        RoleManager.instance.OnRoleLoginAction.Execute();
        yield return StartCoroutine(ChatManager.instance.LoadChat());
        yield return StartCoroutine(ChatManager.instance.LoadMail());
        UIManager.instance.AddPanelAsync(UIPath.LeftMenuPanel);
    }
}
