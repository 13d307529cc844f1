/*
 * Tests the activation lists of ManageActivations.aspx, switching grids with the showgrid query
 * value and narrowing them by project and key. Callback imitates a grid callback: it opens a tab
 * of the key list, ticks the rows of the given activations and posts the command with an optional
 * value field. The tests then read the changed columns and the notices back from the database.
 * Keys come from CreateSerialnumberTests.CreateKey, so each one starts with maximum uses of 2.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace Admin.Tests
{
    [Collection("keys")]
    public class ManageActivationsTests
    {
        private const string Url = "ManageActivations.aspx?showgrid=activations";
        private const string Tabs = "ctl00$MainContent$keyListTabPage";
        private readonly KeysApp keys;

        public ManageActivationsTests(KeysApp keys)
        {
            this.keys = keys;
        }

        /// <summary>
        /// Opens the tab of the grid, ticks the rows of the given activations and sends the grid's callback; the answer.
        /// </summary>
        private string Callback(HttpClient client, string tab, string grid, string argument, string[] ids, string field = null, string value = null)
        {
            // The project filter limits the grid to DemoProject, where CreateKey puts its keys.
            string filter = Url + "&project=DemoProject";
            string page = KeysApp.Click(client, filter, client.GetStringAsync(filter).Result, Tabs, tab);
            List<KeyValuePair<string, string>> form = new List<KeyValuePair<string, string>>();
            foreach (KeyValuePair<string, string> hidden in ScriptedApp.HiddenFields(page))
            {
                // The page's own event fields are dropped because the form is a list and would
                // otherwise send both pairs.
                if (hidden.Key != "__EVENTTARGET" && hidden.Key != "__EVENTARGUMENT")
                {
                    form.Add(hidden);
                }
            }
            form.Add(new KeyValuePair<string, string>("__EVENTTARGET", Tabs + "$" + grid));
            // The argument is sent as CB| followed by the command, e.g. CB|Lock.
            form.Add(new KeyValuePair<string, string>("__EVENTARGUMENT", "CB|" + argument));
            if (field != null)
            {
                form.Add(new KeyValuePair<string, string>(Tabs + "$" + field, value));
            }
            // The search for rows starts at the grid itself, so selection boxes of other grids on
            // the page are not counted.
            string rows = page.Substring(page.IndexOf(grid + "_g"));
            foreach (string id in ids)
            {
                // Counts the grid's selection boxes before the key's text and subtracts one, which
                // gives the index of the row holding the key. A key in the third row has three
                // boxes before it, so its index is 2. The key must be on the rendered grid;
                // otherwise IndexOf gives -1 and Substring throws.
                int row = Regex.Matches(rows.Substring(0, rows.IndexOf(keys.App.Scalar("SELECT Entrykey FROM tblWASActivation WHERE idWASActivation = @p0", id))), grid + "\\$sel\" value=").Count - 1;
                // Each ticked row adds another $sel pair under the same name, which is why the
                // form is a list and not a dictionary.
                form.Add(new KeyValuePair<string, string>(Tabs + "$" + grid + "$sel", row.ToString()));
            }
            return client.PostAsync(filter, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void ListsTheActivationsFiltersThemByKeyAndExportsThem()
        {
            using (HttpClient client = keys.App.LoggedIn())
            {
                string id = CreateSerialnumberTests.CreateKey(client);
                string key = keys.App.Scalar("SELECT Entrykey FROM tblWASActivation WHERE idWASActivation = @p0", id);
                Assert.Contains(key, client.GetStringAsync(Url).Result);
                // The count is 1 only while the first 11 characters of the key match just this
                // activation.
                string filtered = client.GetStringAsync(Url + "&key=" + key.Substring(0, 11)).Result;
                Assert.Contains("lblStatus\">1 Activations", filtered);
                Assert.Contains(key, filtered);
                Assert.Contains("lblStatus\">0 Activations", client.GetStringAsync(Url + "&key=NO-SUCH-KEY").Result);
                // The export answers with a ZIP-based file, whose text starts with PK.
                Assert.StartsWith("PK", KeysApp.Post(client, Url, filtered, new Dictionary<string, string> { { "btnGenExport", "Export" } }));
            }
        }

        [Fact]
        public void LocksTwoSelectedActivationsAtOnceAndSaysSo()
        {
            using (HttpClient client = keys.App.LoggedIn())
            {
                string first = CreateSerialnumberTests.CreateKey(client);
                string second = CreateSerialnumberTests.CreateKey(client);
                // Tab 2 holds gvMassLockKey, and one Lock command locks both ticked keys.
                string answer = Callback(client, "2", "gvMassLockKey", "Lock", new[] { first, second });
                Assert.Equal("2", keys.App.Scalar("SELECT COUNT(*) FROM tblWASActivation WHERE IsLocked = 1 AND idWASActivation IN (@p0, @p1)", first, second));
                Assert.Contains("{\"cpMessage\":\"The selected keys were updated.\"}", answer);
                // The answer carries cpMessage together with a script that shows it in an alert on
                // the grid's client object.
                Assert.Contains("(function (s, e) { if (s.cpMessage) alert(s.cpMessage); })(window['ctl00_MainContent_keyListTabPage_gvMassLockKey']", answer);
            }
        }

        [Fact]
        public void SetsOnlineCheckDaysAndMaximumUsesOfTheSelectedKeyWithNotices()
        {
            using (HttpClient client = keys.App.LoggedIn())
            {
                string id = CreateSerialnumberTests.CreateKey(client);
                // Without a day count, the callback only asks for one; the same call with 45 then
                // saves it.
                Assert.Contains("{\"cpMessage\":\"Enter the number of days between online licence checks.\"}", Callback(client, "3", "gvOnlineChecks", "SaveOC", new[] { id }));
                Assert.Contains("value=\"Save online checks\"", Callback(client, "3", "gvOnlineChecks", "SaveOC", new[] { id }, "txtOnlineCheckVal", "45"));
                Assert.Equal("45", keys.App.Scalar("SELECT CheckLicenceDays FROM tblWASActivation WHERE idWASActivation = @p0", id));
                Callback(client, "5", "gvKeyIDUsage", "SaveMKIU", new[] { id }, "txtKeyIdUsageVal", "5");
                Assert.Equal("5", keys.App.Scalar("SELECT MaxTries FROM tblWASActivation WHERE idWASActivation = @p0", id));
                // Notices are read in insert order; the maximum uses started at 2 from CreateKey
                // and became 5.
                Assert.Equal("Days between online licence checks set to 45|Maximum uses of the key changed from 2 to 5",
                    keys.App.Scalar("SELECT GROUP_CONCAT(Text ORDER BY idNotice SEPARATOR '|') FROM tblNotice WHERE idxWASActivation = @p0", id));
            }
        }

        [Fact]
        public void MetricsTabListsOnlyMetricsCalls()
        {
            // Two requests share key K-M, one of type 61 and one of type 31, and the metrics tab
            // may show only the first.
            keys.App.Exec("INSERT INTO tblWASRequest (Projectname, TheKey, RequestTime, Requesttype, Result, Hostname) "
                + "VALUES ('DemoProject', 'K-M', NOW(), 61, 0, 'METRICS-PC'), ('DemoProject', 'K-M', NOW(), 31, 0, 'ACTIVATING-PC')");
            using (HttpClient client = keys.App.LoggedIn())
            {
                string url = "ManageActivations.aspx?showgrid=requests&key=K-M";
                string page = KeysApp.Click(client, url, client.GetStringAsync(url).Result, "ctl00$MainContent$transactionsTabPage", "1");
                string grid = Regex.Match(page, "gvMetricsTransactions_g.*?</table>", RegexOptions.Singleline).Value;
                Assert.Contains("METRICS-PC", grid);
                Assert.DoesNotContain("ACTIVATING-PC", grid);
            }
        }

        [Fact]
        public void LicenceFileKeyLinksToItsKeyPage()
        {
            using (HttpClient client = keys.App.LoggedIn())
            {
                string id = CreateSerialnumberTests.CreateKey(client);
                keys.App.Exec("INSERT INTO tblLicValueSet (LVSName, Code, Created) VALUES ('linked.lic', 'L-1', NOW())");
                keys.App.Exec("INSERT INTO tblLVSActivation (idxLicValueSet, idxWASActivation) SELECT MAX(idLicValueSet), @p0 FROM tblLicValueSet", id);
                string key = keys.App.Scalar("SELECT Entrykey FROM tblWASActivation WHERE idWASActivation = @p0", id);
                // The licence-file grid must link the key's text to its EditKey page by the
                // activation id.
                Assert.Contains("href=\"EditKey.aspx?MKWebRF_idWASActivation=" + id + "&amp; PI=0\">" + key + "</a>",
                    client.GetStringAsync("ManageActivations.aspx?showgrid=licencefiles&key=" + key).Result);
            }
        }
    }
}
