/*
 * Static helpers that query a MySQL schema or its data through a MySqlCommand the caller supplies,
 * setting that command's CommandText and then running ExecuteScalar. The existence checks read the
 * first column of the first row: no row, a NULL or an empty string means absent, and any other
 * value means present. addColumn adds a column only when the column lookup counts none, using a
 * server-side prepared statement. The caller owns the command's connection and transaction, and
 * each call replaces whatever text was on the command before.
 */
using System;
using MySql.Data.MySqlClient;

namespace SelvaLix.Impl
{
    public static partial class DatabaseUpdater
    {
        /// <summary>
        /// Looks up an index by table and index name. Unlike the other checks, a null name is sent
        /// as an empty string instead of throwing, so the query still runs.
        /// </summary>
        public static bool existsIndex(MySqlCommand cmd, string theTablename, string theIndexname)
        {
            cmd.CommandText =
                "select i.name from dbo.sysindexes i inner join dbo.sysobjects t on t.id = i.id where t.name = @tablename and i.name = @indexname";
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@tablename", theTablename ?? "");
            cmd.Parameters.AddWithValue("@indexname", theIndexname ?? "");
            // ExecuteScalar gives null when no row matches. DBNull.ToString() yields an empty
            // string, so a NULL column also ends up as false below.
            object _result = cmd.ExecuteScalar();
            string _resText;
            if (_result == null)
            {
                _resText = "";
            }
            else
            {
                _resText = _result.ToString();
            }

            bool _retVal;
            if (string.IsNullOrEmpty(_resText))
            {
                _retVal = false;
            }
            else
            {
                _retVal = true;
            }

            return _retVal;
        }

        /// <summary>
        ///     Check if foreign key constraint exists
        /// </summary>
        /// <param name="constraintname">Constraint Name</param>
        public static bool existsConstraint(MySqlCommand cmd, string constraintname)
        {
            // A null or empty name throws before the command is changed, so the command keeps its
            // earlier text and parameters.
            if (string.IsNullOrEmpty(constraintname))
            {
                throw new Exception("Constraint name isn't specified!");
            }

            // Database() limits the match to the connection's current schema, so a constraint with
            // the same name in another schema is not counted.
            cmd.CommandText =
                "SELECT * FROM INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS WHERE CONSTRAINT_NAME = @constraintname and CONSTRAINT_SCHEMA = Database();";
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@constraintname", constraintname);
            var obj = cmd.ExecuteScalar();
            return obj != null && obj.ToString() != string.Empty;
        }

        /// <summary>
        ///     Check if table exists
        /// </summary>
        /// <param name="tablename">table name</param>
        public static bool existsTable(MySqlCommand cmd, string tablename)
        {
            // Same rule as the other checks: the name is checked before the command is touched.
            if (string.IsNullOrEmpty(tablename))
            {
                throw new Exception("Table name isn't specified!");
            }

            cmd.CommandText = @"
SELECT *
FROM INFORMATION_SCHEMA.TABLES
WHERE TABLE_NAME = @tablename AND TABLE_SCHEMA = Database()";
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@tablename", tablename);
            var obj = cmd.ExecuteScalar();
            return obj != null && obj.ToString() != string.Empty;
        }

        /// <summary>
        ///     Check if field exists
        /// </summary>
        /// <param name="tablename">table name</param>
        /// <param name="fieldname">column name</param>
        /// <returns>true - field exists</returns>
        public static bool existsField(MySqlCommand cmd, string tablename, string fieldname)
        {
            // Both names are required; either one missing throws.
            if (string.IsNullOrEmpty(tablename) || string.IsNullOrEmpty(fieldname))
            {
                throw new Exception("Table or field name isn't specified!");
            }

            cmd.CommandText =
                @"
SELECT * 
FROM information_schema.COLUMNS 
WHERE TABLE_SCHEMA=DATABASE()
AND COLUMN_NAME=@fieldname AND TABLE_NAME=@tablename";
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@fieldname", fieldname);
            cmd.Parameters.AddWithValue("@tablename", tablename);

            var obj = cmd.ExecuteScalar();
            return obj != null && obj.ToString() != string.Empty;
        }

