/*
 * Lists the signed-in user's activation keys in a DevExpress grid and turns each row's raw
 * project, module and tries values into display text and per-row action buttons. On the first
 * request Page_Load sets localized captions and calls FillGrid, whose DataBind raises
 * dxManageKeys_BeforePerformDataSelect to load the user's activations by email. While rows render,
 * CustomColumnDisplayText, HtmlRowCreated and CustomButtonInitialize each look up the row's
 * project in ASConfiguration.Projects and its product settings through ASProjectService, using the
 * shared constring. A button click reaches CustomButtonCallback, which redirects to another page
 * with row values in the query string. Every handler catches and logs its own exceptions, so a
 * failing row or lookup does not stop the page.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using DevExpress.Web;
using Owin;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using BririFen.Models;
using SelvaLix.Domain.Services;
using SelvaLix.service;
using SelvaLix;

namespace BririFen
{
    public partial class ManageKeys : System.Web.UI.Page
    {
        /// <summary>
        /// One logger shared by all instances of the page, named after the declaring type.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        protected string StatusMessage { get; private set; }
        /// <summary>
        /// Connection string named "AS3", read when each page instance is created and passed to
        /// every service call below.
        /// </summary>
        string constring = System.Configuration.ConfigurationManager.ConnectionStrings["AS3"].ConnectionString;
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {

                // Labels and the first data bind run only on the initial GET; on postbacks and
                // callbacks the grid rebinds through its own data-select event.
                if (!IsPostBack)
                {
                    FillLabels();
                    this.FillGrid();
                }
            }
            catch (Exception ex)
            {
                log.Error("Error occured in manage key page load : " + ex);
                // Only failures that escape FillLabels and FillGrid reach here, and both of those
                // catch their own exceptions, so this message shows mainly for errors raised
                // outside them.
                ErrorMessage.Visible = true;
                ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "general_error_msg"); 
            }
        }

        protected void FillLabels()
        {
            try
            {
                lblHeader.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "manage_keys_form");
                dxManageKeys.SettingsText.Title = CPConfiguration.getText(ResourceConfig.LanguageToken, "manage_keys_grid_title");
            }
            catch (Exception ex)
            {
                log.Error("Error occured in FillLabels : " + ex);
            }
        }
        /// <summary>
        /// Binds the grid, makes columns filter and sort by their display text, sets localized
        /// captions and shows or hides the search, filter and pager tools by row count.
        /// </summary>
        protected void FillGrid()
        {
            try
            {
                log.Info(" Manage Keys FillGrid Called");
                // Binding raises dxManageKeys_BeforePerformDataSelect, which supplies the data
                // source, so VisibleRowCount below reflects the loaded rows.
                dxManageKeys.DataBind();
                foreach (GridViewColumn column in this.dxManageKeys.Columns)
                {
                    GridViewDataColumn dataColumn = column as GridViewDataColumn;
                    // Command columns that hold the custom buttons are not data columns and are
                    // skipped.
                    if (dataColumn == null) continue;
                    // Filtering and sorting use the text set in
                    // dxManageKeys_CustomColumnDisplayText, so users filter by project description
                    // rather than the stored id.
                    dataColumn.Settings.FilterMode = ColumnFilterMode.DisplayText;
                    dataColumn.Settings.SortMode = DevExpress.XtraGrid.ColumnSortMode.DisplayText;
                }
                dxManageKeys.Columns["Entrykey"].Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "serial_number");
                dxManageKeys.Columns["Projectname"].Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "project_name");
                dxManageKeys.Columns["ModuleID"].Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "project_name");
                dxManageKeys.Columns["MaxTries"].Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "max_tries");
                dxManageKeys.Columns["Tries"].Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "tries");
                dxManageKeys.Columns["IsLocked"].Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "is_locked");
                // For example, 9 rows hide the search panel, filter row and pager, while 10 or
                // more rows show all three.
                if (dxManageKeys.VisibleRowCount < 10)
                {
                    dxManageKeys.SettingsSearchPanel.Visible = false;
                    dxManageKeys.Settings.ShowFilterRow = false;
                    dxManageKeys.SettingsPager.Visible = false;
                }
                else
                {
                    dxManageKeys.SettingsSearchPanel.Visible = true;
                    dxManageKeys.SettingsPager.Visible = true;
                    dxManageKeys.Settings.ShowFilterRow = true;
                }
                
            }
            catch (Exception ex)
            {
                log.Error("Error occured in FillGrid : " + ex);
            }
        }

        /// <summary>
        /// Sets the grid's data source just before each data selection, so every bind or callback
        /// queries the activations again for the current user.
        /// </summary>
        protected void dxManageKeys_BeforePerformDataSelect(object sender, EventArgs e)
        {
            try
            {
                var manager = Context.GetOwinContext().GetUserManager<ApplicationUserManager>();
                // If no user matches the identity id, currentUser is null, the Email access
                // throws, and the error is logged without a data source being assigned.
                ApplicationUser currentUser = manager.FindById(User.Identity.GetUserId());
                SelvaLix.Domain.Aggregates.ASActivationAggregate list = ASActivationService.getForCPEMail(constring, currentUser.Email, "");
                dxManageKeys.DataSource = list;
                ASPxGridView s = (ASPxGridView)sender;
            }
            catch (Exception ex)
            {
                log.Error("Error occured in dxManageKeys_BeforePerformDataSelect : " + ex);
            }
        }

        /// <summary>
        /// Copies each IdentityResult error into ModelState under an empty key, which records it as
        /// a model-level error rather than one tied to a field.
        /// </summary>
        private void AddErrors(IdentityResult result)
        {
            foreach (string error in result.Errors)
            {
                ModelState.AddModelError("", error);
            }
        }


        /// <summary>
        /// Replaces the shown text of the MaxTries, Projectname and ModuleID cells; the underlying
        /// row values stay unchanged, so other handlers still read raw values.
        /// </summary>
        protected void dxManageKeys_CustomColumnDisplayText(object sender, ASPxGridViewColumnDisplayTextEventArgs e)
        {
            try
            {

                if (e.Column.FieldName == "MaxTries")
                {
                    // Convert.ToString turns null and DBNull into "", so a missing MaxTries falls
                    // back to the project's configured limit.
                    if (Convert.ToString(e.Value) == "")
                    {
                        string proejctname = Convert.ToString(this.dxManageKeys.GetRowValues(e.VisibleIndex, "Projectname"));
                        var project = ASConfiguration.Projects.getProjectByIdOrDesc(proejctname);
                        string keyType = Convert.ToString(this.dxManageKeys.GetRowValues(e.VisibleIndex, "Keytype"));
                        if (project != null)
                        {
                            // Keytype "1" uses the activation-key limit and "2" the entry limit;
                            // -1 is shown when that check is switched off. Any other key type, or
                            // an unknown project, leaves the cell blank.
                            if (keyType == "1")
                            {
                                if (project.CheckActivationKeys)
                                {
                                    e.DisplayText = Convert.ToString(project.NoOfAllowedKeyOccur);
                                }
                                else
                                {
                                    e.DisplayText = "-1";
                                }
                            }
                            else if (keyType == "2")
                            {
                                if (project.CheckEntries)
                                {
                                    e.DisplayText = Convert.ToString(project.NoOfAllowedEntryOccur);
                                }
                                else
                                {
                                    e.DisplayText = "-1";
                                }

                            }
                        }
                    }
                }
                else if (e.Column.FieldName == "Projectname")
                {
                    // Resolves the stored id or description to the project description, falling
                    // back to the raw value when no project matches.
                    e.DisplayText = ASConfiguration.Projects.getProjectByIdOrDesc(Convert.ToString(e.Value)) != null ? ASConfiguration.Projects.getProjectByIdOrDesc(Convert.ToString(e.Value)).ProjectDescription : Convert.ToString(e.Value);

                }
                else if (e.Column.FieldName == "ModuleID")
                {
                    string[] proejctname = { "Projectname" };
                    string proejctId = Convert.ToString(this.dxManageKeys.GetRowValues(e.VisibleIndex, proejctname));
                    var project = ASConfiguration.Projects.getProjectByIdOrDesc(proejctId);

                    // -1 marks a project that could not be found; in that case the ModuleID cell
                    // keeps its default text.
                    int pId = project != null ? project.idProject : -1;
                    if (pId != -1)
                    {
                        var productNoType = ASProjectService.getByProjectId(constring, pId);
                        if (productNoType.Count > 0)
                        {
                            // Only the first product settings row is used. Example for project
                            // "Alpha" with module "Reports": type 1 shows "Alpha", type 2 "Alpha (
                            // Reports )", type 3 "Reports"; types 2 and 3 fall back to "Alpha"
                            // when ModuleID is empty.
                            switch (productNoType[0].ProductNameType)
                            {
                                case 1:
                                    e.DisplayText = project.ProjectDescription;
                                    break;
                                case 2:
                                    if (!string.IsNullOrEmpty(Convert.ToString(e.Value)))
                                    {
                                        var mData = project.getModuleByIdOrName(e.Value.ToString());

                                        e.DisplayText = project.ProjectDescription + " ( " + mData.ModuleName + " )";
                                    }
                                    else
                                    {
                                        e.DisplayText = project.ProjectDescription;
                                    }
                                    break;
                                case 3:
                                    if (!string.IsNullOrEmpty(Convert.ToString(e.Value)))
                                    {
                                        var mData = project.getModuleByIdOrName(e.Value.ToString());
                                        e.DisplayText = mData.ModuleName;
                                    }
                                    else
                                    {
                                        e.DisplayText = project.ProjectDescription;
                                    }
                                    break;
                                default:
                                    e.DisplayText = project.ProjectDescription;
                                    break;
                            }
                        }
                        else
                        {
                            // A project with no product settings rows shows only its description,
                            // and the column caption is set again here.
                            dxManageKeys.Columns["ModuleID"].Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "project_name");
                            e.DisplayText = project.ProjectDescription;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                log.Error("Error occured in dxManageKeys_CustomColumnDisplayText : " + ex);
            }
        }

        /// <summary>
        /// Renders the IsLocked template checkbox read-only and checks it when the row value is "1"
        /// or "true" in any letter case; null becomes "" and leaves it unchecked.
        /// </summary>
        protected void OnIsLockedColumnInit(object sender, EventArgs e)
        {
            try
            {
                ASPxCheckBox checkBox = sender as ASPxCheckBox;
                // The checkbox sits inside a data item template, so its naming container gives the
                // grid, row index and column field to read from.
                GridViewDataItemTemplateContainer container = checkBox.NamingContainer as GridViewDataItemTemplateContainer;

                string val = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, container.Column.FieldName));

                if (val.ToLower() == "1")
                    val = "true";

                bool chk = val.ToLower() == "true" ? true : false;

                checkBox.Enabled = false;
                if (chk)
                {
                    checkBox.Checked = true;
                }
                else
                {
                    checkBox.Checked = false;
                }
            }
            catch (Exception ex)
            {
                log.Error("OnIsLockedColumnInit Caused Exception: " + ex);
            }
        }
        /// <summary>
        /// Decides per row whether the Deactivate, Activate and DownloadLink buttons appear, based
        /// on the project's settings and the row's tries counters.
        /// </summary>
        protected void dxManageKeys_CustomButtonInitialize(object sender, ASPxGridViewCustomButtonEventArgs e)
        {
            try
            {
                log.Info(" Managekeys dxManageKeys_CustomButtonInitialize Called");
                // A negative index means the button is not on a data row, so there are no row
                // values to read.
                if (e.VisibleIndex < 0)
                    return;
                ASPxGridView grid = sender as ASPxGridView;

                if (e.ButtonID == "Deactivate" )
                {
                    string proejctId = Convert.ToString(grid.GetRowValues(e.VisibleIndex, "Projectname"));



                    var project = ASConfiguration.Projects.getProjectByIdOrDesc(proejctId);

                    int pId = project != null ? project.idProject : -1;
                    if (pId != -1)
                    {
                        var productNoType = ASProjectService.getByProjectId(constring, pId);
                        if (productNoType.Count > 0)
                        {
                            // Deactivate needs the first settings row to allow it in
                            // DeactivateLicenceInCP and at least one used try; Convert.ToInt32
                            // turns a null Tries into 0, which hides it.
                            e.Visible = productNoType[0].DeactivateLicenceInCP ? DevExpress.Utils.DefaultBoolean.True : DevExpress.Utils.DefaultBoolean.False;
                            if (e.Visible == DevExpress.Utils.DefaultBoolean.True)
                            {
                                var triesCnt = Convert.ToInt32(grid.GetRowValues(e.VisibleIndex, "Tries"));
                                e.Visible = triesCnt > 0 ? DevExpress.Utils.DefaultBoolean.True : DevExpress.Utils.DefaultBoolean.False;
                            }
                        }
                        else
                        {
                            // Without settings rows, or when the project is unknown, only Tries >
                            // 0 decides visibility.
                            var triesCnt = Convert.ToInt32(grid.GetRowValues(e.VisibleIndex, "Tries"));
                            e.Visible = triesCnt > 0 ? DevExpress.Utils.DefaultBoolean.True : DevExpress.Utils.DefaultBoolean.False;
                        }
                    }  
                    else
                    {
                        var triesCnt = Convert.ToInt32(grid.GetRowValues(e.VisibleIndex, "Tries"));
                        e.Visible = triesCnt > 0 ? DevExpress.Utils.DefaultBoolean.True : DevExpress.Utils.DefaultBoolean.False;
                    }
                    e.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "deactivate_licenses_btn");
                }
                else if (e.ButtonID == "Activate")
                {

                    string proejctId = Convert.ToString(grid.GetRowValues(e.VisibleIndex, "Projectname"));

                    var project = ASConfiguration.Projects.getProjectByIdOrDesc(proejctId);

                    int pId = project != null ? project.idProject : -1;
                    if (pId != -1)
                    {
                        var productNoType = ASProjectService.getByProjectId(constring, pId);
                        if (productNoType.Count > 0)
                        {
                            e.Visible = productNoType[0].ActivateLicenceInCP ? DevExpress.Utils.DefaultBoolean.True : DevExpress.Utils.DefaultBoolean.False;
                            if (e.Visible == DevExpress.Utils.DefaultBoolean.True)
                            {
                                var triesCnt = Convert.ToInt32(grid.GetRowValues(e.VisibleIndex, "Tries"));
                                var MaxTriesCnt = Convert.ToInt32(grid.GetRowValues(e.VisibleIndex, "MaxTries"));

                                // Uses the raw MaxTries value, not the display text. Example:
                                // MaxTries 3 and Tries 1 leave 2 and show the button; Tries 3
                                // leaves 0 and hides it; a null MaxTries counts as 0 and hides it.
                                e.Visible = (MaxTriesCnt - triesCnt) > 0 ? DevExpress.Utils.DefaultBoolean.True : DevExpress.Utils.DefaultBoolean.False;
                            }
                        }
                        else
                        {
                            // When no settings rows exist or the project is unknown, Activate is
                            // always shown.
                            e.Visible = DevExpress.Utils.DefaultBoolean.True;
                        }
                    }
                    else
                    {
                        e.Visible = DevExpress.Utils.DefaultBoolean.True;
                    }
                    e.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "activate_licenses_btn");
                }
                else if (e.ButtonID == "DownloadLink")
                {

                    string proejctId = Convert.ToString(grid.GetRowValues(e.VisibleIndex, "Projectname"));

                    var project = ASConfiguration.Projects.getProjectByIdOrDesc(proejctId);

                    int pId = project != null ? project.idProject : -1;
                    if (pId != -1)
                    {
                        var downloadLinks = ProjectDownloadService.getForProject(constring, pId);

                        // The button appears only when the project has at least one download link.
                        e.Visible = downloadLinks.Count > 0 ? DevExpress.Utils.DefaultBoolean.True : DevExpress.Utils.DefaultBoolean.False;
                        e.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "download_link_btn");


                    }
                    else
                    {
                        // For an unknown project the button stays visible, and its text is not set
                        // in this branch.
                        e.Visible = DevExpress.Utils.DefaultBoolean.True;
                    }



                }


            }
            catch (Exception ex)
            {
                log.Error("Error occured in dxManageKeys_CustomButtonInitialize : " + ex);
            }
        }

        /// <summary>
        /// Runs on the grid callback for a custom button, reads the row's key values and redirects
        /// the browser to the page that handles that action.
        /// </summary>
        protected void dxManageKeys_CustomButtonCallback(object sender, ASPxGridViewCustomButtonCallbackEventArgs e)
        {


            try
            {
                ASPxGridView grid = sender as ASPxGridView;
                string ID = Convert.ToString(grid.GetRowValues(e.VisibleIndex, "idWASActivation"));
                string pname = Convert.ToString(grid.GetRowValues(e.VisibleIndex, "Projectname"));
                string moduleName = Convert.ToString(grid.GetRowValues(e.VisibleIndex, "ModuleID"));
                string sLicKey = Convert.ToString(grid.GetRowValues(e.VisibleIndex, "Entrykey"));
                if (e.ButtonID == "Deactivate" )
                {
                    // Passes the current page index as PI along with the activation id.
                    ASPxWebControl.RedirectOnCallback("~/EditKey.aspx?MKWebRF_idWASActivation=" + ID + "&PI=" + grid.PageIndex);
                }
                else if (e.ButtonID == "Activate")
                {
                    // Row values are concatenated into the URL as read, with no encoding applied
                    // here.
                    ASPxWebControl.RedirectOnCallback("~/ActivateLicense.aspx?id=" + ID + "&pname=" + pname + "&mod=" + moduleName + "&key=" + sLicKey);
                }
                else if (e.ButtonID == "DownloadLink")
                {
                  
                    ASPxWebControl.RedirectOnCallback("~/DownloadLinks.aspx?pname=" + pname+ "&PI=" + grid.PageIndex);
                }

            }
            catch (Exception ex)
            {
                log.Error("Error occured in manage key custom call back : " + ex);
            }

        }

        /// <summary>
        /// Hides or shows each rendered row according to VisibleInCP in the project's first product
        /// settings row.
        /// </summary>
        protected void dxManageKeys_HtmlRowCreated(object sender, ASPxGridViewTableRowEventArgs e)
        {
            try
            {
                log.Debug("dxManageKeys_HtmlRowCreated called");
                ASPxGridView grid = sender as ASPxGridView;

                string proejctId = Convert.ToString(grid.GetRowValues(e.VisibleIndex, "Projectname"));

                var project = ASConfiguration.Projects.getProjectByIdOrDesc(proejctId);

                int pId = project != null ? project.idProject : -1;
                // A known project with no settings rows keeps the row's current visibility; an
                // unknown project is always shown.
                if (pId != -1)
                {
                    var productNoType = ASProjectService.getByProjectId(constring, pId);
                    if (productNoType.Count > 0)
                        e.Row.Visible = productNoType[0].VisibleInCP;
                }
                else
                {
                    e.Row.Visible = true;
                }

                
            }
            catch (Exception ex)
            {
                log.Error("Error occured in manage key html row created : " + ex);
            }
        }
    }
}
