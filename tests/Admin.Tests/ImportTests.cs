/*
 * Imports keys from CSV text through the import page and checks its summary against the rows
 * stored in tblWASActivation. Upload posts the form as multipart, as a browser does with a file
 * input, with project DemoProject and import type 2 fixed.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Xunit;

namespace Admin.Tests
{
    [Collection("keys")]
    public class ImportTests
    {
        private readonly KeysApp keys;

        public ImportTests(KeysApp keys)
        {
            this.keys = keys;
        }

        /// <summary>
        /// Uploads the CSV through the page's form as the browser does (multipart); the summary text.
        /// </summary>
        private static string Upload(HttpClient client, string csv)
        {
            string page = client.GetStringAsync("Import.aspx").Result;
            MultipartFormDataContent form = new MultipartFormDataContent();
            // Copies every hidden field of the loaded page, so the postback carries its state.
            foreach (KeyValuePair<string, string> field in ScriptedApp.HiddenFields(page))
            {
                form.Add(new StringContent(field.Value), field.Key);
            }
            Dictionary<string, string> values = new Dictionary<string, string>
            {
                { "ctl00$hfBtnAction", "start" }, { "ctl00$MainContent$ddlProjects", "DemoProject" }, { "ctl00$MainContent$ddlImporttype", "2" }
            };
            foreach (KeyValuePair<string, string> kv in values)
            {
                form.Add(new StringContent(kv.Value), kv.Key);
            }
            // The third argument sets the part's file name, which marks it as an uploaded file
            // rather than a plain value.
            form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(csv)), "ctl00$MainContent$uploadCSV", "keys.csv");
            string html = client.PostAsync("Import.aspx", form).Result.Content.ReadAsStringAsync().Result;
            return KeysApp.Text(html, "lblSummary");
        }

        [Fact]
        public void ImportsThreeKeys()
        {
            using (HttpClient client = keys.App.LoggedIn())
            {
                // The last row leaves MaxTries empty and still counts among the three imported
                // lines.
                string summary = Upload(client, "Entrykey;ModuleID;ExternalID;MaxTries\nIMP-A-1;MOD01;O-1;3\nIMP-A-2;MOD01;O-2;3\nIMP-A-3;MOD01;O-3;\n");
                Assert.StartsWith("3 lines imported without errors<br />0 ", summary);
                Assert.Equal("3", keys.App.Scalar("SELECT COUNT(*) FROM tblWASActivation WHERE Entrykey LIKE 'IMP-A-%' AND Keytype = 2 AND Projectname = 'DemoProject'"));
            }
        }

        [Fact]
        public void ABadLineIsNotImportedAndOfferedAsErrorFile()
        {
            using (HttpClient client = keys.App.LoggedIn())
            {
                // Of the three data rows, IMP-B-1 is good, the next has no Entrykey and the last
                // names module NOSUCH, so the summary reports 1 imported and 2 with errors.
                string summary = Upload(client, "Entrykey;ModuleID\nIMP-B-1;MOD01\n;MOD01\nIMP-B-3;NOSUCH\n");
                Assert.StartsWith("1 lines imported without errors<br />2 ", summary);
                Assert.Equal("1", keys.App.Scalar("SELECT COUNT(*) FROM tblWASActivation WHERE Entrykey LIKE 'IMP-B-%'"));
            }
        }
    }
}
