/*
 * Keeps the logged-in role's client-side state for chat, mail, private conversations, stamina
 * gifts and speaker (horn) cards. It talks to the server through WaitForResp request coroutines
 * and announces changes through its public callback lists. Incoming messages from CHSChatNoti,
 * CHSGetMsgResp, LoadChatFromLocal and the local Add* helpers all pass through AddMessage.
 * AddMessage files each one in chatList and ChatDic, routes private ones into per-partner lists
 * and roles, refreshes red-point counts and trims old public messages. Outgoing text and voice go
 * through the SendChatMessageToServer overloads, which pick a request type from the chat type and
 * check speaker card stock first. PlayerPrefs keys and requests are built from
 * RoleManager.instance.RoleId, so loading has to follow login.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SDO;
using LitJson;
using System.IO;
using System;
using System.Text;
using System.Text.RegularExpressions;

public class ChatManager : NetSingletonMonoBehaviour<ChatManager>
{
    /// <summary>
    /// Subscriber lists invoked through Execute. OnGotNewMessageAction fires for every message
    /// accepted by AddMessage, and OnRemoveMessageAction fires when RemoveChat actually drops one.
    /// OnSendStaminaUpdateAction receives the changed record, or null after a bulk reload or a
    /// send.
    /// </summary>
    public List<Action<BarrageData>> OnBarrageAction = new List<Action<BarrageData>>();
    public List<Action<ChatVO>> OnGotNewMessageAction = new List<Action<ChatVO>>();
    public List<Action<ChatVO>> OnRemoveMessageAction = new List<Action<ChatVO>>();
    public List<Action<SendStaminaRecordVO>> OnSendStaminaUpdateAction = new List<Action<SendStaminaRecordVO>>();
    public List<Action<PrivateChatRoleVO>> OnPrivateChatRoleAction = new List<Action<PrivateChatRoleVO>>();
    public List<Action> OnPrivateChatRoleUpdateAction = new List<Action>();
    public List<Action> OnAutoHornSendAction = new List<Action>();
    public List<Action> OnMailChangedAction = new List<Action>();
    public List<Action> OnChatFilterChangeAction = new List<Action>();

    /// <summary>
    /// MaxPrivateChatRole caps the roles returned by GetAllPrivateChatRoles. AutoAppointmentTime is
    /// the window, in server seconds since the last finished auto-horn run, in which a new
    /// StartAutoHorn request of the same chat type is merged into the previous run.
    /// </summary>
    static readonly int MaxPrivateChatRole = 30;
    static readonly int AutoAppointmentTime = 600;

    /// <summary>
    /// chatList is kept sorted by timestamp and then ChatId, and ChatDic indexes the same objects
    /// by ChatId. Both are filled only in LoadChatRoleInfo and emptied in RemoveChat and ClearChat.
    /// </summary>
    Dictionary<string, byte[]> _records = new Dictionary<string, byte[]>();
    List<ChatVO> chatList = new List<ChatVO>();
    Dictionary<int, ChatVO> ChatDic = new Dictionary<int, ChatVO>();
    List<MailVO> mailList = new List<MailVO>();
    Dictionary<long, MailVO> MailDic = new Dictionary<long, MailVO>();
    /// <summary>
    /// privateChatList maps the conversation partner's role id to that conversation's messages.
    /// TimestampChatMaps maps a sender/receiver/time key to the ChatVO built for it, so a message
    /// the server sends again reuses the existing object instead of creating a duplicate.
    /// </summary>
    Dictionary<long, List<ChatVO>> privateChatList = new Dictionary<long, List<ChatVO>>();
    Dictionary<ChatTimeStamp, ChatVO> TimestampChatMaps = new Dictionary<ChatTimeStamp, ChatVO>();
    /// <summary>
    /// defaultFilters is what LoadChatFilters falls back to. It holds five filters without
    /// SmallSpeaker, while mFilters starts with six before any load.
    /// </summary>
    ChatFilter[] defaultFilters = new ChatFilter[] { ChatFilter.System, ChatFilter.Private, ChatFilter.Guild,ChatFilter.Current, ChatFilter.Horn };
    List<ChatFilter> mFilters = new List<ChatFilter>(new ChatFilter[] { ChatFilter.System, ChatFilter.Private, ChatFilter.Guild, ChatFilter.Current, ChatFilter.Horn, ChatFilter.SmallSpeaker });
    /// <summary>
    /// mLastChatMessages holds up to five distinct sent texts, oldest first. lastMessageIndex
    /// counts back from the newest one for GetLastChatMessage, and a successful send resets it to
    /// 0.
    /// </summary>
    List<string> mLastChatMessages = new List<string>();
    int lastMessageIndex = 0;
    /// <summary>
    /// SendStaminaRecordsFromOtherDic holds gifts received from other roles, keyed by sender, and a
    /// record's got flag marks it as claimed. SendStaminaRecordsDic holds the friends this role has
    /// already sent to today; it is only ever filled with true.
    /// </summary>
    Dictionary<long, SendStaminaRecordVO> SendStaminaRecordsFromOtherDic = new Dictionary<long, SendStaminaRecordVO>();
    Dictionary<long, bool> SendStaminaRecordsDic = new Dictionary<long, bool>();
    Dictionary<long, PrivateChatRoleVO> privateChatRoles = new Dictionary<long, PrivateChatRoleVO>();
    /// <summary>
    /// Remaining receive and send quotas. Both start at 20 and are overwritten by
    /// LoadStaminaRecordNet; a successful receive or send decrements them locally.
    /// </summary>
    int mReceiveStaminaCount = 20;
    int mSendStaminaCount = 20;
    /// <summary>
    /// One AutoHornVO is reused for every auto-horn run. count is the number already sent and
    /// totalCount the target. autoHornCoroutine holds the running StartAutoHornC, and lastAutoTime
    /// is the server time at which the last run finished (0 before any run).
    /// </summary>
    AutoHornVO mCurrentAutoHorn = new AutoHornVO();
    Coroutine autoHornCoroutine;
    float lastAutoTime = 0;
	
    public AutoHornVO CurrentAutoHorn
    {
        get
        {
            return mCurrentAutoHorn;
        }
    }

    /// <summary>
    /// The getter returns a copy, so editing the array does nothing until it is assigned back. The
    /// setter replaces the filters, saves them to PlayerPrefs for this role and notifies
    /// OnChatFilterChangeAction.
    /// </summary>
    public ChatFilter[] ChatFilters
    {
        get
        {
            return mFilters.ToArray();
        }

        set
        {
            mFilters.Clear();
            mFilters.AddRange(value);
            SaveChatFilters();
            OnChatFilterChangeAction.Execute();
        }
    }

    /// <summary>
    /// Fallback card ids. The GetCurrent*SpeakerCardId methods return these when the card
    /// remembered in PlayerPrefs is neither owned nor listed in GoodsReader.
    /// </summary>
    public static readonly uint SmallSpeakerCardId = 208;
    public static readonly uint BigSpeakerCardId = 201;
    public static readonly uint UltimateSpeakerCardId = 209;


    #region 设置
    /// <summary>
    /// Stores the filters as their integer values joined with '_' under a per-role key; for
    /// example, filters 1, 2 and 5 are saved as "1_2_5". LoadChatFilters parses this format back.
    /// </summary>
    private void SaveChatFilters()
    {
        List<string> filterList = new List<string>();
        foreach (ChatFilter filter in mFilters)
        {
            filterList.Add(((int)filter).ToString());
        }
        string key = "ChatManager.ChatFilters_" + RoleManager.instance.RoleId;
        PlayerPrefs.SetString(key,string.Join("_", filterList.ToArray()));
    }

    /// <summary>
    /// An empty or missing value restores defaultFilters. Otherwise each '_'-separated part that
    /// parses as an int is cast back to ChatFilter, and parts that do not parse are skipped. Any
    /// exception also falls back to the defaults, so mFilters is never left half-filled.
    /// </summary>
    private void LoadChatFilters()
    {
        try
        {
            string key = "ChatManager.ChatFilters_" + RoleManager.instance.RoleId;
            string filterStr = PlayerPrefs.GetString(key, string.Empty);
            string[] list = filterStr.Split('_');
            mFilters.Clear();
            if (string.IsNullOrEmpty(filterStr) || list.Length <= 0)
            {
                mFilters.AddRange(defaultFilters);
            }
            else
            {
                foreach (string filter in list)
                {
                    int filterIndex = 0;
                    if (int.TryParse(filter, out filterIndex))
                    {
                        mFilters.Add((ChatFilter)filterIndex);
                    }
                }
            }
        }
        catch(Exception e)
        {
            mFilters.Clear();
            mFilters.AddRange(defaultFilters);
        }
    }

    public bool UseGVoice
    {
        get
        {
            return true;
        }
    }
    #endregion
    #region online logic
    /// <summary>
    /// 聊天观滤器
    /// </summary>
    /// <param name="chat"></param>
    /// <returns></returns>
    public bool ChatIsNotInFilter(ChatVO chat)
    {
        if (chat.isHistory)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// 获得上一条聊天
    /// </summary>
    /// <returns></returns>
    public string GetLastChatMessage()
    {
        string message = string.Empty;
        if(mLastChatMessages.Count > 0)
        {
            message = mLastChatMessages[mLastChatMessages.Count - 1 - lastMessageIndex];
        }
        lastMessageIndex++;
        if (lastMessageIndex >= mLastChatMessages.Count)
        {
            lastMessageIndex = 0;
        }
        return message;
    }
    #endregion
    /// <summary>
    /// 还能领几份赠送的体力
    /// </summary>
    public int ReceiveStaminaCount
    {
        get
        {
            return mReceiveStaminaCount;
        }
    }
    /// <summary>
    /// 还能够赠送几份体力
    /// </summary>
    public int SendStaminaCount
    {
        get
        {
            return mSendStaminaCount;
        }
    }

    #region chat
    /// <summary>
    /// Returns a copy of the whole sorted chatList, oldest first.
    /// </summary>
    public ChatVO[] GetAllChats(int maxChats = 50)
    {
        return chatList.ToArray();
    }

    #endregion
    #region mail

    /// <summary>
    /// 得到邮件的图标
    /// </summary>
    /// <param name="mail"></param>
    /// <returns></returns>
    public string GetMailIcon(MailVO mail)
    {
        if (mail.mailDetail.mailType == MailType.GeneralSystem)
        {
            SystemNPC kiki = FriendManager.instance.GetNPC(SystemNPC.NPCType.KIKI);
            return kiki.PhotoIcon;
        }
        else if (mail.mailDetail.mailType == MailType.Guild)
        {
            return "Icon/guild/" + mail.mailDetail.nFromID;
        }
        return "Icon/photo/0";
    }

    /// <summary>
    /// Sorts mailList in place before copying it. Unread mail comes first, then the earliest
    /// nDeleteTime, then the newest nSendTime. For example, two unread mails with delete times 100
    /// and 50 come out 50 then 100.
    /// </summary>
    public MailVO[] GetAllMails()
    {
        mailList.Sort((MailVO m1, MailVO m2) =>
        {
            int compareValue = 0;
            if (m1.readed && !m2.readed)
            {
                compareValue = 1;
            }
            else if (!m1.readed && m2.readed)
            {
                compareValue = -1;
            }
            if (compareValue == 0)
            {
                compareValue = m1.mailDetail.nDeleteTime - m2.mailDetail.nDeleteTime;
            }
            if (compareValue == 0)
            {
                compareValue = m2.mailDetail.nSendTime - m1.mailDetail.nSendTime;
            }

            return compareValue;
        }
            );

        return mailList.ToArray();
    }
    #endregion
    /// <summary>
    /// Login triggers LoginComplete. Any game state change pauses a running auto-horn, which keeps
    /// waiting inside StartAutoHornC until ResumeCurrentAutoHorn or StopCurrentAutoHorn clears the
    /// pause.
    /// </summary>
    void Start()
    {
        WeakAction.Add(RoleManager.instance.OnRoleLoginAction, LoginComplete);
        WeakAction.Add<GameState, GameState>(GameManager.instance.GameStateChangeAction, (oldState, newstate) => PauseCurrentAutoHorn());
    }
    #region private function
    /// <summary>
    /// 保存选择的聊天喇叭的皮肤
    /// </summary>
    /// <param name="cardId"></param>
    public void SaveHornSpeakerCardIdSkin(uint cardId, int skinId)
    {
        string key = "SpeakerSkin_" + RoleManager.instance.RoleId + "_" +  cardId;
        PlayerPrefs.SetInt(key, skinId);
        ItemData data = ItemReader.instance.GetItem(cardId);
        if(data != null)
        {
            if (data.isSmallSpeaker || data.isLSSpeaker)
            {
                key = "SmallSpeakerCardId_" + RoleManager.instance.RoleId;
                PlayerPrefs.SetInt(key, (int)cardId);
            }
            else if (data.isBigSpeaker || data.isLBSpeaker)
            {
                key = "BigSpeakerCardId_" + RoleManager.instance.RoleId;
                PlayerPrefs.SetInt(key, (int)cardId);
            }
            else if (data.isUSpeaker)
            {
                key = "USpeakerCardId_" + RoleManager.instance.RoleId;
                PlayerPrefs.SetInt(key, (int)cardId);
            }    
        }
    }

    /// <summary>
    /// 当前使用的喇叭卡ID
    /// </summary>
    /// <param name="chatType"></param>
    /// <returns></returns>
    public uint GetCurrentSpeakerCardId(SDO.ChatType chatType)
    {
        switch (chatType)
        {
            case SDO.ChatType.CenterBroadCastRare: return GetCurrentUltimateSpeakerCardId();
            case SDO.ChatType.CenterBroadCast: return GetCurrentBigSpeakerCardId();
            case SDO.ChatType.BroadCast: return GetCurrentSmallSpeakerCardId();
        }
        return 0;
    }

    /// <summary>
    /// 当前大喇叭
    /// </summary>
    /// <param name="chatType"></param>
    /// <returns></returns>
    public uint GetCurrentBigSpeakerCardId()
    {
        string key = "BigSpeakerCardId_" + RoleManager.instance.RoleId;
        uint cardId = (uint)PlayerPrefs.GetInt(key, (int)BigSpeakerCardId);
        if (!ChatCardIsShow(cardId))
        {
            cardId = BigSpeakerCardId;
        }
        return cardId;
    }

    /// <summary>
    /// 当前使用的终极大喇叭卡ID
    /// </summary>
    /// <param name="chatType"></param>
    /// <returns></returns>
    public uint GetCurrentUltimateSpeakerCardId()
    {
        string key = "USpeakerCardId_" + RoleManager.instance.RoleId;
        uint cardId = (uint)PlayerPrefs.GetInt(key, (int)UltimateSpeakerCardId);
        if (!ChatCardIsShow(cardId))
        {
            cardId = UltimateSpeakerCardId;
        }
        return cardId;
    }
    /// <summary>
    /// 小喇叭的ID
    /// </summary>
    /// <returns></returns>
    public uint GetCurrentSmallSpeakerCardId()
    {
        string key = "SmallSpeakerCardId_" + RoleManager.instance.RoleId;
        uint cardId = (uint)PlayerPrefs.GetInt(key, (int)SmallSpeakerCardId);
        if (!ChatCardIsShow(cardId))
        {
            cardId = SmallSpeakerCardId;
        }
        return cardId;
    }
    /// <summary>
    /// 喇叭皮肤是否有效
    /// </summary>
    /// <param name="itemId"></param>
    /// <returns></returns>
    public bool ChatCardIsShow(uint itemId)
    {
        if (ItemProxy.instance.GetItemCountByItemID((int)itemId) > 0)
        {
            return true;
        }
        if (GoodsReader.instance.GetItem(itemId) != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 获得当前的皮肤状态
    /// </summary>
    /// <param name="cardId"></param>
    /// <returns></returns>
    public int GetHornSpeakerCardIdSkin(uint cardId)
    {
        string key = "SpeakerSkin_" + RoleManager.instance.RoleId + "_" + cardId;
        return PlayerPrefs.GetInt(key, 0);
    }

    /// <summary>
    /// 得到喇叭的皮肤列表
    /// </summary>
    /// <param name="cardId"></param>
    /// <returns></returns>
    public List<int> GetSpeakerCardSkins(uint cardId)
    {
        List<int> skinIds = new List<int>();
        skinIds.Add(0);
        if (cardId == BigSpeakerCardId)
        {
            //大喇叭 默认给与多套皮肤权限
            int vipLevel = VIPReader.GetVipValue(VIPConfigType.BigSpeakerSkinCount, RoleManager.instance.RoleVipLevel);
            for (int j = 1; j < vipLevel + 1; j++)
            {
                skinIds.Add(j);
            }
        }

        return skinIds;
    }

    /// <summary>
    /// 得到喇叭皮肤的地址
    /// </summary>
    /// <param name="cardId"></param>
    /// <returns></returns>
    public string GetHornSpeakerCardIdSkinPath(uint cardId)
    {
        int skinId = GetHornSpeakerCardIdSkin(cardId);
        return GetChatSkinName(cardId, skinId);
    }

    /// <summary>
    /// 得到喇叭皮肤的地址
    /// </summary>
    /// <param name="cardId"></param>
    /// <returns></returns>
    public string GetHornMessageSkinPath(uint cardId)
    {
        int skinId = GetHornSpeakerCardIdSkin(cardId);
        return GetChatMessageSkinName(cardId, skinId);
    }

    /// <summary>
    /// Resolves the card to its SuitID item and builds a name from that item's icon file name. An
    /// icon "x/abc.png" with skin 2 gives "ChatHornBoxS_abc_2". If either the card or its suit item
    /// is unknown, the default name is returned.
    /// </summary>
    public static string GetChatSkinName(uint chatCardItemId, int skinId)
    {
        string path = "ChatHornBoxS_default";
        ItemData item = ItemReader.instance.GetItem(chatCardItemId);
        if (item != null)
        {
            item = ItemReader.instance.GetItem(item.SuitID);
        }
        if (item != null)
        {
            path = "ChatHornBoxS_" + System.IO.Path.GetFileNameWithoutExtension(item.Icon);
            if (skinId != 0)
            {
                path += "_" + skinId;
            }
        }        
        return path;   
    }

    /// <summary>
    /// Like GetChatSkinName, but uses the card's own icon with no SuitID step. Skin 0 adds no
    /// suffix.
    /// </summary>
    public static string GetChatMessageSkinName(uint chatCardItemId, int skinId)
    {
        string path = "ChatHornBox_props_bill_bspk_001";
        ItemData item = ItemReader.instance.GetItem(chatCardItemId);
        if (item != null)
        {
            path = "ChatHornBox_" + System.IO.Path.GetFileNameWithoutExtension(item.Icon);
            if (skinId != 0)
            {
                path += "_" + skinId;
            }
        }        
        return path;
    }
    #endregion
    /// <summary>
    /// 登陆成功
    /// </summary>
    void LoginComplete()
    {
    }

    /// <summary>
    /// 加载聊天
    /// </summary>
    public IEnumerator LoadChat()
    {
        LoadChatFilters();
        LoadPrivateChatRole();
        StartCoroutine(LoadStaminaRecordNet());

        var net = new WaitForResp<CHSGetMsgReq, CHSGetMsgResp>(new CHSGetMsgReq()
        {
            ways = 0,
            roleID = RoleManager.instance.RoleId,
        });
        yield return StartCoroutine(net);
        RespErrorType? e = net.error;
        if (!e.HasValue)
        {
            CHSGetMsgResp(net.resp);
            yield return 1;
        }
    }

    /// <summary>
    /// Reads the file for one day under chat/&lt;roleId&gt;/yyyy_MM_dd as a run of length-prefixed
    /// strings, each a JSON chat carrying a "style". Styles that map to neither None nor Record are
    /// skipped. Each message is flagged Serialized after it is added, and the first exception is
    /// logged and ends the read.
    /// </summary>
    void LoadChatFromLocal(DateTime date)
    {
        string path = Util.DataPath + "chat/" + RoleManager.instance.RoleId + "/" + date.ToString("yyyy_MM_dd");
        if (File.Exists(path))
        {
            FileStream chatFileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            using (chatFileStream)
            {
                BinaryReader binaryReader = new BinaryReader(chatFileStream);
                try
                {
                    while (binaryReader.PeekChar() != -1)
                    {
                        string json = binaryReader.ReadString();
                        JsonData jchat = JsonMapper.ToObject(json);
                        int skin = int.Parse(jchat["style"].ToString());
                        ChatOptDataType chatOptDataType;
                        int intDataType;
                        ChatVO lastChatVo = null;
                        ChatVO.GetChatSkinAndOptData(skin, out chatOptDataType, out intDataType);
                        switch (chatOptDataType)
                        {
                            case ChatOptDataType.None:
                                lastChatVo = new ChatVO();
                                break;
                            case ChatOptDataType.Record:
                                lastChatVo = new RecordChatVO();
                                break;

                        }
                        if (lastChatVo != null)
                        {
                            lastChatVo.FormatJson(jchat);
                            AddMessage(lastChatVo);
                            lastChatVo.Serialized = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    sdolib.DebugerLog.LogError(e.Message);
                    sdolib.DebugerLog.LogError(e.StackTrace);
                }

                binaryReader.Close();
            }
        }
    }

    void SaveChatToLocal(ChatVO chat)
    {
    }

    /// <summary>
    /// A request with the same chat type, made within AutoAppointmentTime seconds after the last
    /// run finished, extends that run. For example, after 5 sends, a new request for 3 sets
    /// totalCount to 8 and the numbering continues at 6. Otherwise count restarts at 0. Message,
    /// type and pause are refreshed in both cases, and a new StartAutoHornC is started.
    /// </summary>
    public void StartAutoHorn(string message, SDO.ChatType chatType, int count)
    {
        //策划需求基础信息不变的连续发，自动合计，不用重新确认
        //时间间隔不能超过10分钟
        if (chatType == mCurrentAutoHorn.chatType &&
        (TimeManager.instance.GetServerSeconds() - lastAutoTime) <= AutoAppointmentTime)
        {
            mCurrentAutoHorn.totalCount += count;
        }
        else
        {
            mCurrentAutoHorn.count = 0;
            mCurrentAutoHorn.totalCount = count;
        }
        mCurrentAutoHorn.message = message;
        mCurrentAutoHorn.chatType = chatType;
        mCurrentAutoHorn.pause = false;

        autoHornCoroutine = StartCoroutine(StartAutoHornC());
    }

    /// <summary>
    /// Resets counters and flags as well as stopping the coroutine, so a later StartAutoHorn begins
    /// fresh unless it falls inside the merge window.
    /// </summary>
    public void StopCurrentAutoHorn()
    {
        mCurrentAutoHorn.count = 0;
        mCurrentAutoHorn.totalCount = 0;
        mCurrentAutoHorn.isSending = false;
        mCurrentAutoHorn.pause = false;
        if (autoHornCoroutine != null)
        {
            StopCoroutine(autoHornCoroutine);
        }
    }

    public void PauseCurrentAutoHorn()
    {
        if (mCurrentAutoHorn != null)
        {
            mCurrentAutoHorn.pause = true;
        }
    }

    /// <summary>
    /// Gives a paused run `count` more sends from where it stopped. With 4 already sent and count
    /// 3, totalCount becomes 7.
    /// </summary>
    public void ResumeCurrentAutoHorn(string message, int count)
    {
        if (mCurrentAutoHorn != null)
        {
            mCurrentAutoHorn.totalCount = mCurrentAutoHorn.count+ count;
            mCurrentAutoHorn.message = message;
            mCurrentAutoHorn.pause = false;
        }
    }
    
    /// <summary>
    /// Waits two frames before the first send. Each send appends the running number in full-width
    /// parentheses, so "hi" becomes "hi （3）" on the third. While paused the loop waits frame by
    /// frame without sending. lastAutoTime is stamped only when the run completes, and that time
    /// drives StartAutoHorn's merge window.
    /// </summary>
    IEnumerator StartAutoHornC()
    {
        mCurrentAutoHorn.isSending = true;
        yield return null;
        yield return null;
        while(mCurrentAutoHorn.count < mCurrentAutoHorn.totalCount)
        {
            while (mCurrentAutoHorn.pause)
            {
                yield return null;
            }
            mCurrentAutoHorn.count++;
            string message = string.Format("{0} （{1}）", mCurrentAutoHorn.message, mCurrentAutoHorn.count);
            SendChatMessageToServer(message, mCurrentAutoHorn.chatType, SpeakerSourceType.Auto);

            OnAutoHornSendAction.Execute();

            yield return new WaitForSeconds(mCurrentAutoHorn.SendRate);
        }

        mCurrentAutoHorn.isSending = false;
        autoHornCoroutine = null;
        lastAutoTime = TimeManager.instance.GetServerSeconds();
    }

    /// <summary>
    /// StopAllCoroutines also ends any pending network waits and the daily stamina refresh loop.
    /// The filters, stamina quotas and auto-horn message are left as they are.
    /// </summary>
    public void Clear()
    {
        ClearChat();
        ClearMail();

        SendStaminaRecordsFromOtherDic.Clear();
        SendStaminaRecordsDic.Clear();

        StopAllCoroutines();

        StopCurrentAutoHorn();
    }

    #region Chat Singleton
    /// <summary>
    /// Private roles are cleared only in memory; their PlayerPrefs list stays and is reloaded by
    /// LoadChat.
    /// </summary>
    public void ClearChat()
    {
        _records.Clear();
        TimestampChatMaps.Clear();
        chatList.Clear();
        ChatDic.Clear();
        privateChatList.Clear();
        privateChatRoles.Clear();
    }
    #endregion

    #region Mail
    public void ClearMail()
    {
        mailList.Clear();
        MailDic.Clear();
    }

    #endregion
    #region private chat role
    /// <summary>
    /// 得到聊天的对象
    /// </summary>
    /// <returns></returns>
    public List<PrivateChatRoleVO> GetAllPrivateChatRoles()
    {
        List<PrivateChatRoleVO> roles = new List<PrivateChatRoleVO>();
        roles.AddRange(privateChatRoles.Values);
        roles.Sort((x, y) =>
        {
            return y.chatTime - x.chatTime;
        });

        while(roles.Count > MaxPrivateChatRole)
        {
            PrivateChatRoleVO lastChatRole = privateChatRoles[roles[roles.Count - 1].roleId];
            privateChatRoles.Remove(lastChatRole.roleId);
            roles.Remove(lastChatRole);
        }

        return roles;
    }

    /// <summary>
    /// 删除聊天对象
    /// </summary>
    /// <param name="roleId"></param>
    public void DeletePrivateRole(long roleId)
    {
        if (privateChatRoles.ContainsKey(roleId))
        {
            ClearMessage(roleId);
            privateChatRoles.Remove(roleId);
            SavePrivateChatRole();
            OnPrivateChatRoleUpdateAction.Execute();
        }
    }



    /// <summary>
    /// 聊天
    /// </summary>
    /// <param name="roleId"></param>
    public void PrivateChat(long roleId)
    {
        SetPrivateRole(roleId);
    }

    /// <summary>
    /// 计算所有角色的未读信息数量
    /// </summary>
    private void CalculateRoleUnReadedCount()
    {
        foreach(KeyValuePair<long,PrivateChatRoleVO> key in privateChatRoles)
        {
            CalculateRoleUnReadedCount(key.Key);
        }
    }

    /// <summary>
    /// 计算某个角色未读的聊天条数
    /// </summary>
    /// <param name="roleId"></param>
    private void CalculateRoleUnReadedCount(long roleId)
    {
        if (privateChatRoles.ContainsKey(roleId))
        {
            PrivateChatRoleVO roleVO = privateChatRoles[roleId];
            roleVO.unReadMessageCount = 0;
            ChatVO[] chats = GetPrivateChatList(roleId);
            foreach (ChatVO chat in chats)
            {
                if (!chat.readed)
                {
                    roleVO.unReadMessageCount++;
                }
            }
            OnPrivateChatRoleUpdateAction.Execute();
        }
    }

    /// <summary>
    /// 设置聊天的角色
    /// </summary>
    /// <param name="roleId"></param>
    /// <param name="open"></param>
    private void SetPrivateRole(long roleId, bool open = true, bool save = true, bool newMessage = true)
    {
        PrivateChatRoleVO role;
        if (privateChatRoles.ContainsKey(roleId))
        {
            role = privateChatRoles[roleId];
        }
        else
        {
            role = new PrivateChatRoleVO();
            role.roleId = roleId;
            privateChatRoles.TryAddValue(roleId, role);
        }
        if(newMessage)
        {
            role.chatTime = TimeManager.instance.GetServerSeconds();
        }

        CalculateRoleUnReadedCount(roleId);

        if (open)
        {
            UIManager.instance.AddPanelStartAsync(UIPath.ChatPanel, (GameObject go) =>
            {
                OnPrivateChatRoleAction.Execute(role);
            });
        }
        else
        {

        }
        if (save)
        {
            SavePrivateChatRole();
        }
    }

    /// <summary>
    /// Saves the role ids comma-joined under a per-role key, in dictionary order.
    /// </summary>
    private void SavePrivateChatRole()
    {
        List<string> roleIdList = new List<string>();
        foreach (KeyValuePair<long, PrivateChatRoleVO> key in privateChatRoles)
        {
            roleIdList.Add(key.Key.ToString());
        }
        PlayerPrefs.SetString("ChatPrivateRole_" + RoleManager.instance.RoleId, string.Join(",", roleIdList.ToArray()));
    }

    /// <summary>
    /// An empty stored value splits into one empty part, which fails to parse, so no roles are
    /// added. Each loaded role gets chatTime set to now, without opening the panel or re-saving.
    /// </summary>
    private void LoadPrivateChatRole()
    {
        string str = PlayerPrefs.GetString("ChatPrivateRole_" + RoleManager.instance.RoleId, string.Empty);
        string[] strs = str.Split(',');
        foreach (string s in strs)
        {
            long roleId;
            if (long.TryParse(s, out roleId))
            {
                SetPrivateRole(roleId, false, false, true);
            }
        }
    }
    #endregion
    #region mail function
    /// <summary>
    /// Sends the ids already known in MailDic along with the request. The response handler replaces
    /// or adds the listed mails.
    /// </summary>
    public IEnumerator LoadMail()
    {
        PDBGetMailListReq req = new PDBGetMailListReq();
        req.nRoleID = RoleManager.instance.RoleId;
        req.arrMailID.AddRange(MailDic.Keys);
        var net = new WaitForResp<PDBGetMailListReq, PDBGetMailListResp>(req);
        yield return StartCoroutine(net);
        RespErrorType? e = net.error;
        if (!e.HasValue)
        {
            PDBGetMailListResp(net.resp);
            yield return 1;
        }
    }

    /// <summary>
    /// The sent-to map is replaced before the request, so until the reply arrives CanSendStamina
    /// sees no sent records. On success, quotas and records come from the server, badges are
    /// recalculated, and RefreshSendStaminaRecord schedules the next reload, forming a daily loop.
    /// </summary>
    IEnumerator LoadStaminaRecordNet()
    {
        SendStaminaRecordsDic = new Dictionary<long, bool>();
        var net = new WaitForResp<RLSGetStaminaRecordReq, RLSGetStaminaRecordResp>(new RLSGetStaminaRecordReq() { roleID = RoleManager.instance.RoleId });
        yield return StartCoroutine(net);
        RespErrorType? e = net.error;
        if (!e.HasValue)
        {
            foreach (long roleId in net.resp.friendID)
            {
                SendStaminaRecordsDic.TryAddValue(roleId, true);
            }
            mReceiveStaminaCount = net.resp.nRemainReceiveCnt;
            mSendStaminaCount = net.resp.nRemainSendCnt;
            OnSendStaminaUpdateAction.Execute(null);

            CalculateUnReadMailCount(); //添加体力邮件数量

            //设置下次刷新的时间
            StartCoroutine(RefreshSendStaminaRecord());
        }
    }

    /// <summary>
    /// Waits until 10 seconds past the next server midnight, then reloads. At 23:00:00 the delay is
    /// 3610 seconds.
    /// </summary>
    IEnumerator RefreshSendStaminaRecord()
    {
        DateTime now = TimeManager.instance.GetServerTime();
        DateTime refreshTime = new DateTime(now.Year, now.Month, now.Day).AddDays(1).AddSeconds(10);
        TimeSpan ts = refreshTime - now;
        float delayTime = (float)ts.TotalSeconds;
        yield return StartCoroutine(new WaitForRealSecends(delayTime));
        yield return StartCoroutine(LoadStaminaRecordNet());
    }

    /// <summary>
    /// 赠送是否有效
    /// </summary>
    /// <param name="roleId"></param>
    /// <returns></returns>
    public bool CanSendStamina(long roleId)
    {
        if (SendStaminaRecordsDic.ContainsKey(roleId))
        {
            return !SendStaminaRecordsDic[roleId];
        }
        return SendStaminaCount > 0;
    }

    /// <summary>
    /// 是否能领取体力
    /// </summary>
    /// <param name="roleId"></param>
    /// <returns></returns>
    public bool CanReceiveStamina(long roleId)
    {
        if(ReceiveStaminaCount <= 0)
        {
            return false;
        }
        if(SendStaminaRecordsFromOtherDic.ContainsKey(roleId))
        {
            return !SendStaminaRecordsFromOtherDic[roleId].got;
        }
        return false;
    }

    /// <summary>
    /// 是否能领取体力
    /// </summary>
    /// <param name="roleId"></param>
    /// <returns></returns>
    public bool HasReceiveStamina()
    {
        if (ReceiveStaminaCount <= 0)
        {
            return false;
        }
        foreach (KeyValuePair<long, SendStaminaRecordVO> kvp in SendStaminaRecordsFromOtherDic)
        {
            if(CanReceiveStamina(kvp.Key))
            {
                return true;
            }
        }
        return false;
    }

    public void ReceiveStamina(long roleId)
    {

        if (CanReceiveStamina(roleId))
        {
            StartCoroutine(ReceiveStaminaNet(roleId));
        }
    }

    /// <summary>
    /// On success the local receive quota drops by one and the record is marked got. A transport
    /// success that carries a nonzero nErrorCode ends the coroutine with nothing changed. The
    /// second WaitForResp argument is false in batch mode.
    /// </summary>
    IEnumerator ReceiveStaminaNet(long roleId, bool receiveAll = false)
    {
        SendStaminaRecordVO vo;
        if (SendStaminaRecordsFromOtherDic.TryGetValue(roleId, out vo))
        {
            var net = new WaitForResp<RLSReceiveStaminaReq, RLSReceiveStaminaResp>(new RLSReceiveStaminaReq
            { senderID = roleId, staminaCount = vo.Stamina }, !receiveAll);
            yield return StartCoroutine(net);
            RespErrorType? e = net.error;
            if (!e.HasValue)
            {
                if (net.resp != null && net.resp.nErrorCode != 0)
                {
                    yield break;
                }
                mReceiveStaminaCount--;
                vo.got = true;
                CalculateUnReadMailCount();
                OnSendStaminaUpdateAction.Execute(vo);
            }
        }
    }

    public void SendStamina(long roleId)
    {
        if (CanSendStamina(roleId))
        {
            StartCoroutine(SendStaminaNet(roleId));
        }
    }

    /// <summary>
    /// On a clean reply the friend is recorded as sent, the send quota drops, listeners get null
    /// and a success message is shown. A nonzero nErrorCode leaves state unchanged.
    /// </summary>
    IEnumerator SendStaminaNet(long roleId, bool sendAll = false)
    {
        var net = new WaitForResp<RLSSendStaminaReq, RLSSendStaminaResp>(new RLSSendStaminaReq
        { roleID = RoleManager.instance.RoleId, friendID = roleId }, !sendAll);
        yield return StartCoroutine(net);
        RespErrorType? e = net.error;
        if (!e.HasValue)
        {
            if (net.resp != null && net.resp.nErrorCode != 0)
            {
                yield break;
            }
            SendStaminaRecordsDic.TryAddValue(roleId, true);
            mSendStaminaCount--;
            OnSendStaminaUpdateAction.Execute(null);
            MessageBoxManager.instance.ShowMessage(StringTableReader.instance.GetItem("SendStaminaSuccess"));
        }
    }

    /// <summary>
    /// Walks the senders of received gifts and starts at most mSendStaminaCount sends. Slots are
    /// counted when a send is launched, because the quota only drops when each reply arrives.
    /// </summary>
    public void RebateAllStamina()
    {
        int count = 0;
        foreach (KeyValuePair<long, SendStaminaRecordVO> kvp in SendStaminaRecordsFromOtherDic)
        {
            if (count >= mSendStaminaCount)
            {
                break;
            }
            if (CanSendStamina(kvp.Key))
            {
                StartCoroutine(SendStaminaNet(kvp.Key, true));
                count++;
            }
        }
    }

    public bool HasRebateStamina()
    {
        if (SendStaminaCount <= 0)
        {
            return false;
        }
        foreach (KeyValuePair<long, SendStaminaRecordVO> kvp in SendStaminaRecordsFromOtherDic)
        {
            if (CanSendStamina(kvp.Key))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Starts at most mReceiveStaminaCount claims, picking records not yet got. The per-role quota
    /// check in CanReceiveStamina is not repeated here.
    /// </summary>
    public void ReceiveAllStamina()
    {
        int count = 0;
        foreach (KeyValuePair<long, SendStaminaRecordVO> kvp in SendStaminaRecordsFromOtherDic)
        {
            if (count >= mReceiveStaminaCount)
            {
                break;
            }
            if (!kvp.Value.got)
            {
                StartCoroutine(ReceiveStaminaNet(kvp.Key, true));
                count++;
            }
        }
    }

    /// <summary>
    /// Unclaimed gifts come first, then larger Stamina, then newer time. For example, unclaimed 5,
    /// unclaimed 10 and claimed 20 sort as 10, 5, 20.
    /// </summary>
    public SendStaminaRecordVO[] GetAllSendStaminaRecords()
    {
        List<SendStaminaRecordVO> records = new List<SendStaminaRecordVO>();
        records.AddRange(SendStaminaRecordsFromOtherDic.Values);
        records.Sort((SendStaminaRecordVO s1, SendStaminaRecordVO s2) =>
        {
            int compareValue = 0;
            if (s1.got && !s2.got)
            {
                compareValue = 1;
            }
            else if (!s1.got && s2.got)
            {
                compareValue = -1;
            }
            if (compareValue == 0)
            {
                compareValue = s2.Stamina - s1.Stamina;
            }
            if (compareValue == 0)
            {
                compareValue = s2.time.CompareTo(s1.time);
            }

            return compareValue;
        }
          );
        return records.ToArray();
    }
    #endregion
    #region record
    /// <summary>
    /// 清理录音缓存
    /// </summary>
    public void ClearRecordCache()
    {
        string recordPath = Util.DataPath + "record";
        FileUtils.clearFolder(recordPath);
    }

    /// <summary>
    /// 播放录音
    /// </summary>
    /// <param name="chatvo"></param>
    public void PlayRecord(RecordChatVO chatvo)
    {
       StartCoroutine( PlayWebRecord(chatvo));
    }

    /// <summary>
    /// 播放录音
    /// </summary>
    /// <param name="chatId"></param>
    public void PlayRecord(int chatId)
    {
        ChatVO chat = GetChatVO(chatId);
        if (chat != null)
        {
            if (chat is RecordChatVO)
            {
                PlayRecord((RecordChatVO)chat);
            }
        }
    }

    /// <summary>
    /// recordLoading blocks a second play while a download is in flight. With QCloud the guid is
    /// fetched as a COS file id and the downloaded file is read and played. Otherwise a local cache
    /// under record/ is tried first; on a miss the clip is downloaded from ChatRecordDownloadUrl,
    /// written to the cache and played. Download errors show a message.
    /// </summary>
    IEnumerator PlayWebRecord(RecordChatVO chatvo)
    {
        if (chatvo.recordLoading)
        {
            yield break;
        }

        if (SDKManager.IsSupportQCloud())
        {
            COSData COSdata = new COSData();
            COSdata.type = COS.OPType.load;
            COSdata.fileId = chatvo.guid;
            COSdata.fileUrl = string.Empty;
            WaitForCOS wfcs = new WaitForCOS(COSdata);
            chatvo.recordLoading = true;
            yield return StartCoroutine(wfcs);
            chatvo.recordLoading = false;

            if (!string.IsNullOrEmpty(wfcs.Error))
            {
                if (!string.IsNullOrEmpty(wfcs.ErrorMsg))
                {
                    MessageBoxManager.instance.ShowMessage(wfcs.ErrorMsg);
                }
                yield break;
            }

            byte[] record = System.IO.File.ReadAllBytes(wfcs.FilePath);
            if (record != null)
            {
                AudioManager.instance.Play(MicroPhoneRecordManager.instance.GetRecordClip(record), transform, true);
            }
        }
        else
        {
            string recordPath = Util.DataPath + "record/" + Path.GetFileName(chatvo.guid);
            if (File.Exists(recordPath))
            {
                byte[] record = System.IO.File.ReadAllBytes(recordPath);
                AudioManager.instance.Play(MicroPhoneRecordManager.instance.GetRecordClip(record), transform, true);
            }
            else
            {
                chatvo.recordLoading = true;
                WWW www = new WWW(Const.ChatRecordDownloadUrl + chatvo.guid);
                yield return www;
                if (string.IsNullOrEmpty(www.error))
                {
                    string dir = Path.GetDirectoryName(recordPath);
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    if (File.Exists(recordPath))
                    {
                        File.Delete(recordPath);
                    }
                    File.WriteAllBytes(recordPath, www.bytes);
                    byte[] record = www.bytes;
                    AudioManager.instance.Play(MicroPhoneRecordManager.instance.GetRecordClip(record), transform, true);
                }
                else
                {
                    MessageBoxManager.instance.ShowMessage("你的语音已经过期");
                }
                chatvo.recordLoading = false;
            }    
        }

        
    }
    #endregion
    /// <summary>
    /// 加载玩家私聊聊天记录
    /// </summary>
    /// <param name="roleId"></param>
    public void LoadPlayerHistoryChat(long roleId)
    {
        StartCoroutine(LoadPlayerChat(roleId));
    }

    /// <summary>
    /// Uses the oldest nonzero timestamp already held for this partner as the request point, or
    /// int.MaxValue when none is held. With ways = 1 the reply is marked as read history.
    /// </summary>
    IEnumerator LoadPlayerChat(long roleId)
    {
        ChatVO[] chats = GetPrivateChatList(roleId);
        int timestamp = int.MaxValue;
        foreach (ChatVO chat in chats)
        {
            if (chat.timestamp != 0 && chat.timestamp < timestamp)
            {
                timestamp = chat.timestamp;
            }
        }

        var net = new WaitForResp<CHSGetMsgReq, CHSGetMsgResp>(new CHSGetMsgReq()
        {
            ways = 1,
            chatID = roleId,
            roleID = RoleManager.instance.RoleId,
            timestamp = timestamp,
        });
        yield return StartCoroutine(net);
        RespErrorType? e = net.error;
        if (!e.HasValue)
        {
            CHSGetMsgResp(net.resp);
        }
    }

    /// <summary>
    /// 得到某个聊天未读的消息数量
    /// </summary>
    /// <param name="roleId"></param>
    /// <returns></returns>
    public int GetUnReadChatCount(long roleId)
    {
        int n = 0;
        ChatVO[] chats = GetPrivateChatList(roleId);
        foreach (ChatVO chat in chats)
        {
            if (!chat.readed)
            {
                n++;
            }
        }
        return n;
    }

    /// <summary>
    /// 得到未读的私聊消息数量
    /// </summary>
    /// <returns></returns>
    public int GetUnReadChatCount()
    {
        int n = 0;
        foreach (ChatVO chat in chatList)
        {
            if (chat.isPrivate && !chat.readed && chat.RoleId != RoleManager.instance.RoleId)
            {
                n++;
            }
        }
        return n;
    }

    /// <summary>
    /// 读取聊天
    /// </summary>
    /// <param name="roleId"></param>
    public void ReadMessage(long roleId)
    {
        if (privateChatRoles.ContainsKey(roleId))
        {
            PrivateChatRoleVO role = privateChatRoles[roleId];
            if(role.unReadMessageCount > 0)
            {
                StartCoroutine(ReadMessageNet(roleId));
            }
        }
        else
        {

        }
    }

    /// <summary>
    /// 读取聊天
    /// </summary>
    /// <param name="roleId"></param>
    public void ReadMessage()
    {
        if (GetUnReadChatCount() >= 0)
        {
            StartCoroutine(ReadMessageNet(0));
        }
    }

    #region mail function
    /// <summary>
    /// 加载邮件详情
    /// </summary>
    /// <param name="mailId"></param>
    /// <returns></returns>
    public IEnumerator LoadMailDetail(MailVO mailvo)
    {
        if (mailvo.mailDetail != null && !mailvo.mailDetail.bBeRead)
        {
            var net = new WaitForResp<PDBGetMailDetailReq, PDBGetMailDetailResp>(new PDBGetMailDetailReq()
            {
                nMailID = mailvo.mailDetail.nMailID,
                nRoleID = RoleManager.instance.RoleId
            },true);
            yield return StartCoroutine(net);
            RespErrorType? e = net.error;
            if (!e.HasValue)
            {
                var resp = net.resp;
                mailvo.mailDetail = resp.stMailDetail;
                
                CalculateUnReadMailCount();

                OnMailChangedAction.Execute();
            }
        }    
    }

    /// <summary>
    /// 删除邮件
    /// </summary>
    /// <param name="mailId"></param>
    /// <returns></returns>
    public IEnumerator DeleteMail(long mailId)
    {
        var net = new WaitForResp<PDBDeleteMailReq, PDBDeleteMailResp>(new PDBDeleteMailReq()
        {
            nMailID = mailId,
            nRoleID = RoleManager.instance.RoleId
        });
        yield return StartCoroutine(net);
        RespErrorType? e = net.error;
        if (!e.HasValue)
        {
            var resp = net.resp;
            DeleteMails(resp.arrSuccMailID.ToArray());
        }
    }


    /// <summary>
    /// 领取所有某一类型的邮件
    /// </summary>
    /// <param name="mailType"></param>
    /// <returns></returns>
    public IEnumerator ReceiveAllMail(MailType mailType)
    {
        Dictionary<long, MailVO> mailDic = new Dictionary<long,MailVO>();
        foreach (MailVO mail in mailList)
        {
            if (mail.mailDetail != null)
            {
                mailDic.Add(mail.mailDetail.nMailID, mail);
            }
        }
        var net = new WaitForResp<PDBReceiveMailReq, PDBReceiveMailResp>(new PDBReceiveMailReq()
        {
            nRoleID = RoleManager.instance.RoleId,
            nMailID = 0
        }, true);
        yield return StartCoroutine(net);
        RespErrorType? e = net.error;
        if (!e.HasValue)
        {
            if (net.resp.nErrorCode != 0)
            {
                MessageBoxManager.instance.ShowMessage(StringTableReader.instance.GetItem("bag_full"));
            }
            var resp = net.resp;
            List<ItemBase> items = new List<ItemBase>();
            foreach (long mailId in resp.arrSuccMailID)
            {
                if (mailDic.ContainsKey(mailId))
                {
                    MailVO mail = mailDic[mailId];
                    if (mail.mailDetail != null)
                    {
                        items.AddRange(mail.mailDetail.arrItemBase);
                        mail.mailDetail.arrItemBase.Clear();
                    }
                    mail.mailDetail.bBeRead = true;
                }
            }
            if (items.Count > 0)
            {
                StartCoroutine(LuckyDrawMngProxy.instance.ShowRewardView(items));
            }
        }
        CalculateUnReadMailCount();
    }


    /// <summary>
    /// 领取一个邮箱
    /// </summary>
    /// <param name="mailId"></param>
    /// <returns></returns>
    public IEnumerator ReceiveMail(MailVO mailvo)
    {
        if (mailvo.mailDetail == null)
        {
            yield return StartCoroutine(LoadMailDetail(mailvo));
        }
        if (mailvo.mailDetail == null)
        {
            yield break;
        }
        var net = new WaitForResp<PDBReceiveMailReq, PDBReceiveMailResp>(new PDBReceiveMailReq()
        {
            nRoleID = RoleManager.instance.RoleId,
            nMailID = mailvo.mailDetail.nMailID
        }, true);
        yield return StartCoroutine(net);
        RespErrorType? e = net.error;
        if (!e.HasValue)
        {
            if (mailvo.mailDetail != null)
            {
                List<ItemBase> items = new List<ItemBase>();
                items.AddRange(mailvo.mailDetail.arrItemBase);
                if (items.Count > 0)
                {
                    StartCoroutine(LuckyDrawMngProxy.instance.ShowRewardView(items));
                }
                mailvo.mailDetail.arrItemBase.Clear();
                mailvo.mailDetail.bBeRead = true;
            }
        }
        CalculateUnReadMailCount();
    }
    #endregion
    /// <summary>
    /// Unread mails feed two red points. Unclaimed stamina gifts are capped at the remaining
    /// receive quota: 25 unclaimed with 20 remaining shows 20.
    /// </summary>
    private void CalculateUnReadMailCount()
    {
        int unReadCount = 0;
        foreach (MailVO mail in mailList)
        {
            if (!mail.readed)
            {
                unReadCount++;
            }
        }
        RedpointProxy.instance.SetPointInfo(RedpointType.HandbookBtn, unReadCount);
        RedpointProxy.instance.SetPointInfo(RedpointType.MiddlePart_Mail, unReadCount);

        int mailStaminaRecordCount = 0;

        foreach (KeyValuePair<long, SendStaminaRecordVO> send in SendStaminaRecordsFromOtherDic)
        {
            if (!send.Value.got)
            {
                mailStaminaRecordCount++;
            }
        }
        if (mailStaminaRecordCount >= ReceiveStaminaCount)
        {
            mailStaminaRecordCount = ReceiveStaminaCount;
        }
        RedpointProxy.instance.SetPointInfo(RedpointType.Mail_Receive_Stamina, mailStaminaRecordCount);
    }

    private void CalculateUnReadChatCount()
    {
        RedpointProxy.instance.SetPointInfo(RedpointType.Handbook_Chat, GetUnReadChatCount());
    }
    /// <summary>
    /// For a nonzero roleId, uses resp.chatID to pick the conversation. For 0, marks all of
    /// chatList read. Badge recounts run only when at least one flag actually changed.
    /// </summary>
    IEnumerator ReadMessageNet(long roleId)
    {
        var net = new WaitForResp<CHSReadMsgReq, CHSReadMsgResp>(new CHSReadMsgReq()
        {
            roleID = RoleManager.instance.RoleId,
            chatID = roleId
        });
        yield return StartCoroutine(net);
        RespErrorType? e = net.error;
        if (!e.HasValue)
        {
            CHSReadMsgResp resp = net.resp;
            bool changed = false;
            if (roleId != 0)
            {
                ChatVO[] chats = GetPrivateChatList(resp.chatID);
                foreach (ChatVO chat in chats)
                {
                    if (!chat.readed)
                    {
                        chat.readed = true;
                        changed = true;
                    }
                }   
            }
            else
            {
                foreach (ChatVO chat in chatList)
                {
                    if (!chat.readed)
                    {
                        chat.readed = true;
                        changed = true;
                    }
                }  

            }
            if (changed)
            {
                if (roleId != 0)
                {
                    CalculateRoleUnReadedCount(roleId);
                }
                else
                {
                    CalculateRoleUnReadedCount();
                }
                CalculateUnReadChatCount();
            }
        }
    }

    /// <summary>
    /// 根据ID查找聊天vo
    /// </summary>
    /// <param name="chatId"></param>
    /// <returns></returns>
    public ChatVO GetChatVO(int chatId)
    {
        if (ChatDic.ContainsKey(chatId))
        {
            return ChatDic[chatId];
        }
        return null;
    }

	/// <summary>
	/// 移除聊天VO
	/// </summary>
	/// <param name="chat"></param>
    public void RemoveChat(ChatVO chat)
    {
        if (ChatDic.ContainsKey(chat.ChatId))
        {
            chatList.Remove(chat);
            ChatDic.Remove(chat.ChatId);
            if (!chat.readed)
            {
                CalculateUnReadChatCount();
            }
            OnRemoveMessageAction.Execute(chat);
        }
    }

    /// <summary>
    /// 删除聊天
    /// </summary>
    /// <param name="chats"></param>
    public void RemoveChat(List<ChatVO> chats)
    {
        foreach(ChatVO chat in chats)
        {
            RemoveChat(chat);
        }
    }

	/// <summary>
	/// 删除历史聊天
	/// </summary>
	/// <param name="roleId"></param>
    public void ClearMessage(long roleId)
    {
        if (privateChatList.ContainsKey(roleId))
        {
            List<ChatVO> chats = privateChatList[roleId];
            RemoveChat(chats);
            privateChatList.Remove(roleId);
            List<ChatTimeStamp> keys = new List<ChatTimeStamp>();
            keys.AddRange(TimestampChatMaps.Keys);
            foreach (ChatTimeStamp pair in keys)
            {

                if ((pair.RoleId == roleId && pair.DestRoleId == RoleManager.instance.RoleId) || 
                    (pair.RoleId == RoleManager.instance.RoleId && pair.DestRoleId == roleId))
                {
                    if (TimestampChatMaps.ContainsKey(pair))
                    {
                        TimestampChatMaps.Remove(pair);
                    }
                }
            }
        }
        new WaitForResp<CHSReadMsgReq, CHSReadMsgResp>(new CHSReadMsgReq()
        {
            roleID = RoleManager.instance.RoleId,
            chatID = roleId,
            ways = 1,
        });
    }

    #region sdk resp
    /// <summary>
    /// 获得邮件列表回包
    /// </summary>
    /// <param name="resp"></param>
    void PDBGetMailListResp(PDBGetMailListResp resp)
    {
        if (resp.nErrorCode == 0)
        {
            foreach (var maildetail in resp.arrMailList)
            {
                MailVO mail = new MailVO();
                mail.mailDetail = maildetail;
                if (MailDic.ContainsKey(maildetail.nMailID))
                {
                    mailList.Remove(MailDic[maildetail.nMailID]);
                }
                mailList.Add(mail);
                MailDic.TryAddValue(maildetail.nMailID, mail);
            }
            CalculateUnReadMailCount();
            OnMailChangedAction.Execute();
        }
    }

    /// <summary>
    /// 获得聊天记录
    /// </summary>
    /// <param name="resp"></param>
    void CHSGetMsgResp(CHSGetMsgResp resp)
    {
        foreach (var msginf in resp.chatMsgInfoList)
        {
            if (msginf.roleInfo == null)
            {
                continue;
            }
            msginf.chatMsgList.Sort((SDO.ChatMsgUnit x, SDO.ChatMsgUnit y) =>
            {
                return x.msgID - y.msgID;
            });
            foreach (var msg in msginf.chatMsgList)
            {
                ChatVO chat;
                ChatTimeStamp timestampKey = new ChatTimeStamp();
                timestampKey.RoleId = msg.senderID;
                timestampKey.DestRoleId = msg.recverID;
                timestampKey.time = msg.msgID;

                if (TimestampChatMaps.ContainsKey(timestampKey))
                {
                    chat = TimestampChatMaps[timestampKey];
                }
                else
                {
                    ChatOptDataType chatOptDataType;
                    int intDataType;
                    ChatVO.GetChatSkinAndOptData(msg.style, out chatOptDataType, out intDataType);
                    if (chatOptDataType == ChatOptDataType.Record)
                    {
                        RecordChatVO recordChat = new RecordChatVO();
                        chat = recordChat;
                        // Record content is "guid_seconds_text" when the GVoice toggle is on and
                        // there are exactly three parts. Otherwise "guid_seconds" shows the
                        // localized seconds as its message: "abc_7" gives recordTime 7.
                        string[] contentList = msg.content.Split('_');
                        recordChat.guid = contentList[0];

                        if( Singleton<ModuleToggleReader>.instance.GetItem("GVoice")   && contentList.Length == 3 )
                        {
                            recordChat.message = contentList[2];
                            int recordTime = 0;
                            int.TryParse(contentList[1], out recordTime);
                            recordChat.recordTime = recordTime;
                            Debug.LogWarning("recordTime :" + recordTime.ToString());
                        }
                        else if (contentList.Length > 1)
                        {
                            int recordTime = 0;
                            int.TryParse(contentList[1], out recordTime);
                            recordChat.recordTime = recordTime;
                            recordChat.message = recordTime + LanguageManager.Get("Second");
                        }
                        recordChat.readed = false;
                    }
                    else
                    {
                        chat = new ChatVO();
                        chat.message = msg.content;
                    }
                }

                chat.chatType = SDO.ChatType.PrivateChat;
                chat.style = msg.style;

                chat.RoleId = msg.senderID;
                chat.DestId = msg.recverID;
               
                // Whichever side is this role gets the localized "Me" name and this role's VIP
                // level and colour. The other side comes from msginf.roleInfo.
                if (chat.RoleId == RoleManager.instance.RoleId)
                {
                    chat.RoleName = LanguageManager.Get("Me");
                    chat.VipLevel = RoleManager.instance.RoleVipLevel;
                    chat.RoleNameColor = RoleManager.instance.myPlayerData.publicInfo.RoleNameColor;

                    chat.DestRoleName = msginf.roleInfo.rolename;
                    chat.DestVipLevel = msginf.roleInfo.vipLevel;
                    chat.destRoleNameColor = msginf.roleInfo.nameRGB;
                }
                else
                {
                    chat.DestRoleName = LanguageManager.Get("Me");
                    chat.DestVipLevel = RoleManager.instance.RoleVipLevel;
                    chat.destRoleNameColor = RoleManager.instance.myPlayerData.publicInfo.RoleNameColor;

                    chat.RoleName = msginf.roleInfo.rolename;
                    chat.RoleNameColor = msginf.roleInfo.nameRGB;
                    chat.VipLevel = msginf.roleInfo.vipLevel;
                }
              
                chat.timestamp = msg.msgID;

                // History replies (ways = 1) are marked read and flagged isHistory, so
                // AddPrivateChatVO does not bump the role's chatTime and ChatIsNotInFilter
                // excludes them.
                if (resp.ways == 1)
                {
                    chat.isHistory = true;
                    chat.readed = true;
                }
                else
                {
                    chat.readed = false;
                }

                TimestampChatMaps.TryAddValue(timestampKey, chat);
                AddMessage(chat);
            }
        }
        CalculateRoleUnReadedCount();
        CalculateUnReadChatCount();
    }

    #endregion
    #region message function
    public void AddSystemMessage(string message)
    {
        ChatVO chat = new ChatVO();
        chat.type = ChatType.System;
        chat.message = message;
        chat.timestamp = TimeManager.instance.GetServerSeconds();
        AddMessage(chat);
    }

    public void AddGuildMessage(string message, long roleid)
    {
        ChatVO chat = new ChatVO();
        chat.type = ChatType.Player;
        chat.message = message;
        chat.chatType = SDO.ChatType.GuildChat;
        chat.timestamp = TimeManager.instance.GetServerSeconds();
        chat.RoleId = roleid;

        AddMessage(chat);
    }

    public void AddRoomMessage(string message, long roleid)
    {
        ChatVO chat = new ChatVO();
        chat.type = ChatType.Player;
        chat.message = message;
        chat.chatType = SDO.ChatType.RoomChat;
        chat.timestamp = TimeManager.instance.GetServerSeconds();
        chat.RoleId = roleid;

        AddMessage(chat);
    }

    /// <summary>
    /// Returns the ChatId of the created QuestionChatVO so the caller can look it up later through
    /// GetChatVO.
    /// </summary>
    public int AddQuestionChat(string style, object data, long fromRoleId)
    {
        QuestionChatVO chat = new QuestionChatVO();
        chat.chatType = SDO.ChatType.PrivateChat;
        chat.stylex = style;
        chat.data = data;
        chat.RoleId = fromRoleId;
        chat.timestamp = TimeManager.instance.GetServerSeconds();
        AddMessage(chat);
        return chat.ChatId;
    }

    /// <summary>
    /// Blacklisted senders and objects already in chatList are dropped silently, with no callbacks.
    /// </summary>
    public void AddMessage(ChatVO chatvo)
    {

        if (FriendManager.instance.isBlackList(chatvo.RoleId))
        {
            return;
        }
        if(chatList.Contains(chatvo))
        {
            return;
        }
      
        LoadChatRoleInfo(chatvo);
    }

    /// <summary>
    /// System messages get the SystemMessage NPC photo. Private ones are filed through
    /// AddPrivateChatVO before CR and LF are stripped, so listeners see the cleaned text.
    /// </summary>
    private void LoadChatRoleInfo(ChatVO chatvo)
    {
        if (!chatvo.isSystem)
        {
        }
        else
        {
            chatvo.RolePhoto = FriendManager.instance.GetNPC(SystemNPC.NPCType.SystemMessage).PhotoIcon;
        }
        if (!chatList.Contains(chatvo))
        {
            chatList.Add(chatvo);
        }
        ChatDic.TryAddValue(chatvo.ChatId, chatvo);
      
        if (chatvo.isPrivate)
        {
            AddPrivateChatVO(chatvo);
        }

		
        if (!string.IsNullOrEmpty(chatvo.message))
	    {
			chatvo.message = chatvo.message.Replace("\r", string.Empty).Replace("\n",string.Empty);
        }
           
        OnGotNewMessageAction.Execute(chatvo);
        if (!chatvo.readed)
        {
            CalculateUnReadChatCount();
        }
        
        // Sorts by timestamp, with ChatId breaking ties, so equal-time messages keep a stable
        // order.
        chatList.Sort((ChatVO x, ChatVO y) =>
        {
            int compareValue = x.timestamp - y.timestamp;
            if (compareValue == 0)
            {
                compareValue = x.ChatId - y.ChatId;
            }

            return compareValue;
        }
            );

        // For non-private messages, counts from the newest down among those sharing the new
        // message's chatFilter and removes every one past the 30th. With 32 such messages the two
        // oldest go. Iterating over a copy lets RemoveChat edit chatList safely.
        if (!chatvo.isPrivate)
        {
            //删除多余的聊天
            int n = 0;
            List<ChatVO> _list = new List<ChatVO>();
            _list.AddRange(chatList);


            for (int i = _list.Count - 1; i >= 0; i--)
            {
                ChatVO delvo = _list[i];
                if (delvo.chatFilter == chatvo.chatFilter)
                {
                    n++;
                    if (n > 30)
                    {
                        RemoveChat(delvo);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Local echo of this role's own text, already marked read and stamped with server time.
    /// </summary>
    public void AddMessage(string message)
    {
        ChatVO chatvo = new ChatVO();
        chatvo.RoleName = LanguageManager.Get("Me");
        chatvo.RoleId = RoleManager.instance.RoleId;
        chatvo.timestamp = TimeManager.instance.GetServerSeconds();
        chatvo.message = message;
        chatvo.readed = true;
        AddMessage(chatvo);
    }
  
    /// <summary>
    /// Returns a copy. Asking about an unknown role also creates an empty list for it.
    /// </summary>
    public ChatVO[] GetPrivateChatList(long roleId)
    {
        List<ChatVO> chats;
        if (!privateChatList.TryGetValue(roleId, out chats))
        {
            chats = new List<ChatVO>();
            privateChatList.Add(roleId, chats);
        }
        return chats.ToArray();
    }

    public ChatVO[] GetAllSystemChatList()
    {
        List<ChatVO> list = new List<ChatVO>();
        foreach (ChatVO chat in chatList)
        {
            if (chat.isSystem)
            {
                list.Add(chat);
            }
        }

        return list.ToArray();
    }

    /// <summary>
    /// The partner is the receiver when this role sent the message, otherwise the sender. Messages
    /// 100→200 and 200→100, seen by role 100, both land under 200. The list is re-sorted by
    /// timestamp, the role is refreshed and saved, and question chats are excluded from local
    /// saving.
    /// </summary>
    void AddPrivateChatVO(ChatVO chatvo)
    {
        long roleId = chatvo.RoleId == RoleManager.instance.RoleId ? chatvo.DestId : chatvo.RoleId;
        ChatTimeStamp timestampKey = new ChatTimeStamp();
        timestampKey.RoleId = chatvo.RoleId;
        timestampKey.DestRoleId = chatvo.DestId;
        timestampKey.time = chatvo.timestamp;
        TimestampChatMaps.TryAddValue(timestampKey, chatvo);
        List<ChatVO> chats;
        if (!privateChatList.TryGetValue(roleId, out chats))
        {
            chats = new List<ChatVO>();
            privateChatList.Add(roleId, chats);
        }
        chats.Add(chatvo);
        chats.Sort((ChatVO x, ChatVO y) =>
        {
            return x.timestamp - y.timestamp;
        });
        SetPrivateRole(roleId, false, true, !chatvo.isHistory);
        if (!(chatvo is QuestionChatVO))
        {
            SaveChatToLocal(chatvo);
        }
    }

    #endregion

    #region function chat to server

    /// <summary>
    /// Posts the voice bytes as a form file under a fixed name and type, together with the role id.
    /// </summary>
    WWW GetUploadRecordWWW(byte[] datas)
    {
        WWWForm post = new WWWForm();
        post.AddField("RoleId", RoleManager.instance.RoleId.ToString());

        post.AddBinaryData("file", datas, "xxx.voice", "voice");
        WWW www = new WWW(Const.ChatRecordUploadUrl, post);
        return www;
    }

    /// <summary>
    /// The upload counts as successful only when the JSON "success" equals "0". Its "msg" is then
    /// passed back through msg.data, and an empty result makes the caller abort.
    /// </summary>
    IEnumerator UploadRecord(byte[] datas, int time,RefData<string> msg)
    {
        WWW www = GetUploadRecordWWW(datas);
        yield return www;
        if(string.IsNullOrEmpty(www.error))
        {
            sdolib.DebugerLog.Log(www.text);

            JsonData json = JsonMapper.ToObject(www.text);
            if (json["success"].ToString() == "0")
            {
                msg.data = json["msg"].ToString();
            }
        }
        else
        {
            MessageBoxManager.instance.ShowMessage(www.error);
        }
    }

    /// <summary>
    /// Maps the card's flags to a broadcast type, checking big, small, U, LB and LS in that order.
    /// Unknown items and unmatched cards fall back to BroadCast.
    /// </summary>
    SDO.ChatType GetItemChatType(uint itemid)
    {
        ItemData item = ItemReader.instance.GetItem(itemid);
        if(item == null)
        {
            return SDO.ChatType.BroadCast;
        }
        if (item.isBigSpeaker)
        {
            return SDO.ChatType.CenterBroadCast;
        }
        else if (item.isSmallSpeaker)
        {
            return SDO.ChatType.BroadCast;
        }
        else if (item.isUSpeaker)
        {
            return SDO.ChatType.CenterBroadCastRare;
        }
        else if (item.isLBSpeaker )
        {
            return SDO.ChatType.LocalBroadCast;
        }
        else if (item.isLSSpeaker)
        {
            return SDO.ChatType.LocalSpeakerChat;
        }
        return SDO.ChatType.BroadCast;
       
    }
    /// <summary>
    /// 发送聊天消息到服务器:剑坛
    /// </summary>
    /// <param name="message"></param>
    /// <param name="roleId"></param>
    /// <returns></returns>
    public bool SendChatMessageToServer(string message, SDO.ChatType chatType, SpeakerSourceType source)
    {

        switch (chatType)
        {

            case SDO.ChatType.CenterBroadCastRare:

                {
                    uint speakerCardId = GetCurrentSpeakerCardId(chatType);
                    if (ItemProxy.instance.GetItemCountByItemID((int)speakerCardId) <= 0)
                    {
                        ItemTipsProxy.instance.ItemBuyItemPanel(speakerCardId);
                        return false;
                    }
                    CHSCenterBroadCastChatReq centerReq = new CHSCenterBroadCastChatReq();
                    centerReq.broadType = GetItemChatType(speakerCardId);
                    centerReq.content = message;
                    centerReq.roleID = RoleManager.instance.RoleId;
                    centerReq.isUseCard = 1;
                    centerReq.speakerCardID = (int)speakerCardId;
                    centerReq.chatSytle = GetHornSpeakerCardIdSkin(speakerCardId);
                    centerReq.nSpeakerSourceType = source;
                    StartCoroutine(SendChatMessage(centerReq));
                }
                break;
            case SDO.ChatType.LocalBroadCast:
            case SDO.ChatType.LocalSpeakerChat:
            case SDO.ChatType.CenterBroadCast:
            case SDO.ChatType.BroadCast:
                {
                    uint speakerCardId = GetCurrentSpeakerCardId(chatType);
                    if (ItemProxy.instance.GetItemCountByItemID((int)speakerCardId) <= 0)
                    {
                        ItemTipsProxy.instance.ItemBuyItemPanel(speakerCardId);
                        return false;
                    }
                    CHSBroadCastChatReq broadReq = new CHSBroadCastChatReq();
                    broadReq.broadType = GetItemChatType(speakerCardId);
                    broadReq.content = message;
                    broadReq.roleID = RoleManager.instance.RoleId;
                    broadReq.isUseCard = 1;
                    broadReq.speakerCardID = (int)speakerCardId;
                    broadReq.chatSytle = GetHornSpeakerCardIdSkin(speakerCardId);
                    broadReq.nSpeakerSourceType = source;
                    StartCoroutine(SendChatMessage(broadReq));
                }
                break;
            default:
                {
                    CHSMultiCastChatReq req = new CHSMultiCastChatReq();
                    req.multiType = chatType;
                    req.content = message;
                    StartCoroutine(SendChatMessage(req));
                }
                break;
           
        }
        GuideProxy.instance.task_ChatWord(GuideStep.Step_2);
        MissionProxy.instance.sendTaskAction(PlayerActionDef.PAD_CHAT);
        return true;
    }

    /// <summary>
    /// Sends text to one role as a PrivateChat center multicast.
    /// </summary>
    public bool SendChatMessageToServer(string message ,long roleId)
    {
        CHSCenterMultiCastChatReq centerReq = new CHSCenterMultiCastChatReq();
        centerReq.multiType = SDO.ChatType.PrivateChat;
        centerReq.content = message;
        centerReq.destRoleIDList.Add(roleId);
        StartCoroutine(SendChatMessage(centerReq));
        return true;
    }

    /// <summary>
    /// On success, unless the request is a record send (chatOpt 1), the text joins the recall
    /// history without duplicates. Only the last five are kept, so a sixth distinct message drops
    /// the oldest. The other three overloads do the same for their request types.
    /// </summary>
    IEnumerator SendChatMessage(CHSCenterMultiCastChatReq req)
    {
        req.roleID = RoleManager.instance.RoleId;
        var net = new WaitForResp<CHSCenterMultiCastChatReq, CHSCenterMultiCastChatResp>(req);
        yield return StartCoroutine(net);
        RespErrorType? e = net.error;
        if (!e.HasValue)
        {
            if (req.chatOpt != 1)
            {
                if (!mLastChatMessages.Contains(req.content))
                {
                    mLastChatMessages.Add(req.content);
                    while (mLastChatMessages.Count > 5)
                    {
                        mLastChatMessages.RemoveAt(0);
                    }
                }
                lastMessageIndex = 0;
            }
        }
    }

    IEnumerator SendChatMessage(CHSCenterBroadCastChatReq req)
    {
        req.roleID = RoleManager.instance.RoleId;
        var net = new WaitForResp<CHSCenterBroadCastChatReq, CHSCenterBroadCastChatResp>(req);
        yield return StartCoroutine(net);
        RespErrorType? e = net.error;
        if (!e.HasValue)
        {
            if (req.OptData != 1)
            {
                if (!mLastChatMessages.Contains(req.content))
                {
                    mLastChatMessages.Add(req.content);
                    while (mLastChatMessages.Count > 5)
                    {
                        mLastChatMessages.RemoveAt(0);
                    }
                }
                lastMessageIndex = 0;
            }
        }
    }

    IEnumerator SendChatMessage(CHSBroadCastChatReq req)
    {
        req.roleID = RoleManager.instance.RoleId;
        var net = new WaitForResp<CHSBroadCastChatReq, CHSBroadCastChatResp>(req);
        yield return StartCoroutine(net);
        RespErrorType? e = net.error;
        if (!e.HasValue)
        {
            if (req.OptData != 1)
            {
                if (!mLastChatMessages.Contains(req.content))
                {
                    mLastChatMessages.Add(req.content);
                    while (mLastChatMessages.Count > 5)
                    {
                        mLastChatMessages.RemoveAt(0);
                    }
                }
                lastMessageIndex = 0;
            }
        }
    }

    IEnumerator SendChatMessage(CHSMultiCastChatReq req)
    {
        req.roleID = RoleManager.instance.RoleId;
        var net = new WaitForResp<CHSMultiCastChatReq, CHSMultiCastChatResp>(req);
        yield return StartCoroutine(net);
        RespErrorType? e = net.error;
        if (!e.HasValue)
        {
            if (req.chatOpt != 1)
            {
                if (!mLastChatMessages.Contains(req.content))
                {
                    mLastChatMessages.Add(req.content);
                    while (mLastChatMessages.Count > 5)
                    {
                        mLastChatMessages.RemoveAt(0);
                    }
                }
                lastMessageIndex = 0;
            }
        }
    }
    #endregion
    public void SendChatMessageToServer(byte[] data, int time, SDO.ChatType chatType)
    {
        if (data == null)
        {
            return;
        }
        StartCoroutine(SendChatMessageToServerC(data, time, chatType));
    }

    /// <summary>
    /// Uploads the voice first. With QCloud the bytes are saved under a random hex GUID name in the
    /// COS directory and uploaded, and the returned FileId is used. Otherwise the HTTP upload's msg
    /// is used. The content becomes "fileref_seconds", and the style is built for
    /// ChatOptDataType.Record so receivers parse it as a recording.
    /// </summary>
    IEnumerator SendChatMessageToServerC(byte[] data, int time, SDO.ChatType chatType, long destRoleId = 0)
    {

        if (data == null)
        {
            yield break;
        }
        string record = string.Empty;
        if (SDKManager.IsSupportQCloud())
        {
            string filePath = COSManager.GetDirectory();
            string fileName = Guid.NewGuid().ToString("N");
            if (!FileUtils.SaveAbsoluteFile(filePath + fileName, data))
            {
                yield break;
            }

            WaitForCOS wfcs = new WaitForCOS(new COSData
            {
                type = COS.OPType.upload,
                fileType = COSManager.FileType.video,
                fileUrl = fileName
            });
            yield return StartCoroutine(wfcs);
            if (!string.IsNullOrEmpty(wfcs.Error))
            {
                if (!string.IsNullOrEmpty(wfcs.ErrorMsg))
                {
                    MessageBoxManager.instance.ShowMessage(wfcs.ErrorMsg);
                }
                yield break;
            }
            record = wfcs.FileId;
        }
        else
        {
            RefData<string> msgRefData = new RefData<string>();
            yield return StartCoroutine(UploadRecord(data, time, msgRefData));
            if (string.IsNullOrEmpty(msgRefData.data))
            {
                yield break;
            }
            record = msgRefData.data;
        }

        switch (chatType)
        {
            case SDO.ChatType.CenterBroadCastRare:
                {
                    uint speakerCardId = GetCurrentSpeakerCardId(chatType);
                    if (ItemProxy.instance.GetItemCountByItemID((int)speakerCardId) <= 0)
                    {
                        ItemTipsProxy.instance.ItemBuyItemPanel(speakerCardId);
                        yield break;
                    }
                    CHSCenterBroadCastChatReq centerReq = new CHSCenterBroadCastChatReq();
                    centerReq.broadType = GetItemChatType(speakerCardId);
                    centerReq.content = string.Format("{0}_{1}", record, time);
                    centerReq.roleID = RoleManager.instance.RoleId;
                    centerReq.isUseCard = 1;
                    centerReq.speakerCardID = (int)speakerCardId;
                    centerReq.chatSytle = ChatVO.GetChatStyle(ChatOptDataType.Record, GetHornSpeakerCardIdSkin(speakerCardId));
                    StartCoroutine(SendChatMessage(centerReq));
                }
                break;
            case SDO.ChatType.LocalBroadCast:
            case SDO.ChatType.LocalSpeakerChat:
            case SDO.ChatType.CenterBroadCast:
            case SDO.ChatType.BroadCast:
                {
                    uint speakerCardId = GetCurrentSpeakerCardId(chatType);
                    if (ItemProxy.instance.GetItemCountByItemID((int)speakerCardId) <= 0)
                    {
                        ItemTipsProxy.instance.ItemBuyItemPanel(speakerCardId);
                        yield break;
                    }
                    CHSBroadCastChatReq broadReq = new CHSBroadCastChatReq();
                    broadReq.broadType = GetItemChatType(speakerCardId);
                    broadReq.content = string.Format("{0}_{1}", record, time);
                    broadReq.roleID = RoleManager.instance.RoleId;
                    broadReq.isUseCard = 1;
                    broadReq.speakerCardID = (int)speakerCardId;
                    broadReq.chatSytle = ChatVO.GetChatStyle(ChatOptDataType.Record, GetHornSpeakerCardIdSkin(speakerCardId));
                    StartCoroutine(SendChatMessage(broadReq));
                }
                break;
            // Private records set chatOpt 1, so their content stays out of the recall history. A
            // recipient is added only when destRoleId is nonzero.
            case SDO.ChatType.PrivateChat:
                {
                    CHSCenterMultiCastChatReq centerReq = new CHSCenterMultiCastChatReq();
                    centerReq.multiType = chatType;
                    centerReq.chatOpt = 1;
                    centerReq.chatSytle = ChatVO.GetChatStyle(ChatOptDataType.Record, 0);
                    centerReq.content = string.Format("{0}_{1}", record, time);
                    if (destRoleId != 0)
                    {
                        centerReq.destRoleIDList.Add(destRoleId);
                    }
                    StartCoroutine(SendChatMessage(centerReq));
                }
                break;
            default:
                {
                    CHSMultiCastChatReq req = new CHSMultiCastChatReq();
                    req.multiType = chatType;
                    req.content = string.Format("{0}_{1}", record, time);
                    req.chatSytle = ChatVO.GetChatStyle(ChatOptDataType.Record, 0);
                    if (destRoleId != 0)
                    {
                        req.destRoleIDList.Add(destRoleId);
                    }
                    StartCoroutine(SendChatMessage(req));
                }
                break;
        }

        GuideProxy.instance.task_ChatWord(GuideStep.Step_2);
        MissionProxy.instance.sendTaskAction(PlayerActionDef.PAD_CHAT);
    }



    #region gvoice

    public void SendChatMessageToServer_GVoice(string fileId ,string content, int time, SDO.ChatType chatType, long destRoleId = 0)
    {
        StartCoroutine(SendChatMessageToServerC_GVoice(fileId,content,time, chatType, destRoleId));
    }

    /// <summary>
    /// The content "fileId_seconds_text" matches the three-part form that receivers parse when the
    /// GVoice toggle is on. Text that itself contains '_' splits into more parts, and receivers
    /// then use the two-part reading. An empty fileId sends nothing.
    /// </summary>
    IEnumerator SendChatMessageToServerC_GVoice(string fileId, string content, int time, SDO.ChatType chatType, long destRoleId = 0)
    {
        //暂时上传操作交给SDK
        string text =  new StringBuilder().Append(fileId).Append("_").Append(time ).Append("_").Append(content).ToString()  ;

        if  (string.IsNullOrEmpty(fileId))
        {
            yield break;
        }

        switch (chatType)
        {
            case SDO.ChatType.CenterBroadCastRare:
                {
                    uint speakerCardId = GetCurrentSpeakerCardId(chatType);

                    if (ItemProxy.instance.GetItemCountByItemID((int)speakerCardId) <= 0)
                    {
                        ItemTipsProxy.instance.ItemBuyItemPanel(speakerCardId);
                        yield break;
                    }

                    CHSCenterBroadCastChatReq centerReq = new CHSCenterBroadCastChatReq();
                    centerReq.broadType = GetItemChatType(speakerCardId);
                    centerReq.content = text;
                    centerReq.roleID = RoleManager.instance.RoleId;
                    centerReq.isUseCard = 1;
                    centerReq.speakerCardID = (int)speakerCardId;
                    centerReq.chatSytle = ChatVO.GetChatStyle(ChatOptDataType.Record, GetHornSpeakerCardIdSkin(speakerCardId));
                    StartCoroutine(SendChatMessage(centerReq));
                }
                break;
            case SDO.ChatType.LocalBroadCast:
            case SDO.ChatType.LocalSpeakerChat:
            case SDO.ChatType.CenterBroadCast:
            case SDO.ChatType.BroadCast:
                {
                    uint speakerCardId = GetCurrentSpeakerCardId(chatType);
                    if (ItemProxy.instance.GetItemCountByItemID((int)speakerCardId) <= 0)
                    {
                        ItemTipsProxy.instance.ItemBuyItemPanel(speakerCardId);
                        yield break;
                    }
                    CHSBroadCastChatReq broadReq = new CHSBroadCastChatReq();
                    broadReq.broadType = GetItemChatType(speakerCardId);
                    broadReq.content = text;
                    broadReq.roleID = RoleManager.instance.RoleId;
                    broadReq.isUseCard = 1;
                    broadReq.speakerCardID = (int)speakerCardId;
                    broadReq.chatSytle = ChatVO.GetChatStyle(ChatOptDataType.Record, GetHornSpeakerCardIdSkin(speakerCardId));
                    StartCoroutine(SendChatMessage(broadReq));
                }
                break;
            case SDO.ChatType.PrivateChat:
                {
                    CHSCenterMultiCastChatReq centerReq = new CHSCenterMultiCastChatReq();
                    centerReq.multiType = chatType;
                    centerReq.chatOpt = 1;
                    centerReq.chatSytle = ChatVO.GetChatStyle(ChatOptDataType.Record, 0);
                    centerReq.content = text;
                    if (destRoleId != 0)
                    {
                        centerReq.destRoleIDList.Add(destRoleId);
                    }
                    StartCoroutine(SendChatMessage(centerReq));
                }
                break;
            default:
                {
                    CHSMultiCastChatReq req = new CHSMultiCastChatReq();
                    req.multiType = chatType;
                    req.content = text;
                    req.chatSytle = ChatVO.GetChatStyle(ChatOptDataType.Record, 0);
                    if (destRoleId != 0)
                    {
                        req.destRoleIDList.Add(destRoleId);
                    }
                    StartCoroutine(SendChatMessage(req));
                }
                break;
        }

        GuideProxy.instance.task_ChatWord(GuideStep.Step_2);
        MissionProxy.instance.sendTaskAction(PlayerActionDef.PAD_CHAT);
    }



    #endregion 


    /// <summary>
    /// Sends a voice clip to one role through the PrivateChat branch of the shared coroutine.
    /// </summary>
    public void SendChatMessageToServer(byte[] data, int time, long roleId)
    {
        StartCoroutine(SendChatMessageToServerC(data, time, SDO.ChatType.PrivateChat, roleId));
    }

    /// <summary>
    /// Replaces each {itemName:id} or {skillName:id} with the looked-up name. For example,
    /// "{itemName:12}" becomes item 12's Name, or "12" if the item is unknown. The lazy group stops
    /// at the first '}'.
    /// </summary>
    public static string ReplaceChatMessage(string message)
    {
        StringBuilder sb = new StringBuilder(message);
        for (Match m = Regex.Match(message, @"{(itemName|skillName):(.*?)}"); m.Success; m = m.NextMatch())
        {
            string text = string.Empty;
            string type = string.Empty;
            if (m.Groups.Count > 2)
            {
                type = m.Groups[1].Value;
                text = m.Groups[2].Value;
                switch (type)
                {
                    case "itemName":
                        uint itemid = 0;
                        uint.TryParse(text, out itemid);
                        ItemData itemData = ItemReader.instance.GetItem(itemid);
                        if (itemData != null)
                        {
                            text = itemData.Name;
                        }
                        break;
                    case "skillName":
                        int skillid = 0;
                        int.TryParse(text, out skillid);
                        GameSkillReader.TInfo skillInfo = GameSkillReader.instance.GetItem(skillid);
                        if (skillInfo != null)
                        {
                            text = skillInfo.name;
                        }
                        break;
                }
                
            }
            sb = sb.Replace(m.Value, text);
        }

        return sb.ToString();
    }

    /// <summary>
    /// 收到聊天通知
    /// </summary>
    /// <param name="noti"></param>
    void CHSChatNoti(CHSChatNoti noti)
    {
        ChatVO chat;
        ChatOptDataType optDataType;
        int intDataType;
        ChatVO.GetChatSkinAndOptData(noti.chatSytle, out optDataType, out intDataType);

        if (optDataType == ChatOptDataType.Record)
        {
            RecordChatVO recordChat = new RecordChatVO();
            chat = recordChat;
            string[] contentList = noti.content.Split('_');
            
            if (Singleton<ModuleToggleReader>.instance.GetItem("GVoice") && contentList.Length == 3 )
            {
                recordChat.guid = contentList[0];
                recordChat.message = contentList[2];
                int recordTime = 0;
                int.TryParse(contentList[1], out recordTime);
                recordChat.recordTime = recordTime;
                Debug.LogWarning("recordTime :" + recordTime.ToString());
                recordChat.readed = false;
            }
            else if (contentList.Length > 1)
            {
                int recordTime = 0;
                int.TryParse(contentList[1], out recordTime);
                recordChat.recordTime = recordTime;
                recordChat.guid = contentList[0];
                recordChat.message = recordTime + LanguageManager.Get("Second");
                recordChat.readed = false;
            }
        }
        else
        {
            chat = new ChatVO();
            chat.message = noti.content;
        }

        if (noti.srcRoleInfo != null)
        {
            chat.RoleId = noti.srcRoleInfo.roleID;
            string friendName = FriendManager.instance.GetFriendNickName(noti.srcRoleInfo.roleID);
            if (string.IsNullOrEmpty(friendName))
            {
                friendName = noti.srcRoleInfo.rolename;
            }
            chat.RoleNameColor = noti.srcRoleInfo.nameRGB;
            chat.RoleName = friendName;
            chat.VipLevel = noti.srcRoleInfo.vipLevel;
            chat.zoneId =  noti.srcRoleInfo.zoneid;
           
            chat.roleType = noti.srcRoleInfo.roleType;
        }

        if (noti.timestamp == 0)
        {
            chat.timestamp = TimeManager.instance.GetServerSeconds();  
        
        }
        else
        {
            chat.timestamp = noti.timestamp;
        }

        if (noti.dstRoleInfo != null)
        {
            chat.DestId = noti.dstRoleInfo.roleID;
            string friendName = FriendManager.instance.GetFriendNickName(noti.dstRoleInfo.roleID);
            if (string.IsNullOrEmpty(friendName))
            {
                friendName = noti.dstRoleInfo.rolename;
            }
            chat.DestRoleName = friendName;
            chat.DestVipLevel = noti.dstRoleInfo.vipLevel;
            chat.destRoleNameColor = noti.dstRoleInfo.nameRGB;

            chat.destRoleType = noti.dstRoleInfo.roleType;
        }
        chat.readed = true;
        switch (noti.chatType)
        {
            #region new
            case SDO.ChatType.RegionBroadCast:
                chat.type = ChatType.System;
                chat.showInSystem = false;
                chat.message = ReplaceChatMessage(chat.message);
                break;
            
            case SDO.ChatType.AddFriend:
            case SDO.ChatType.RemoveFriend:

            case SDO.ChatType.ChangeFriendIntimacyValue:

            case SDO.ChatType.ChangeFriendIntimacyType:

            case SDO.ChatType.SendStamina:
            case SDO.ChatType.GetStamina:
            case SDO.ChatType.Enhance:
            case SDO.ChatType.Awaken:
            case SDO.ChatType.Superposition:
            case SDO.ChatType.WishPool:
            case SDO.ChatType.Wash:
                chat.message = ReplaceChatMessage(chat.message);
                chat.type = ChatType.System;
                chat.showInSystem = true;
                break;

            case SDO.ChatType.RoomChat:
            case SDO.ChatType.GuildChat:
                break;
            case SDO.ChatType.PrivateChat:
                if(chat.RoleId != RoleManager.instance.RoleId)
                {
                    chat.readed = false;
                }
                break;

            case SDO.ChatType.BroadCast:
                break;

            case SDO.ChatType.LocalBroadCast:
            case SDO.ChatType.CenterBroadCast:
                chat.showInHorn = true;
                break;

            case SDO.ChatType.CenterMultiCast:
            case SDO.ChatType.CenterBroadCastRare:
                chat.showInSystem = true;
                chat.showInHorn = true;
                break;
         
        #endregion
        }
        chat.chatType = noti.chatType;
        chat.hornCardItemId = (uint)noti.speakerCardID;
        chat.style = noti.chatSytle;
        AddMessage(chat);
    }

    /// <summary>
    /// 删除邮件
    /// </summary>
    /// <param name="noti"></param>
    void PDBDeleteMailNoti(PDBDeleteMailNoti noti)
    {
        // Ignores deletions addressed to other roles.
        if (noti.nRoleID == RoleManager.instance.RoleId)
        {
            DeleteMails(new long[] { noti.nMailID });
        }
    }

    void DeleteMails(long[] mailIds)
    {
        if (mailIds == null || mailIds.Length <= 0)
        {
            return;
        }
        foreach (long mailId in mailIds)
        {
            if (MailDic.ContainsKey(mailId))
            {
                mailList.Remove(MailDic[mailId]);
                MailDic.Remove(mailId);
            }
        }
        StartCoroutine(LoadMail());
    }

    /// <summary>
    /// Reloads the whole list. The hint uses the type of the first mail in the notification.
    /// </summary>
    void PDBMailUpdateNoti(PDBMailUpdateNoti noti)
    {
        StartCoroutine(LoadMail());
        if (noti.arrMailList.Count > 0)
        {
            GotNewMailHint hint = new GotNewMailHint(noti.arrMailList[0].mailType);
            HintProxy.instance.Register(hint, false);
        }
    }

    /// <summary>
    /// Records a gift from friendID to this role as unclaimed and refreshes the stamina badge.
    /// Notifications for other roles are ignored.
    /// </summary>
    void RLSSendStaminaNoti(RLSSendStaminaNoti noti)
    {
        if (noti.roleID == RoleManager.instance.RoleId)
        {
            SendStaminaRecordVO record = new SendStaminaRecordVO();
            record.got = false;
            record.roleId = noti.friendID;
            record.Stamina = noti.staminaCount;

            SendStaminaRecordsFromOtherDic.TryAddValue(noti.friendID, record);
            //给自身
            CalculateUnReadMailCount();
            OnSendStaminaUpdateAction.Execute(record);
        }
    }

    #region public function

    /// <summary>
    /// 控制表情和颜色
    /// </summary>
    /// <param name="text"></param>
    /// <param name="charIndex"></param>
    /// <param name="addedChar"></param>
    /// <returns></returns>
    public static char ChatInputValidate(string text, int charIndex, char addedChar)
    {
        if(addedChar == '[' ||
            addedChar == ']')
        {
            return '\0';
        }
        return addedChar;
    }

    #endregion
    
    /// <summary>
    /// Ignored while the game is in GamePlay state. urlData is split on
    /// RichTextFormat.AttributeValueSplit into a numeric link type and an optional value; a
    /// non-numeric type does nothing. Record links keep only the part before the first '_', and
    /// role links need a positive id.
    /// </summary>
    public static void RichTextClickHandler(string urlData)
    {
        if(GameManager.instance.state == GameState.GamePlay)
        {
            return;
        }

        if(string.IsNullOrEmpty(urlData))
        {
            return;
        }

        string [] values = urlData.Split(RichTextFormat.AttributeValueSplit);
        string url = string.Empty;
        string value = string.Empty;

        if(values.Length > 0)
        {
            url = values[0];
        }


        if(values.Length > 1)
        {
            value = values[1];
        }

        int urlType = 0 ;
        if (!int.TryParse(url, out urlType))
        {
            return;
        }

        ChatLinkType linkType = (ChatLinkType)urlType;
        long roleId;

        switch (linkType)
        {
            case ChatLinkType.Record:
                string chatIdStr = value;
                if (value.Contains("_"))
                {
                    chatIdStr = value.Split('_')[0];
                }
                int chatId;
                if (int.TryParse(chatIdStr, out chatId))
                {
                    ChatManager.instance.PlayRecord(chatId);
                }
                break;
            case ChatLinkType.RoleInfo:
                if (long.TryParse(value, out roleId))
                {
                    if (roleId <= 0)
                    {
                        return;
                    }
                    RoleManager.instance.ShowSimplePlayerInfo(roleId, SourceChannel.Chat_List);
                }
                break;

            case ChatLinkType.BuyGood:
                uint goodItemId;
                if (uint.TryParse(value, out goodItemId))
                {
                    ItemTipsProxy.instance.ItemBuyItemPanel(goodItemId);
                }
                break;
            case ChatLinkType.ItemTip:
                uint itemId;
                if (uint.TryParse(value, out itemId))
                {
                }
                break;
            case ChatLinkType.Web:
                Application.OpenURL(value);
                break;

            case ChatLinkType.Private:
                if (long.TryParse(value, out roleId))
                {
                    ChatManager.instance.PrivateChat(roleId);
                }
                break;

            case ChatLinkType.OpenBottle:
                if (!PreLoadManager.instance.CheckAndLoadPackage(MultiExternalPackage.UI))
                {
                    return;
                }

                UIManager.instance.AddPanelAsync(UIPath.FatePanel);
                break;

            case ChatLinkType.RedBag:
                uint redPacketId;
                if (uint.TryParse(value, out redPacketId))
                {
                    RedPacketProxy.instance.ClickChatManager((int)redPacketId);
                }
                break;
        }

    }
}