        /// <summary>
        ///     Check if record exists
        /// </summary>
        /// <param name="tablename">table name</param>
        /// <param name="fieldname">field name</param>
        /// <param name="data">data to compare</param>
        /// <returns>true - record exists</returns>
        public static bool existsData(MySqlCommand cmd, string tablename, string fieldname, string data)
        {
            if (string.IsNullOrEmpty(tablename) || string.IsNullOrEmpty(fieldname) || string.IsNullOrEmpty(data))
            {
                throw new Exception("Table name, field name or data isn't specified!");
            }

            // The table and field names are placed straight into the SQL text and only the value
            // is sent as a parameter. The names must therefore already be identifiers the server
            // can parse.
            cmd.CommandText = "SELECT * FROM " + tablename + " WHERE " + fieldname + " = @data";
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@data", data);

            var obj = cmd.ExecuteScalar();
            return obj != null && obj.ToString() != string.Empty;
        }

        /// <summary>
        ///     Check if record exists
        /// </summary>
        /// <param name="tablename">table name</param>
        /// <param name="fieldname1">field name 1</param>
        /// <param name="data1">data to compare (param 1)</param>
        /// <param name="fieldname2">field name 2</param>
        /// <param name="data2">data to compare (param 2)</param>
        /// <returns>true - record exists</returns>
        public static bool existsData(MySqlCommand cmd, string tablename,
            string fieldname1, string data1,
            string fieldname2, string data2)
        {
            if (string.IsNullOrEmpty(tablename) ||
                string.IsNullOrEmpty(fieldname1) || string.IsNullOrEmpty(data1) ||
                string.IsNullOrEmpty(fieldname2) || string.IsNullOrEmpty(data2))
            {
                throw new Exception("Table name, field name or data isn't specified!");
            }

            // Both conditions must match on the same row. For example, table "t", fields "code" =
            // "A" and "lang" = "en" give SELECT * FROM t WHERE code = @data1 AND lang = @data2.
            cmd.CommandText = "SELECT * FROM " + tablename + " WHERE " +
                              fieldname1 + " = @data1" + " AND " +
                              fieldname2 + " = @data2";
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@data1", data1);
            cmd.Parameters.AddWithValue("@data2", data2);

            var obj = cmd.ExecuteScalar();
            return obj != null && obj.ToString() != string.Empty;
        }

        /// <summary>
        /// Adds a column of the given type unless a column with that name already exists in the
        /// table in the current schema.
        /// </summary>
        public static bool addColumn(MySqlCommand cmd, string tablename, string colname, string datatype)
        {
            // The IF chooses the statement at run time. If COUNT(*) is above zero, @s becomes
            // "SELECT 1"; otherwise it becomes the ALTER TABLE text. PREPARE and EXECUTE then run
            // whichever was chosen. The names and the type are written into the text directly, not
            // passed as parameters.
            string query = $@"
SET @s = (SELECT IF(
    (SELECT COUNT(*)
        FROM INFORMATION_SCHEMA.COLUMNS
        WHERE table_name = '{tablename}'
        AND table_schema = DATABASE()
        AND column_name = '{colname}'
    ) > 0,
    ""SELECT 1"",
    ""ALTER TABLE {tablename} ADD {colname} {datatype}""
));

PREPARE stmt FROM @s;
EXECUTE stmt;
DEALLOCATE PREPARE stmt;";

            if (string.IsNullOrEmpty(tablename) || string.IsNullOrEmpty(colname) || string.IsNullOrEmpty(datatype))
            {
                throw new Exception("Table name, column name or data type isn't specified!");
            }

            // The text uses the server variable @s. Connector/NET reads @-names as command
            // parameters unless the connection allows user variables, so this statement needs that
            // setting to run.
            cmd.CommandText = query;

            // Only the "SELECT 1" branch returns a row. So the result is true when the column
            // already existed and false when the ALTER ran and added it.
            var obj = cmd.ExecuteScalar();
            return obj != null && obj.ToString() != string.Empty;
        }
    }
}
