using System.Collections.Generic;

public class SystemNPC
{
    public enum NPCType { KIKI, SystemMessage }

    public string PhotoIcon;
}

/// <summary>
/// Friends' nicknames and the blacklist, from the login reply; the system NPCs from their table.
/// </summary>
public class FriendManager : Singleton<FriendManager>
{
    readonly Dictionary<string, SystemNPC> npcs = ConfigTable.Load<SystemNPC>("SystemNPC");
    public Dictionary<long, string> friendNickNames = new Dictionary<long, string>();
    public List<long> blackList = new List<long>();

    public bool isBlackList(long roleId)
    {
        return blackList.Contains(roleId);
    }

    public string GetFriendNickName(long roleId)
    {
        string nickName;
        friendNickNames.TryGetValue(roleId, out nickName);
        return nickName;
    }

    public SystemNPC GetNPC(SystemNPC.NPCType type)
    {
        return ConfigTable.Get(npcs, type);
    }
}
