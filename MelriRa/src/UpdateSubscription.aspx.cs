/*
 * Lets the supervisor account move an existing subscription to a different product through the
 * billing service's REST API. Page_Load reads the subscription ID and current product from the
 * query string and preselects that product. It then calls GetProductPriceHosting, which appends
 * each product's monthly net price to the labels in both product combo boxes.
 * btnChangeSubscription_Click posts the chosen product and discount coupon as JSON and shows the
 * service's reply in a grid. Both web calls get their Basic credentials from GetCredential and
 * report failures in ErrorMessage instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using log4net;
using System.Reflection;
using System.Configuration;
using SelvaLix.service;
using SelvaLix.Impl;
using DevExpress.Web;
using DevExpress.Web.Data;
using DevExpress.Data;
using Newtonsoft.Json;
using System.Net;
using System.IO;
using System.Web.Security;
using System.Web.Script.Serialization;
using MelriRa.helper;

public partial class UpdateSubscription : ActivationServerPage
{
    /// <summary>
    /// Frontend state for the current user, taken from the session in Page_Load on every request
    /// and read later by the click handler for its language.
    /// </summary>
    private MelriRa.LPWebFrontend lpwebfrontend;

    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // A missing session entry leaves this null, so the next line throws and the catch
            // below redirects to the start page.
            lpwebfrontend = (MelriRa.LPWebFrontend)Session["LPWebFrontend"];
            bool valid = true;
            // Only the user named exactly "supervisor" may open the page; everyone else is sent
            // away before the admin right check runs.
            if (lpwebfrontend.userloggedin.User.Username != "supervisor")
            {
                Response.Redirect("Start.aspx?access=denied");
            }
            // The supervisor must also pass IsUserValid for "admin"; failing it takes the else
            // branch and redirects.
            valid = IsUserValid(lpwebfrontend, "admin");

            log.Info("UpdateSubscription.aspx");

            if (valid)
            {


                Master.Theme = (int)ASMaster.Themes.aluminized;
                Session["ShowLPWASSidebar"] = "true";
                // Query-string reading and price loading run only on the first request, not on
                // postbacks.
                if (!IsPostBack)
                {
                    this.subscriptionIDTextBox.Text = Convert.ToString(Request.QueryString["subscriptionid"]);

                    String currentProductID = Convert.ToString(Request.QueryString["productid"]);
                    log.Debug("Update Subscription input from get subscription - Subscription Id : " + this.subscriptionIDTextBox.Text + " Current Product Id : " + currentProductID);

                    // Marks every item in the current-product combo whose value string equals the
                    // productid parameter; with no match or no parameter nothing is selected.
                    foreach (ListEditItem items in currentproductIdComboBox.Items)
                    {
                        if (items.Value.ToString() == currentProductID)
                        {
                            items.Selected = true;
                        }
                    }   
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
            log.Error("UpdateSubscription.Page_Load causes an exception: ", ex);

            // Without a session object there is no language for the message text, so the user is
            // redirected instead.
            if (lpwebfrontend == null)
            {
                Response.Redirect("Start.aspx?access=denied");
            }

            ErrorMessage.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            ErrorMessage.Visible = true;
            InfoMessage.Visible = false;
        }
      
    }

    protected void btnChangeSubscription_Click(object sender, EventArgs e)
    {
        HttpWebRequest request = null;
        HttpWebResponse response = null;
        List<UpdateSubscriptionResult> results;

        // The endpoint is built by appending the path to BillingService.Url, so that value is
        // expected to end with a slash.
        string strUpdateSubscriptionItem = MelriRa.helper.BillingService.Url + "subscription/updatesubscriptionitem";

        try
        {
            ServicePointManager.Expect100Continue = true;
            // ServicePointManager is static, so this enables the listed protocol versions for
            // every later HttpWebRequest in the process, not only this one.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            //Initialize the web request and it's basic properties
            request = (HttpWebRequest)WebRequest.Create(strUpdateSubscriptionItem);
            
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Accept = "application/json";

            //Get the credentials from config file
            request.Credentials = GetCredential(strUpdateSubscriptionItem);
            request.PreAuthenticate = true;

            // The discount combo's "None" entry becomes an empty coupon code; any other value is
            // sent as is.
            string discountCoupon = Convert.ToString(discountIdComboBox.SelectedItem.Value) != "None" ? Convert.ToString(discountIdComboBox.SelectedItem.Value) : string.Empty;

            log.Debug("Update Subscription Request - Subscription Id : " + this.subscriptionIDTextBox.Text + " Product Id : " + Convert.ToInt32(productIdComboBox.SelectedItem.Value).ToString() + " Running No : " + Convert.ToInt32(Request.QueryString["runningno"]).ToString() + " Discount Coupon Code : " + discountCoupon);
            //Write the Webrequest contents
            using (StreamWriter streamWriter = new StreamWriter(request.GetRequestStream()))
            {
                // The body carries the subscription ID from the text box, the running number from
                // the query string (Convert.ToInt32 gives 0 when runningno is absent) and the
                // chosen product ID. It also carries fixed values for price type, termination mode
                // and update flags, of which only DoUpdatePrices is true.
                var jsonString = new JavaScriptSerializer().Serialize(new
                {
                    subscriptionId = this.subscriptionIDTextBox.Text,
                    runningNo = Convert.ToInt32(Request.QueryString["runningno"]),
                    newProductItemId = Convert.ToInt32(productIdComboBox.SelectedItem.Value),
                    netPriceType = 3,
                    terminationDateCalculationMode = 0,
                    newDiscountsCouponCode = discountCoupon,
                    updateModes = new { DoUpdatePrices = true, DoResetPriceList = false, DoUpdateNextProlongationPeriodRestraint = false }
                });
                
                streamWriter.Write(jsonString);
                streamWriter.Close();
            }

            //Get the response
            
            response = (HttpWebResponse)request.GetResponse();
            // Ignoring null and unknown members lets the reply carry fields that
            // UpdateSubscriptionResult does not declare without failing deserialization.
            JsonSerializerSettings setting = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };
            //Deserialize the result
            using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
            {
                // A non-success HTTP status makes GetResponse throw before this point, so reaching
                // here means the service accepted the call.
                string result = streamReader.ReadToEnd();
                // The service returns one JSON object; wrapping it in brackets turns it into a
                // one-element array so the grid can bind to a list.
                results = JsonConvert.DeserializeObject<List<UpdateSubscriptionResult>>("[" + result + "]", setting);
                this.gridSubscriptionDetails.Visible = true;
                ErrorMessage.Visible = false;
                this.gridSubscriptionDetails.DataSource = results;
                this.gridSubscriptionDetails.DataBind();
                gridSubscriptionDetails.SettingsText.Title = LanguageCollection.getTextForID(lpwebfrontend.Language, 6031);
                // Disabling the button after a successful update keeps the same change from being
                // posted again from this page view.
                this.btnChange.Enabled = false;
            }
            
        }
        catch (Exception ex)
        {
            log.Error(" Update Subscription Error Message : " + ex.Message);
            ErrorMessage.Visible = true;
            this.gridSubscriptionDetails.Visible = false;
            // The exception message is shown as is, and the grid is hidden so no earlier result
            // stays visible.
            ErrorMessage.Text = ex.Message;
            InfoMessage.Visible = false;
        }

    }

    /// <summary>
    /// Returns a cache holding one Basic credential for exactly the given URL, built from two
    /// application settings; a missing setting yields a null user name or password.
    /// </summary>
    private CredentialCache GetCredential(string url)
    {
        CredentialCache _credentials = new CredentialCache();
        _credentials.Add(new Uri(url), "Basic", new NetworkCredential(ConfigurationManager.AppSettings["CleverBridgeUsername"], ConfigurationManager.AppSettings["CleverBridgePassword"]));
        return _credentials;
    }

    protected void btnGetSubscription_Click(object sender, EventArgs e)
    {
        Response.Redirect("GetSubscription.aspx");
    }
    protected void GetProductPriceHosting()
    {
        // Queries the currency in the cid parameter for every product in the new-product combo;
        // for example, items 10 and 20 give "productids=10,20," with the trailing comma left in
        // place.
        string strProductPrice = string.Concat(MelriRa.helper.BillingService.Url + "product/getproductprice?currencyids=" + Convert.ToString(Request.QueryString["cid"]) + "&productids=");


        foreach (ListEditItem items in productIdComboBox.Items)
        {
            strProductPrice = strProductPrice + Convert.ToString(items.Value) + ",";
        }
        try
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;

            //Initialize the web request and it's basic properties
            request = (HttpWebRequest)WebRequest.Create(strProductPrice);
            request.Method = "GET";
            request.ContentType = "application/json";
            request.Accept = "application/json";
            //Get the credentials from config file
            request.Credentials = GetCredential(strProductPrice);
            request.PreAuthenticate = true;
            JsonSerializerSettings setting = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };
            //Get the response
            response = (HttpWebResponse)request.GetResponse();
            //Deserialize the result
            using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
            {
                string result = streamReader.ReadToEnd();
                GetProductPriceResponse results = JsonConvert.DeserializeObject<GetProductPriceResponse>(result, setting);

                IList<Product> products = results.Products;

                response.Close();
                streamReader.Close();
                // Each returned product's price is appended to every item with the same ID in both
                // combo boxes, using only its first price entry. For example, item "Pro" with
                // SinglePriceNet 9.99 and CurrencyId "EUR" becomes "Pro (9.99EUR per month )". A
                // product with no prices throws here and lands in the catch, leaving later
                // products unlabelled.
                foreach (Product product in products)
                {
                    foreach (ListEditItem items in productIdComboBox.Items)
                    {
                        if(product.Id == Convert.ToInt32(items.Value))
                            items.Text = items.Text + " (" + Convert.ToString(product.ProductPrices[0].SinglePriceNet) + product.ProductPrices[0].CurrencyId + " per month )";
                    }
                    foreach (ListEditItem items in currentproductIdComboBox.Items)
                    {
                        if (product.Id == Convert.ToInt32(items.Value))
                            items.Text = items.Text + " (" + Convert.ToString(product.ProductPrices[0].SinglePriceNet) + product.ProductPrices[0].CurrencyId + " per month )";
                    }
                }

            }
        }
        catch (Exception ex)
        {
            // A pricing failure only shows a message; the page stays usable with unlabelled
            // product names.
            log.Error(" Get Price Error Message : " + ex.Message);
            ErrorMessage.Visible = true;
            ErrorMessage.Text = "Error Message : " + ex.Message;
            InfoMessage.Visible = false;
        }
    }
}
