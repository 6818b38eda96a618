/*
 * Room shapes: each member's id, state and team, the notification that puts the role in a room,
 * and kick and exit requests keyed by room id and role id.
 */
namespace SDO
{
    public enum PlayerRoomState { BUSY, READY }

    public enum Team { RED, BLUE }

    public class RoomRoleGeneralInfo
    {
        public long nRoleID;
        public PlayerRoomState playerRoomState;
        public Team team;
    }

    /// <summary>
    /// WaitingRoomManager replaces its whole room with roomInfo and opens the room panel.
    /// </summary>
    public class RMSEnterRoomNoti
    {
        public RoomInfo roomInfo;
    }

    public class RMSKickPlayerReq
    {
        public int nRoomId;
        public long nRoleID;
    }

    public class RMSKickPlayerResp
    {
        public int nErrorCode;
    }

    public class RMSExitRoomReq
    {
        public int nRoomId;
        public long nRoleID;
    }

    public class RMSExitRoomResp
    {
        public int nErrorCode;
    }
}
