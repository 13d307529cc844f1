/*
 * Part of the static DatabaseUpdater class: a shared logger and SetVersion, which writes one
 * tblVersion row through a command the caller supplies.
 */
using log4net;
using MySql.Data.MySqlClient;
using System.Data.Common;
using System.Reflection;

namespace SelvaLix.Impl
{
    public static partial class DatabaseUpdater
    {
        /// <summary>
        /// Logger named after DatabaseUpdater, shared by all its partial parts.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Records a reached version in tblVersion through the given command, so it runs in the
        /// caller's transaction.
        /// </summary>
        private static void SetVersion(MySqlCommand cmd, int versionno, string versionname, string description)
        {
            cmd.CommandText = "INSERT INTO tblVersion (versionno, Versionname, Description) VALUES (@versionno, @versionname, @description)";
            // Removes parameters left on the caller's command by an earlier statement, so only
            // these three are bound.
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@versionno", versionno);
            cmd.Parameters.AddWithValue("@versionname", versionname);
            cmd.Parameters.AddWithValue("@description", description);
            cmd.ExecuteNonQuery();
            // Hands the command back without parameters for the caller's next statement.
            cmd.Parameters.Clear();
        }
    }
}
