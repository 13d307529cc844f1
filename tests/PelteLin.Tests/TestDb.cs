using System;
using MySql.Data.MySqlClient;

namespace PelteLin.Tests
{
    /// <summary>
    /// A MariaDB database of its own for one test class, dropped afterwards.
    /// </summary>
    public sealed class TestDb : IDisposable
    {
        private const string Server = "Server=127.0.0.1;Port=3306;Uid=as3;Pwd=as3;SslMode=None;"
            + "CommandInterceptors=PelteLinMySQL.NET.MariaDbCollationInterceptor,PelteLin.NET;";
        private readonly string name = "pltest_" + Guid.NewGuid().ToString("N").Substring(0, 12);

        public string ConnStr => Server + "Database=" + name + ";";

        public TestDb(params string[] ddl)
        {
            Exec(Server, "create database " + name);
            try
            {
                foreach (string sql in ddl)
                {
                    Exec(ConnStr, sql);
                }
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public object Scalar(string sql)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnStr))
            {
                conn.Open();
                return new MySqlCommand(sql, conn).ExecuteScalar();
            }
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
