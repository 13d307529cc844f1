/*
 * Exercises the key page's tabs and the licence-information page for keys made through
 * CreateSerialnumberTests.CreateKey. Tabs are opened by KeysApp.Click on the tab control with a
 * tab index. Grid turns the rendered grid into flat text, so assertions can match cell values that
 * sit side by side. The slot test writes a request and an active slot into the database, then
 * checks the usage grid, its Excel export, the delete command and the notice it leaves.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace Admin.Tests
{
    [Collection("keys")]
    public class EditKeyTests
    {
        private const string Tabs = "ctl00$MainContent$editKeyTabPage";
        private readonly KeysApp keys;

        public EditKeyTests(KeysApp keys)
        {
            this.keys = keys;
        }

        /// <summary>
        /// Takes the text from the grid's id plus _g up to the first &lt;/table&gt; (Singleline
        /// lets the dot cross line breaks), replaces every tag with a space and collapses runs of
        /// whitespace. For example, &lt;td&gt;Key type&lt;/td&gt;&lt;td&gt;Serial number&lt;/td&gt;
        /// becomes " Key type Serial number ". An absent grid gives an empty string.
        /// </summary>
        private static string Grid(string html, string id)
        {
            return Regex.Replace(Regex.Replace(Regex.Match(html, id + "_g.*?</table>", RegexOptions.Singleline).Value, "<[^>]+>", " "), "\\s+", " ");
        }

        [Fact]
        public void AnalyseKeyShowsWhatTheSerialNumberHolds()
        {
            using (HttpClient client = keys.App.LoggedIn())
            {
                string url = "EditKey.aspx?MKWebRF_idWASActivation=" + CreateSerialnumberTests.CreateKey(client) + "&PI=0";
                string page = client.GetStringAsync(url).Result;
                Assert.Contains("<td id=\"key_Projectname\">DemoProject</td>", page);
                // Clicking tab 4 renders the gvAnalyseKey grid that holds the analysis.
                string grid = Grid(KeysApp.Click(client, url, page, Tabs, "4"), "gvAnalyseKey");
                Assert.Contains("Key type Serial number", grid);
                Assert.Contains("Module MOD01 - Main module", grid);
            }
        }

        [Fact]
        public void LicenceInformationAnalysesAKeyOfAnyProject()
        {
            using (HttpClient client = keys.App.LoggedIn())
            {
                string key = keys.App.Scalar("SELECT Entrykey FROM tblWASActivation WHERE idWASActivation = @p0", CreateSerialnumberTests.CreateKey(client, "SecondProject", "MOD02"));
                string page = client.GetStringAsync("LricenceInformation.aspx").Result;
                // Both posts are built from the same GET, so the second is not a postback of the
                // first; even so, its error names SecondProject.
                string result = KeysApp.Post(client, "LricenceInformation.aspx", page, new Dictionary<string, string> { { "tbKey", key }, { "btnAnalyseKey", "Analyse key" } });
                Assert.Contains("Module: MOD02 - Switch<br />", KeysApp.Text(result, "lblResult"));
                string error = KeysApp.Post(client, "LricenceInformation.aspx", page, new Dictionary<string, string> { { "tbKey", "NO-KEY" }, { "btnAnalyseKey", "Analyse key" } });
                Assert.Contains("The key is no valid key of project SecondProject.", KeysApp.Text(error, "lblError"));
            }
        }

        [Fact]
        public void UnlockKeyNeedsTheSystemId()
        {
            using (HttpClient client = keys.App.LoggedIn())
            {
                string url = "EditKey.aspx?MKWebRF_idWASActivation=" + CreateSerialnumberTests.CreateKey(client) + "&PI=0";
                // The tab-6 response serves as the form for both posts below, so the second post
                // differs from the first only by the system id.
                string form = KeysApp.Click(client, url, client.GetStringAsync(url).Result, Tabs, "6");
                Dictionary<string, string> fields = new Dictionary<string, string>
                {
                    { "editKeyTabPage$customerNameTextBox", "ACME" }, { "editKeyTabPage$EmailTextBox", "it@acme.test" }, { "editKeyTabPage$btnSave", "Save" }
                };
                string refused = KeysApp.Post(client, url, form, fields);
                Assert.Contains("System ID is a required field!", refused);
                Assert.DoesNotContain("Activation key:", refused);
                fields["editKeyTabPage$SystemIDTextBox"] = "1A2B3C4D";
                // The key must be groups of five letters or digits joined by hyphens, with at
                // least two groups, e.g. AB12C-3DE4F.
                Assert.Matches("Activation key:</span> <span id=\"[^\"]*lblKeys\">[0-9A-Za-z]{5}(-[0-9A-Za-z]{5})+<", KeysApp.Post(client, url, form, fields));
            }
        }

        [Fact]
        public void DeactivatingASlotFreesItAndWritesANotice()
        {
            using (HttpClient client = keys.App.LoggedIn())
            {
                string id = CreateSerialnumberTests.CreateKey(client);
                keys.App.Exec("INSERT INTO tblWASRequest (Projectname, ModuleID, TheKey, RequestTime, Requesttype, Result, Hostname, IPAddress) "
                    + "SELECT Projectname, ModuleID, Entrykey, NOW(), 31, 0, 'PC-ONE', '10.0.0.1' FROM tblWASActivation WHERE idWASActivation = @p0", id);
                keys.App.Exec("INSERT INTO tblWASActivationSlot (idxWASActivation, idxRequestOfLastActivation, Hostname, Hosttype, NoOfActivations, Active) "
                    + "SELECT @p0, MAX(idWASRequest), 'PC-ONE', 0, 1, 1 FROM tblWASRequest", id);
                string url = "EditKey.aspx?MKWebRF_idWASActivation=" + id + "&PI=0";
                string usage = KeysApp.Click(client, url, client.GetStringAsync(url).Result, Tabs, "3");
                Assert.Contains("PC-ONE Windows 10.0.0.1", Grid(usage, "gvDeactivate"));
                // The export goes through the raw client because the answer is a binary file. The
                // hidden fields carry the page state, and the posted button name tells WebForms
                // which button was clicked.
                Dictionary<string, string> export = ScriptedApp.HiddenFields(usage);
                export[Tabs + "$btnGenExport"] = "Export";
                HttpResponseMessage xlsx = client.PostAsync(url, new FormUrlEncodedContent(export)).Result;
                // An .xlsx file is a ZIP archive, and its first two bytes are PK.
                Assert.Equal("PK", System.Text.Encoding.ASCII.GetString(xlsx.Content.ReadAsByteArrayAsync().Result, 0, 2));
                // Row 0 is the only slot, the PC-ONE one inserted above.
                string after = KeysApp.Click(client, url, usage, Tabs + "$gvDeactivate", "Delete|0");
                Assert.Contains("The installation was deactivated.", after);
                Assert.DoesNotContain("PC-ONE", Grid(after, "gvDeactivate"));
                // A fresh GET shows that the slot is gone from the stored data, not only from the
                // postback's own rendering.
                string again = KeysApp.Click(client, url, client.GetStringAsync(url).Result, Tabs, "3");
                Assert.DoesNotContain("PC-ONE", Grid(again, "gvDeactivate"));
                Assert.Contains("Deactivate license:", keys.App.Scalar("SELECT Text FROM tblNotice WHERE idxWASActivation = @p0", id));
            }
        }
    }
}
