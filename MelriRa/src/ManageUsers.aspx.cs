/*
 * Lists every user account except the one named supervisor in a DevExpress grid, for
 * administrators only. Page_Load takes the frontend object from the session, redirects
 * demo-hosting users and non-administrators, and on the first request calls FillGrid with the page
 * index from the PI query parameter. FillGrid builds the SQL through the frontend's search and
 * sort logic and stores it in ViewState before calling DataBind; BeforePerformDataSelect then
 * copies that stored query into the SqlDataSource, so the ViewState entry must exist before any
 * data selection. Per-row template Init handlers draw yes/no icons, avatar images and username
 * links. CustomColumnDisplayText shifts LastLogin into the user's time zone.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using LPWAS;
using MySql.Data.MySqlClient;
using SelvaLix.service;
using log4net;
using System.Reflection;
using SelvaLix.Models.User;
using MelriRa;
using MKWeb;
using AjaxControlToolkit;
using DevExpress.Web;
using MelriRa.helper;
using SelvaLix.Impl;
using MelriRa.Impl;

public partial class ManageUsers : ActivationServerPage
{
    protected System.Web.UI.HtmlControls.HtmlButton btnNewUser;
    protected System.Web.UI.WebControls.HyperLink hlNewUser;
    protected System.Web.UI.WebControls.Label lblError;
    protected DevExpress.Web.ASPxGridView dxManageUsers;
    protected System.Web.UI.WebControls.SqlDataSource SqlDataSourceForManageUsers;

    /// <summary>
    /// One logger per class, keyed by the declaring type and shared by every request.
    /// </summary>
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Assigned from the session in Page_Load; FillGrid and FillLabels read the language, the
    /// stored sort state and the logged-in user from it, so it must be set before they run.
    /// </summary>
    private LPWebFrontend lpwebfrontend;

    /// <summary>
    /// Typed view of the master page, so Page_Load can set its Theme.
    /// </summary>
    public new ASMaster Master { get { return (ASMaster)base.Master; } }

    private DataTable dtManageUsers;
    private GridViewFrame gvfManageUsers;

    /// <summary>
    /// The fourth argument to IntegrateSearchNSortInSQL is true only when the requested page
    /// differs from the grid's current page: with PI=3 and the grid at page 0 it is true; with no
    /// PI both are 0 and it is false.
    /// </summary>
    private void FillGrid(int pageIndex, string sortExpression)
    {
        log.Debug("MngUsrs.FillGrid called");
        try
        {
            // ifnull turns missing flags into 0, so the yes/no templates, which test for the text
            // "1", show No rather than failing on nulls; the supervisor account is left out of the
            // list.
            string SqlString = "SELECT idUser, Username, FirstName, LastName, Alias, eMail, ifnull(IsAdministrator, 0) as IsAdministrator, ifnull(ViewAndModify, 0) as ViewAndModify, ifnull(Tools, 0) as Tools, ifnull(CreateKeys, 0) as CreateKeys, ifnull(AllowManualProductActivation, 0) as AllowManualProductActivation,ifnull(DeactivateLicenseUsage, 0) as DeactivateLicenseUsage,ifnull(ModifyNotes, 0) as ModifyNotes,ifnull(AutomatedNotice, 0) as AutomatedNotice, ifnull(Reports, 0) as Reports, ifnull(IsActive, 0) as IsActive, Language, ifnull(AllProjects, 0) as AllProjects, ifnull(CreateAddressOrReseller, 0) as CreateAddressOrReseller, ifnull(Metrics, 0) as Metrics, ifnull(ModifyKey, 0) as ModifyKey, ifnull(DeleteKeyAddressReseller, 0) as DeleteKeyAddressReseller, ifnull(ModifyLicenseFiles, 0) as ModifyLicenseFiles, SecretAccessKey, LastLogin FROM tblUser WHERE Username != N'supervisor' ORDER BY Username";

            // Seeds the stored sort for the key "mu_u" with Username when nothing is stored yet,
            // before the query is rebuilt with that same key.
            if (string.IsNullOrEmpty(lpwebfrontend.getLastSortExpression("mu_u")))
            {
                lpwebfrontend.setLastSortExpression("mu_u", "Username");
            }

            string user_sqlString = lpwebfrontend.IntegrateSearchNSortInSQL(SqlString, string.Empty, sortExpression, !(pageIndex == dxManageUsers.PageIndex), "mu_u", string.Empty);

            // Kept in ViewState so BeforePerformDataSelect can restore the query on later
            // requests, including postbacks where FillGrid is not run again.
            this.ViewState["ManageUsersQuery"] = user_sqlString;

            // Binding raises BeforePerformDataSelect, which sets the data source's command from
            // the ViewState value stored just above.
            dxManageUsers.DataBind();

            // Every column filters and sorts on its formatted text. LastLogin is the exception: it
            // uses raw values, so dates order by time and not alphabetically.
            foreach (GridViewDataColumn gc in dxManageUsers.Columns)
            {
                gc.Settings.FilterMode = ColumnFilterMode.DisplayText;
                gc.Settings.SortMode = DevExpress.XtraGrid.ColumnSortMode.DisplayText;

                if (gc.FieldName == "LastLogin")
                {
                    gc.Settings.FilterMode = ColumnFilterMode.Value;
                    gc.Settings.SortMode = DevExpress.XtraGrid.ColumnSortMode.Value;
                    if (lpwebfrontend.userloggedin != null)
                    {
                        // Converts the user's date pattern into .NET tokens and adds the time. For
                        // example, "DD.MM.YYYY" becomes "dd.MM.yyyy HH:mm:ss". Only YYYY and DD
                        // are rewritten.
                        gc.PropertiesEdit.DisplayFormatString = lpwebfrontend.userloggedin.User.DateFormat.Replace("YYYY", "yyyy").Replace("DD", "dd") + " HH:mm:ss";
                    }
                    else
                    {
                        gc.PropertiesEdit.DisplayFormatString = "yyyy-MM-dd HH:mm:ss";
                    }
                }
            }

            // Page size comes from the user's GridRowCount when it is positive; zero or less falls
            // back to 25.
            if (lpwebfrontend.userloggedin.User.GridRowCount > 0)
            {
                dxManageUsers.SettingsPager.PageSize = Convert.ToInt32(lpwebfrontend.userloggedin.User.GridRowCount);
            }
            else
            {
                dxManageUsers.SettingsPager.PageSize = 25;
            }

            // Small result sets hide the search panel, the group panel and the filter row. The
            // pager is hidden only when one page holds every row: 8 rows with page size 25 hides
            // it, while 8 rows with page size 5 leaves it as it was.
            if (dxManageUsers.VisibleRowCount < 10)
            {
                dxManageUsers.SettingsSearchPanel.Visible = false;
                dxManageUsers.Settings.ShowGroupPanel = false;
                if (!(dxManageUsers.SettingsPager.PageSize < dxManageUsers.VisibleRowCount))
                {
                    dxManageUsers.SettingsPager.Visible = false;
                }
                dxManageUsers.Settings.ShowFilterRow = false;
            }
            else
            {
                dxManageUsers.SettingsSearchPanel.Visible = true;
                dxManageUsers.Settings.ShowGroupPanel = true;
                dxManageUsers.SettingsPager.Visible = true;
                dxManageUsers.Settings.ShowFilterRow = true;
            }

            // Theme is applied before the captions are set.
            lpwebfrontend.SetGridTheme(dxManageUsers);

            // Captions are fetched by numeric text ID in the frontend's language. The first column
            // is addressed by position and the rest by field name, so these names must match the
            // grid's column field names.
            dxManageUsers.Columns[0].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 4043);
            dxManageUsers.Columns["Username"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 1);
            dxManageUsers.Columns["FirstName"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 193);
            dxManageUsers.Columns["LastName"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 194);
            dxManageUsers.Columns["Alias"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 224);
            dxManageUsers.Columns["eMail"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 45);
            dxManageUsers.Columns["IsAdministrator"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 225);
            dxManageUsers.Columns["ViewAndModify"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 26);
            dxManageUsers.Columns["Tools"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 28);
            dxManageUsers.Columns["CreateKeys"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 336);
            dxManageUsers.Columns["AllowManualProductActivation"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 257);
            dxManageUsers.Columns["DeactivateLicenseUsage"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 675);
            dxManageUsers.Columns["ModifyNotes"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 3083);
            dxManageUsers.Columns["AutomatedNotice"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 3095);
            dxManageUsers.Columns["Reports"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 343);
            dxManageUsers.Columns["AllProjects"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 541);

            dxManageUsers.Columns["IsActive"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 105);
            dxManageUsers.Columns["Language"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 206);

            dxManageUsers.Columns["LastLogin"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 226);

            dxManageUsers.Columns["CreateAddressOrReseller"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 3084);
            dxManageUsers.Columns["Metrics"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 741);
            dxManageUsers.Columns["ModifyKey"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 3085);
            dxManageUsers.Columns["DeleteKeyAddressReseller"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 3086);
            dxManageUsers.Columns["ModifyLicenseFiles"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 3087);

            dxManageUsers.Columns["SecretAccessKey"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 3188);

            // The new-user link carries the grid's current page index as PI, the same parameter
            // Page_Load reads.
            hlNewUser.NavigateUrl = "ManageUser.aspx?option=new&PI=" + dxManageUsers.PageIndex.ToString();

            // Hidden when the configuration reports a basic license.
            btnNewUser.Visible = !ASConfiguration.BasicLicense;
        }
        catch (Exception ex)
        {
            log.Error("ManageUsers.FllGrid caused an exception:", ex);
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            lblError.Visible = true;
        }
    }

    private MySqlConnection sqlConn = new MySqlConnection(ASConfiguration.ConnectionString);
    private MySqlDataAdapter sqlData;

    /// <summary>
    /// Runs before the grid selects data. When no query is stored in ViewState, the data source is
    /// left unchanged.
    /// </summary>
    protected void dxManageUsers_BeforePerformDataSelect(object sender, EventArgs e)
    {
        try
        {
            if (this.ViewState["ManageUsersQuery"] != null)
            {
                string SqlString = Convert.ToString(this.ViewState["ManageUsersQuery"]);

                SqlDataSourceForManageUsers.SelectCommand = SqlString;
                SqlDataSourceForManageUsers.ConnectionString = ASConfiguration.ConnectionString;
                SqlDataSourceForManageUsers.ProviderName = "MySql.Data.MySqlClient";

                ASPxGridView ASPxGridView1 = (ASPxGridView)sender;
            }
        }

        catch (Exception ex)
        {
            log.Error("dxManageUsers_BeforePerformDataSelect caused exception: " + ex);
        }
    }

    /// <summary>
    /// LastLogin cells that are empty or hold DateTime.MinValue keep the grid's default text. Other
    /// values are converted through UserTimeZoneHelper using the session. A value that cannot
    /// convert to a date is logged and keeps the default text.
    /// </summary>
    protected void dxManageUsers_CustomColumnDisplayText(object sender, ASPxGridViewColumnDisplayTextEventArgs e)
    {
        try
        {
            if (e.Column.FieldName == "LastLogin")
            {
                if (!string.IsNullOrEmpty(Convert.ToString(e.Value)) && Convert.ToDateTime(e.Value) != DateTime.MinValue)
                {
                    e.DisplayText = UserTimeZoneHelper.GetUserTime(base.Session, Convert.ToDateTime(e.Value));
                }
            }
        }
        catch (Exception ex)
        {
            log.Error("dxManageUsers_CustomColumnDisplayText caused exception: " + ex);
        }
    }

    /// <summary>
    /// Shared by flag columns: a cell shows the check icon only when the row value converts to the
    /// string "1"; 0 or any other text shows the No icon.
    /// </summary>
    protected void OnYesOrNoImageInit(object sender, EventArgs e)
    {
        try
        {
            ASPxImage image = sender as ASPxImage;
            GridViewDataItemTemplateContainer container = image.NamingContainer as GridViewDataItemTemplateContainer;
            string strFieldName = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, container.Column.FieldName));
            bool boolFieldValue = strFieldName.ToLower() == "1" ? true : false;
            if (boolFieldValue)
            {
                image.ImageUrl = "~/pagecontent/img/grid_column/check.png";
                image.AlternateText = "Yes";
                image.ToolTip = "Yes";
            }
            else
            {
                image.ImageUrl = "~/pagecontent/img/grid_column/delete.png";
                image.AlternateText = "No";
                image.ToolTip = "No";
            }
        }
        catch
        {
            log.Error("OnCheckInit caused exception.");
        }
    }

    /// <summary>
    /// Builds the avatar URL from the row's eMail value and appends "?d=mm".
    /// </summary>
    protected void GravatarImageInit(object sender, EventArgs e)
    {
        try
        {
            ASPxImage image = sender as ASPxImage;
            GridViewDataItemTemplateContainer container = image.NamingContainer as GridViewDataItemTemplateContainer;
            string strFieldValue = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "eMail"));
            string strGravatarUrl = Gravatar.NET.GravatarService.GetGravatarUrlForAddress(strFieldValue ?? string.Empty) + "?d=mm";
            strGravatarUrl = string.IsNullOrEmpty(strGravatarUrl) ? strGravatarUrl : strGravatarUrl.Replace("http://", "https://");
            image.ImageUrl = strGravatarUrl;
        }
        catch
        {
            log.Error("GravatarImageInit caused exception.");
        }
    }

    /// <summary>
    /// Administrators count as having all projects. For example, AllProjects 0 with IsAdministrator
    /// 1 shows the check icon, while 0 and 0 show No.
    /// </summary>
    protected void OnYesOrNoAllProjectsInit(object sender, EventArgs e)
    {
        try
        {
            ASPxImage image = sender as ASPxImage;
            GridViewDataItemTemplateContainer container = image.NamingContainer as GridViewDataItemTemplateContainer;
            string strFieldValue_IsAdministrator = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "IsAdministrator"));
            string strFieldValue_AllProjects = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, container.Column.FieldName));
            bool allProjectsvalue_AllProjects = strFieldValue_AllProjects.ToLower() == "1" ? true : false;
            if (allProjectsvalue_AllProjects == false)
            {
                bool allProjectsvalue_IsAdministrator = strFieldValue_IsAdministrator.ToLower() == "1" ? true : false;
                if (allProjectsvalue_IsAdministrator == true)
                {
                    allProjectsvalue_AllProjects = true;
                }
            }
            if (allProjectsvalue_AllProjects == true)
            {
                image.ImageUrl = "~/pagecontent/img/grid_column/check.png";
                image.AlternateText = "Yes";
                image.ToolTip = "Yes";
            }
            else
            {
                image.ImageUrl = "~/pagecontent/img/grid_column/delete.png";
                image.AlternateText = "No";
                image.ToolTip = "No";
            }
        }
        catch
        {
            log.Error("OnCheckInit caused exception.");
        }
    }

    /// <summary>
    /// Unlike the "1" test used by the other flag templates, any non-empty value shows Yes here,
    /// including "0"; only null or empty shows No.
    /// </summary>
    protected void OnYesOrNoTFAInit(object sender, EventArgs e)
    {
        try
        {
            ASPxImage image = sender as ASPxImage;
            GridViewDataItemTemplateContainer container = image.NamingContainer as GridViewDataItemTemplateContainer;
            string strFieldName = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, container.Column.FieldName));
            bool boolFieldValue = !string.IsNullOrEmpty(strFieldName) ? true : false;
            if (boolFieldValue)
            {
                image.ImageUrl = "~/pagecontent/img/grid_column/check.png";
                image.AlternateText = "Yes";
                image.ToolTip = "Yes";
            }
            else
            {
                image.ImageUrl = "~/pagecontent/img/grid_column/delete.png";
                image.AlternateText = "No";
                image.ToolTip = "No";
            }
        }
        catch
        {
            log.Error("OnYesOrNoTFAInit caused exception.");
        }
    }

    /// <summary>
    /// Link text is the row's Username. The href passes idUser and the grid's current page index to
    /// ManageUser.aspx.
    /// </summary>
    protected void OnUserNameLinkInit(object sender, EventArgs e)
    {
        try
        {
            HtmlAnchor link = sender as HtmlAnchor;
            GridViewDataItemTemplateContainer container = link.NamingContainer as GridViewDataItemTemplateContainer;
            link.InnerText = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "Username"));
            string Id = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "idUser"));
            link.Attributes["href"] = "~/ManageUser.aspx?MKWebRF_idUser=" + Id + "&PI=" + container.Grid.PageIndex.ToString();
        }
        catch
        {
            log.Error("OnUserNameLinkInit Caused Exception");
        }
    }

    /// <summary>
    /// Called only after FillGrid on the first request; it sets the new-user link text.
    /// </summary>
    private void FillLabels()
    {
        log.Debug("MngUsrs.FillLabels called");
        hlNewUser.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 223);
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // When the session holds no frontend, the next access throws. The outer catch logs it,
            // and no error text is shown because lpwebfrontend is null.
            lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];

            lblError.Visible = false;
            lblError.Text = "";

            bool access = true;

            // Demo-hosting users are redirected away before the administrator check runs.
            if (ASConfiguration.IsDemoHostingAndUser(lpwebfrontend.userloggedin.User))
            {
                Response.Redirect("Start.aspx?access=denied");
            }

            // Access requires the "admin" right, as checked by the base page's IsUserValid.
            access = IsUserValid(lpwebfrontend, "admin");

            log.Info("ManageUsers.aspx");

            if (access)
            {
                this.Master.Theme = 2;
                Session["ShowLPWASSidebar"] = "true";

                // FillGrid runs only on the first request. On postbacks the query stored in
                // ViewState is what BeforePerformDataSelect uses.
                if (this.IsPostBack == false)
                {
                    int pageIndex = 0;
                    if (Request.Params["PI"] != null && Request.Params["PI"] != "")
                    {
                        // PI is parsed as base 10. Non-numeric text throws, the outer catch shows
                        // the error label, and the grid is not filled.
                        pageIndex = Convert.ToInt32(Request.Params["PI"], 10);
                    }

                    FillGrid(pageIndex, string.Empty);
                    FillLabels();
                }
                else
                {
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
            log.Error("ManageUsers.Page_Load causes an exception: ", ex);
            if (lpwebfrontend != null)
            {
                lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
                lblError.Visible = true;
            }
        }
    }
}
