/*
 * Role shapes: login, another role's public info, task actions, achievements, asset and item
 * notifications, and stamina between friends. The login reply carries what the managers start
 * from: the public info, the bag, friends, the blacklist, and the guide's type and step. Lists
 * start empty rather than null.
 */
using System.Collections.Generic;

namespace SDO
{
    public enum PlayerActionDef { PAD_CHAT }

    public enum SourceType { Leisure, Mail }

    public enum AssetType { GCOIN, EXP }

    public class FriendInfo
    {
        public long nRoleID;
        public string strNickName;
    }

    public class PDBRoleLoginReq
    {
        public string account;
    }

    public class PDBRoleLoginResp
    {
        public int nErrorCode;
        /// <summary>
        /// This is the same PlayerPublicInfo that RoleManager keeps, so its field names are wire
        /// names too.
        /// </summary>
        public PlayerPublicInfo stPublicInfo;
        public List<ItemBase> arrItem = new List<ItemBase>();
        public List<FriendInfo> arrFriend = new List<FriendInfo>();
        public List<long> arrBlackList = new List<long>();
        public int nServerTime;
        public GuideType nGuideType;
        public int nGuideStep;
    }

    public class PDBGetRoleInfoReq
    {
        public long nRoleID;
    }

    public class PDBGetRoleInfoResp
    {
        public int nErrorCode;
        public PlayerPublicInfo stPublicInfo;
    }

    /// <summary>
    /// MissionProxy.sendTaskAction sends this with the logged-in role's id and does not wait for
    /// the reply.
    /// </summary>
    public class PDBTaskActionReq
    {
        public long nRoleID;
        public PlayerActionDef action;
    }

    public class PDBTaskActionResp
    {
        public int nErrorCode;
    }

    public class PDBAchievementInfoReq
    {
        public long nRoleID;
    }

    public class PDBAchievementInfoResp
    {
        public int nErrorCode;
        public List<int> arrFinishedID = new List<int>();
    }

    public class PDBUpdateRoleAssetNoti
    {
        public SourceType source;
        public List<AssetType> arrAssetType = new List<AssetType>();
        public List<int> arrOldAsset = new List<int>();
        public List<int> arrNewAsset = new List<int>();
    }

    /// <summary>
    /// The new counts of the items that changed in the role's bag; 0 means gone.
    /// </summary>
    public class PDBUpdateItemNoti
    {
        public List<ItemBase> arrItem = new List<ItemBase>();
    }

    public class RLSGetStaminaRecordReq
    {
        public long roleID;
    }

    /// <summary>
    /// friendID: the friends already sent stamina to today.
    /// </summary>
    public class RLSGetStaminaRecordResp
    {
        public List<long> friendID = new List<long>();
        public int nRemainReceiveCnt;
        public int nRemainSendCnt;
    }

    public class RLSSendStaminaReq
    {
        public long roleID;
        public long friendID;
    }

    public class RLSSendStaminaResp
    {
        public int nErrorCode;
    }

    /// <summary>
    /// Names the sender and the amount, but no receiving role.
    /// </summary>
    public class RLSReceiveStaminaReq
    {
        public long senderID;
        public int staminaCount;
    }

    public class RLSReceiveStaminaResp
    {
        public int nErrorCode;
    }

    /// <summary>
    /// roleID receives staminaCount from friendID.
    /// </summary>
    public class RLSSendStaminaNoti
    {
        public long roleID;
        public long friendID;
        public int staminaCount;
    }
}
