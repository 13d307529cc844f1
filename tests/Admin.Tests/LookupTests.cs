using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace Admin.Tests
{
    [Collection("keys")]
    public class LookupTests
    {
        private readonly KeysApp keys;

        public LookupTests(KeysApp keys)
        {
            this.keys = keys;
        }

        private static string Search(HttpClient client, string page, string text)
        {
            string html = KeysApp.Post(client, "Lookup.aspx", page, new Dictionary<string, string>
            {
                { "tbSearchvalue", text }, { "imgbtnSearch.x", "1" }, { "imgbtnSearch.y", "1" }
            }, string.Empty);
            return Regex.Match(html, "gvdevexLookup_g.*?</table>", RegexOptions.Singleline).Value;
        }

        [Fact]
        public void FindsACustomerHandsItToTheCallerAndFindsNoneForUnknownText()
        {
            keys.App.Exec("INSERT INTO tblCustomerInfo (AddressType, CompanyName, LastName, City) VALUES (1, 'Lookup Lumber', 'Ng', 'Chur')");
            using (HttpClient client = keys.LoggedIn())
            {
                client.GetStringAsync("CreateSerialnumber.aspx").Wait();
                KeysApp.Ajax(client, "CreateSerialnumber", "PrepareLookup", "{\"field\":\"Customer\"}");
                string page = client.GetStringAsync("Lookup.aspx").Result;
                string found = Search(client, page, "Lumber");
                Match link = Regex.Match(found, "href=\"(Lookup.aspx\\?MKWebRF_idCustomerInfo=(\\d+)[^\"]*)\">Lookup Lumber</a>");
                Assert.True(link.Success, found);
                Assert.DoesNotContain("<a ", Search(client, page, "zzz-nobody"));
                client.GetStringAsync("Lookup.aspx?MKWebRF_idCustomerInfo=" + link.Groups[2].Value + "&MKWebRF_CompanyName=Lookup%20Lumber").Wait();
                Assert.Equal("{\"value\":\"" + link.Groups[2].Value + "#Lookup Lumber\",\"error\":null}",
                    KeysApp.Ajax(client, "CreateSerialnumber", "GetLookupResult", "{\"field\":\"Customer\"}"));
            }
        }
    }
}
