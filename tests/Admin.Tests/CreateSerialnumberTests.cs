/*
 * Drives the serial-number creation page over HTTP and checks what it saves and shows. Save loads
 * the page, asks DetermineModules for the project's modules and posts the form with a fixed
 * amount, maximum tries and external id. CreateKey wraps Save to make one key and pull its
 * activation id from the result. The other test classes call CreateKey whenever they need a fresh
 * key of their own.
 */
using System.Collections.Generic;
using System.Net.Http;
using Xunit;

namespace Admin.Tests
{
    /// <summary>
    /// The keys collection shares one KeysApp and its database across these test classes, and xUnit
    /// runs the tests of one collection one after another.
    /// </summary>
    [Collection("keys")]
    public class CreateSerialnumberTests
    {
        private readonly KeysApp keys;

        public CreateSerialnumberTests(KeysApp keys)
        {
            this.keys = keys;
        }

        /// <summary>
        /// Creates one serial number through the page; its activation id.
        /// </summary>
        public static string CreateKey(HttpClient client, string project = "DemoProject", string module = "MOD01")
        {
            string html = Save(client, project, module, "1");
            // Takes the first activation id found in the result's links; when the page shows no
            // link, as after a refused save, the match fails and the value is empty.
            return System.Text.RegularExpressions.Regex.Match(html, "MKWebRF_idWASActivation=(\\d+)").Groups[1].Value;
        }

        // Chooses the project as the page script does (its modules come from DetermineModules), then posts the form.
        private static string Save(HttpClient client, string project, string module, string number, string action = "save")
        {
            string page = client.GetStringAsync("CreateSerialnumber.aspx").Result;
            KeysApp.Ajax(client, "CreateSerialnumber", "DetermineModules", "{\"project\":\"" + project + "\"}");
            // tbMaxTries is always 2 here, and ManageActivationsTests expects a notice saying the
            // maximum uses changed from 2 to 5.
            return KeysApp.Post(client, "CreateSerialnumber.aspx", page, new Dictionary<string, string>
            {
                { "ctl00$hfBtnAction", action }, { "ddlProjects", project }, { "ddlModules", module },
                { "tbNumberOfSNs", number }, { "tbAmount", "1" }, { "tbMaxTries", "2" }, { "tbExternalID", "ORDER-7" }
            });
        }

        [Fact]
        public void CreatesThreeSerialNumbersAndLinksTheLastKey()
        {
            using (HttpClient client = keys.App.LoggedIn())
            {
                string html = Save(client, "DemoProject", "MOD01", "3");
                Assert.Contains("The serial numbers were created.", html);
                // The keys are joined by <br/>, so three numbers split into three parts, e.g.
                // A<br/>B<br/>C; a trailing separator would make four.
                string[] shown = KeysApp.Text(html, "lblKeys").Split(new[] { "<br/>" }, System.StringSplitOptions.None);
                Assert.Equal(3, shown.Length);
                Assert.Contains("EditKey.aspx?MKWebRF_idWASActivation=", html);
                string modules = KeysApp.Ajax(client, "CreateSerialnumber", "DetermineModules", "{\"project\":\"DemoProject\"}");
                Assert.StartsWith("{\"value\":\"Main module (MOD01)_?_MOD01;#", modules);
            }
        }

        [Fact]
        public void CreatesAKeyOfTheSecondProjectAndDownloadsAKeyList()
        {
            using (HttpClient client = keys.App.LoggedIn())
            {
                string id = CreateKey(client, "SecondProject", "MOD02");
                Assert.Equal("SecondProject|MOD02", keys.App.Scalar("SELECT CONCAT(Projectname, '|', ModuleID) FROM tblWASActivation WHERE idWASActivation = @p0", id));
                string list = Save(client, "SecondProject", "MOD02", "2", "createList");
                // The list is plain text, not a page: each of the two lines must be non-empty,
                // hold no < and end with a line break.
                Assert.Matches("^[^<\\r\\n]+\\r?\\n[^<\\r\\n]+\\r?\\n$", list);
            }
        }

        [Fact]
        public void TooManySerialNumbersAndAnUnknownProjectAreRefused()
        {
            using (HttpClient client = keys.App.LoggedIn())
            {
                string html = Save(client, "DemoProject", "MOD01", "1001");
                Assert.Contains("Number of serial numbers", KeysApp.Text(html, "lblError"));
                Assert.DoesNotContain("EditKey.aspx?MKWebRF_idWASActivation=", html);
                Assert.Equal("{\"value\":\"\",\"error\":null}", KeysApp.Ajax(client, "CreateSerialnumber", "DetermineModules", "{\"project\":\"NoSuchProject\"}"));
            }
        }
    }
}
