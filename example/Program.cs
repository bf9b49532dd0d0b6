// Does the DCI host's part: loads the mailbox module and routes one IMailBox call a line of standard input to it.
// Arguments: the SQLite database file (mailbox.db), the session's UserRecID (1).
using System;
using System.Data;
using System.IO;
using System.Threading;

using vs.com.dalbero.easbg.easbu.dci.ped.impl;
using vs.com.dalbero.easbg.easbu.dci.wse.SessionManage;
using vs.com.galretro.pam.basic.mbox;

EntryPoint mbox = new EntryPoint(new DCIConfiguration(), new DCIConsoleLog());
DCISqliteDBAccess db = new DCISqliteDBAccess("Data Source=" + (args.Length > 0 ? args[0] : "mailbox.db"));
// The schema script is run once, before the module gets the connection and before init is called.
db.executeUpdate(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "c_message.sql")));
mbox.DBConn = db;
mbox.init();
// start runs on a thread of its own so that the input loop below runs alongside it; at the end
// stop is called and the thread is joined.
Thread life = new Thread(() => mbox.start());
life.Start();

// The second argument becomes the session's UserRecID (default 1), and putMessage records it as
// the sender: "mailbox.db 5" sends as creator 5.
SessionEntity se = new SessionEntity { ["UserRecID"] = args.Length > 1 ? long.Parse(args[1]) : 1L };
string line;
while ((line = Console.ReadLine()) != null)
{
    // "deleteMessage|3" calls deleteMessage(se, 3); a missing field or a non-number throws, and
    // the catch below prints it.
    string[] a = line.Split('|');
    try
    {
        object result = a[0] switch
        {
            "getMessage" => mbox.getMessage(se, int.Parse(a[1]), int.Parse(a[2]), int.Parse(a[3]), int.Parse(a[4]), int.Parse(a[5])),
            "putMessage" => mbox.putMessage(se, int.Parse(a[1]), a[2], a[3], int.Parse(a[4])),
            "updateMessage" => mbox.updateMessage(se, int.Parse(a[1]), int.Parse(a[2]), int.Parse(a[3])),
            "deleteMessage" => mbox.deleteMessage(se, int.Parse(a[1])),
            _ => "unknown call: " + a[0]
        };
        // A getMessage table prints one row per line, fields joined by '|'; counts and -1 print as
        // they are, and null prints as an empty line.
        if (result is DataTable dt)
            foreach (DataRow row in dt.Rows) Console.WriteLine(string.Join("|", row.ItemArray));
        else
            Console.WriteLine(result);
    }
    catch (Exception ex)
    {
        Console.WriteLine("error: " + ex.Message);
    }
}

// End of input ends the loop.
mbox.stop();
life.Join();
