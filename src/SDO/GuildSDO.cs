/*
 * Guild request and reply shapes: a paged guild list, a search by guild id, and applying to a
 * guild. Each reply's guild list starts empty, so a reply without one reads as no guilds.
 */
using System.Collections.Generic;

namespace SDO
{
    public class GuildInfo
    {
        public long nGuildID;
        public int nRank;
        public string strName;
        public int nLevel;
        public int nMemberCount;
        public int nMaxMember;
        public long nLeaderID;
        public string strLeaderName;
        public string strDeclaration;
        public string strDesc;
    }

    public class GLSGetGuildListReq
    {
        public int nPage;
    }

    public class GLSGetGuildListResp
    {
        public int nErrorCode;
        public int nTotal;
        public List<GuildInfo> arrGuild = new List<GuildInfo>();
    }

    public class GLSSearchGuildReq
    {
        public long nGuildID;
    }

    public class GLSSearchGuildResp
    {
        public List<GuildInfo> arrGuild = new List<GuildInfo>();
    }

    public class GLSApplyGuildReq
    {
        public long nRoleID;
        public long nGuildID;
    }

    public class GLSApplyGuildResp
    {
        public int nErrorCode;
    }

    /// <summary>
    /// Names only the role, with no guild id.
    /// </summary>
    public class GLSAutoApplyGuildReq
    {
        public long nRoleID;
    }
}
