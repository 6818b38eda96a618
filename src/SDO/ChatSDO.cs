/*
 * Message shapes for the chat service, sent and read through WaitForResp, which uses the request's
 * class name as the message name. Requests name the role and the chat, and replies carry messages
 * grouped by the other role. The center multicast and broadcast classes add no fields, so they
 * differ only by that class name.
 */
using System.Collections.Generic;

namespace SDO
{
    /// <summary>
    /// One enum covers chat channels and also friend, stamina and item events. Members number from
    /// 0 in order, so inserting or reordering one changes the number of every member after it.
    /// </summary>
    public enum ChatType
    {
        RoomChat, GuildChat, PrivateChat, BroadCast, CenterBroadCast, CenterBroadCastRare, LocalBroadCast,
        LocalSpeakerChat, CenterMultiCast, RegionBroadCast, AddFriend, RemoveFriend, ChangeFriendIntimacyValue,
        ChangeFriendIntimacyType, SendStamina, GetStamina, Enhance, Awaken, Superposition, WishPool, Wash
    }

    public enum SpeakerSourceType { Manual, Auto }

    public class ChatRoleInfo
    {
        public long roleID;
        public string rolename;
        public int nameRGB;
        public int vipLevel;
        public int zoneid;
        public int roleType;
    }

    public class ChatMsgUnit
    {
        public int msgID;
        public long senderID;
        public long recverID;
        public int style;
        public string content;
    }

    /// <summary>
    /// One conversation holds the other role's info and its messages. The list starts empty rather
    /// than null.
    /// </summary>
    public class ChatMsgInfo
    {
        public ChatRoleInfo roleInfo;
        public List<ChatMsgUnit> chatMsgList = new List<ChatMsgUnit>();
    }

    /// <summary>
    /// ways 0: the unread private messages; ways 1: the history with chatID older than timestamp.
    /// </summary>
    public class CHSGetMsgReq
    {
        public int ways;
        public long roleID;
        public long chatID;
        public int timestamp;
    }

    public class CHSGetMsgResp
    {
        public int ways;
        public List<ChatMsgInfo> chatMsgInfoList = new List<ChatMsgInfo>();
    }

    /// <summary>
    /// chatID 0 reads every chat; ways 1 also deletes the history with chatID.
    /// </summary>
    public class CHSReadMsgReq
    {
        public long roleID;
        public long chatID;
        public int ways;
    }

    public class CHSReadMsgResp
    {
        public long chatID;
    }

    /// <summary>
    /// destRoleIDList names the receivers. JSON matches fields by name, so chatSytle and the other
    /// names must stay spelled as they are.
    /// </summary>
    public class CHSMultiCastChatReq
    {
        public ChatType multiType;
        public string content;
        public long roleID;
        public int chatOpt;
        public int chatSytle;
        public List<long> destRoleIDList = new List<long>();
    }

    public class CHSMultiCastChatResp
    {
        public int nErrorCode;
    }

    /// <summary>
    /// It inherits every field; only its class name differs, and that name is the message name.
    /// </summary>
    public class CHSCenterMultiCastChatReq : CHSMultiCastChatReq
    {
    }

    public class CHSCenterMultiCastChatResp : CHSMultiCastChatResp
    {
    }

    public class CHSBroadCastChatReq
    {
        public ChatType broadType;
        public string content;
        public long roleID;
        public int isUseCard;
        public int speakerCardID;
        public int chatSytle;
        public SpeakerSourceType nSpeakerSourceType;

        /// <summary>
        /// The opt-data part of chatSytle: 1 for a voice horn.
        /// </summary>
        public int OptData
        {
            get
            {
                ChatOptDataType optType;
                int skin;
                ChatVO.GetChatSkinAndOptData(chatSytle, out optType, out skin);
                return (int)optType;
            }
        }
    }

    public class CHSBroadCastChatResp
    {
        public int nErrorCode;
    }

    public class CHSCenterBroadCastChatReq : CHSBroadCastChatReq
    {
    }

    public class CHSCenterBroadCastChatResp : CHSBroadCastChatResp
    {
    }

    /// <summary>
    /// The same ChatType enum says which channel or event this notification is.
    /// </summary>
    public class CHSChatNoti
    {
        public ChatType chatType;
        public int chatSytle;
        public string content;
        public ChatRoleInfo srcRoleInfo;
        public ChatRoleInfo dstRoleInfo;
        public int timestamp;
        public int speakerCardID;
    }
}
