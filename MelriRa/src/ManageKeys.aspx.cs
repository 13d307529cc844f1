/*
 * Shows, in a read-only grid, the activation keys tied to one email address taken from the
 * request. Page_Load checks the session's frontend object for the "mcpusers" function and
 * redirects to the start page if the check fails. On the first load it stores the email in a
 * hidden field, then runs FillLabels and FillGrid. FillGrid's DataBind raises
 * dxManageKeys_BeforePerformDataSelect, which loads the key records for that email. Per-row
 * handlers then swap project ids for descriptions, build edit links and show the lock flag as a
 * disabled checkbox. Each method logs and swallows its own exceptions, so a failure leaves the
 * page partly filled rather than raising an error.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using MelriRa;
using SelvaLix;
using SelvaLix.Impl;
using DevExpress.Web;
using SelvaLix.Domain.Services;
using SelvaLix.Domain.Aggregates;
using SelvaLix.service;
using System.Reflection;
using SelvaLix.Domain.Entities;

/// <summary>
/// Page to manage keys for particular user.
/// </summary>
public partial class ManageKeys : ActivationServerPage
{
    #region Private Member Variables

    // Member variable for Frontend class 
    private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Set from session at the start of each request in Page_Load; the other methods read its
    /// Language and logged-in user, so they depend on Page_Load having run first.
    /// </summary>
    private LPWebFrontend lpwebfrontend; 
	#endregion
    protected string StatusMessage { get; private set; }
    #region Page Handlers

    /// <summary>
    /// Page Load Handler
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // If the session holds no entry, the cast gives null and that null is passed to
        // IsUserValid.
        lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];
        bool _userFunctionValid = IsUserValid(lpwebfrontend, "mcpusers");
        if (_userFunctionValid)
        {
            // Labels, captions and paging are set up only on the first request; later grid
            // callbacks still reach the data-select handler, which reads the email from the hidden
            // field.
            if (!(IsPostBack))
            {                
                // The data-select handler reads the email from this hidden field, not from the
                // request, so it stays available on postbacks and grid callbacks.
                hfPrimaryEmail.Value = Request.Params["MKWebRF_idUser"].ToString();
                FillLabels();
                FillGrid();
            }
        }
        else
        {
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
            // The email comes from the request and is HTML-encoded before it is shown in the
            // label.
            lblInformation.Text = System.Web.HttpUtility.HtmlEncode(hfPrimaryEmail.Value) + " - " + LanguageCollection.getTextForID(lpwebfrontend.Language, 4125);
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
            log.Info(" Manage Keys FillGrid Called");
            // DataBind raises BeforePerformDataSelect, which supplies the data source, so
            // VisibleRowCount below reflects the loaded keys.
            this.dxManageKeys.DataBind();

            lpwebfrontend.SetGridTheme(dxManageKeys);
            dxManageKeys.Columns["Entrykey"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 279);
            dxManageKeys.Columns["Projectname"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 2123);
            dxManageKeys.Columns["MaxTries"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 2129);
            dxManageKeys.Columns["Tries"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 2128);
            dxManageKeys.Columns["IsLocked"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 2134);

            // A stored row count of zero or less falls back to 25 rows per page.
            if (lpwebfrontend.userloggedin.User.GridRowCount > 0)
            {
                dxManageKeys.SettingsPager.PageSize = Convert.ToInt32(lpwebfrontend.userloggedin.User.GridRowCount);
            }
            else
            {
                dxManageKeys.SettingsPager.PageSize = 25;
            }

            // With fewer than 10 rows, the search panel and filter row are hidden, and the pager
            // is hidden too when one page holds every row. For example, 7 rows and a page size of
            // 25 hide the pager, while 8 rows and a page size of 5 keep it. With 12 rows all the
            // tools are shown.
            if (dxManageKeys.VisibleRowCount < 10)
            {
                dxManageKeys.SettingsSearchPanel.Visible = false;
                dxManageKeys.Settings.ShowGroupPanel = false;
                if (dxManageKeys.SettingsPager.PageSize >= dxManageKeys.VisibleRowCount)
                {
                    dxManageKeys.SettingsPager.Visible = false;
                }
                dxManageKeys.Settings.ShowFilterRow = false;
            }
            else
            {
                dxManageKeys.SettingsSearchPanel.Visible = true;
                dxManageKeys.Settings.ShowGroupPanel = false;
                dxManageKeys.SettingsPager.Visible = true;
                dxManageKeys.Settings.ShowFilterRow = true;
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
    protected void dxManageKeys_BeforePerformDataSelect(object sender, EventArgs e)
    {
        try {
            // Looks up the activation records for the stored email, with an empty second argument,
            // and binds the grid straight to the returned aggregate.
            ASActivationAggregate aasactivationaggr = ASActivationService.getForCPEMail(ASConfiguration.ConnectionString, hfPrimaryEmail.Value, "");
            dxManageKeys.DataSource = aasactivationaggr;
            ASPxGridView Grid = (ASPxGridView)sender;
        }
        catch (Exception eae) { log.Error("Error occured in dxManageKeys_BeforePerformDataSelect : " + eae); }

    }

    /// <summary>
    /// Method to handle custom column display values
    /// </summary>
    protected void dxManageKeys_CustomColumnDisplayText(object sender, ASPxGridViewColumnDisplayTextEventArgs e)
    {
        try
        {
            if (e.Column.FieldName == "Keytype")
            {
            }
            else if (e.Column.FieldName == "Projectname")
            {
                // The project column holds an id or a description, and the cell shows the matching
                // project's description. Any exception here is logged and the cell keeps its
                // default text.
                e.DisplayText = ASConfiguration.Projects.getProjectByIdOrDesc(e.Value.ToString()).ProjectDescription;
            }
        }
        catch (Exception ioe) { log.Error("Error occured in dxManageKeys_CustomColumnDisplayText : " + ioe); }

    }

    /// <summary>
    /// Rendered when the anchor in the customtemplate column does post-back 
    /// </summary>
    protected void OnBasicKeyListLinkInit(Object sender, EventArgs e)
    {
        try
        {
            // Runs once for each row's template anchor; the anchor's naming container gives the
            // row's grid and visible index.
            HtmlAnchor link = sender as HtmlAnchor;
            GridViewDataItemTemplateContainer container = link.NamingContainer as GridViewDataItemTemplateContainer;
            link.InnerText = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, new string[] { "Entrykey" }));
            string id = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, new string[] { "idWASActivation" }));
            // Builds an EditKey link with the row id and the zero-based page index, so row 42
            // shown on the third page links to ...MKWebRF_idWASActivation=42&PI=2.
            link.Attributes["href"] = "~/EditKey.aspx?MKWebRF_idWASActivation=" + id+"&PI="+container.Grid.PageIndex;
        }
        catch (Exception exp)
        {
            log.Error("OnKeyListLinkInit Caused Exception: " + exp);
        }
    }

    /// <summary>
    /// Init handler for the IsLocked template checkbox; it shows the row's lock flag without
    /// letting the user change it.
    /// </summary>
    protected void OnIsLockedColumnInit(Object sender, EventArgs e)
    {
        try
        {
            ASPxCheckBox checkbox = sender as ASPxCheckBox;
            GridViewDataItemTemplateContainer container = checkbox.NamingContainer as GridViewDataItemTemplateContainer;
            string value = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, new string[] { container.Column.FieldName }));
            // "1" and "true" in any case count as locked. "0", "False" or a null value, which
            // becomes an empty string, leave the box unchecked.
            value = value.ToLower() == "1" ? "true" : value;
            bool boolValue = value.ToLower() == "true" ? true : false;
            // Disabled so the checkbox only displays the flag.
            checkbox.Enabled = false;
            if (boolValue)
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
            log.Error("OnIsLockedColumnInit Caused Exception: " + exp);
        }
    }
    #endregion
}
