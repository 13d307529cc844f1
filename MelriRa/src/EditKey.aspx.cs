/*
 * Shows and manages one activation record, whose id arrives in the request parameter
 * MKWebRF_idWASActivation and is kept in hfIdWASActivation across postbacks. Page_Load checks the
 * "vam" permission, then on first load saves the referrer, clears cached lists and Session
 * queries, and sets the captions. A tab click stores the tab name in ViewState["CurrentTab"], and
 * FillGrids builds that tab's SQL and stores it in Session. When the grid binds, its
 * BeforePerformDataSelect handler copies that SQL into the data source, and the
 * CustomColumnDisplayText handlers turn raw values into display text. Users with "dlu" can
 * deactivate slots through Deactivate, and the unlock-key tab requests a new activation key from
 * the application-wide worker.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using MelriRa;
using MKWeb;
using DevExpress.Web;
using System.Web.Configuration;
using System.Data.SqlClient;
using System.Reflection;
using DevExpress.XtraPrinting;
using DevExpress.Export;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Services;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.BObjects;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using MelriRa.helper;
using LanguageCollection = SelvaLix.Impl.LanguageCollection;

public partial class EditKey : ActivationServerPage
{
    #region System log4net

    /// <summary>
    /// One logger per class, named after the page type and shared by every request that runs this
    /// page.
    /// </summary>
    private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    #endregion

    #region Master Page

    /// <summary>
    /// Typed view of the master page, so Page_Load can set Theme and BtnAction. The cast throws if
    /// the page is ever run under a master of another type.
    /// </summary>
    public ASMaster Master
    {
        get { return (ASMaster)base.Master; }
    }

    #endregion

    #region Attributes

    #region Previous Page URL

    /// <summary>
    /// Holds the referrer captured on first load. ViewState keeps it across postbacks, where
    /// Request.UrlReferrer would point at this page itself. It stays null when the browser sent no
    /// referrer, and then the Back tab falls back to Start.aspx.
    /// </summary>
    public string SPreviousPageUrl
    {
        get
        {
            return (string)ViewState["sPreviousPageUrl"];
        }
        set
        {
            ViewState["sPreviousPageUrl"] = value;
        }
    }

    #endregion

    #region Deactivate Method

    /// <summary>
    /// Deactivates one activation slot through the worker held in Application["wsworker"], passing
    /// the client IP and the logged-in user's DB name. It returns true only when the worker returns
    /// 0 and nothing throws. Every failure is logged and turned into false, so RowDeleting and the
    /// bulk callback only need to check the bool to pick their message.
    /// </summary>
    private bool Deactivate(int idWASRequest, int idWASActivation, int idWASActivationSlot)
    {
        bool ret = true;
        try
        {
            // If Application holds no worker under this key, ws is null and the call below throws;
            // the catch turns that into false.
            SelvaLix.service.WSWorker ws = (SelvaLix.service.WSWorker)Application["wsworker"];
            string ip = SelvaLix.Impl.WebFrontendHelper.GetUserIp(this.Context.Request);
            // Relies on the lpwebfrontend field that Page_Load sets from Session. Both callers are
            // postback handlers that run after Page_Load.
            string userDBName = lpwebfrontend.userloggedin.DBName; // Language DBName to be used 
            // Logs all three ids so a failed deactivation can be matched to the grid row that was
            // chosen.
            log.Debug("DeactivateSlotByGUI called with input parameters idWASRequest :  " + idWASRequest.ToString() + " ,idWASActivation : " + idWASActivation.ToString() + " ,idWASActivationSlot : " + idWASActivationSlot.ToString());
            // Only a return code of 0 leads to the notice below. Any other code is logged with its
            // value and reported as failure, and no notice is written.
            int rc_deactivate = ws.deactivateSlotByGUI(ip, idWASActivation, idWASActivationSlot, userDBName, "User");
            // On success the notice is filed under an id taken first from the request parameter
            // MKWebRF_idWASActivation, then from Session["IdWASActivation"], and otherwise 0.
            // Convert.ToInt32 with base 10 throws on text that is not a number, and the outer
            // catch then reports failure even though the slot was already deactivated.
            if (rc_deactivate == 0)
            {
                // Deactivation of unknown computer
                string noteReason = "Deactivation of unknown computer";
                //Write automated notice
                int uid = Request.Params["MKWebRF_idWASActivation"] != null ? Convert.ToInt32(Request.Params["MKWebRF_idWASActivation"], 10) : (Session["IdWASActivation"] != null ? Convert.ToInt32(Session["IdWASActivation"]) : 0);
                // Looks up the request row the slot belongs to, so the notice can name the
                // customer and host instead of the generic reason.
                string query = "SELECT * FROM tblWASRequest WHERE idWASRequest = " + idWASRequest.ToString();
                List<ASRequest> requestList;
                requestList = SelvaLix.Domain.Services.ASRequestService.getByQuery(SelvaLix.service.ASConfiguration.ConnectionString, query);
                // With no matching row, noteReason keeps the generic text set just above.
                if (requestList != null && requestList.Count > 0)
                {
                    SelvaLix.Domain.BObjects.ASRequestBO requestBO = new ASRequestBO();
                    requestBO.request = requestList[0];

                    // The value 22 is passed to buildLPAdvResult as it stands. The result supplies
                    // the email address, customer name, app version and hostname used in the note.
                    SelvaLix.service.LPAdvRequest LPAdvRequest = requestBO.buildLPAdvResult(22, SelvaLix.service.ASConfiguration.ConnectionString);
                    // Uses a fixed day-month-year format with 24-hour time, independent of the
                    // user's date format, so every automatic note reads the same way.
                    string dtcreated = requestBO.request.Created.ToString("dd-MM-yyyy HH:mm:ss");

                    // The note joins five comma-separated values after the "Deactivate license:"
                    // prefix, in this order: email, customer, app version, creation time,
                    // hostname.
                    noteReason = $"Deactivate license:{LPAdvRequest.EMailAdr}, {LPAdvRequest.Customername}, {LPAdvRequest.AppVersion}, {dtcreated}, {LPAdvRequest.Hostname}";
                }
                // The notice is written through LPWASEditKey, the type that Page_Load registers
                // for AjaxPro. It is saved under uid and the user's DB name.
                var lpwasek = new MelriRa.LPWASEditKey();
                lpwasek.SaveAutomateNotices(noteReason, uid, userDBName);
            }
            else
            {
                // A code other than 0 is logged here so the caller's generic failure message can
                // be traced to the worker's actual result.
                log.Error("EditKey.Deactivate: DeactivateSlotByGUI returns " + rc_deactivate.ToString());
                ret = false;
            }
        }
        catch (Exception ex)
        {
            log.Error("Error in Deactivate: ", ex);
            ret = false;
        }
        return ret;
    }

    #endregion

    #region Init Attributes

    /// <summary>
    /// sCheckDeactSQL and sHistorySQL are rebuilt by InitAttributes on every request, because they
    /// embed the activation id read from the hidden field at that moment.
    /// </summary>
    private string sCheckDeactSQL;
    private string sHistorySQL;
    /// <summary>
    /// Session-held front-end object that Page_Load loads on every request. The display-text
    /// handlers reload it from Session when it is still null.
    /// </summary>
    private LPWebFrontend lpwebfrontend;

    /// <summary>
    /// Parses the hidden activation id for use in SQL text. int.TryParse sets id to 0 on failure,
    /// so an empty or non-numeric field gives 0 instead of an exception. For example, "123" gives
    /// 123 and "" gives 0, and queries then simply match activation 0.
    /// </summary>
    private int ActivationIdForSql()
    {
        int id;
        int.TryParse(hfIdWASActivation.Value, out id);
        return id;
    }

    /// <summary>
    /// Must run after hfIdWASActivation is set: on first load after the request parameter is copied
    /// in, and on postback from the value restored with the hidden field. Both SQL strings take the
    /// id at this point.
    /// </summary>
    private void InitAttributes()
    {
        //  idWASActivation int2
        //   idWASActivationKeytype int2
        //   idWASActivationSlot int2
        //   idWASRequest   int4

        log.Debug("EditKey.InitAttributes called");

        // Joins requests to activations through the link table, keeps only activations with
        // Keytype 3 and requests of type 4 or 5, limits the result to this activation, and returns
        // the oldest request first.
        sCheckDeactSQL = "SELECT R.idWASRequest, R.Projectname, R.Customername, R.Hostname," +
                         " R.LicenceID, R.TheKey, R.Requesttype, R.RequestTime," +
                         " A.idWASActivation, A.Tries" +
                         " FROM tblWASRequest R" +
                         " INNER JOIN tblWASRequestActivationLink L ON R.idWASRequest = L.idxWASRequest INNER JOIN tblWASActivation A" +
                         " ON L.idxWASActivation = A.idWASActivation AND A.Keytype = 3" +
                         " AND ( R.Requesttype = 4 OR R.Requesttype = 5 ) AND A.idWASActivation = " + ActivationIdForSql() + "  ORDER BY R.RequestTime ASC ";

        // Lists every link row for this activation with the request's type, time and IP address,
        // oldest first.
        sHistorySQL = "SELECT L.*, R.RequestType, R.RequestTime, R.IPAddress FROM tblWASRequestActivationLink L " +
                      " INNER JOIN tblWASRequest R ON R.idWASRequest = L.idxWASRequest AND L.idxWASActivation = " + ActivationIdForSql() + "  ORDER BY R.RequestTime ASC ";

        // Resets the request mode kept in Session to empty on every request.
        Session["ek_reqmode"] = string.Empty;
    }


    #endregion

    #region Fill TextBoxes and Grids
    /// <summary>
    /// Binds only the grid for the tab named in ViewState["CurrentTab"]; a missing or unknown name
    /// binds nothing. For the three SQL grids the order matters: the query goes into Session before
    /// DataBind, because DataBind fires BeforePerformDataSelect, which reads it back. The
    /// display-text handlers likewise read the DataFields stored here. Any exception is logged and
    /// shown as the generic error in lblError.
    /// </summary>
    private void FillGrids(int pageIndexReq, int pageIndexCD, int pageIndexH, int pageIndexL, int pageIndexDL,
                             string sortExpressionReq, string sortExpressionCD, string sortExpressionH, string sortExpressionL, string sortExpressionDL)
    {
        log.Debug("EditKey.FillGrids called");
        try
        {

            string tabName = "";
            if (ViewState["CurrentTab"] != null)
            {
                tabName = ViewState["CurrentTab"] as string;
            }
            // Tab names are compared exactly. They come from e.Tab.Name in
            // editKeyTabPage_TabClick, or from LoadLicenseUsageGrid for "License Usage".
            switch (tabName)
            {
                #region Display status of activation key usage
                case "Transactions":

                    // The Transactions tab always resets the stored sort for key "ea_r" to
                    // Requesttime descending before building the query, so an earlier sort on this
                    // tab is not kept.
                    lpwebfrontend.setLastSortExpression("ea_r", "Requesttime");
                    lpwebfrontend.setLastSortDirection("ea_r", System.Web.UI.WebControls.SortDirection.Descending);

                    log.Debug("Request called");
                    // Convert.ToString turns a missing Session["KeyDetailsKey"] into an empty
                    // string rather than null.
                    string sKey = Convert.ToString(Session["KeyDetailsKey"]);
                    // The fourth argument is true when the requested page index differs from the
                    // grid's current one. "ea_r" keys the stored sort and "R" is the table alias
                    // used in the query.
                    string sSQLReq = lpwebfrontend.IntegrateSearchNSortInSQL(lpwebfrontend.RequestsMySQL_KeyDetailsTransaction(ActivationIdForSql().ToString(), sKey), "", sortExpressionReq, !(pageIndexReq == gvTransactions.PageIndex), "ea_r", "R");
                    Session["EditKeyTransactionQuery"] = sSQLReq;
                    // This DataBind fires gvTransactions_BeforePerformDataSelect, which copies
                    // Session["EditKeyTransactionQuery"] into TransactionsSqlDataSource.
                    gvTransactions.DataBind();
                    lpwebfrontend.SetGridTheme(gvTransactions);
                    MKWeb.DataFields reqFields = lpwebfrontend.RequestFieldsDetail;
                    // Saved so gvTransactions_CustomColumnDisplayText can translate values for
                    // each cell without rebuilding the field list.
                    Session["EditKeyTransactionDataFields"] = reqFields;

                    // A column whose field name exactly matches a DataField takes its caption and
                    // visibility and sorts and filters on display text. DateTime fields, FileDate
                    // and NextCheckLicence instead sort and filter on the raw value, so they order
                    // by time rather than as text.
                    foreach (GridViewDataColumn gridViewColumn in gvTransactions.Columns)
                    {
                        bool found = false;
                        foreach (DataField datafield in reqFields)
                        {
                            if (gridViewColumn.FieldName == datafield.Field)
                            {
                                found = true;

                                gridViewColumn.Caption = datafield.Caption;
                                gridViewColumn.Visible = datafield.VisibleInGrid;
                                gridViewColumn.Settings.FilterMode = ColumnFilterMode.DisplayText;
                                gridViewColumn.Settings.SortMode = DevExpress.XtraGrid.ColumnSortMode.DisplayText;

                                if (datafield.DataType == TypeCode.DateTime || datafield.Field == "FileDate" || datafield.Field == "NextCheckLicence")
                                {
                                    gridViewColumn.Settings.FilterMode = ColumnFilterMode.Value;
                                    gridViewColumn.Settings.SortMode = DevExpress.XtraGrid.ColumnSortMode.Value;

                                    if (lpwebfrontend.userloggedin != null)
                                    {
                                        // Maps the user's stored format tokens to .NET ones and
                                        // adds the time. For example, "DD.MM.YYYY" becomes
                                        // "dd.MM.yyyy HH:mm:ss"; MM already means month in .NET.
                                        gridViewColumn.PropertiesEdit.DisplayFormatString = lpwebfrontend.userloggedin.User.DateFormat.Replace("YYYY", "yyyy").Replace("DD", "dd") + " HH:mm:ss";
                                    }
                                    else
                                    {
                                        gridViewColumn.PropertiesEdit.DisplayFormatString = "yyyy-MM-dd HH:mm:ss";
                                    }
                                }
                            }
                        }
                        if (!found)
                        {
                            // A column with no matching DataField is hidden, unless it has no
                            // field name at all. Unbound columns such as templates stay visible.
                            gridViewColumn.Visible = (string.IsNullOrEmpty(gridViewColumn.FieldName));
                        }

                        if (gridViewColumn.FieldName == "ModuleID")
                        {
                            // ModuleID's header filter is turned off. Its shown text is chosen per
                            // row from the project name in gvTransactions_CustomColumnDisplayText,
                            // so a list of raw values would not match what users see.
                            gridViewColumn.Settings.AllowHeaderFilter = DevExpress.Utils.DefaultBoolean.False;
                        }
                    }

                    // The user's GridRowCount sets the page size; zero or a negative value falls
                    // back to 25 rows.
                    if (lpwebfrontend.userloggedin.User.GridRowCount > 0)
                    {
                        gvTransactions.SettingsPager.PageSize = Convert.ToInt32(lpwebfrontend.userloggedin.User.GridRowCount);
                    }
                    else gvTransactions.SettingsPager.PageSize = 25;
                    // Below 10 rows the search panel, group panel and filter row are hidden. The
                    // pager is hidden too, unless the page size is smaller than the row count:
                    // with 8 rows and a page size of 5 the pager stays, with a page size of 25 it
                    // goes.
                    if (gvTransactions.VisibleRowCount < 10)
                    {
                        gvTransactions.SettingsSearchPanel.Visible = false;
                        gvTransactions.Settings.ShowGroupPanel = false;
                        if (!(gvTransactions.SettingsPager.PageSize < gvTransactions.VisibleRowCount)) gvTransactions.SettingsPager.Visible = false;
                        gvTransactions.Settings.ShowFilterRow = false;
                    }
                    else
                    {
                        gvTransactions.SettingsSearchPanel.Visible = true;
                        gvTransactions.Settings.ShowGroupPanel = true;
                        gvTransactions.SettingsPager.Visible = true;

                    }

                    // Keeps the key on one line instead of wrapping it inside the cell.
                    gvTransactions.Columns["TheKey"].CellStyle.Wrap = DevExpress.Utils.DefaultBoolean.False;

                    log.Debug("Request called succeeded");
                    // The page index is applied after binding and layout, so the grid opens on the
                    // page it was on before the tab switch.
                    gvTransactions.PageIndex = pageIndexReq;
                    // The row count is placed in front of the label text only when there are rows;
                    // otherwise the bare text is shown.
                    if (gvTransactions.VisibleRowCount > 0)
                    {
                        LabelStatusRequests.Text = gvTransactions.VisibleRowCount + " " + LanguageCollection.getTextForID(lpwebfrontend.Language, 73);
                        divRequests.Visible = true;
                        chkPreView.Visible = true;
                    }
                    else
                    {
                        LabelStatusRequests.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 73);
                        divRequests.Visible = true;
                        chkPreView.Visible = false;
                    }

                    // update the modified if there are any data rows returned.

                    if (gvTransactions.VisibleRowCount > 0)
                    {
                        // When rows exist, fills tblWASActivation.Modified and ModifiedBy from the
                        // latest linked request. Because of the WHERE Modified IS NULL condition,
                        // this writes only while Modified is still empty and never overwrites an
                        // existing value. Failures are only logged and do not stop the grid from
                        // showing.
                        try
                        {
                            // The same activation id replaces every {0}. The first subquery takes
                            // the latest Created of the linked requests, and the second takes
                            // CreatedBy of the linked request whose Created equals that latest
                            // value.
                            string updateQuery = string.Format(@"
UPDATE tblWASActivation 
SET Modified = 
( 
	SELECT MAX(R.Created) 
    FROM tblWASRequest R 
		INNER JOIN tblWASRequestActivationLink L ON R.idWASRequest = L.idxWASRequest 
	WHERE L.idxWASActivation = {0}), 
    ModifiedBy = 
( 	
	SELECT R.CreatedBy 
	FROM tblWASRequest R 
		INNER JOIN tblWASRequestActivationLink L ON R.idWASRequest = L.idxWASRequest 
	WHERE L.idxWASActivation = {0} 
    AND R.Created = ( 
		SELECT MAX(R.Created) 
		FROM tblWASRequest R 
			INNER JOIN tblWASRequestActivationLink L ON R.idWASRequest = L.idxWASRequest 
		WHERE L.idxWASActivation = {0})
) 
WHERE Modified IS NULL AND idWASActivation = {0}", ActivationIdForSql());

                            // A negative result from execQuery counts as failure; zero or more
                            // counts as success, including zero rows changed when Modified was
                            // already set.
                            if (PelteLinMySQL.NET.SWUtilMySql.execQuery(SelvaLix.service.ASConfiguration.ConnectionString, updateQuery) < 0)
                            {
                                log.Error("Error while updating Modified in tblWASActivation!");
                            }
                            else
                            {
                                log.Debug($"Successfully set Modified value forWASActivation with id {hfIdWASActivation.Value}");
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Error("Setting modified causes an exception:",ex);
                        }
                    }
                    break;
                #endregion

                #region Display activation file content
                // The Licenses tab sets LVSName as the sort only when no sort is stored yet for
                // "ea_l", so a sort the user chose earlier is kept, unlike on the Transactions
                // tab.
                case "Licenses":

                    if (string.IsNullOrEmpty(lpwebfrontend.getLastSortExpression("ea_l")))
                    {
                        lpwebfrontend.setLastSortExpression("ea_l", "LVSName");
                    }

                    log.Debug("License Call Start");
                    // The activation filter is appended as an extra " and A.idwasactivation = id"
                    // condition, and the alias argument is left empty.
                    string sSQLLicFiles = lpwebfrontend.IntegrateSearchNSortInSQL(lpwebfrontend.LicenseFilesMySQL_KeyDetails, " and A.idwasactivation = " + ActivationIdForSql(), sortExpressionL, !(pageIndexL == gvLicenseFiles.PageIndex), "ea_l", string.Empty);

                    Session["EditKeyLicenseQuery"] = sSQLLicFiles;

                    // Fires gvLicenseFiles_BeforePerformDataSelect, which takes
                    // Session["EditKeyLicenseQuery"] set just above.
                    gvLicenseFiles.DataBind();
                    lpwebfrontend.SetGridTheme(gvLicenseFiles);

                    MKWeb.DataFields licFields = lpwebfrontend.LicenseFileFields;
                    Session["EditKeyLicenseDataFields"] = licFields;

                    foreach (GridViewDataColumn gridViewColumn in gvLicenseFiles.Columns)
                    {
                        bool found = false;
                        foreach (DataField datafield in licFields)
                        {
                            // Field names are matched here without regard to case, while the
                            // Transactions tab compares them exactly. The checks below use the
                            // lowercase forms "moduleid" and "entrykey".
                            if (gridViewColumn.FieldName.Equals(datafield.Field, StringComparison.InvariantCultureIgnoreCase))
                            {
                                found = true;
                                gridViewColumn.Caption = datafield.Caption;
                                gridViewColumn.Visible = datafield.VisibleInGrid;
                                gridViewColumn.Settings.FilterMode = ColumnFilterMode.DisplayText;
                                gridViewColumn.Settings.SortMode = DevExpress.XtraGrid.ColumnSortMode.DisplayText;

                                // Date columns on this tab show only the date in the user's
                                // format, with no time part.
                                if (datafield.DataType == TypeCode.DateTime)
                                {
                                    gridViewColumn.Settings.FilterMode = ColumnFilterMode.Value;
                                    gridViewColumn.Settings.SortMode = DevExpress.XtraGrid.ColumnSortMode.Value;

                                    if (lpwebfrontend.userloggedin != null)
                                    {
                                        gridViewColumn.PropertiesEdit.DisplayFormatString = lpwebfrontend.userloggedin.User.DateFormat.Replace("YYYY", "yyyy").Replace("DD", "dd");
                                    }
                                    else
                                    {
                                        gridViewColumn.PropertiesEdit.DisplayFormatString = "yyyy-MM-dd";
                                    }
                                }
                            }
                        }
                        if (!found)
                        {
                            gridViewColumn.Visible = (string.IsNullOrEmpty(gridViewColumn.FieldName));
                        }

                        if (gridViewColumn.FieldName == "moduleid")
                        {
                            gridViewColumn.Settings.AllowHeaderFilter = DevExpress.Utils.DefaultBoolean.False;
                        }
                    }

                    // Same page-size rule as the Transactions tab: the user's GridRowCount, or 25
                    // when it is not positive.
                    if (lpwebfrontend.userloggedin.User.GridRowCount > 0)
                    {
                        gvLicenseFiles.SettingsPager.PageSize = Convert.ToInt32(lpwebfrontend.userloggedin.User.GridRowCount);
                    }
                    else gvLicenseFiles.SettingsPager.PageSize = 25;
                    // Same rule as the Transactions tab: search panel, group panel and filter row
                    // are hidden below 10 rows, and the pager is hidden unless the rows exceed one
                    // page.
                    if (gvLicenseFiles.VisibleRowCount < 10)
                    {
                        gvLicenseFiles.SettingsSearchPanel.Visible = false;
                        gvLicenseFiles.Settings.ShowGroupPanel = false;
                        if (!(gvLicenseFiles.SettingsPager.PageSize < gvLicenseFiles.VisibleRowCount)) gvLicenseFiles.SettingsPager.Visible = false;
                        gvLicenseFiles.Settings.ShowFilterRow = false;
                    }
                    else
                    {
                        gvLicenseFiles.SettingsSearchPanel.Visible = true;
                        gvLicenseFiles.Settings.ShowGroupPanel = true;
                        gvLicenseFiles.SettingsPager.Visible = true;
                    }

                    // Keeps entrykey on one line in its cell.
                    gvLicenseFiles.Columns["entrykey"].CellStyle.Wrap = DevExpress.Utils.DefaultBoolean.False;
                    log.Debug("License Call success");
                    // The page index is applied after the grid has been set up.
                    gvLicenseFiles.PageIndex = pageIndexL;
                    // Unlike the Transactions tab, there is no preview checkbox to toggle here;
                    // the section stays visible whether or not there are rows.
                    if (gvLicenseFiles.VisibleRowCount > 0)
                    {
                        lblStatusLicences.Text = gvLicenseFiles.VisibleRowCount + " " + LanguageCollection.getTextForID(lpwebfrontend.Language, 273);
                        divLicenses.Visible = true;
                    }
                    else
                    {
                        lblStatusLicences.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 273);
                        divLicenses.Visible = true;
                    }
                    break;
                #endregion

                #region Display activation slot history
                // License Usage tab. The query comes from LicenseUsageMySQL_KeyDetails and uses
                // alias "vR" and sort key "ea_dl". Its DataFields are not put in Session, and
                // gvDeactivate_CustomColumnDisplayText only handles RequestTime and Hosttype by
                // fixed rules.
                case "License Usage":

                    string sSQLDeactFiles = lpwebfrontend.LicenseUsageMySQL_KeyDetails(ActivationIdForSql().ToString());
                    string sSQLLUsage = lpwebfrontend.IntegrateSearchNSortInSQL(sSQLDeactFiles, string.Empty, sortExpressionDL, !(pageIndexDL == gvDeactivate.PageIndex), "ea_dl", "vR");

                    // Read back by gvDeactivate_BeforePerformDataSelect during the DataBind that
                    // follows.
                    Session["EditKeyDeactivateQuery"] = sSQLLUsage;
                    gvDeactivate.DataBind();

                    // The same confirmation text goes both to the grid's delete prompt and to a
                    // hidden field that client script can read.
                    gvDeactivate.SettingsText.ConfirmDelete = LanguageCollection.getTextForID(lpwebfrontend.Language, 3082);
                    hfDeactivateLicenseQuestion.Value = LanguageCollection.getTextForID(lpwebfrontend.Language, 3082);

                    lpwebfrontend.SetGridTheme(gvDeactivate);

                    MKWeb.DataFields deactFields = lpwebfrontend.RequestFieldsDeactivate;

                    // Columns are walked as the base type because this grid also has non-data
                    // columns. Those fail the cast, are skipped, and keep their visibility as set
                    // in the markup.
                    foreach (GridViewColumn gridViewBaseColumn in gvDeactivate.Columns)
                    {
                        GridViewDataColumn gridViewColumn = gridViewBaseColumn as GridViewDataColumn;
                        bool found = false;
                        if (gridViewColumn != null)
                        {
                            foreach (DataField datafield in deactFields)
                            {
                                if (gridViewColumn.FieldName == datafield.Field)
                                {
                                    found = true;

                                    gridViewColumn.Caption = datafield.Caption;
                                    gridViewColumn.Visible = datafield.VisibleInGrid;
                                    gridViewColumn.Settings.FilterMode = ColumnFilterMode.DisplayText;
                                    gridViewColumn.Settings.SortMode = DevExpress.XtraGrid.ColumnSortMode.DisplayText;
                                }

                                // This check sits inside the DataField loop, so for RequestTime it
                                // runs once per DataField, even when none matched. It sets value
                                // filtering and the user's date-time format but leaves the sort
                                // mode as it was.
                                if (gridViewColumn.FieldName == "RequestTime")
                                {
                                    gridViewColumn.Settings.FilterMode = ColumnFilterMode.Value;

                                    if (lpwebfrontend.userloggedin != null)
                                    {
                                        gridViewColumn.PropertiesEdit.DisplayFormatString = lpwebfrontend.userloggedin.User.DateFormat.Replace("YYYY", "yyyy").Replace("DD", "dd") + " HH:mm:ss";
                                    }
                                    else
                                    {
                                        gridViewColumn.PropertiesEdit.DisplayFormatString = "yyyy-MM-dd HH:mm:ss";
                                    }
                                }
                            }

                            if (!found)
                            {
                                gridViewColumn.Visible = (string.IsNullOrEmpty(gridViewColumn.FieldName));
                            }
                        }

                    }

                    // Same page-size rule as the other grids: the user's GridRowCount, or 25 when
                    // it is not positive.
                    if (lpwebfrontend.userloggedin.User.GridRowCount > 0)
                    {
                        gvDeactivate.SettingsPager.PageSize = Convert.ToInt32(lpwebfrontend.userloggedin.User.GridRowCount);
                    }
                    else gvDeactivate.SettingsPager.PageSize = 25;

                    // Unlike the other tabs, the filter row is shown in both branches here; it is
                    // hidden only further down, when the grid has no rows.
                    if (gvDeactivate.VisibleRowCount < 10)
                    {
                        gvDeactivate.SettingsSearchPanel.Visible = false;
                        gvDeactivate.Settings.ShowGroupPanel = false;
                        if (!(gvDeactivate.SettingsPager.PageSize < gvDeactivate.VisibleRowCount)) gvDeactivate.SettingsPager.Visible = false;
                        gvDeactivate.Settings.ShowFilterRow = true;
                    }
                    else
                    {
                        gvDeactivate.SettingsSearchPanel.Visible = true;
                        gvDeactivate.Settings.ShowGroupPanel = true;
                        gvDeactivate.SettingsPager.Visible = true;
                        gvDeactivate.Settings.ShowFilterRow = true;
                    }

                    // The page index is applied after the grid has been set up, as on the other
                    // tabs.
                    gvDeactivate.PageIndex = pageIndexDL;
                    if (gvDeactivate.VisibleRowCount > 0)
                    {
                        lblStatusDeactivate.Text = gvDeactivate.VisibleRowCount + " " + LanguageCollection.getTextForID(lpwebfrontend.Language, 683);
                        divDeactivate.Visible = true;
                        // The first column is shown only to users who pass the "dlu" check, the
                        // same check that RowDeleting and the delete callback require.
                        bool exportUserStatus = IsUserValid(lpwebfrontend, "dlu");
                        gvDeactivate.Columns[0].Visible = exportUserStatus;
                    }
                    else
                    {
                        divDeactivate.Visible = true;
                        lblStatusDeactivate.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 683);
                        // With no rows, the hidden marker hfDeactDone is cleared and the export
                        // button and filter row are hidden.
                        hfDeactDone.Value = string.Empty;
                        btnGenExport.Visible = false;
                        gvDeactivate.Settings.ShowFilterRow = false;
                    }
                    break;
                #endregion

                #region Analyse key
                // The dictionary from analyzeKeyForId is bound directly as the data source.
                // Convert.ToInt32 throws on an empty hidden field, and the outer catch shows the
                // generic error.
                case "AnalyseKey":
                    Dictionary<string, string> analyseInfoKey;
                    analyseInfoKey = SelvaLix.Impl.KeyGeneration.analyzeKeyForId(Convert.ToInt32(hfIdWASActivation.Value), lpwebfrontend.Language);
                    gvAnalyseKey.DataSource = analyseInfoKey;
                    gvAnalyseKey.DataBind();
                    gvAnalyseKey.SettingsPager.PageSize = 25;
                    break;
                #endregion
                #region LicenseData
                // DataFromClient holds a JSON object that is bound as name and value pairs. When
                // it is empty nothing is bound; Page_Load already hides this tab in that case.
                case "LicenseData":
                    SelvaLix.Domain.Entities.ASActivation activation = SelvaLix.Domain.Services.ASActivationService.getByID(SelvaLix.service.ASConfiguration.ConnectionString, Convert.ToInt32(hfIdWASActivation.Value));
                    if (!string.IsNullOrEmpty(activation.DataFromClient))
                    {
                        Dictionary<string, string> dictData;
                        dictData = JsonConvert.DeserializeObject<Dictionary<string, string>>(activation.DataFromClient);
                        gvLicenseData.DataSource = dictData;
                        gvLicenseData.DataBind();
                        gvLicenseData.SettingsPager.PageSize = 25;
                    }
                    break;
                #endregion
                default:
                    break;
            }
        }
        catch (Exception errInfo)
        {
            log.Error("EditKey.FillGrids causes an exception:", errInfo);
            lblError.Text = SelvaLix.service.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
        }
    }

    /// <summary>
    /// Runs on first load only, since captions are kept in ViewState. Tabs are captioned by
    /// position, so the markup's tab order must match indexes 0 to 7. Index 7 is the Back tab,
    /// whose caption depends on where the user came from.
    /// </summary>
    private void FillLabels()
    {
        log.Debug("EditKey.FillLabels called");

        chkPreView.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 333);
        lblHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 123);
        lblInformation.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 74);
        hfDeactQ.Value = LanguageCollection.getTextForID(lpwebfrontend.Language, 672);
        btnGenExport.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 397);

        editKeyTabPage.TabPages[0].Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 74);
        editKeyTabPage.TabPages[1].Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 73);
        editKeyTabPage.TabPages[2].Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 273);
        editKeyTabPage.TabPages[3].Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 684);
        editKeyTabPage.TabPages[4].Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4034);
        editKeyTabPage.TabPages[5].Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 6024);

        lblAnalyseKey.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 318);

        editKeyTabPage.TabPages[6].Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 260);
        editKeyTabPage.TabPages[7].Text = SetBackTabText();

        if (lpwebfrontend != null) lpwebfrontend.SetTabControlStyle(editKeyTabPage);
        lblLicenseData.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 6025);
    }

    /// <summary>
    /// Chooses the Back tab caption from substrings of the saved referrer; checks run in order and
    /// the first match wins. A referrer containing "ManageActivations" and "licencefiles" gets text
    /// 3035; "ManageActivations" with neither sub-word keeps the default text 118. Convert.ToString
    /// turns a missing referrer into an empty string, which matches nothing and keeps the default.
    /// </summary>
    private string SetBackTabText()
    {
        string result = LanguageCollection.getTextForID(lpwebfrontend.Language, 118);
        string referer = Convert.ToString(ViewState["sPreviousPageUrl"]);
        if (referer.Contains("ManageActivations"))
        {
            if (referer.Contains("licencefiles"))
            {
                result = LanguageCollection.getTextForID(lpwebfrontend.Language, 3035);
            }
            else if (referer.Contains("activations"))
            {
                result = LanguageCollection.getTextForID(lpwebfrontend.Language, 3036);
            }
        }
        else if (referer.Contains("EditActivationRequest"))
        {
            result = LanguageCollection.getTextForID(lpwebfrontend.Language, 3037);
        }
        else if (referer.Contains("LicenseView"))
        {
            result = LanguageCollection.getTextForID(lpwebfrontend.Language, 3038);
        }
        else if (referer.Contains("ManageCustomer"))
        {
            result = LanguageCollection.getTextForID(lpwebfrontend.Language, 3039);
        }
        else if (referer.Contains("CreateSerialnumber"))
        {
            result = LanguageCollection.getTextForID(lpwebfrontend.Language, 3040);
        }
        else if (referer.Contains("CreateAdditionalKey"))
        {
            result = LanguageCollection.getTextForID(lpwebfrontend.Language, 3041);
        }
        else if (referer.Contains("Report"))
        {
            result = LanguageCollection.getTextForID(lpwebfrontend.Language, 3042);
        }
        else if (referer.Contains("Start"))
        {
            result = LanguageCollection.getTextForID(lpwebfrontend.Language, 3043);
        }
        return result;
    }
    #endregion
    #endregion

    /// <summary>
    /// The "vam" check decides access; a user who fails it is sent to Start.aspx?access=denied.
    /// Page setup runs inside an inner catch that shows the generic error but still renders the
    /// page. The outer catch passes ThreadAbortException on, so Response.Redirect can end the
    /// request without being logged as an error.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // Registered on every request, so client script can call LPWASEditKey's Ajax methods
            // after each postback as well.
            AjaxPro.Utility.RegisterTypeForAjax(typeof(LPWASEditKey), this.Page);

            // Read fresh from Session on each request, because the page object is rebuilt for
            // every request.
            lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];

            lblError.Text = string.Empty;

            bool userStatus = true;
            userStatus = IsUserValid(lpwebfrontend, "vam");

            log.Info("EditKey.aspx");
            if (userStatus)
            {
                try
                {
                    Master.Theme = 1;
                    if (!IsPostBack)
                    {
                        // Convert.ToString gives an empty string when there is no referrer, and
                        // SPreviousPageUrl then stays null.
                        if (!String.IsNullOrEmpty(Convert.ToString(Request.UrlReferrer)))
                        {
                            SPreviousPageUrl = Request.UrlReferrer.ToString();
                        }
                        // Clears the cached icon lists and the stored grid queries, so data from a
                        // key viewed earlier is not shown for this one.
                        ClearList();
                        chkPreView.Checked = false;
                        // A missing MKWebRF_idWASActivation parameter throws here; the inner catch
                        // then shows the generic error.
                        hfIdWASActivation.Value = Request.Params["MKWebRF_idWASActivation"].ToString();

                        if (Request.Params["PI"] != null)
                        {
                            hfPageCount.Value = Request.Params["PI"].ToString();
                        }

                        // Order matters: InitAttributes reads the hidden id that was just set, and
                        // FillLabels needs lpwebfrontend, which was loaded above.
                        InitAttributes();
                        FillLabels();
                        SelvaLix.Domain.Entities.ASActivation activation = SelvaLix.Domain.Services.ASActivationService.getByID(SelvaLix.service.ASConfiguration.ConnectionString, Convert.ToInt32(hfIdWASActivation.Value));

                        // The tab at index 5, which shows the client data, is shown only when the
                        // activation carries DataFromClient. The same test guards the LicenseData
                        // case in FillGrids.
                        editKeyTabPage.TabPages[5].Visible = !string.IsNullOrEmpty(activation.DataFromClient);
                    }
                    else
                    {
                        // On postback the tab control is set to post back on click, so
                        // editKeyTabPage_TabClick runs on the server.
                        editKeyTabPage.AutoPostBack = true;
                        editKeyTabPage.EnableHotTrack = true;
                        editKeyTabPage.TabAlign = TabAlign.Left;
                        editKeyTabPage.TabPosition = TabPosition.Top;
                        editKeyTabPage.ActivateTabPageAction = DevExpress.Web.ActivateTabPageAction.Click;

                        // Rebuilds the SQL strings from the id restored with the hidden field,
                        // because fields are not kept between requests.
                        InitAttributes();
                        Master.BtnAction = string.Empty;
                    }

                    // ekcObject gets the activation id, page index and LPWASEditKey.Key_Mode on
                    // every request, on first load and on postback alike.
                    ekcObject.idWASActivation = hfIdWASActivation.Value;
                    ekcObject.PageCount = hfPageCount.Value;
                    ekcObject.Mode = LPWASEditKey.Key_Mode;
                    // The user's DB name is kept in a hidden field, and btnGenExport_Click builds
                    // the export file name from it.
                    if (lpwebfrontend != null) hfUserName.Value = lpwebfrontend.userloggedin.DBName;
                }
                catch (Exception errInfo)
                {
                    log.Error("EditKey caused an unexpected exception:",errInfo);
                    lblError.Text = SelvaLix.service.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
                    lblError.Visible = true;
                }
            }
            else
            {
                log.Debug("Access Denied!");
                // Response.Redirect ends the request with a ThreadAbortException, which the outer
                // handler passes on instead of logging.
                Response.Redirect("Start.aspx?access=denied");
            }
        }
        catch (System.Threading.ThreadAbortException)
        {
            // the redirect to Login or Start ends the request
            throw;
        }
        catch (Exception errInfo)
        {
            log.Error("EditKey.Page_Load causes an exception: ", errInfo);

            // If lpwebfrontend is null here, building the error text throws as well.
            lblError.Text = SelvaLix.service.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            lblError.Visible = true;
        }
    }

    /// <summary>
    /// Opens the license view for this activation, passing its id as the id parameter.
    /// </summary>
    protected void lbLicenseInfo_Click(object sender, EventArgs e)
    {
        Response.Redirect("LicenseView.aspx?id=" + hfIdWASActivation.Value);
    }

    /// <summary>
    /// Sets the data source's SELECT command, connection string and MySQL provider only when
    /// FillGrids has stored a query. After ClearList, and before any tab has been filled, the data
    /// source keeps its markup settings.
    /// </summary>
    protected void gvLicenseFiles_BeforePerformDataSelect(object sender, EventArgs e)
    {
        try
        {
            if (Session["EditKeyLicenseQuery"] != null)
            {
                string editKeyLicenseQuery = Convert.ToString(Session["EditKeyLicenseQuery"]);
                SqlDataSourceForLicenseFiles.SelectCommand = editKeyLicenseQuery;
                SqlDataSourceForLicenseFiles.ConnectionString = SelvaLix.service.ASConfiguration.ConnectionString;
                SqlDataSourceForLicenseFiles.ProviderName = "MySql.Data.MySqlClient";

                //GET HANDLE TO SENDER OBJECT
				var gvLicenseFiles = (ASPxGridView)sender;
            }
        }
        catch (Exception ex)
        {
            log.Error("gvLicenseFiles_BeforePerformDataSelect caused exception: " + ex);
        }
    }

    /// <summary>
    /// For each DataField that has manipulation entries and matches the column without regard to
    /// case, a raw value equal to an entry's DatabaseValue is shown as that entry's DisplayValue.
    /// For moduleid the text starts as the raw value and is replaced by the depending entry whose
    /// DatabaseValue equals the row's projectname; if several match, the last one wins.
    /// </summary>
    protected void gvLicenseFiles_CustomColumnDisplayText(object sender, DevExpress.Web.ASPxGridViewColumnDisplayTextEventArgs e)
    {
        try
        {
            if (Session["EditKeyLicenseDataFields"] != null)
            {
                DataFields fields = (DataFields)Session["EditKeyLicenseDataFields"];
                // The project name is read once per cell, because both the moduleid lookup and the
                // maxtries fallback below depend on it.
                string projectName = Convert.ToString(gvLicenseFiles.GetRowValues(e.VisibleIndex, "projectname"));

                foreach (DataField item in fields)
                {
                    if (item.ManipulationData.Count > 0)
                    {
                        if (item.Field.Equals(e.Column.FieldName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            for (int i = 0; i < item.ManipulationData.Count; i++)
                            {
                                if (Convert.ToString(e.Value) == item.ManipulationData[i].DatabaseValue)
                                {
                                    if (item.ManipulationData[i].IsDepending)
                                    {
                                        if (e.Column.FieldName == "moduleid")
                                        {
                                            e.DisplayText = item.ManipulationData[i].DatabaseValue;
                                            foreach (MKDataManipulation.ManipulationItem manItem in item.ManipulationData[i].DependingField)
                                            {
                                                if (projectName == manItem.DatabaseValue)
                                                {
                                                    e.DisplayText = manItem.DisplayValue;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            e.DisplayText = item.ManipulationData.DB2DisplayValue(Convert.ToString(e.Value), item.ManipulationData[i].DependingField.DataField);
                                        }
                                    }
                                    else e.DisplayText = item.ManipulationData[i].DisplayValue;
                                }
                            }
                        }
                    }
                }

                // Comparison ignores case; any value other than "true", including empty, shows as
                // "False".
                if (e.Column.FieldName == "islocked")
                {
                    e.DisplayText = Convert.ToString(e.Value).ToLower() == "true" ? "True" : "False";
                }

                // created and modified are shown as dates in the user's time zone through
                // UserTimeZoneHelper.GetUserDate; empty values are left as they are.
                if (e.Column.FieldName == "created" || e.Column.FieldName == "modified")
                {
                    if (!string.IsNullOrEmpty(Convert.ToString(e.Value)))
                    {
                        e.DisplayText = UserTimeZoneHelper.GetUserDate(Session, Convert.ToDateTime(e.Value));
                    }
                }
                // An empty maxtries is filled from the project's settings. For keytype "1" it
                // shows NoOfAllowedKeyOccur when CheckActivationKeys is set, otherwise "-1". For
                // keytype "2" it shows NoOfAllowedEntryOccur when CheckEntries is set, otherwise
                // "-1". Other keytypes and unknown projects stay blank.
                if (e.Column.FieldName == "maxtries")
                {
                    if (Convert.ToString(e.Value) == "")
                    {
                        SelvaLix.service.WebProject projcheck = SelvaLix.service.ASConfiguration.Projects.getProjectByIdOrDesc(projectName);
                        string keyType = Convert.ToString(gvLicenseFiles.GetRowValues(e.VisibleIndex, "keytype"));
                        if (projcheck != null)
                        {
                            if (keyType == "1")
                            {
                                if (projcheck.CheckActivationKeys)
                                {
                                    e.DisplayText = Convert.ToString(projcheck.NoOfAllowedKeyOccur);
                                }
                                else
                                {
                                    e.DisplayText = "-1";
                                }
                            }
                            else if (keyType == "2")
                            {
                                if (projcheck.CheckEntries)
                                {
                                    e.DisplayText = Convert.ToString(projcheck.NoOfAllowedEntryOccur);
                                }
                                else
                                {
                                    e.DisplayText = "-1";
                                }
                            }

                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            log.Error("gvLicenseFiles_CustomColumnDisplayText caused exception: " + ex);
        }
    }

    /// <summary>
    /// Shows the lock icon when the row's islocked value equals "true", ignoring case.
    /// </summary>
    protected void OnLockedLicenseInitForLicenses(object sender, EventArgs e)
    {
        try
        {
            ASPxImage img = sender as ASPxImage;
            GridViewDataItemTemplateContainer container = img.NamingContainer as GridViewDataItemTemplateContainer;
            string retVal = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "islocked"));
            bool mybool = (retVal.ToLower() == "true" ? true : false);
            if (mybool)
            {
                img.Visible = true;
            }
            else
            {
                img.Visible = false;
            }
        }
        catch (Exception ex)
        {
            log.Error("OnLockedLicenseInitForLicenses caused exception: " + ex);
        }
    }

    /// <summary>
    /// The set of flagged activation ids is cached under "AbusiveUsageList" in HttpContext.Cache,
    /// which is shared by the whole application. It is loaded on first use, also used by
    /// OnAbusiveUsageInit on the Transactions grid, and removed by ClearList. A row with an empty
    /// id is looked up as 0.
    /// </summary>
    protected void OnAbusiveUsageInitForLicenses(object sender, EventArgs e)
    {
        try
        {
            ASPxImage img = sender as ASPxImage;
            GridViewDataItemTemplateContainer container = img.NamingContainer as GridViewDataItemTemplateContainer;
            List<int> watchListForLicense = HttpContext.Current.Cache["AbusiveUsageList"] as List<int>;
            if (watchListForLicense == null)
            {
                watchListForLicense = lpwebfrontend.GetImageColumnValues("abusiveusage");
                HttpContext.Current.Cache.Insert("AbusiveUsageList", watchListForLicense);
            }
            string AS = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "idwasactivation"));

            int AID = string.IsNullOrEmpty(AS) ? 0 : Convert.ToInt32(AS);
            bool mybool = watchListForLicense.Contains(AID);
            if (mybool)
            {
                img.Visible = true;
            }
            else
            {
                img.Visible = false;
            }
        }
        catch (Exception ex)
        {
            log.Error("OnAbusiveUsageInitForLicenses caused exception: " + ex);
        }
    }

    /// <summary>
    /// Same pattern with the list cached under "NoticeList", shared with OnNoticeInit on the
    /// Transactions grid.
    /// </summary>
    protected void OnNoticeInitForLicenses(object sender, EventArgs e)
    {
        try
        {
            ASPxImage img = sender as ASPxImage;
            GridViewDataItemTemplateContainer container = img.NamingContainer as GridViewDataItemTemplateContainer;
            List<int> watchListForLicense = HttpContext.Current.Cache["NoticeList"] as List<int>;
            if (watchListForLicense == null)
            {
                watchListForLicense = lpwebfrontend.GetImageColumnValues("notice");
                HttpContext.Current.Cache.Insert("NoticeList", watchListForLicense);
            }
            string AS = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "idwasactivation"));

            int AID = string.IsNullOrEmpty(AS) ? 0 : Convert.ToInt32(AS);
            bool mybool = watchListForLicense.Contains(AID);
            if (mybool)
            {
                img.Visible = true;
            }
            else
            {
                img.Visible = false;
            }
        }
        catch (Exception ex)
        {
            log.Error("OnNoticeInitForLicenses caused exception: " + ex);
        }
    }

    /// <summary>
    /// The key link opens EditKey again for the row's activation and passes the grid's current page
    /// index as PI; Page_Load stores that index in hfPageCount.
    /// </summary>
    protected void OnLicenseFilesKeyLinkInit(object sender, EventArgs e)
    {
        try
        {
            HtmlAnchor linkImg = sender as HtmlAnchor;
            GridViewDataItemTemplateContainer container = linkImg.NamingContainer as GridViewDataItemTemplateContainer;
            string entrykey = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "entrykey"));
            linkImg.InnerText = entrykey;
            string AS = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "idwasactivation"));
            string LVS = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "idLicValueSet"));
            linkImg.Attributes["href"] = "~/EditKey.aspx?MKWebRF_idWASActivation=" + AS + "&PI=" + container.Grid.PageIndex.ToString();
        }
        catch (Exception ex)
        {
            log.Error("OnLicenseFilesKeyLinkInit Caused Exception: " + ex);
        }
    }

    /// <summary>
    /// The file name link opens LicenseView with the row's activation and LicValueSet ids and the
    /// current page index.
    /// </summary>
    protected void OnLicenseFileNameLinkInit(object sender, EventArgs e)
    {
        try
        {
            HtmlAnchor linkImg = sender as HtmlAnchor;
            GridViewDataItemTemplateContainer container = linkImg.NamingContainer as GridViewDataItemTemplateContainer;
            string licensefile = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "LVSName"));
            linkImg.InnerText = licensefile;
            string AS = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "idwasactivation"));
            string LVS = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "idLicValueSet"));
            linkImg.Attributes["href"] = "~/LicenseView.aspx?MKWebRF_idWASActivation=" + AS + "&MKWebRF_idLicValueSet=" + LVS + "&PI=" + container.Grid.PageIndex.ToString();
        }
        catch (Exception ex)
        {
            log.Error("OnLicenseFilesResellerLinkInit Caused Exception: " + ex);
        }
    }

    /// <summary>
    /// The rules below apply in order, and a later rule can overwrite text set by an earlier one.
    /// The LicenceID branch runs only when the LicenceID DataField has manipulation entries and the
    /// value differs from the entry being checked. In that case the value is read as hex, for
    /// example "1F" becomes "31", and text that is not hex throws and is caught.
    /// </summary>
    protected void gvTransactions_CustomColumnDisplayText(object sender, DevExpress.Web.ASPxGridViewColumnDisplayTextEventArgs e)
    {
        try
        {
            if (Session["EditKeyTransactionDataFields"] != null)
            {
                DataFields fields = (DataFields)Session["EditKeyTransactionDataFields"];
                foreach (DataField item in fields)
                {
                    if (item.ManipulationData.Count > 0)
                    {
                        if (item.Field == e.Column.FieldName)
                        {
                            for (int i = 0; i < item.ManipulationData.Count; i++)
                            {
                                if (Convert.ToString(e.Value) == item.ManipulationData[i].DatabaseValue)
                                {
                                    if (item.ManipulationData[i].IsDepending)
                                    {
                                        if (e.Column.FieldName == "ModuleID")
                                        {
                                            string ProjName = Convert.ToString(gvTransactions.GetRowValues(e.VisibleIndex, "Projectname"));
                                            e.DisplayText = item.ManipulationData[i].DatabaseValue;
                                            foreach (MKDataManipulation.ManipulationItem manItem in item.ManipulationData[i].DependingField)
                                            {
                                                if (ProjName == manItem.DatabaseValue)
                                                {
                                                    e.DisplayText = manItem.DisplayValue;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            e.DisplayText = item.ManipulationData.DB2DisplayValue(Convert.ToString(e.Value), item.ManipulationData[i].DependingField.DataField);
                                        }
                                    }
                                    else e.DisplayText = item.ManipulationData[i].DisplayValue;
                                }
                                else if (e.Column.FieldName == "LicenceID")
                                {
                                    if ((e.Value != null) && Convert.ToString(e.Value) != "") e.DisplayText = Convert.ToInt32(e.Value.ToString(), 16).ToString();//Hexa Decimal to Decimal conversion
                                }
                            }
                        }
                    }
                }
            }
            // A value of -1 in FileVersion or RunNo is shown as an empty cell.
            if (e.Column.FieldName == "FileVersion" || e.Column.FieldName == "RunNo")
            {
                if (Convert.ToString(e.Value) == "-1") e.DisplayText = string.Empty;
            }
            // Request types are translated through DataManipulation.RequestType. lpwebfrontend is
            // reloaded from Session when the field has not been set yet.
            if (e.Column.FieldName == "Requesttype")
            {
                if (Convert.ToString(e.Value) != "")
                {
                    if (lpwebfrontend == null)
                    {
                        lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];
                    }
                    e.DisplayText = lpwebfrontend.DataManipulation.RequestType.DB2DisplayValue(e.Value.ToString(), string.Empty);
                }
            }
            // These three time columns are converted to the user's time zone through
            // UserTimeZoneHelper.GetUserTime; empty values are left blank.
            if (e.Column.FieldName == "RequestTime" || e.Column.FieldName == "FileDate" || e.Column.FieldName == "NextCheckLicence")
            {
                if (!string.IsNullOrEmpty(Convert.ToString(e.Value)))
                {
                    e.DisplayText = UserTimeZoneHelper.GetUserTime(Session, Convert.ToDateTime(e.Value));
                }
            }
        }
        catch (Exception ex)
        {
            log.Error("gvTransactions_CustomColumnDisplayText caused exception: " + ex);
        }
    }

    /// <summary>
    /// Shows the row's key as the link text and points the link at that request's
    /// EditActivationRequest page, with the current grid page as PI.
    /// </summary>
    protected void OnLinkInit(object sender, EventArgs e)
    {
        try
        {
            HtmlAnchor linkImg = sender as HtmlAnchor;
            GridViewDataItemTemplateContainer container = linkImg.NamingContainer as GridViewDataItemTemplateContainer;
            linkImg.InnerText = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "TheKey"));
            string myString;
            myString = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "idWASRequest"));
            linkImg.Attributes["href"] = "~/EditActivationRequest.aspx?MKWebRF_idWASRequest=" + myString
                                         + "&PI=" + container.Grid.PageIndex.ToString();
        }
        catch (Exception ex)
        {
            log.Error("OnLinkInit Caused Exception: " + ex);
        }
    }

    /// <summary>
    /// Transactions-grid twin of OnAbusiveUsageInitForLicenses, sharing the cached
    /// "AbusiveUsageList". The id column is read here as "idWASActivation", while the license grid
    /// uses "idwasactivation".
    /// </summary>
    protected void OnAbusiveUsageInit(object sender, EventArgs e)
    {
        try
        {
            ASPxImage img = sender as ASPxImage;
            GridViewDataItemTemplateContainer container = img.NamingContainer as GridViewDataItemTemplateContainer;
            List<int> watchListForTransaction = HttpContext.Current.Cache["AbusiveUsageList"] as List<int>;
            if (watchListForTransaction == null)
            {
                watchListForTransaction = lpwebfrontend.GetImageColumnValues("abusiveusage");
                HttpContext.Current.Cache.Insert("AbusiveUsageList", watchListForTransaction);
            }
            string AS = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "idWASActivation"));

            int AID = string.IsNullOrEmpty(AS) ? 0 : Convert.ToInt32(AS);
            bool mybool = watchListForTransaction.Contains(AID);
            if (mybool)
            {
                img.Visible = true;
            }
            else
            {
                img.Visible = false;
            }
        }
        catch (Exception ex)
        {
            log.Error("OnAbusiveUsageInit caused exception:" + ex);
        }
    }

    /// <summary>
    /// Transactions-grid twin of OnNoticeInitForLicenses, sharing the cached "NoticeList".
    /// </summary>
    protected void OnNoticeInit(object sender, EventArgs e)
    {
        try
        {
            ASPxImage img = sender as ASPxImage;
            GridViewDataItemTemplateContainer container = img.NamingContainer as GridViewDataItemTemplateContainer;
            List<int> watchListForTransaction = HttpContext.Current.Cache["NoticeList"] as List<int>;
            if (watchListForTransaction == null)
            {
                watchListForTransaction = lpwebfrontend.GetImageColumnValues("notice");
                HttpContext.Current.Cache.Insert("NoticeList", watchListForTransaction);
            }
            string AS = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "idWASActivation"));

            int AID = string.IsNullOrEmpty(AS) ? 0 : Convert.ToInt32(AS);
            bool mybool = watchListForTransaction.Contains(AID);
            if (mybool)
            {
                img.Visible = true;
            }
            else
            {
                img.Visible = false;
            }
        }
        catch (Exception ex)
        {
            log.Error("OnNoticeInit caused exception: " + ex);
        }
    }

    /// <summary>
    /// Locked state on this grid comes from the cached "LockedLicenseList" looked up by activation
    /// id, while the license grid reads its own islocked column. ClearList removes this list as
    /// well.
    /// </summary>
    protected void OnLockedLicenseInit(object sender, EventArgs e)
    {
        try
        {
            ASPxImage img = sender as ASPxImage;
            GridViewDataItemTemplateContainer container = img.NamingContainer as GridViewDataItemTemplateContainer;
            List<int> watchListForTransaction = HttpContext.Current.Cache["LockedLicenseList"] as List<int>;
            if (watchListForTransaction == null)
            {
                watchListForTransaction = lpwebfrontend.GetImageColumnValues("lockedlicense");
                HttpContext.Current.Cache.Insert("LockedLicenseList", watchListForTransaction);
            }
            string AS = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "idWASActivation"));

            int AID = string.IsNullOrEmpty(AS) ? 0 : Convert.ToInt32(AS);
            bool mybool = watchListForTransaction.Contains(AID);
            if (mybool)
            {
                img.Visible = true;
            }
            else
            {
                img.Visible = false;
            }
        }
        catch (Exception ex)
        {
            log.Error("OnLockedLicenseInit caused exception: " + ex);
        }
    }

    /// <summary>
    /// Same pattern as the license grid: it configures TransactionsSqlDataSource only when
    /// FillGrids has stored a Transactions query in Session.
    /// </summary>
    protected void gvTransactions_BeforePerformDataSelect(object sender, EventArgs e)
    {
        try
        {
            if (Session["EditKeyTransactionQuery"] != null)
            {
                string editKeyLicenseQuery = Convert.ToString(Session["EditKeyTransactionQuery"]);
                TransactionsSqlDataSource.SelectCommand = editKeyLicenseQuery;
                TransactionsSqlDataSource.ConnectionString = SelvaLix.service.ASConfiguration.ConnectionString;
                TransactionsSqlDataSource.ProviderName = "MySql.Data.MySqlClient";
                //Get Hanlde To Sender Object 
				var gvTransactions = ((ASPxGridView)sender);
            }
        }
        catch (Exception ex)
        {
            log.Error("gvTransactions_BeforePerformDataSelect caused exception: " + ex);
        }
    }
    /// <summary>
    /// Same pattern for the License Usage grid, using Session["EditKeyDeactivateQuery"].
    /// </summary>
    protected void gvDeactivate_BeforePerformDataSelect(object sender, EventArgs e)
    {
        try
        {
            if (Session["EditKeyDeactivateQuery"] != null)
            {
                string editKeyLicenseQuery = Convert.ToString(Session["EditKeyDeactivateQuery"]);
                SqlDataSourceForDeactivate.SelectCommand = editKeyLicenseQuery;
                SqlDataSourceForDeactivate.ConnectionString = SelvaLix.service.ASConfiguration.ConnectionString;
                SqlDataSourceForDeactivate.ProviderName = "MySql.Data.MySqlClient";
                //Get Hanlde To Sender Object 
				var gvDeactivate = (ASPxGridView)sender;
            }
        }
        catch (Exception ex)
        {
            log.Error("gvDeactivate_BeforePerformDataSelect caused exception: " + ex);
        }
    }

    /// <summary>
    /// Gives each Deactivate cell an onclick that calls the client function deactivateOk with the
    /// row's request id, IP and host. Each value is encoded with JavaScriptStringEncode, so quotes
    /// or backslashes inside it do not end the script string early.
    /// </summary>
    protected void gvDeactivate_HtmlDataCellPrepared(object sender, ASPxGridViewTableDataCellEventArgs e)
    {
        if (e.DataColumn.FieldName == "Deactivate")
        {
            string idWasRequest = Convert.ToString(gvDeactivate.GetRowValues(e.VisibleIndex, "idWASRequest"));
            string ipAddress = Convert.ToString(gvDeactivate.GetRowValues(e.VisibleIndex, "IPAddress"));
            string hostName = Convert.ToString(gvDeactivate.GetRowValues(e.VisibleIndex, "Hostname"));
            e.Cell.Attributes.Add("onclick", "deactivateOk('" + HttpUtility.JavaScriptStringEncode(idWasRequest) + "', '" + HttpUtility.JavaScriptStringEncode(ipAddress) + "', '" + HttpUtility.JavaScriptStringEncode(hostName) + "')");
            e.Cell.HorizontalAlign = HorizontalAlign.Left;
        }
    }

    /// <summary>
    /// RequestTime is shown in the user's time zone. Hosttype 0 and 1 get their own texts and any
    /// other number a third. A value that is not a number throws and is only logged, so the cell
    /// keeps its raw text.
    /// </summary>
    protected void gvDeactivate_CustomColumnDisplayText(object sender, DevExpress.Web.ASPxGridViewColumnDisplayTextEventArgs e)
    {
        try
        {
            if (e.Column.FieldName == "RequestTime")
            {
                if (!string.IsNullOrEmpty(Convert.ToString(e.Value)))
                {
                    e.DisplayText = UserTimeZoneHelper.GetUserTime(Session, Convert.ToDateTime(e.Value));
                }
            }
            else if (e.Column.FieldName == "Hosttype")
            {
                if (!string.IsNullOrEmpty(Convert.ToString(e.Value)))
                {
                    if (lpwebfrontend == null) lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];
                    if (Convert.ToInt32(e.Value) == 0)
                        e.DisplayText = LanguageCollection.getTextForID(lpwebfrontend.Language, 3170);
                    else if (Convert.ToInt32(e.Value) == 1)
                        e.DisplayText = LanguageCollection.getTextForID(lpwebfrontend.Language, 3171);
                    else
                        e.DisplayText = LanguageCollection.getTextForID(lpwebfrontend.Language, 2550);
                }
            }
        }
        catch (Exception ex)
        {
            log.Error("gvDeactivate_CustomColumnDisplayText caused exception: " + ex);
        }
    }

    /// <summary>
    /// Removes the three icon lists from the application-wide cache, so they are reloaded for every
    /// session, and clears the stored queries and field sets. Until FillGrids runs again, the
    /// BeforePerformDataSelect handlers leave the data sources as they are, and the display-text
    /// handlers skip the DataField rules.
    /// </summary>
    protected void ClearList()
    {
        HttpContext.Current.Cache.Remove("AbusiveUsageList");
        HttpContext.Current.Cache.Remove("NoticeList");
        HttpContext.Current.Cache.Remove("LockedLicenseList");

        Session["EditKeyLicenseQuery"] = null;
        Session["EditKeyLicenseDataFields"] = null;
        Session["EditKeyTransactionQuery"] = null;
        Session["EditKeyTransactionDataFields"] = null;
        Session["EditKeyDeactivateQuery"] = null;
    }

    /// <summary>
    /// Read-only checkbox that is ticked when the template column's own field holds "true",
    /// ignoring case.
    /// </summary>
    protected void OnIsLockedColumnInit(object sender, EventArgs e)
    {
        try
        {
            ASPxCheckBox chk = sender as ASPxCheckBox;
            GridViewDataItemTemplateContainer container = chk.NamingContainer as GridViewDataItemTemplateContainer;
            string retVal = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, container.Column.FieldName));
            bool mybool = (retVal.ToLower() == "true" ? true : false);
            chk.Enabled = false;
            if (mybool)
            {
                chk.Checked = true;
            }
            else
            {
                chk.Checked = false;
            }
        }
        catch (Exception ex)
        {
            log.Error("OnIsLockedColumnInit Caused Exception: " + ex);
        }
    }

    /// <summary>
    /// The file name is text 684, the user's DB name from hfUserName and the current time in the
    /// user's date-time format, joined by underscores; text 684 is also the sheet name. WYSIWYG
    /// export with text mode writes the cells as they are shown, and the true flag sends the file
    /// as a download.
    /// </summary>
    protected void btnGenExport_Click(object sender, EventArgs e)
    {
        try
        {
            string exportFileName = LanguageCollection.getTextForID(lpwebfrontend.Language, 684);
            string dateFormat = "yyyy-MM-dd HH:mm:ss";
            if (lpwebfrontend.userloggedin != null)
            {
                dateFormat = lpwebfrontend.userloggedin.User.DateFormat.Replace("YYYY", "yyyy").Replace("DD", "dd") + " HH:mm:ss";
            }
            string gridExportFileName = exportFileName + "_" + hfUserName.Value + "_" + DateTime.Now.ToString(dateFormat);

            var options = new DevExpress.XtraPrinting.XlsxExportOptionsEx()
            {
                ExportType = ExportType.WYSIWYG,
                TextExportMode = TextExportMode.Text,
                SheetName = exportFileName
            };

            gridExport.WriteXlsxToResponse(gridExportFileName, true, options);
        }
        catch (Exception ex)
        {
            log.Error("License Usage data export caused exception: " + ex);
            lblError.Text = SelvaLix.service.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            lblError.Visible = true;
        }
    }

    /// <summary>
    /// The tab name is stored first, so FillGrids and later postbacks know which tab is active.
    /// KeyDetails reloads the page through a redirect, which runs a fresh first load.
    /// CreateUnlockKey resets the installation-code counter to 0 before filling the form, so the
    /// first code type is offered again. Back returns to the saved referrer, or to Start.aspx when
    /// none was saved.
    /// </summary>
    protected void editKeyTabPage_TabClick(object source, TabControlCancelEventArgs e)
    {
        this.ViewState["CurrentTab"] = e.Tab.Name; ;
        if (e.Tab.Name == "KeyDetails")
        {
            Response.Redirect(Request.RawUrl);
        }
        else if (e.Tab.Name == "CreateUnlockKey")
        {
            ViewState["Counter"] = 0;
            FillUnockKeyLabels();
            FillPageControls();
        }
        else if (e.Tab.Name == "Back")
        {
            if (!string.IsNullOrEmpty(SPreviousPageUrl)) Response.Redirect(SPreviousPageUrl);
            else Response.Redirect("Start.aspx");
            return;
        }
        else
        {
            // Every other tab is filled with the grids' current page indexes and empty sort
            // expressions.
            FillGrids(gvTransactions.PageIndex, 0, 0, gvLicenseFiles.PageIndex, gvDeactivate.PageIndex, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
        }

    }

    /// <summary>
    /// Sets the localized caption on the delete-selection button when it loads.
    /// </summary>
    protected void btnSelectionDel_Load(object sender, EventArgs e)
    {
        ASPxButton hyp = (ASPxButton)sender;
        if (hyp != null) hyp.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 3022);
    }

    /// <summary>
    /// The "dlu" check is repeated on the server, because the grid can request a delete even when
    /// the column is hidden. The row keys give the slot to Deactivate, and the result text goes to
    /// the client as cpMessage. e.Cancel is always set, so the data source never runs a delete of
    /// its own.
    /// </summary>
    protected void gvDeactivate_RowDeleting(object sender, DevExpress.Web.Data.ASPxDataDeletingEventArgs e)
    {
        if (!IsUserValid(lpwebfrontend, "dlu"))
        {
            e.Cancel = true;
            return;
        }
        try
        {
            int idWASActivation = Convert.ToInt32(e.Keys["idWASActivation"]);
            int idWASActivationSlot = Convert.ToInt32(e.Keys["idWASActivationSlot"]);
            int idWASRequest = Convert.ToInt32(e.Keys["idWASRequest"]);
            bool deactRes = Deactivate(idWASRequest, idWASActivation, idWASActivationSlot);
            if (deactRes)
            {
                log.Debug("Deactivate license Successful");
                gvDeactivate.JSProperties["cpMessage"] = LanguageCollection.getTextForID(lpwebfrontend.Language, 673);
            }
            else
            {
                log.Error("Deactivate license Failed");
                gvDeactivate.JSProperties["cpMessage"] = LanguageCollection.getTextForID(lpwebfrontend.Language, 674);
            }
            e.Cancel = true;
            gvDeactivate.CancelEdit();
        }
        catch (Exception ex)
        {
            log.Error("Deactivate license failed: " + ex);
        }
    }

    /// <summary>
    /// Only the "Delete" parameter is handled, and only for users who pass "dlu". Each selected
    /// entry is an object[] holding idWASRequest, idWASActivation and idWASActivationSlot in the
    /// order requested. After one failure deactRes stays false, so success, failure, success ends
    /// with the failure message. An empty selection gives the "select.first" text. The grid is then
    /// rebound, its panels adjusted and the selection cleared.
    /// </summary>
    protected void gvDeactivate_CustomCallback(object sender, DevExpress.Web.ASPxGridViewCustomCallbackEventArgs e)
    {
        if (e.Parameters == "Delete")
        {
            if (!IsUserValid(lpwebfrontend, "dlu")) return;
            List<object> slctValues = gvDeactivate.GetSelectedFieldValues("idWASRequest", "idWASActivation", "idWASActivationSlot");
            bool deactRes = true;
            if (slctValues.Count > 0)
            {
                foreach (object _item in slctValues)
                {
                    bool deactResult = Deactivate(Convert.ToInt32(((object[])_item)[0]), Convert.ToInt32(((object[])_item)[1]), Convert.ToInt32(((object[])_item)[2]));
                    if (deactResult)
                    {
                        log.Debug("Deactivate License Successful");
                    }
                    else
                    {
                        log.Error("Deactivate License Failed");
                        deactRes = false;
                    }
                    if (deactRes)
                    {
                        gvDeactivate.JSProperties["cpMessage"] = LanguageCollection.getTextForID(lpwebfrontend.Language, 673);
                    }
                    else
                    {
                        gvDeactivate.JSProperties["cpMessage"] = LanguageCollection.getTextForID(lpwebfrontend.Language, 674);
                    }
                }
            }
            else
            {
                gvDeactivate.JSProperties["cpMessage"] = SelvaLix.service.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "select.first", LanguageCollection.getTextForID(lpwebfrontend.Language, 684));
            }
            gvDeactivate.DataBind();
            // The row-count rule is repeated after the rebind. This branch, unlike FillGrids,
            // leaves the filter row as it was when there are fewer than 10 rows.
            if (gvDeactivate.VisibleRowCount < 10)
            {
                gvDeactivate.SettingsSearchPanel.Visible = false;
                gvDeactivate.Settings.ShowGroupPanel = false;
                if (!(gvDeactivate.SettingsPager.PageSize < gvDeactivate.VisibleRowCount)) gvDeactivate.SettingsPager.Visible = false;
            }
            else
            {
                gvDeactivate.SettingsSearchPanel.Visible = true;
                gvDeactivate.Settings.ShowGroupPanel = true;
                gvDeactivate.SettingsPager.Visible = true;
                gvDeactivate.Settings.ShowFilterRow = true;
            }
            gvDeactivate.Selection.UnselectAll();
        }
    }

    /// <summary>
    /// Each press moves on to the next alternative installation-code type.
    /// </summary>
    protected void btnAltInstCode_Click(object sender, EventArgs e)
    {
        FillInstallationCode();
    }

    #region New Unlock Key Creation

    /// <summary>
    /// Asks the configuration for the installation-code type of project pname at the position held
    /// in ViewState["Counter"]. The counter goes up on every call whatever the result, so repeated
    /// presses walk through the alternatives. On success the type is stored for
    /// ActivateLicense_Click, the button stays visible only while NextICAvaillable is set, and the
    /// type replaces {0} in two captions.
    /// </summary>
    protected void FillInstallationCode()
    {
        try
        {
            log.Debug("FillInstallationCode called");
            string pname = Convert.ToString(ViewState["pname"]);
            int count = Convert.ToInt32(ViewState["Counter"]);
            SelvaLix.service.InstCodeTypeResult instCodeResult = SelvaLix.service.ASConfiguration.getInstcodeTypeResult(pname, count);
            log.Debug("FillInstallationCode ResultCode : " + instCodeResult.ResultCode + " InstcodeType : " + instCodeResult.InstcodeType + " NextICAvaillable : " + instCodeResult.NextICAvaillable + " Iteration : " + count);
            ViewState["Counter"] = Convert.ToInt32(ViewState["Counter"]) + 1;
            if (instCodeResult.ResultCode == 0)
            {
                ViewState["InstcodeType"] = instCodeResult.InstcodeType;
                btnAltInstCode.Visible = instCodeResult.NextICAvaillable;
                FormLayout.FindItemOrGroupByName("SystemID").Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6044).Replace("{0}", Convert.ToString(instCodeResult.InstcodeType));
                btnAltInstCode.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 6043).Replace("{0}", Convert.ToString(instCodeResult.InstcodeType));
            }
            else
            {
                ErrorMessage.Visible = true;
                ErrorMessage.Text = SelvaLix.service.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            }
        }
        catch (Exception ex)
        {
            log.Error("Error occured in FillInstallationCode : " + ex);
            ErrorMessage.Visible = true;
            ErrorMessage.Text = SelvaLix.service.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
        }
    }

    /// <summary>
    /// Opens its own MySQL connection, which the using block disposes, and loads this activation.
    /// With no row or an empty Entrykey it logs, returns false and leaves ViewState unchanged.
    /// Otherwise it stores pname, mod and key and returns whether MaxTries is greater than Tries: 3
    /// and 2 give true, 3 and 3 give false.
    /// </summary>
    protected bool GetDataFromIdWASActivation()
    {
        bool isAllowed = false;
        using (MySqlConnection dbConn = new MySqlConnection(SelvaLix.service.ASConfiguration.ConnectionString))
        {
            dbConn.Open();
            ASActivationService activationService = new ASActivationService(dbConn);
            ASActivationAggregate activations = activationService.LoadByQuery($"SELECT * FROM tblWASActivation WHERE idWASActivation = {ActivationIdForSql()}", null);
            bool toContinue = true;
            if (toContinue)
            {
                if (activations.Count == 0)
                {
                    toContinue = false;
                    log.Error($"There is no ASActivation with id {hfIdWASActivation.Value}");
                }
            }

            ASActivation activation = null;
            if (toContinue)
            {
                activation = activations[0];
                if (string.IsNullOrEmpty(activation.Entrykey))
                {
                    toContinue = false;
                    log.Error($"Key of ASActivation with id {hfIdWASActivation.Value} is empty and can not be used.");
                }
            }
            if (toContinue)
            {
                ViewState["pname"] = activation.Projectname;
                ViewState["mod"] = activation.ModuleID;
                ViewState["key"] = activation.Entrykey;
                isAllowed = Convert.ToInt32(activation.MaxTries) > Convert.ToInt32(activation.Tries);
            }

        }
        return isAllowed;
    }

    /// <summary>
    /// Hides any key produced before, then fills ViewState through GetDataFromIdWASActivation. This
    /// must happen before FillProjectName and FillInstallationCode, which read pname and mod from
    /// there. The allowed flag is not used here; FormLayout_Load applies it.
    /// </summary>
    protected void FillPageControls()
    {
        try
        {
            divCreatedKey.Visible = false;
            GetDataFromIdWASActivation();
            serialNumberTextBox.Text = Convert.ToString(ViewState["key"]);

            FormLayout.Theme = projectNameTextBox.Theme = serialNumberTextBox.Theme = EmailTextBox.Theme = customerNameTextBox.Theme = SystemIDTextBox.Theme = btnSave.Theme = InfoKeyMessage.Theme = RemoveLicense.Theme = IncreaseMaxIdUsage.Theme = lpwebfrontend.userloggedin.User.UserTheme;

            FillProjectName();
            FillInstallationCode();

        }
        catch (Exception ex)
        {
            log.Error("Error occured in FillPageControls : " + ex);
        }
    }

    /// <summary>
    /// Shows "Description ( ModuleName )" when the module is found and has a name, otherwise only
    /// the project description. An unknown project makes pro null and the call throws, which
    /// FillPageControls logs.
    /// </summary>
    protected void FillProjectName()
    {
        string pname = Convert.ToString(ViewState["pname"]);
        string mod = Convert.ToString(ViewState["mod"]);
        string projName;
        SelvaLix.service.LPModule mod1;
        SelvaLix.service.WebProject pro = SelvaLix.service.ASConfiguration.Projects.getProjectByIdOrDesc(pname);
        mod1 = pro.getModuleByIdOrName(mod);
        projName = ((mod1 != null && !string.IsNullOrEmpty(mod1.ModuleName)) ? pro.ProjectDescription + " ( " + mod1.ModuleName + " )" : pro.ProjectDescription);
        projectNameTextBox.Text = projName;
    }
    /// <summary>
    /// Combines the values in ViewState with the form fields and asks the worker for a key, passing
    /// the client IP and "LP". InstcodeType is 0 if FillInstallationCode never stored one. With
    /// ResultCode 0 the key is shown and the save button is enabled again only while tries remain;
    /// any other code shows the generic error.
    /// </summary>
    protected void ActivateLicense_Click(object sender, EventArgs e)
    {
        try
        {
            log.Debug("ActivateLicense_Click called");
            string pname = Convert.ToString(ViewState["pname"]);
            string mod = Convert.ToString(ViewState["mod"]);
            int InstcodeType = Convert.ToInt32(ViewState["InstcodeType"]);
            string key = Convert.ToString(ViewState["key"]);
            string sysid = SystemIDTextBox.Text;
            string cust = customerNameTextBox.Text;
            string email = EmailTextBox.Text;
            SelvaLix.service.WSWorker ws = (SelvaLix.service.WSWorker)Application["wsworker"];
            SelvaLix.service.ActivationKeyForCP aKeyCP = ws.getActivationKeyForUser(pname, mod, key, cust, email, sysid, InstcodeType, SelvaLix.Impl.WebFrontendHelper.GetUserIp(this.Context.Request), "LP");
            log.Debug("ActivateLicense_Click Result : ResultCode -  " + aKeyCP.ResultCode);
            if (aKeyCP.ResultCode == 0)
            {
                lblKeyHeader.Visible = true;
                divCreatedKey.Visible = true;
                lblKeys.Text = aKeyCP.ActivationKey;
                bool IsAllowed = GetDataFromIdWASActivation();
                btnSave.Enabled = IsAllowed;
            }
            else
            {
                ErrorMessage.Visible = true;
                ErrorMessage.Text = SelvaLix.service.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            }

        }
        catch (Exception ex)
        {
            log.Error("Error occured in ActivateLicense_Click : " + ex);
            ErrorMessage.Visible = true;
            ErrorMessage.Text = SelvaLix.service.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
        }
    }

    /// <summary>
    /// Sets both the active tab index and ViewState["CurrentTab"], because FillGrids picks the grid
    /// by the stored name and not by the visible tab.
    /// </summary>
    protected void LoadLicenseUsageGrid(object sender, EventArgs e)
    {
        try
        {
            log.Debug("LoadLicenseUsageGrid called");
            editKeyTabPage.ActiveTabIndex = 3;
            ViewState["CurrentTab"] = "License Usage";
            FillGrids(gvTransactions.PageIndex, 0, 0, gvLicenseFiles.PageIndex, gvDeactivate.PageIndex, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
        }
        catch (Exception ex)
        {
            log.Error("Error occured in LoadLicenseUsageGrid : " + ex);
            ErrorMessage.Visible = true;
            ErrorMessage.Text = SelvaLix.service.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
        }
    }
    /// <summary>
    /// Redirecting to the same URL restarts the page as a first load, with ClearList and fresh
    /// captions.
    /// </summary>
    protected void LoadKeyDetails(object sender, EventArgs e)
    {
        try
        {
            log.Debug("LoadKeyDetails called");
            Response.Redirect(Request.RawUrl);
        }
        catch (Exception ex)
        {
            log.Error("Error occured in LoadKeyDetails : " + ex);
            ErrorMessage.Visible = true;
            ErrorMessage.Text = SelvaLix.service.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
        }
    }

    /// <summary>
    /// Captions for the unlock-key form. Text 43 has its "(1)" placeholder replaced by the field
    /// name for each required-field message, and the key header stays hidden until a key is
    /// created.
    /// </summary>
    protected void FillUnockKeyLabels()
    {
        try
        {
            btnSave.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 256);
            InfoKeyMessage.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 6049);
            RemoveLicense.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 6050);
            IncreaseMaxIdUsage.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 6051);
            lblHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 260);
            EmailTextBox.ValidationSettings.RequiredField.ErrorText = LanguageCollection.getTextForID(lpwebfrontend.Language, 43).Replace("(1)", "Email");
            SystemIDTextBox.ValidationSettings.RequiredField.ErrorText = LanguageCollection.getTextForID(lpwebfrontend.Language, 43).Replace("(1)", "System ID");
            customerNameTextBox.ValidationSettings.RequiredField.ErrorText = LanguageCollection.getTextForID(lpwebfrontend.Language, 43).Replace("(1)", "Customer Name");
            lblKeyHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 495);
            lblKeyHeader.Visible = false;
            lblCopyKeyText.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 3162);
            btnAltInstCode.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 6043);
        }
        catch (Exception ex)
        {
            log.Error("Error occured in FillLabels : " + ex);
        }
    }

    /// <summary>
    /// Runs whenever the form layout loads. It sets captions, then checks the activation again, so
    /// the info message appears and Save is disabled whenever the tries are used up or the
    /// activation cannot be read.
    /// </summary>
    protected void FormLayout_Load(object sender, EventArgs e)
    {
        try
        {
            ASPxFormLayout formLayout = sender as ASPxFormLayout;
            formLayout.FindItemOrGroupByName("UserData").Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6045);
            formLayout.FindItemOrGroupByName("ProjectName").Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 4153);
            formLayout.FindItemOrGroupByName("SerialNumber").Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 279);
            formLayout.FindItemOrGroupByName("CustomerName").Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6046);
            formLayout.FindItemOrGroupByName("Email").Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 45);
            bool IsAllowed = GetDataFromIdWASActivation();
            formLayout.FindItemOrGroupByName("InfoMessageItem").Visible = !IsAllowed;
            btnSave.Enabled = IsAllowed;
        }
        catch (Exception ex)
        {
            log.Error("Error occured in FormLayout_Load : " + ex);
        }
    }
    #endregion
}
