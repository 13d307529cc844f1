using System.Collections.Generic;
using System.Net.Http;
using Xunit;

namespace Admin.Tests
{
    [Collection("keys")]
    public class DeactivateModuleTests
    {
        private readonly KeysApp keys;

        public DeactivateModuleTests(KeysApp keys)
        {
            this.keys = keys;
        }

        [Fact]
        public void ShowsTheKeyAndAsksForTheDeactivationToken()
        {
            using (HttpClient client = keys.LoggedIn())
            {
                string id = CreateSerialnumberTests.CreateKey(client);
                string url = "DeactivateModule.aspx?idWasActivation=" + id;
                string page = client.GetStringAsync(url).Result;
                Assert.Contains("lblModuleIDTxt\">MOD01</span>", page);
                Assert.Contains("ddmbInstCodes_DM$r13c4", page);
                string html = KeysApp.Post(client, url, page, new Dictionary<string, string> { { "ctl00$hfBtnAction", "save" }, { "hfIdWASActivation", id } });
                Assert.Equal("Please specify Deactivation token!", KeysApp.Text(html, "lblError"));
            }
        }
    }
}
