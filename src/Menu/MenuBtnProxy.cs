using System.Collections;
using System.Collections.Generic;
using SDO;
using UnityEngine;

/// <summary>
/// What the menu's proxy may call on its panel.
/// </summary>
public interface IMenuBtnProxy
{
}

/// <summary>
/// Opens the panels behind the side menu's buttons.
/// </summary>
public class MenuBtnProxy : MonoBehaviour
{
    public void OpenMyInfo()
    {
        UIManager.instance.AddPanelAsync(UIPath.MyInfoPanel);
    }

    public void OpenWelfare()
    {
        UIManager.instance.AddPanelAsync(UIPath.WelfarePanel);
    }

    public void OpenBag()
    {
        UIManager.instance.AddPanelAsync(UIPath.BagPanel);
    }

    public void OpenStore()
    {
        UIManager.instance.AddPanelAsync(UIPath.StorePanel);
    }

    /// <summary>
    /// A role with no guild gets the guild list to join one.
    /// </summary>
    public void OpenGuild()
    {
        if (RoleManager.instance.myPlayerData.publicInfo.GuildID == 0)
        {
            JoinGuildProxy.instance.ShowJoinGuildPanel();
        }
        else
        {
            UIManager.instance.AddPanelAsync(UIPath.GuildPanel);
        }
    }

    public void OpenSetting()
    {
        UIManager.instance.AddPanelAsync(UIPath.SettingPanel);
    }

    public void OpenMail()
    {
        UIManager.instance.AddPanelAsync(UIPath.MailPanel);
    }
}

public class GardenProxy : Singleton<GardenProxy>
{
    public void ShowGardenPanel(bool visit)
    {
        UIManager.instance.AddPanelAsync(UIPath.GardenPanel);
    }
}

public static class FateProxy
{
    public static void ShowFatePanel()
    {
        UIManager.instance.AddPanelAsync(UIPath.FatePanel);
    }
}

public enum LockIndex { tujian, hongbao, chengjiu }

public class NoticProxy : Singleton<NoticProxy>
{
    readonly Dictionary<string, int> unlockLevels = ConfigTable.Load<int>("FunctionUnlock");

    /// <summary>
    /// true, with a message, while the function is still locked for the role's level.
    /// </summary>
    public bool IsUnLockShowMessage(LockIndex index)
    {
        int level = ConfigTable.Get(unlockLevels, index);
        if (RoleManager.instance.myPlayerData.publicInfo.Level < level)
        {
            MessageBoxManager.instance.ShowMessage(string.Format(StringTableReader.instance.GetItem("function_locked"), level));
            return true;
        }
        return false;
    }
}

public class PokedexMainProxy : Singleton<PokedexMainProxy>
{
    public void showPokedexMainPanel()
    {
        UIManager.instance.AddPanelAsync(UIPath.PokedexMainPanel);
    }
}

public class AchievementProxy : Singleton<AchievementProxy>
{
    public List<int> finishedIds = new List<int>();

    /// <summary>
    /// Asks the server for the role's achievements, then opens their panel.
    /// </summary>
    public IEnumerator AchievementInfoReq(long roleId)
    {
        var net = new WaitForResp<PDBAchievementInfoReq, PDBAchievementInfoResp>(new PDBAchievementInfoReq { nRoleID = roleId }, true);
        yield return net;
        if (!net.error.HasValue && net.resp.nErrorCode == 0)
        {
            finishedIds = net.resp.arrFinishedID;
            UIManager.instance.AddPanelAsync(UIPath.AchievementPanel);
        }
    }
}
