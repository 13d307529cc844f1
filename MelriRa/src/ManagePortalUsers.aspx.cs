/*
 * Shows portal user accounts in a DevExpress grid and lets an administrator block or unblock,
 * delete, or open the key and linked-email pages for a user. Page_Load takes the front-end object
 * from the session, checks access and, on first load only, calls FillGrid, which builds the SQL
 * through IntegrateSearchNSortInSQL and stores it in ViewState before binding. Each time the grid
 * selects data, BeforePerformDataSelect copies that stored query into the SqlDataSource with the
 * MySQL provider, so the ViewState entry must exist before any bind. Per-row and per-cell handlers
 * then format dates, language names, yes/no icons, avatars and user-name links, and button
 * callbacks call the user service and rebind.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using MelriRa;
using MelriRa.helper;
using DevExpress.Web;
using MySql.Data.MySqlClient;
using SelvaLix.Impl;
using SelvaLix.service;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using SelvaLix.CrossCutting;
using Gravatar.NET;
using System.Reflection;



public partial class ManagePortalUsers : ActivationServerPage
{
    /// <summary>
    /// Logger named after the declaring type, found by reflection rather than a type literal.
    /// </summary>
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    protected System.Web.UI.WebControls.Label lblError;
    protected DevExpress.Web.ASPxGridView dxManageUsers;
    protected DevExpress.Web.GridViewCommandColumnCustomButton Block;
    protected DevExpress.Web.GridViewCommandColumnCustomButton Delete;
    protected DevExpress.Web.GridViewCommandColumnCustomButton AssignedKeys;
    protected DevExpress.Web.GridViewCommandColumnCustomButton LinkedEmails;
    protected SqlDataSource SqlDataSourceForManageUsers;
    /// <summary>
    /// Assigned from the session at the start of each request in Page_Load; the grid handlers read
    /// Language and userloggedin from it.
    /// </summary>
    private MelriRa.LPWebFrontend lpwebfrontend;

    private void FillGrid(int pageIndex, string sortExpression)
    {
        log.Debug("MngUsrs.FillGrid called");
        try
        {
            string sQuery = "SELECT * FROM AspNetUsers ORDER BY UserName";

            // Search text is empty and the sort comes from the argument; the flag is true only
            // when the requested page index differs from the grid's current one, and "mu_u" is
            // passed through as it stands.
            string sQueryNew = lpwebfrontend.IntegrateSearchNSortInSQL(sQuery, "", sortExpression, pageIndex != dxManageUsers.PageIndex, "mu_u", string.Empty);
            // Kept in ViewState so later postbacks and callbacks can bind the same query without
            // rebuilding it.
            this.ViewState["ManageUsersQuery"] = sQueryNew;

            // Binding triggers BeforePerformDataSelect, which reads the query stored on the
            // previous line; swapping the two lines would bind with no command set.
            dxManageUsers.DataBind();

            foreach (GridViewColumn column in this.dxManageUsers.Columns)
            {
                GridViewDataColumn dataColumn = column as GridViewDataColumn;

                if (dataColumn == null) continue;
                // Most columns sort and filter on their shown text.
                dataColumn.Settings.FilterMode = DevExpress.Web.ColumnFilterMode.DisplayText;
                dataColumn.Settings.SortMode = DevExpress.XtraGrid.ColumnSortMode.DisplayText;

                if (dataColumn.FieldName == "LastLogin" || dataColumn.FieldName == "CreatedDate" || dataColumn.FieldName == "ModifiedDate")
                {
                    // Date columns switch to the underlying value so ordering is chronological; as
                    // text, "02.01.2024" would sort after "01.12.2024".
                    dataColumn.Settings.FilterMode = DevExpress.Web.ColumnFilterMode.Value;
                    dataColumn.Settings.SortMode = DevExpress.XtraGrid.ColumnSortMode.Value;
                    if (lpwebfrontend.userloggedin != null)
                    {
                        // Replace is case-sensitive, so a user format of "DD.MM.YYYY" becomes
                        // "dd.MM.yyyy HH:mm:ss"; MM is left alone because .NET already reads it as
                        // month.
                        dataColumn.PropertiesEdit.DisplayFormatString =
                            lpwebfrontend.userloggedin.User.DateFormat.Replace("YYYY", "yyyy").Replace("DD", "dd") + " HH:mm:ss";
                    }
                    else
                    {
                        dataColumn.PropertiesEdit.DisplayFormatString = "yyyy-MM-dd HH:mm:ss";
                    }
                }
            }
            // A positive per-user row count becomes the page size; zero or a negative value falls
            // back to 25 rows.
            if (lpwebfrontend.userloggedin.User.GridRowCount > 0)
            {
                dxManageUsers.SettingsPager.PageSize = Convert.ToInt32(lpwebfrontend.userloggedin.User.GridRowCount);
            }
            else
            {
                dxManageUsers.SettingsPager.PageSize = 25;
            }

            // Read after DataBind. With fewer than 10 rows the search panel, group panel and
            // filter row are hidden, and the pager is also hidden when one page holds every row,
            // e.g. 7 rows at page size 25.
            if (dxManageUsers.VisibleRowCount < 10)
            {
                dxManageUsers.SettingsSearchPanel.Visible = false;
                dxManageUsers.Settings.ShowGroupPanel = false;

                if (dxManageUsers.SettingsPager.PageSize >= dxManageUsers.VisibleRowCount)
                {
                    dxManageUsers.SettingsPager.Visible = false;
                }

                dxManageUsers.Settings.ShowFilterRow = false;
            }
            else
            {
                // Ten or more rows turn all four controls back on, pager included.
                dxManageUsers.SettingsSearchPanel.Visible = true;
                dxManageUsers.Settings.ShowGroupPanel = true;
                dxManageUsers.SettingsPager.Visible = true;
                dxManageUsers.Settings.ShowFilterRow = true;
            }

            lpwebfrontend.SetGridTheme(dxManageUsers);

            // The first column is addressed by position; the rest by field name. Each caption is
            // looked up by numeric text ID in the current language.
            dxManageUsers.Columns[0].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(4043));
            dxManageUsers.Columns["UserName"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(1));
            dxManageUsers.Columns["FirstName"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(193));
            dxManageUsers.Columns["LastName"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(194));
            dxManageUsers.Columns["CompanyName"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(192));
            dxManageUsers.Columns["IsActive"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(105));
            dxManageUsers.Columns["Language"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(206));
            dxManageUsers.Columns["LastLogin"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(226));
            dxManageUsers.Columns["EmailConfirmed"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(4119));
            dxManageUsers.Columns["CreatedDate"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(89));
            dxManageUsers.Columns["ModifiedDate"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(91));
            dxManageUsers.Columns["Timezone"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(3032));
        }
        catch (Exception ex)
        {
            // Any failure logs and shows the generic localized error, leaving the grid as far as
            // it got.
            log.Error("ManagePortalUsers.FllGrid caused an exception:", ex);
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            lblError.Visible = true;
        }

    }

    /// <summary>
    /// Raised once for each custom button in each row; a negative VisibleIndex is a non-data row
    /// and is skipped.
    /// </summary>
    protected void dxManageUsers_CustomButtonInitialize(object sender, DevExpress.Web.ASPxGridViewCustomButtonEventArgs e)
    {
        try
        {
            if (e.VisibleIndex < 0) return;
            ASPxGridView gridView = sender as ASPxGridView;
            // A non-boolean IsActive value makes this cast throw; the catch logs it and the button
            // keeps its default text.
            bool isActive = (bool)gridView.GetRowValues(e.VisibleIndex, "IsActive");

            if (e.ButtonID == "Block")
            {
                // The Block caption depends on the row's current IsActive value, so active and
                // inactive users get different labels for the same toggle.
                e.Text = isActive ? LanguageCollection.getTextForID(lpwebfrontend.Language, 4120) : LanguageCollection.getTextForID(lpwebfrontend.Language, 4121);
            }
            else if (e.ButtonID == "Delete")
            {
                e.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 236);
            }
            else if (e.ButtonID == "AssignedKeys")
            {
                e.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4127);
            }
            else if (e.ButtonID == "LinkedEmails")
            {
                e.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4129);
            }
        }
        catch (Exception ex)
        {
            log.Error("Error occured in ManagePortalUsers dxManageUsers_CustomButtonInitialize : " + ex);
        }
    }

    /// <summary>
    /// Without a stored query the data source is left as declared in markup.
    /// </summary>
    protected void dxManageUsers_BeforePerformDataSelect(object sender, EventArgs e)
    {
        try
        {
            if (this.ViewState["ManageUsersQuery"] != null)
            {
                string sSql = Convert.ToString(this.ViewState["ManageUsersQuery"]);
                SqlDataSourceForManageUsers.SelectCommand = sSql;
                // Connection string and provider are set together with the command so the
                // SqlDataSource uses the MySQL client factory instead of its default provider.
                SqlDataSourceForManageUsers.ConnectionString = ASConfiguration.ConnectionString;
                SqlDataSourceForManageUsers.ProviderName = "MySql.Data.MySqlClient";

                ASPxGridView grid = (ASPxGridView)sender;
            }
        }
        catch (Exception ex)
        {
            log.Error(" ManagePortalUsers dxManageUsers_BeforePerformDataSelect caused exception: " + ex);
        }

    }

    /// <summary>
    /// Raised for each displayed cell; only date and Language columns are changed.
    /// </summary>
    protected void dxManageUsers_CustomColumnDisplayText(object sender, DevExpress.Web.ASPxGridViewColumnDisplayTextEventArgs e)
    {
        try
        {
            if (e.Column.FieldName == "LastLogin" || e.Column.FieldName == "CreatedDate" || e.Column.FieldName == "ModifiedDate")
            {
                // Empty values and DateTime.MinValue show as blank; other dates are converted for
                // display by UserTimeZoneHelper using the session.
                if (!string.IsNullOrEmpty(Convert.ToString(e.Value)) && Convert.ToDateTime(e.Value) != DateTime.MinValue)
                {
                    e.DisplayText = UserTimeZoneHelper.GetUserTime(Session, Convert.ToDateTime(e.Value));
                }
                else
                {
                    e.DisplayText = string.Empty;
                }
            }
            else if (e.Column.FieldName == "Language")
            {
                // The whole language table is read again for every Language cell; the cell token
                // is matched against LangToken, a later match overwrites an earlier one, and no
                // match keeps the default text.
                string sql = "SELECT * FROM tblCPLanguage";
                var coll = CPLanguageService.getByQuery(ASConfiguration.ConnectionString, sql);
                foreach (CPLanguage cpl in coll)
                {
                    // A null cell value throws here and ends in the catch.
                    if (cpl.LangToken == e.Value.ToString())
                    {
                        e.DisplayText = cpl.LanguageName;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            log.Error(" ManagePortalUsers dxManageUsers_CustomColumnDisplayText caused exception: " + ex);
        }
    }

    /// <summary>
    /// Shared template handler: it reads whichever field its own column is bound to, so any boolean
    /// column can use it.
    /// </summary>
    protected void OnYesOrNoImageInit(object sender, EventArgs e)
    {
        try
        {
            DevExpress.Web.ASPxImage image = sender as DevExpress.Web.ASPxImage;
            DevExpress.Web.GridViewDataItemTemplateContainer container = image.NamingContainer as DevExpress.Web.GridViewDataItemTemplateContainer;
            // Both the check and the cross image use the same "Yes"/"No" text for alt text and
            // tooltip.
            bool yesOrNo = Convert.ToBoolean(container.Grid.GetRowValues(container.VisibleIndex, container.Column.FieldName));
            if (yesOrNo)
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
            // The exception is not passed to the log; the image keeps its markup settings.
            log.Error(" ManagePortalUsers OnCheckInit caused exception.");
        }
    }

    protected void GravatarImageInit(object sender, EventArgs e)
    {
        try
        {
            DevExpress.Web.ASPxImage image = sender as DevExpress.Web.ASPxImage;
            DevExpress.Web.GridViewDataItemTemplateContainer container = image.NamingContainer as DevExpress.Web.GridViewDataItemTemplateContainer;
            string userName = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "UserName"));
            // The user name is passed as the address to hash; "?d=mm" asks Gravatar for its
            // generic silhouette when no image is registered.
            string gravatarUrlForAddress = GravatarService.GetGravatarUrlForAddress(userName ?? string.Empty) + "?d=mm";
            // Switches the scheme to https so the avatar loads on an https page.
            gravatarUrlForAddress = String.IsNullOrEmpty(gravatarUrlForAddress) ? gravatarUrlForAddress : gravatarUrlForAddress.Replace("http://", "https://");
            image.ImageUrl = gravatarUrlForAddress;
        }
        catch
        {
            log.Error(" ManagePortalUsers GravatarImageInit caused exception.");
        }
    }

    /// <summary>
    /// Runs on the server when a custom button is clicked; the row's UserName is the key for every
    /// action.
    /// </summary>
    protected void dxManageUsers_CustomButtonCallback(object sender, DevExpress.Web.ASPxGridViewCustomButtonCallbackEventArgs e)
    {
        try
        {
            ASPxGridView grid = sender as ASPxGridView;
            string userName = Convert.ToString(grid.GetRowValues(e.VisibleIndex, "UserName"));
            if (e.ButtonID == "Block")
            {
                // Only -1 is treated as failure; the message goes to the client through the
                // cpMessage JS property.
                int result = ASPNETUsersService.switchBlockingOfPortalUser(ASConfiguration.ConnectionString, userName);
                if (result == -1)
                {
                    log.Error("ASPNETUsersService switchBlockingOfPortalUser failed " + userName);
                    dxManageUsers.JSProperties["cpMessage"] = LanguageCollection.getTextForID(lpwebfrontend.Language, 127);
                }
            }
            else if (e.ButtonID == "Delete")
            {
                // Deletion reports failure only as false, handled the same way as a blocking
                // failure.
                var result = ASPNETUsersService.removeUser(ASConfiguration.ConnectionString, userName);
                if (!result)
                {
                    log.Error("ASPNETUsersService removeUser failed " + userName);
                    dxManageUsers.JSProperties["cpMessage"] = LanguageCollection.getTextForID(lpwebfrontend.Language, 127);
                }
            }
            else if (e.ButtonID == "AssignedKeys")
            {
                // Redirects from inside the callback; PI carries the grid page so Page_Load can
                // reopen it when the user returns.
                ASPxWebControl.RedirectOnCallback("~/ManageKeys.aspx?MKWebRF_idUser=" + userName + "&PI=" + grid.PageIndex);
            }
            else if (e.ButtonID == "LinkedEmails")
            {
                ASPxWebControl.RedirectOnCallback("~/ManageLinkedEmails.aspx?MKWebRF_idUser=" + userName + "&PI=" + grid.PageIndex);
            }
            // Rebinding through the ViewState query shows the new block state or removes the
            // deleted row.
            dxManageUsers.DataBind();
        }
        catch (Exception ex)
        {
            log.Error("ManagePortalUsers Error occured in dxManageUsers_CustomButtonCallback : " + ex);
        }
    }

    /// <summary>
    /// The user-name cell becomes a link to the same key page as the AssignedKeys button, also
    /// carrying the page index.
    /// </summary>
    protected void OnUserNameLinkInit(object sender, EventArgs e)
    {
        try
        {
            HtmlAnchor anchor = sender as HtmlAnchor;
            DevExpress.Web.GridViewDataItemTemplateContainer container = anchor.NamingContainer as DevExpress.Web.GridViewDataItemTemplateContainer;
            anchor.InnerText = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "UserName"));
            string userName = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "UserName"));
            anchor.Attributes["href"] = "~/ManageKeys.aspx?MKWebRF_idUser=" + userName + "&PI=" + container.Grid.PageIndex;
        }
        catch
        {
            log.Error("ManagePortalUsers OnUserNameLinkInit Caused Exception");
        }
    }

    private void FillLabels()
    {
        // Only writes a debug entry.
        log.Debug("ManagePortalUsers MngUsrs.FillLabels called");
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // A missing front-end object sends the user to the denied page; passing false keeps
            // the response running, so the return stops the rest of the load.
            lpwebfrontend = (MelriRa.LPWebFrontend)Session["LPWebFrontend"];
            if (lpwebfrontend == null)
            {
                Response.Redirect("Start.aspx?access=denied", false);
                return;
            }
            // Cleared on every request so an earlier error does not carry over.
            lblError.Visible = false;
            lblError.Text = "";
            
            bool valid = true;
            // Demo-hosting users are sent to the denied page.
            if(ASConfiguration.IsDemoHostingAndUser(lpwebfrontend.userloggedin.User))
            {
                Response.Redirect("Start.aspx?access=denied");
            }

            if (valid)
                valid = IsUserValid(lpwebfrontend, "mcpusers");
            log.Info("ManagePortalUsers.aspx");
            if (valid)
            {
                // Sets the master theme and tells the layout to show the sidebar.
                Master.Theme = 2;

                Session["ShowLPWASSidebar"] = "true";

                // Callbacks and postbacks skip this and bind through the query already kept in
                // ViewState.
                if (!IsPostBack)
                {
                    int pageIndex = 0;

                    if (Request.Params["PI"] != null && Request.Params["PI"] != "")
                    {
                        // A non-numeric PI throws here and ends in the catch with the generic
                        // error, e.g. PI=3 is accepted but PI=x is not.
                        pageIndex = Convert.ToInt32(Request.Params["PI"], 10);
                    }
                    FillGrid(pageIndex, string.Empty);

                    FillLabels();
                }
            }
            else
            {
                log.Debug(" ManagePortalUsers Access Denied!");
                Response.Redirect("Start.aspx?access=denied");
            }

        }
        catch (Exception ex)
        {
            log.Error("ManagePortalUsers.Page_Load causes an exception: ", ex);
            // Shows the same localized error as FillGrid.
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            lblError.Visible = true;
        }
    }

    /// <summary>
    /// Hides the base Master with a typed ASMaster so Theme can be set; the cast throws if the page
    /// runs under another master type.
    /// </summary>
    public new ASMaster Master
    {
        get { return ((ASMaster)base.Master); }
    }

    /// <summary>
    /// Created with each page instance from the configured connection string.
    /// </summary>
    MySqlConnection sqlConn = new MySqlConnection(ASConfiguration.ConnectionString);


}
