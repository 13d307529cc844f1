/*
 * Runs an admin page that upgrades a hosting subscription from its monthly product to the paired
 * product from GetQuaterlyProductId, and adds a chosen hosting product to it through a billing web
 * service. On first load, Page_Load checks the session user and localizes captions. It then calls
 * GetProductPrice and GetProductPriceHosting, which write net prices into the current and upgraded
 * product boxes and the product combo items. Once the confirm box is ticked,
 * btnAddSubscription_Click posts an update-item request and then an add-item request, binding each
 * JSON reply to its own grid. Subscription, product, running number and currency ids all come from
 * the query string.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using DevExpress.Web;
using DevExpress.Web.Internal;
using System.Data.SqlClient;
using System.Configuration;
using System.Net;
using System.IO;
using Newtonsoft.Json;
using Google.Authenticator;
using MelriRa.helper;

/// <summary>
/// Upgrade customer subscription to respective hosting plan.
/// </summary>
public partial class AutoUpgradeHostingSubscription : ActivationServerPage
{
    /// <summary>
    /// Logger named after the declaring type, so entries from this page are grouped under the page
    /// class name.
    /// </summary>
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Session-held frontend object, reloaded on every Page_Load; FillLabels, the click handler and
    /// the grid captions read its Language, so it must be set before any of them run.
    /// </summary>
    private MelriRa.LPWebFrontend lpwebfrontend;  

    /// <summary>
    /// Validates access, then on the first request only fills captions and prices; postbacks keep
    /// the control state built here.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // A missing session entry leaves this null, so the username check below throws and the
            // catch block redirects to the start page.
            lpwebfrontend = (MelriRa.LPWebFrontend)Session["LPWebFrontend"];
            bool accessAllowed = true;
            string user = Convert.ToString(Request.QueryString["ctype"]);

            // A non-supervisor asking for the supervisor view (ctype=sup) is sent away before the
            // general admin check runs.
            if (lpwebfrontend.userloggedin.User.Username != "supervisor")
            {
                if (user == "sup")
                    Response.Redirect("Start.aspx?access=denied");
            }

            // The result of the supervisor test above is overwritten here, so the admin check
            // alone decides whether the page renders.
            accessAllowed = IsUserValid(lpwebfrontend, "admin");
            log.Info("UpdateSubscription.aspx");
            if (accessAllowed)
            {
                Master.Theme = 2;
                Session["ShowLPWASSidebar"] = "true";
                // Guarded by !IsPostBack so the price suffixes are appended to the combo item
                // texts once, not again on every postback.
                if (!IsPostBack)
                {
                    FillLabels();
                    // The order button stays disabled until chkConfirmOrder_CheckedChanged sees
                    // the confirm box ticked.
                    btnAddSubscription.Enabled = false;
                    subscriptionIDTextBox.Text = Convert.ToString(Request.QueryString["subscriptionid"]);
                    // When ctype is "admin" the discount and subscription id fields are hidden;
                    // any other ctype, including none, shows them.
                    FormLayout.FindItemOrGroupByName("DiscountId").Visible = (user == "admin") ? false : true;
                    FormLayout.FindItemOrGroupByName("SubscriptionID").Visible = (user == "admin") ? false : true;

                    // Both price lookups catch their own web errors and show them in ErrorMessage.
                    // The monthly-to-paired id lookup in GetProductPrice runs outside its try, so
                    // an unknown or missing productid ends up in the catch below.
                    GetProductPrice();
                    GetProductPriceHosting();
                }
            }
            else
            {
                log.Debug("Access Denied!");
                Response.Redirect("Start.aspx?access=denied");
            }
        }
        catch (Exception ex)
        {
            log.Error("AddSubscription.Page_Load causes an exception: ", ex);
            // Without a session object there is no language for the error text, so the user is
            // redirected instead.
            if (lpwebfrontend == null)
            {
                Response.Redirect("Start.aspx?access=denied");
            }
            // With a session present, the failure is shown as the localized "unexpected.error"
            // text and the info message is hidden.
            this.ErrorMessage.Text = SelvaLix.service.LPWASLanguageCollection.getErrorText(this.lpwebfrontend.Language, "unexpected.error");
            this.ErrorMessage.Visible = true;
            this.InfoMessage.Visible = false;
        }
    }

    /// <summary>
    /// Sets button, checkbox and form item captions from numeric text ids in the user's language;
    /// the layout items are looked up by name, so renaming one in markup breaks this lookup.
    /// </summary>
    protected void FillLabels()
    {
        FormLayout.FindItemOrGroupByName("UserData").Caption = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 6019);
        btnGetSubscription.Text = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 4180);
        btnAddSubscription.Text = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 6002);
        chkConfirmOrder.Text = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 6018);

        FormLayout.FindItemOrGroupByName("ProductId").Caption = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 6015);
        FormLayout.FindItemOrGroupByName("SubscriptionID").Caption = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 4181);
        FormLayout.FindItemOrGroupByName("DiscountId").Caption = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 6001);
        FormLayout.FindItemOrGroupByName("CurrentProduct").Caption = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 6011);
        FormLayout.FindItemOrGroupByName("UpgradedProduct").Caption = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 6012);
        FormLayout.FindItemOrGroupByName("ConfirmOrder").Caption = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 6026);
    }

    /// <summary>
    /// Sends two requests in sequence: an update that switches the item to the paired product, then
    /// an add for the hosting product chosen in productIdComboBox. Each reply goes to its own grid.
    /// If the update fails, the add is never sent. If only the add fails, the catch hides both
    /// grids even though the update already succeeded.
    /// </summary>
    protected void btnAddSubscription_Click(System.Object sender, System.EventArgs e)
    {
        HttpWebRequest request = null;
        HttpWebResponse response = null;
        List<MelriRa.helper.UpdateSubscriptionResult> lstupdateSubscriptionResult;

        // Runs before the try, so an unmapped productid throws out of this handler rather than
        // into its catch block.
        string productid = GetQuaterlyProductId(Convert.ToString(Request.QueryString["productid"]));
        string url = MelriRa.helper.BillingService.Url + "subscription/updatesubscriptionitem";

        try
        {
            // ServicePointManager settings apply to the whole application domain, not just this
            // request, and force TLS 1.2 for outgoing connections.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Accept = "application/json";
            request.Credentials = GetCredential(url);
            request.PreAuthenticate = true;

            // A missing selection throws here and is reported by the catch; the "None" entry is
            // sent as an empty coupon code.
            string discountCouponCode = (Convert.ToString(this.discountIdComboBox.SelectedItem.Value) != "None") ? Convert.ToString(this.discountIdComboBox.SelectedItem.Value) : string.Empty;
            // Convert.ToInt32 turns a missing runningno into 0, so the logged and posted running
            // number defaults to 0.
            log.Debug("Auto Update Subscription Request - Subscription Id : " + Convert.ToString(Request.QueryString["subscriptionid"]) + " Product Id : " + Convert.ToInt32(productid).ToString() + " Running No : " + Convert.ToInt32(Request.QueryString["runningno"]).ToString() + " Discount Coupon Code : " + discountCouponCode);

            using (StreamWriter stw = new StreamWriter(request.GetRequestStream()))
            {
                // Property names of the anonymous object become the JSON field names the billing
                // service receives, so they must keep this exact spelling and casing.
                string json = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(new
                {
                    subscriptionId = Convert.ToString(Request.QueryString["subscriptionid"]),
                    runningNo = Convert.ToInt32(Request.QueryString["runningno"]),
                    newProductId = Convert.ToInt32(productid),
                    typeOfBehaviour = 3,
                    subscriptionItemTimeSpanId = 0,
                    discountCouponCode = discountCouponCode,
                    optionalParametersForUpdatingSubscriptionItem = new
                    {
                        reverseChargeApplies = false,
                        revealSubscription = false,
                        treatAsProRated = false
                    }
                });

                stw.Write(json);
                stw.Close();
            }

            // A non-success HTTP status surfaces as a WebException, whose message the catch shows
            // in ErrorMessage.
            response = (HttpWebResponse)request.GetResponse();

            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };

            using (StreamReader sr = new StreamReader(response.GetResponseStream()))
            {
                string result = sr.ReadToEnd();

                // The reply is a single JSON object; wrapping it in brackets turns it into a
                // one-element array, so the grid can bind to a list.
                lstupdateSubscriptionResult = JsonConvert.DeserializeObject<List<MelriRa.helper.UpdateSubscriptionResult>>("[" + result + "]", settings);
                gridSubscriptionDetails.Visible = true;
                ErrorMessage.Visible = false;
                gridSubscriptionDetails.DataSource = lstupdateSubscriptionResult;
                gridSubscriptionDetails.DataBind();
                gridSubscriptionDetails.Columns[0].Caption = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 4189);
                gridSubscriptionDetails.Columns["NextBillingCustomerGrossPrice"].Caption = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 6006);
                gridSubscriptionDetails.Columns["NextBillingCustomerVatPrice"].Caption = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 6007);
                gridSubscriptionDetails.Columns["NextBillingCustomerNetPrice"].Caption = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 6008);
                gridSubscriptionDetails.Columns["PriceCurrencyId"].Caption = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 6009);
                gridSubscriptionDetails.SettingsText.Title = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 6013);
            }

            // Reuses the request and response variables for the add-item call; the update result
            // above stays bound to gridSubscriptionDetails.
            url = MelriRa.helper.BillingService.Url + "subscription/addsubscriptionitem";

            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Accept = "application/json";
            request.Credentials = GetCredential(url);
            request.PreAuthenticate = true;

            discountCouponCode = (Convert.ToString(this.discountIdComboBox.SelectedItem.Value) != "None") ? Convert.ToString(this.discountIdComboBox.SelectedItem.Value) : string.Empty;
            // Only the subscription id and product id are logged for this call; the coupon code is
            // sent but not logged.
            log.Debug("Auto Add Subscription Item Request - Subscription Id : " + this.subscriptionIDTextBox.Text + " Product Id : " + Convert.ToInt32(this.productIdComboBox.SelectedItem.Value).ToString());

            using (StreamWriter stw = new StreamWriter(request.GetRequestStream()))
            {
                // The subscription id comes from the query string, while the logged id comes from
                // subscriptionIDTextBox; both are filled from the same query value on first load.
                string json = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(new
                {
                    partnerSubscriptionID = Convert.ToString(Request.QueryString["subscriptionid"]),
                    ProductID = Convert.ToInt32(this.productIdComboBox.SelectedItem.Value),
                    NoOfLicenses = 3,
                    CouponCode = discountCouponCode,
                    OptionalParams = new
                    {
                        reverseChargeApplies = false,
                        revealSubscription = false,
                        treatAsProRated = false
                    }
                });

                stw.Write(json);
                stw.Close();
            }

            response = (HttpWebResponse)request.GetResponse();

            var settings1 = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };

            using (StreamReader sr = new StreamReader(response.GetResponseStream()))
            {
                string result = sr.ReadToEnd();

                // Same bracket-wrapping as the update reply; a different grid and a different
                // title text id keep the two results apart.
                lstupdateSubscriptionResult = JsonConvert.DeserializeObject<List<MelriRa.helper.UpdateSubscriptionResult>>("[" + result + "]", settings1);
                gridCPSubscriptionDetails.Visible = true;
                ErrorMessage.Visible = false;
                gridCPSubscriptionDetails.DataSource = lstupdateSubscriptionResult;
                gridCPSubscriptionDetails.DataBind();
                gridCPSubscriptionDetails.Columns[0].Caption = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 4189);
                gridCPSubscriptionDetails.Columns["NextBillingCustomerGrossPrice"].Caption = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 6006);
                gridCPSubscriptionDetails.Columns["NextBillingCustomerVatPrice"].Caption = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 6007);
                gridCPSubscriptionDetails.Columns["NextBillingCustomerNetPrice"].Caption = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 6008);
                gridCPSubscriptionDetails.Columns["PriceCurrencyId"].Caption = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 6009);
                gridCPSubscriptionDetails.SettingsText.Title = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 6014);
            }
        }
        catch (Exception ex)
        {
            // Only ex.Message is logged and shown, not the stack trace or the response body.
            log.Error(" Auto Upgrade Add Subscription Error Message : " + ex.Message);
            this.ErrorMessage.Visible = true;
            this.gridCPSubscriptionDetails.Visible = false;
            this.gridSubscriptionDetails.Visible = false;
            this.ErrorMessage.Text = ex.Message;
            this.InfoMessage.Visible = false;
        }
    }

    /// <summary>
    /// Builds a new cache for each call, registering Basic credentials from app settings for
    /// exactly this URL, so each request URL gets its own entry.
    /// </summary>
    private CredentialCache GetCredential(string url)
    {
        CredentialCache credentialCache = new CredentialCache();
        credentialCache.Add(new Uri(url), "Basic", new NetworkCredential(ConfigurationManager.AppSettings["CleverBridgeUsername"], ConfigurationManager.AppSettings["CleverBridgePassword"]));
        return credentialCache;
    }

    /// <summary>
    /// Returns to the list page that matches the caller type: ManageSubscriptions.aspx for admin,
    /// GetSubscription.aspx otherwise.
    /// </summary>
    protected void btnGetSubscription_Click(object sender, EventArgs e)
    {
        string user = Convert.ToString(Request.QueryString["ctype"]);
        if (user == "admin")
            Response.Redirect("ManageSubscriptions.aspx");
        else
            Response.Redirect("GetSubscription.aspx");
    }

    /// <summary>
    /// Asks the price service for every hosting product listed in productIdComboBox, in the
    /// query-string currency, then appends each net price to the matching item text.
    /// </summary>
    protected void GetProductPriceHosting()
    {
        // For combo values 10 and 20 and cid 1, the loop below produces
        // "product/getproductprice?currencyids=1&productids=10,20,".
        string url = MelriRa.helper.BillingService.Url + "product/getproductprice?currencyids=" + Convert.ToString(Request.QueryString["cid"]) + "&productids=";

        foreach(DevExpress.Web.ListEditItem items in this.productIdComboBox.Items)
        {
            url = url + Convert.ToString(items.Value) + ",";
        }

        try
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;

            request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.ContentType = "application/json";
            request.Accept = "application/json";
            request.Credentials = GetCredential(url);
            request.PreAuthenticate = true;

            //Read JSON and Parase 
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };

            response = (HttpWebResponse)request.GetResponse();
            using (StreamReader sr = new StreamReader(response.GetResponseStream()))
            {
                string result = sr.ReadToEnd();
                // Null values and unknown JSON members are ignored, so extra fields in the reply
                // do not break parsing.
                GetProductPriceResponse productPriceResponse = JsonConvert.DeserializeObject<GetProductPriceResponse>(result, settings);

                IList<Product> productPrice = productPriceResponse.Products;

                response.Close();
                sr.Close();

                // Only ProductPrices[0] is read; with one currency requested, that is taken as the
                // price for that currency. Items with no price in the reply keep their text
                // unchanged.
                foreach (Product p in productPrice)
                {
                    foreach (DevExpress.Web.ListEditItem items in this.productIdComboBox.Items)
                    {
                        // If p.Id is 10, SinglePriceNet is 4.5 and CurrencyId is C, item "Plan"
                        // becomes "Plan (4.5C per month )". SetCPProdName_Init later shows this
                        // decorated text in the grid.
                        if (p.Id == Convert.ToInt32(items.Value))
                            items.Text = items.Text + " (" + Convert.ToString(p.ProductPrices[0].SinglePriceNet) + p.ProductPrices[0].CurrencyId + " per month )";
                    }
                }
            }
        }
        catch (Exception ex)
        {
            log.Error(" Get Price Error Message : " + ex.Message);
            this.ErrorMessage.Visible = true;
            this.ErrorMessage.Text = "Error Message : " + ex.Message;
            this.InfoMessage.Visible = false;
        }
    }

    /// <summary>
    /// Fetches prices for the current monthly product and its paired product in one call, and
    /// writes them into the two read-only product boxes.
    /// </summary>
    protected void GetProductPrice()
    {
        string url = MelriRa.helper.BillingService.Url + "product/getproductprice?currencyids=" + Convert.ToString(Request.QueryString["cid"]) + "&productids=";
        string monthlyProductId = Convert.ToString(Request.QueryString["productid"]);
        string quaterlyProductId = GetQuaterlyProductId(monthlyProductId);

        // A monthly id of 112776 adds "112776,167179" to the URL through the table in
        // GetQuaterlyProductId.
        url = url + monthlyProductId + "," + quaterlyProductId;

        string monthlyProdName = Convert.ToString(Session["MonthlyProdName"]);
        // The replace is case-sensitive, so "Plan monthly" becomes "Plan quaterly" but "Plan
        // Monthly" stays as it is. A missing session name gives an empty string.
        string quaterlyProdName = monthlyProdName.Replace("monthly", "quaterly");

        try
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;

            request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.ContentType = "application/json";
            request.Accept = "application/json";
            request.Credentials = GetCredential(url);
            request.PreAuthenticate = true;

            //Read JSON and Parase 
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };

            response = (HttpWebResponse)request.GetResponse();
            using (StreamReader sr = new StreamReader(response.GetResponseStream()))
            {
                string result = sr.ReadToEnd();
                GetProductPriceResponse productPriceResponse = JsonConvert.DeserializeObject<GetProductPriceResponse>(result, settings);

                IList<Product> productPrice = productPriceResponse.Products;

                response.Close();
                sr.Close();

                // Any product whose id differs from the query productid is treated as the paired
                // one, so a reply with extra products would overwrite quaterlySubTextBox with the
                // last of them.
                foreach (Product p in productPrice)
                {
                    // quaterlySubTextBox is read later by SetProdName_Init, so its text here
                    // becomes the product name in the update result grid.
                    if (Convert.ToInt32(Request.QueryString["productid"]) == p.Id)
                        this.monthlySubTextBox.Text = monthlyProdName + " (" + Convert.ToString(p.ProductPrices[0].SinglePriceNet) + p.ProductPrices[0].CurrencyId + " per month )";
                    else
                        this.quaterlySubTextBox.Text = quaterlyProdName + " (" + Convert.ToString(p.ProductPrices[0].SinglePriceNet) + p.ProductPrices[0].CurrencyId + " per month )";
                }
            }
        }
        catch (Exception ex)
        {
            log.Error(" Get Price Error Message : " + ex.Message);
            this.ErrorMessage.Visible = true;
            this.ErrorMessage.Text = "Error Message : " + ex.Message;
            this.InfoMessage.Visible = false;
        }
    } 

    /// <summary>
    /// Maps a monthly product id to its paired id through a fixed table rebuilt on each call; it is
    /// used both for the price query and for newProductId in the update request.
    /// </summary>
    protected string GetQuaterlyProductId(string monthlyPID)
    {
        Dictionary<string, string> d = new Dictionary<string, string>();

        d.Add("112776", "167179");
        d.Add("112775", "167171");
        d.Add("147606", "167178");
        d.Add("145431", "167995");
        d.Add("145432", "167994");
        d.Add("145454", "167993");
        d.Add("145455", "167992");

        // The Dictionary indexer throws KeyNotFoundException for an id not in the table, and
        // ArgumentNullException when productid is absent from the query string.
        return d[monthlyPID];
    }

    /// <summary>
    /// Enables the order button only while the confirm box is ticked; unticking it disables the
    /// button again.
    /// </summary>
    protected void chkConfirmOrder_CheckedChanged(object sender, EventArgs e)
    {
        btnAddSubscription.Enabled = chkConfirmOrder.Checked;
    }

    /// <summary>
    /// Init handler for a label inside a gridSubscriptionDetails template; it shows the upgraded
    /// product text, not a value from the data row.
    /// </summary>
    protected void SetProdName_Init(object sender, EventArgs e)
    {
        try
        {
            DevExpress.Web.ASPxLabel label = sender as DevExpress.Web.ASPxLabel;
            DevExpress.Web.GridViewDataItemTemplateContainer container = label.NamingContainer as DevExpress.Web.GridViewDataItemTemplateContainer;
            // Depends on quaterlySubTextBox already holding its text, which GetProductPrice sets
            // on first load and postbacks restore. Errors are only logged, so the label stays
            // blank.
            label.Text = this.quaterlySubTextBox.Text;
        }
        catch (Exception ex)
        {
            log.Error("SetProdName_Init Exception : " + ex);
        }
    }

    /// <summary>
    /// Init handler for a label in the gridCPSubscriptionDetails template, showing the selected
    /// hosting product with the price suffix from GetProductPriceHosting.
    /// </summary>
    protected void SetCPProdName_Init(object sender, EventArgs e)
    {
        try
        {
            DevExpress.Web.ASPxLabel label = sender as DevExpress.Web.ASPxLabel;
            DevExpress.Web.GridViewDataItemTemplateContainer container = label.NamingContainer as DevExpress.Web.GridViewDataItemTemplateContainer;
            // With no item selected, SelectedItem is null and the exception is logged under the
            // SetProdName_Init name, leaving the label empty.
            label.Text = this.productIdComboBox.SelectedItem.Text;
        }
        catch (Exception ex)
        {
            log.Error("SetProdName_Init Exception : " + ex);
        }
    }
}
