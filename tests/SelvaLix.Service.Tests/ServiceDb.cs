using System.Configuration;
using System.Reflection;
using SelvaLix.service;
using SelvaLix.Tests;
using Xunit;

namespace SelvaLix.Service.Tests
{
    /// <summary>
    /// A database of its own from db/AS3.sql, made the program's connection string "AS3", with two
    /// projects: "TestPrj" (keys may be new; module MOD1 makes unlock keys from a secure key) and
    /// "StrictPrj" (keys must be entered first).
    /// </summary>
    public sealed class ServiceDb : As3Db
    {
        public ServiceDb()
        {
            Exec(@"
INSERT INTO tblProject (Projectname, Projectdesc, Active, NoOfAllowedEntryOccur, CheckLicenceDays, TicketValidMinutes, ProjectPassword)
VALUES ('TestPrj', 'Test project', 1, 2, 30, 60, 'secret');
INSERT INTO tblProject (Projectname, Projectdesc, Active, EntryRequired, NoOfAllowedEntryOccur) VALUES ('StrictPrj', 'Strict project', 1, 1, 1);
INSERT INTO tblPLicence (idxProject, ProjectName, ProjectSecureKey, IsMain) SELECT idProject, 'TestPrj', 'A1B2C3D4E5F60718', 1 FROM tblProject WHERE Projectname = 'TestPrj';
INSERT INTO tblPModule (idxPLicence, ModuleID, ModuleName) SELECT idPLicence, 'MOD1', 'Module one' FROM tblPLicence;
INSERT INTO tblPKeyGenConf (idxProject, idxPLicence, ModuleID) SELECT idxProject, idPLicence, 'MOD1' FROM tblPLicence;");
            SetConnectionString(ConnStr);
            ASConfiguration.RefreshProjects();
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
    }

    [CollectionDefinition("svc")]
    public class ServiceCollection : ICollectionFixture<ServiceDb>
    {
    }
}
