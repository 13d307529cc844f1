/*
 * Lists the linked email addresses recorded for one primary email and lets the user delete them
 * from a grid. Page_Load checks the session's frontend object for the "mcpusers" function and
 * redirects to the start page if the check fails. On the first load it stores the primary email in
 * a hidden field, then runs FillLabels and FillGrid. The grid's rows come from an SqlDataSource,
 * which dxManageUsers_BeforePerformDataSelect points at a parameterized MySQL query filtered by
 * that email. dxManageUsers_RowDeleting deletes a row through the service layer and cancels the
 * grid's own delete. Display handlers show the confirmation flag as a disabled checkbox and the
 * timestamps in the user's time zone.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using MelriRa;
using SelvaLix;
using SelvaLix.Impl;
using DevExpress.Web;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using SelvaLix.service;
using MelriRa.helper;
using System.Reflection;

/// <summary>
/// Page to manage portal users keys.
/// </summary>
public partial class ManageLinkedEmails : ActivationServerPage
{
    #region Private Member Variables

    // Member variable for Frontend class 
    private LPWebFrontend lpwebfrontend;

    // Member variable for log4net 
    private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    #endregion
    protected string StatusMessage { get; private set; }
    #region Page Handlers

    /// <summary>
    /// Page Load Handler
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Every other method reads Language and the logged-in user from this field, so it must be
        // set before they run.
        lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];
        bool _userFunctionValid = IsUserValid(lpwebfrontend, "mcpusers");
        if (_userFunctionValid)
        {
            // Setup runs only on the first request; grid callbacks and deletes re-query using the
            // email already kept in the hidden field.
            if (!(IsPostBack))
            {
                // Kept in a hidden field because the data-select handler reads the email from
                // there, not from the request.
                hfPrimaryEmail.Value = Request.Params["MKWebRF_idUser"].ToString();
                FillLabels();
                FillGrid();
            }
        }
        else
        {
            log.Debug(" ManagePortalUsers Access Denied!");
            Response.Redirect("Start.aspx?access=denied");
        }
		
    }

    #endregion 

    #region User Defined Methods

    /// <summary>
    /// Method to fill labels.
    /// </summary>
    protected void FillLabels()
    {
        try
        {
            // Localized text for the grid's delete confirmation prompt.
            dxManageUsers.SettingsText.ConfirmDelete = LanguageCollection.getTextForID(lpwebfrontend.Language, 4128);
            // The email comes from the request and is HTML-encoded before it is shown.
            lblInformation.Text =  System.Web.HttpUtility.HtmlEncode(hfPrimaryEmail.Value) + " - " + LanguageCollection.getTextForID(lpwebfrontend.Language, 4133);
        }
        catch (Exception exp)
        {
            log.Error("Error occured in FillLabels : " + exp);
        }
    }

    /// <summary>
    /// Fills the Gridview control
    /// </summary>
    protected void FillGrid()
    {
        try
        {
            log.Info(" Manage Linked Emails FillGrid Called");
            // DataBind raises BeforePerformDataSelect, which configures the SqlDataSource, so
            // VisibleRowCount below counts the fetched rows.
            this.dxManageUsers.DataBind();           
            
            lpwebfrontend.SetGridTheme(dxManageUsers);
            dxManageUsers.Columns["LinkedEmail"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 4129);
            dxManageUsers.Columns["EmailConfirmed"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 4130);
            dxManageUsers.Columns["InvitationTime"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 4131);
            dxManageUsers.Columns["ConfirmationTime"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 4132);

            // A stored row count of zero or less falls back to 25 rows per page.
            if (lpwebfrontend.userloggedin.User.GridRowCount > 0)
            {
                dxManageUsers.SettingsPager.PageSize = Convert.ToInt32(lpwebfrontend.userloggedin.User.GridRowCount);
            }
            else
            {
                dxManageUsers.SettingsPager.PageSize = 25;
            }

            // Fewer than 10 rows hides search and filtering, and also the pager when one page fits
            // every row. For example, 4 rows at a page size of 25 hide the pager, while 10 or more
            // rows show all the tools.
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
                dxManageUsers.SettingsSearchPanel.Visible = true;
                dxManageUsers.Settings.ShowGroupPanel = false;
                dxManageUsers.SettingsPager.Visible = true;
                dxManageUsers.Settings.ShowFilterRow = true;
            }
        }
        catch (Exception exp)
        {
            log.Error("Error occured in FillGrid : " + exp);

        }

    }
    #endregion

    #region Grid Events
    /// <summary>
    /// Grid DataSelect handler
    /// </summary>
    protected void dxManageUsers_BeforePerformDataSelect(object sender, EventArgs e)
    {
        try
        {
            log.Info(" Manage Linked Emails dxManageUsers_BeforePerformDataSelect Called");
            // Newest invitations come first. The key column idLinkedEMailAddress is selected
            // because RowDeleting reads it from the row keys.
            string strSQL = "SELECT idLinkedEMailAddress,PrimaryEmail,LinkedEmail,EmailConfirmed,InvitationTime,ConfirmationTime FROM tblLinkedEMailAddress WHERE PrimaryEmail= @PrimaryEmail ORDER BY InvitationTime DESC";
            SqlDataSourceForManageUsers.SelectCommand = strSQL;
            // Cleared before adding, so repeated data selects do not stack a second @PrimaryEmail
            // parameter.
            SqlDataSourceForManageUsers.SelectParameters.Clear();
            SqlDataSourceForManageUsers.SelectParameters.Add("@PrimaryEmail", hfPrimaryEmail.Value);
            SqlDataSourceForManageUsers.ConnectionString = ASConfiguration.ConnectionString;
            // The connection string and MySQL provider are set here on each select rather than
            // taken from page markup.
            SqlDataSourceForManageUsers.ProviderName = "MySql.Data.MySqlClient";

            ASPxGridView Grid = (ASPxGridView)sender;
        }
        catch (Exception eae) { log.Error("Error occured in dxManageUsers_BeforePerformDataSelect : " + eae); }

    }

    /// <summary>
    /// Deletes the linked address through the service and then cancels the grid's own delete, so
    /// the SqlDataSource never runs a delete command.
    /// </summary>
    protected void dxManageUsers_RowDeleting(object sender, DevExpress.Web.Data.ASPxDataDeletingEventArgs e)
    {
        log.Info(" Manage Linked Emails dxManageUsers_RowDeleting Called");
        // This conversion sits outside the try, so a key that cannot be converted throws before
        // the service call and before the cancel below.
        int idLinkedEMailAddress = Convert.ToInt32(e.Keys["idLinkedEMailAddress"]);
        try
        {
            // Only the id is set on the entity passed to the delete call.
            LinkedEMailAddress l = new LinkedEMailAddress();
            l.idLinkedEMailAddress = idLinkedEMailAddress;
            // delete from database
            LinkedEMailAddressService.delete(ASConfiguration.ConnectionString, l);
        }
        catch (Exception ex)
        {
            // After a failed delete is logged, the code still goes on to cancel the grid delete
            // and edit mode, so the row stays visible with no error shown.
            log.Error("Error occured in dxManageUsers_RowDeleting : " + ex);
        }
        // cancel actual delete operation
        e.Cancel = true;
        // cancel edit
        dxManageUsers.CancelEdit();

        
    }

    /// <summary>
    /// Rendered when the checkbox in the email confirmed column is initialized. 
    /// </summary>
    protected void OnEmailConfirmedInit(Object sender, EventArgs e)
    {
        try
        {
            ASPxCheckBox checkbox = sender as ASPxCheckBox;
            GridViewDataItemTemplateContainer container = checkbox.NamingContainer as GridViewDataItemTemplateContainer;
            // Convert.ToBoolean throws on a database null. That exception is logged and the
            // checkbox keeps its default state.
            bool value = Convert.ToBoolean(container.Grid.GetRowValues(container.VisibleIndex, new string[] { container.Column.FieldName }));
            checkbox.Enabled = false;
            if (value)
            {
                checkbox.Checked = true;
            }
            else
            {
                checkbox.Checked = false;
            }
        }
        catch (Exception exp)
        {
            log.Error("OnEmailConfirmedInit Caused Exception: " + exp);
        }
    }

    /// <summary>
    /// Method to handle custom column display values
    /// </summary>
    protected void dxManageUsers_CustomColumnDisplayText(object sender, ASPxGridViewColumnDisplayTextEventArgs e)
    {
        try
        {
            log.Info(" Manage Linked Emails dxManageUsers_CustomColumnDisplayText Called");
            // Only the two timestamp columns are reformatted; other columns keep their default
            // text.
            if (e.Column.FieldName == "InvitationTime" || e.Column.FieldName == "ConfirmationTime")
            {
                // A null, empty or DateTime.MinValue timestamp shows as blank, as for an
                // invitation that has not been confirmed yet.
                if (!string.IsNullOrEmpty(Convert.ToString(e.Value)) && Convert.ToDateTime(e.Value)!=DateTime.MinValue)
                {
                    // Converts the stored time to the session user's time zone for display.
                    e.DisplayText = UserTimeZoneHelper.GetUserTime(Session, Convert.ToDateTime(e.Value));
                } else
                {
                    e.DisplayText = string.Empty;
                }
            }
        }
        catch (Exception ioe) { log.Error("Error occured in dxManageUsers_CustomColumnDisplayText : " + ioe); }

    }

    #endregion
}
