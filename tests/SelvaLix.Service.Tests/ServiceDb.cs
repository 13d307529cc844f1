using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using MySql.Data.MySqlClient;
using SelvaLix.service;
using Xunit;

namespace SelvaLix.Service.Tests
{
    /// <summary>
    /// A database of its own from db/AS3.sql, made the program's connection string "AS3", with two
    /// projects: "TestPrj" (keys may be new; module MOD1 makes unlock keys from a secure key) and
    /// "StrictPrj" (keys must be entered first).
    /// </summary>
    public sealed class ServiceDb : IDisposable
    {
        private const string Server = "Server=127.0.0.1;Port=3306;Uid=as3;Pwd=as3;SslMode=None;"
            + "CommandInterceptors=PelteLinMySQL.NET.MariaDbCollationInterceptor,PelteLin.NET;";
        private readonly string name = "svctest_" + Guid.NewGuid().ToString("N").Substring(0, 12);

        public string ConnStr => Server + "Database=" + name + ";";

        public ServiceDb()
        {
            Exec(Server, "create database " + name);
            using (MySqlConnection conn = new MySqlConnection(ConnStr))
            {
                conn.Open();
                new MySqlScript(conn, File.ReadAllText(SchemaFile())).Execute();
            }
            Exec(ConnStr, @"
INSERT INTO tblProject (Projectname, Projectdesc, Active, NoOfAllowedEntryOccur, CheckLicenceDays, TicketValidMinutes, ProjectPassword)
VALUES ('TestPrj', 'Test project', 1, 2, 30, 60, 'secret');
INSERT INTO tblProject (Projectname, Projectdesc, Active, EntryRequired, NoOfAllowedEntryOccur) VALUES ('StrictPrj', 'Strict project', 1, 1, 1);
INSERT INTO tblPLicence (idxProject, ProjectName, ProjectSecureKey, IsMain) SELECT idProject, 'TestPrj', 'A1B2C3D4E5F60718', 1 FROM tblProject WHERE Projectname = 'TestPrj';
INSERT INTO tblPModule (idxPLicence, ModuleID, ModuleName) SELECT idPLicence, 'MOD1', 'Module one' FROM tblPLicence;
INSERT INTO tblPKeyGenConf (idxProject, idxPLicence, ModuleID) SELECT idxProject, idPLicence, 'MOD1' FROM tblPLicence;");
            SetConnectionString(ConnStr);
            ASConfiguration.RefreshProjects();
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

        // The program reads ConfigurationManager.ConnectionStrings["AS3"]; configuration elements
        // are read-only once loaded, so the flag is cleared first (its field is named differently
        // in .NET and Mono).
        private static void SetConnectionString(string connStr)
        {
            ConnectionStringSettings cs = ConfigurationManager.ConnectionStrings["AS3"];
            foreach (FieldInfo f in typeof(ConfigurationElement).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (f.FieldType == typeof(bool) && f.Name.ToLower().Contains("readonly"))
                {
                    f.SetValue(cs, false);
                }
            }
            cs.ConnectionString = connStr;
        }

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
    }

    [CollectionDefinition("svc")]
    public class ServiceCollection : ICollectionFixture<ServiceDb>
    {
    }
}
