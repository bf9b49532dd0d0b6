/*
 * Declares the mailbox contract: filtered lookup, insertion, flag update and deletion of messages,
 * each taking the caller's session, plus a write-only setter for their database access.
 */
using System.Data;

using vs.com.dalbero.easbg.easbu.dci.wse.SessionManage;
using vs.com.dalbero.easbg.easbu.dci.ped.itf;


namespace vs.com.galretro.pam.basic.mbox.itf
{
    public interface IMailBox
    {
        DataTable getMessage(SessionEntity se, int RecID, int ReceiverID, int CreatorID, int IsHandled, int IsRead);
        int putMessage(SessionEntity se, int ReceiverID, string sSubject, string sContent, int CreatorID);
        int updateMessage(SessionEntity se, int RecID, int IsHandled, int IsRead);
        int deleteMessage(SessionEntity se, int RecID);

        IDCIDBAccess DBConn { set; }
    }
}
