// Added so MySql.Data 6.9.12 can work with MariaDB 10.10 and later: their SHOW COLLATION lists
// collations without an id, which the connector cannot read while opening a connection, and names
// the utf8 character set "utf8mb3", which the connector does not know (information_schema columns).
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
            returnValue = new MySqlCommand("SELECT ID AS id, REPLACE(CHARACTER_SET_NAME, 'utf8mb3', 'utf8') AS charset FROM information_schema.COLLATIONS WHERE ID IS NOT NULL", ActiveConnection).ExecuteReader(behavior);
            return true;
        }
    }
}
