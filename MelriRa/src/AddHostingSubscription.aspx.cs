/*
 * Serves an admin page that adds a product item to an existing billing subscription through an
 * external billing web service. On first load it checks the session user, localizes the form, and
 * copies the subscription id from the query string. It then asks the service for each listed
 * product's monthly net price and appends that price to the product drop-down text. The add button
 * posts the chosen product and optional discount as JSON, then shows the returned alignment and
 * next-billing prices in a grid. Both service calls use Basic credentials from application
 * settings, and every failure is logged and shown in the ErrorMessage literal.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using MelriRa;
using MelriRa.helper;
using SelvaLix.Impl;
using SelvaLix.service;
using log4net;
using DevExpress.Web;
using Newtonsoft.Json;
using System.Net;
using System.IO;
using System.Configuration;
using System.Web.Script.Serialization;


public partial class AddHostingSubscription : ActivationServerPage
{

    /// <summary>
    /// Front-end state taken from Session at the start of every request; FillLabels and the click
    /// handlers read its Language, so they rely on Page_Load having set it first.
    /// </summary>
    private MelriRa.LPWebFrontend lpwebfrontend;

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {

            // If the session holds no LPWebFrontend, the cast yields null and the next line
            // throws; the catch block then sees the null field and redirects to the start page.
            lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];
            Boolean isUserValid = true; ;

            string ctype = Convert.ToString(Request.QueryString["ctype"]);
            // The "sup" ctype is reserved for the user named "supervisor"; anyone else asking for
            // it is redirected before the IsUserValid check runs.
            if (lpwebfrontend.userloggedin.User.Username != "supervisor" && ctype == "sup")
            {
                Response.Redirect("Start.aspx?access=denied");
            }

            // The page content is set up only when IsUserValid accepts the user for "admin";
            // otherwise the else branch redirects.
            isUserValid = IsUserValid(lpwebfrontend, "admin");

            log.Info("UpdateSubscription.aspx");

            if (isUserValid)
            {
                Master.Theme = 2;

                Session["ShowLPWASSidebar"] = "true";
                // Setup runs only on the first request, so postbacks keep the user's selections
                // and the price text already appended to the product items.
                if (!IsPostBack)
                {
                    FillLabels();
                    subscriptionIDTextBox.Text = Convert.ToString(Request.QueryString["subscriptionid"]);

                    // The discount and subscription-id fields are hidden only when ctype is
                    // exactly "admin"; any other value, or none, shows them.
                    FormLayout.FindItemOrGroupByName("DiscountId").Visible = ctype != "admin";
                    FormLayout.FindItemOrGroupByName("SubscriptionID").Visible = ctype != "admin";
                    // Builds its query from the combo box items and rewrites their text, so those
                    // items must already exist when it runs.
                    GetProductPrice();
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
            // A null front-end means the session state is missing, so there is no Language for a
            // localized error message and the user is redirected instead.
            if (lpwebfrontend == null)
            {
                Response.Redirect("Start.aspx?access=denied");
            }

            ErrorMessage.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            ErrorMessage.Visible = true;
            InfoMessage.Visible = false;
        }
    }

    protected void FillLabels()
    {

        // Numeric ids are keys into LanguageCollection, resolved for the user's current language.
        FormLayout.FindItemOrGroupByName("UserData").Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6017);
        btnGetSubscription.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4180);
        btnAddSubscription.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 6002);
        FormLayout.FindItemOrGroupByName("ProductId").Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6015);
        FormLayout.FindItemOrGroupByName("SubscriptionID").Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 4181);
        FormLayout.FindItemOrGroupByName("DiscountId").Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6001);
    }
    protected void btnAddSubscription_Click(object sender, EventArgs e)
    {

        HttpWebRequest httpWebRequest = null;
        HttpWebResponse httpResponse = null;
        string URI = MelriRa.helper.BillingService.Url + "subscription/addsubscriptionitem";

        try
        {

            // ServicePointManager settings are process-wide, so they also apply to every later
            // HttpWebRequest in the application, including the price lookup.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            httpWebRequest = (HttpWebRequest)WebRequest.Create(URI);
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Accept = "application/json";
            // The credential cache from GetCredential is keyed to this exact URI.
            httpWebRequest.Credentials = GetCredential(URI);
            httpWebRequest.PreAuthenticate = true;

            // The "None" entry becomes an empty discount code; any other selection is sent as its
            // string value.
            string strDiscountId = Convert.ToString(discountIdComboBox.SelectedItem.Value) != "None" ? Convert.ToString(discountIdComboBox.SelectedItem.Value) : string.Empty;
            log.Debug("Add Subscription Item Request - Subscription Id : " + subscriptionIDTextBox.Text + " Product Id : " + (Convert.ToInt32(productIdComboBox.SelectedItem.Value)).ToString());
            using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
            {
                // The subscription id comes from the query string, not the text box, so editing
                // the text box does not change the target subscription.
                string json = new JavaScriptSerializer().Serialize(new
                {
                    subscriptionId = Convert.ToString(Request.QueryString["subscriptionid"]),
                    productId = Convert.ToInt32(productIdComboBox.SelectedItem.Value),
                    quantity = 3,
                    discountCode = strDiscountId,
                    parameter = new
                    {
                        suppressGenerateFinalizeEvent = true,
                        doNotChangeUpgradeSubscription = false,
                        doNotClearUnfinalizedBasketItemsFirst = false
                    }
                });
                streamWriter.Write(json);
                // Closing the writer finishes the request body before GetResponse sends the
                // request.
                streamWriter.Close();
            }

            // A non-success status makes GetResponse throw a WebException, which the catch block
            // turns into the visible error text.
            httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();

            JsonSerializerSettings settings = new JsonSerializerSettings();
            // Ignoring nulls and unknown members lets the response omit fields or carry extra ones
            // without failing deserialization.
            settings.NullValueHandling = NullValueHandling.Ignore;
            settings.MissingMemberHandling = MissingMemberHandling.Ignore;
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                string result = streamReader.ReadToEnd();

                // The service returns a single JSON object; wrapping it in brackets turns {...}
                // into [{...}], a one-element list the grid can bind to.
                List<UpdateSubscriptionResult> updateSubscriptionResult = JsonConvert.DeserializeObject<List<UpdateSubscriptionResult>>("[" + result + "]", settings);

                gridSubscriptionDetails.Visible = true;
                ErrorMessage.Visible = false;
                gridSubscriptionDetails.DataSource = updateSubscriptionResult;
                gridSubscriptionDetails.DataBind();

                // Captions are set after DataBind, using language ids 6003 to 6009 for the price
                // and currency columns.
                gridSubscriptionDetails.Columns["AlignmentCustomerGrossPrice"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6003);
                gridSubscriptionDetails.Columns["AlignmentCustomerVatPrice"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6004);
                gridSubscriptionDetails.Columns["AlignmentCustomerNetPrice"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6005);
                gridSubscriptionDetails.Columns["NextBillingCustomerGrossPrice"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6006);
                gridSubscriptionDetails.Columns["NextBillingCustomerVatPrice"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6007);
                gridSubscriptionDetails.Columns["NextBillingCustomerNetPrice"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6008);
                gridSubscriptionDetails.Columns["PriceCurrencyId"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6009);

                gridSubscriptionDetails.SettingsText.Title = LanguageCollection.getTextForID(lpwebfrontend.Language, 6031);
                // Disabled after a successful add, so a further click on this rendered page cannot
                // repeat the request.
                btnAddSubscription.Enabled = false;

            }

        }
        catch (Exception ex)
        {
            // Only the exception message is logged, and that same raw message is shown to the
            // user.
            log.Error(" Add Subscription Error Message : " + ex.Message);

            ErrorMessage.Visible = true;
            gridSubscriptionDetails.Visible = false;
            ErrorMessage.Text = ex.Message;
            InfoMessage.Visible = false;
        }

    }

    /// <summary>
    /// Builds a cache with a single Basic entry for the given URI, using the username and password
    /// read from appSettings.
    /// </summary>
    private CredentialCache GetCredential(string url)
    {
        CredentialCache credentialCache = new CredentialCache();
        credentialCache.Add(
          new System.Uri(url),
          "Basic",
          new NetworkCredential(ConfigurationManager.AppSettings["CleverBridgeUsername"], ConfigurationManager.AppSettings["CleverBridgePassword"])
        );
        return credentialCache;
    }
    /// <summary>
    /// The back target depends on ctype: "admin" goes to ManageSubscriptions.aspx, and any other
    /// value goes to GetSubscription.aspx.
    /// </summary>
    protected void btnGetSubscription_Click(object sender, EventArgs e)
    {

        string ctype = Convert.ToString(Request.QueryString["ctype"]);
        if (ctype == "admin")
            Response.Redirect("ManageSubscriptions.aspx");
        else
            Response.Redirect("GetSubscription.aspx");
    }
    protected void GetProductPrice()
    {

        // Every item value is followed by a comma, so cid=1 with items 10 and 20 gives
        // "...currencyids=1&productids=10,20,".
        string URI = MelriRa.helper.BillingService.Url + "product/getproductprice?currencyids=" + Convert.ToString(Request.QueryString["cid"]) + "&productids=";
        foreach (ListEditItem item in productIdComboBox.Items)
        {
            URI = URI + Convert.ToString(item.Value) + ",";
        }

        try
        {

            HttpWebRequest httpWebRequest = null;
            HttpWebResponse httpResponse = null;

            httpWebRequest = (HttpWebRequest)WebRequest.Create(URI);
            httpWebRequest.Method = "GET";
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Accept = "application/json";
            httpWebRequest.Credentials = GetCredential(URI);
            httpWebRequest.PreAuthenticate = true;

            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.NullValueHandling = NullValueHandling.Ignore;
            settings.MissingMemberHandling = MissingMemberHandling.Ignore;

            httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {

                var responseText = streamReader.ReadToEnd();
                GetProductPriceResponse getProductResponse = JsonConvert.DeserializeObject<GetProductPriceResponse>(responseText, settings);

                // The list of products and prices returned by the service, which the loop below
                // matches against the combo box items.
                IList<MelriRa.helper.Product> products = getProductResponse.Products;
                // The response is closed once its text has been read; the using block disposes the
                // reader afterwards.
                httpResponse.Close();
                streamReader.Close();

                // Each returned product updates every combo item whose integer value equals its
                // Id, appending the first price entry; a net price of 12.5 in currency USD turns
                // "Plan A" into "Plan A (12.5USD per month )".
                foreach (var item in products)
                {
                    foreach (ListEditItem ditem in productIdComboBox.Items)
                    {
                        if (item.Id == Convert.ToInt32(ditem.Value))
                            ditem.Text = ditem.Text + " (" + Convert.ToString(item.ProductPrices[0].SinglePriceNet) + item.ProductPrices[0].CurrencyId + " per month )";
                    }
                }
            }

        }
        catch (Exception ex)
        {
            // On failure the product texts keep their plain names and the error literal replaces
            // the info message.
            log.Error(" Get Price Error Message : " + ex.Message);
            ErrorMessage.Visible = true;
            ErrorMessage.Text = "Error Message : " + ex.Message;
            InfoMessage.Visible = false;
        }
    }
    /// <summary>
    /// Casts the page's master to ASMaster so Page_Load can set its Theme.
    /// </summary>
    public new ASMaster Master
    {
        get
        {
            return (ASMaster)base.Master;
        }
    }
    #region logging
    /// <summary>
    /// Logger named after the declaring type, shared by all instances of the page.
    /// </summary>
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    #endregion logging

}
