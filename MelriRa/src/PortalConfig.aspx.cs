/*
 * Serves an admin-only settings page for a customer portal, split into four tabs: application-wide
 * portal settings stored in tblCPConfig, per-project portal flags stored in tblProject, download
 * links per project, and per-language portal texts that can be overridden. Page_Load takes the
 * frontend object from Session, turns away users who fail the admin check, and on first load fills
 * either the application settings or, when Session["SelectedProduct"] is set, the download links
 * tab. Later tab clicks fill only the chosen tab. Each grid gets its rows in a
 * BeforePerformDataSelect handler and is bound and styled by a Fill method; its RowUpdating,
 * RowInserting or RowDeleting handler saves through the domain services and then cancels the
 * grid's own update. Save and restart requests arrive as a string set by the master page and are
 * handled during a postback.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using SelvaLix.Impl;
using SelvaLix.service;
using DevExpress.Data;
using DevExpress.Web;
using DevExpress.XtraGrid;
using Gravatar.NET;
using MelriRa;
using MelriRa.helper;

public partial class PortalConfig : ActivationServerPage
{
    /// <summary>
    /// Session-held frontend for the current user, assigned from Session at the start of Page_Load
    /// on each request; it supplies the language for every text lookup, the themes for grids and
    /// tabs, and the user's grid row count and date format.
    /// </summary>
    private LPWebFrontend lpwebfrontend;
    /// <summary>
    /// One logger shared by all instances of the page, named after the declaring type.
    /// </summary>
    private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Typed access to the master page: Page_Load sets its theme here and reads and clears its
    /// pending button action.
    /// </summary>
    new public ASMaster Master
    {
        get { return (ASMaster)base.Master; }
    }

    /// <summary>
    ///  Fills the labels of the controls on the web page depending on the language of the logged in user.
    /// </summary>
    private void FillLabels()
    {
        // Each text below is looked up by numeric text id in the session user's language, so a
        // changed id changes the text in every language at once.
        log.Debug("PortalConfig.FillLabels called");

        lblInformation.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4146);
        lblAppConfigCp.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4147);
        lblDLSelectProject.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 653);
        lblDLInfo.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4139);

        lblSaveAppConfig.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 72);
        chkAllowAddKeys.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4149);
        chkEnableCustomerPortal.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 6030);
        chkAllowLinkedEmails.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4150);
        lblLogoEmail.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 6035);
        // The avatar link is built from the user's language; FillAppConfigInfo sets the same link
        // again whenever the settings are refilled.
        hlChangeAvatar.NavigateUrl = LPWebFrontend.ChangeGravatarLink(lpwebfrontend.Language);
        lblLogoSize.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 6036);
        lblUpdateLogoInfo.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 6037);
        logoImage.ToolTip = LanguageCollection.getTextForID(lpwebfrontend.Language, 6038);
        lblOnlineHelp.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4174);
        lblOpenTicket.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4152);
        lblContactUs.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4151);
        lblLanguages.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 206);
        lblLanguageInfo.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4157);
        lblPortalUrl.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4163);
        hlPortalUrl.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 6034);
        hlPortalUrlLogin.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 6033);
        hlPortalSignUpUrl.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 6032);
        
        lblRestart.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4167);
        lblRestart.ToolTip = LanguageCollection.getTextForID(lpwebfrontend.Language, 4168);
        lblPwdExpiryPeriod.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 3168);

        //Tabs
        portalConfigTabs.TabPages[0].Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4143);
        // Captions are set by position, so indexes 0 to 3 must follow the tab page order in the
        // markup; Page_Load also relies on index 2 being the download links tab.
        portalConfigTabs.TabPages[1].Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4142);
        portalConfigTabs.TabPages[2].Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4144);
        portalConfigTabs.TabPages[3].Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4145);

        // The theme is applied after the captions are set.
        if (lpwebfrontend != null) lpwebfrontend.SetTabControlTheme(portalConfigTabs);
    }

    protected void portalConfigTabs_TabClick(object source, TabControlCancelEventArgs e)
    {
        try
        {
            // Messages left by an earlier save or restart are cleared so that they do not show on
            // the newly chosen tab.
            lblError.Text = string.Empty;
            lblInfo.Text = string.Empty;

            // Each string here must equal the Name of a tab page in the markup; a name that
            // matches none of them loads nothing.
            if (e.Tab.Name == "DownloadLinks")
            {
                // The project list is filled before the grid because the grid's data select reads
                // the selected project from ddlDLProjects.
                FillDLProjectCombo();
                FillGrid();
            }
            else if (e.Tab.Name == "ApplicationLevelConfigurations")
            {
                FillAppConfigInfo();
            }
            else if (e.Tab.Name == "ProjectLevelConfigurations")
            {
                FillProductConfigurationGrid();
            }
            else if (e.Tab.Name == "PortalTextConfigurations")
            {
                // The language list is filled before the text grid because the grid's data select
                // reads ddlLanguages.SelectedValue.
                FillLanguageCombo();
                FillLanguageTextGrid();
            }
        }
        catch (Exception ex)
        {
            log.Error("Dashboard.dashboardTabs_TabClick causes an exception: ", ex);
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // Starts as true but is replaced by the admin check before it is used.
            bool isUserValid = true;

            // The field is read again from Session on every request, because page instances are
            // not kept between requests.
            lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];

            lblError.Visible = false;

            // The check is made against "admin"; a user who fails it is redirected to the start
            // page below and sees none of the settings.
            isUserValid = IsUserValid(lpwebfrontend, "admin");
            log.Info("PortalConfig.aspx");

            if (isUserValid)
            {
                // The portal theme is set on every valid request, whether or not it is a postback.
                Master.Theme = (int)ASMaster.Themes.PORTAL;

                if (!IsPostBack)
                {
                    // With callbacks and auto postback turned on, a click on a tab reaches
                    // portalConfigTabs_TabClick on the server, which then loads that tab.
                    portalConfigTabs.EnableCallBacks = true;
                    portalConfigTabs.AutoPostBack = true;
                    // A product remembered in the session (set after a download link is added or
                    // deleted) reopens the download links tab with that product selected instead
                    // of the application settings.
                    if (Session["SelectedProduct"] != null)
                    {
                        // Index 2 is the download-links tab page; it must stay in step with the
                        // tab order in the markup.
                        portalConfigTabs.ActiveTabIndex = 2;
                        FillDLProjectCombo();
                        FillGrid();
                    }
                    else
                    {
                        FillAppConfigInfo();
                    }
                    // Labels are filled only on first load; on postbacks their texts come back
                    // through view state.
                    FillLabels();
                }
                else
                {
                    ((ASPxTabControlBase)portalConfigTabs).AutoPostBack = true;
                    ((ASPxTabControlBase)portalConfigTabs).EnableHotTrack = true;
                    ((ASPxTabControlBase)portalConfigTabs).TabAlign = TabAlign.Left;
                    ((ASPxTabControlBase)portalConfigTabs).TabPosition = TabPosition.Top;
                    // A tab page is activated on click, so each switch goes through the server
                    // handler that fills the tab.
                    portalConfigTabs.ActivateTabPageAction = ActivateTabPageAction.Click;

                    // Button actions from the master page arrive as a string on postback; the
                    // string is cleared afterwards so the action does not repeat on the next
                    // postback.
                    switch (Master.BtnAction)
                    {
                        // "save" is accepted but does nothing on this page. Only the application
                        // settings save and the portal restart are handled.
                        case "save":
                            break;
                        case "saveappconfig":
                            lbSaveAppConfig_Click(sender, e);
                            break;
                        case "restart":
                            lbRestart_Click(sender, e);
                            break;
                         default:
                            break;
                    }

                    this.Master.BtnAction = string.Empty;
                }
            }
            else
            {
                log.Debug("Access Denied!");
                // Denied users are sent to Start with access=denied, as on the other pages.
                Response.Redirect("Start.aspx?access=denied");
            }
        }
        catch (Exception ex)
        {
            log.Error("PortalConfig.Page_Load causes an exception: ", ex);
            // If the session holds no frontend, no localized error text can be shown.
            if (lpwebfrontend != null)
            {
                // The generic error text is shown in place of the page content that failed to
                // load.
                this.lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
                this.lblError.Visible = true;
            }
        }
    }

    private void ErrorMessage(string msg)
    {
        // Page_Load hides the error label at the start of every request, so a message set here
        // shows only for the request that set it.
        this.lblError.Text = msg;
        this.lblError.Visible = true;
    }

    protected void FillProductConfigurationGrid()
    {
        try
        {
            log.Info("FillProductConfigurationGrid Called");
            // DataBind raises dxProductConfigurations_BeforePerformDataSelect, which gives the
            // data source its SQL, connection string and provider before rows are read.
            this.dxProductConfigurations.DataBind();
            // Filtering and sorting use the shown text, so the name type column filters and sorts
            // by its localized label and not by the stored number 1 to 3.
            foreach (GridViewColumn column in dxProductConfigurations.Columns)
            {
                GridViewDataColumn dataColumn = column as GridViewDataColumn;
                if (dataColumn != null)
                {
                    dataColumn.Settings.FilterMode = ColumnFilterMode.DisplayText;
                    dataColumn.Settings.SortMode = ColumnSortMode.DisplayText;
                }
            }

            lpwebfrontend.SetGridTheme(dxProductConfigurations);
            // Columns are looked up by field name. A field renamed in the markup or the query
            // makes the lookup return null, and the exception skips the rest of this setup.
            dxProductConfigurations.Columns["Projectdesc"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 85);
            dxProductConfigurations.Columns["VisibleInCP"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 4140);
            dxProductConfigurations.Columns["DeactivateLicenceInCP"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 4141);
            dxProductConfigurations.Columns["ActivateLicenceInCP"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6027);
            dxProductConfigurations.Columns["ProductNameType"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 4156);
            dxProductConfigurations.Columns["UnlockKeyHelpLink"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 6028);
            // The last grid column carries no field name, so it is addressed by position; adding a
            // column after it would move this caption.
            dxProductConfigurations.Columns[dxProductConfigurations.Columns.Count - 1].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 4175);
                        
            // A row count of 0 or less means the user has no preference and 25 is used; for
            // example, a setting of 50 gives pages of 50 rows.
            if (lpwebfrontend.userloggedin.User.GridRowCount > 0)
            {
                dxProductConfigurations.SettingsPager.PageSize = Convert.ToInt32(lpwebfrontend.userloggedin.User.GridRowCount);
            }
            else
            {
                dxProductConfigurations.SettingsPager.PageSize = 25;
            }

            // Under 10 rows the search panel, group panel and filter row are hidden. The pager is
            // also hidden when one page holds every row, e.g. page size 25 with 7 rows.
            if (dxProductConfigurations.VisibleRowCount < 10)
            {
                dxProductConfigurations.SettingsSearchPanel.Visible = false;
                dxProductConfigurations.Settings.ShowGroupPanel = false;
                dxProductConfigurations.Settings.ShowFilterRow = false;

                if (dxProductConfigurations.SettingsPager.PageSize >= dxProductConfigurations.VisibleRowCount)
                {
                    dxProductConfigurations.SettingsPager.Visible = false;
                }
            }
            else
            {
                dxProductConfigurations.SettingsSearchPanel.Visible = true;
                dxProductConfigurations.Settings.ShowGroupPanel = true;
                dxProductConfigurations.SettingsPager.Visible = true;
                dxProductConfigurations.Settings.ShowFilterRow = true;
            }

            //Buttons
            dxProductConfigurations.SettingsCommandButton.EditButton.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 271);
            // Command button captions are localized on each fill, and Update and Cancel are
            // rendered as buttons rather than links.
            dxProductConfigurations.SettingsCommandButton.CancelButton.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 34);
            dxProductConfigurations.SettingsCommandButton.UpdateButton.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 72);
            dxProductConfigurations.SettingsCommandButton.UpdateButton.RenderMode = GridCommandButtonRenderMode.Button;
            dxProductConfigurations.SettingsCommandButton.CancelButton.RenderMode = GridCommandButtonRenderMode.Button;
        }
        catch (Exception ex)
        {
            log.Error("Error occured in FillProductConfigurationGrid : " + ex);
        }
    }

    protected void dxProductConfigurations_BeforePerformDataSelect(object sender, EventArgs e)
    {
        try
        {
            // A missing description falls back to the project name, and a missing name type
            // defaults to 1 (project name only). Rows are sorted by the resulting description.
            string strSelectCommand = "SELECT p.idProject,p.Projectname,ifnull(p.Projectdesc,p.Projectname) as Projectdesc,p.VisibleInCP,p.DeactivateLicenceInCP,p.ActivateLicenceInCP,ifnull(p.ProductNameType,1) as ProductNameType,p.UnlockKeyHelpLink " +
                                      " FROM tblProject p " +
                                      " order by Projectdesc ";
            
            // The data source is configured again before each select, so it always uses the
            // configured connection string with the MySQL provider.
            this.DataSouceForProductConfigurations.SelectCommand = strSelectCommand;
            this.DataSouceForProductConfigurations.ConnectionString = SelvaLix.service.ASConfiguration.ConnectionString;
            this.DataSouceForProductConfigurations.ProviderName = "MySql.Data.MySqlClient";
        }
        catch (Exception ex)
        {
            log.Error("Error occured in dxProductConfigurations_BeforePerformDataSelect : " + ex);
        }
    }

    protected void dxProductConfigurations_RowUpdating(object sender, DevExpress.Web.Data.ASPxDataUpdatingEventArgs e)
    {
        try
        {
            // Template checkboxes and combo boxes do not feed NewValues on their own, so their
            // states are copied in before they are read.
            UpdateNewValues(e.NewValues);
            
            // UpdateNewValues stored the checkbox states as "True" or "False" text, which
            // Convert.ToBoolean parses back; for example, a ticked box gives "True" and then true.
            bool visibleInCP = Convert.ToBoolean(e.NewValues["VisibleInCP"]);
            bool deactivateLicenceInCP = Convert.ToBoolean(e.NewValues["DeactivateLicenceInCP"]);
            bool activateLicenceInCP = Convert.ToBoolean(e.NewValues["ActivateLicenceInCP"]);
            // The name type is the value of the selected combo item, which
            // OnProductNameTypeColumnEditInit limits to 1, 2 or 3.
            int productNameType = Convert.ToInt32(e.NewValues["ProductNameType"]);
            string unlockKeyHelpLink = Convert.ToString(e.NewValues["UnlockKeyHelpLink"]);

            // The row key idProject chooses which project is loaded and saved; every other value
            // comes from the edit form.
            int idProject = Convert.ToInt32(e.Keys["idProject"]);
            ASProjectAggregate projectList = ASProjectService.getByProjectId(SelvaLix.service.ASConfiguration.ConnectionString, idProject);
            // The aggregate can in theory hold several projects for one id; each one gets the same
            // settings.
            if (projectList.Count > 0)
            {
                foreach (ASProject project in projectList)
                {
                    project.VisibleInCP = visibleInCP;
                    project.DeactivateLicenceInCP = deactivateLicenceInCP;
                    project.ActivateLicenceInCP = activateLicenceInCP;
                    project.ProductNameType = Convert.ToInt32(productNameType);
                    project.UnlockKeyHelpLink = unlockKeyHelpLink;
                    ASProjectService.save(SelvaLix.service.ASConfiguration.ConnectionString, project);
                }
            }
            // Cancel stops the grid from running its own update through the data source, since the
            // save has already been done by the service above.
            e.Cancel = true;
            // Closing the edit form returns the grid to view mode once the service has saved the
            // project.
            dxProductConfigurations.CancelEdit();
        }
        catch (Exception ex)
        {
            // An exception skips the Cancel and CancelEdit calls above and is only logged here.
            log.Error("Error occured in dxProductConfigurations_RowUpdating : " + ex);
        }
    }

    protected void UpdateNewValues(OrderedDictionary newValues)
    {
        // Each edit-form template control is found by its ID in the cell of its column, so these
        // IDs must match the ones in the column templates.
        GridViewDataColumn dataColumn = (GridViewDataColumn)dxProductConfigurations.Columns["VisibleInCP"];
        ASPxCheckBox cbVisibleInCP = (ASPxCheckBox)this.dxProductConfigurations.FindEditRowCellTemplateControl(dataColumn, "CBVisibleInCP");
        // The state is stored as text, "True" or "False", and dxProductConfigurations_RowUpdating
        // converts it back to bool.
        newValues["VisibleInCP"] = cbVisibleInCP.Checked.ToString();

        dataColumn = (GridViewDataColumn)dxProductConfigurations.Columns["DeactivateLicenceInCP"];
        cbVisibleInCP = (ASPxCheckBox)this.dxProductConfigurations.FindEditRowCellTemplateControl(dataColumn, "CBDeactivateLicenceInCP");
        newValues["DeactivateLicenceInCP"] = cbVisibleInCP.Checked.ToString();

        dataColumn = (GridViewDataColumn)dxProductConfigurations.Columns["ActivateLicenceInCP"];
        cbVisibleInCP = (ASPxCheckBox)this.dxProductConfigurations.FindEditRowCellTemplateControl(dataColumn, "CBActivateLicenceInCP");
        newValues["ActivateLicenceInCP"] = cbVisibleInCP.Checked.ToString();

        dataColumn = (GridViewDataColumn)dxProductConfigurations.Columns["ProductNameType"];
        ASPxComboBox cbProdNameType = (ASPxComboBox)this.dxProductConfigurations.FindEditRowCellTemplateControl(dataColumn, "CBProductNameType");
        // This throws if no name type is selected in the combo box. The exception is caught and
        // logged by the caller.
        newValues["ProductNameType"] = cbProdNameType.SelectedItem.Value;
    }

    protected void dxProductConfigurations_StartRowEditing(object sender, DevExpress.Web.Data.ASPxStartRowEditingEventArgs e)
    {
        ASPxGridView gridView = (ASPxGridView)sender;
        // The popup edit form gets its localized title before it is shown.
        gridView.SettingsText.PopupEditFormCaption = LanguageCollection.getTextForID(lpwebfrontend.Language, 4142);
    }

    protected void dxProductConfigurations_CustomColumnDisplayText(object sender, ASPxGridViewColumnDisplayTextEventArgs e)
    {
        try
        {
            // Only the name type column is changed: the stored number becomes its localized label
            // through ProductNameTypeCombo. An error, such as a value outside 1 to 3, is swallowed
            // and the cell keeps its default text.
            if (e.Column.FieldName == "ProductNameType")
            {
                e.DisplayText = ProductNameTypeCombo(Convert.ToInt32(e.Value));
            }
            
        }
        catch (Exception)
        {
        }
    }

    protected void ProdNameLabelInit(object sender, EventArgs e)
    {
        try
        {
            // Builds the name shown in the product column of a row from the row's description and
            // name type.
            ASPxLabel lblForName = sender as ASPxLabel;
            var gridViewDataItemTemplateContainer = ((ASPxLabel)sender).NamingContainer as GridViewDataItemTemplateContainer;
            // With a single field name, GetRowValues returns just that value, which is then turned
            // into text.
            var dbColumnVars1 = gridViewDataItemTemplateContainer.Grid.GetRowValues(gridViewDataItemTemplateContainer.VisibleIndex, new string[] { "Projectdesc" });
            string productName = dbColumnVars1.ToString();

            var dbColumnVars2 = gridViewDataItemTemplateContainer.Grid.GetRowValues(gridViewDataItemTemplateContainer.VisibleIndex, new string[] { "ProductNameType" });
            int prodNameType = Convert.ToInt32(dbColumnVars2);
            // The project is looked up by its description. When no project or no module name is
            // found, moduleName stays empty, and every name type then shows the project name.
            SelvaLix.service.WebProject project = ASConfiguration.Projects.getProjectByIdOrDesc(productName);
            string moduleName = string.Empty;
            if (project != null)
            {
                // Only the module of the first main project XML entry is used.
                moduleName = project.MainProjectXML != null ? project.MainProjectXML[0].ModuleName : string.Empty;
            }

            // 1 shows the project name, 2 the project name with the module in brackets, 3 the
            // module only. Types 2 and 3 fall back to the project name when there is no module
            // name.
            switch (Convert.ToInt32(prodNameType))
            {
                case 1://Project Name
                    lblForName.Text = productName;
                    break;
                case 2://Project Name + ( Modul Name )
                    if (!string.IsNullOrEmpty(moduleName))
                        lblForName.Text = productName + " ( " + moduleName + " ) ";
                    else
                        lblForName.Text = productName;
                    break;
                case 3:
                    if (!string.IsNullOrEmpty(moduleName))
                        lblForName.Text = moduleName;
                    else
                        lblForName.Text = productName;
                    break;
                // Any other type, such as 0 or 4, shows the project name, the same as type 1.
                default:
                    lblForName.Text = productName;
                    break;
            }

        }
        catch (Exception ex)
        {
            log.Error("OnAbusiveUsageInit caused exception: " + ex);
        }
    }

    private string ProductNameTypeCombo(int prodNameType)
    {
        string prodNameTypeText = string.Empty;
        // The dictionary is rebuilt on each call, so every cell lookup fetches the three texts in
        // the current user's language.
        Dictionary<int, string> prodNameList = new Dictionary<int, string>();
        prodNameList.Add(1, LanguageCollection.getTextForID(lpwebfrontend.Language, 4153));//Project Name
        prodNameList.Add(2, LanguageCollection.getTextForID(lpwebfrontend.Language, 4154));//Project Name + ( Modul Name )
        prodNameList.Add(3, LanguageCollection.getTextForID(lpwebfrontend.Language, 4155));//Modul Name

        // A value outside 1 to 3 throws KeyNotFoundException; the caller swallows it and keeps the
        // default display text.
        prodNameTypeText = prodNameList[prodNameType];
        return prodNameTypeText;
    }

    protected void OnProductNameTypeColumnEditInit(object sender, EventArgs e)
    {
        try
        {
            // Fills the edit-form combo with the three name types, values 1 to 3, and preselects
            // the row's current type; UpdateNewValues later reads SelectedItem.Value back from it.
            ASPxComboBox cbProdNameType = sender as ASPxComboBox;
            var gridViewDataItemTemplateContainer = ((ASPxComboBox)sender).NamingContainer as GridViewDataItemTemplateContainer;
            // Column.FieldName is the column that owns this template, so this reads the row's
            // stored ProductNameType.
            var dbColumnVars1 = gridViewDataItemTemplateContainer.Grid.GetRowValues(gridViewDataItemTemplateContainer.VisibleIndex, new string[] { gridViewDataItemTemplateContainer.Column.FieldName });
            int prodNameType = Convert.ToInt32(dbColumnVars1);

                cbProdNameType.Items.Add(LanguageCollection.getTextForID(lpwebfrontend.Language, 4153), 1);//Project Name
                cbProdNameType.Items.Add(LanguageCollection.getTextForID(lpwebfrontend.Language, 4154), 2);//Project Name + ( Modul Name )
                cbProdNameType.Items.Add(LanguageCollection.getTextForID(lpwebfrontend.Language, 4155), 3);//Modul Name

            // The item whose value matches the stored type is preselected. With no match, nothing
            // is selected and the later update fails on SelectedItem.
            foreach (ListEditItem item in cbProdNameType.Items)
            {
                // For example, a stored type of 3 selects the third item and its value 3 is saved
                // again if left unchanged.
                if (Convert.ToInt32(item.Value) == prodNameType) item.Selected = true;
            }
        }
        catch (Exception)
        {
        }
    }

    protected void OnUnlockKeyHelpLinkInit(object sender, EventArgs e)
    {
        try
        {
            ASPxCheckBox cbLock = sender as ASPxCheckBox;
            var gridViewDataItemTemplateContainer = ((ASPxCheckBox)sender).NamingContainer as GridViewDataItemTemplateContainer;
            var dbColumnVars1 = gridViewDataItemTemplateContainer.Grid.GetRowValues(gridViewDataItemTemplateContainer.VisibleIndex, new string[] { gridViewDataItemTemplateContainer.Column.FieldName });
            // Convert.ToString turns a null or DBNull link into an empty string, so rows without a
            // help link show an unticked box.
            string linkValue = Convert.ToString(dbColumnVars1);
            // In view mode the box is read-only and only shows whether a help link is set.
            cbLock.Enabled = false;
            if (!string.IsNullOrEmpty(linkValue))
            {
                cbLock.Checked = true;
            }
            else
            {
                cbLock.Checked = false;
            }
        }
        catch (Exception ex)
        {
            log.Error("OnUnlockKeyHelpLinkInit Caused Exception: " + ex);
        }
    }

    private void FillAppConfigInfo()
    {
        string customerPortalUrl = "https://cp-hosting.example/";
        // The CustomerPortalUrl app setting takes precedence; a fixed base URL is used only when
        // the setting is missing or empty.
        customerPortalUrl = string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["CustomerPortalUrl"]) ? customerPortalUrl : System.Configuration.ConfigurationManager.AppSettings["CustomerPortalUrl"];

        // Outside hosting the id is the empty string, which is not equal to "00000000", so that
        // case also takes the first branch and builds URLs as base URL + "/Default.aspx" etc.
        string hcid = ASConfiguration.IsHosting ? ASConfiguration.HostingData.HostingId : string.Empty;
        // Only the hosting id "00000000" switches to the fixed community links and hides the
        // password expiry setting.
        if (hcid != "00000000")
        {
            // The hosting id is placed between the base URL and the page name; for example,
            // hosting id 12345678 gives the base URL followed by 12345678/Default.aspx,
            // 12345678/Login.aspx, and 12345678/Login.aspx?signup=true for sign-up.
            this.hlPortalUrl.NavigateUrl = customerPortalUrl + hcid + "/Default.aspx";
            this.hlPortalUrlLogin.NavigateUrl = customerPortalUrl + hcid + "/Login.aspx";
            this.hlPortalSignUpUrl.NavigateUrl = customerPortalUrl + hcid + "/Login.aspx?signup=true";
            lblPwdExpiryPeriod.Visible = true;
            ddlPwdExpiryPeriod.Visible = true;
        }
        else
        {
            this.hlPortalUrl.NavigateUrl = "https://vendor-community.example/customerportal/s/";
            this.hlPortalUrlLogin.NavigateUrl = "https://vendor-community.example/customerportal/s/login/";
            this.hlPortalSignUpUrl.NavigateUrl = "https://vendor-community.example/customerportal/SelfReg";
            lblPwdExpiryPeriod.Visible = false;
            ddlPwdExpiryPeriod.Visible = false;
        }

        // The avatar link is set again here, so it is present whichever path filled the page.
        hlChangeAvatar.NavigateUrl = LPWebFrontend.ChangeGravatarLink(lpwebfrontend.Language);

        ddlPwdExpiryPeriod.Items.Clear();
        try
        {
            ddlPwdExpiryPeriod.Items.Add(new ListItem("30", "30"));
            ddlPwdExpiryPeriod.Items.Add(new ListItem("45", "45"));
            ddlPwdExpiryPeriod.Items.Add(new ListItem("60", "60"));
            ddlPwdExpiryPeriod.Items.Add(new ListItem("90", "90"));
            // The "never" entry carries the value 0, which is stored as the expiry period. The
            // list is cleared first because this method runs again after every save.
            ddlPwdExpiryPeriod.Items.Add(new ListItem("never", "0"));
        }
        catch (Exception ex)
        {
            log.Error("Error while filling password expiry period list:", ex);
        }

        // Logo sizes run from 100 to 300 pixels in steps of 50. The list is cleared first for the
        // same reason as the expiry list, because this method runs again after each save.
        ddlLogoSize.Items.Clear();
        try
        {
            ddlLogoSize.Items.Add(new ListItem("100", "100"));
            ddlLogoSize.Items.Add(new ListItem("150", "150"));
            ddlLogoSize.Items.Add(new ListItem("200", "200"));
            ddlLogoSize.Items.Add(new ListItem("250", "250"));
            ddlLogoSize.Items.Add(new ListItem("300", "300"));
        }
        catch (Exception ex)
        {
            log.Error("Error while filling password expiry period list:", ex);
        }

        // tblCPConfig is treated as a single-row table. If several rows exist, the controls end up
        // showing the last one.
        CPConfigAggregate cpConfigList = CPConfigService.getByQuery(SelvaLix.service.ASConfiguration.ConnectionString, "Select * from tblCPConfig");
        foreach (CPConfig cpConfig in cpConfigList)
        {
            this.chkAllowAddKeys.Checked = cpConfig.AllowAddKeysInCP;
            this.chkEnableCustomerPortal.Checked = cpConfig.EnableCP;
            this.chkAllowLinkedEmails.Checked = cpConfig.AllowLinkEMailFeature;
            this.tbContactUs.Text = cpConfig.ContactUs;
            this.tbOpenTicket.Text = cpConfig.OpenTicket;
            // The item whose value equals the stored size is selected. A size not in the list,
            // such as 0, leaves nothing selected, and the drop-down then reports its first item,
            // 100, which a later save would store.
            foreach (ListItem li in this.ddlLogoSize.Items)
            {
                if (Convert.ToInt32(li.Value) == cpConfig.LogoSizeInPixel)
                {
                    li.Selected = true;
                }
            }
            this.tbLogoEmail.Text = cpConfig.CustomerPortalLogoEmail;
            // A stored logo size of 0 falls back to 80 pixels for the preview only; the size list
            // offers 100 to 300 and so has no item for 80.
            var imgSize = cpConfig.LogoSizeInPixel == 0 ? "80" : cpConfig.LogoSizeInPixel.ToString();
            // The Gravatar address of the logo email gets d=mm for a default image and s for the
            // size; for example, a stored size of 150 gives ?d=mm&s=150. A null email is passed on
            // as an empty string.
            var imgUrl = GravatarService.GetGravatarUrlForAddress(cpConfig.CustomerPortalLogoEmail ?? string.Empty) + "?d=mm&s=" + imgSize;
            // The Gravatar URL is forced to https so the image does not load as mixed content on
            // an https page. An empty URL is left unchanged.
            imgUrl = string.IsNullOrEmpty(imgUrl) ? imgUrl : imgUrl.Replace("http://", "https://");
            logoImage.ImageUrl = imgUrl;

            this.tbOnlineHelp.Text = cpConfig.OnlineHelp;

            // Once linked emails are allowed and saved, the checkbox is disabled, so the feature
            // cannot be switched off again from this page.
            this.chkAllowLinkedEmails.Enabled = cpConfig.AllowLinkEMailFeature ? false : true;

            // A stored value of 0 selects "never". A value that is not in the list, such as 120,
            // leaves the first item, 30, reported as selected, which a later save would store.
            foreach (ListItem li in this.ddlPwdExpiryPeriod.Items)
            {
                if (Convert.ToInt32(li.Value) == cpConfig.PasswordExpiryPeriod)
                {
                    li.Selected = true;
                }
            }

        }
    }

    private bool CheckEmail()
    {
        log.Debug("MngUsr.CheckEmail called");
        // An empty logo email is allowed; a non-empty one must pass LPWebFrontend.IsEmail. On
        // failure, the localized error is shown and false is returned, so storeAppConfigInfo saves
        // nothing.
        if (string.IsNullOrEmpty(this.tbLogoEmail.Text) || LPWebFrontend.IsEmail(tbLogoEmail.Text))
        {
            return true;
        }
        lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "no.valid.email.address");
        lblError.Visible = true;
        return false;
    }

    private bool storeAppConfigInfo()
    {
        bool store = true;

        // This is an assignment inside the condition, not a comparison: store takes the result of
        // the email check. When the check fails, nothing is saved and false is returned.
        if (store = CheckEmail())
        {
            // Every existing row of tblCPConfig receives the same values from the form controls.
            CPConfigAggregate cpConfigList = CPConfigService.getByQuery(SelvaLix.service.ASConfiguration.ConnectionString, "Select * from tblCPConfig");
            if (cpConfigList.Count > 0)
            {
                foreach (CPConfig cpConfig in cpConfigList)
                {
                    cpConfig.AllowAddKeysInCP = this.chkAllowAddKeys.Checked;
                    cpConfig.EnableCP = this.chkEnableCustomerPortal.Checked;
                    cpConfig.AllowLinkEMailFeature = this.chkAllowLinkedEmails.Checked;
                    // SelectedItem gives the chosen size; a drop-down with no explicit selection
                    // reports its first item.
                    cpConfig.LogoSizeInPixel = Convert.ToInt32(this.ddlLogoSize.SelectedItem.Value);
                    cpConfig.CustomerPortalLogoEmail = this.tbLogoEmail.Text;
                    cpConfig.ContactUs = this.tbContactUs.Text;
                    cpConfig.OnlineHelp = this.tbOnlineHelp.Text;
                    cpConfig.OpenTicket = this.tbOpenTicket.Text;

                    cpConfig.PasswordExpiryPeriod = Convert.ToInt32(this.ddlPwdExpiryPeriod.SelectedItem.Value);

                    // With several config rows only the result of the last save is returned, so an
                    // earlier failure can be hidden.
                    store = CPConfigService.save(SelvaLix.service.ASConfiguration.ConnectionString, cpConfig);
                }
            }
            else
            {
                // When no config row exists yet, a new one is created.
                CPConfig cpConfig = new CPConfig();
                cpConfig.AllowAddKeysInCP = this.chkAllowAddKeys.Checked;
                cpConfig.EnableCP = this.chkEnableCustomerPortal.Checked;
                cpConfig.AllowLinkEMailFeature = this.chkAllowLinkedEmails.Checked;
                cpConfig.ContactUs = this.tbContactUs.Text;
                cpConfig.LogoSizeInPixel = Convert.ToInt32(this.ddlLogoSize.SelectedItem.Value);
                cpConfig.CustomerPortalLogoEmail = this.tbLogoEmail.Text;
                cpConfig.OnlineHelp = this.tbOnlineHelp.Text;
                cpConfig.OpenTicket = this.tbOpenTicket.Text;
                cpConfig.PasswordExpiryPeriod = Convert.ToInt32(this.ddlPwdExpiryPeriod.SelectedItem.Value);

                // The save result decides whether the caller shows the success text or the
                // save.failed error.
                store = CPConfigService.save(SelvaLix.service.ASConfiguration.ConnectionString, cpConfig);
            }
        }

        return store;
    }

    protected void lbSaveAppConfig_Click(object sender, EventArgs e)
    {
        // Page_Load calls this handler when the master page reports "saveappconfig".
        log.Debug("PortalAppConfig.Save called");
        if (this.storeAppConfigInfo())
        {
            // After a successful save the controls are refilled from the database, so they show
            // what was stored, including the linked-email box, which is now disabled if that
            // feature was turned on.
            FillAppConfigInfo();
            this.lblInfo.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 630);
        }
        else
        {
            this.ErrorMessage(LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "save.failed"));
        }
    }

    #region Download Links

    protected void dxDownloadLinks_BeforePerformDataSelect(object sender, EventArgs e)
    {
        try
        {
            // An unknown or unselected product maps to project id 0, which gives an empty list.
            int idxProject = ASConfiguration.Projects.getProjectByIdOrDesc(ddlDLProjects.SelectedItem.Value) != null ?
                             ASConfiguration.Projects.getProjectByIdOrDesc(ddlDLProjects.SelectedItem.Value).idProject : 0;

            // The grid gets the list directly as its DataSource, so this handler has to run before
            // each bind for the grid to show the currently selected product's links.
            ProjectDownloadAggregate projectDownloadList = ProjectDownloadService.getForProject(SelvaLix.service.ASConfiguration.ConnectionString, idxProject);
            dxDownloadLinks.DataSource = projectDownloadList;

            ASPxGridView gridView = (ASPxGridView)sender;
        }
        catch (Exception ex)
        {
            log.Error("Error occured in dxDownloadLinks_BeforePerformDataSelect : " + ex);
        }
    }

    protected void dxDownloadLinks_CustomColumnDisplayText(object sender, ASPxGridViewColumnDisplayTextEventArgs e)
    {
        try
        {
            if (e.Column.FieldName == "Created" || e.Column.FieldName == "Modified")
            {
                // A MinValue date means the date is unset and is shown blank. Other dates are
                // converted to the user's time zone.
                if (Convert.ToDateTime(e.Value) != DateTime.MinValue)
                {
                    // Dates other than the unset value are shown in the user's time zone, which
                    // GetUserTime works out with the help of the session.
                    e.DisplayText = UserTimeZoneHelper.GetUserTime(Session, Convert.ToDateTime(e.Value));
                }
                else
                {
                    e.DisplayText = string.Empty;
                }
            }
        }
        catch (Exception ex)
        {
            log.Error("Error occured in dxManageKeys_CustomColumnDisplayText : " + ex);
        }
    }

    private void FillDLProjectCombo()
    {
        // The product list is rebuilt from scratch: all projects, minus those hidden from the
        // customer portal, with a marker on products that already have downloads, followed by
        // restoring a remembered selection.
        ddlDLProjects.Items.Clear();

        lpwebfrontend.FillAllProjectCombo(ddlDLProjects, false, false, false, false, true, null);

        // Projects with VisibleInCP=0 are not shown in the customer portal, so they are removed
        // from this list.
        ASProjectAggregate hiddentProjects = ASProjectService.getByQuery(SelvaLix.service.ASConfiguration.ConnectionString, "SELECT idProject FROM tblProject WHERE VisibleInCP=0");
        // The distinct query yields one row for each project that has at least one download link.
        ProjectDownloadAggregate projectDownloads = ProjectDownloadService.getByQuery(SelvaLix.service.ASConfiguration.ConnectionString, "SELECT distinct idxProject FROM tblProjectDownload");
        // Iterating backwards lets items be removed without skipping the next one. Products that
        // already have downloads get a marker suffix.
        for (int i = ddlDLProjects.Items.Count - 1; i >= 0; i--)
        {
            // Each item value is resolved to a project id; a value that does not resolve gives 0.
            int idProject = ASConfiguration.Projects.getProjectByIdOrDesc(ddlDLProjects.Items[i].Value) != null ? ASConfiguration.Projects.getProjectByIdOrDesc(ddlDLProjects.Items[i].Value).idProject : 0;

            foreach (ProjectDownload project in projectDownloads)
            {
                if (project.idxProject == idProject)
                {
                    // The loop breaks on the first match, so the marker is added at most once per
                    // item.
                    ddlDLProjects.Items[i].Text += " (" + LanguageCollection.getTextForID(lpwebfrontend.Language, 4176) + ")";
                    break;
                }
            }

            foreach (ASProject hiddenProject in hiddentProjects)
            {
                if (hiddenProject.idProject == idProject)
                {
                    // After a removal, later matches would remove at the same index again; this
                    // relies on each project id appearing at most once among the hidden projects.
                    ddlDLProjects.Items.RemoveAt(i);
                }
            }
        }

        // Tooltips are added only when at least one product is left after hidden projects are
        // removed.
        if (ddlDLProjects.Items.Count > 0) lpwebfrontend.FillComboToolTip(ddlDLProjects);

        if (Session["SelectedProduct"] != null)
        {
            ddlDLProjects.ClearSelection();
            foreach (ListItem item in ddlDLProjects.Items)
            {
                // The remembered product is used only once and then cleared, so later visits start
                // on the default tab again.
                if (Convert.ToString(Session["SelectedProduct"]) == item.Value)
                {
                    Session["SelectedProduct"] = null;
                    item.Selected = true;
                }
            }
        }
    }

    protected void ddlDLProjects_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Changing the product binds the grid again, so it shows the links of the newly chosen
        // product.
        FillGrid();
    }

    protected void FillGrid()
    {
        try
        {
            log.Info("Download Links FillGrid Called");
            // DataBind raises dxDownloadLinks_BeforePerformDataSelect, which loads the links for
            // the product selected in ddlDLProjects.
            this.dxDownloadLinks.DataBind();
            foreach (GridViewColumn column in dxDownloadLinks.Columns)
            {
                GridViewDataColumn dataColumn = column as GridViewDataColumn;
                if (dataColumn != null)
                {
                    dataColumn.Settings.FilterMode = ColumnFilterMode.DisplayText;
                    dataColumn.Settings.SortMode = ColumnSortMode.DisplayText;
                    // Date columns filter and sort by the underlying DateTime instead of its text,
                    // so sorting is in date order.
                    if (dataColumn.FieldName == "Created" || dataColumn.FieldName == "Modified")
                    {
                        dataColumn.Settings.FilterMode = ColumnFilterMode.Value;
                        dataColumn.Settings.SortMode = ColumnSortMode.Value;

                        // The user's date pattern is turned into .NET specifiers by swapping YYYY
                        // for yyyy and DD for dd; for example, "DD.MM.YYYY" becomes "dd.MM.yyyy
                        // HH:mm:ss". Without a logged-in user, a fixed year-month-day format is
                        // used.
                        if (lpwebfrontend.userloggedin != null)
                            dataColumn.PropertiesEdit.DisplayFormatString = lpwebfrontend.userloggedin.User.DateFormat.Replace("YYYY", "yyyy").Replace("DD", "dd") + " HH:mm:ss";
                        else dataColumn.PropertiesEdit.DisplayFormatString = "yyyy-MM-dd HH:mm:ss";
                    }
                }
            }
            lpwebfrontend.SetGridTheme(dxDownloadLinks);

            dxDownloadLinks.Columns["DownloadURL"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 4135);
            dxDownloadLinks.Columns["DownloadDesc"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 4136);
            dxDownloadLinks.Columns["Created"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 89);
            dxDownloadLinks.Columns["Modified"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 91);

            // The paging rule is the same as in the product grid: the user's row count if it is
            // positive, otherwise 25.
            if (lpwebfrontend.userloggedin.User.GridRowCount > 0)
            {
                dxDownloadLinks.SettingsPager.PageSize = Convert.ToInt32(lpwebfrontend.userloggedin.User.GridRowCount);
            }
            else
            {
                dxDownloadLinks.SettingsPager.PageSize = 25;
            }

            // Under 10 rows the extra panels are hidden as in the product grid, but here the group
            // panel stays hidden even with 10 rows or more.
            if (dxDownloadLinks.VisibleRowCount < 10)
            {
                dxDownloadLinks.SettingsSearchPanel.Visible = false;
                dxDownloadLinks.Settings.ShowGroupPanel = false;
                dxDownloadLinks.Settings.ShowFilterRow = false;

                if (dxDownloadLinks.SettingsPager.PageSize >= dxDownloadLinks.VisibleRowCount)
                {
                    dxDownloadLinks.SettingsPager.Visible = false;
                }
            }
            else
            {
                dxDownloadLinks.SettingsSearchPanel.Visible = true;
                dxDownloadLinks.Settings.ShowGroupPanel = false;
                dxDownloadLinks.SettingsPager.Visible = true;
                dxDownloadLinks.Settings.ShowFilterRow = true;
            }

            //Buttons
            dxDownloadLinks.SettingsCommandButton.NewButton.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4137);
            // Only this grid gets New and Delete captions, because it is the only one of the three
            // grids whose handlers add and remove rows.
            dxDownloadLinks.SettingsCommandButton.DeleteButton.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 236);
            dxDownloadLinks.SettingsCommandButton.EditButton.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 271);
            dxDownloadLinks.SettingsCommandButton.CancelButton.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 34);
            dxDownloadLinks.SettingsCommandButton.UpdateButton.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 72);
            dxDownloadLinks.SettingsCommandButton.UpdateButton.RenderMode = GridCommandButtonRenderMode.Button;
            dxDownloadLinks.SettingsCommandButton.CancelButton.RenderMode = GridCommandButtonRenderMode.Button;
        }
        catch (Exception ex)
        {
            log.Error("Error occured in FillGrid : " + ex);
        }
    }

    protected void dxDownloadLinks_InitNewRow(object sender, DevExpress.Web.Data.ASPxDataInitNewRowEventArgs e)
    {
        ASPxGridView gridView = (ASPxGridView)sender;
        // The new-link form shows only the URL and the description, the two values
        // dxDownloadLinks_RowInserting reads; Created and Modified are hidden.
        this.dxDownloadLinks.DataColumns["DownloadURL"].EditFormSettings.Visible = DevExpress.Utils.DefaultBoolean.True;
        this.dxDownloadLinks.DataColumns["DownloadDesc"].EditFormSettings.Visible = DevExpress.Utils.DefaultBoolean.True;
        this.dxDownloadLinks.DataColumns["Created"].EditFormSettings.Visible = DevExpress.Utils.DefaultBoolean.False;
        this.dxDownloadLinks.DataColumns["Modified"].EditFormSettings.Visible = DevExpress.Utils.DefaultBoolean.False;
        // The popup title for adding a link is set here, and dxDownloadLinks_StartRowEditing sets
        // a different title for editing.
        this.dxDownloadLinks.SettingsText.PopupEditFormCaption = LanguageCollection.getTextForID(lpwebfrontend.Language, 4137);
    }

    protected void dxDownloadLinks_RowDeleting(object sender, DevExpress.Web.Data.ASPxDataDeletingEventArgs e)
    {
        // Only the key is needed: a ProjectDownload that carries just this id is passed to the
        // delete service.
        int id_to_delete = Convert.ToInt32(e.Keys["idProjectDownload"]);

        ProjectDownload projectDownload = new ProjectDownload();
        projectDownload.idProjectDownload = id_to_delete;

        bool delete = ProjectDownloadService.delete(SelvaLix.service.ASConfiguration.ConnectionString, projectDownload);

        // The grid's own delete is cancelled because the service has already removed the row.
        e.Cancel = true;
        dxDownloadLinks.CancelEdit();

        // Deleting the last row would leave the grid and the product's "has downloads" marker out
        // of step. Instead the product is remembered and the whole page is reloaded from the
        // callback.
        if (dxDownloadLinks.VisibleRowCount == 1)
        {
            // The grid has not been bound again yet, so VisibleRowCount still includes the deleted
            // row, and 1 means it was the product's last link.
            Session["SelectedProduct"] = ddlDLProjects.SelectedItem.Value;
            // RedirectOnCallback makes the browser reload the same URL from within the grid
            // callback. On that load, Page_Load sees the stored product and opens the download
            // links tab with that product selected.
            ASPxWebControl.RedirectOnCallback(Request.RawUrl);
        }
    }

    protected void dxDownloadLinks_RowInserting(object sender, DevExpress.Web.Data.ASPxDataInsertingEventArgs e)
    {
        // Only the URL and the description come from the form; the product is taken from the
        // current selection in ddlDLProjects.
        string downloadURL = Convert.ToString(e.NewValues["DownloadURL"]);
        string downloadDesc = Convert.ToString(e.NewValues["DownloadDesc"]);

        ProjectDownload projectDownload = new ProjectDownload();
        projectDownload.DownloadDesc = downloadDesc;
        projectDownload.DownloadURL = downloadURL;
        // This throws if the selected product cannot be resolved, unlike the data select handler,
        // which falls back to id 0.
        projectDownload.idxProject = ASConfiguration.Projects.getProjectByIdOrDesc(ddlDLProjects.SelectedItem.Value).idProject;

        bool success = ProjectDownloadService.save(SelvaLix.service.ASConfiguration.ConnectionString, projectDownload);
        e.Cancel = true;
        dxDownloadLinks.CancelEdit();

        // The first link for a product reloads the page so that the project list adds the
        // downloads marker.
        if (dxDownloadLinks.VisibleRowCount == 0)
        {
            // The product value is stored so that FillDLProjectCombo can select it again and
            // Page_Load opens the download links tab after the reload.
            Session["SelectedProduct"] = ddlDLProjects.SelectedItem.Value;
            ASPxWebControl.RedirectOnCallback(Request.RawUrl);
        }
    }

    protected void dxDownloadLinks_RowUpdating(object sender, DevExpress.Web.Data.ASPxDataUpdatingEventArgs e)
    {
        string downloadURL = Convert.ToString(e.NewValues["DownloadURL"]);
        string downloadDesc = Convert.ToString(e.NewValues["DownloadDesc"]);

        int id_to_update = Convert.ToInt32(e.Keys["idProjectDownload"]);

        // The existing row is loaded so that the fields not edited here, such as its project, keep
        // their stored values when it is saved. If no row has this id, index 0 throws.
        ProjectDownloadAggregate ProjectDownloadList = ProjectDownloadService.getByQuery(SelvaLix.service.ASConfiguration.ConnectionString,
                                                       string.Format("SELECT * FROM tblProjectDownload WHERE idProjectDownload = {0}", id_to_update));
        ProjectDownloadList[0].DownloadDesc = downloadDesc;
        ProjectDownloadList[0].DownloadURL = downloadURL;
        ProjectDownloadList[0].idProjectDownload = id_to_update;

        bool success = ProjectDownloadService.save(SelvaLix.service.ASConfiguration.ConnectionString, ProjectDownloadList[0]);

        // The grid's own update is cancelled because the service has already saved the row.
        e.Cancel = true;
        dxDownloadLinks.CancelEdit();
    }

    protected void dxDownloadLinks_StartRowEditing(object sender, DevExpress.Web.Data.ASPxStartRowEditingEventArgs e)
    {
        ASPxGridView gridView = (ASPxGridView)sender;
        // Editing an existing link gets its own popup title, distinct from the one used for
        // adding.
        gridView.SettingsText.PopupEditFormCaption = LanguageCollection.getTextForID(lpwebfrontend.Language, 4138);
    }

    protected void OnIsActiveColumnInit(object sender, EventArgs e)
    {
        try
        {
            // View-mode template: it shows the row's boolean value for the template's column as a
            // read-only checkbox.
            ASPxCheckBox cbLock = sender as ASPxCheckBox;
            var gridViewDataItemTemplateContainer = ((ASPxCheckBox)sender).NamingContainer as GridViewDataItemTemplateContainer;
            var dbColumnVars1 = gridViewDataItemTemplateContainer.Grid.GetRowValues(gridViewDataItemTemplateContainer.VisibleIndex, new string[] { gridViewDataItemTemplateContainer.Column.FieldName });
            // Convert.ToBoolean throws on DBNull; the catch logs the error, and the box keeps its
            // default state.
            bool visible = Convert.ToBoolean(dbColumnVars1);
            cbLock.Enabled = false;
            if (visible)
            {
                cbLock.Checked = true;
            }
            else
            {
                cbLock.Checked = false;
            }
        }
        catch (Exception ex)
        {
            log.Error("OnIsLockedColumnInit Caused Exception: " + ex);
        }
    }

    protected void OnDownloadLinkInit(object sender, EventArgs e)
    {
        try
        {
            HtmlAnchor cbLock = sender as HtmlAnchor;
            var gridViewDataItemTemplateContainer = ((HtmlAnchor)sender).NamingContainer as GridViewDataItemTemplateContainer;
            cbLock.InnerText = Convert.ToString(gridViewDataItemTemplateContainer.Grid.GetRowValues(gridViewDataItemTemplateContainer.VisibleIndex, new string[] { "DownloadURL" }));
            // The stored URL is used as both the link text and its href.
            cbLock.Attributes["href"] = Convert.ToString(gridViewDataItemTemplateContainer.Grid.GetRowValues(gridViewDataItemTemplateContainer.VisibleIndex, new string[] { "DownloadURL" }));
        }
        catch (Exception ex)
        {
            log.Error("OnLicenseFilesKeyLinkInit Caused Exception: " + ex);
        }
    }

    protected void OnCBColumnEditInit(object sender, EventArgs e)
    {
        try
        {
            // Edit-mode counterpart of the read-only checkbox: it reads the same row value but
            // stays enabled, so the user can change it in the edit form.
            ASPxCheckBox cbConvert = sender as ASPxCheckBox;
            var gridViewDataItemTemplateContainer = ((ASPxCheckBox)sender).NamingContainer as GridViewDataItemTemplateContainer;
            var dbColumnVars1 = gridViewDataItemTemplateContainer.Grid.GetRowValues(gridViewDataItemTemplateContainer.VisibleIndex, new string[] { gridViewDataItemTemplateContainer.Column.FieldName });
            bool visible = Convert.ToBoolean(dbColumnVars1);
            cbConvert.Enabled = true;
            if (visible)
            {
                cbConvert.Checked = true;
            }
            else
            {
                cbConvert.Checked = false;
            }
        }
        catch (Exception ex)
        {
            log.Error("OnCBColumnEditInit Caused Exception: " + ex);
        }
    }

    #endregion

    #region Configurations

    protected void dxLanguages_BeforePerformDataSelect(object sender, EventArgs e)
    {
        try
        {
            // Texts are loaded for the language token selected in ddlLanguages; FillLanguageCombo
            // stores these tokens as the item values.
            CPTextAggregate cpTextList = CPTextService.getAllForLanguage(SelvaLix.service.ASConfiguration.ConnectionString, ddlLanguages.SelectedValue);
            dxLanguages.DataSource = cpTextList;

            ASPxGridView gridView = (ASPxGridView)sender;
        }
        catch (Exception ex)
        {
            log.Error("Error occured in dxLanguages_BeforePerformDataSelect : " + ex);
        }
    }

    protected void dxLanguages_CustomColumnDisplayText(object sender, ASPxGridViewColumnDisplayTextEventArgs e)
    {
        try
        {

        }
        catch (Exception ex)
        {
            log.Error("Error occured in dxLanguages_CustomColumnDisplayText : " + ex);
        }
    }

    private void FillLanguageCombo()
    {
        // The list is cleared first because each visit to the texts tab builds it again.
        ddlLanguages.Items.Clear();

        CPLanguageAggregate cpLanguageList = CPLanguageService.getByQuery(SelvaLix.service.ASConfiguration.ConnectionString, "SELECT * FROM tblCPLanguage");
        foreach (CPLanguage cpLanguage in cpLanguageList)
        {
            ListItem li = new ListItem();
            li.Text = cpLanguage.LanguageName;
            // The item value is the language token that the text grid passes to getAllForLanguage;
            // the language name is only used for display.
            li.Value = cpLanguage.LangToken;

            ddlLanguages.Items.Add(li);
        }
    }

    protected void ddlLanguages_SelectedIndexChanged(object sender, EventArgs e)
    {
        FillLanguageTextGrid();
    }

    protected void FillLanguageTextGrid()
    {
        try
        {
            log.Info("Languages FillGrid Called");
            // DataBind raises dxLanguages_BeforePerformDataSelect, which loads the texts for the
            // selected language.
            this.dxLanguages.DataBind();
            foreach (GridViewColumn column in dxLanguages.Columns)
            {
                GridViewDataColumn dataColumn = column as GridViewDataColumn;
                if (dataColumn != null)
                {
                    dataColumn.Settings.FilterMode = ColumnFilterMode.DisplayText;
                    dataColumn.Settings.SortMode = ColumnSortMode.DisplayText;
                    if (dataColumn.FieldName == "Created" || dataColumn.FieldName == "Modified")
                    {
                        // Created and Modified columns, where present, filter and sort by date
                        // value and use the user's date format, as in the download grid.
                        dataColumn.Settings.FilterMode = ColumnFilterMode.Value;
                        dataColumn.Settings.SortMode = ColumnSortMode.Value;

                        if (lpwebfrontend.userloggedin != null)
                            dataColumn.PropertiesEdit.DisplayFormatString = lpwebfrontend.userloggedin.User.DateFormat.Replace("YYYY", "yyyy").Replace("DD", "dd") + " HH:mm:ss";
                        else dataColumn.PropertiesEdit.DisplayFormatString = "yyyy-MM-dd HH:mm:ss";
                    }
                }
            }
            lpwebfrontend.SetGridTheme(dxLanguages);

            dxLanguages.Columns["Token"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 4158);
            dxLanguages.Columns["CPTextOrg"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 4159);
            dxLanguages.Columns["CPTextNew"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 4160);
            dxLanguages.Columns["UseNewText"].Caption = LanguageCollection.getTextForID(lpwebfrontend.Language, 4161);

            // The paging rule is the same as in the other grids: the user's row count if it is
            // positive, otherwise 25.
            if (lpwebfrontend.userloggedin.User.GridRowCount > 0)
            {
                dxLanguages.SettingsPager.PageSize = Convert.ToInt32(lpwebfrontend.userloggedin.User.GridRowCount);
            }
            else
            {
                dxLanguages.SettingsPager.PageSize = 25;
            }

            // Under 10 rows the search panel, filter row and, where one page holds every row, the
            // pager are hidden; the group panel is never shown for this grid.
            if (dxLanguages.VisibleRowCount < 10)
            {
                dxLanguages.SettingsSearchPanel.Visible = false;
                dxLanguages.Settings.ShowGroupPanel = false;
                dxLanguages.Settings.ShowFilterRow = false;

                if (dxLanguages.SettingsPager.PageSize >= dxLanguages.VisibleRowCount)
                {
                    dxLanguages.SettingsPager.Visible = false;
                }
            }
            else
            {
                dxLanguages.SettingsSearchPanel.Visible = true;
                dxLanguages.Settings.ShowGroupPanel = false;
                dxLanguages.SettingsPager.Visible = true;
                dxLanguages.Settings.ShowFilterRow = true;
            }

            //Buttons
            dxLanguages.SettingsCommandButton.EditButton.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 271);
            dxLanguages.SettingsCommandButton.CancelButton.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 34);
            dxLanguages.SettingsCommandButton.UpdateButton.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 72);
            dxLanguages.SettingsCommandButton.UpdateButton.RenderMode = GridCommandButtonRenderMode.Button;
            dxLanguages.SettingsCommandButton.CancelButton.RenderMode = GridCommandButtonRenderMode.Button;
        }
        catch (Exception ex)
        {
            log.Error("Error occured in FillGrid : " + ex);
        }
    }

    protected void dxLanguages_RowUpdating(object sender, DevExpress.Web.Data.ASPxDataUpdatingEventArgs e)
    {
        // The template checkbox state has to be copied into NewValues before UseNewText is read.
        UpdateCheckColumn(e.NewValues);

        string newCPTextValue = Convert.ToString(e.NewValues["CPTextNew"]);
        // The text id comes from the row key, and the row is loaded again below, so the fields not
        // edited here keep their stored values.
        int idCPText = Convert.ToInt32(e.Keys["idCPText"]);
        bool useNewText = Convert.ToBoolean(e.NewValues["UseNewText"]);

        // Index 0 throws if the text row no longer exists.
        CPTextAggregate CPLanguageTextList = CPTextService.getByQuery(SelvaLix.service.ASConfiguration.ConnectionString, "Select * from tblCPText where idCPText =" + idCPText.ToString());
        // Only the new text and the flag for using it change. The original text is left as stored.
        CPLanguageTextList[0].idCPText = idCPText;
        CPLanguageTextList[0].CPTextNew = newCPTextValue;
        CPLanguageTextList[0].UseNewText = useNewText;
        bool success = CPTextService.save(SelvaLix.service.ASConfiguration.ConnectionString, CPLanguageTextList[0]);

        // The grid's own update is cancelled because the service has already saved the text.
        e.Cancel = true;
        dxLanguages.CancelEdit();
    }

    protected void UpdateCheckColumn(OrderedDictionary newValues)
    {
        GridViewDataColumn dataColumn = (GridViewDataColumn)dxLanguages.Columns["UseNewText"];
        // The edit template checkbox is found by the ID CBEnabledEdit, which must match the
        // markup; its state is stored as "True" or "False" for dxLanguages_RowUpdating to parse.
        ASPxCheckBox cbEnabledEdit = (ASPxCheckBox)this.dxLanguages.FindEditRowCellTemplateControl(dataColumn, "CBEnabledEdit");
        newValues["UseNewText"] = cbEnabledEdit.Checked.ToString();
    }

    protected void dxLanguages_StartRowEditing(object sender, DevExpress.Web.Data.ASPxStartRowEditingEventArgs e)
    {
        ASPxGridView gridView = (ASPxGridView)sender;
        gridView.SettingsText.PopupEditFormCaption = LanguageCollection.getTextForID(lpwebfrontend.Language, 4162);
    }

    protected void OnUseNewTextColumnInit(object sender, EventArgs e)
    {
        try
        {
            ASPxCheckBox cbLock = sender as ASPxCheckBox;
            var gridViewDataItemTemplateContainer = ((ASPxCheckBox)sender).NamingContainer as GridViewDataItemTemplateContainer;
            var dbColumnVars1 = gridViewDataItemTemplateContainer.Grid.GetRowValues(gridViewDataItemTemplateContainer.VisibleIndex, new string[] { gridViewDataItemTemplateContainer.Column.FieldName });
            bool check = Convert.ToBoolean(dbColumnVars1);
            // In view mode the box only shows whether the new text is used and cannot be changed.
            cbLock.Enabled = false;
            if (check)
            {
                cbLock.Checked = true;
            }
            else
            {
                cbLock.Checked = false;
            }
        }
        catch (Exception ex)
        {
            log.Error("OnUseNewTextColumnInit Caused Exception: " + ex);
        }
    }

    protected void OnUseNewTextColumnEditInit(object sender, EventArgs e)
    {
        try
        {
            ASPxCheckBox cbLock = sender as ASPxCheckBox;
            var gridViewDataItemTemplateContainer = ((ASPxCheckBox)sender).NamingContainer as GridViewDataItemTemplateContainer;
            var dbColumnVars1 = gridViewDataItemTemplateContainer.Grid.GetRowValues(gridViewDataItemTemplateContainer.VisibleIndex, new string[] { gridViewDataItemTemplateContainer.Column.FieldName });
            bool check = Convert.ToBoolean(dbColumnVars1);
            // In the edit form the same box is enabled, so the user can switch the new text on or
            // off before UpdateCheckColumn reads it.
            cbLock.Enabled = true;
            if (check)
            {
                cbLock.Checked = true;
            }
            else
            {
                cbLock.Checked = false;
            }
        }
        catch (Exception ex)
        {
            log.Error("OnUseNewTextColumnInit Caused Exception: " + ex);
        }
    }

    #endregion


    protected void lbRestart_Click(object sender, EventArgs e)
    {
        // Page_Load calls this handler when the master page reports "restart".
        log.Debug("CPRestartService.Restart called");

        try
        {
            // The hosting id is used only when the CPFolder app setting is missing; a configured
            // folder is taken as it stands.
            string hcid = ASConfiguration.IsHosting ? ASConfiguration.HostingData.HostingId : string.Empty;
            // With no CPFolder app setting the portal folder is built from a fixed root plus the
            // hosting id; outside hosting the id is empty, so the path collapses to the root
            // followed directly by "\CP".
            string _CPfolderName = string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["CPFolder"]) ? @"E:\cpwwwroot\" + hcid + @"\CP" : System.Configuration.ConfigurationManager.AppSettings["CPFolder"];
            // The marker file lies in the portal's bin folder; for example, with no setting and
            // hosting id 12345678 it is the fixed root followed by 12345678\CP\bin\restartme.txt.
            string _CPRestartFileName = System.IO.Path.Combine(_CPfolderName, "bin", "restartme.txt");

            // The restart marker is toggled rather than always created: an existing file is
            // deleted and a missing one is created. Either change touches the portal's bin folder,
            // which is what signals the portal to restart.
            if (System.IO.File.Exists(_CPRestartFileName))
            {
                System.IO.File.Delete(_CPRestartFileName);
            }
            else
            {
                // File.Create returns an open stream; disposing it at once releases the handle so
                // the portal can see or remove the file.
                System.IO.File.Create(_CPRestartFileName).Dispose();
            }
            // The confirmation text is shown only when the toggle did not throw.
            lblInfo.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 241);
        }
        catch (Exception ex)
        {
            // A failure, such as a missing folder or denied access, is only logged, and the page
            // then shows no message.
            log.Error("Error CP Restart : " + ex);
        }
    }
}
