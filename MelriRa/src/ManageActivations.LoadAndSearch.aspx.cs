// Written for this build from its callers (the first commit's ManageActivations partials call these members but do
// not hold them): Page_Load, the search values, DoSearch and the mass lock/unlock callback of the page.
using System;
using System.Collections.Generic;
using System.Web.UI;
using DevExpress.Web;
using MelriRa;
using SelvaLix.Impl;
using SelvaLix.service;

public partial class ManageActivations
{
    /// <summary>
    /// The session's LPWebFrontend for this request, read at the start of Page_Load. DoSearch,
    /// SearchCondition's callers and the callbacks all dereference it, so they rely on Page_Load
    /// having assigned it first.
    /// </summary>
    private LPWebFrontend lpwebfrontend;

    /// <summary>Search values of the grid (project, key) as SearchEngine stores them: Session["&lt;grid&gt;_&lt;field&gt;_sv"].</summary>
    private string searchProject = string.Empty;
    private string searchKey = string.Empty;

    /// <summary>
    /// The outer select over derived table vA turns the per-activation customer subquery into a
    /// plain Customername column. The first company name with AddressType 1 wins, and keys without
    /// one get NULL. The trailing "WHERE 1 = 1" lets conditions that each start with " and " be
    /// appended directly.
    /// </summary>
    private const string ActivationsQuery = "SELECT * FROM (SELECT A.idWASActivation, A.Projectname, A.ModuleID, A.Keytype, A.Entrykey, A.IsLocked, A.Tries,"
        + " A.MaxTries, A.ExternalGroup, A.ExternalId, A.ExpiresAt, A.Notice, A.Created, A.CreatedBy, A.IsAbused,"
        + " (SELECT MIN(CI.CompanyName) FROM tblCustomerInfoWASActivation CA JOIN tblCustomerInfo CI ON CI.idCustomerInfo = CA.idxCustomerInfo"
        + " WHERE CA.idxWASActivation = A.idWASActivation AND CI.AddressType = 1) AS Customername FROM tblWASActivation A) vA WHERE 1 = 1";

    /// <summary>
    /// Also ends in "WHERE 1 = 1", so DoSearch can append SearchCondition's output and its own "
    /// and ..." filters without checking whether a condition already exists.
    /// </summary>
    private const string RequestsQuery = "SELECT R.idWASRequest, R.RequestTime, R.Requesttype, R.Result, R.Projectname, R.ModuleID, R.TheKey,"
        + " R.LicenceID, R.LVSName, R.Hostname, R.IPAddress, R.eMail, R.Customername, R.AppVersion, R.CallerType FROM tblWASRequest R WHERE 1 = 1";

