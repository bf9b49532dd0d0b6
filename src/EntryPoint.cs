/*
 * Runs a mailbox service as a DCI application: it reads, inserts, updates and deletes rows of the
 * c_message table through a database access object injected by the DBConn setter. Until DBConn is
 * set, every message method returns null or -1 without running SQL. Each method adds named
 * parameters to that shared object before executing SQL whose placeholders match them. start
 * blocks in a heartbeat loop, and stop releases the database object before calling the base.
 */
using System;
using System.Timers;
using System.Reflection;
using System.Data;

using vs.com.dalbero.easbg.easbu.dci.ped.impl;
using vs.com.dalbero.easbg.easbu.dci.ped.itf;
using vs.com.dalbero.easbg.easbu.dci.wse.SessionManage;

using Spring.Context;
using Spring.Context.Support;
using vs.com.dalbero.gdsbg.easbu.dci.ped.itf;


namespace vs.com.galretro.pam.basic.mbox
{
    using vs.com.galretro.pam.basic.mbox.itf;

    public class EntryPoint : DCIApplicationBase, IMailBox
    {
        private IApplicationContext m_ctx = null;

        /// <summary>
        /// Supplied through DBConn and released in stop; null means no database is available.
        /// </summary>
        private IDCIDBAccess m_idcidba = null;

        private bool m_IsMyConsoleMessageShown = false;

        public EntryPoint(IDCIConfiguration idcic, IDCILog idcil)
            : base(idcic, idcil)
        {
            m_ctx = ContextRegistry.GetContext();

            m_IsMyConsoleMessageShown = false;
            // The flag becomes true only when compareGlobalParam, given 1 and -1, returns 0.
            if (this.m_idcic.compareGlobalParam<int>("IsMyConsoleMessageShown", 1, -1) == 0)       m_IsMyConsoleMessageShown = true;
        }

        public override bool init()
        {
            base.init();

            Console.WriteLine(Assembly.GetExecutingAssembly().FullName + ": init() is called.");

            return true;
        }

        public override bool start()
        {
            base.start();

            Console.WriteLine(Assembly.GetExecutingAssembly().FullName + ": start() is called.");

            // Blocks the calling thread, sending a heartbeat about every three seconds until
            // IsStopped turns true.
            while (!this.IsStopped)
            {
                try
                {
                    this.DCIProcessLife.onHeartBeating();
                }
                catch (Exception ex)
                {
                    // A failed heartbeat is logged at level 5 and the loop keeps running.
                    this.log(5, "mailbox\\EntryPoint.start(): failed.\n" + ex);
                }

                System.Threading.Thread.Sleep(3 * 1000);
            }

            Console.WriteLine("mailbox\\EntryPoint.start(): down.");

            return true;
        }

        public override void stop()
        {
            // Guard so that a repeated stop call does not release the database or stop the base
            // again.
            if (this.IsTaskDisposing) return;
            this.IsTaskDisposing = true;

            if (m_idcidba != null)
            {
                m_idcidba.release();
                m_idcidba = null;
            }

            base.stop();
        }

        public DataTable getMessage(SessionEntity se, int RecID, int ReceiverID, int CreatorID, int IsHandled, int IsRead)
        {
            if (m_idcidba == null) return null;

            // A ReceiverID of -1 is replaced by the session user, so this filter normally applies;
            // the unboxing cast throws unless the session holds a long.
            if (ReceiverID == -1) ReceiverID = (int)(long)se["UserRecID"];

            // WHERE 1=1 lets each optional filter be appended as an AND clause; created_time is
            // returned as login_time, converted to local time.
            string szSql = string.Format(@"
SELECT rec_id,receiver_id,creator_id,subject,content,is_handled,is_read,DATETIME(created_time, 'localtime') login_time
FROM c_message msg
WHERE 1=1
");
            if (RecID != -1)
            {
                szSql += "AND rec_id = :rec_id ";
                m_idcidba.addParameter("rec_id", DbType.Int64, RecID);
            }
            if (ReceiverID != -1)
            {
                szSql += "AND receiver_id = :receiver_id ";
                m_idcidba.addParameter("receiver_id", DbType.Int32, ReceiverID);
            }
            if (CreatorID != -1)
            {
                szSql += "AND creator_id = :creator_id ";
                m_idcidba.addParameter("creator_id", DbType.Int32, CreatorID);
            }
            // Only 0 and 1 filter; any other value, such as -1, returns messages in both states.
            if (IsHandled == 0 || IsHandled == 1)
            {
                szSql += "AND is_handled = :is_handled ";
                m_idcidba.addParameter("is_handled", DbType.Int16, IsHandled);
            }
            if (IsRead == 0 || IsRead == 1)
            {
                szSql += "AND is_read = :is_read ";
                m_idcidba.addParameter("is_read", DbType.Int16, IsRead);
            }
            szSql += "ORDER BY created_time DESC ";

            // Example: RecID -1, ReceiverID 7 and all other arguments -1 yield one receiver_id
            // condition with one parameter, newest first.
            DataTable dtMessageList = m_idcidba.executeQuery(szSql).Tables[0];
            dtMessageList.TableName = "MessageList";
            return dtMessageList;
        }

        public int putMessage(SessionEntity se, int ReceiverID, string sSubject, string sContent, int CreatorID)
        {
            if (m_idcidba == null) return -1;

            string szSql = string.Format(@"
INSERT 
INTO c_message (receiver_id,subject,content,is_handled,is_read,creator_id)
VALUES (:receiver_id,:subject,:content,0,0,:creator_id)
");
            m_idcidba.addParameter("receiver_id", DbType.Int32, ReceiverID);
            m_idcidba.addParameter("subject", DbType.String, sSubject);
            m_idcidba.addParameter("content", DbType.String, sContent);
            // A CreatorID of -1 stores the session user as creator; new messages always start
            // unhandled and unread.
            m_idcidba.addParameter("creator_id", DbType.Int32, CreatorID == -1 ? (int)(long)se["UserRecID"] : CreatorID);

            return m_idcidba.executeUpdate(szSql);
        }

        public int updateMessage(SessionEntity se, int RecID, int IsHandled, int IsRead)
        {
            if (m_idcidba == null) return -1;

            string szSql = string.Format(@"
UPDATE c_message 
SET is_handled=:is_handled, is_read=:is_read 
WHERE rec_id=:rec_id
");
            // Both flags are overwritten together with no range check, so callers must also pass
            // the current value of the flag they keep.
            m_idcidba.addParameter("rec_id", DbType.Int64, RecID);
            m_idcidba.addParameter("is_handled", DbType.Int16, IsHandled);
            m_idcidba.addParameter("is_read", DbType.Int16, IsRead);

            return m_idcidba.executeUpdate(szSql);
        }

        public int deleteMessage(SessionEntity se, int RecID)
        {
            if (m_idcidba == null) return -1;

            string szSql = string.Format(@"
DELETE 
FROM c_message 
WHERE rec_id=:rec_id
");
            m_idcidba.addParameter("rec_id", DbType.Int64, RecID);

            return m_idcidba.executeUpdate(szSql);
        }

        /// <summary>
        /// Write-only; setting it enables the message methods, and stop nulls it after release.
        /// </summary>
        public IDCIDBAccess DBConn
        {
            set
            {
                this.m_idcidba = value;
            }
        }
    }
}
