/*
 * Runs the mailbox EntryPoint against an in-memory SQLite database. xUnit builds a new instance
 * for each test, so each test gets an empty schema from c_message.sql, a module wired to that
 * connection and a module that has already run init. Session user 7 is the sender that putMessage
 * records. The tests check the getMessage filters and ordering, the counts returned by the other
 * calls, the answers given when there is no connection, and that stop ends start.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

using vs.com.dalbero.easbg.easbu.dci.ped.impl;
using vs.com.dalbero.easbg.easbu.dci.wse.SessionManage;
using vs.com.galretro.pam.basic.mbox;

public class MailBoxTests
{
    private readonly SessionEntity m_se = new SessionEntity { ["UserRecID"] = 7L };
    /// <summary>
    /// A ":memory:" database lasts only as long as this connection, so no data carries over between
    /// tests.
    /// </summary>
    private readonly DCISqliteDBAccess m_db = new DCISqliteDBAccess("Data Source=:memory:");
    private readonly EntryPoint m_mbox = new EntryPoint(new DCIConfiguration(), new DCIConsoleLog());

    public MailBoxTests()
    {
        m_db.executeUpdate(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "c_message.sql")));
        m_mbox.DBConn = m_db;
        m_mbox.init();
    }

    /// <summary>
    /// Joins the subjects of the matching rows with commas, in the order returned; no match gives
    /// "".
    /// </summary>
    private string subjects(int RecID, int ReceiverID, int CreatorID, int IsHandled, int IsRead)
    {
        return string.Join(",", m_mbox.getMessage(m_se, RecID, ReceiverID, CreatorID, IsHandled, IsRead).Rows.Cast<DataRow>().Select(row => row["subject"]));
    }

    [Fact]
    public void StartHeartbeatsUntilStopReleasesTheConnection()
    {
        Thread life = new Thread(() => m_mbox.start());
        life.Start();
        // Waits up to 5 s for a heartbeat, which shows that start is running; after stop, start
        // must return within 5 s.
        Assert.True(SpinWait.SpinUntil(() => m_mbox.DCIProcessLife.HeartBeats > 0, 5000));
        m_mbox.stop();
        Assert.True(life.Join(5000));
        // After stop, calls answer -1 and the connection is closed, so a query on it throws.
        Assert.Equal(-1, m_mbox.putMessage(m_se, 8, "s", "c", -1));
        Assert.Throws<InvalidOperationException>(() => m_db.executeQuery("SELECT 1"));
    }

    [Fact]
    public void GetMessageFiltersNewestFirst()
    {
        // The old created_time and creator 3 make this row sort last, and it is the only one that
        // is handled and read.
        m_db.executeUpdate("INSERT INTO c_message (receiver_id,subject,content,is_handled,is_read,creator_id,created_time) VALUES (7,'old','',1,1,3,'2000-01-01')");
        m_mbox.putMessage(m_se, 7, "new", "", 4);
        m_mbox.putMessage(m_se, 8, "other", "", 4);

        Assert.Equal("MessageList", m_mbox.getMessage(m_se, -1, -1, -1, -1, -1).TableName);
        // With every filter at -1, only user 7's two messages are returned, newest first. The
        // message to 8 appears only when receiver 8 is asked for.
        Assert.Equal("new,old", subjects(-1, -1, -1, -1, -1));
        Assert.Equal("other", subjects(-1, 8, -1, -1, -1));
        Assert.Equal("old", subjects(1, 7, -1, -1, -1));
        Assert.Equal("old", subjects(-1, 7, 3, -1, -1));
        // is_handled 0 matches only "new", so putMessage stores new messages as unhandled.
        Assert.Equal("new", subjects(-1, 7, -1, 0, -1));
        Assert.Equal("old", subjects(-1, 7, -1, -1, 1));
    }

    [Fact]
    public void PutMessageSendsFromTheSessionsUser()
    {
        Assert.Equal(1, m_mbox.putMessage(m_se, 8, "Hello", "First", -1));
        // Filtering for unhandled and unread finds the new message, so both of its flags start at
        // 0.
        DataRow row = Assert.Single(m_mbox.getMessage(m_se, -1, 8, -1, 0, 0).Select());
        // The creator comes from the session's UserRecID, not from any argument.
        Assert.Equal(7L, row["creator_id"]);
        Assert.Equal("First", row["content"]);
    }

    [Fact]
    public void UpdateMessageMarksHandledAndRead()
    {
        m_mbox.putMessage(m_se, 7, "s", "c", 4);
        // Returns 1 for the one row changed, and both flags then read 1.
        Assert.Equal(1, m_mbox.updateMessage(m_se, 1, 1, 1));
        Assert.Equal("s", subjects(1, -1, -1, 1, 1));
    }

    [Fact]
    public void DeleteMessageRemovesIt()
    {
        m_mbox.putMessage(m_se, 7, "s", "c", 4);
        Assert.Equal(1, m_mbox.deleteMessage(m_se, 1));
        Assert.Equal("", subjects(-1, -1, -1, -1, -1));
        // Deleting a message that is gone gives 0 rows.
        Assert.Equal(0, m_mbox.deleteMessage(m_se, 1));
    }

    [Fact]
    public void CallsWithoutConnectionAnswerNullOrMinusOne()
    {
        // This module has no DBConn and has not run init.
        EntryPoint mbox = new EntryPoint(new DCIConfiguration(), new DCIConsoleLog());
        Assert.Null(mbox.getMessage(m_se, -1, -1, -1, -1, -1));
        Assert.Equal(-1, mbox.putMessage(m_se, 8, "s", "c", -1));
        Assert.Equal(-1, mbox.updateMessage(m_se, 1, 1, 1));
        Assert.Equal(-1, mbox.deleteMessage(m_se, 1));
    }
}
