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

        [Fact]
        public void ListsTheActivationsAndFiltersThemByKey()
        {
            using (HttpClient client = keys.LoggedIn())
            {
                string id = CreateSerialnumberTests.CreateKey(client);
                string key = keys.Scalar("SELECT Entrykey FROM tblWASActivation WHERE idWASActivation = @p0", id);
                Assert.Contains(key, client.GetStringAsync(Url).Result);
                string filtered = client.GetStringAsync(Url + "&key=" + key.Substring(0, 11)).Result;
                Assert.Contains("lblStatus\">1 Activations", filtered);
                Assert.Contains(key, filtered);
                Assert.Contains("lblStatus\">0 Activations", client.GetStringAsync(Url + "&key=NO-SUCH-KEY").Result);
            }
        }

        [Fact]
        public void LocksTwoSelectedActivationsAtOnce()
        {
            using (HttpClient client = keys.LoggedIn())
            {
                string first = CreateSerialnumberTests.CreateKey(client);
                string second = CreateSerialnumberTests.CreateKey(client);
                string filter = Url + "&project=DemoProject";
                string tab = KeysApp.Post(client, filter, client.GetStringAsync(filter).Result,
                    new Dictionary<string, string> { { "__EVENTTARGET", Tabs }, { "__EVENTARGUMENT", "2" } });
                List<KeyValuePair<string, string>> form = new List<KeyValuePair<string, string>>();
                foreach (Match m in Regex.Matches(tab, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                {
                    if (m.Groups[1].Value != "__EVENTTARGET" && m.Groups[1].Value != "__EVENTARGUMENT")
                    {
                        form.Add(new KeyValuePair<string, string>(m.Groups[1].Value, System.Net.WebUtility.HtmlDecode(m.Groups[2].Value)));
                    }
                }
                form.Add(new KeyValuePair<string, string>("__EVENTTARGET", Tabs + "$gvMassLockKey"));
                form.Add(new KeyValuePair<string, string>("__EVENTARGUMENT", "CB|Lock"));
                string grid = tab.Substring(tab.IndexOf("gvMassLockKey_g"));
                foreach (string id in new[] { first, second })
                {
                    int row = Regex.Matches(grid.Substring(0, grid.IndexOf(keys.Scalar("SELECT Entrykey FROM tblWASActivation WHERE idWASActivation = @p0", id))), "gvMassLockKey\\$sel\" value=").Count - 1;
                    form.Add(new KeyValuePair<string, string>(Tabs + "$gvMassLockKey$sel", row.ToString()));
                }
                client.PostAsync(filter, new FormUrlEncodedContent(form)).Wait();
                Assert.Equal("2", keys.Scalar("SELECT COUNT(*) FROM tblWASActivation WHERE IsLocked = 1 AND idWASActivation IN (@p0, @p1)", first, second));
            }
        }
    }
}
