using System;
using System.IO;
using MySql.Data.MySqlClient;
using Xunit;

namespace SelvaLix.Tests
{
    /// <summary>
    /// A MariaDB database of its own, created from db/AS3.sql and dropped afterwards.
    /// </summary>
    public sealed class As3Db : IDisposable
    {
        private const string Server = "Server=127.0.0.1;Port=3306;Uid=as3;Pwd=as3;SslMode=None;"
            + "CommandInterceptors=PelteLinMySQL.NET.MariaDbCollationInterceptor,PelteLin.NET;";
        private readonly string name = "sltest_" + Guid.NewGuid().ToString("N").Substring(0, 12);

        public string ConnStr => Server + "Database=" + name + ";";

        /// <summary>
        /// A connection string whose database does not exist, for the error paths.
        /// </summary>
        public static string Missing => Server + "Database=sltest_missing;";

        public As3Db()
        {
            Exec(Server, "create database " + name);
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

        /// <summary>
        /// db/AS3.sql beside AS3.sln, found by walking up from the test assembly.
        /// </summary>
        private static string SchemaFile()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "AS3.sln")))
            {
                dir = dir.Parent;
            }
            if (dir == null)
            {
                throw new FileNotFoundException("AS3.sln not found above " + AppDomain.CurrentDomain.BaseDirectory);
            }
            return Path.Combine(dir.FullName, "db", "AS3.sql");
        }

        public object Scalar(string sql)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnStr))
            {
                conn.Open();
                return new MySqlCommand(sql, conn).ExecuteScalar();
            }
        }

        public void Exec(string sql)
        {
            Exec(ConnStr, sql);
        }

        public void Dispose()
        {
            Exec(Server, "drop database if exists " + name);
        }

        private static void Exec(string connStr, string sql)
        {
            using (MySqlConnection conn = new MySqlConnection(connStr))
            {
                conn.Open();
                new MySqlCommand(sql, conn).ExecuteNonQuery();
            }
        }
    }

    [CollectionDefinition("as3")]
    public class As3Collection : ICollectionFixture<As3Db>
    {
    }
}
