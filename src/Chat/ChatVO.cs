/*
 * Holds the chat and mail data the views work from. Each ChatVO takes the next ChatId from a
 * static counter when it is created and works out its filter tab from its sender type and server
 * chat type; it can also be refilled from a chat saved on the device, which marks it read and
 * historic, and RecordChatVO reads the voice record's guid and length on top of that. A style int
 * packs the option type into its high 16 bits and the skin into its low 16. The other classes are
 * plain records for mail, private-chat partners, stamina gifts and automatic horn sends.
 */
using LitJson;

/// <summary>
/// Who a chat line is from: a player, or the system.
/// </summary>
public enum ChatType { Player, System }

/// <summary>
/// What a chat's style carries besides its skin: a voice record.
/// </summary>
public enum ChatOptDataType { None = 0, Record = 1 }

public enum ChatFilter { System, Private, Guild, Current, Horn, SmallSpeaker }

public enum ChatLinkType { Record, RoleInfo, BuyGood, ItemTip, Web, Private, OpenBottle, RedBag }

/// <summary>
/// A private message's key: equal when sender, receiver and time are.
/// </summary>
public struct ChatTimeStamp
{
    public long RoleId;
    public long DestRoleId;
    public int time;
}

public static class RichTextFormat
{
    /// <summary>
    /// Splits a link's data into its ChatLinkType and its value.
    /// </summary>
    public const char AttributeValueSplit = '|';
}

public class BarrageData
{
}

public class ChatVO
{
    static int lastChatId;

    /// <summary>
    /// The counter is shared by ChatVO and every subclass, so ids start at 1 and rise in creation
    /// order across all chat kinds.
    /// </summary>
    public readonly int ChatId = ++lastChatId;
    public ChatType type;
    public SDO.ChatType chatType;
    public int style;
    public string message;
    public int timestamp;
    public long RoleId;
    public long DestId;
    public string RoleName;
    public string DestRoleName;
    public int VipLevel;
    public int DestVipLevel;
    public int RoleNameColor;
    public int destRoleNameColor;
    public string RolePhoto;
    public int zoneId;
    public int roleType;
    public int destRoleType;
    public bool readed;
    public bool isHistory;
    public bool showInSystem;
    public bool showInHorn;
    public uint hornCardItemId;
    public bool Serialized;

    public bool isPrivate
    {
        get { return chatType == SDO.ChatType.PrivateChat; }
    }

    public bool isSystem
    {
        get { return type == ChatType.System; }
    }

    public ChatFilter chatFilter
    {
        get
        {
            // A system chat goes to the System filter whatever its chatType; for example, a system
            // line carrying PrivateChat still lands in System.
            if (isSystem)
            {
                return ChatFilter.System;
            }
            switch (chatType)
            {
                case SDO.ChatType.PrivateChat: return ChatFilter.Private;
                case SDO.ChatType.GuildChat: return ChatFilter.Guild;
                case SDO.ChatType.BroadCast:
                case SDO.ChatType.LocalSpeakerChat: return ChatFilter.SmallSpeaker;
                case SDO.ChatType.CenterBroadCast:
                case SDO.ChatType.CenterBroadCastRare:
                case SDO.ChatType.LocalBroadCast:
                case SDO.ChatType.CenterMultiCast: return ChatFilter.Horn;
            }
            // Every server chat type not listed above falls into the Current filter.
            return ChatFilter.Current;
        }
    }

    /// <summary>
    /// Reads a chat saved on this device.
    /// </summary>
    public virtual void FormatJson(JsonData json)
    {
        // Each value is parsed from its text form. type is not read, so a loaded chat keeps
        // ChatType.Player and isSystem is false for it.
        chatType = (SDO.ChatType)int.Parse(json["chatType"].ToString());
        style = int.Parse(json["style"].ToString());
        message = json["message"].ToString();
        timestamp = int.Parse(json["timestamp"].ToString());
        RoleId = long.Parse(json["RoleId"].ToString());
        DestId = long.Parse(json["DestId"].ToString());
        RoleName = json["RoleName"].ToString();
        DestRoleName = json["DestRoleName"].ToString();
        // A chat loaded from the device counts as already read and as history.
        readed = true;
        isHistory = true;
    }

    public static int GetChatStyle(ChatOptDataType optType, int skin)
    {
        // For example, Record with skin 3 gives (1 << 16) | 3 = 65539; a skin must fit in 16 bits,
        // or it would spill into the option bits.
        return ((int)optType << 16) | skin;
    }

    public static void GetChatSkinAndOptData(int style, out ChatOptDataType optType, out int skin)
    {
        // This reverses GetChatStyle: 65539 >> 16 gives 1 (Record), and 65539 & 0xFFFF gives skin
        // 3.
        optType = (ChatOptDataType)(style >> 16);
        skin = style & 0xFFFF;
    }
}

public class RecordChatVO : ChatVO
{
    public string guid;
    public int recordTime;
    public bool recordLoading;

    public override void FormatJson(JsonData json)
    {
        // The base fields are read first, so a saved record chat must also carry every key that
        // ChatVO reads.
        base.FormatJson(json);
        guid = json["guid"].ToString();
        recordTime = int.Parse(json["recordTime"].ToString());
    }
}

/// <summary>
/// A question shown in a private chat: its style names the view, data fills it.
/// </summary>
public class QuestionChatVO : ChatVO
{
    public string stylex;
    public object data;
}

public class MailVO
{
    public SDO.MailDetail mailDetail;

    public bool readed
    {
        // The read flag is taken from mailDetail, so mailDetail must be set before readed is used.
        get { return mailDetail.bBeRead; }
    }
}

public class PrivateChatRoleVO
{
    public long roleId;
    public int chatTime;
    public int unReadMessageCount;
}

public class SendStaminaRecordVO
{
    public long roleId;
    public int Stamina;
    public bool got;
    /// <summary>
    /// The time is taken from the server clock when the record is created.
    /// </summary>
    public int time = TimeManager.instance.GetServerSeconds();
}

public class AutoHornVO
{
    public SDO.ChatType chatType;
    public string message;
    public int count;
    public int totalCount;
    public bool pause;
    public bool isSending;
    public float SendRate = 5;
}
