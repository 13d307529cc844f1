/*
 * Adds an item to an existing billing subscription by calling a remote billing service, for
 * logged-in admin users. On the first request, Page_Load checks the session user and the query
 * string, localizes captions through FillLabels and calls GetProductPriceCP to append a monthly
 * net price to each product choice. The add button starts disabled and is enabled only by ticking
 * the confirmation checkbox. Clicking it posts the subscription id from the query string, the
 * chosen product and the discount as JSON, then binds the single returned result to a grid. Both
 * service calls use Basic credentials that GetCredential builds from app settings.
 */
using ActivationServer.helper;
using SelvaLix;
using SelvaLix.Impl;
using SelvaLix.service;
using DevExpress.Utils;
using DevExpress.Web;
using MelriRa;
using MelriRa.helper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Reflection;
using System.Web.Script.Serialization;
using System.Web.Services;
using System.Web.UI.WebControls;
using static ActivationServer.helper.Public;

public partial class AddSubscription : ActivationServerPage
{
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Read from session in Page_Load on every request, so the click handlers, which run after
    /// Page_Load, depend on it having been assigned there.
    /// </summary>
    private LPWebFrontend lpwebfrontend;

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // If the session entry is missing this is null, the next line throws, and the catch
            // below redirects to Start.aspx.
            lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];

            bool bValid = true;
            string ContractOwner = Convert.ToString(Request.QueryString["ctype"]);

            // Only the user named supervisor may open the page with ctype=sup; anyone else is
            // redirected before the general admin check runs.
            if (lpwebfrontend.userloggedin.User.Username != "supervisor" && ContractOwner == "sup")
                Response.Redirect("Start.aspx?access=denied");

            bValid = IsUserValid(lpwebfrontend, "admin");

            log.Info("UpdateSubscription.aspx");

            if (bValid)
            {

                Master.Theme = (int)ASMaster.Themes.AWOW_Violet;
                Session["ShowLPWASSidebar"] = "true";

                // Setup runs only on the first request, so GetProductPriceCP appends price text to
                // the product items once per visit rather than on every postback.
                if (!IsPostBack)
                {
                    FillLabels();
                    // Stays disabled until chkConfirmOrder_CheckedChanged enables it.
                    btnAddSubscription.Enabled = false;
                    subscriptionIDTextBox.Text = Convert.ToString(Request.QueryString["subscriptionid"]);
                    // With ctype=admin the discount and subscription id fields are hidden; any
                    // other value, including a missing ctype, shows them.
                    FormLayout.FindItemOrGroupByName("DiscountId").Visible = ContractOwner == "admin" ? false : true;
                    FormLayout.FindItemOrGroupByName("SubscriptionID").Visible = ContractOwner == "admin" ? false : true;
                    GetProductPriceCP();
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
            // Without a session object the user is redirected; otherwise a localized generic error
            // is shown instead of the exception text.
            if (lpwebfrontend == null)
            {
                Response.Redirect("Start.aspx?access=denied");
            }
            this.ErrorMessage.Text = LPWASLanguageCollection.getErrorText(this.lpwebfrontend.Language, "unexpected.error");
            this.ErrorMessage.Visible = true;
            this.InfoMessage.Visible = false;
        }
    }

    protected void FillLabels()
    {
        FormLayout.FindItemOrGroupByName("UserData").Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 4115);
        btnGetSubscription.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4180);
        btnAddSubscription.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 6002);
        chkConfirmOrder.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 6018);
        FormLayout.FindItemOrGroupByName("ProductId").Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 5000);
        FormLayout.FindItemOrGroupByName("SubscriptionID").Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 4181);
        FormLayout.FindItemOrGroupByName("DiscountId").Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6001);
        FormLayout.FindItemOrGroupByName("ConfirmOrder").Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6026);
    }

    #region Add Subscription Item
    protected void btnAddSubscription_Click(object sender, EventArgs e)
    {
        HttpWebRequest httpRequest1 = null; HttpWebResponse httpResponse1 = null; List<UpdateSubscriptionResult> resultUpdateItemSubscription;
        string requestURI = MelriRa.helper.BillingService.Url + "subscription/addsubscriptionitem";
        try
        {
            // These are process-wide ServicePointManager settings, so they affect every later
            // outbound request in the application, not just this one.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = (SecurityProtocolType)(SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12);
            httpRequest1 = (HttpWebRequest)(WebRequest.Create(requestURI));
            httpRequest1.Method = "POST";
            httpRequest1.ContentType = "application/json";
            httpRequest1.Accept = "application/json";
            httpRequest1.Credentials = GetCredential(requestURI);
            httpRequest1.PreAuthenticate = true;

            // The discount combo uses the item value "None" for no discount, and that is sent as
            // an empty string; if no item is selected, SelectedItem is null, this line throws and
            // the catch shows the message.
            string discountCode = Convert.ToString(discountIdComboBox.SelectedItem.Value) != "None" ? Convert.ToString(discountIdComboBox.SelectedItem.Value) : String.Empty;
            log.Debug("Add Subscription Item Request - Subscription Id : " + subscriptionIDTextBox.Text + " Product Id : " + Convert.ToInt32(productIdComboBox.SelectedItem.Value));

            using (var streamWriter = new StreamWriter(httpRequest1.GetRequestStream()))
            {
                // The subscription id is read from the query string, not from
                // subscriptionIDTextBox, so editing the text box does not change which
                // subscription is updated; Quantity and Options are fixed values.
                string json = new JavaScriptSerializer().Serialize(new
                {
                    SubscriptionId = Convert.ToString(Request.QueryString["subscriptionid"]),
                    ProductId = Convert.ToInt32(productIdComboBox.SelectedItem.Value),
                    Quantity = 3,
                    DiscountCode = discountCode,
                    Options = new
                    {
                        IncludeUpgrades = true,
                        IsStreaming = false,
                        WithoutContract = false
                    }
                });
                streamWriter.Write(json);
                streamWriter.Close();
            }

            httpResponse1 = (HttpWebResponse)(httpRequest1.GetResponse());

            var jss = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore };
            using (StreamReader streamReader1 = new StreamReader(httpResponse1.GetResponseStream()))
            {
                var jsonString = streamReader1.ReadToEnd();
                // The service returns one JSON object; wrapping it in brackets turns it into a
                // one-element array so it deserializes as a list the grid can bind to.
                resultUpdateItemSubscription = JsonConvert.DeserializeObject<List<UpdateSubscriptionResult>>("[" + jsonString + "]", jss);
                gridSubscriptionDetails.Visible = true;
                ErrorMessage.Visible = false;

                gridSubscriptionDetails.DataSource = resultUpdateItemSubscription;
                gridSubscriptionDetails.DataBind();

                // Captions are localized after DataBind and looked up by column field name, so
                // they must match the grid's column names.
                gridSubscriptionDetails.Columns["AlignmentCustomerGrossPrice"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6003);
                gridSubscriptionDetails.Columns["AlignmentCustomerVatPrice"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6004);
                gridSubscriptionDetails.Columns["AlignmentCustomerNetPrice"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6005);
                gridSubscriptionDetails.Columns["NextBillingCustomerGrossPrice"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6006);
                gridSubscriptionDetails.Columns["NextBillingCustomerVatPrice"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6007);
                gridSubscriptionDetails.Columns["NextBillingCustomerNetPrice"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6008);
                gridSubscriptionDetails.Columns["PriceCurrencyId"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6009);
                gridSubscriptionDetails.SettingsText.Title = LanguageCollection.getTextForID(lpwebfrontend.Language, 6031);
                // Disabling the button after success stops the same item being posted again until
                // the confirmation checkbox changes state.
                btnAddSubscription.Enabled = false;
            }
        }
        catch (Exception ex)
        {
            // GetResponse throws a WebException for error HTTP statuses, so service failures also
            // land here; the grid is hidden and the raw exception message is shown.
            log.Error(" Add Subscription Error Message : " + ex.Message);
            ErrorMessage.Visible = true;
            gridSubscriptionDetails.Visible = false;
            ErrorMessage.Text = ex.Message;
            InfoMessage.Visible = false;
        }
    }
    #endregion

    #region Password Credential
    /// <summary>
    /// Builds a cache holding one Basic credential registered for the given URI, with user name and
    /// password read from app settings; each caller passes its own request URI.
    /// </summary>
    private CredentialCache GetCredential(string url)
    {
        CredentialCache credential = new CredentialCache();
        credential.Add(new Uri(url), "Basic", new NetworkCredential(ConfigurationManager.AppSettings["CleverBridgeUsername"], ConfigurationManager.AppSettings["CleverBridgePassword"]));
        return credential;
    }
    #endregion
    /// <summary>
    /// Navigates back: ctype=admin goes to ManageSubscriptions.aspx, and any other value goes to
    /// GetSubscription.aspx.
    /// </summary>
    protected void btnGetSubscription_Click(object sender, EventArgs e)
    {
        string ContractOwner = Convert.ToString(Request.QueryString["ctype"]);

        if (ContractOwner == "admin")
            Response.Redirect("ManageSubscriptions.aspx");
        else
            Response.Redirect("GetSubscription.aspx");
    }

    protected void GetProductPriceCP()
    {
        // The currency id comes from the cid query value, and every product value in the combo is
        // appended with a trailing comma, so items 10 and 20 give productids=10,20, and an empty
        // combo gives productids=.
        string uri = MelriRa.helper.BillingService.Url + "product/getproductprice?currencyids=" + Convert.ToString(Request.QueryString["cid"]) + "&productids=";

        foreach (ListEditItem item in productIdComboBox.Items)
        {
            uri = uri + Convert.ToString(item.Value) + ",";
        }

        try
        {
            HttpWebRequest httpRequest1 = null; HttpWebResponse httpResponse1 = null;
            httpRequest1 = (HttpWebRequest)(WebRequest.Create(uri));
            httpRequest1.Method = "GET";
            httpRequest1.ContentType = "application/json";
            httpRequest1.Accept = "application/json";
            httpRequest1.Credentials = GetCredential(uri);
            httpRequest1.PreAuthenticate = true;

            var jss = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore };
            httpResponse1 = (HttpWebResponse)(httpRequest1.GetResponse());
            using (StreamReader streamReader = new StreamReader(httpResponse1.GetResponseStream()))
            {
                var jsonString = streamReader.ReadToEnd();
                GetProductPriceResponse getProductPriceResponse = JsonConvert.DeserializeObject<GetProductPriceResponse>(jsonString, jss);
                IList<MelriRa.helper.Product> resultProductPrice = getProductPriceResponse.Products;
                httpResponse1.Close();
                streamReader.Close();

                // Each returned product labels every combo item with the same numeric value, using
                // only the first price entry, e.g. "Basic (9.99EUR per month )"; a product with no
                // price entries, or a non-numeric item value, throws, and items labelled before
                // that point keep their text.
                foreach (MelriRa.helper.Product productPrice in resultProductPrice)
                {
                    foreach (ListEditItem i in productIdComboBox.Items)
                    {
                        if (productPrice.Id == Convert.ToInt32(i.Value))
                            i.Text = i.Text + " (" + Convert.ToString(productPrice.ProductPrices[0].SinglePriceNet) + productPrice.ProductPrices[0].CurrencyId + " per month )";
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // A pricing failure is shown but does not block the page; the remaining product items
            // simply show no price.
            log.Error(" Get Price Error Message : " + ex.Message);
            ErrorMessage.Visible = true;
            ErrorMessage.Text = "Error Message : " + ex.Message;
            InfoMessage.Visible = false;
        }
    }

    /// <summary>
    /// In the shown code this handler is the only place that enables the add button, which makes
    /// confirming the order a precondition for adding an item.
    /// </summary>
    protected void chkConfirmOrder_CheckedChanged(object sender, EventArgs e)
    {
        btnAddSubscription.Enabled = chkConfirmOrder.Checked;
    }
}
