using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace Admin.Tests
{
    /// <summary>
    /// The admin app whose seeded project has a licence definition with one module (MOD01, configured for unlock keys), and a second project with
    /// a yes/no module (MOD02), read before the app first loads its projects; plus form helpers for the key and activation pages.
    /// </summary>
    public sealed class KeysApp : System.IDisposable
    {
        public AdminApp App { get; } = new AdminApp();

        public void Dispose() => App.Dispose();

        public KeysApp()
        {
            App.Exec("INSERT INTO tblPLicence (idxProject, IsMain, ProjectName, MainModuleID, ProjectSecureKey) "
                + "SELECT idProject, 1, Projectname, 'MOD01', 'Test-PSK-0123456789' FROM tblProject WHERE Projectname = 'DemoProject'");
            App.Exec("INSERT INTO tblPModule (idxPLicence, ModuleID, ModuleName, ModuleType) SELECT MAX(idPLicence), 'MOD01', 'Main module', 1 FROM tblPLicence");
            App.Exec("INSERT INTO tblPKeyGenConf (idxProject, idxPLicence, ModuleID, KeyForModuleID) SELECT idxProject, idPLicence, 'MOD01', 0 FROM tblPLicence");
            // A second project whose one module is a yes/no module.
            App.Exec("INSERT INTO tblProject (Projectname, Projectdesc, Active) VALUES ('SecondProject', 'Second project', 1)");
            App.Exec("INSERT INTO tblPLicence (idxProject, IsMain, ProjectName, MainModuleID, ProjectSecureKey) "
                + "SELECT idProject, 1, Projectname, 'MOD02', 'Second-PSK-987654321' FROM tblProject WHERE Projectname = 'SecondProject'");
            App.Exec("INSERT INTO tblPModule (idxPLicence, ModuleID, ModuleName, ModuleType) SELECT MAX(idPLicence), 'MOD02', 'Switch', 4 FROM tblPLicence");
        }

        /// <summary>
        /// Posts the page's form (its hidden fields plus the given ones, names without the "ctl00$MainContent$"
        /// prefix unless they start with "ctl00$" or "__"); the HTML of the answer.
        /// </summary>
        public static string Post(HttpClient client, string url, string page, Dictionary<string, string> values, string prefix = "ctl00$MainContent$")
        {
            return client.PostAsync(url, new FormUrlEncodedContent(Form(page, values, prefix))).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>The fields that Post sends: the page's hidden fields plus the given ones.</summary>
        public static Dictionary<string, string> Form(string page, Dictionary<string, string> values, string prefix = "ctl00$MainContent$")
        {
            Dictionary<string, string> fields = ScriptedApp.HiddenFields(page);
            foreach (KeyValuePair<string, string> kv in values)
            {
                fields[kv.Key.StartsWith("ctl00$") || kv.Key.StartsWith("__") ? kv.Key : prefix + kv.Key] = kv.Value;
            }
            return fields;
        }

        /// <summary>Posts the page back as a click on target with the given event argument; the HTML of the answer.</summary>
        public static string Click(HttpClient client, string url, string page, string target, string argument)
        {
            return Post(client, url, page, new Dictionary<string, string> { { "__EVENTTARGET", target }, { "__EVENTARGUMENT", argument } });
        }

        public static string Ajax(HttpClient client, string type, string method, string json)
        {
            HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post, "ajaxpro/" + type + ",MelriRa.ashx") { Content = new StringContent(json) };
            req.Headers.Add("X-AjaxPro-Method", method);
            return client.SendAsync(req).Result.Content.ReadAsStringAsync().Result;
        }

        public static string Text(string html, string id)
        {
            return Regex.Match(html, "id=\"ctl00_MainContent_" + id + "\"[^>]*>(.*?)</", RegexOptions.Singleline).Groups[1].Value;
        }
    }

    [CollectionDefinition("keys")]
    public class KeysCollection : ICollectionFixture<KeysApp> { }
}
