// Written for the missing legacy runtime PelteLin.NET: the MySQL/MariaDB connection (with an
// optional transaction) the PelteLin objects read and store through.
using System;
using System.Globalization;
using log4net;
using MySql.Data.MySqlClient;

namespace PelteLin.NET
{
    public class SJDBProperty
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string user;
        private readonly string connStr;
        private MySqlConnection conn;
        private MySqlTransaction trans;

        /// <summary>
        /// user, when not empty, replaces the connection string's user id.
        /// </summary>
        public SJDBProperty(string user, string connStr)
        {
            this.user = user;
            this.connStr = connStr;
        }

        public bool Open
        {
            get { return conn != null && conn.State == System.Data.ConnectionState.Open; }
        }

        public void open()
        {
            MySqlConnectionStringBuilder csb = new MySqlConnectionStringBuilder(connStr);
            if (!string.IsNullOrEmpty(user))
            {
                csb.UserID = user;
            }
            close();
            conn = new MySqlConnection(csb.ConnectionString);
            conn.Open();
        }

        public void close()
        {
            if (conn != null)
            {
                conn.Dispose();
                conn = null;
                trans = null;
            }
        }

        /// <summary>
        /// Opens the connection if needed; it stays open until commit or rollback.
        /// </summary>
        public void startTransaction()
        {
            if (!Open)
            {
                open();
            }
            trans = conn.BeginTransaction();
        }

        public void commit()
        {
            trans?.Commit();
            trans = null;
        }

        public void rollback()
        {
            trans?.Rollback();
            trans = null;
        }

        /// <summary>
        /// false (logged) when the statement fails.
        /// </summary>
        public bool execQuery(string sql)
        {
            try
            {
                return withCommand(sql, cmd => cmd.ExecuteNonQuery() >= 0);
            }
            catch (Exception ex)
            {
                log.Error("execQuery failed: " + sql, ex);
                return false;
            }
        }

        /// <summary>
        /// Column col of the first row; 0 without a row or on error.
        /// </summary>
        public int getInt(string sql, string col)
        {
            return (int)withCommand(sql, cmd => PelteLinMySQL.NET.SWUtilMySql.getLongByQuery(cmd, col, 0));
        }

        /// <summary>
        /// Column col of the first row; "" without a row or on error.
        /// </summary>
        public string getStr(string sql, string col)
        {
            object val = withCommand(sql, cmd => PelteLinMySQL.NET.SWUtilMySql.readFirst(cmd, col));
            return val == null || val is DBNull ? "" : Convert.ToString(val);
        }

        public string getSQLBoolean(bool b)
        {
            return b ? "1" : "0";
        }

        public string getSQLDouble(double d)
        {
            return d.ToString("R", CultureInfo.InvariantCulture);
        }

        public string getSQLTimestamp(DateTime dt)
        {
            return PelteLinMySQL.NET.SWUtilMySql.asSQLDateTimeString(dt);
        }

        /// <summary>
        /// Runs work with a command for sql on the open connection and transaction; when the
        /// connection is closed it is opened for this call only.
        /// </summary>
        internal T withCommand<T>(string sql, Func<MySqlCommand, T> work)
        {
            bool opened = false;
            if (!Open)
            {
                open();
                opened = true;
            }
            try
            {
                using (MySqlCommand cmd = new MySqlCommand(sql, conn, trans))
                {
                    return work(cmd);
                }
            }
            finally
            {
                if (opened)
                {
                    close();
                }
            }
        }
    }
}
