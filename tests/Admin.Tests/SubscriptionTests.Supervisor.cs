/*
 * Runs the pages that only the supervisor may open. Supervisor gives the seeded supervisor a known
 * password once and logs in. It then passes the two-factor page with a TOTP code computed from the
 * shared key. Change posts a product change for one subscription item and reads the billing
 * service's JSON store to confirm the item's new product.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using OtpNet;
using Xunit;

namespace Admin.Tests
{
    /// <summary>The supervisor-only pages, against the billing stand-in of SubscriptionTests.</summary>
    public partial class SubscriptionTests
    {
        private const string SupervisorPassword = "Sup#Test2026";
        /// <summary>
        /// The field is static because xUnit creates a new instance of the class for each test. It
        /// is null only until the first login; after that the password update is skipped and the
        /// kept key produces the codes.
        /// </summary>
        private static string key; // the two-factor key the first login set up

        /// <summary>Logs the supervisor in (test password hash set as Login.aspx hashes) through the two-factor page.</summary>
        private HttpClient Supervisor()
        {
            // The password is stored as the SHA-1 hash that HashPasswordForStoringInConfigFile
            // makes, and ChangePassword is cleared at the same time.
            HttpClient client = app.NewClient();
            if (key == null)
            {
                app.Exec("UPDATE tblUser SET Password = @p0, ChangePassword = 0 WHERE Username = 'supervisor'",
                    System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(SupervisorPassword, "sha1"));
            }
            HttpResponseMessage res = AdminApp.Login(client, "supervisor", SupervisorPassword);
            Assert.EndsWith("/TwoFactorAuth.aspx", res.RequestMessage.RequestUri.AbsolutePath);
            string html = res.Content.ReadAsStringAsync().Result;
            key = key ?? AcctApp.Span(html, "lblManualSetupCode");
            // ComputeTotp uses the current time step, so the code holds only while that step
            // lasts.
            AcctApp.Post(client, "TwoFactorAuth.aspx", html, "validate", "ctl00$MainContent$txtCode", new Totp(Base32Encoding.ToBytes(key)).ComputeTotp());
            return client;
        }

        private void Change(string page, string productId, string newProductId)
        {
            using (HttpClient client = Supervisor())
            {
                string url = page + "?subscriptionid=5001&productid=" + productId + "&runningno=1&cid=EUR";
                // Subscription 5001, item 1. The answer page must show a Success cell.
                string html = ConfForm.PostBack(client, url, "ctl00$MainContent$productIdComboBox", "1", "ctl00$MainContent$btnChange", "Change"); // the second product
                Assert.Contains("<td>Success</td>", html);
                // The store is read after the change: item RunningNo 1 of subscription 5001 must
                // now carry newProductId.
                JToken item = JObject.Parse(File.ReadAllText(billing.Store))["Subscriptions"].First(s => (int)s["Id"] == 5001)["Items"].First(i => (int)i["RunningNo"] == 1);
                Assert.Equal(newProductId, (string)item["ProductId"]);
            }
        }

        [Fact]
        public void ADeactivatedSubscriptionIsNotChanged()
        {
            using (HttpClient client = Supervisor())
            {
                string html = ConfForm.PostBack(client, "UpdateSubscription.aspx?subscriptionid=5004&productid=112776&runningno=1&cid=EUR",
                    "ctl00$MainContent$productIdComboBox", "1", "ctl00$MainContent$btnChange", "Change");
                // Subscription 5004 has status 2 in the store, and the service refuses the change
                // with 400. The regex takes the first text inside the content div, where the page
                // puts that message.
                Assert.Equal("The remote server returned an error: (400) Bad Request.", // the page's message, first in its content
                    System.Text.RegularExpressions.Regex.Match(html, "<div class=\"content\">\\s*([^<]*?)\\s*<").Groups[1].Value);
            }
        }

        [Fact]
        public void TheSupervisorChangesTheHostingProductOfAnItem()
        {
            Change("UpdateSubscription.aspx", "112776", "167179");
        }

        [Fact]
        public void TheSupervisorChangesThePortalProductOfAnItem()
        {
            Change("UpdateCPSubscription.aspx", "301", "302");
        }
    }
}
