using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using Dapper;
using PelteLin.NET.Dapper.Domain.Entities;
using PelteLin.NET.Dapper.Attributes;
using log4net;
using System.Data.SqlTypes;
using System.Globalization;

namespace PelteLin.NET.Dapper.DataAccess.Impl
{
    /// <summary>
    /// DBHelper encapsulate some database methods
    /// </summary>
    public static class DBHelper
    {
        /// <summary>
        /// Returns Yes (true) or No (false) depending on if the table
        /// requested exists in database.
        /// </summary>
        /// <param name="tablename">The table name</param>
        /// <param name="con">An IDBConnection</param>
        /// <param name="trans">The IDBTransaction</param>
        public static bool TableExists(string tablename, IDbConnection con, IDbTransaction trans = null)
        {
            int found = 0;
            // Only a SqlConnection counts as SQL Server; every other connection type, including a
            // subclass or wrapper, is sent the MySQL query.
            if (con.GetType() == typeof(SqlConnection))
            {
                // The outer select over sysobjects always yields one row: 1 when the table exists,
                // otherwise 0 from isnull, so Single() does not throw for a missing table.
                // Brackets are added around the name for object_id.
                found = con.Query<int>("select distinct isnull((select 1 from sysobjects where id = object_id(@objname) and objectproperty(id, N'IsUserTable') = 1), 0) from sysobjects", new { objname = "[" + tablename + "]" }, trans).Single();
            }
            else // MySql
            {
                // MySQL returns the constant as a 64-bit integer, so it is read as Int64 and then
                // narrowed. Only the current database, DATABASE(), is searched.
                found = Convert.ToInt32(con.Query<Int64>("select distinct ifnull((SELECT 1 FROM information_schema.tables WHERE table_schema = DATABASE() AND table_name = @tablename), 0) from information_schema.tables", new { tablename = tablename }, trans).Single());
            }
            return found == 1;
        }

        /// <summary>
        /// Returns Yes (true) or No (false) depending on if the column in a table
        /// requested exists in database.
        /// </summary>
        /// <param name="tablename">The table name</param>
        /// <param name="columnname">The column to be tested</param>
        /// <param name="con">An IDBConnection</param>        
        /// <param name="trans">The IDBTransaction</param>
        public static bool ColumnExists(string tablename, string columnname, IDbConnection con, IDbTransaction trans = null)
        {
            int found = 0;
            if (con.GetType() == typeof(SqlConnection))
            {
                // This name is passed to object_id without brackets, unlike in TableExists.
                found = con.Query<int>("select distinct isnull((select 1 from syscolumns where id=object_id(@tablename) and name=@columnname), 0) from sysobjects", new { tablename = tablename, columnname = columnname }, trans).Single();
            }
            else // MySql
            {
                found = Convert.ToInt32(con.Query<Int64>("select distinct ifnull((SELECT 1 FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @tablename AND COLUMN_NAME = @columnname), 0) from information_schema.COLUMNS", new { tablename = tablename, columnname = columnname }, trans).Single());
            }
            return found == 1;
        }

        /// <summary>
        /// Returns Yes (true) or No (false) depending on if an entry with the given
        /// value exists in the column of a table in database.
        /// </summary>
        /// <param name="tablename">The table name</param>
        /// <param name="columnname">The column to be tested</param>
        /// <param name="entry">A field value</param>
        /// <param name="con">An IDBConnection</param>        
        /// <param name="trans">The IDBTransaction</param>
        public static bool EntryExists<T>(string tablename, string columnname, T entry, IDbConnection con, IDbTransaction trans = null)
        {
            int found = 0;
            object param = null;
            bool isSQLServer = con.GetType() == typeof(SqlConnection);
            // Table and column names are pasted into the SQL text as they are, because they cannot
            // be sent as parameters.
            string query = "select distinct " + (isSQLServer ? "isnull" : "ifnull") + "((select 1 from " + tablename + " where " + columnname + " = ";
            Type t = typeof(T);
            // Numbers are written into the SQL as literal text in the invariant culture, and bools
            // as 1 or 0.
            if (t == typeof(int) || t == typeof(long) || t == typeof(float) || t == typeof(double) || t == typeof(bool))
            {
                query += t == typeof(bool) ? ((bool)(object)entry ? "1" : "0") : Convert.ToString(entry, CultureInfo.InvariantCulture);
            }
            else if (t == typeof(DateTime))
            {
                // Boxing and unboxing as a nullable never yields null for a DateTime, so the else
                // branch is never reached here.
                DateTime? dt = (object)entry as DateTime?;
                if (dt != null)
                {
                    // The conversion to SqlDateTime throws for dates outside its range, for
                    // example before 1753.
                    SqlDateTime sdt = dt.Value;
                    query += "'" + sdt.Value.ToString("yyyy-MM-dd'T'HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
                }
                else return false;
            }
            else if (t == typeof(SqlDateTime))
            {
                // The else branch here is likewise never reached, because a SqlDateTime value
                // always unboxes.
                SqlDateTime? dt = (object)entry as SqlDateTime?;
                if (dt != null)
                {
                    SqlDateTime sdt = dt.Value;
                    query += "'" + sdt.Value.ToString("yyyy-MM-dd'T'HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
                }
                else return false;
            }
            else
            {
                query += "@entry";
                // Any other type is sent as a string parameter, so a null entry throws in
                // ToString().
                param = new { entry = entry.ToString() };
            }
            query += "), 0) from ";
            if (isSQLServer)
            {
                // The dummy FROM over a catalog table keeps the query to one row, as in the other
                // checks.
                query += " sysobjects";
                found = con.Query<int>(query, param, trans).Single();
            }
            else // MySql
            {
                query += " information_schema.tables";
                found = Convert.ToInt32(con.Query<Int64>(query, param, trans).Single());
            }

            return found == 1;
        }

        /// <summary>
        /// Returns Yes (true) or No (false) depending on if the constraintname for a table
        /// requested exists in database.
        /// </summary>
        /// <param name="constraintname">The constraintname</param>
        /// <param name="con">An IDBConnection</param>
        /// <param name="trans">The IDBTransaction</param>
        public static bool ConstraintExists(string constraintname, IDbConnection con, IDbTransaction trans = null)
        {
            int found = 0;
            if (con.GetType() == typeof(SqlConnection))
            {
                found = con.Query<int>("select distinct isnull((select 1 from sysobjects where id = object_id(@objname) and objectproperty(id, N'IsConstraint') = 1), 0) from sysobjects", new { objname = "[" + constraintname + "]" }, trans).Single();
            }
            else
            {
                // On MySQL only constraints of type FOREIGN KEY are matched. On SQL Server any
                // constraint type is matched.
                found = Convert.ToInt32(con.Query<Int64>("select distinct ifnull((SELECT 1 FROM information_schema.TABLE_CONSTRAINTS WHERE CONSTRAINT_SCHEMA = DATABASE() AND CONSTRAINT_NAME = @constraintname AND CONSTRAINT_TYPE = 'FOREIGN KEY'), 0) from information_schema.TABLE_CONSTRAINTS", new { constraintname = constraintname }, trans).Single());
            }

            return found == 1;
        }

    }
}
