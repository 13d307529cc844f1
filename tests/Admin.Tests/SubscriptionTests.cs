/*
 * Tests the subscription pages of the admin app against a billing service started in-process.
 * BillingStandIn writes a JSON store with three subscriptions and four products to a temp file. It
 * then starts the service on a background thread with that store. xUnit creates it once for the
 * class and hands it, with the shared AdminApp, to every test. The tests search, follow the add
 * actions and order, upgrade or change items, then read the store file to see what the service
 * recorded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using Xunit;

namespace Admin.Tests
{
    /// <summary>
    /// The billing stand-in (stubs/Billing) on the address of the setting CleverBridgeUrl, with one stored subscription.
    /// </summary>
    public sealed class BillingStandIn
    {
        /// <summary>
        /// A GUID in the file name gives each fixture its own store, so runs never write into each
        /// other's file.
        /// </summary>
        public string Store { get; } = Path.Combine(Path.GetTempPath(), "as3-billing-" + System.Guid.NewGuid().ToString("N") + ".json");

        public BillingStandIn()
        {
            // Subscription 5001 is active with three of product 300 and purchase 900100 in
            // interval 12. That purchase is how a search by order number finds it. 5002 holds one
            // item of 112776 to be upgraded, and 5004 has status 2. Product 301 has a USD and an
            // EUR price, and the EUR subscriptions use 49.5.
            File.WriteAllText(Store, "{\"Subscriptions\":[{\"Id\":5001,\"Subscriptionstatus\":1,\"CustomerId\":77,\"CustomerEmail\":\"buyer@localhost\","
                + "\"CustomerCurrencyId\":\"EUR\",\"NextBillingDate\":\"2027-01-01T00:00:00\",\"StartDate\":\"2026-01-01T00:00:00\",\"LastIntervalNo\":12,"
                + "\"Items\":[{\"SubscriptionId\":5001,\"RunningNo\":1,\"Quantity\":3,\"ProductId\":300,\"ProductName\":\"AS Standard\",\"IsCurrent\":true,\"Version\":1,"
                + "\"SubscriptionPurchaseItems\":[{\"PurchaseId\":900100,\"PurchaseItemRunningNo\":1,\"SubscriptionIntervalNo\":12}]}]},"
                + "{\"Id\":5002,\"Subscriptionstatus\":1,\"CustomerId\":78,\"CustomerCurrencyId\":\"EUR\",\"Items\":[{\"SubscriptionId\":5002,\"RunningNo\":1,"
                + "\"Quantity\":1,\"ProductId\":112776,\"ProductName\":\"Hosting monthly\",\"IsCurrent\":true,\"Version\":1}]},"
                + "{\"Id\":5004,\"Subscriptionstatus\":2,\"CustomerCurrencyId\":\"EUR\",\"Items\":[{\"SubscriptionId\":5004,\"RunningNo\":1,\"Quantity\":1,\"ProductId\":112776,\"Version\":1}]}],\"Products\":[{\"Id\":112776,\"ProductPrices\":[{\"CurrencyId\":\"EUR\",\"SinglePriceNet\":20}]},"
                + "{\"Id\":167179,\"ProductPrices\":[{\"CurrencyId\":\"EUR\",\"SinglePriceNet\":18}]},{\"Id\":301,\"ProductPrices\":[{\"CurrencyId\":\"USD\",\"SinglePriceNet\":55},{\"CurrencyId\":\"EUR\",\"Quantity\":1,\"SinglePriceNet\":49.5}]},"
                + "{\"Id\":302,\"ProductPrices\":[{\"CurrencyId\":\"EUR\",\"SinglePriceNet\":99}]}]}");
            // The thread is a background thread, so it does not keep the test process alive. Main
            // is started and never joined, and it takes the listen address, the store path and two
            // more arguments.
            new Thread(() => Billing.Program.Main(new[] { "http://127.0.0.1:48195/", Store, "as3billing", "billing#local" })) { IsBackground = true }.Start();
        }
    }

    [Collection("admin")]
    public partial class SubscriptionTests : IClassFixture<BillingStandIn>
    {
        private readonly AdminApp app;

        private readonly BillingStandIn billing;

        public SubscriptionTests(AdminApp app, BillingStandIn billing)
        {
            this.app = app;
            this.billing = billing;
        }

        /// <summary>
        /// Logs in as admin in a new client and posts the search form. by is the search type: the
        /// tests use 0 for order number and 1 for e-mail. The result page's HTML is returned.
        /// </summary>
        private string Search(string by, string value)
        {
            using (HttpClient client = app.NewClient())
            {
                AdminApp.Login(client, "admin", AdminApp.AdminPassword);
                return ConfForm.PostBack(client, "ManageSubscriptions.aspx", "ctl00$MainContent$searchTypeComboBox", by,
                    "ctl00$MainContent$subscriptionIDTextBox", value, "ctl00$MainContent$btnGetSubscription", "Get");
            }
        }

        [Fact]
        public void ASubscriptionIsFoundByOrderNumberAndByEMail()
        {
            string html = Search("0", "900100");
            // Order 900100 resolves to subscription 5001 through its purchase item. The row shows
            // id, customer and currency, and later the status and last interval 12.
            Assert.Matches("<td>5001</td><td>77</td><td>EUR</td>.*<td>Active</td><td>12</td>", html);
            Assert.Contains("<td>AS Standard</td>", html);
            Assert.Contains(">900100</span>", html);
            Assert.Matches("<td>5001</td><td>77</td><td>EUR</td>", Search("1", "buyer@localhost"));
        }

        [Fact]
        public void TheAddActionsOfAFoundSubscriptionOpenTheirPages()
        {
            using (HttpClient client = app.NewClient())
            {
                AdminApp.Login(client, "admin", AdminApp.AdminPassword);
                string html = ConfForm.PostBack(client, "ManageSubscriptions.aspx", "ctl00$MainContent$searchTypeComboBox", "0",
                    "ctl00$MainContent$subscriptionIDTextBox", "900100", "ctl00$MainContent$btnGetSubscription", "Get");
                // The unchanged result page is posted once more, so the grids must still render
                // after a round trip.
                html = ConfForm.PostBackFrom(client, "ManageSubscriptions.aspx", html); // the grids keep rows and captions
                Assert.Matches("(?s)<th[^>]*>Subscription ID</th>.*<td>5001</td><td>77</td><td>EUR</td>", html);
                // Copies the current form, overwrites it with the name/value pairs taken two at a
                // time, and posts it. It returns path and query of the final request, which is
                // where any redirect led. A list of odd length would index past its end.
                Func<string[], string> landing = nameValues =>
                {
                    Dictionary<string, string> fields = ConfForm.Fields(html);
                    for (int i = 0; i < nameValues.Length; i += 2) fields[nameValues[i]] = nameValues[i + 1];
                    return client.PostAsync("ManageSubscriptions.aspx", new FormUrlEncodedContent(fields)).Result.RequestMessage.RequestUri.PathAndQuery;
                };
                // The Add button puts the currency into the target's query. The grid's New command
                // below does not.
                Assert.Equal("/AddSubscription.aspx?subscriptionid=5001&cid=EUR&ctype=admin", landing(new[] { "ctl00$MainContent$btnAddSubscription", "Add" }));
                Assert.Equal("/AddSubscription.aspx?subscriptionid=5001&ctype=admin",
                    landing(new[] { "__EVENTTARGET", "ctl00$MainContent$gridSubscriptionDetails", "__EVENTARGUMENT", "New" }));
            }
        }

        [Fact]
        public void AnUnknownOrderShowsTheAnswerOfTheService()
        {
            // Order 123 is not in the store, so the service answers 404 and the page prints that
            // message in its ErrorMessage label.
            Assert.Equal("Error Message : The remote server returned an error: (404) Not Found.", ConfForm.Label(Search("0", "123"), "ErrorMessage"));
        }

        [Fact]
        public void AnItemIsAddedToTheSubscriptionAfterTheOrderIsConfirmed()
        {
            using (HttpClient client = app.NewClient())
            {
                AdminApp.Login(client, "admin", AdminApp.AdminPassword);
                string url = "AddSubscription.aspx?subscriptionid=5001&cid=EUR&ctype=admin";
                string html = client.GetStringAsync(url).Result;
                // Product 301 is offered at its EUR price because the subscription's currency is
                // EUR; the USD price does not appear.
                Assert.Contains("Activation server (49.5EUR per month )", html);
                // The confirm box is posted back on its own, as EVENTTARGET, before Add is pressed
                // on the page that results.
                html = ConfForm.PostBackFrom(client, url, html, "ctl00$MainContent$chkConfirmOrder", "on", "__EVENTTARGET", "ctl00$MainContent$chkConfirmOrder");
                html = ConfForm.PostBackFrom(client, url, html, "ctl00$MainContent$btnAddSubscription", "Add");
                // The quantity of 3 matches the three of the subscription's existing item.
                Assert.Contains("<td>Success</td><td>148.5</td><td>0</td><td>148.5</td>", html); // 3 x 49.5 EUR
                Assert.Contains("\"ProductId\": 301", File.ReadAllText(billing.Store));
            }
        }

        [Fact]
        public void AMonthlyItemIsUpgradedAndThePortalItemAdded()
        {
            using (HttpClient client = app.NewClient())
            {
                AdminApp.Login(client, "admin", AdminApp.AdminPassword);
                string url = "AutoUpgradeSubscription.aspx?subscriptionid=5002&cid=EUR&productid=112776&runningno=1&ctype=admin";
                string html = client.GetStringAsync(url).Result;
                // 18 is the EUR price of 167179, the product offered in place of 112776.
                Assert.Contains(" (18EUR per month )", html);
                html = ConfForm.PostBackFrom(client, url, html, "ctl00$MainContent$chkConfirmOrder", "on", "__EVENTTARGET", "ctl00$MainContent$chkConfirmOrder");
                html = ConfForm.PostBackFrom(client, url, html, "ctl00$MainContent$btnAddSubscription", "Add");
                // Two Success rows are expected: one for upgrading the item and one for adding the
                // portal item.
                Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(html, "<td>Success</td>").Count);
                // Spaces and line breaks are removed so the checks do not depend on how the store
                // is indented. This is also why Hosting monthly appears as Hostingmonthly below.
                string store = File.ReadAllText(billing.Store).Replace(" ", "").Replace("\r", "").Replace("\n", "");
                // The upgraded item keeps RunningNo 1 and now holds product 167179, quantity 3 and
                // Version 2.
                Assert.Contains("\"RunningNo\":1,\"Quantity\":3,\"ProductId\":167179,\"ProductName\":\"Hostingmonthly\",\"IsCurrent\":true,\"Version\":2", store);
                Assert.Contains("\"SubscriptionId\":5002,\"RunningNo\":2,\"ProductId\":301,\"Quantity\":3", store);
            }
        }

        [Fact]
        public void OnlyTheSupervisorMayChangeASubscription()
        {
            using (HttpClient client = app.NewClient())
            {
                AdminApp.Login(client, "admin", AdminApp.AdminPassword);
                foreach (string page in new[] { "UpdateSubscription.aspx", "UpdateCPSubscription.aspx" })
                {
                    // The admin is sent to Start.aspx with access=denied for both change pages.
                    HttpResponseMessage res = client.GetAsync(page + "?subscriptionid=5003&productid=112776&runningno=1&cid=EUR").Result;
                    Assert.Equal("/Start.aspx?access=denied", res.RequestMessage.RequestUri.PathAndQuery);
                }
            }
        }
    }
}
