/*
 * Lets a logged-in user upgrade a subscription through the billing service. On first load it
 * checks access, localises the form, and adds monthly prices from the billing service to the
 * product captions. After the user confirms, it posts two JSON requests to that service. Page_Load
 * stores the session's LPWebFrontend in a field, and the later event handlers read the user's
 * language from it. The query-string values ctype, subscriptionid, productid, runningno and cid
 * drive the flow, and the monthly productid is mapped to its quaterly counterpart by
 * GetQuaterlyProductId. Each service response is wrapped into a one-item list and bound to its own
 * results grid.
 */
using System;
using System.Configuration;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;
using log4net;
using System.Net;
using System.IO;
using System.Reflection;
using MelriRa.helper;
using SelvaLix.Impl;
using Newtonsoft.Json;
using System.Web.Script.Serialization;
using DevExpress.Web;

public partial class AutoUpgradeSubscription : ActivationServerPage
{
    /// <summary>
    /// One log4net logger shared by every instance of this page, named after the declaring type.
    /// </summary>
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Reassigned from the session on every request in Page_Load. Page_Load runs before postback
    /// event handlers, so the handlers can read Language from it.
    /// </summary>
    MelriRa.LPWebFrontend lpwebfrontend;

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // When the session holds no LPWebFrontend this is null and the next user check throws.
            // The catch block then sees the null field and redirects with access denied.
            lpwebfrontend = (MelriRa.LPWebFrontend)Session["LPWebFrontend"];
            bool validUser = true;
            
            string type = Convert.ToString(Request.QueryString["ctype"]);
            // The ctype value "sup" is reserved for the user named supervisor; anyone else who
            // asks for it is sent back to Start.aspx.
            if (lpwebfrontend.userloggedin.User.Username != "supervisor" && type == "sup")
            {
                Response.Redirect("Start.aspx?access=denied");
            }

            validUser = IsUserValid(lpwebfrontend, "admin");

            log.Info("UpdateSubscription.aspx");

            // Everything below runs only when IsUserValid approved the user for the "admin" role;
            // otherwise the request is redirected.
            if (validUser.Equals(true))
            {                
                Master.Theme = (int)ASMaster.Themes.CONTENT_ENTRY;
                Session["ShowLPWASSidebar"] = "true";

                // Labels, prices and the initial button state are set only on the first GET,
                // because on postbacks the controls restore them from view state. Running the
                // price lookups again would append a second price suffix to the captions.
                if (!IsPostBack)
                {
                    FillLabels();                    
                    // Stays disabled until chkConfirmOrder_CheckedChanged enables it, so the two
                    // billing calls can't be sent before the order is confirmed.
                    btnAddSubscription.Enabled = false;
                    subscriptionIDTextBox.Text = Convert.ToString (Request.QueryString["subscriptionid"]);
                    // For ctype=admin the discount and subscription-ID rows are hidden; every
                    // other ctype, including a missing one, shows them.
                    FormLayout.FindItemOrGroupByName("DiscountId").Visible = type == "admin" ? false : true;
                    FormLayout.FindItemOrGroupByName("SubscriptionID").Visible = type == "admin" ? false : true;
                    // Both price lookups catch their own errors and show them in ErrorMessage, so
                    // a failed lookup does not stop the page from loading.
                    GetProductPriceCP();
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
            // A null field here means the session lookup failed. There is no language to localise
            // the error with, so the user is redirected instead.
            if (lpwebfrontend == null)
            {
                Response.Redirect("Start.aspx?access=denied");
            }
            ErrorMessage.Text = SelvaLix.service.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            ErrorMessage.Visible = true;
            InfoMessage.Visible = false;
        }
    }

