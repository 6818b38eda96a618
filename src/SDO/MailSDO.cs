/*
 * Mail shapes: the list, one mail's detail, deleting mail, receiving attachments, and the server's
 * delete and update notifications. Attachments are ItemBase pairs of item id and count, the same
 * type that the bag and the reward panel use.
 */
using System.Collections.Generic;

namespace SDO
{
    public enum MailType { GeneralSystem, Guild }

    /// <summary>
    /// In a bag update, ItemProxy.SetCounts stores nCount as it comes, so 0 is kept as an entry
    /// with count 0.
    /// </summary>
    public class ItemBase
    {
        public int nItemID;
        public int nCount;
    }

    public class MailDetail
    {
        public long nMailID;
        public MailType mailType;
        public long nFromID;
        public int nSendTime;
        public int nDeleteTime;
        public bool bBeRead;
        public List<ItemBase> arrItemBase = new List<ItemBase>();
    }

    /// <summary>
    /// arrMailID: the mails the client already holds; only the others come back.
    /// </summary>
    public class PDBGetMailListReq
    {
        public long nRoleID;
        public List<long> arrMailID = new List<long>();
    }

    public class PDBGetMailListResp
    {
        public int nErrorCode;
        public List<MailDetail> arrMailList = new List<MailDetail>();
    }

    public class PDBGetMailDetailReq
    {
        public long nMailID;
        public long nRoleID;
    }

    public class PDBGetMailDetailResp
    {
        public int nErrorCode;
        public MailDetail stMailDetail;
    }

    public class PDBDeleteMailReq
    {
        public long nMailID;
        public long nRoleID;
    }

    public class PDBDeleteMailResp
    {
        public List<long> arrSuccMailID = new List<long>();
    }

    /// <summary>
    /// nMailID 0 receives every mail.
    /// </summary>
    public class PDBReceiveMailReq
    {
        public long nRoleID;
        public long nMailID;
    }

    /// <summary>
    /// arrSuccMailID lists each mail received, so with nMailID 0 it can hold many ids.
    /// </summary>
    public class PDBReceiveMailResp
    {
        public int nErrorCode;
        public List<long> arrSuccMailID = new List<long>();
    }

    public class PDBDeleteMailNoti
    {
        public long nRoleID;
        public long nMailID;
    }

    /// <summary>
    /// Added or changed mails come in the same MailDetail shape as the list reply.
    /// </summary>
    public class PDBMailUpdateNoti
    {
        public List<MailDetail> arrMailList = new List<MailDetail>();
    }
}
