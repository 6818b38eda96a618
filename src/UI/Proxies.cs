using System.Collections.Generic;
using System.IO;
using SDO;
using UnityEngine;

public enum RedpointType { HandbookBtn, MiddlePart_Mail, Mail_Receive_Stamina, Handbook_Chat }

/// <summary>
/// The counts the red points show, by place.
/// </summary>
public class RedpointProxy : Singleton<RedpointProxy>
{
    public Dictionary<RedpointType, int> points = new Dictionary<RedpointType, int>();

    public void SetPointInfo(RedpointType type, int count)
    {
        points[type] = count;
    }
}

public class GotNewMailHint
{
    public MailType mailType;

    public GotNewMailHint(MailType mailType)
    {
        this.mailType = mailType;
    }
}

/// <summary>
/// The hints waiting to be shown, the urgent ones first.
/// </summary>
public class HintProxy : Singleton<HintProxy>
{
    public List<GotNewMailHint> hints = new List<GotNewMailHint>();

    public void Register(GotNewMailHint hint, bool urgent)
    {
        hints.Insert(urgent ? 0 : hints.Count, hint);
    }
}

public enum GuideType { None, CompositeGuide, AvatarLevelUpGuide, AddPlayerInfo, GameGoGuide, GameSetGuide, InfoTabelGuide, GetLover, ChatGuide }

public enum GuideStep { Step_1 = 1, Step_2 = 2 }

/// <summary>
/// The running tutorial and its step, from the login reply.
/// </summary>
public class GuideProxy : Singleton<GuideProxy>
{
    public GuideType curType;
    public int step;

    public void Next()
    {
        step++;
    }

    /// <summary>
    /// The chat guide moves on when the player does its step.
    /// </summary>
    public void task_ChatWord(GuideStep guideStep)
    {
        if (curType == GuideType.ChatGuide && step == (int)guideStep)
        {
            Next();
        }
    }
}

public class MissionProxy : Singleton<MissionProxy>
{
    /// <summary>
    /// Tells the server the player did something a task counts.
    /// </summary>
    public void sendTaskAction(PlayerActionDef action)
    {
        new WaitForResp<PDBTaskActionReq, PDBTaskActionResp>(new PDBTaskActionReq { nRoleID = RoleManager.instance.RoleId, action = action });
    }
}

public enum MultiExternalPackage { UI }

public class PreLoadManager : Singleton<PreLoadManager>
{
    /// <summary>
    /// true when the package's resources are on this device; else says it is still loading.
    /// </summary>
    public bool CheckAndLoadPackage(MultiExternalPackage package)
    {
        if (Directory.Exists(Path.Combine(System.AppContext.BaseDirectory, "Resources", package.ToString())))
        {
            return true;
        }
        MessageBoxManager.instance.ShowMessage(StringTableReader.instance.GetItem("package_loading"));
        return false;
    }
}

public class RedPacketProxy : Singleton<RedPacketProxy>
{
    public int selectedRedPacketId;

    public void ShowRedPacketPanel()
    {
        UIManager.instance.AddPanelAsync(UIPath.RedPacketPanel);
    }

    /// <summary>
    /// A red packet clicked in the chat opens the red packet panel on it.
    /// </summary>
    public void ClickChatManager(int redPacketId)
    {
        selectedRedPacketId = redPacketId;
        ShowRedPacketPanel();
    }
}
