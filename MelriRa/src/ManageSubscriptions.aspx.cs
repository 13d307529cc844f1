/*
 * Serves an admin page that looks up billing subscriptions by purchase ID or by customer email and
 * shows them in two DevExpress grids. Page_Load checks the admin session and sets captions. The
 * search button calls the billing service's REST endpoint with Basic credentials, deserializes the
 * JSON and keeps only the current items. It binds the subscriptions to the upper grid and those
 * items to the lower grid. The order numbers of the current items go into ViewState in row order,
 * so the label template can read them by visible index. Later handlers read row 0 of each grid to
 * set button visibility and build redirect URLs, so they rely on a search having bound data first.
 */
using SelvaLix.service;
using DevExpress.Utils;
using DevExpress.Web;
using log4net;
using MelriRa;
using MelriRa.helper;
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;

public partial class ManageSubscriptions :ActivationServerPage
    {
        # region Declaration
        /// <summary>
        /// One static logger is shared by every request to this page and is named after the
        /// declaring type.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Reassigned from Session on every Page_Load. ASP.NET runs Page_Load before postback event
        /// handlers, so the click and callback handlers below see the current session object.
        /// </summary>
        private LPWebFrontend lpwebfrontend;
        #endregion

        # region Events
        protected void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                //***********************
                //Retrieve user reference
                //***********************
                lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];
                //Check logged in status:
                bool _loggedIn = true;

                // The initial true is always overwritten here. Access depends only on what
                // IsUserValid returns for the session object and the "admin" role string.
                _loggedIn = IsUserValid(lpwebfrontend, "admin");

                log.Info("ManageSubscriptions.aspx");

                if (_loggedIn)
                {
                    // Goes through the typed Master property at the end of the class; it fails if
                    // the page's master page is not an ASMaster.
                    this.Master.Theme = 2;
                    //***********************
                    //Show Sidebar
                    //***********************
                    Session["ShowLPWASSidebar"] = "true";

                    //***********************
                    //Initial Page load
                    //***********************
                    if (!IsPostBack)
                    {
                        // Captions and button texts are set only on the first request. Both add
                        // buttons start hidden until a search finds a subscription with status 1.
                        FillLabels();
                        btnAddSubscription.Visible = false;
                        btnAddHosting.Visible = false;
                    }
                    else
                    {
                        //clear all messages                   
                        InfoMessage.Visible = false;
                        // Clears messages left over from the previous postback so that only the
                        // current action's outcome shows.
                        ErrorMessage.Visible = false;
                    }
                }
                else
                {
                    log.Debug("Access Denied!");
                    // Users who fail the check never reach the grids; the query string tells the
                    // start page why they were sent back.
                    Response.Redirect("Start.aspx?access=denied");
                }
            }
            catch (Exception ex)
            {
                // Any failure during load is logged with its stack trace and shown to the user as
                // a localized generic error instead of the exception text.
                log.Error("ManageSubscriptions.Page_Load causes an exception: ", ex);
                ErrorMessage.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
                ErrorMessage.Visible = true;
                InfoMessage.Visible = false;
            }
        }

        #endregion


        # region Private Methods

        protected void FillLabels()
        {
            // Each caption comes from the language collection by numeric text ID for the session's
            // language; the trailing comments name the text that is expected.
            FormLayout.FindItemOrGroupByName("UserData").Caption = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 4180);//Get Subscription Details
            btnGetSubscription.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 4180);//Get Subscription Details
            btnAddSubscription.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 4197);//Add Subscription          
            btnAddHosting.Text= SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 6016);//Add Hosting

            FormLayout.FindItemOrGroupByName("OrderNumber").Caption = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 4178);//Order No
            FormLayout.FindItemOrGroupByName("SubscriptionID").Caption = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 4179);// Subscription ID

        }
        /// <summary>
        /// Builds the search URL and fetches and deserializes the JSON. It binds both grids,
        /// formats dates and localizes captions, then sets button visibility and the info message
        /// from the first rows. Any exception hides both grids and both buttons and shows the
        /// exception message.
        /// </summary>
        protected void btnGetSubscription_Click(object sender, EventArgs e)
        {

            HttpWebRequest request = null;
            HttpWebResponse response = null;
            string url = MelriRa.helper.BillingService.Url + "subscription/getsubscriptionsbypurchase?purchaseid=" + Uri.EscapeDataString(subscriptionIDTextBox.Text);
            // The combo box value "E" switches to the endpoint that searches by customer email;
            // any other value keeps the purchase ID query.
            if (searchTypeComboBox.SelectedItem.Value.ToString() == "E")
            {
                url = MelriRa.helper.BillingService.Url + "subscription/getsubscriptionsforcustomer?customeremail=" + Uri.EscapeDataString(subscriptionIDTextBox.Text);
            }
            try
            {
                // These ServicePointManager settings apply to the whole process, so every later
                // HttpWebRequest in the application also uses TLS 1.2 only.
                System.Net.ServicePointManager.Expect100Continue = true;
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.ContentType = "application/json";
                request.Accept = "application/json";
                // The credential cache holds Basic credentials for this exact URL only, built in
                // GetCredential from app settings.
                request.Credentials = GetCredential(url);
                request.PreAuthenticate = true;
                // Ignoring missing members lets the service add JSON fields without breaking
                // deserialization. Ignoring nulls leaves those properties at their default values.
                var _jsonSetting = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };
                // GetResponse throws a WebException for error status codes, and the catch below
                // then hides the grids.
                response = (HttpWebResponse)request.GetResponse();
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    string data = reader.ReadToEnd();
                    GetSubscriptionByPurchaseIDResult oRes = JsonConvert.DeserializeObject<GetSubscriptionByPurchaseIDResult>(data, _jsonSetting);
                    //Ticket#2017080810000323 - get current subscriptions and store order no into dictionary
                    //for unique combination of subscriptionId and prodid.
                    List<Item> CurrentSubItems = new List<Item>();
                    // Flattens the items of all returned subscriptions into one list, keeping only
                    // those flagged current. The list order is the order used both for the details
                    // grid rows and for the stored order numbers.
                    foreach (Subscription sub in oRes.Subscriptions)
                    {
                        foreach (Item it in sub.Items)
                        {
                            if (it.IsCurrent)
                                CurrentSubItems.Add(it);
                        }

                    }
                    // Must receive the same list that is bound to gridSubscriptionDetails below,
                    // because orderNo_Init matches order numbers to rows by position.
                    StoreOrderNosInViewState(CurrentSubItems);
                    response.Close();
                    reader.Close();

                    gridSubscription.Visible = true;
                    gridSubscription.DataSource = oRes.Subscriptions;
                    gridSubscription.DataBind();

                    // Converts the user's date format to a .NET format string. For example,
                    // "YYYY-MM-DD" becomes "yyyy-MM-dd HH:mm:ss"; "MM" is left unchanged because
                    // it already means month. Without a logged-in user, ISO order is used.
                    foreach (GridViewDataColumn column in gridSubscription.Columns)
                    {
                        if (column.FieldName == "NextBillingDate" || column.FieldName == "StartDate")
                        {

                            if (lpwebfrontend != null && lpwebfrontend.userloggedin != null)
                            {
                                column.PropertiesEdit.DisplayFormatString = lpwebfrontend.userloggedin.User.DateFormat.Replace("YYYY", "yyyy").Replace("DD", "dd") + " HH:mm:ss";
                            }
                            else
                            {
                                column.PropertiesEdit.DisplayFormatString = "yyyy-MM-dd HH:mm:ss";
                            }
                        }
                    }

                    // Captions are assigned after DataBind, with columns looked up by field name.
                    // Renaming a field in the data classes breaks these lookups.
                    gridSubscription.Columns["Id"].Caption = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 4181);//Subscription ID
                    gridSubscription.Columns["CustomerId"].Caption = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 4182);//Customer Id
                    gridSubscription.Columns["CustomerCurrencyId"].Caption = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 4183);//Currency
                    gridSubscription.Columns["NextBillingDate"].Caption = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 4184);//NextBillingDtae
                    gridSubscription.Columns["StartDate"].Caption = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 4185);//StartDate
                    gridSubscription.Columns["Subscriptionstatus"].Caption = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 4186);//Status
                    gridSubscription.Columns["LastIntervalNo"].Caption = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 4187);//SubscriptionMode
                    gridSubscription.SettingsCommandButton.NewButton.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 4115);//certificate
                    gridSubscription.SettingsText.Title = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 4198);//Subscription Details

                    ErrorMessage.Visible = false;

                    // Only the first subscription row's status drives the buttons. In
                    // GetSubscriptionStatus, code 1 is mapped to "Active".
                    int status = Convert.ToInt32(gridSubscription.GetRowValues(0, "Subscriptionstatus"));
                    //This flag is set to true or false by Primary Status
                    btnAddSubscription.Visible = (status == 1) ? true : false;
                    btnAddHosting.Visible = (status == 1) ? true : false;

                    gridSubscriptionDetails.Visible = true;
                    gridSubscriptionDetails.DataSource = CurrentSubItems;
                    gridSubscriptionDetails.DataBind();

                    gridSubscriptionDetails.Columns["SubscriptionId"].Caption = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 4181);//Subscription ID
                    gridSubscriptionDetails.Columns["ProductId"].Caption= SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 4188);//Product No
                    gridSubscriptionDetails.Columns["ProductName"].Caption= SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 4189);//ProductName
                    gridSubscriptionDetails.Columns["ProductNameExtension"].Caption = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 4190);//Product Extension Name
                    gridSubscriptionDetails.Columns["RunningNo"].Caption= SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 4191);//SubscriptionRunning No
                    gridSubscriptionDetails.Columns["Quantity"].Caption= SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 4192);//Quantity
                    gridSubscriptionDetails.Columns[gridSubscriptionDetails.Columns.Count - 1].Caption = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 4193);//CommandButtons
                    gridSubscriptionDetails.SettingsText.Title = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 4199);//Product Details

                    // if quantity is 1 show slots, otherwise show only subscription details
                    Int32 quantity = Convert.ToInt32(gridSubscriptionDetails.GetRowValues(0, "Quantity"));
                    // Quantity is taken from the first current item only. Quantity 1 shows message
                    // 4194 and the hosting button. Quantity 3 hides the hosting button and shows
                    // no message. Any other quantity hides the hosting button and shows message
                    // 4195.
                    if (quantity == 1)
                    {
                        InfoMessage.Visible = true;
                        InfoMessage.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 4194);//Subscription with quantity one , so Slot Details will be shown
                        btnAddHosting.Visible = true;
                    }
                    else
                    {
                        btnAddHosting.Visible = false;
                        if (quantity != 3)
                        {
                            InfoMessage.Visible = true;
                            InfoMessage.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 4195);//No Slot Details will be shown
                        }
                    }

                    // Runs last, so for any status other than 1 the deactivation text replaces
                    // whichever quantity message was set above.
                    if (status != 1)
                    {
                        //If subscription status is not active then show corresponding message
                        InfoMessage.Visible = true;
                        InfoMessage.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 4196);//Subscription deactivated
                    }                 
                }
            }
            catch (Exception ex)
            {
            // Only the message is logged here, and the raw exception message is shown to the user
            // instead of a localized text.
            log.Error(" ManageSubscriptions Error Message : " + ex.Message);
            ErrorMessage.Visible = true;
            ErrorMessage.Text = "Error Message : " + ex.Message;
            InfoMessage.Visible = false;
            gridSubscriptionDetails.Visible = false;
            btnAddSubscription.Visible = false;
            btnAddHosting.Visible = false;
            gridSubscription.Visible = false;
        }
        }

        /// <summary>
        /// Creates a new cache on each call. It registers one Basic credential for the given URI,
        /// with username and password read from app settings.
        /// </summary>
        CredentialCache GetCredential(string url)
        {
            CredentialCache credentialCache = new CredentialCache();
            //Production Configuration
            credentialCache.Add(new Uri(url), "Basic", new NetworkCredential(ConfigurationManager.AppSettings["CleverBridgeUsername"], ConfigurationManager.AppSettings["CleverBridgePassword"]));
            return credentialCache;
        }

        /// <summary>
        /// Runs in a grid callback rather than a full postback, so navigation has to use
        /// RedirectOnCallback. Only the "ChangeSubscription" button is handled. The clicked row's
        /// visible index selects the subscription, product and running number passed to the update
        /// page.
        /// </summary>
        protected void gridSubscriptionDetails_CustomButtonCallback(object sender, DevExpress.Web.ASPxGridViewCustomButtonCallbackEventArgs e)
        {
            if (e.ButtonID != "ChangeSubscription")
                return;
            object subscriptionId = gridSubscriptionDetails.GetRowValues(e.VisibleIndex, "SubscriptionId");
            object runningNo = gridSubscriptionDetails.GetRowValues(e.VisibleIndex, "RunningNo");
            object prodId = gridSubscriptionDetails.GetRowValues(e.VisibleIndex, "ProductId");
            ASPxWebControl.RedirectOnCallback("UpdateSubscription.aspx?subscriptionid=" + subscriptionId.ToString() + "&productid=" + prodId + "&runningno=" + runningNo.ToString() + "&ctype=admin");
        }

        /// <summary>
        /// Called for each order number label in the details grid template. The label's naming
        /// container gives the row's visible index, which picks the matching entry from the
        /// ViewState list. Errors such as an index past the list end are only logged, leaving the
        /// label empty.
        /// </summary>
        protected void orderNo_Init(object sender, EventArgs e)
        {
            try
            {
                if (this.ViewState["OrderNos"] != null)
                {
                    List<string> orderNos = (List<string>)this.ViewState["OrderNos"];
                    ASPxLabel lbl = sender as ASPxLabel;
                    GridViewDataItemTemplateContainer templateContainer = lbl.NamingContainer as GridViewDataItemTemplateContainer;
                    lbl.Text = orderNos[templateContainer.VisibleIndex];
                }
            }
            catch (Exception Ex)
            {
                log.Error("ManageSubscriptions orderNo_Init Exception : " + Ex);
            }
            
        }

        /// <summary>
        /// Builds one order number string per current item, in item order. For an item with
        /// purchases at interval numbers 1, 2 and 3, the purchase ID of interval 3 is used. Items
        /// without purchases get an empty string, so later positions stay aligned.
        /// </summary>
        protected void StoreOrderNosInViewState(List<Item> CurrentSubItems)
        {
            try
            {
                List<string> orderNos = new List<string>();
                foreach (MelriRa.helper.Item i in CurrentSubItems)
                {
                    if (i.SubscriptionPurchaseItems != null)
                        orderNos.Add(i.SubscriptionPurchaseItems.OrderByDescending(e => e.SubscriptionIntervalNo).FirstOrDefault().PurchaseId.ToString());
                    else
                        orderNos.Add("");
                }
                // ViewState carries the list across postbacks, so the labels can be filled again
                // when the grid is recreated on later requests.
                this.ViewState["OrderNos"] = orderNos;
            }
            catch (Exception Ex)
            {
                log.Error("ManageSubscriptions StoreOrderNosInViewState Exception : " + Ex);
            }
            
        }

        /// <summary>
        /// The grid's New button does not open an inline edit form. It redirects to the add page
        /// for the subscription in the first details row.
        /// </summary>
        protected void gridSubscriptionDetails_InitNewRow(object sender, DevExpress.Web.Data.ASPxDataInitNewRowEventArgs e)
        {
            ASPxGridView gridView = (ASPxGridView)sender;
            string subId = Convert.ToString(gridView.GetRowValues(0, "SubscriptionId"));
            ASPxWebControl.RedirectOnCallback("AddSubscription.aspx?subscriptionid=" + subId + "&ctype=admin");
        }
        #endregion

        #region Private Method

        /// <summary>
        /// Non-data rows, such as headers, have a negative visible index and are left untouched.
        /// </summary>
        protected void gridSubscriptionDetails_CustomButtonInitialize(object sender, ASPxGridViewCustomButtonEventArgs e)
        {
            try
            {
                log.Info(" gridSubscriptionDetails_CustomButtonInitialize Called");
                if (e.VisibleIndex < 0)
                    return;

                int status = Convert.ToInt32(gridSubscription.GetRowValues(0, "Subscriptionstatus"));

                e.Visible = status == 1 ? DefaultBoolean.False : DefaultBoolean.False;
            }
            catch(Exception Ex)
            {
                log.Error("Error occured in gridSubscriptionDetails_CustomButtonInitialize : " + Ex);
            }
           
        }

        /// <summary>
        /// The New command button is shown only when the first subscription's status is 1, matching
        /// the add buttons set after a search.
        /// </summary>
        protected void gridSubscriptionDetails_CommandButtonInitialize(object sender, ASPxGridViewCommandButtonEventArgs e)
        {
            if (e.ButtonType == ColumnCommandButtonType.New)
            {
                int status = Convert.ToInt32(gridSubscription.GetRowValues(0, "Subscriptionstatus"));
                e.Visible = status == 1 ? true : false;
            }
        }

        /// <summary>
        /// Builds a new map on every call from status code to English display name, covering codes
        /// 0 through 5.
        /// </summary>
        protected Dictionary<int, String> GetSubscriptionStatus()
        {
            //https://eu.cleverbridge.com/app/doc/subscription-ChangeSubscriptionStatus-Subscriptions
            Dictionary<int, String> dicSubStatus = new Dictionary<int, String>();
            dicSubStatus.Add(0, "Undefined");
            dicSubStatus.Add(1, "Active");
            dicSubStatus.Add(2, "Deactivated");
            dicSubStatus.Add(3, "AwaitingReinstate");
            dicSubStatus.Add(4, "Finished");
            dicSubStatus.Add(5, "Removed");
            return dicSubStatus;
        }

        protected void gridSubscription_CustomColumnDisplayText(object sender, DevExpress.Web.ASPxGridViewColumnDisplayTextEventArgs e)
        {
            if (e.Column.FieldName == "Subscriptionstatus")
            {
                // A status code outside 0 to 5 has no entry, so the lookup throws
                // KeyNotFoundException while the grid renders.
                e.DisplayText = GetSubscriptionStatus()[Convert.ToInt32(e.Value)];
            }
        }

        /// <summary>
        /// Reads the first subscription and first item rows and stores the product name in Session
        /// for the target page. A quantity other than 3 goes to the upgrade page with product and
        /// running number. Quantity 3 goes to the add page with only the subscription and currency
        /// IDs.
        /// </summary>
        protected void btnAddSubscription_Click(object sender, EventArgs e)
        {
            string subscriptionid = Convert.ToString(gridSubscription.GetRowValues(0, "Id"));
            string cId = Convert.ToString(gridSubscription.GetRowValues(0, "CustomerCurrencyId"));
            object runningNo = gridSubscriptionDetails.GetRowValues(0, "RunningNo");
            object prodId = gridSubscriptionDetails.GetRowValues(0, "ProductId");
            Session["MonthlyProdName"] = gridSubscriptionDetails.GetRowValues(0, "ProductName");
            Int32 quantity = Convert.ToInt32(gridSubscriptionDetails.GetRowValues(0, "Quantity"));
            if (quantity != 3)
            {
                Response.Redirect("AutoUpgradeSubscription.aspx?subscriptionid=" + subscriptionid + "&cid=" + cId + "&productid=" + prodId + "&runningno=" + runningNo.ToString() + "&ctype=admin");
            }
            else
            {
                Response.Redirect("AddSubscription.aspx?subscriptionid=" + subscriptionid + "&cid=" + cId + "&ctype=admin");

            }
        }

        /// <summary>
        /// Same source values as btnAddSubscription_Click, but there is no branch for quantity 3,
        /// so in that case the click leaves the user on this page.
        /// </summary>
        protected void btnAddHosting_Click(object sender, EventArgs e)
        {
            string subscriptionid = Convert.ToString(gridSubscription.GetRowValues(0, "Id"));
            string cId = Convert.ToString(gridSubscription.GetRowValues(0, "CustomerCurrencyId"));
            object runningNo = gridSubscriptionDetails.GetRowValues(0, "RunningNo");
            object prodId = gridSubscriptionDetails.GetRowValues(0, "ProductId");
            Session["MonthlyProdName"] = gridSubscriptionDetails.GetRowValues(0, "ProductName");
            Int32 quantity = Convert.ToInt32(gridSubscriptionDetails.GetRowValues(0, "Quantity"));
            if (quantity != 3)
            {
                Response.Redirect("AutoUpgradeHostingSubscription.aspx?subscriptionid=" + subscriptionid + "&cid=" + cId + "&productid=" + prodId + "&runningno=" + runningNo.ToString() + "&ctype=admin");
            } 
        }

        #endregion

        #region Properties
        /// <summary>
        /// Hides the base Master property with a typed cast so page code can reach ASMaster members
        /// such as Theme. It throws InvalidCastException if another master page is configured.
        /// </summary>
        public new ASMaster Master
        {
            get
            {
                return (ASMaster)base.Master;
            }
        }
        #endregion

    }
