using System.Collections.Generic;
using System.Net.Http;
using Xunit;

namespace Admin.Tests
{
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
        public static string CreateKey(HttpClient client)
        {
            string html = Save(client, "DemoProject", "1");
            return System.Text.RegularExpressions.Regex.Match(html, "MKWebRF_idWASActivation=(\\d+)").Groups[1].Value;
        }

        private static string Save(HttpClient client, string project, string number)
        {
            string page = client.GetStringAsync("CreateSerialnumber.aspx").Result;
            return KeysApp.Post(client, "CreateSerialnumber.aspx", page, new Dictionary<string, string>
            {
                { "ctl00$hfBtnAction", "save" }, { "ddlProjects", project }, { "ddlModules", "MOD01" },
                { "tbNumberOfSNs", number }, { "tbAmount", "1" }, { "tbMaxTries", "2" }, { "tbExternalID", "ORDER-7" }
            });
        }

        [Fact]
        public void CreatesThreeSerialNumbersAndLinksTheLastKey()
        {
            using (HttpClient client = keys.LoggedIn())
            {
                string html = Save(client, "DemoProject", "3");
                Assert.Contains("The serial numbers were created.", html);
                string[] shown = KeysApp.Text(html, "lblKeys").Split(new[] { "<br/>" }, System.StringSplitOptions.None);
                Assert.Equal(3, shown.Length);
                Assert.Contains("EditKey.aspx?MKWebRF_idWASActivation=", html);
                string modules = KeysApp.Ajax(client, "CreateSerialnumber", "DetermineModules", "{\"project\":\"DemoProject\"}");
                Assert.StartsWith("{\"value\":\"Main module (MOD01)_?_MOD01;#", modules);
            }
        }

        [Fact]
        public void TooManySerialNumbersAndAnUnknownProjectAreRefused()
        {
            using (HttpClient client = keys.LoggedIn())
            {
                string html = Save(client, "DemoProject", "1001");
                Assert.Contains("Number of serial numbers", KeysApp.Text(html, "lblError"));
                Assert.DoesNotContain("EditKey.aspx?MKWebRF_idWASActivation=", html);
                Assert.Equal("{\"value\":\"\",\"error\":null}", KeysApp.Ajax(client, "CreateSerialnumber", "DetermineModules", "{\"project\":\"NoSuchProject\"}"));
            }
        }
    }
}
