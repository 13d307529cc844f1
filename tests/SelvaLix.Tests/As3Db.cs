using System.IO;
using MySql.Data.MySqlClient;
using Xunit;

// Shared with the service tests (SelvaLix.Service.Tests links this file).
namespace SelvaLix.Tests
{
    /// <summary>
    /// A MariaDB database of its own, created from db/AS3.sql and dropped afterwards.
    /// </summary>
    public class As3Db : OwnDatabase
    {
        /// <summary>
        /// A connection string whose database does not exist, for the error paths.
        /// </summary>
        public static string Missing => Server + "Database=sltest_missing;";

        public As3Db() : base("sltest_")
        {
            try
            {
                using (MySqlConnection conn = new MySqlConnection(ConnStr))
                {
                    conn.Open();
                    new MySqlScript(conn, File.ReadAllText(SchemaFile())).Execute();
                }
            }
            catch
            {
                Dispose();
                throw;
            }
        }
    }

    [CollectionDefinition("as3")]
    public class As3Collection : ICollectionFixture<As3Db>
    {
    }
}