    /// <summary>
    /// Reads the user's language from lpwebfrontend, so it may only be called after Page_Load has
    /// set that field. Each caption comes from a numeric text ID in LanguageCollection.
    /// </summary>
    protected void FillLabels()
    {
        this.FormLayout.FindItemOrGroupByName("UserData").Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6010);
        this.btnGetSubscription.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4180);
        this.btnAddSubscription.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 6002);
        this.chkConfirmOrder.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 6018);
        this.FormLayout.FindItemOrGroupByName("ProductId").Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 5000);
        this.FormLayout.FindItemOrGroupByName("SubscriptionID").Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 4181);
        this.FormLayout.FindItemOrGroupByName("DiscountId").Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6001);
        this.FormLayout.FindItemOrGroupByName("CurrentProduct").Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6011);
        this.FormLayout.FindItemOrGroupByName("UpgradedProduct").Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6012);
        this.FormLayout.FindItemOrGroupByName("ConfirmOrder").Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6026);
    }

    /// <summary>
    /// Init handler for a label inside a grid item template. It shows the quaterly product caption,
    /// including the price that GetProductPriceHosting put into quaterlySubTextBox.
    /// </summary>
    protected void SetProdName_Init(object sender, EventArgs e)
    {
        try
        {
            ASPxLabel lblSubscriptionName = sender as ASPxLabel;
            GridViewDataItemTemplateContainer container = lblSubscriptionName.NamingContainer as GridViewDataItemTemplateContainer;
            lblSubscriptionName.Text = quaterlySubTextBox.Text;
        }
        catch (Exception ex)
        { log.Error("SetProdName_Init Exception : " + ex.ToString()); }
    }

    /// <summary>
    /// Init handler for a label in the second grid's template. It copies the selected product's
    /// text, which already carries the price suffix added by GetProductPriceCP. With no selection,
    /// SelectedItem is null and the exception is only logged.
    /// </summary>
    protected void SetCPProdName_Init(object sender, EventArgs e)
    {
        try
        {
            ASPxLabel lblSubscriptionName = sender as ASPxLabel;
            GridViewDataItemTemplateContainer container = lblSubscriptionName.NamingContainer as GridViewDataItemTemplateContainer;
            lblSubscriptionName.Text = productIdComboBox.SelectedItem.Text;
        }
        catch (Exception ex)
        { log.Error("SetProdName_Init Exception : " + ex.ToString()); }
    }


    /// <summary>
    /// Sends two POSTs in a fixed order. The first updates the existing subscription item to the
    /// quaterly product derived from the query-string productid. The second adds the product chosen
    /// in productIdComboBox. If the first call or its parsing throws, the second is never sent and
    /// the catch hides both grids.
    /// </summary>
    protected void btnAddSubscription_Click(object sender, EventArgs e)
    {
        HttpWebRequest httpWebRequest = null;
        HttpWebResponse httpWebResponse = null;
        List<UpdateSubscriptionResult> subDetails;
        // Evaluated before the try, so a productid with no entry in GetQuaterlyProductId throws
        // KeyNotFoundException outside this handler's catch.
        string quaterlyProdId = GetQuaterlyProductId(Convert.ToString(Request.QueryString["productid"]));
        string url = MelriRa.helper.BillingService.Url + "subscription/updatesubscriptionitem";
        try
        {
            // ServicePointManager settings are static and apply to every later request in the
            // application domain, not just this one.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Accept = "application/json";
            // PreAuthenticate together with the Basic entry from GetCredential sends the
            // Authorization header on the first request instead of waiting for a 401 challenge.
            httpWebRequest.Credentials = GetCredential(url);
            httpWebRequest.PreAuthenticate = true;

            // The combo entry "None" is sent as an empty coupon code; any other selected value is
            // sent unchanged. With no selection, SelectedItem is null and the handler's catch
            // reports the exception.
            string discountCouponCode = Convert.ToString(discountIdComboBox.SelectedItem.Value) != "None" ? Convert.ToString(discountIdComboBox.SelectedItem.Value) : string.Empty;
            // Convert.ToInt32 on productid and runningno happens here before the request body is
            // built, so non-numeric values fail at this point and nothing is written to the
            // request stream.
            log.Debug("Auto Update Subscription Request - Subscription Id : " + Convert.ToString(Request.QueryString["subscriptionid"]) + " Product Id : " + Convert.ToInt32(quaterlyProdId).ToString() + " Running No : " + Convert.ToInt32(Request.QueryString["runningno"]).ToString() + " Discount Coupon Code : " + discountCouponCode);
            using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
            {
                // JavaScriptSerializer uses the anonymous type's property names as JSON keys, so
                // these names define the request contract with the billing service.
                string jsonRequest = new JavaScriptSerializer().Serialize(new
                {
                    SubscriptionId = Convert.ToString(Request.QueryString["subscriptionid"]),
                    RunningNo = Convert.ToInt32(Request.QueryString["runningno"]),
                    ProductId = Convert.ToInt32(quaterlyProdId),
                    Quantity = 3,
                    ExecutionPeriod = 0,
                    DiscountCouponCode = discountCouponCode,
                    Options = new { AllowDemotion = false, IgnoreContingents = false, ReverseProrate = false }
                });

              streamWriter.Write(jsonRequest);
              streamWriter.Close();              
            }

            // GetResponse throws WebException on an HTTP error status, so a rejected update lands
            // in the catch block.
            httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            var deserializeSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore };
            using (var streamReader = new StreamReader(httpWebResponse.GetResponseStream()))
            {
                var result = streamReader.ReadToEnd();
                // The service returns a single JSON object. Wrapping it in brackets turns it into
                // a one-element array, so the grid can bind to a list. For example,
                // {"PriceCurrencyId":...} becomes [{...}].
                subDetails = JsonConvert.DeserializeObject<List<UpdateSubscriptionResult>>("[" + result + "]", deserializeSettings);
                gridSubscriptionDetails.Visible = true;                
                ErrorMessage.Visible = false;
                gridSubscriptionDetails.DataSource = subDetails;
                gridSubscriptionDetails.DataBind();
                // Captions are set after DataBind because binding can create the columns. The
                // columns are looked up by field name, so they must match the
                // UpdateSubscriptionResult properties.
                gridSubscriptionDetails.Columns[0].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 4189);
                gridSubscriptionDetails.Columns["NextBillingCustomerGrossPrice"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6006);
                gridSubscriptionDetails.Columns["NextBillingCustomerVatPrice"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6007);
                gridSubscriptionDetails.Columns["NextBillingCustomerNetPrice"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6008);
                gridSubscriptionDetails.Columns["PriceCurrencyId"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6009);
                gridSubscriptionDetails.SettingsText.Title = LanguageCollection.getTextForID(lpwebfrontend.Language, 6013);
            }

            // The second call reuses the same variables but targets the add-item endpoint with a
            // new request object.
            url = MelriRa.helper.BillingService.Url + "subscription/addsubscriptionitem";
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Accept = "application/json";
            httpWebRequest.Credentials = GetCredential(url);
            httpWebRequest.PreAuthenticate = true;

            // Recomputed from the same combo value, so it always matches the coupon sent in the
            // update call.
            discountCouponCode = Convert.ToString(discountIdComboBox.SelectedItem.Value) != "None" ? Convert.ToString(discountIdComboBox.SelectedItem.Value) : string.Empty;
            log.Debug("Auto Add Subscription Item Request - Subscription Id : " + subscriptionIDTextBox.Text + " Product Id : " + Convert.ToInt32(productIdComboBox.SelectedItem.Value).ToString());
            
            using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
            {
                // This body has no RunningNo or ExecutionPeriod; it adds a new item to the
                // subscription instead of changing an existing one.
                string jsonRequest = new JavaScriptSerializer().Serialize(new
                {
                    SubscriptionId = Convert.ToString(Request.QueryString["subscriptionid"]),
                    ProductId = Convert.ToInt32(productIdComboBox.SelectedItem.Value),
                    Quantity = 3,
                    DiscountCouponCode = discountCouponCode,
                    Options = new { AllowDemotion = false, IgnoreContingents = false, ReverseProrate = false }
                });

                streamWriter.Write(jsonRequest);
                streamWriter.Close();                
            }

            httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            deserializeSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore };
            using (var streamReader = new StreamReader(httpWebResponse.GetResponseStream()))
            {
                var result = streamReader.ReadToEnd();
                // Uses the same bracket wrapping as the first response and binds to the second
                // grid.
                subDetails = JsonConvert.DeserializeObject<List<UpdateSubscriptionResult>>("[" + result + "]", deserializeSettings);
                gridCPSubscriptionDetails.Visible = true;
                ErrorMessage.Visible = false;
                gridCPSubscriptionDetails.DataSource = subDetails;
                gridCPSubscriptionDetails.DataBind();
                gridCPSubscriptionDetails.Columns[0].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 4189);
                gridCPSubscriptionDetails.Columns["NextBillingCustomerGrossPrice"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6006);
                gridCPSubscriptionDetails.Columns["NextBillingCustomerVatPrice"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6007);
                gridCPSubscriptionDetails.Columns["NextBillingCustomerNetPrice"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6008);
                gridCPSubscriptionDetails.Columns["PriceCurrencyId"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6009);
                gridCPSubscriptionDetails.SettingsText.Title = LanguageCollection.getTextForID(lpwebfrontend.Language, 6014);
            }
        }
        catch (Exception ex)
        {
            // Only ex.Message is logged and shown; the stack trace is not recorded. Both grids are
            // hidden, so a partly finished run shows no results.
            log.Error(" Auto Upgrade Add Subscription Error Message : " + ex.Message);
            ErrorMessage.Visible = true;
            gridCPSubscriptionDetails.Visible = false;
            gridSubscriptionDetails.Visible = false;
            ErrorMessage.Text = ex.Message;
            InfoMessage.Visible = false;
        }
    }

    /// <summary>
    /// Builds a CredentialCache that pairs this exact URL with Basic authentication. The user name
    /// and password are read from appSettings on every call.
    /// </summary>
    private CredentialCache GetCredential(string url)
    {
        CredentialCache credentials = new System.Net.CredentialCache();
        credentials.Add(new System.Uri(url), "Basic", new NetworkCredential(ConfigurationManager.AppSettings["CleverBridgeUsername"], ConfigurationManager.AppSettings["CleverBridgePassword"]));
        return credentials;
    }

    /// <summary>
    /// Navigates back to the subscription list that matches the caller: ManageSubscriptions for
    /// ctype=admin, GetSubscription otherwise.
    /// </summary>
    protected void btnGetSubscription_Click(object sender, EventArgs e)
    {
        string type = Convert.ToString(Request.QueryString["ctype"]);
        if (type == "admin")
            Response.Redirect("ManageSubscriptions.aspx");
        else
            Response.Redirect("GetSubscription.aspx");
    }

    protected void GetProductPriceCP()
    {
        // Requests prices in the cid currency for every product in the combo box, joined with
        // commas. For items 10 and 20 the URL ends "productids=10,20,".
        string getproductpriceurl = MelriRa.helper.BillingService.Url + "product/getproductprice?currencyids=" + Convert.ToString(Request.QueryString["cid"]) + "&productids=";
        foreach (DevExpress.Web.ListEditItem item in productIdComboBox.Items)
        {
            getproductpriceurl += Convert.ToString(item.Value) + ",";
        }
        try
        {
            HttpWebRequest httpWReq = null;
            HttpWebResponse httpWRsp = null;
            httpWReq = (HttpWebRequest)WebRequest.Create(getproductpriceurl);
            httpWReq.Method = "GET";
            httpWReq.ContentType = "application/json";
            httpWReq.Accept = "application/json";
            httpWReq.Credentials = GetCredential(getproductpriceurl);
            httpWReq.PreAuthenticate = true;
            var deserializeSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore };
            httpWRsp = (HttpWebResponse)httpWReq.GetResponse();
            using (var streamReader = new StreamReader(httpWRsp.GetResponseStream()))
            {
                var result = streamReader.ReadToEnd();
                // Prices are matched back to combo items by Id, so the order of the response does
                // not matter.
                GetProductPriceResponse productPrices = JsonConvert.DeserializeObject<GetProductPriceResponse>(result, deserializeSettings);
                IList<Product> productList = productPrices.Products;
                httpWRsp.Close();
                streamReader.Close();
                // For each returned product, every combo item with the same numeric value gets a
                // price suffix. For example, "Pro" with SinglePriceNet 9.99 and CurrencyId EUR
                // becomes "Pro (9.99EUR per month )". An empty ProductPrices list throws, and the
                // catch shows the error.
                foreach (Product productPrice in productList)
                {
                    foreach (DevExpress.Web.ListEditItem item in productIdComboBox.Items)
                    {                        
                        if (productPrice.Id == Convert.ToInt32(item.Value))                        
                            item.Text = item.Text + " (" + Convert.ToString(productPrice.ProductPrices[0].SinglePriceNet) + productPrice.ProductPrices[0].CurrencyId + " per month )";                        
                    }
                }
            }
        }
        catch (Exception ex)
        {
            log.Error(" Get Price Error Message : " + ex.Message);
            ErrorMessage.Visible = true;
            ErrorMessage.Text = "Error Message : " + ex.Message;
            InfoMessage.Visible = false;
        }
    }

    /// <summary>
    /// Fetches prices for the current monthly product and its quaterly counterpart in one request,
    /// then writes a caption with the price into each read-only text box.
    /// </summary>
    protected void GetProductPriceHosting()
    {
        string getproductpriceurl = MelriRa.helper.BillingService.Url + "product/getproductprice?currencyids=" + Convert.ToString(Request.QueryString["cid"]) + "&productids=";
        string monthlyProdId = Convert.ToString(Request.QueryString["productid"]);
        string quaterlyProdId = GetQuaterlyProductId(monthlyProdId);
        getproductpriceurl = getproductpriceurl + monthlyProdId + "," + quaterlyProdId;
        // The monthly name comes from the session. Replacing "monthly" with "quaterly"
        // (case-sensitive) gives the second caption, so "Web monthly" becomes "Web quaterly".
        string monthlyName = Convert.ToString(Session["MonthlyProdName"]);
        string quaterlyName = monthlyName.Replace("monthly", "quaterly");
        try
        {
            HttpWebRequest httpWReq = null;
            HttpWebResponse httpWRsp = null;
            httpWReq = (HttpWebRequest)WebRequest.Create(getproductpriceurl);
            httpWReq.Method = "GET";
            httpWReq.ContentType = "application/json";
            httpWReq.Accept = "application/json";
            httpWReq.Credentials = GetCredential(getproductpriceurl);
            httpWReq.PreAuthenticate = true;
            var deserializeSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore };
            httpWRsp = (HttpWebResponse)httpWReq.GetResponse();
            using (var streamReader = new StreamReader(httpWRsp.GetResponseStream()))
            {
                var result = streamReader.ReadToEnd();
                GetProductPriceResponse productPrices = JsonConvert.DeserializeObject<GetProductPriceResponse>(result, deserializeSettings);
                IList<Product> productList = productPrices.Products;
                httpWRsp.Close();
                streamReader.Close();
                // Any product whose Id is not the query-string productid is treated as the
                // quaterly one. If the response lacks a product, its text box keeps its previous
                // text.
                foreach (Product productPrice in productList)
                {
                    if (Convert.ToInt32(Request.QueryString["productid"]) == productPrice.Id)
                        monthlySubTextBox.Text = monthlyName + " (" + Convert.ToString(productPrice.ProductPrices[0].SinglePriceNet) + productPrice.ProductPrices[0].CurrencyId + " per month )";
                    else
                        quaterlySubTextBox.Text = quaterlyName + " (" + Convert.ToString(productPrice.ProductPrices[0].SinglePriceNet) + productPrice.ProductPrices[0].CurrencyId + " per month )";
                }
            }
        }
        catch (Exception ex)
        {
            log.Error(" Get Price Error Message : " + ex.Message);
            ErrorMessage.Visible = true;
            ErrorMessage.Text = "Error Message : " + ex.Message;
            InfoMessage.Visible = false;
        }
    }

    /// <summary>
    /// Looks up the quaterly product ID paired with a monthly product ID in a fixed table that is
    /// built again on every call. An ID outside the table throws KeyNotFoundException, and null
    /// throws ArgumentNullException.
    /// </summary>
    protected string GetQuaterlyProductId(string monthlyPID)
    {
        Dictionary<string, string> products = new Dictionary<string, string>();
        products.Add("112776", "167179");
        products.Add("112775", "167171");
        products.Add("147606", "167178");
        products.Add("145431", "167995");
        products.Add("145432", "167994");
        products.Add("145454", "167993");
        products.Add("145455", "167992");
        return products[monthlyPID];
    }

    /// <summary>
    /// Enables the add button only while the confirmation box is ticked. Unticking it disables the
    /// button again.
    /// </summary>
    protected void chkConfirmOrder_CheckedChanged(object sender, EventArgs e)
    {
        btnAddSubscription.Enabled = chkConfirmOrder.Checked;        
    }   

    /// <summary>
    /// Hides the base Master property with one typed as ASMaster, so Page_Load can set Theme
    /// without a cast. An invalid cast is thrown if the page uses a different master page.
    /// </summary>
    public new ASMaster Master
    {
        get { return (ASMaster)base.Master; }
    }
}
