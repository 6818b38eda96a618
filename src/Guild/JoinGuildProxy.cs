/*
 * Drives the guild-joining panel from outside it. The constructor subscribes to JoinGuildPanel's
 * static events once, when the singleton is first created, and ShowJoinGuildPanel opens the panel,
 * resets the list state and loads page 0. Loaded pages pile up in guilds while total holds the
 * server's count, and a search replaces the list with its results. Server requests run as
 * coroutines on the panel, and each change of list size clears the selection. Joining and
 * contacting the leader both need a guild selected first.
 */
using System.Collections;
using System.Collections.Generic;
using SDO;
using UnityEngine;

/// <summary>
/// Answers JoinGuildPanel's events: pages of guilds from the server, the selection, search by id,
/// applications, and private chat with the selected guild's leader.
/// </summary>
public class JoinGuildProxy : Singleton<JoinGuildProxy>
{
    JoinGuildPanel panel;
    readonly List<GuildInfo> guilds = new List<GuildInfo>();
    int total;
    int nextPage;
    GuildInfo selected;

    public JoinGuildProxy()
    {
        // The handlers use whatever panel holds when an event fires, so they need
        // ShowJoinGuildPanel to have set it.
        JoinGuildPanel.Action_Exit += () => panel.Close();
        JoinGuildPanel.Action_Search += (string text) => panel.StartCoroutine(Search(text));
        JoinGuildPanel.Action_BeginInputSearch += OpenKeyboard;
        JoinGuildPanel.Action_Create += () => UIManager.instance.AddPanelAsync(UIPath.CreateGuildPanel);
        JoinGuildPanel.Action_JoinSelectGuild += JoinSelectGuild;
        JoinGuildPanel.Action_AutoJoin += () => panel.StartCoroutine(Apply(new GLSAutoApplyGuildReq { nRoleID = RoleManager.instance.RoleId }, "guild_auto_apply_"));
        JoinGuildPanel.Action_ConnectLeader += ConnectLeader;
        JoinGuildPanel.Action_ShowGuildItem += ShowGuildItem;
        JoinGuildPanel.Action_SelectGuild += SelectGuild;
        JoinGuildPanel.Action_DragGuildListFinished += LoadNextPage;
    }

    public void ShowJoinGuildPanel()
    {
        UIManager.instance.AddPanelStartAsync(UIPath.JoinGuildPanel, (GameObject go) =>
        {
            panel = go.GetComponent<JoinGuildPanel>();
            guilds.Clear();
            total = 0;
            nextPage = 0;
            panel.StartCoroutine(LoadPage());
        });
    }

    void LoadNextPage()
    {
        // More pages load only while fewer guilds are held than the server's total; for example,
        // with 45 in total and 20 held, a drag loads the next page, and at 45 it does nothing.
        if (guilds.Count < total)
        {
            panel.StartCoroutine(LoadPage());
        }
    }

    IEnumerator LoadPage()
    {
        var net = new WaitForResp<GLSGetGuildListReq, GLSGetGuildListResp>(new GLSGetGuildListReq { nPage = nextPage }, true);
        yield return net;
        if (!net.error.HasValue)
        {
            // nextPage advances only on a successful reply, so the next drag asks for a failed
            // page again.
            nextPage++;
            total = net.resp.nTotal;
            guilds.AddRange(net.resp.arrGuild);
            SetGuilds();
        }
    }

    IEnumerator Search(string text)
    {
        long guildId;
        // Text that is not a number leaves guildId at 0, and the search is sent for id 0.
        long.TryParse(text, out guildId);
        var net = new WaitForResp<GLSSearchGuildReq, GLSSearchGuildResp>(new GLSSearchGuildReq { nGuildID = guildId }, true);
        yield return net;
        if (!net.error.HasValue)
        {
            guilds.Clear();
            guilds.AddRange(net.resp.arrGuild);
            // total is set to the result count, so dragging does not add further pages to the
            // search results.
            total = guilds.Count;
            SetGuilds();
        }
    }

    /// <summary>
    /// A new list size clears the panel's selection, and so this one.
    /// </summary>
    void SetGuilds()
    {
        selected = null;
        panel.SetGuildSize(guilds.Count);
    }

    void ShowGuildItem(int index, int prevIndex)
    {
        // Indices past the loaded guilds are ignored.
        if (index < guilds.Count)
        {
            GuildInfo guild = guilds[index];
            panel.SetGuildItem(index, guild.nRank.ToString(), guild.nGuildID.ToString(), guild.strName, guild.nLevel.ToString(),
                guild.nMemberCount + "/" + guild.nMaxMember, guild.strLeaderName);
        }
    }

    void SelectGuild(int index)
    {
        // index must lie within the loaded list.
        selected = guilds[index];
        panel.SetDeclTag(selected.strDeclaration);
        panel.SetDescTag(selected.strDesc);
    }

    /// <summary>
    /// A number keyboard opens where the search input is and types into it.
    /// </summary>
    void OpenKeyboard(Vector3 position)
    {
        UIManager.instance.AddPanelStartAsync(UIPath.NumberKeyboardPanel, (GameObject go) =>
        {
            // position is an offset from the join panel's position.
            go.transform.position = panel.transform.position + position;
            go.GetComponent<NumberKeyboardPanel>().onInput = panel.SetSearchID;
        });
    }

    void JoinSelectGuild()
    {
        if (selected == null)
        {
            MessageBoxManager.instance.ShowMessage(StringTableReader.instance.GetItem("guild_select_first"));
            return;
        }
        // Both apply requests expect GLSApplyGuildResp, and the reply's code picks the message:
        // for example, code 0 here looks up "guild_apply_0".
        panel.StartCoroutine(Apply(new GLSApplyGuildReq { nRoleID = RoleManager.instance.RoleId, nGuildID = selected.nGuildID }, "guild_apply_"));
    }

    IEnumerator Apply<TReq>(TReq req, string messageKey)
    {
        var net = new WaitForResp<TReq, GLSApplyGuildResp>(req, true);
        yield return net;
        if (!net.error.HasValue)
        {
            // The message shows only when a reply arrived; a key missing from the string table is
            // shown as the key itself.
            MessageBoxManager.instance.ShowMessage(StringTableReader.instance.GetItem(messageKey + net.resp.nErrorCode));
        }
    }

    void ConnectLeader()
    {
        if (selected == null)
        {
            MessageBoxManager.instance.ShowMessage(StringTableReader.instance.GetItem("guild_select_first"));
            return;
        }
        ChatManager.instance.PrivateChat(selected.nLeaderID);
    }
}
