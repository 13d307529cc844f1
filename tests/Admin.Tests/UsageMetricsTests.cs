/*
 * Tests the usage metrics page and its JSON page methods against an app seeded for them.
 * MetricsApp is created once for the metrics collection. It adds a licence with one module to
 * DemoProject, request rows with versions for DemoProject and for another project, a project
 * without a licence, and one occurrence with two metric values. PageMethod returns the raw answer,
 * whose d property wraps a JSON string, which is why the expected texts have doubled escapes.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Xunit;

namespace Admin.Tests
{
    /// <summary>
    /// The admin app whose seeded project has a licence definition with one module, read before the app first
    /// loads its projects, and two request versions.
    /// </summary>
    public sealed class MetricsApp : System.IDisposable
    {
        public AdminApp App { get; } = new AdminApp();

        public void Dispose() => App.Dispose();

        public MetricsApp()
        {
            App.Exec("INSERT INTO tblPLicence (idxProject, IsMain, ProjectName, MainModuleID, ProjectSecureKey) "
                + "SELECT idProject, 1, Projectname, 'MOD01', 'Test-PSK-0123456789' FROM tblProject WHERE Projectname = 'DemoProject'");
            // MAX(idPLicence) is the licence inserted by the statement before it, as long as
            // nothing inserts in between.
            App.Exec("INSERT INTO tblPModule (idxPLicence, ModuleID, ModuleName, ModuleType) SELECT MAX(idPLicence), 'MOD01', 'Main module', 1 FROM tblPLicence");
            // DemoProject gets versions 1.0 and 2.0. Version 3.0 belongs to another project, and
            // the versions method must leave it out.
            App.Exec("INSERT INTO tblWASRequest (Projectname, RequestTime, AppVersion) VALUES ('DemoProject', NOW(), '1.0'), ('DemoProject', NOW(), '2.0'), ('Other', NOW(), '3.0')");
            App.Exec("INSERT INTO tblProject (Projectname, Projectdesc, Active) VALUES ('PlainProject', 'Plain project', 1)"); // no licence definition
            // The fixed ids 9201 and 9202 tie these sections to the head and values inserted
            // below.
            App.Exec("INSERT INTO tblMDataSection (idMDataSection, Projectname, ModuleID, MDSection, MDEntry, DType) VALUES "
                + "(9201,'DemoProject','','lpsys0','winver',0), (9202,'DemoProject','','lpsys0','winsp',0)");
            App.Exec("INSERT INTO tblMDataHead (idMDataHead, MDKey, Occurred) VALUES (9201,'mk1',NOW() - INTERVAL 1 DAY)");
            App.Exec("INSERT INTO tblMData (idxMDataHead, idxMDataSection, Occurred, sValue) VALUES (9201,9201,NOW() - INTERVAL 1 DAY,'Windows 10'), (9201,9202,NOW() - INTERVAL 1 DAY,'SP1')");
        }
    }

    /// <summary>
    /// A collection of its own gives these tests a separate AdminApp, so the seeded data stays
    /// apart from the other collections.
    /// </summary>
    [CollectionDefinition("metrics")]
    public class MetricsCollection : ICollectionFixture<MetricsApp> { }

    [Collection("metrics")]
    public class UsageMetricsTests
    {
        private readonly AdminApp app;

        public UsageMetricsTests(MetricsApp metrics)
        {
            app = metrics.App;
        }

        /// <summary>
        /// The answer is returned unparsed so the tests can compare its exact text.
        /// </summary>
        private static string PageMethod(HttpClient client, string method, string json)
        {
            return client.PostAsync("UsageMetrics.aspx/" + method, new StringContent(json, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void PageMethodsGiveModulesAndVersionsOfTheProjectAndStoreTheSelection()
        {
            using (HttpClient client = app.NewClient())
            {
                AdminApp.Login(client, "admin", AdminApp.AdminPassword);
                string page = client.GetStringAsync("UsageMetrics.aspx").Result;
                Assert.Contains("value=\"DemoProject\" title=\"Demo project\">Demo project</option>", page);
                Assert.Contains(">Last 30 days</option>", page);
                // With no stored selection the default is empty. All, with value %, comes first,
                // then the licence's module.
                Assert.Equal("{\"d\":\"{\\\"modules\\\":[{\\\"text\\\":\\\"All\\\",\\\"value\\\":\\\"%\\\"},{\\\"text\\\":\\\"Main module\\\",\\\"value\\\":\\\"MOD01\\\"}],\\\"default\\\":\\\"\\\"}\"}",
                    PageMethod(client, "DetermineModules", "{\"project\":\"DemoProject\"}"));
                string versions = PageMethod(client, "DetermineVersions", "{\"project\":\"DemoProject\"}");
                Assert.Contains("{\\\"text\\\":\\\"1.0\\\",\\\"value\\\":\\\"1.0\\\"},{\\\"text\\\":\\\"2.0\\\",\\\"value\\\":\\\"2.0\\\"}]", versions);
                Assert.DoesNotContain("3.0", versions);
                Assert.Equal("{\"d\":\"{}\"}", PageMethod(client, "DetermineCustomMetricsOption", "{\"project\":\"DemoProject\"}"));

                // After the selection for user 1 is stored, DetermineModules returns MOD01 as its
                // default and the page preselects lastyear.
                PageMethod(client, "StoreSelection", "{\"project\":\"DemoProject\",\"module\":\"MOD01\",\"version\":\"2.0\",\"duration\":\"lastyear\",\"entry\":\"fist\",\"userId\":\"1\"}");
                Assert.Contains("\\\"default\\\":\\\"MOD01\\\"", PageMethod(client, "DetermineModules", "{\"project\":\"DemoProject\"}"));
                page = client.GetStringAsync("UsageMetrics.aspx").Result;
                // The option is accepted with its attributes in either order.
                Assert.Matches("<option (selected=\"selected\" value=\"lastyear\"|value=\"lastyear\" selected=\"selected\")", page);
            }
        }

        [Fact]
        public void PageMethodsGiveNothingToAUserWithoutTheMetricsRight()
        {
            // Undone in finally, because the collection's other tests log in as the same admin and
            // need the right.
            app.Exec("UPDATE tblUser SET Metrics = 0 WHERE Username = 'admin'");
            try
            {
                using (HttpClient client = app.NewClient())
                {
                    AdminApp.Login(client, "admin", AdminApp.AdminPassword);
                    // Without the right, both methods answer an empty object, the same as for an
                    // unknown project.
                    Assert.Equal("{\"d\":\"{}\"}", PageMethod(client, "DetermineVersions", "{\"project\":\"DemoProject\"}"));
                    Assert.Equal("{\"d\":\"{}\"}", PageMethod(client, "DetermineModules", "{\"project\":\"DemoProject\"}"));
                }
            }
            finally
            {
                app.Exec("UPDATE tblUser SET Metrics = 1 WHERE Username = 'admin'");
            }
        }

        [Fact]
        public void ThePageDrawsTheMetricsOfItsSelectionFromTheChartService()
        {
            using (HttpClient client = app.NewClient())
            {
                AdminApp.Login(client, "admin", AdminApp.AdminPassword);
                string page = client.GetStringAsync("UsageMetrics.aspx").Result;
                // Only the script text is checked here: the page must call the chart service and
                // umChart for each kind of chart.
                foreach (string call in new[] { "'ASChartData.asmx/' + method", "umChart('GeneralAnalytics', e, 'chart_' + e)", "umChart('GeneralSignals'", "umChart('GeneralCustomeMetrics'" })
                {
                    Assert.Contains(call, page);
                }
                // what the script posts for the operating-system chart: the page's project, all modules and versions
                Dictionary<string, string> fields = ConfForm.Fields(page), chart = new Dictionary<string, string> { ["durationType"] = "all", ["entry"] = "os",
                    ["project"] = fields["ctl00$MainContent$ddlProject"], ["module"] = "%", ["version"] = "%", ["language"] = fields["ctl00$MainContent$hfLanguage"] };
                // The post uses the page's own project and language fields with % for module and
                // version. The one occurrence counts as 1, under winver and winsp joined as
                // Windows 10 SP1.
                Assert.Equal("{\"total\":0,\"data\":[{\"Value\":\"1\",\"Text\":\"Windows 10 SP1\"}]}",
                    client.PostAsync("ASChartData.asmx/GeneralAnalytics", new FormUrlEncodedContent(chart)).Result.Content.ReadAsStringAsync().Result);
                // PlainProject has no licence, so only the All entry is listed, and only the start
                // of the answer is compared.
                Assert.StartsWith("{\"d\":\"{\\\"modules\\\":[{\\\"text\\\":\\\"All\\\",\\\"value\\\":\\\"%\\\"}],",
                    PageMethod(client, "DetermineModules", "{\"project\":\"PlainProject\"}"));
            }
        }

        [Fact]
        public void AnUnknownProjectGivesAnEmptyAnswer()
        {
            using (HttpClient client = app.NewClient())
            {
                AdminApp.Login(client, "admin", AdminApp.AdminPassword);
                // An unknown project gets an empty object, not an error.
                Assert.Equal("{\"d\":\"{}\"}", PageMethod(client, "DetermineVersions", "{\"project\":\"NoSuchProject\"}"));
            }
        }

        [Fact]
        public void TheDashboardPageShowsItsPlaceholder()
        {
            using (HttpClient client = app.NewClient())
            {
                // This page is fetched without logging in.
                string html = client.GetStringAsync("DashBoard.aspx").Result;
                Assert.Contains("<div id=\"ASPxDashboard4\">", html);
                Assert.Contains("name=\"hfTotalHostingUsageTransactions\"", html);
            }
        }
    }
}
