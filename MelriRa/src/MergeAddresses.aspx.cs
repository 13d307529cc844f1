/*
 * Lets a company admin merge several customer addresses, whose ids are kept in
 * Session["MergeAddressesCustomerIds"], into one new record. Page_Load checks access, reads Mode
 * (the address type, default 1) into a hidden field and calls FillVerticalGrid, which builds the
 * SQL for those records. That query is stored in ViewState and handed to the SqlDataSource in
 * grid_BeforePerformDataSelect whenever the grid selects data. A client callback with the command
 * merge passes, for each field, which record to take the value from; MergeItems then builds the
 * new customer, calls CustomerHandling.joinCustomers with the old ids and redirects to
 * ManageCustomers.aspx.
 */
using System;
using System.Reflection;
using System.Web;
using MySql.Data.MySqlClient;
using log4net;
using PelteLin.NET.Dapper.Domain.Services;
using SelvaLix.service;
using PelteLin.NET.Utils;
using MelriRa;
using MKWeb;
using ActivationServer.AppCode;
using System.Collections.Generic;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Impl;
using Newtonsoft.Json;
using DevExpress.Web;
using PelteLinMySQL.NET;

public partial class MergeAddresses : ActivationServerPage
{
    /// <summary>
    /// Loaded from Session in Page_Load, and lazily by the public display helpers when they run
    /// before it is set.
    /// </summary>
    private LPWebFrontend lpwebfrontend;
    private readonly MySqlConnection sqlConn = new MySqlConnection(ASConfiguration.ConnectionString);

    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private void FillLabels()
    {
        log.Debug("MergeAddresses.FillLabels called");
        // Mode "1" uses text 401 for the back link and any other mode uses 523; the link returns
        // to ManageCustomers with the same Mode.
        if (hfMode.Value == "1")
            hlManageAddress.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 401);
        else
            hlManageAddress.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 523);

        hlManageAddress.NavigateUrl = "ManageCustomers.aspx?Mode=" + hfMode.Value;

    }

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];
            lblError.Visible = false;
            lblError.Text = "";

            // The initial true is overwritten at once, so access depends only on IsUserValid with
            // "vam".
            bool isCompanyAdmin = true;
            isCompanyAdmin = IsUserValid(lpwebfrontend, "vam");
            log.Info("MergeAddresses.aspx");

            if (isCompanyAdmin)
            {
                Master.Theme = 2;
                Session["ShowLPWASSidebar"] = "true";

                if (!IsPostBack)
                {
                    int pageIndex = 0;

                    // PI is parsed as a base-10 integer when present; a non-numeric value throws
                    // and ends up in the catch below.
                    if (Request.Params["PI"] != null && Request.Params["PI"] != "")
                    {
                        pageIndex = Convert.ToInt32(Request.Params["PI"], 10);
                    }
                    hfMode.Value = Request.Params["Mode"];

                    // A missing or empty Mode falls back to "1", so later code always finds a
                    // non-empty hidden field.
                    if (string.IsNullOrEmpty(hfMode.Value))
                    {
                        hfMode.Value = "1";
                    }
                    FillVerticalGrid(pageIndex, string.Empty);

                    FillLabels();
                }
                else
                {
                    // On postbacks no BtnAction is dispatched; merge and reset arrive as grid
                    // callbacks handled in grid_CustomCallback.
                    Master.BtnAction = string.Empty;
                }
            }
            else
            {
                log.Debug("Access Denied!");
                // Users who fail the check are sent to the start page with access=denied.
                Response.Redirect("Start.aspx?access=denied");
            }
        }
        catch (Exception ex)
        {
            log.Error("MergeAddresses.Page_Load causes an exception: ", ex);
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            lblError.Visible = true;
        }
    }

    protected void FillVerticalGrid(int pageIndex, string sortExpression)
    {
        try
        {
            log.Debug("MergeAddresses.FillGrid called");
            // The header uses text 3158 for mode 1 and 3160 for any other mode.
            if (hfMode.Value == "1")
                lblGridHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 3158);
            else
                lblGridHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 3160);

            // CompanyName is stripped of tab, newline and carriage-return characters and trimmed.
            // A NULL name becomes localized text 111, escaped because it sits inside a quoted SQL
            // literal. Rows with a NULL AddressType count as type 1, and the mode is parsed with a
            // fallback of 1, so Mode "2" filters on AddressType = 2.
            string ManageCustomersQuery = " SELECT " +
                                        " C.idCustomerInfo,  ifnull(TRIM(Replace(Replace(Replace(C.CompanyName,'\t',''),'\n',''),'\r','')), ' " + MySqlHelper.EscapeString(LanguageCollection.getTextForID(lpwebfrontend.Language, 111)) + "') as CompanyName, " +
                                        " C.FirstName, C.LastName, C.Salutation, C.AcademicTitle,C.JobTitle, C.StreetAddress1, C.StreetAddress2, C.ZIP, C.City, C.State, C.Country, C.Phone1, " +
                                        " C.Phone2, C.Language,C.WebAddress, C.Newsletter1, C.Newsletter2, C.Newsletter3, C.Newsletter4, C.Customer1, C.Customer2, C.Projectname," +
                                        "C.eMail, C.EntryKey,C.CustomerNumber, C.Created AS Created, C.CreatedBy, C.Modified AS Modified, C.ModifiedBy" +
                                        " FROM tblCustomerInfo C where ifnull(C.AddressType, 1) = " + SWUtil.strToIntDef(hfMode.Value, 1);

            // The session ids are joined into an IN list with commas between them but none after
            // the last, so [12, 15, 20] gives IN (12,15,20). An empty list adds no IN clause, and
            // a missing list sends the user back to ManageCustomers.
            if (Session["MergeAddressesCustomerIds"] != null)
            {
                List<object> lstItemIds = Session["MergeAddressesCustomerIds"] as List<object>;
                if (lstItemIds.Count > 0)
                {
                    ManageCustomersQuery += " AND C.idCustomerInfo IN (";
                    int ItemCount = 1;
                    foreach (var selectedItem in lstItemIds)
                    {
                        if (ItemCount != lstItemIds.Count)
                            ManageCustomersQuery += selectedItem?.ToString() + ",";
                        else
                            ManageCustomersQuery += selectedItem?.ToString();
                        ItemCount++;
                    }
                    ManageCustomersQuery += ")";
                }
            }
            else
            {
                Response.Redirect("ManageCustomers.aspx?Mode=" + hfMode.Value);
            }

            // ORDER BY is appended before IntegrateSearchNSortInSQL runs under the key "mc_c"; if
            // no sort is stored for that key yet, CompanyName is stored first.
            ManageCustomersQuery += " ORDER BY CompanyName";

            if (string.IsNullOrEmpty(this.lpwebfrontend.getLastSortExpression("mc_c")))
            {
                this.lpwebfrontend.setLastSortExpression("mc_c", "CompanyName");
            }

            string myQuery = lpwebfrontend.IntegrateSearchNSortInSQL(ManageCustomersQuery, string.Empty, "", false, "mc_c");
            // Kept in ViewState so that grid_BeforePerformDataSelect can supply it again on later
            // callbacks, when this method does not run.
            ViewState["ManageCustomersQuery"] = myQuery;

            // The data-item template is assigned before DataBind so that the bound rows use it.
            grid.Templates.DataItem = new RadioTemplate();
            grid.DataBind();

            // Each row whose field name matches an AddressListFields entry, ignoring case, gets
            // that entry's caption. Date fields get the user's DateFormat with YYYY and DD turned
            // into .NET's yyyy and dd (for example DD.MM.YYYY becomes dd.MM.yyyy), or yyyy-MM-dd
            // when no user is logged in.
            DataFields listFields = lpwebfrontend.AddressListFields;

            foreach (var vRow in grid.Rows)
            {
                if (vRow != null)
                {
                    foreach (DataField lF in listFields)
                    {
                        if (vRow.FieldName.Equals(lF.Field, StringComparison.InvariantCultureIgnoreCase))
                        {
                            vRow.Caption = lF.Caption;
                            if (lF.DataType == System.TypeCode.DateTime)
                            {
                                if (lpwebfrontend.userloggedin != null)
                                {
                                    vRow.PropertiesEdit.DisplayFormatString = lpwebfrontend.userloggedin.User.DateFormat.Replace("YYYY", "yyyy").Replace("DD", "dd");
                                }
                                else
                                {
                                    vRow.PropertiesEdit.DisplayFormatString = "yyyy-MM-dd";
                                }
                            }
                        }
                    }
                }
            }

            grid.Theme = lpwebfrontend.userloggedin.User.UserTheme;
        }

        catch (Exception ex)
        {
            // Errors are only logged; the grid keeps whatever state it had reached.
            log.Error("MergeAddresses.FillVerticalGrid caused exception: " + ex);
        }
    }

    protected void grid_BeforePerformDataSelect(object sender, EventArgs e)
    {
        try
        {
            // Runs before each data selection; while no query has been stored, the data source is
            // left unchanged.
            if (ViewState["ManageCustomersQuery"] != null)
            {

                string myQuery = Convert.ToString(ViewState["ManageCustomersQuery"]);
                SqlDataSourceForManageCustomers.SelectCommand = myQuery;
                SqlDataSourceForManageCustomers.ConnectionString = ASConfiguration.ConnectionString;
                SqlDataSourceForManageCustomers.ProviderName = "MySql.Data.MySqlClient";
                ASPxVerticalGrid grid = (ASPxVerticalGrid)sender;
            }
        }
        catch (Exception ex)
        {
            log.Error("grid_BeforePerformDataSelect caused exception: " + ex);
        }
    }
    /// <summary>
    /// The callback parameters are JSON with a Command and Args: merge joins the records, reset
    /// rebinds the grid with a fresh RadioTemplate, and any other command is ignored.
    /// </summary>
    protected void grid_CustomCallback(object sender, ASPxVerticalGridCustomCallbackEventArgs e)
    {
        try
        {
            Parameter param = JsonConvert.DeserializeObject<Parameter>(e.Parameters);
            switch (param.Command)
            {
                case "merge":
                    MergeItems(param.Args);
                    break;
                case "reset":
                    grid.Templates.DataItem = new RadioTemplate();
                    grid.DataBind();
                    break;
            }

        }
        catch (Exception ex)
        {
            log.Error("MergeAddresses.CustomCllBack caused exception: " + ex);
        }
    }

    /// <summary>
    /// items maps a grid field name to the visible index of the record whose value is copied; for
    /// example {CompanyName: 0, City: 2} takes the company name from the first record and the city
    /// from the third. Keys not handled by the switch are ignored, so those fields keep their
    /// defaults on the new customer.
    /// </summary>
    private void MergeItems(Dictionary<string, int> items)
    {
        try
        {
            ASCustomerInfoAggregate customerAggregate = new ASCustomerInfoAggregate();
            ASCustomerInfo newcustomerRoot = new ASCustomerInfo();

            foreach (var key in items.Keys)
            {
                switch (key)
                {
                    case "CompanyName":
                        newcustomerRoot.CompanyName = Convert.ToString(grid.GetRecordValues(items[key], key));
                        break;
                    case "FirstName":
                        newcustomerRoot.FirstName = Convert.ToString(grid.GetRecordValues(items[key], key));
                        break;
                    case "LastName":
                        newcustomerRoot.LastName = Convert.ToString(grid.GetRecordValues(items[key], key));
                        break;
                    case "Salutation":
                        newcustomerRoot.Salutation = Convert.ToString(grid.GetRecordValues(items[key], key));
                        break;
                    case "AcademicTitle":
                        newcustomerRoot.AcademicTitle = Convert.ToString(grid.GetRecordValues(items[key], key));
                        break;
                    case "JobTitle":
                        newcustomerRoot.JobTitle = Convert.ToString(grid.GetRecordValues(items[key], key));
                        break;
                    case "StreetAddress1":
                        newcustomerRoot.StreetAddress1 = Convert.ToString(grid.GetRecordValues(items[key], key));
                        break;
                    case "StreetAddress2":
                        newcustomerRoot.StreetAddress2 = Convert.ToString(grid.GetRecordValues(items[key], key));
                        break;
                    case "ZIP":
                        newcustomerRoot.ZIP = Convert.ToString(grid.GetRecordValues(items[key], key));
                        break;
                    case "City":
                        newcustomerRoot.City = Convert.ToString(grid.GetRecordValues(items[key], key));
                        break;
                    case "State":
                        newcustomerRoot.State = Convert.ToString(grid.GetRecordValues(items[key], key));
                        break;
                    case "Country":
                        newcustomerRoot.Country = Convert.ToString(grid.GetRecordValues(items[key], key));
                        break;
                    case "Phone1":
                        newcustomerRoot.Phone1 = Convert.ToString(grid.GetRecordValues(items[key], key));
                        break;
                    case "Phone2":
                        newcustomerRoot.Phone2 = Convert.ToString(grid.GetRecordValues(items[key], key));
                        break;
                    case "eMail":
                        newcustomerRoot.eMail = Convert.ToString(grid.GetRecordValues(items[key], key));
                        break;
                    case "Language":
                        newcustomerRoot.Language = Convert.ToString(grid.GetRecordValues(items[key], key));
                        break;
                    case "WebAddress":
                        newcustomerRoot.WebAddress = Convert.ToString(grid.GetRecordValues(items[key], key));
                        break;
                    case "Newsletter1":
                        // An empty or null cell gives false; otherwise the raw value is converted
                        // with Convert.ToBoolean.
                        newcustomerRoot.Newsletter1 = !string.IsNullOrEmpty(Convert.ToString(grid.GetRecordValues(items[key], key))) ? Convert.ToBoolean(grid.GetRecordValues(items[key], key)) : false;
                        break;
                    case "Newsletter2":
                        newcustomerRoot.Newsletter2 = !string.IsNullOrEmpty(Convert.ToString(grid.GetRecordValues(items[key], key))) ? Convert.ToBoolean(grid.GetRecordValues(items[key], key)) : false;
                        break;
                    case "Newsletter3":
                        newcustomerRoot.Newsletter3 = !string.IsNullOrEmpty(Convert.ToString(grid.GetRecordValues(items[key], key))) ? Convert.ToBoolean(grid.GetRecordValues(items[key], key)) : false;
                        break;
                    case "Newsletter4":
                        newcustomerRoot.Newsletter4 = !string.IsNullOrEmpty(Convert.ToString(grid.GetRecordValues(items[key], key))) ? Convert.ToBoolean(grid.GetRecordValues(items[key], key)) : false;
                        break;
                    case "Customer1":
                        newcustomerRoot.Customer1 = Convert.ToString(grid.GetRecordValues(items[key], key));
                        break;
                    case "Customer2":
                        newcustomerRoot.Customer2 = Convert.ToString(grid.GetRecordValues(items[key], key));
                        break;
                    case "EntryKey":
                        newcustomerRoot.EntryKey = Convert.ToString(grid.GetRecordValues(items[key], key));
                        break;
                    case "Projectname":
                        newcustomerRoot.Projectname = Convert.ToString(grid.GetRecordValues(items[key], key));
                        break;
                    case "CustomerNumber":
                        newcustomerRoot.CustomerNumber = Convert.ToString(grid.GetRecordValues(items[key], key));
                        break;
                }
            }
            // The address type comes from the mode with a fallback of 1, and the creator is the
            // logged-in username; the new customer is the only entry in the aggregate.
            newcustomerRoot.AddressType = SWUtil.strToIntDef(hfMode.Value, 1);
            newcustomerRoot.CreatedBy = lpwebfrontend.userloggedin.User.Username;
            customerAggregate.Add(newcustomerRoot);

            try
            {
                // The session ids are stored as objects and converted to int for joinCustomers;
                // without a session list an empty id list is passed.
                List<int> customerIds = new List<int>();
                if (Session["MergeAddressesCustomerIds"] != null)
                {
                    List<object> customerObjectIds = Session["MergeAddressesCustomerIds"] as List<object>;
                    foreach (var customerObjectId in customerObjectIds)
                    {
                        customerIds.Add(Convert.ToInt32(customerObjectId));
                    }
                }
                int idnew = CustomerHandling.joinCustomers(customerAggregate, customerIds);

                // A return of 0 shows text 407 and clears the session selection; any other value
                // shows text 127 and keeps it. Both paths redirect through the callback to
                // ManageCustomers, filtered by the URL-encoded new company name and the same mode.
                if (idnew == 0)
                {
                    grid.JSProperties["cpMessage"] = LanguageCollection.getTextForID(lpwebfrontend.Language, 407);
                    Session["MergeAddressesCustomerIds"] = null;
                    DevExpress.Web.ASPxWebControl.RedirectOnCallback("ManageCustomers.aspx?CompanyName=" + HttpUtility.UrlEncode(newcustomerRoot.CompanyName) + "&Mode=" + hfMode.Value);
                }
                else
                {
                    grid.JSProperties["cpMessage"] = LanguageCollection.getTextForID(lpwebfrontend.Language, 127);
                    DevExpress.Web.ASPxWebControl.RedirectOnCallback("ManageCustomers.aspx?CompanyName=" + HttpUtility.UrlEncode(newcustomerRoot.CompanyName) + "&Mode=" + hfMode.Value);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        catch (Exception ex)
        {
            // Any failure while building or joining is logged and the save-failed text is put on
            // lblError.
            log.Error("ManageCustomer.SaveCustomer causes an exception: ", ex);
            lblError.Visible = true;
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "save.failed");
        }
    }


    /// <summary>
    /// Maps a raw database value to its display value using the ManipulationData of the
    /// AddressListFields entry whose Field equals fieldName exactly; this match is case-sensitive,
    /// unlike the caption match in FillVerticalGrid. The loop does not stop at the first hit, so
    /// the last matching DatabaseValue wins; unmatched values, and all values on an exception, are
    /// returned unchanged.
    /// </summary>
    public string CustomRowDisplayText(string dbValue, string fieldName)
    {
        string retVal = dbValue;
        try
        {
            // Loaded here because this helper can run while the field is still unset.
            if (lpwebfrontend == null)
            {
                lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];

            }
            DataFields fields = lpwebfrontend.AddressListFields;
            foreach (DataField field in fields)
            {
                if (field.ManipulationData.Count > 0)
                {
                    if (field.Field == fieldName)
                    {
                        for (int i = 0; i < field.ManipulationData.Count; i++)
                        {
                            if (Convert.ToString(dbValue) == field.ManipulationData[i].DatabaseValue)
                                retVal = field.ManipulationData[i].DisplayValue;
                        }
                    }
                }
            }
            return retVal;
        }
        catch (Exception ex)
        {
            log.Error("grid_CustomRowDisplayText caused exception: " + ex);
            return dbValue;
        }
    }
    /// <summary>
    /// Returns text 3164 in the session language, loading the frontend first if needed.
    /// </summary>
    public string GetSelectAllDisplayText()
    {
        if (lpwebfrontend == null)
        {
            lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];
        }
        return LanguageCollection.getTextForID(lpwebfrontend.Language, 3164);
    }

    /// <summary>
    /// Typed access to the master page's Theme and BtnAction.
    /// </summary>
    public new ASMaster Master { get { return (ASMaster)base.Master; } }
}
