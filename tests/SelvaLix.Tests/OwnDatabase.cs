using System;
using System.IO;
using MySql.Data.MySqlClient;

// Shared by the tests that make a database of their own (SelvaLix.Service.Tests, PelteLin.Tests and Identity.Tests link this file).
namespace SelvaLix.Tests
{
    /// <summary>
    /// An empty MariaDB database of its own on the local server, dropped by Dispose.
    /// </summary>
    public class OwnDatabase : IDisposable
    {
        protected const string Server = "Server=127.0.0.1;Port=3306;Uid=as3;Pwd=as3;SslMode=None;"
            + "CommandInterceptors=PelteLinMySQL.NET.MariaDbCollationInterceptor,PelteLin.NET;";
        private readonly string name;

        public string ConnStr => Server + "Database=" + name + ";";

        /// <param name="prefix">The start of the database's name (a random part follows).</param>
        public OwnDatabase(string prefix)
        {
            name = prefix + Guid.NewGuid().ToString("N").Substring(0, 12);
            Exec(Server, "create database " + name);
        }

        /// <summary>
        /// db/AS3.sql beside AS3.sln, found by walking up from the test assembly.
        /// </summary>
        public static string SchemaFile()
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
}
