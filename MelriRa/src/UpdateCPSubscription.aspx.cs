/*
 * Lets the supervisor change the product of one existing subscription through the billing
 * service's REST API. The subscription id, current product id, currency id and running number come
 * from the query string set by the GetSubscription page. On the first GET, the current product is
 * preselected and GetProductPriceCP appends monthly prices to both product lists. The change
 * button then posts an update request and binds the single returned result to the grid. Both HTTP
 * calls authenticate with Basic credentials built by GetCredential from application settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using SelvaLix.Domain.Entities;
using DevExpress.Data.Filtering;
using DevExpress.Web;
using log4net;
using SelvaLix.service;
using MySql.Data.MySqlClient;
using SelvaLix.Domain.Services;

using System.Net;
using System.IO;
using System.Configuration;
using System.Web;
using Newtonsoft.Json;
using MelriRa.helper;
using System.Web.Script.Serialization;

public partial class UpdateCPSubscription : ActivationServerPage
{
    #region Logging

    // This is the logger for this page
    private static readonly ILog log =
       LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    #endregion


    /// <summary>
    /// Loaded from the session in Page_Load. The click handler and the price lookup both use it for
    /// the language.
    /// </summary>
    private MelriRa.LPWebFrontend lpwebfrontend;

    /// <summary>
    /// Initially fill the labels with the text of the given language
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {

        try
        {

            // Every later step dereferences this object, so a missing session entry ends up in the
            // catch block below.
            lpwebfrontend = (MelriRa.LPWebFrontend)Session["LPWebFrontend"];
            bool isUserValid = true;

            // Only the account named "supervisor" may use this page. All others are sent back to
            // the start page.
            if (lpwebfrontend.userloggedin.User.Username != "supervisor")
            {
                Response.Redirect("Start.aspx?access=denied");
            }

            //Checking for the user , whether valid user or not
            isUserValid = this.IsUserValid(this.lpwebfrontend, "admin");

            log.Info("UpdateSubscription.aspx");

            // Load the controls only if the user validation is success
            if (isUserValid)
            {
                // Theme and sidebar are set on every request, postbacks included.
                this.Master.Theme = (int)ASMaster.Themes.Black;
                Session["ShowLPWASSidebar"] = "true";
                if (!IsPostBack)
                {
                    // The query-string values are read only on the first GET. Postbacks keep the
                    // text box contents.
                    subscriptionIDTextBox.Text = Convert.ToString(Request.QueryString["subscriptionid"]);
                    var ProductID = Convert.ToString(Request.QueryString["productid"]);
                    log.Debug("Update Subscription input from get subscription - Subscription Id : "
                        + subscriptionIDTextBox.Text + " Current Product Id : " + ProductID);


                    // Selection is by string comparison of item values, so a product id that
                    // matches no item leaves nothing selected.
                    foreach (DevExpress.Web.ListEditItem item in currentproductIdComboBox.Items)
                    {
                        if (item.Value.ToString() == ProductID)
                        {
                            item.Selected = true;
                        }                      

                    }
                    // Prices are added after the preselection and only on the first load, so the
                    // item texts are extended once.
                    GetProductPriceCP();
                    
                }

            }
            else
            {
                // Reached when IsUserValid rejects the user for the "admin" role.
                log.Debug("Access Denied!");
                Response.Redirect("Start.aspx?access=denied");
            }

        }
        catch (Exception ex)
        {

            // When the session object is missing, the user is redirected instead of being shown
            // the error text.
            log.Error("UpdateSubscription.Page_Load causes an exception: ", ex);
            if (lpwebfrontend == null)
            {
                Response.Redirect("Start.aspx?access=denied");
            }
            ErrorMessage.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            ErrorMessage.Visible = true;
            InfoMessage.Visible = false;
        }

    } // Page_LoadEnds

    /// <summary>
    /// Change Subscription button click event
    /// </summary>
    protected void btnChangeSubscription_Click(object sender, EventArgs e)
    {

        HttpWebRequest httpWReq = null;
        HttpWebResponse httpWRes = null;
        List<UpdateSubscriptionResult> subscriptionRootObject_resp;
        // Same billing base URL as the price lookup, with a different endpoint.
        string URL = MelriRa.helper.BillingService.Url + "subscription/updatesubscriptionitem";
        try
        {
            System.Net.ServicePointManager.Expect100Continue = true;
            // ServicePointManager settings are process-wide, so this forces TLS 1.2 for every
            // later request in the application.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            httpWReq = (HttpWebRequest)WebRequest.Create(URL);
            httpWReq.Method = "POST"; 
            httpWReq.ContentType = "application/json";
            httpWReq.Accept = "application/json";
            httpWReq.Credentials = GetCredential(URL);
            // Credentials are bound to this exact URL in GetCredential. PreAuthenticate lets them
            // be sent with the request.
            httpWReq.PreAuthenticate = true;


            // The discount list uses the value "None" for no discount, which the API receives as
            // an empty coupon code.
            var discountcodeval = Convert.ToString(discountIdComboBox.SelectedItem.Value) != "None" ?  Convert.ToString(discountIdComboBox.SelectedItem.Value) : string.Empty;

            log.Debug("Update Subscription Request - Subscription Id : "
                        + subscriptionIDTextBox.Text + " Product Id : " + Convert.ToInt32(productIdComboBox.SelectedItem.Value) + " Running No : " + Convert.ToInt32(Request.QueryString["runningno"])
                        + " Discount Coupon Code : " + discountcodeval);
            //HTTP POST
            using (var streamWriter = new StreamWriter(httpWReq.GetRequestStream()))
            {
                // Action 3 with a zero extension asks the service to switch the item identified by
                // the running number to the selected product. The options ask for a validation
                // email, no new API key and real payment.
                var requestparam = new
                {
                    subscriptionid = subscriptionIDTextBox.Text,
                    runningno = Convert.ToInt32(Request.QueryString["runningno"]),
                    priceminormajorupgradeid = Convert.ToInt32(productIdComboBox.SelectedItem.Value),
                    action = 3,
                    extensionPeriodInDays = 0,
                    discountCouponCode = discountcodeval,
                    options = new
                    {
                        autoResendValidationDataEmail = true,
                        createApiKeyIfNoneExists = false,
                        fakePayment = false
                    }
                };

                var serial = new JavaScriptSerializer();
                string json = serial.Serialize(requestparam);              

                streamWriter.Write(json);
                streamWriter.Close();
            }
            // Non-success HTTP statuses make GetResponse throw, so they are reported through the
            // catch block.
            httpWRes = (HttpWebResponse)httpWReq.GetResponse();

            // Nulls and unknown members are ignored, so extra or absent fields in the reply do not
            // break deserialization.
            JsonSerializerSettings l_settings_ignore = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };
            using (StreamReader streamReader = new StreamReader(httpWRes.GetResponseStream()))
            {
                string streamdata = streamReader.ReadToEnd();

                // The service returns a single object. Wrapping it as "[{...}]" turns it into a
                // one-element list that the grid can bind to.
                subscriptionRootObject_resp = JsonConvert.DeserializeObject<List<UpdateSubscriptionResult>>("[" + streamdata + "]", l_settings_ignore);
                gridSubscriptionDetails.Visible = true;
                ErrorMessage.Visible = false;
                gridSubscriptionDetails.DataSource = subscriptionRootObject_resp;
                gridSubscriptionDetails.DataBind();
                gridSubscriptionDetails.SettingsText.Title = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 6031);
                // Disabled after success so the same change cannot be submitted twice from this
                // page.
                btnChange.Enabled = false;
            }

            

        }
        catch (Exception ex)
        {
            // The raw exception message is shown to the user instead of a translated text.
            log.Error(" Update Subscription Error Message : "+ ex.Message);
            ErrorMessage.Visible = true;
            gridSubscriptionDetails.Visible = false;
            ErrorMessage.Text = ex.Message;
            InfoMessage.Visible = false;
        }
        
    } // btnChangeSubscription_Click() ends

    /// <summary>
    /// Get credential from the application settings
    /// </summary>
    private CredentialCache GetCredential(string url)
    {
        var myCache = new CredentialCache();
        var urlCredentials = ConfigurationManager.AppSettings["CleverBridgeUsername"];
        var pwdCredentials = ConfigurationManager.AppSettings["CleverBridgePassword"];
        // The credential applies only to requests for this exact URI and only with the "Basic"
        // scheme.
        myCache.Add(new System.Uri(url),
            "Basic",
            new NetworkCredential(urlCredentials, pwdCredentials));

        return myCache;
    }

    /// <summary>
    /// Go to GetSubscription page
    /// </summary>
    protected void btnGetSubscription_Click(object sender, EventArgs e)
    {
         // Returns to the subscription lookup page.
         Response.Redirect("GetSubscription.aspx");
    }

    /// <summary>
    /// Method to Get Product Price. Using Get HTTP, to get the product price 
    /// </summary>
    protected void GetProductPriceCP()
    {

        // For currency id EUR and products 11 and 12, this builds
        // "...?currencyids=EUR&productids=11,12," with a trailing comma.
        string URL = MelriRa.helper.BillingService.Url + "product/getproductprice?currencyids=" + Convert.ToString(Request.QueryString["cid"]) + "&productids=";

        // Every item in the new-product list is priced, not only the selected one.
        foreach (DevExpress.Web.ListEditItem item in productIdComboBox.Items)
        {
            URL = URL + Convert.ToString(item.Value) + ",";
        }

        // Call GetProductPrice Method
        try
        {
            HttpWebRequest httpWReq = null;
            HttpWebResponse httpWRes = null;
            httpWReq = (HttpWebRequest)WebRequest.Create(URL);
            httpWReq.Method = "GET";
            httpWReq.ContentType = "application/json";
            httpWReq.Accept = "application/json";
            httpWReq.Credentials = GetCredential(URL);
            httpWReq.PreAuthenticate = true;

            JsonSerializerSettings l_settings_ignore = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };
            httpWRes = (HttpWebResponse)httpWReq.GetResponse();
            using (StreamReader streamReader = new StreamReader(httpWRes.GetResponseStream()))
            {
                string l_JSONData = streamReader.ReadToEnd();
                GetProductPriceResponse l_ProductPriceResponse = JsonConvert.DeserializeObject<GetProductPriceResponse>(l_JSONData, l_settings_ignore);
                // Throws if the reply has no Products list, which the catch block reports.
                IList<MelriRa.helper.Product> l_productpricelist = l_ProductPriceResponse.Products;
                httpWRes.Close();
                streamReader.Close();
                // For each returned product, the first price entry is appended to the matching
                // items in both lists, e.g. " (9.99EUR per month )".
                foreach (var item in l_productpricelist)
                {
                    foreach (DevExpress.Web.ListEditItem item1 in productIdComboBox.Items)
                    {
                        if (item.Id == Convert.ToInt32(item1.Value))
                            item1.Text = item1.Text + " (" + Convert.ToString(item.ProductPrices[0].SinglePriceNet) + item.ProductPrices[0].CurrencyId + " per month )";
                    }
                    // The current-product list gets the same suffix, so old and new prices can be
                    // compared.
                    foreach (DevExpress.Web.ListEditItem item2 in currentproductIdComboBox.Items)
                    {
                        if (item.Id == Convert.ToInt32(item2.Value))
                            item2.Text = item2.Text + " (" + Convert.ToString(item.ProductPrices[0].SinglePriceNet) + item.ProductPrices[0].CurrencyId + " per month )";
                    }
                }
                
            }
        }
        catch (Exception ex)
        {
            // A failed price lookup leaves the lists without prices but does not block a change.
            log.Error(" Get Price Error Message : "+ ex.Message);
            ErrorMessage.Visible = true;
            ErrorMessage.Text = "Error Message : " + ex.Message;
            InfoMessage.Visible = false;
        }
    }
    /// <summary>
    /// New Method for the code behind to work
    /// </summary>
    public new ASMaster Master
    {
        // Typed cast to ASMaster, needed for the Theme setting in Page_Load.
        get { return (ASMaster)base.Master; }
    }

}
