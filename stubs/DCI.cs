// Stand-in for the DCI host framework (its maker's, not to be had): only what the mailbox module and its host's part use.
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.Sqlite;

using vs.com.dalbero.easbg.easbu.dci.ped.itf;
using vs.com.dalbero.gdsbg.easbu.dci.ped.itf;

namespace vs.com.dalbero.gdsbg.easbu.dci.ped.itf
{
    public class DCIProcessLife
    {
        public int HeartBeats { get; private set; }

        public void onHeartBeating()
        {
            HeartBeats++;
        }
    }
}

namespace vs.com.dalbero.easbg.easbu.dci.wse.SessionManage
{
    public class SessionEntity : Dictionary<string, object> { }
}

namespace vs.com.dalbero.easbg.easbu.dci.ped.itf
{
    public interface IDCIConfiguration
    {
        int compareGlobalParam<T>(string name, T value, T defaultValue);
    }

    public interface IDCILog
    {
        void log(int level, string message);
    }

    public interface IDCIDBAccess
    {
        void addParameter(string name, DbType type, object value);
        DataSet executeQuery(string sql);
        int executeUpdate(string sql);
        void release();
    }
}

namespace vs.com.dalbero.easbg.easbu.dci.ped.impl
{
    public class DCIApplicationBase
    {
        protected IDCIConfiguration m_idcic;
        protected IDCILog m_idcil;

        public DCIApplicationBase(IDCIConfiguration idcic, IDCILog idcil)
        {
            m_idcic = idcic;
            m_idcil = idcil;
        }

        public bool IsStopped { get; private set; }
        public bool IsTaskDisposing { get; set; }
        public DCIProcessLife DCIProcessLife { get; } = new DCIProcessLife();

        public virtual bool init() { return true; }
        public virtual bool start() { return true; }
        public virtual void stop() { IsStopped = true; }

        public void log(int level, string message)
        {
            m_idcil.log(level, message);
        }
    }

    public class DCIConfiguration : Dictionary<string, object>, IDCIConfiguration
    {
        public int compareGlobalParam<T>(string name, T value, T defaultValue)
        {
            return Comparer<T>.Default.Compare(TryGetValue(name, out object param) ? (T)param : defaultValue, value);
        }
    }

    public class DCIConsoleLog : IDCILog
    {
        public void log(int level, string message)
        {
            Console.WriteLine("[" + level + "] " + message);
        }
    }

    public class DCISqliteDBAccess : IDCIDBAccess
    {
        private SqliteConnection m_conn;
        private List<SqliteParameter> m_params = new List<SqliteParameter>();

        public DCISqliteDBAccess(string connectionString)
        {
            m_conn = new SqliteConnection(connectionString);
            m_conn.Open();
        }

        public void addParameter(string name, DbType type, object value)
        {
            m_params.Add(new SqliteParameter(name, value) { DbType = type });
        }

        private SqliteCommand command(string sql)
        {
            SqliteCommand cmd = m_conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.Parameters.AddRange(m_params);
            m_params.Clear();
            return cmd;
        }

        public DataSet executeQuery(string sql)
        {
            DataSet ds = new DataSet();
            using (SqliteCommand cmd = command(sql))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                ds.Tables.Add().Load(reader);
            }
            return ds;
        }

        public int executeUpdate(string sql)
        {
            using (SqliteCommand cmd = command(sql))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public void release()
        {
            m_conn.Close();
        }
    }
}