    private string GridType
    {
        // A missing showgrid value means "activations". A value matching none of the three names
        // hides all three divs in Page_Load, while DoSearch still takes its default (activations)
        // branch.
        get { return Request.Params["showgrid"] ?? "activations"; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];
            lblError.Visible = false;
            // Users failing the "vam" check are redirected before any control or session search
            // value is touched.
            if (!IsUserValid(lpwebfrontend, "vam"))
            {
                Response.Redirect("Start.aspx?access=denied");
                return;
            }
            Master.Theme = 2;
            hfUserName.Value = lpwebfrontend.userloggedin.DBName;
            divActivations.Visible = GridType == "activations";
            divLicenceFiles.Visible = GridType == "licencefiles";
            divRequests.Visible = GridType == "requests";
            // Only the first request builds and binds a query, on page 0 with no sort. Postbacks
            // just reload the search values and leave the query already stored in ViewState for
            // the grids' data selects.
            if (!IsPostBack)
            {
                ClearList();
                lblHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, GridType == "licencefiles" ? 399 : GridType == "requests" ? 116 : 76);
                btnGenExport.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 397);
                LoadSearchData();
                DoSearch(0, string.Empty, false);
            }
            else
            {
                LoadSearchData();
            }
        }
        catch (Exception ex)
        {
            log.Error("ManageActivations.Page_Load caused an exception: ", ex);
            // The login redirect happens only when the session held no frontend. Any other
            // exception is logged and the page renders with whatever was set before it.
            if (lpwebfrontend == null)
            {
                Response.Redirect("Login.aspx?timeout=true");
            }
        }
    }

    new public ASMaster Master
    {
        get { return (ASMaster)base.Master; }
    }

    private string SearchKeyPrefix
    {
        // These prefixes build the session keys, e.g. "ma_a_Projectname_sv". They are also the
        // same strings DoSearch passes to IntegrateSearchNSortInSQL for each grid type.
        get { return GridType == "licencefiles" ? "ma_l" : GridType == "requests" ? "ma_r" : "ma_a"; }
    }

    /// <summary>
    /// Reads the search values of the page's grid from the session (the query string "project" and "key" when given).
    /// </summary>
    private void LoadSearchData()
    {
        // A project or key from Request.Params wins over the session value. With neither present,
        // Convert.ToString of the null session entry gives an empty string, so SearchCondition
        // adds no filter for it.
        searchProject = Request.Params["project"] ?? Convert.ToString(Session[SearchKeyPrefix + "_Projectname_sv"]);
        searchKey = Request.Params["key"] ?? Convert.ToString(Session[SearchKeyPrefix + "_Entrykey_sv"]);
        // Writing the values back keeps a search given once by query string for later requests
        // that no longer carry it.
        Session[SearchKeyPrefix + "_Projectname_sv"] = searchProject;
        Session[SearchKeyPrefix + "_Entrykey_sv"] = searchKey;
    }

    /// <summary>
    /// Condition on the search values; the grids' data sources pass them as the parameters searchProject and searchKey
    /// (their session values).
    /// </summary>
    private string SearchCondition(string projectField, string keyField)
    {
        // Example: project "P1" and key "AB" with the activation fields give " and vA.Projectname
        // = @searchProject and vA.Entrykey like CONCAT('%', @searchKey, '%')". With both values
        // empty, the result is "". Only field names are concatenated; the values go in as
        // parameters.
        string where = string.Empty;
        if (!string.IsNullOrEmpty(searchProject))
        {
            where += " and " + projectField + " = @searchProject";
        }
        if (!string.IsNullOrEmpty(searchKey))
        {
            where += " and " + keyField + " like CONCAT('%', @searchKey, '%')";
        }
        return where;
    }

    /// <summary>
    /// Builds the query of the grid the page shows (its current tab), stores it for the grid's data select and binds
    /// the grid at the given page.
    /// </summary>
    private void DoSearch(int pageIndex, string sortExpression, bool pageChanged)
    {
        ASPxGridView grid;
        string sql;
        // Each branch picks the grid of the current tab from ViewState (gvKeylist, gvRequests or
        // gvLicenseFiles when no tab is stored). It then stores the built SQL under the ViewState
        // key that grid type's data select reads.
        switch (GridType)
        {
            case "licencefiles":
                grid = Convert.ToString(ViewState["CurrentTabLF"]) == "LicenseFilesExtended" ? gvLicenseFilesExtended : gvLicenseFiles;
                sql = lpwebfrontend.IntegrateSearchNSortInSQL(lpwebfrontend.LicenseFilesMySQL_KeyDetails, SearchCondition("A.Projectname", "A.Entrykey"), sortExpression, pageChanged, "ma_l");
                ViewState["DataManagementLicenseQuery"] = sql;
                break;
            case "requests":
                grid = Convert.ToString(ViewState["CurrentTabTransactions"]) == "MetricsView" ? gvMetricsTransactions
                    : Convert.ToString(ViewState["CurrentTabTransactions"]) == "LicenseFileView" ? gvLicenseTransactions : gvRequests;
                string where = SearchCondition("R.Projectname", "R.TheKey") + (grid == gvLicenseTransactions ? " and R.LVSName is not null and R.LVSName <> ''" : string.Empty);
                where += grid == gvMetricsTransactions ? " and R.Requesttype = 61" : string.Empty; // metrics calls (LPMData)
                // The requests grid falls back to "RequestTime" only when neither this call nor
                // the remembered "ma_r" sort gives an expression. A remembered sort is left to
                // IntegrateSearchNSortInSQL.
                sql = lpwebfrontend.IntegrateSearchNSortInSQL(RequestsQuery, where, string.IsNullOrEmpty(sortExpression) && string.IsNullOrEmpty(lpwebfrontend.getLastSortExpression("ma_r")) ? "RequestTime" : sortExpression, pageChanged, "ma_r", "R");
                ViewState["DataManagementRequestQuery"] = sql;
                break;
            default:
                switch (Convert.ToString(ViewState["CurrentTab"]))
                {
                    case "KeyDetailsExtended": grid = gvKeyListExtended; break;
                    case "MassLockKeys": grid = gvMassLockKey; break;
                    case "MassUpdateOnlineChecks": grid = gvOnlineChecks; break;
                    case "MassDeleteKeys": grid = gvMassDeleteKey; break;
                    case "KeyIdUsage": grid = gvKeyIDUsage; break;
                    default: grid = gvKeylist; break;
                }
                sql = lpwebfrontend.IntegrateSearchNSortInSQL(ActivationsQuery, SearchCondition("vA.Projectname", "vA.Entrykey"), sortExpression, pageChanged, "ma_a", "vA");
                ViewState["DataManagementKeyListQuery"] = sql;
                break;
        }
        // The stored query must be in ViewState before DataBind, since the bind triggers the data
        // select that reads it.
        ViewState["ExportGridID"] = grid.ID;
        grid.DataBind();
        lpwebfrontend.SetGridTheme(grid);
        grid.PageIndex = pageIndex;
        // The status counts the rows visible after binding. Its label text depends on whether
        // requests or keys are shown.
        lblStatus.Text = grid.VisibleRowCount + " " + LanguageCollection.getTextForID(lpwebfrontend.Language, GridType == "requests" ? 73 : 76);
    }

    protected void gvRequests_BeforePerformDataSelect(object sender, EventArgs e)
    {
        // Without a stored query, for example before any DoSearch, the data source keeps its
        // markup settings.
        if (ViewState["DataManagementRequestQuery"] != null)
        {
            SqlDataSourceForRequests.SelectCommand = Convert.ToString(ViewState["DataManagementRequestQuery"]);
            SqlDataSourceForRequests.ConnectionString = ASConfiguration.ConnectionString;
            SqlDataSourceForRequests.ProviderName = "MySql.Data.MySqlClient";
        }
    }

    /// <summary>
    /// "Lock" or "UnLock" sets the lock state of every selected key (the buttons btnSelectionLock/UnLock).
    /// </summary>
    protected void gvMassLockKey_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
    {
        // Any other callback parameter is ignored without a message.
        if (e.Parameters != "Lock" && e.Parameters != "UnLock")
        {
            return;
        }
        List<object> selection = gvMassLockKey.GetSelectedFieldValues("idWASActivation");
        // An empty selection only sets the client message and changes no key.
        if (selection.Count == 0)
        {
            gvMassLockKey.JSProperties["cpMessage"] = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "select.first", LanguageCollection.getTextForID(lpwebfrontend.Language, 616));
            return;
        }
        bool ok = true;
        foreach (object id in selection)
        {
            // "&=" does not short-circuit, so every selected key is still updated after one fails.
            // A single failure turns the whole result into "save.failed".
            ok &= UpdateKey(Convert.ToString(id), e.Parameters == "Lock");
        }
        gvMassLockKey.JSProperties["cpMessage"] = ok ? LanguageCollection.getTextForID(lpwebfrontend.Language, 3152) : LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "save.failed", string.Empty);
        // The selection is cleared and the grid rebound, so the client sees the new lock states
        // and no stale selection.
        ClearList();
        gvMassLockKey.Selection.UnselectAll();
        gvMassLockKey.DataBind();
    }
}
