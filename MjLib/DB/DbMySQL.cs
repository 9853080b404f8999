/*
 * Implements Database for MySQL/MariaDB over one MySqlConnection that lives from OpenDB to
 * CloseDB, with all access serialised by a lock. Each command goes through CreateCommand, which
 * reopens the connection when it is not open. Each call catches its exceptions, writes them to
 * stderr unless silent, and returns null or -1. Because every statement uses the same connection,
 * GetLastInsertID sees the ID from the last insert made through this object.
 */
using System;
using System.Data;
using MySqlConnector;

namespace MjLib.DB
{
    /// <summary>
    /// MySQL / MariaDB 접속. 객체 하나가 연결 하나를 계속 사용합니다 (LAST_INSERT_ID 가 같은 연결에서 읽히도록).
    /// </summary>
    public class DbMySQL : Database
    {
        private MySqlConnection m_conn;
        /// <summary>
        /// Held for each operation, so threads never use the one connection at the same time.
        /// </summary>
        private readonly object m_lock = new object();

        public override bool OpenDB(string _host, string _dbName, string _user, string _pwd, bool _isSilent, string _extraConnStr = "")
        {
            // With pooling off, disposing the connection closes the physical link.
            // ConvertZeroDateTime turns zero dates into DateTime.MinValue instead of failing the
            // read.
            var csb = new MySqlConnectionStringBuilder
            {
                Server = _host,
                Database = _dbName,
                UserID = _user,
                Password = _pwd,
                CharacterSet = "utf8mb4",
                ConvertZeroDateTime = true,
                Pooling = false,
            };
            string connStr = csb.ConnectionString;
            // Trim(';') drops outer semicolons, so ";a=1;b=2;" is joined as "...;a=1;b=2" with one
            // separator.
            if (!string.IsNullOrEmpty(_extraConnStr))
                connStr += ";" + _extraConnStr.Trim(';');

            lock (m_lock)
            {
                try
                {
                    // The previous connection is disposed first; after a failed open the object
                    // has no connection at all.
                    CloseConnection();
                    m_conn = new MySqlConnection(connStr);
                    m_conn.Open();
                }
                catch (Exception ex)
                {
                    ReportError(ex, "OpenDB " + _user + "@" + _host + "/" + _dbName, _isSilent);
                    CloseConnection();
                    return false;
                }
            }

            // The properties change only on success, so after a failure they still name the
            // previous target.
            DbHost = _host;
            DbName = _dbName;
            DbUser = _user;
            return true;
        }

        public override void CloseDB(bool _isSilent)
        {
            lock (m_lock)
            {
                try
                {
                    CloseConnection();
                }
                catch (Exception ex)
                {
                    ReportError(ex, "CloseDB", _isSilent);
                }
            }
        }

        private void CloseConnection()
        {
            if (m_conn != null)
            {
                m_conn.Dispose();
                m_conn = null;
            }
        }

        public override DataTable GetDataTable(string _sql, bool _isSilent = false, bool _isTyped = false)
        {
            // _isTyped is ignored, and no parameter values are passed.
            return GetDataTableParams(_sql, _isSilent);
        }

        public override DataTable GetDataTableParams(string _sql, bool _isSilent, params object[] _values)
        {
            lock (m_lock)
            {
                try
                {
                    using (var cmd = CreateCommand(_sql))
                    using (var adapter = new MySqlDataAdapter(cmd))
                    {
                        // Values bind to @p0, @p1 … in order, e.g. "WHERE code = @p0" with value
                        // 7.
                        for (int i = 0; i < _values.Length; i++)
                            cmd.Parameters.AddWithValue("@p" + i, _values[i]);
                        var dt = new DataTable();
                        // An empty result still fills the columns, giving a table with no rows.
                        adapter.Fill(dt);
                        return dt;
                    }
                }
                catch (Exception ex)
                {
                    ReportError(ex, _sql, _isSilent);
                    return null;
                }
            }
        }

        public override int ExecuteNonQuery(string _sql)
        {
            return Execute(_sql, false);
        }

