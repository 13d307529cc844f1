/*
 * Calls the AjaxPro handler's server methods the way the admin pages' scripts do, then checks the
 * effect on later page loads and on the files the handler writes. The tests share the "admin"
 * fixture and its database.
 */
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace Admin.Tests
{
    [Collection("admin")]
    public class AjaxHandlerTests
    {
        private readonly AdminApp app;

        public AjaxHandlerTests(AdminApp app)
        {
            this.app = app;
        }

        /// <summary>
        /// AjaxPro takes the type and assembly from the URL, the method from the X-AjaxPro-Method
        /// header and the arguments as a JSON body. It answers with JSON holding value and error.
        /// </summary>
        private static string Ajax(HttpClient client, string method, string json)
        {
            HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post, "ajaxpro/MelriRa.LPWASAjaxHandler,MelriRa.ashx") { Content = new StringContent(json) };
            req.Headers.Add("X-AjaxPro-Method", method);
            return client.SendAsync(req).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Start.aspx renders the sidebar container with class menu when shown and menuhidden when
        /// hidden. The setting outlasts the Ajax call, so a later page load reflects it.
        /// </summary>
        private static string SidebarClass(HttpClient client)
        {
            return Regex.Match(client.GetStringAsync("Start.aspx").Result, "name=\"LPWASSidebar1_container\" class=\"([^\"]*)\"").Groups[1].Value;
        }

        [Fact]
        public void TheSidebarIsHiddenAndShownAgain()
        {
            using (HttpClient client = app.NewClient())
            {
                AdminApp.Login(client, "admin", AdminApp.AdminPassword);
                Assert.Equal("menu", SidebarClass(client));
                Ajax(client, "ShowSideBar", "{\"show\":\"false\"}");
                Assert.Equal("menuhidden", SidebarClass(client));
                Ajax(client, "ShowSideBar", "{\"show\":\"true\"}");
                Assert.Equal("menu", SidebarClass(client));
            }
        }

        [Fact]
        public void TheInfoBoxOfAnActivationIsWrittenToTheUserDirectory()
        {
            // A locked activation with key type 2, which the info box shows as "Serial number".
            app.Exec("INSERT INTO tblWASActivation (idWASActivation, Projectname, ModuleId, KeyType, EntryKey, IsLocked, Tries, MaxTries) "
                + "VALUES (8501, 'DemoProject', 'MOD01', 2, 'SN-8501', 1, 1, 3)");
            using (HttpClient client = app.NewClient())
            {
                AdminApp.Login(client, "admin", AdminApp.AdminPassword);
                string answer = Ajax(client, "CreateXML4InfoBox", "{\"url\":\"ManageActivations.aspx?showgrid=activations&MKWebRF_idWASActivation=8501\",\"browser\":\"firefox\"}");
                // The handler answers with the path of A8501.xml in the user's directory under
                // pagecontent, and that file is then served statically.
                string file = Regex.Match(answer, "\"value\":\"(pagecontent/UserDirectories/[^\"]+/A8501\\.xml)\"").Groups[1].Value;
                Assert.NotEqual("", file);
                string xml = client.GetStringAsync(file).Result.Replace("\r", "").Replace("\n", "");
                Assert.Contains("<tr><td>Key type:</td><td>Serial number</td></tr>", xml);
                Assert.Contains("<tr><td>Key:</td><td>SN-8501</td></tr>", xml);
                Assert.Contains("<tr><td>Locked:</td><td>Locked</td></tr>", xml);
                // Without an activation id in the URL there is nothing to describe, so value is
                // empty and error is null.
                Assert.Equal("{\"value\":\"\",\"error\":null}", Ajax(client, "CreateXML4InfoBox", "{\"url\":\"ManageActivations.aspx\",\"browser\":\"firefox\"}"));
            }
        }
    }
}
