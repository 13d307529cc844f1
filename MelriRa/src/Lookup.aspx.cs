/*
 * Serves a lookup page whose settings come from a clLookup in session ("LookupSettings"), with the
 * LPWebFrontend from session ("LPWebFrontend") supplying language, user and combo helpers. On the
 * first GET, Page_Load runs FillLabels, FillGrid and FillNew in that order. FillGrid builds the
 * select text and its Lookup/ProjectId/ModuleId parameters, parks the parameters in session and
 * the connection string and SQL in view state, then binds one of three DevExpress grids chosen by
 * lookup type (KEY, LICENSE or any other). Each grid's BeforePerformDataSelect handler copies that
 * stored state into its own SqlDataSource, so later callbacks re-query with the same command. A
 * row is picked through link templates that reload this page with MKWebRF_ query parameters, which
 * Page_Load writes into lookup.Result and lookup.DisplayResult while txtStatus moves from "select"
 * to "done".
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Web.Configuration;
using SWBCrypt;
using ASTranslation.DBProvider;
using ASTranslation.LanguageShow;
using System.Collections.Generic;
using SelvaLix.service;
using MySql.Data.MySqlClient;
using SelvaLix.Constants;
using System.Reflection;
using System.Data.SqlClient;
using MKWebUtilities.DataHandling;
using MKValidate;
using MelriRa;
using System.Web.Services;
using MKDataManipulation;
using MelriRa.helper;
using DevExpress.Web;
using SelvaLix;
using MelriRa.DevEx;
using SelvaLix.DB.objects.tables;
using MKWeb;
using log4net;

/// <summary>
/// Page class that holds the three grids and their data sources; all per-request state is rebuilt
/// from Session and ViewState, because the instance does not survive between requests.
/// </summary>
public class Lookup : ActivationServerPage
{
    protected System.Web.UI.HtmlControls.HtmlForm frmLookup;
    protected System.Web.UI.WebControls.Label lblSearchInformation;
    protected System.Web.UI.HtmlControls.HtmlTableRow trSearch;
    protected System.Web.UI.WebControls.TextBox tbSearchvalue;
    protected System.Web.UI.WebControls.ImageButton imgbtnSearch;
    protected System.Web.UI.HtmlControls.HtmlTableRow trProject;
    protected System.Web.UI.WebControls.Label lblProject;
    protected System.Web.UI.WebControls.DropDownList ddlProject;
    protected System.Web.UI.HtmlControls.HtmlTableRow trModuleId;
    protected System.Web.UI.WebControls.Label lblModuleId;
    protected System.Web.UI.WebControls.DropDownList ddlModuleId;
    protected System.Web.UI.HtmlControls.HtmlTableRow trKeys;
    protected System.Web.UI.WebControls.RadioButtonList rblKeys;
    protected System.Web.UI.WebControls.Label lblError;
    protected System.Web.UI.HtmlControls.HtmlTableRow trAdd;
    protected System.Web.UI.WebControls.Image imgAdd;
    protected System.Web.UI.WebControls.Label lblNewCustomer;
    protected System.Web.UI.HtmlControls.HtmlTableRow trGrid;
    protected DevExpress.Web.ASPxGridView gvdevexLookup;
    protected DevExpress.Web.ASPxGridView gvKeyLookUp;
    protected DevExpress.Web.ASPxGridView gvLicenseLookUp;
    protected System.Web.UI.WebControls.SqlDataSource SqlDataSourceForLicenseLookUp;
    protected System.Web.UI.WebControls.SqlDataSource SqlDataSourceForKeyLookUp;
    protected System.Web.UI.WebControls.SqlDataSource SqlDataSourceForLookUp;
    protected System.Web.UI.HtmlControls.HtmlTableRow trNew;
    protected global::DropDownMultiBox ddmbNewFields;
    protected System.Web.UI.HtmlControls.HtmlTableRow trNewOkCancel;
    protected System.Web.UI.WebControls.LinkButton lbSave;
    protected System.Web.UI.WebControls.LinkButton lbCancel;
    protected System.Web.UI.WebControls.TextBox txtStatus;
    protected System.Web.UI.WebControls.HiddenField hfType;

    /// <summary>
    /// Settings read from Session["LookupSettings"] at the start of every request; null when the
    /// session holds no clLookup, because the read uses an "as" cast.
    /// </summary>
    private MelriRa.clLookup lookup;
    /// <summary>
    /// Front-end context read from Session["LPWebFrontend"] each request; supplies the user
    /// language, the logged-in user and the combo and theme helpers.
    /// </summary>
    private MelriRa.LPWebFrontend lpwebfrontend;

    /// <summary>
    /// Recreated empty for every request and not executed here; it only collects the command text
    /// and parameters that FillGrid hands to the SqlDataSource controls through Session and
    /// ViewState.
    /// </summary>
    private MySqlCommand lookupSelect = new MySqlCommand();
    /// <summary>
    /// Validator used by imgbtnSearch_Click to decide whether the typed search text is used as the
    /// Lookup parameter.
    /// </summary>
    private MKValidate.clValidate validate = new MKValidate.clValidate();

    private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Hides the inherited Master with a typed cast, so a master page that is not an ASMaster makes
    /// this getter throw InvalidCastException.
    /// </summary>
    public ASMaster Master
    {
        get
        {
            return (ASMaster)base.Master;
        }
    }

    /// <summary>
    /// Sets texts through language IDs and prepares the search area for the lookup type. KEY shows
    /// the project, module and key-filter rows and preselects project and module from the settings.
    /// LICENSE hides those three rows. Every other type also hides the search label, box and
    /// button, leaving only the grid.
    /// </summary>
    private void FillLabels()
    {
        this.lbSave.Text = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 72);
        this.lbCancel.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 34);
        // With no AddImageURL in the settings, the add row falls back to the bundled add.png
        // image.
        if (!string.IsNullOrEmpty(lookup.AddImageURL))
        {
            this.imgAdd.ImageUrl = this.lookup.AddImageURL;
        }
        else
        {
            this.imgAdd.ImageUrl = "pagecontent/img/add.png";
        }
        if (!string.IsNullOrEmpty(this.lookup.AddText))
        {
            this.lblNewCustomer.Text = this.lookup.AddText;
        }
        else
        {
            this.lblNewCustomer.Text = "";
        }
        this.lblSearchInformation.Text = this.lookup.SearchInformation;
        if (lookup.Type == MelriRa.clLookup.LookupType.KEY)
        {
            this.lblProject.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 85);
            this.lblModuleId.Text = SelvaLix.Impl.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 46);

            // The key radio list needs at least two items. Selecting the second one by default
            // makes FillGrid add its "not locked and tries left" filter on the first load.
            this.rblKeys.Items[0].Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 601);
            this.rblKeys.Items[1].Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 602);
            this.rblKeys.Items[1].Selected = true;

            // Fills the project combo for the logged-in user before any preselection, because the
            // selection below can only pick items that already exist.
            lpwebfrontend.FillProjectCombo(this.ddlProject, false, true, true, false, true, lpwebfrontend.userloggedin);

            try
            {
                // Preselection only happens when the settings name a project. Otherwise both
                // combos stay enabled and the module combo is not filled here.
                if (!string.IsNullOrEmpty((string)lookup.Projectname))
                {
                    this.ddlProject.SelectedValue = (string)lookup.Projectname;
                    // When direct value selection does not match, the loop matches on either text
                    // or value. This lets a project given by its description still be selected.
                    if (this.ddlProject.SelectedValue != (string)lookup.Projectname)
                    {
                        foreach (ListItem item in ddlProject.Items)
                        {
                            if (item.Text == (string)lookup.Projectname | item.Value == (string)lookup.Projectname)
                            {
                                item.Selected = true;
                            }
                            else
                            {
                                item.Selected = false;
                            }
                        }
                    }

                    // "%" is the wildcard entry. The combo is locked only when a concrete project
                    // ended up selected, so the user cannot widen a lookup that was bound to one
                    // project.
                    if (!string.IsNullOrEmpty(this.ddlProject.SelectedValue) && this.ddlProject.SelectedValue != "%")
                    {
                        this.ddlProject.Enabled = false;
                    }

                    // The module combo is filled for the project found by id or description. It is
                    // filled after the project choice, because its items depend on that project.
                    lpwebfrontend.FillModuleCombo(this.ddlModuleId, SelvaLix.service.ASConfiguration.Projects.getProjectByIdOrDesc((string)lookup.Projectname), false, false);

                    // Module preselection uses the same value-then-text-or-value matching as the
                    // project combo. The combo is locked only for a concrete, non-wildcard module.
                    this.ddlModuleId.SelectedValue = (string)lookup.ModuleId;
                    if (this.ddlModuleId.SelectedValue != (string)lookup.ModuleId)
                    {
                        foreach (ListItem item in ddlModuleId.Items)
                        {
                            if (item.Text == (string)lookup.ModuleId | item.Value == (string)lookup.ModuleId)
                            {
                                item.Selected = true;
                            }
                            else
                            {
                                item.Selected = false;
                            }
                        }
                    }


                    if (!string.IsNullOrEmpty(this.ddlModuleId.SelectedValue) && this.ddlModuleId.SelectedValue != "%")
                    {
                        this.ddlModuleId.Enabled = false;
                    }

                }
            }
            catch (Exception)
            {
            }

            // "inherit" undoes any earlier display:none, so for KEY lookups the project, module
            // and key rows are shown.
            this.trProject.Style[HtmlTextWriterStyle.Display] = "inherit";
            this.trModuleId.Style[HtmlTextWriterStyle.Display] = "inherit";
            this.trKeys.Style[HtmlTextWriterStyle.Display] = "inherit";
        }
        else if (lookup.Type == MelriRa.clLookup.LookupType.LICENSE)
        {
            this.trProject.Style[HtmlTextWriterStyle.Display] = "none";
            this.trModuleId.Style[HtmlTextWriterStyle.Display] = "none";
            this.trKeys.Style[HtmlTextWriterStyle.Display] = "none";
        }
        else
        {
            // Lookup types other than KEY and LICENSE get no search controls at all. Their grid
            // shows whatever the default parameter values return.
            this.trProject.Style[HtmlTextWriterStyle.Display] = "none";
            this.trModuleId.Style[HtmlTextWriterStyle.Display] = "none";
            this.trKeys.Style[HtmlTextWriterStyle.Display] = "none";
            this.lblSearchInformation.Style[HtmlTextWriterStyle.Display] = "none";
            this.tbSearchvalue.Style[HtmlTextWriterStyle.Display] = "none";
            this.imgbtnSearch.Style[HtmlTextWriterStyle.Display] = "none";
        }

    }

    /// <summary>
    /// Builds the select command and binds the grid for the current type. Parameters are added only
    /// when missing, so a value already set by imgbtnSearch_Click wins over the defaults.
    /// Exceptions are logged and end with txtStatus set to "done" instead of propagating.
    /// </summary>
    private void FillGrid()
    {
        try
        {
            // Always restarts from the configured statement, so the key filter appended below is
            // applied once per call and never stacked on an earlier version.
            this.lookupSelect.CommandText = lookup.SQLStatement;

            if (!this.lookupSelect.Parameters.Contains("Lookup"))
            {
                this.lookupSelect.Parameters.Add("Lookup", MySqlDbType.VarChar);
                if (!string.IsNullOrEmpty(this.lookup.DefaultSearch))
                {
                    // The search is a LIKE pattern with wildcards on both sides. For example,
                    // DefaultSearch " 4711 " becomes "%4711%", while the text box keeps the
                    // untrimmed value.
                    this.lookupSelect.Parameters["Lookup"].Value = "%" + this.lookup.DefaultSearch.Trim() + "%";
                    this.tbSearchvalue.Text = this.lookup.DefaultSearch;
                }
                else
                {
                    // Gleich alle anzeigen
                    this.lookupSelect.Parameters["Lookup"].Value = "%";
                }
            }

            // ProjectId is bound only when the statement mentions @ProjectId. KEY lookups take the
            // combo value, which may be the "%" wildcard. Other types resolve Projectname by id or
            // description, and use "%" when it is empty.
            if (!(this.lookupSelect.CommandText.IndexOf("@ProjectId") == -1))
            {
                if (!(this.lookupSelect.Parameters.Contains("ProjectId")))
                {
                    this.lookupSelect.Parameters.Add("ProjectId", MySqlDbType.VarChar);

                    if (lookup.Type == MelriRa.clLookup.LookupType.KEY)
                    {
                        this.lookupSelect.Parameters["ProjectId"].Value = this.ddlProject.SelectedValue;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(lookup.Projectname))
                        {
                            this.lookupSelect.Parameters["ProjectId"].Value = SelvaLix.service.ASConfiguration.Projects.getProjectByIdOrDesc(lookup.Projectname).Projectname;
                        }
                        else
                        {
                            this.lookupSelect.Parameters["ProjectId"].Value = "%";
                        }
                    }
                }

            }

            // ModuleId follows the same rule: it is bound only if the SQL uses @ModuleId. It is
            // translated through AcquireModuleID when set, and is "%" otherwise.
            if (!(this.lookupSelect.CommandText.IndexOf("@ModuleId") == -1))
            {
                if (!(this.lookupSelect.Parameters.Contains("ModuleId")))
                {
                    this.lookupSelect.Parameters.Add("ModuleId", MySqlDbType.VarChar);

                    if (!string.IsNullOrEmpty(this.lookup.ModuleId))
                    {
                        this.lookupSelect.Parameters["ModuleId"].Value = LPWebFrontend.AcquireModuleID(this.lookup.ModuleId);
                    }
                    else
                    {
                        this.lookupSelect.Parameters["ModuleId"].Value = "%";
                    }
                }

            }


            // With the second radio item selected, the statement is narrowed to rows whose
            // IsLocked is 0 or null and whose Tries is 0, or less than MaxTries. A missing
            // MaxTries counts as 1, so a row with Tries 1 and MaxTries null is dropped.
            if (lookup.Type == MelriRa.clLookup.LookupType.KEY)
            {
                if (this.rblKeys.Items[1].Selected == true)
                {
                    // The condition starts with AND, so the configured statement must already have
                    // a WHERE clause. The search is case-sensitive: lower-case "group by" is tried
                    // first, then upper-case "ORDER BY", and otherwise the condition is appended
                    // at the end.
                    if (!(this.lookupSelect.CommandText.IndexOf("group by") == -1))
                    {
                        // String.Replace changes every occurrence, so a statement with several
                        // "group by" texts gets the condition before each of them.
                        this.lookupSelect.CommandText = this.lookupSelect.CommandText.Replace("group by", " AND (ifnull(A.IsLocked,0)) = 0 AND (ifnull(A.Tries, 0) = 0 or ifnull(A.MaxTries, 1) > ifnull(A.Tries, 0)) group by");
                    }
                    else if (!(this.lookupSelect.CommandText.IndexOf("ORDER BY") == -1))
                    {
                        this.lookupSelect.CommandText = this.lookupSelect.CommandText.Replace("ORDER BY", " AND (ifnull(A.IsLocked,0)) = 0 AND (ifnull(A.Tries, 0) = 0 or ifnull(A.MaxTries, 1) > ifnull(A.Tries, 0)) ORDER BY");
                    }
                    else
                    {
                        this.lookupSelect.CommandText += " AND (ifnull(A.IsLocked,0)) = 0 AND (ifnull(A.Tries, 0) = 0 or ifnull(A.MaxTries, 1) > ifnull(A.Tries, 0))";
                    }
                }
                else // alle anzeigen
                {
                }
            }


            // The live parameter collection goes to session, while the connection string and final
            // SQL go to view state. These must be stored before DataBind below, because DataBind
            // triggers the BeforePerformDataSelect handler that reads them.
            this.Session["SelectParameters"] = (MySqlParameterCollection)lookupSelect.Parameters;

            // The connection string is taken by name from web.config. A name missing there gives a
            // null entry and throws, which ends in this method's catch.
            this.ViewState["ConnectionString"] = WebConfigurationManager.ConnectionStrings[lookup.ConnectionStringName].ConnectionString;
            this.ViewState["SelectCommand"] = this.lookupSelect.CommandText;

            if (lookup.Type == MelriRa.clLookup.LookupType.KEY)
            {
                gvdevexLookup.Visible = false;
                gvLicenseLookUp.Visible = false;
                // Binding runs gvKeyLookUp_BeforePerformDataSelect, which wires
                // SqlDataSourceForKeyLookUp to the state stored above.
                this.gvKeyLookUp.DataBind();

                lpwebfrontend.SetGridTheme(this.gvKeyLookUp);

                DataFields dfields = lookup.SearchFields;
                Session["LookUpDataFields"] = dfields;

                // Each grid column is matched case-insensitively against the configured search
                // fields by FieldName; on a match it takes their caption and visibility. Date
                // columns filter and sort by value, not display text. The user's date format is
                // mapped to .NET patterns, so "DD.MM.YYYY" becomes "dd.MM.yyyy".
                foreach (GridViewDataColumn item in this.gvKeyLookUp.Columns)
                {
                    bool fieldfound = false;
                    foreach (DataField item2 in dfields)
                    {
                        if (item.FieldName.Equals(item2.Field, StringComparison.InvariantCultureIgnoreCase))
                        {
                            fieldfound = true;
                            item.Caption = item2.Caption;
                            item.Visible = item2.VisibleInGrid;
                            item.Settings.FilterMode = ColumnFilterMode.DisplayText;
                            item.Settings.SortMode = DevExpress.XtraGrid.ColumnSortMode.DisplayText;
                            if (item2.DataType == TypeCode.DateTime)
                            {
                                item.Settings.FilterMode = ColumnFilterMode.Value;
                                item.Settings.SortMode = DevExpress.XtraGrid.ColumnSortMode.Value;
                                if (lpwebfrontend.userloggedin != null)
                                {
                                    item.PropertiesEdit.DisplayFormatString = lpwebfrontend.userloggedin.User.DateFormat.Replace("YYYY", "yyyy").Replace("DD", "dd");
                                }
                                else
                                {
                                    item.PropertiesEdit.DisplayFormatString = "yyyy-MM-dd";
                                }
                            }
                        }
                    }
                    // Columns not listed in the search fields are hidden, unless they have no
                    // FieldName at all; those stay visible.
                    if (!fieldfound)
                    {
                        item.Visible = string.IsNullOrEmpty(item.FieldName);// This one is not hidden
                    }
                }

                // PageSize comes from the user's GridRowCount when it is positive, and is 25
                // otherwise.
                if (lpwebfrontend.userloggedin.User.GridRowCount > 0)
                {
                    gvKeyLookUp.SettingsPager.PageSize = Convert.ToInt32(lpwebfrontend.userloggedin.User.GridRowCount);
                }
                else
                {
                    gvKeyLookUp.SettingsPager.PageSize = 25;
                }

                // Small results, under 10 rows, drop the search panel, group panel and filter row.
                // The pager is hidden only when one page holds them all: page size 25 with 8 rows
                // hides it, while page size 5 with 8 rows keeps it.
                if (this.gvKeyLookUp.VisibleRowCount < 10)
                {
                    this.gvKeyLookUp.SettingsSearchPanel.Visible = false;
                    this.gvKeyLookUp.Settings.ShowGroupPanel = false;
                    if (!(gvKeyLookUp.SettingsPager.PageSize < gvKeyLookUp.VisibleRowCount))
                    {
                        this.gvKeyLookUp.SettingsPager.Visible = false;
                    }
                    this.gvKeyLookUp.Settings.ShowFilterRow = false;
                }
                else
                {
                    // Key and license grids keep the search panel hidden even for large results.
                    // Only the default grid below turns it on.
                    this.gvKeyLookUp.SettingsSearchPanel.Visible = false;
                    this.gvKeyLookUp.Settings.ShowGroupPanel = true;
                    this.gvKeyLookUp.SettingsPager.Visible = true;
                    this.gvKeyLookUp.Settings.ShowFilterRow = true;
                }

                // Indexing by name requires an "EntryKey" column in the grid markup; otherwise
                // this throws and the catch logs it.
                this.gvKeyLookUp.Columns["EntryKey"].CellStyle.Wrap = DevExpress.Utils.DefaultBoolean.False;

            }
            else if (lookup.Type == MelriRa.clLookup.LookupType.LICENSE)
            {
                gvdevexLookup.Visible = false;
                gvKeyLookUp.Visible = false;
                this.gvLicenseLookUp.DataBind();

                lpwebfrontend.SetGridTheme(this.gvLicenseLookUp);

                DataFields dfields = lookup.SearchFields;
                Session["LookUpDataFields"] = dfields;

                foreach (GridViewDataColumn item in this.gvLicenseLookUp.Columns)
                {
                    bool fieldfound = false;
                    foreach (DataField item2 in dfields)
                    {
                        if (item.FieldName.Equals(item2.Field, StringComparison.InvariantCultureIgnoreCase))
                        {
                            fieldfound = true;
                            item.Caption = item2.Caption;
                            item.Visible = item2.VisibleInGrid;
                            item.Settings.FilterMode = ColumnFilterMode.DisplayText;
                            item.Settings.SortMode = DevExpress.XtraGrid.ColumnSortMode.DisplayText;
                            if (item2.DataType == TypeCode.DateTime)
                            {
                                item.Settings.FilterMode = ColumnFilterMode.Value;
                                item.Settings.SortMode = DevExpress.XtraGrid.ColumnSortMode.Value;
                                if (lpwebfrontend.userloggedin != null)
                                {
                                    item.PropertiesEdit.DisplayFormatString = lpwebfrontend.userloggedin.User.DateFormat.Replace("YYYY", "yyyy").Replace("DD", "dd");
                                }
                                else
                                {
                                    item.PropertiesEdit.DisplayFormatString = "yyyy-MM-dd";
                                }
                            }
                        }
                    }
                    if (!fieldfound)
                    {
                        item.Visible = string.IsNullOrEmpty(item.FieldName);// This one is not hidden
                    }
                }

                if (lpwebfrontend.userloggedin.User.GridRowCount > 0)
                {
                    gvLicenseLookUp.SettingsPager.PageSize = Convert.ToInt32(lpwebfrontend.userloggedin.User.GridRowCount);
                }
                else
                {
                    gvLicenseLookUp.SettingsPager.PageSize = 25;
                }

                if (this.gvLicenseLookUp.VisibleRowCount < 10)
                {
                    this.gvLicenseLookUp.SettingsSearchPanel.Visible = false;
                    this.gvLicenseLookUp.Settings.ShowGroupPanel = false;
                    if (!(gvLicenseLookUp.SettingsPager.PageSize < gvLicenseLookUp.VisibleRowCount))
                    {
                        this.gvLicenseLookUp.SettingsPager.Visible = false;
                    }

                    this.gvLicenseLookUp.Settings.ShowFilterRow = false;
                }
                else
                {
                    this.gvLicenseLookUp.SettingsSearchPanel.Visible = false;
                    this.gvLicenseLookUp.Settings.ShowGroupPanel = true;
                    this.gvLicenseLookUp.SettingsPager.Visible = true;
                    this.gvLicenseLookUp.Settings.ShowFilterRow = true;
                }

                this.gvLicenseLookUp.Columns["EntryKey"].CellStyle.Wrap = DevExpress.Utils.DefaultBoolean.False;
            }
            else
            {
                // The default grid keys rows on idCustomerInfo, the same field its company-name
                // link passes back.
                this.gvdevexLookup.KeyFieldName = "idCustomerInfo";
                this.gvKeyLookUp.Visible = false;
                this.gvLicenseLookUp.Visible = false;
                this.gvdevexLookup.DataBind();

                lpwebfrontend.SetGridTheme(this.gvdevexLookup);

                DataFields dfields = lookup.SearchFields;
                Session["LookUpDataFields"] = dfields;

                foreach (GridViewDataColumn item in this.gvdevexLookup.Columns)
                {
                    bool fieldfound = false;
                    foreach (DataField item2 in dfields)
                    {
                        if (item.FieldName.Equals(item2.Field, StringComparison.InvariantCultureIgnoreCase))
                        {
                            fieldfound = true;
                            item.Caption = item2.Caption;
                            item.Visible = item2.VisibleInGrid;
                            item.Settings.FilterMode = ColumnFilterMode.DisplayText;
                            item.Settings.SortMode = DevExpress.XtraGrid.ColumnSortMode.DisplayText;
                            if (item2.DataType == TypeCode.DateTime)
                            {
                                item.Settings.FilterMode = ColumnFilterMode.Value;
                                item.Settings.SortMode = DevExpress.XtraGrid.ColumnSortMode.Value;
                                if (lpwebfrontend.userloggedin != null)
                                {
                                    item.PropertiesEdit.DisplayFormatString = lpwebfrontend.userloggedin.User.DateFormat.Replace("YYYY", "yyyy").Replace("DD", "dd");
                                }
                                else
                                {
                                    item.PropertiesEdit.DisplayFormatString = "yyyy-MM-dd";
                                }
                            }
                        }
                    }
                    if (!fieldfound)
                    {
                        item.Visible = string.IsNullOrEmpty(item.FieldName);// This one is not hidden
                    }
                }

                if (lpwebfrontend.userloggedin.User.GridRowCount > 0)
                {
                    gvdevexLookup.SettingsPager.PageSize = Convert.ToInt32(lpwebfrontend.userloggedin.User.GridRowCount);
                }
                else
                {
                    gvdevexLookup.SettingsPager.PageSize = 25;
                }

                if (this.gvdevexLookup.VisibleRowCount < 10)
                {
                    this.gvdevexLookup.SettingsSearchPanel.Visible = false;
                    this.gvdevexLookup.Settings.ShowGroupPanel = false;
                    if (!(gvdevexLookup.SettingsPager.PageSize < gvdevexLookup.VisibleRowCount))
                    {
                        this.gvdevexLookup.SettingsPager.Visible = false;
                    }
                    this.gvdevexLookup.Settings.ShowFilterRow = false;
                }
                else
                {
                    this.gvdevexLookup.SettingsSearchPanel.Visible = true;
                    this.gvdevexLookup.Settings.ShowGroupPanel = true;
                    this.gvdevexLookup.SettingsPager.Visible = true;
                    this.gvdevexLookup.Settings.ShowFilterRow = true;
                }
            }


        }
        catch (Exception ex)
        {
            // A failure sets the same "done" status that a completed selection sets.
            log.Error("Error while filling the LookUp Grid: ", ex);
            this.txtStatus.Text = "done";
        }
    }

    /// <summary>
    /// Builds the form for adding a new entry from the settings' Columns and Rows. Rows is
    /// enumerated whenever Columns is non-null, so both are expected together. Without Columns the
    /// add row is hidden.
    /// </summary>
    private void FillNew()
    {
        if ((lookup.Columns != null))
        {
            // Clearing first keeps columns and rows from a previous build from being added twice.
            this.ddmbNewFields.Clear();
            this.ddmbNewFields.HeaderText = "";
            this.ddmbNewFields.RowStyle = "height: 18px;";
            this.ddmbNewFields.AlternateRowStyle = "height: 18px;";
            this.ddmbNewFields.TableStyle = "vertical-align: top; overflow: hidden;";
            foreach (ddmbColumn item in lookup.Columns)
            {
                this.ddmbNewFields.AddColumn(item);
            }

            foreach (ddmbRow item in lookup.Rows)
            {
                this.ddmbNewFields.AddRow(item);
            }

            // GenerateMultiBox runs after all columns and rows are added, so the generated form
            // contains all of them.
            this.ddmbNewFields.GenerateMultiBox();
        }
        else
        {
            this.trAdd.Style.Add("display", "none");
        }
    }

    /// <summary>
    /// Handles every request. It first reads any selection passed back as MKWebRF_ parameters. The
    /// grids and labels are built only on the first GET while the status is not yet "done".
    /// PrepareJSWithClientIds runs on all requests that have a front-end context.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            lookup = Session["LookupSettings"] as clLookup;
            lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];

            this.lblError.Visible = false;
            // The result is discarded here. A ThreadAbortException raised while ending the request
            // is rethrown by the handler below rather than logged.
            IsUserValid(lpwebfrontend, "no");

            if (lpwebfrontend != null)
            {
                if (lookup != null)
                {
                    // Request.Params includes the query string, so a link such as
                    // MKWebRF_idCustomerInfo=42 with RequestedField "idCustomerInfo" sets Result
                    // to "42" and marks the lookup done.
                    if (!string.IsNullOrEmpty(Request.Params["MKWebRF_" + lookup.RequestedField]))
                    {
                        lookup.Result = Request.Params["MKWebRF_" + lookup.RequestedField].ToString();
                        txtStatus.Text = "done";
                    }
                    // DisplayField works like RequestedField but fills DisplayResult and does not
                    // change the status.
                    if (!string.IsNullOrEmpty(Request.Params["MKWebRF_" + lookup.DisplayField]))
                    {
                        lookup.DisplayResult = Request.Params["MKWebRF_" + lookup.DisplayField].ToString();
                    }
                }

                // Postbacks and grid callbacks skip rebuilding; the grids re-query through their
                // BeforePerformDataSelect handlers from view state and session.
                if (!IsPostBack)
                {
                    // "done" at this point means a selection arrived in this request. In that case
                    // the page hides every search control and grid instead of loading data.
                    if (this.txtStatus.Text != "done")
                    {
                        this.txtStatus.Text = "select";
                        FillLabels();
                        FillGrid();
                        FillNew();
                        // The type is echoed into a hidden field for client-side use. This needs a
                        // non-null lookup; otherwise the outer catch logs the exception and shows
                        // the error label.
                        this.hfType.Value = lookup.Type.ToString();
                        if (lookup.Type == MelriRa.clLookup.LookupType.CAR)
                        {
                            // For CAR lookups, the add row follows the "car" permission check.
                            // Removing the display style also undoes any hiding that FillNew
                            // applied.
                            bool toCheck = this.IsUserValid(lpwebfrontend, "car");
                            if (toCheck.Equals(false))
                                this.trAdd.Style.Add("display", "none");
                            else
                                this.trAdd.Style.Remove("display");
                        }
                    }
                    else
                    {
                        // backfill
                        this.trProject.Style[HtmlTextWriterStyle.Display] = "none";
                        this.trModuleId.Style[HtmlTextWriterStyle.Display] = "none";
                        this.trKeys.Style[HtmlTextWriterStyle.Display] = "none";
                        this.lblSearchInformation.Style[HtmlTextWriterStyle.Display] = "none";
                        this.tbSearchvalue.Style[HtmlTextWriterStyle.Display] = "none";
                        this.imgbtnSearch.Style[HtmlTextWriterStyle.Display] = "none";
                        this.gvdevexLookup.Visible = false;
                        this.gvKeyLookUp.Visible = false;
                        this.gvLicenseLookUp.Visible = false;
                    }
                }

                lpwebfrontend.PrepareJSWithClientIds(this.Page);
            }
            else
            {
                // Without a front-end context in session, nothing is built and the lookup is
                // reported as done.
                this.txtStatus.Text = "done";
            }
        }
        catch (System.Threading.ThreadAbortException)
        {
            // the redirect to Login or Start ends the request
            throw;
        }
        catch (Exception ex)
        {
            log.Error("LookUp.Page_Load causes an exception: ", ex);
            // The error text is looked up in the user's language and shown in place of the page
            // content.
            this.lblError.Text = SelvaLix.service.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            this.lblError.Visible = true;
        }
    }

    /// <summary>
    /// Runs on postback after Page_Load, with a fresh lookupSelect. A valid search sets the Lookup
    /// parameter before FillGrid, so FillGrid's default value is not applied.
    /// </summary>
    protected void imgbtnSearch_Click(object sender, System.Web.UI.ImageClickEventArgs e)
    {
        String search = this.tbSearchvalue.Text.Trim();
        // If the text fails validation, the parameter stays unset and FillGrid falls back to
        // DefaultSearch or "%".
        if (validate.IsUserInputValid(search, "Suche", TypeCode.String))
        {
            if (!this.lookupSelect.Parameters.Contains("Lookup"))
            {
                this.lookupSelect.Parameters.Add("Lookup", MySqlDbType.VarChar);
            }
            // An empty search matches everything with "%". Otherwise the text is wrapped in
            // wildcards: "abc" becomes "%abc%".
            this.lookupSelect.Parameters["Lookup"].Value = String.IsNullOrEmpty(search) ? "%" : "%" + search + "%";
        }

        this.lookupSelect.CommandText = lookup.SQLStatement;

        try
        {
            FillGrid();
        }
        catch (Exception ex)
        {
            log.Error("Error while executing the search statement: " + lookup.SQLStatement);
            log.Error("", ex);
            this.lblError.Text = "Fehler beim ausführen der SQL Anweisung: " + lookup.SQLStatement;
            this.lblError.Visible = true;
        }
    }

    /// <summary>
    /// Copies the entered rows back into the settings by index, so lookup.Rows needs at least as
    /// many entries as the multibox. RequestedField "newitem" together with the "done" status marks
    /// a new-entry result rather than a picked row.
    /// </summary>
    protected void lbSave_Click(object sender, EventArgs e)
    {
        for (int i = 0; i <= ddmbNewFields.Rows.Count - 1; i++)
        {
            lookup.Rows[i] = ddmbNewFields.Rows[i] as MelriRa.ddmbRow;
        }

        lookup.RequestedField = "newitem";
        txtStatus.Text = "done";

    }

    /// <summary>
    /// Fires before the default grid fetches data, both on the DataBind in FillGrid and on later
    /// callbacks such as paging or sorting. Nothing is wired until FillGrid has stored the
    /// connection string in view state.
    /// </summary>
    protected void gvdevexLookup_BeforePerformDataSelect(object sender, EventArgs e)
    {
        try
        {
            if (this.ViewState["ConnectionString"] != null)
            {
                this.gvdevexLookup.DataSourceID = "SqlDataSourceForLookUp";
                // Parameter transfer
                MySqlParameterCollection param = (MySqlParameterCollection)Session["SelectParameters"];
                // Clearing before adding keeps callbacks from accumulating duplicate select
                // parameters.
                this.SqlDataSourceForLookUp.SelectParameters.Clear();
                foreach (MySqlParameter item in param)
                {
                    // Each MySqlParameter becomes a string-valued data-source parameter that keeps
                    // its DbType. A parameter whose Value is null throws at ToString, which the
                    // catch logs.
                    SqlDataSourceForLookUp.SelectParameters.Add(item.ParameterName, item.DbType, item.Value.ToString());
                }
                SqlDataSourceForLookUp.ConnectionString = Convert.ToString(ViewState["ConnectionString"]);
                // Naming the MySQL provider makes the SqlDataSource use the MySQL client factory
                // rather than the default SQL Server one.
                SqlDataSourceForLookUp.ProviderName = "MySql.Data.MySqlClient";
                SqlDataSourceForLookUp.SelectCommand = Convert.ToString(ViewState["SelectCommand"]);
                DevExpress.Web.ASPxGridView gridView = (DevExpress.Web.ASPxGridView)sender;
            }
        }
        catch (Exception ex)
        {
            log.Error("gvdevexLookup_BeforePerformDataSelect caused exception" + ex);
        }
    }

    /// <summary>
    /// Initializes the company-name link in each default-grid row. The anchor shows CompanyName and
    /// points back to this page with the row's idCustomerInfo and CompanyName as MKWebRF_
    /// parameters plus the page index. Page_Load then reads whichever of them the settings request.
    /// </summary>
    protected void OnCompanyNameLinkInit(object sender, EventArgs e)
    {
        try
        {
            var link = sender as HtmlAnchor;
            // The anchor must sit inside a grid data-item template. Otherwise the container is
            // null, and the resulting exception is logged.
            GridViewDataItemTemplateContainer container = link.NamingContainer as GridViewDataItemTemplateContainer;
            link.InnerText = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "CompanyName"));

            string _idCustomerInfo = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "idCustomerInfo"));
            string _CompanyName = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "CompanyName"));

            link.Attributes["href"] = "~/" + "Lookup.aspx" + "?" +
                                        "MKWebRF_idCustomerInfo=" + _idCustomerInfo +
                                        "&MKWebRF_CompanyName=" + _CompanyName +
                                        " & PI=" + container.Grid.PageIndex.ToString();
        }
        catch (Exception ex)
        {
            log4net.ILog logger = log;
            logger.Error("OnCompanyNameLinkInit Caused Exception" + ex);
        }
    }

    protected void gvKeyLookUp_BeforePerformDataSelect(object sender, EventArgs e)
    {
        try
        {
            if (this.ViewState["ConnectionString"] != null)
            {
                this.gvKeyLookUp.DataSourceID = "SqlDataSourceForKeyLookUp";
                // Parameter transfer
                MySqlParameterCollection param = (MySqlParameterCollection)Session["SelectParameters"];
                this.SqlDataSourceForKeyLookUp.SelectParameters.Clear();
                foreach (MySqlParameter item in param)
                {
                    SqlDataSourceForKeyLookUp.SelectParameters.Add(item.ParameterName, item.DbType, item.Value.ToString());
                }
                SqlDataSourceForKeyLookUp.ConnectionString = Convert.ToString(ViewState["ConnectionString"]);
                SqlDataSourceForKeyLookUp.ProviderName = "MySql.Data.MySqlClient";
                SqlDataSourceForKeyLookUp.SelectCommand = Convert.ToString(ViewState["SelectCommand"]);
                DevExpress.Web.ASPxGridView gridView = (DevExpress.Web.ASPxGridView)sender;
            }
        }
        catch (Exception ex)
        {
            log.Error("gvKeyLookUp_BeforePerformDataSelect caused exception" + ex);
        }
    }

    /// <summary>
    /// Adjusts the display text of each key-grid cell using the field definitions stored in session
    /// by FillGrid. Configured value mappings are applied first. Then Created is shown in the
    /// user's time zone, and an empty MaxTries is replaced by the project's configured limit.
    /// </summary>
    protected void gvKeyLookUp_CustomColumnDisplayText(object sender, ASPxGridViewColumnDisplayTextEventArgs e)
    {
        try
        {
            if (Session["LookUpDataFields"] != null)
            {
                DataFields dfields = (DataFields)Session["LookUpDataFields"];

                WebProject wp;
                // Daten von calue holen
                string _Projectname = Convert.ToString(gvKeyLookUp.GetRowValues(e.VisibleIndex, "Projectname"));

                foreach (DataField item in dfields)
                {
                    if (item.ManipulationData.Count > 0)
                    {
                        if (item.Field == e.Column.FieldName)
                        {
                            for (int i = 0; i < item.ManipulationData.Count; i++)
                            {
                                // A raw value equal to a mapping's DatabaseValue gets that
                                // mapping's display. When several mappings match, the last one
                                // wins, because the loop does not stop.
                                if (Convert.ToString(e.Value) == item.ManipulationData[i].DatabaseValue)
                                {
                                    if (item.ManipulationData[i].IsDepending)
                                    {
                                        // Dependent ModuleId mappings first show the raw value.
                                        // That is replaced by the dependent item whose
                                        // DatabaseValue equals the row's project, so the same
                                        // module code can read differently per project.
                                        if (e.Column.FieldName == "ModuleId")// Zusatzangebot
                                        {
                                            e.DisplayText = item.ManipulationData[i].DatabaseValue;
                                            foreach (ManipulationItem item2 in item.ManipulationData[i].DependingField)
                                            {
                                                if (_Projectname == item2.DatabaseValue)
                                                {
                                                    e.DisplayText = item2.DisplayValue;
                                                }
                                            }

                                        }
                                        else
                                        {
                                            // Other dependent fields are resolved by
                                            // DB2DisplayValue, with the dependent field's
                                            // DataField passed as the second argument.
                                            e.DisplayText = item.ManipulationData.DB2DisplayValue(Convert.ToString(e.Value), item.ManipulationData[i].DependingField.DataField);
                                        }
                                    }
                                    else
                                        e.DisplayText = item.ManipulationData[i].DisplayValue;
                                }
                            }
                        }
                    }
                }

                if (e.Column.FieldName == "Created")
                {
                    if (!String.IsNullOrEmpty(Convert.ToString(e.Value)))
                    {
                        e.DisplayText = UserTimeZoneHelper.GetUserDate(Session, Convert.ToDateTime(e.Value));
                    }
                }

                // An empty MaxTries is filled from the project. Keytype "1" uses
                // NoOfAllowedKeyOccur and Keytype "2" uses NoOfAllowedEntryOccur; each shows "-1"
                // when its check is switched off. Other key types and unknown projects keep the
                // default text.
                if (e.Column.FieldName == "MaxTries")
                {
                    if (Convert.ToString(e.Value) == "")
                    {
                        wp = SelvaLix.service.ASConfiguration.Projects.getProjectByIdOrDesc(_Projectname);
                        string _KeyType = Convert.ToString(gvKeyLookUp.GetRowValues(e.VisibleIndex, "Keytype"));
                        if (wp != null)
                        {

                            if (_KeyType == "1")
                            {
                                if (wp.CheckActivationKeys)
                                {
                                    e.DisplayText = Convert.ToString(wp.NoOfAllowedKeyOccur);
                                }
                                else
                                {
                                    e.DisplayText = "-1";
                                }
                            }
                            else if (_KeyType == "2")
                            {
                                if (wp.CheckEntries)
                                {
                                    e.DisplayText = Convert.ToString(wp.NoOfAllowedEntryOccur);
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
        catch (Exception)
        {
            // The exception itself is not written to the log, only the handler name.
            log.Error("gvKeylist_CustomColumnDisplayText caused exception");
        }
    }

    /// <summary>
    /// Initializes the EntryKey link in each key-grid row. It shows the key and passes
    /// idWASActivation and EntryKey back to this page as MKWebRF_ parameters, in the same way as
    /// the company-name link.
    /// </summary>
    protected void OnEntryKeyLinkInit(object sender, EventArgs e)
    {
        try
        {
            var link = sender as HtmlAnchor;
            GridViewDataItemTemplateContainer container = link.NamingContainer as GridViewDataItemTemplateContainer;
            link.InnerText = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "EntryKey"));

            string _ActivationId = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "idWASActivation"));
            string _EntryKey = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "EntryKey"));

            link.Attributes["href"] = "~/" + "Lookup.aspx" + "?" +
                                        "MKWebRF_idWASActivation=" + _ActivationId +
                                        "&MKWebRF_EntryKey=" + _EntryKey +
                                        " & PI=" + container.Grid.PageIndex.ToString();
        }
        catch (Exception ex)
        {
            log4net.ILog logger = log;
            logger.Error("OnEntryKeyLinkInit Caused Exception" + ex);
        }
    }

    /// <summary>
    /// Initializes the license-name link in each license-grid row. It shows LVSName and passes
    /// idLicValueSet and LVSName back as MKWebRF_ parameters.
    /// </summary>
    protected void OnLicenseNameLinkInit(object sender, EventArgs e)
    {
        try
        {
            var link = sender as HtmlAnchor;
            GridViewDataItemTemplateContainer container = link.NamingContainer as GridViewDataItemTemplateContainer;
            link.InnerText = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "LVSName"));

            string _idLicValueSet = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "idLicValueSet"));
            string _LVSName = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "LVSName"));

            link.Attributes["href"] = "~/" + "Lookup.aspx" + "?" +
                                        "MKWebRF_idLicValueSet=" + _idLicValueSet +
                                        "&MKWebRF_LVSName=" + _LVSName +
                                        " & PI=" + container.Grid.PageIndex.ToString();
        }
        catch (Exception ex)
        {
            log4net.ILog logger = log;
            logger.Error("OnLicenseNameLinkInit Caused Exception: " + ex);
        }

    }

    /// <summary>
    /// Applies the same value-mapping rules as the key grid's display handler, including the
    /// per-project ModuleId mapping. The license grid has no Created or MaxTries special cases.
    /// </summary>
    protected void gvLicenseLookUp_CustomColumnDisplayText(object sender, ASPxGridViewColumnDisplayTextEventArgs e)
    {
        try
        {
            if (Session["LookUpDataFields"] != null)
            {
                DataFields dfields = (DataFields)Session["LookUpDataFields"];

                string _Projectname = Convert.ToString(gvLicenseLookUp.GetRowValues(e.VisibleIndex, "Projectname"));

                foreach (DataField item in dfields)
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
                                        if (e.Column.FieldName == "ModuleId")// Zusatzangebot
                                        {
                                            e.DisplayText = item.ManipulationData[i].DatabaseValue;
                                            foreach (ManipulationItem item2 in item.ManipulationData[i].DependingField)
                                            {
                                                if (_Projectname == item2.DatabaseValue)
                                                {
                                                    e.DisplayText = item2.DisplayValue;
                                                }
                                            }

                                        }
                                        else
                                        {
                                            e.DisplayText = item.ManipulationData.DB2DisplayValue(Convert.ToString(e.Value), item.ManipulationData[i].DependingField.DataField);
                                        }
                                    }
                                    else
                                        e.DisplayText = item.ManipulationData[i].DisplayValue;
                                }
                            }
                        }
                    }
                }

            }
        }
        catch (Exception ex)
        {
            log4net.ILog logger = log;
            logger.Error("gvLicenseLookUp_CustomColumnDisplayText caused exception: " + ex);
        }
    }

    /// <summary>
    /// Wires SqlDataSourceForLicenseLookUp from the view state and session values stored by
    /// FillGrid before each data fetch. It uses the same parameter copying as the other two grids.
    /// </summary>
    protected void gvLicenseLookUp_BeforePerformDataSelect(object sender, EventArgs e)
    {
        try
        {
            if (this.ViewState["ConnectionString"] != null)
            {
                this.gvLicenseLookUp.DataSourceID = "SqlDataSourceForLicenseLookUp";
                // Parameter transfer
                MySqlParameterCollection param = (MySqlParameterCollection)Session["SelectParameters"];
                this.SqlDataSourceForLicenseLookUp.SelectParameters.Clear();
                foreach (MySqlParameter item in param)
                {
                    SqlDataSourceForLicenseLookUp.SelectParameters.Add(item.ParameterName, item.DbType, item.Value.ToString());
                }
                SqlDataSourceForLicenseLookUp.ConnectionString = Convert.ToString(ViewState["ConnectionString"]);
                SqlDataSourceForLicenseLookUp.ProviderName = "MySql.Data.MySqlClient";
                SqlDataSourceForLicenseLookUp.SelectCommand = Convert.ToString(ViewState["SelectCommand"]);
                DevExpress.Web.ASPxGridView gridView = (DevExpress.Web.ASPxGridView)sender;
            }
        }
        catch (Exception ex)
        {
            log4net.ILog logger = log;
            logger.Error("gvLicenseLookUp_BeforePerformDataSelect caused exception" + ex);
        }
    }
}
