// Stand-in for the billing service's REST API (Cleverbridge, https://rest.cleverbridge.com/) that the subscription
// pages of the admin app call; the web.config setting CleverBridgeUrl points at it. It runs on this machine only
// and answers the calls these pages make, in the JSON shapes of 001's MelriRa.helper DTOs, from a JSON store:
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
                return new JObject { ["Products"] = new JArray(store["Products"].Where(p => ids.Contains((string)p["Id"]))), ["ResultMessage"] = "OK" };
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
            JArray items = (JArray)sub["Items"];
            if (path.EndsWith("/subscription/addsubscriptionitem"))
            {
                items.Add(new JObject
                {
                    ["SubscriptionId"] = sub["Id"], ["RunningNo"] = items.Count + 1, ["ProductId"] = field("productId,newProductId,newProductItemId,priceminormajorupgradeid"),
                    ["Quantity"] = field("quantity,NoOfLicenses"), ["Couponcode"] = field("discountCode,discountCouponCode,CouponCode,newDiscountsCouponCode"), ["IsCurrent"] = true, ["Version"] = 1, ["Status"] = 1
                });
            }
            else if (path.EndsWith("/subscription/updatesubscriptionitem"))
            {
                JToken item = items.First(i => (string)i["RunningNo"] == (string)field("runningNo"));
                item["ProductId"] = field("productId,newProductId,newProductItemId,priceminormajorupgradeid") ?? item["ProductId"];
                item["Quantity"] = field("quantity,NoOfLicenses") ?? item["Quantity"];
                item["Version"] = (int)item["Version"] + 1;
            }
            else
            {
                status = 404;
                return new JObject { ["ResultMessage"] = "Unknown call" };
            }
            return new JObject { ["TransactionStatus"] = "Success", ["ResultMessage"] = "OK" };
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
