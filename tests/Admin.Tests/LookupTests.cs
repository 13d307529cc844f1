/*
 * Drives the lookup dialog the way CreateSerialnumber.aspx uses it. PrepareLookup sets up the
 * Customer field before Lookup.aspx is opened, then a search or a new address fills the result,
 * and GetLookupResult hands it back as id#name. The second test then creates a key with that
 * customer and checks the link row in tblCustomerInfoWASActivation.
 */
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

        /// <summary>
        /// Clicks the image button by posting its .x and .y click coordinates, as a browser does
        /// for an image input. Returns only the result grid's markup, from its id up to the first
        /// &lt;/table&gt;.
        /// </summary>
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
            using (HttpClient client = keys.App.LoggedIn())
            {
                // The create page is loaded and PrepareLookup is called for Customer before the
                // lookup opens; the lookup page then must show the select status.
                client.GetStringAsync("CreateSerialnumber.aspx").Wait();
                KeysApp.Ajax(client, "CreateSerialnumber", "PrepareLookup", "{\"field\":\"Customer\"}");
                string page = client.GetStringAsync("Lookup.aspx").Result;
                Assert.Contains("value=\"select\" name=\"txtStatus\"", page);
                string found = Search(client, page, "Lumber");
                // Group 1 is the whole link and group 2 is the customer id used for the selection
                // below.
                Match link = Regex.Match(found, "href=\"(Lookup.aspx\\?MKWebRF_idCustomerInfo=(\\d+)[^\"]*)\">Lookup Lumber</a>");
                Assert.True(link.Success, found);
                Assert.DoesNotContain("<a ", Search(client, page, "zzz-nobody"));
                // Opening the lookup with the id and company name selects that customer, and
                // GetLookupResult then returns them as id#name.
                client.GetStringAsync("Lookup.aspx?MKWebRF_idCustomerInfo=" + link.Groups[2].Value + "&MKWebRF_CompanyName=Lookup%20Lumber").Wait();
                Assert.Equal("{\"value\":\"" + link.Groups[2].Value + "#Lookup Lumber\",\"error\":null}",
                    KeysApp.Ajax(client, "CreateSerialnumber", "GetLookupResult", "{\"field\":\"Customer\"}"));
            }
        }

        [Fact]
        public void StoresACustomerAddedInTheLookupAndLinksItToTheNewKey()
        {
            using (HttpClient client = keys.App.LoggedIn())
            {
                client.GetStringAsync("CreateSerialnumber.aspx").Wait();
                KeysApp.Ajax(client, "CreateSerialnumber", "PrepareLookup", "{\"field\":\"Customer\"}");
                string page = client.GetStringAsync("Lookup.aspx").Result;
                Assert.Contains("Create address or reseller", page);
                // Posting with lbSave as the event target saves the new-address grid. Here r0c1
                // and r3c1 hold the company name and the city, and the answer's status must be
                // done.
                Assert.Contains("value=\"done\" name=\"txtStatus\"", KeysApp.Post(client, "Lookup.aspx", page, new Dictionary<string, string>
                {
                    { "__EVENTTARGET", "lbSave" }, { "ddmbNewFields$r0c1", "Added Alder" }, { "ddmbNewFields$r3c1", "Aarau" }
                }, string.Empty));
                string result = KeysApp.Ajax(client, "CreateSerialnumber", "GetLookupResult", "{\"field\":\"Customer\"}");
                // The stored row is found by the values typed in, with AddressType 1, and its id
                // must match the lookup result.
                string id = keys.App.Scalar("SELECT idCustomerInfo FROM tblCustomerInfo WHERE CompanyName = 'Added Alder' AND City = 'Aarau' AND AddressType = 1");
                Assert.Equal("{\"value\":\"" + id + "#Added Alder\",\"error\":null}", result);
                // hfCustomerResult carries the customer id that gets linked to the new key; this
                // post skips DetermineModules and the key is still created.
                string html = KeysApp.Post(client, "CreateSerialnumber.aspx", client.GetStringAsync("CreateSerialnumber.aspx").Result, new Dictionary<string, string>
                {
                    { "ctl00$hfBtnAction", "save" }, { "ddlProjects", "DemoProject" }, { "ddlModules", "MOD01" }, { "tbNumberOfSNs", "1" },
                    { "tbAmount", "1" }, { "tbMaxTries", "2" }, { "hfCustomerResult", id }, { "tbCustomer", "Added Alder" }
                });
                string key = Regex.Match(html, "MKWebRF_idWASActivation=(\\d+)").Groups[1].Value;
                Assert.Equal(id, keys.App.Scalar("SELECT idxCustomerInfo FROM tblCustomerInfoWASActivation WHERE idxWASActivation = @p0", key));
            }
        }

        [Fact]
        public void SearchHelpShowsItsTextsAndTheHelpLink()
        {
            using (HttpClient client = keys.App.LoggedIn())
            {
                string page = client.GetStringAsync("SearchHelpInfo.aspx").Result;
                Assert.Contains("<span id=\"lblBody4\">More in the</span>", page);
                Assert.Contains("target=\"_blank\">online help</a>", page);
            }
        }
    }
}