        public override int ExecuteNonQuerySilent(string _sql)
        {
            return Execute(_sql, true);
        }

        private int Execute(string _sql, bool _isSilent)
        {
            lock (m_lock)
            {
                try
                {
                    // Returns the affected row count from the driver.
                    using (var cmd = CreateCommand(_sql))
                        return cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    ReportError(ex, _sql, _isSilent);
                    return -1;
                }
            }
        }

        public override object ExecuteScalarObject(string _sql)
        {
            // The public overload always runs silently.
            return ExecuteScalarObject(_sql, true);
        }

        protected override object ExecuteScalarObject(string _sql, bool _isSilent)
        {
            lock (m_lock)
            {
                try
                {
                    using (var cmd = CreateCommand(_sql))
                        return cmd.ExecuteScalar();
                }
                catch (Exception ex)
                {
                    ReportError(ex, _sql, _isSilent);
                    return null;
                }
            }
        }

        public override int GetLastInsertID()
        {
            // LAST_INSERT_ID is kept per connection, so this works only because every call shares
            // m_conn.
            object value = ExecuteScalarObject("SELECT LAST_INSERT_ID()", true);
            if (value == null || value == DBNull.Value)
                return -1;
            return Convert.ToInt32(value);
        }

        public override string MakeSqlLimit(string _sql, int _count)
        {
            // A _count of 0 gives "LIMIT 0", which returns the columns without rows.
            return _sql + " LIMIT " + _count;
        }

        /// <summary>현재 접속 계정으로 서버에 연결된 수 (이 연결 포함).</summary>
        public override int GetConnectUsersCount(int _minTime, bool _isSilent)
        {
            // CURRENT_USER() returns user@host, and SUBSTRING_INDEX keeps the part before '@'. A
            // _minTime of 0 counts every connection of this account, including this one.
            object value = ExecuteScalarObject("SELECT COUNT(*) FROM information_schema.PROCESSLIST"
                + " WHERE USER = SUBSTRING_INDEX(CURRENT_USER(), '@', 1) AND TIME >= " + _minTime, _isSilent);
            if (value == null || value == DBNull.Value)
                return -1;
            return Convert.ToInt32(value);
        }

        /// <summary>현재 접속 계정의 대기(Sleep) 중인 다른 연결을 최대 _count 개 끊습니다. 끊은 수를 돌려줍니다.</summary>
        public int KillSleepProcess(int _minTime, int _count, bool _isSilent)
        {
            // Lists this account's idle connections, excluding its own, with the longest idle
            // first, capped at _count.
            DataTable dt = GetDataTable(MakeSqlLimit("SELECT ID FROM information_schema.PROCESSLIST"
                + " WHERE USER = SUBSTRING_INDEX(CURRENT_USER(), '@', 1) AND COMMAND = 'Sleep'"
                + " AND ID <> CONNECTION_ID() AND TIME >= " + _minTime + " ORDER BY TIME DESC", _count), _isSilent);
            // A failed listing gives -1, which tells it apart from 0 killed.
            if (dt == null)
                return -1;

            int killed = 0;
            foreach (DataRow row in dt.Rows)
            {
                // Execute returns -1 on failure, so only KILLs that succeed are counted.
                if (Execute("KILL " + row["ID"], _isSilent) >= 0)
                    killed++;
            }
            return killed;
        }

        private MySqlCommand CreateCommand(string _sql)
        {
            // The thrown exception is caught by each caller's catch and turned into null or -1.
            if (m_conn == null)
                throw new InvalidOperationException("데이터베이스가 열려 있지 않습니다.");
            // Closing first returns a broken connection to a state where Open can be called again.
            if (m_conn.State != ConnectionState.Open)
            {
                m_conn.Close();
                m_conn.Open();
            }
            return new MySqlCommand(_sql, m_conn);
        }

        private static void ReportError(Exception _ex, string _sql, bool _isSilent)
        {
            // Silent calls write nothing; others write the message and the SQL to stderr.
            if (!_isSilent)
                Console.Error.WriteLine("[DB] " + _ex.Message + Environment.NewLine + _sql);
        }
    }
}
