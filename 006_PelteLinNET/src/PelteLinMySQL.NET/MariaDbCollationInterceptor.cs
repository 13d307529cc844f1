// Added so MySql.Data 6.9.12 can open connections to MariaDB 10.10 and later: their SHOW COLLATION
// lists collations without an id, which the connector cannot read while opening a connection.
// Used from the connection string:
// CommandInterceptors=PelteLinMySQL.NET.MariaDbCollationInterceptor,PelteLin.NET
using System.Data;
using MySql.Data.MySqlClient;

namespace PelteLinMySQL.NET
{
    public class MariaDbCollationInterceptor : BaseCommandInterceptor
    {
        public override bool ExecuteReader(string sql, CommandBehavior behavior, ref MySqlDataReader returnValue)
        {
            if (sql != "SHOW COLLATION")
            {
                return false;
            }
            returnValue = new MySqlCommand("SHOW COLLATION WHERE Id IS NOT NULL", ActiveConnection).ExecuteReader(behavior);
            return true;
        }
    }
}
