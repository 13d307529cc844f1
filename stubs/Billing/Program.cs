// Stand-in for the billing service's REST API (Cleverbridge, https://rest.cleverbridge.com/) that the subscription
// pages of the admin app call; the web.config setting CleverBridgeUrl points at it. It runs on this machine only
// and answers the calls these pages make, in the JSON shapes of MelriRa's MelriRa.helper DTOs, from a JSON store:
// {"Subscriptions":[{..., "CustomerEmail":"..", "Items":[..]}], "Products":[{"Id":..,"ProductPrices":[..]}]}.
// Basic auth with the user and password given. Usage: Billing.exe <prefix> <store.json> <user> <password>.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Billing
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            string auth = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(args[2] + ":" + args[3]));
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                int status = 200;
                JObject answer;
                if (ctx.Request.Headers["Authorization"] != auth)
                {
                    status = 401;
                    ctx.Response.AddHeader("WWW-Authenticate", "Basic realm=\"billing\"");
                    answer = new JObject { ["ResultMessage"] = "Unauthorized" };
                }
                else
                {
                    lock (listener)
                    {
                        JObject store = JObject.Parse(File.ReadAllText(args[1]));
                        answer = Answer(ctx.Request, store, ref status);
                        File.WriteAllText(args[1], store.ToString());
                    }
                }
                byte[] body = Encoding.UTF8.GetBytes(answer.ToString());
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        private static JObject Answer(HttpListenerRequest request, JObject store, ref int status)
        {
            string path = request.Url.AbsolutePath.ToLowerInvariant();
            JArray subscriptions = (JArray)store["Subscriptions"];
            if (path.EndsWith("/subscription/getsubscriptionsbypurchase"))
            {
                string purchase = request.QueryString["purchaseid"];
                return Found(subscriptions.Where(s => s["Items"].Any(i => i["SubscriptionPurchaseItems"] != null
                    && i["SubscriptionPurchaseItems"].Any(p => (string)p["PurchaseId"] == purchase))), ref status);
            }
            if (path.EndsWith("/subscription/getsubscriptionsforcustomer"))
            {
                string email = request.QueryString["customeremail"];
                return Found(subscriptions.Where(s => string.Equals((string)s["CustomerEmail"], email, StringComparison.OrdinalIgnoreCase)), ref status);
            }
            if (path.EndsWith("/product/getproductprice"))
            {
                string[] ids = (request.QueryString["productids"] ?? "").Split(',');
                string[] currencies = (request.QueryString["currencyids"] ?? "").Split(',');
                return new JObject
                {
                    ["Products"] = new JArray(store["Products"].Where(p => ids.Contains((string)p["Id"])).Select(p => new JObject
                    {
                        ["Id"] = p["Id"], ["ProductPrices"] = new JArray(p["ProductPrices"].Where(c => currencies.Contains((string)c["CurrencyId"])))
                    })),
                    ["ResultMessage"] = "OK"
                };
            }
            JObject sent = JObject.Parse(new StreamReader(request.InputStream).ReadToEnd());
            // the pages name the same values differently: the first name sent counts
            Func<string, JToken> field = names => names.Split(',').Select(n => sent.GetValue(n, StringComparison.OrdinalIgnoreCase)).FirstOrDefault(v => v != null);
            JObject sub = (JObject)subscriptions.FirstOrDefault(s => (string)s["Id"] == (string)field("subscriptionId,partnerSubscriptionID"));
            if (sub == null || (path.EndsWith("/subscription/updatesubscriptionitem") && sub["Items"].All(i => (string)i["RunningNo"] != (string)field("runningNo"))))
            {
                status = 400;
                return new JObject { ["ResultMessage"] = "Subscription or item not found" };
            }
            if ((int)sub["Subscriptionstatus"] != 1)
            {
                status = 400;
                return new JObject { ["ResultMessage"] = "The subscription is not active" };
            }
            JArray items = (JArray)sub["Items"];
            JToken changed, item = null;
            if (path.EndsWith("/subscription/addsubscriptionitem"))
            {
                changed = new JObject
                {
                    ["SubscriptionId"] = sub["Id"], ["RunningNo"] = items.Count + 1, ["ProductId"] = field("productId,newProductId,newProductItemId,priceminormajorupgradeid"),
                    ["Quantity"] = field("quantity,NoOfLicenses"), ["Couponcode"] = field("discountCode,discountCouponCode,CouponCode,newDiscountsCouponCode"), ["IsCurrent"] = true, ["Version"] = 1, ["Status"] = 1
                };
            }
            else if (path.EndsWith("/subscription/updatesubscriptionitem"))
            {
                item = items.First(i => (string)i["RunningNo"] == (string)field("runningNo"));
                changed = item.DeepClone();
                changed["ProductId"] = field("productId,newProductId,newProductItemId,priceminormajorupgradeid") ?? changed["ProductId"];
                changed["Quantity"] = field("quantity,NoOfLicenses") ?? changed["Quantity"];
            }
            else
            {
                status = 404;
                return new JObject { ["ResultMessage"] = "Unknown call" };
            }
            // the price of the product in the subscription's currency, times the quantity
            string currency = (string)sub["CustomerCurrencyId"];
            JToken price = store["Products"].Where(p => (string)p["Id"] == (string)changed["ProductId"])
                .SelectMany(p => p["ProductPrices"]).FirstOrDefault(c => (string)c["CurrencyId"] == currency);
            if (price == null)
            {
                status = 400;
                return new JObject { ["ResultMessage"] = "The product has no price in " + currency };
            }
            if (item == null) items.Add(changed);
            else
            {
                changed["Version"] = (int)changed["Version"] + 1;
                item.Replace(changed);
            }
            // Both the alignment and the next-billing prices are the product's single net price
            // times the quantity, with VAT fixed at 0 and gross equal to net. The live billing
            // service works out tax for the customer, which this never does.
            decimal net = (decimal)price["SinglePriceNet"] * (decimal)changed["Quantity"];
            return new JObject
            {
                ["TransactionStatus"] = "Success", ["ResultMessage"] = "OK", ["PriceCurrencyId"] = currency,
                ["AlignmentCustomerNetPrice"] = net, ["AlignmentCustomerGrossPrice"] = net, ["AlignmentCustomerVatPrice"] = 0,
                ["NextBillingCustomerNetPrice"] = net, ["NextBillingCustomerGrossPrice"] = net, ["NextBillingCustomerVatPrice"] = 0
            };
        }

        private static JObject Found(System.Collections.Generic.IEnumerable<JToken> subscriptions, ref int status)
        {
            JArray found = new JArray(subscriptions);
            if (found.Count == 0)
            {
                status = 404;
                return new JObject { ["ResultMessage"] = "No subscription found" };
            }
            return new JObject { ["Subscriptions"] = found, ["ResultMessage"] = "OK" };
        }
    }
}
