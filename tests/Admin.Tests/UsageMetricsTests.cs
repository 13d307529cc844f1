using System.Net.Http;
using System.Text;
using Xunit;

namespace Admin.Tests
{
    /// <summary>
    /// The admin app whose seeded project has a licence definition with one module, read before the app first
    /// loads its projects, and two request versions.
    /// </summary>
    public sealed class MetricsApp
    {
        public AdminApp App { get; } = new AdminApp();

        public MetricsApp()
        {
            App.Exec("INSERT INTO tblPLicence (idxProject, IsMain, ProjectName, MainModuleID, ProjectSecureKey) "
                + "SELECT idProject, 1, Projectname, 'MOD01', 'Test-PSK-0123456789' FROM tblProject WHERE Projectname = 'DemoProject'");
            App.Exec("INSERT INTO tblPModule (idxPLicence, ModuleID, ModuleName, ModuleType) SELECT MAX(idPLicence), 'MOD01', 'Main module', 1 FROM tblPLicence");
            App.Exec("INSERT INTO tblWASRequest (Projectname, RequestTime, AppVersion) VALUES ('DemoProject', NOW(), '1.0'), ('DemoProject', NOW(), '2.0'), ('Other', NOW(), '3.0')");
        }
    }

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
                Assert.Equal("{\"d\":\"{\\\"modules\\\":[{\\\"text\\\":\\\"All\\\",\\\"value\\\":\\\"%\\\"},{\\\"text\\\":\\\"Main module\\\",\\\"value\\\":\\\"MOD01\\\"}],\\\"default\\\":\\\"\\\"}\"}",
                    PageMethod(client, "DetermineModules", "{\"project\":\"DemoProject\"}"));
                string versions = PageMethod(client, "DetermineVersions", "{\"project\":\"DemoProject\"}");
                Assert.Contains("{\\\"text\\\":\\\"1.0\\\",\\\"value\\\":\\\"1.0\\\"},{\\\"text\\\":\\\"2.0\\\",\\\"value\\\":\\\"2.0\\\"}]", versions);
                Assert.DoesNotContain("3.0", versions);
                Assert.Equal("{\"d\":\"{}\"}", PageMethod(client, "DetermineCustomMetricsOption", "{\"project\":\"DemoProject\"}"));

                PageMethod(client, "StoreSelection", "{\"project\":\"DemoProject\",\"module\":\"MOD01\",\"version\":\"2.0\",\"duration\":\"lastyear\",\"entry\":\"fist\",\"userId\":\"1\"}");
                Assert.Contains("\\\"default\\\":\\\"MOD01\\\"", PageMethod(client, "DetermineModules", "{\"project\":\"DemoProject\"}"));
                page = client.GetStringAsync("UsageMetrics.aspx").Result;
                Assert.Matches("<option (selected=\"selected\" value=\"lastyear\"|value=\"lastyear\" selected=\"selected\")", page);
            }
        }

        [Fact]
        public void AnUnknownProjectGivesAnEmptyAnswer()
        {
            using (HttpClient client = app.NewClient())
            {
                AdminApp.Login(client, "admin", AdminApp.AdminPassword);
                Assert.Equal("{\"d\":\"{}\"}", PageMethod(client, "DetermineVersions", "{\"project\":\"NoSuchProject\"}"));
            }
        }

        [Fact]
        public void TheDashboardPageShowsItsPlaceholder()
        {
            using (HttpClient client = app.NewClient())
            {
                string html = client.GetStringAsync("DashBoard.aspx").Result;
                Assert.Contains("<div id=\"ASPxDashboard4\">", html);
                Assert.Contains("name=\"hfTotalHostingUsageTransactions\"", html);
            }
        }
    }
}
