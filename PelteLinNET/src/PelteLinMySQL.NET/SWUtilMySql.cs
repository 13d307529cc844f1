// Written for the missing legacy runtime PelteLinMySQL.NET: one-statement MySQL helpers.
using System;
using System.Globalization;
using log4net;
using MySql.Data.MySqlClient;

namespace PelteLinMySQL.NET
{
    /// <summary>
    /// Database errors are logged through log4net and turned into a fallback: -1, null or the
    /// caller's default. So the typed getters cannot tell a failed query from a missing row.
    /// </summary>
    public static class SWUtilMySql
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Runs a statement; returns the affected rows, or -1 after logging an error.
        /// </summary>
        public static int execQuery(MySqlConnection conn, MySqlTransaction trans, string sql)
        {
            // conn must already be open, and trans may be null. Any exception is logged with the
            // SQL and yields -1.
            try
            {
                using (MySqlCommand cmd = new MySqlCommand(sql, conn, trans))
                {
                    return cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                log.Error("execQuery failed: " + ex.Message + " SQL: " + sql, ex);
                return -1;
            }
        }

        public static int execQuery(MySqlConnection conn, string sql)
        {
            return execQuery(conn, null, sql);
        }

        /// <summary>
        /// Opens and closes its own connection. Statement errors are logged by the inner overload
        /// and connection errors here, and both give -1.
        /// </summary>
        public static int execQuery(string connStr, string sql)
        {
            try
            {
                using (MySqlConnection conn = new MySqlConnection(connStr))
                {
                    conn.Open();
                    return execQuery(conn, null, sql);
                }
            }
            catch (Exception ex)
            {
                log.Error("execQuery could not connect: " + ex.Message, ex);
                return -1;
            }
        }

        public static bool existsRecord(string connStr, string sql)
        {
            // A row gives the DBNull marker, so this returns true even when every column is NULL.
            // No row or an error gives false.
            return queryFirst(connStr, sql, null) != null;
        }

        public static int getIntegerByQuery(string connStr, string sql, string col, int def)
        {
            object val = queryFirst(connStr, sql, col);
            // No row, an error and a NULL column all give def. Convert.ToInt32 is outside any try,
            // so a value beyond the int range throws OverflowException to the caller.
            return val == null || val is DBNull ? def : Convert.ToInt32(val);
        }

        public static long getLongByQuery(string connStr, string sql, string col, int def)
        {
            // def is an int, widened to long.
            object val = queryFirst(connStr, sql, col);
            return val == null || val is DBNull ? def : Convert.ToInt64(val);
        }

        /// <summary>
        /// Runs the prepared command (connection and parameters set by the caller).
        /// </summary>
        public static long getLongByQuery(MySqlCommand cmd, string col, int def)
        {
            // cmd's connection must be open. The command is neither opened nor disposed here.
            object val = readFirst(cmd, col);
            return val == null || val is DBNull ? def : Convert.ToInt64(val);
        }

        public static string getStringByQuery(string connStr, string sql, string col, string def)
        {
            object val = queryFirst(connStr, sql, col);
            return val == null || val is DBNull ? def : Convert.ToString(val);
        }

        /// <summary>
        /// Quoted MySQL DATETIME literal, e.g. '2024-05-01 13:45:00'.
        /// </summary>
        public static string asSQLDateTimeString(DateTime dt)
        {
            // The invariant culture keeps the format independent of the server culture. Fractional
            // seconds are dropped and no time-zone conversion is made.
            return "'" + dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
        }

        private static object queryFirst(string connStr, string sql, string col)
        {
            try
            {
                using (MySqlConnection conn = new MySqlConnection(connStr))
                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    conn.Open();
                    // The value is read before the reader and connection close, and disposal runs
                    // in reverse order: command, then connection.
                    return readFirst(cmd, col);
                }
            }
            catch (Exception ex)
            {
                log.Error("Query failed: " + ex.Message + " SQL: " + sql, ex);
                return null;
            }
        }

        // first row's column col (the row marker DBNull when col is null), or null without a row
        internal static object readFirst(MySqlCommand cmd, string col)
        {
            try
            {
                using (MySqlDataReader rdr = cmd.ExecuteReader())
                {
                    if (!rdr.Read())
                    {
                        return null;
                    }
                    // Only the first row is read. An unknown column name throws inside the try,
                    // which is logged and gives null.
                    return col == null ? DBNull.Value : rdr[col];
                }
            }
            catch (Exception ex)
            {
                log.Error("Query failed: " + ex.Message + " SQL: " + cmd.CommandText, ex);
                return null;
            }
        }
    }
}
