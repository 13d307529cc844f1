/*
 * Code-behind event handlers for a page that shows license files and activation requests in
 * DevExpress grids and lets the user export, lock and mass-delete keys. The
 * CustomColumnDisplayText handlers first map raw cell values to display text using the
 * manipulation rules held by the LPWebFrontend object in Session. They then override the lock,
 * date and MaxTries columns. Template Init handlers read the current row through the template
 * container to set image visibility, link targets and checkbox state. Abusive-usage and notice id
 * lists are cached application-wide and reloaded after ClearList removes them. The mass-delete
 * callback reports its result to the client through JSProperties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using MKWeb;
using System.Data.SqlTypes;
using log4net;
using SelvaLix.service;
using SelvaLix.data;
using MelriRa;
using MelriRa.helper;
using System.Web.UI.HtmlControls;
using MKDataManipulation;
using System.Resources;
using SelvaLix.Localization;
using SelvaLix.Impl;
using DevExpress.Web;


public partial class ManageActivations : ActivationServerPage
{
    #region Events

    #region GridEvents
        #region Manage Activation/Request View

        #region CustomColumnDisplayText

        /// <summary>
        /// OnCustomColumnDisplayText event for License Files Manage Activation View.
        /// custom manipulation methods are placed
        /// </summary>
        /// <param name="sender">
        /// grid
        /// </param>
        /// <param name="e">
        /// EventArgs
        /// </param>
        protected void gvLicenseFiles_CustomColumnDisplayText(object sender, ASPxGridViewColumnDisplayTextEventArgs e)
        {
            // Any exception is logged and swallowed, so the cell keeps whatever DisplayText was
            // set before the failure instead of breaking the grid render.
            try
            {
                // The lpwebfrontend field can be unset on this request, so it is restored from
                // Session; if Session holds none, the next line throws and the catch logs it.
                if (this.lpwebfrontend == null)
                {
                    this.lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];
                }

                // The project name is read once per cell because ModuleID lookups and the MaxTries
                // fallback both depend on the row's project.
                MKWeb.DataFields licences = this.lpwebfrontend.LicenseFileFields;
                string projectName = Convert.ToString(this.gvLicenseFiles.GetRowValues(e.VisibleIndex, "Projectname"));

                // Only fields that have manipulation rules and whose name matches the column
                // (ignoring case) are used; when several rules match the value, the last one wins
                // because each overwrites DisplayText.
                foreach (DataField entry in licences)
                {
                    // manipulating data after tryoing to convert using the datamanipulationxml-file from WebTemplate
                       if (entry.ManipulationData.Count > 0)
                    {

                        if (entry.Field.Equals(e.Column.FieldName, StringComparison.InvariantCultureIgnoreCase))
                            {
                            for (int i = 0; i < entry.ManipulationData.Count; i++)
                               {
                                // Matching compares the cell's string form exactly with the rule's
                                // DatabaseValue, so case or whitespace differences leave the raw
                                // value shown.
                                if (Convert.ToString(e.Value) == entry.ManipulationData[i].DatabaseValue)
                                   {
                                    if (entry.ManipulationData[i].IsDepending)
                                       {
                                        // For ModuleID the text starts as the raw value and is
                                        // replaced by the DisplayValue of the depending item whose
                                        // DatabaseValue equals the row's project name. Example:
                                        // value "3" in project "X" with an item ("X", "Mod A")
                                        // shows "Mod A"; with no item for "X" it stays "3".
                                        if (e.Column.FieldName == "ModuleID")
                                        {
                                            e.DisplayText = entry.ManipulationData[i].DatabaseValue;
                                            foreach (ManipulationItem item in entry.ManipulationData[i].DependingField)
                                                {
                                                    if (projectName == item.DatabaseValue)
                                                    {
                                                        e.DisplayText = item.DisplayValue;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Other dependent fields resolve their text through
                                            // the rule collection, passing the depending field's
                                            // DataField name along with the cell value.
                                            e.DisplayText = entry.ManipulationData.DB2DisplayValue(Convert.ToString(e.Value), entry.ManipulationData[i].DependingField.DataField);
                                        }
                                    }
                                   else
                                      {
                                        e.DisplayText = entry.ManipulationData[i].DisplayValue;
                                    }
                                }
                            }
                        }
                    }
                }

                // These column overrides run after the manipulation loop, so they replace any
                // rule-based text for these columns. Only the text "true" in any case shows
                // "True"; every other value, including "1", shows "False".
                if (e.Column.FieldName == "islocked")
                {
                    e.DisplayText = Convert.ToString(e.Value).ToLower() == "true" ? "True" : "False";
                }

                if (e.Column.FieldName == "Created" || e.Column.FieldName == "Modified")
                {
                    // Empty dates are skipped so Convert.ToDateTime is never called on an empty
                    // string; non-empty values are rendered for the session user by the time zone
                    // helper.
                    if (!string.IsNullOrEmpty(Convert.ToString(e.Value)))
                    {
                        e.DisplayText = UserTimeZoneHelper.GetUserDate(this.Session, Convert.ToDateTime(e.Value));
                    }
                }

                if (e.Column.FieldName == "MaxTries")
                {
                    // An empty MaxTries falls back to the project's configured limit. Keytype "1"
                    // uses the key limit and "2" uses the entry limit, and "-1" is shown when that
                    // check is off. Example: a Keytype "1" row in a project with
                    // CheckActivationKeys on and NoOfAllowedKeyOccur 5 shows "5". An unknown
                    // project or another Keytype leaves the cell empty.
                    if (Convert.ToString(e.Value) == "")
                    {
                        WebProject prod = ASConfiguration.Projects.getProjectByIdOrDesc(projectName);
                        string typeid = Convert.ToString(this.gvLicenseFiles.GetRowValues(e.VisibleIndex, "Keytype"));
                        if (prod != null)
                        {
                            if (typeid == "1")
                            {
                                // key
                                if (prod.CheckActivationKeys)
                                {
                                    e.DisplayText = Convert.ToString(prod.NoOfAllowedKeyOccur);
                                }
                                else
                                {
                                    e.DisplayText = "-1";
                                }
                            }
                            else if (typeid == "2")
                            {
                                // entry
                                if (prod.CheckEntries)
                                {
                                    e.DisplayText = Convert.ToString(prod.NoOfAllowedEntryOccur);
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
            catch (Exception ex)
            {
                log.Error("gvLicenseFiles_CustomColumnDisplayText caused exception: " + ex);
            }
        }

        #endregion CustomColumnDisplayText

        #region ImageInitMethods

        /// <summary>
        /// Shows the lock icon only for rows whose islocked value is "true" or "1", ignoring case.
        /// </summary>
        protected void OnLockedLicenseInitForLicenses(object sender, EventArgs e)
        {
            try
            {
                // The sender is the image inside the column's data item template; its
                // NamingContainer gives the grid and the row's visible index.
                ASPxImage imgColumn = sender as ASPxImage;
                GridViewDataItemTemplateContainer container = imgColumn.NamingContainer as GridViewDataItemTemplateContainer;

                string columnValue = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "islocked"));

                bool isLocked = (columnValue.ToLower() == "true" || columnValue.ToLower() == "1" ? true : false);

                if (isLocked)
                {
                    imgColumn.Visible = true;
                }
                else
                {
                    imgColumn.Visible = false;
                }

            }
            catch (Exception ex)
            {
                log.Error("OnLockedLicenseInitForLicenses caused exception: " + ex.ToString());
                return;
            }
        }

        /// <summary>
        /// Shows the abusive-usage icon when the row's idwasactivation appears in the list of ids
        /// returned for "abusiveusage".
        /// </summary>
        protected void OnAbusiveUsageInitForLicenses(object sender, EventArgs e)
        {
            try
            {
                ASPxImage imgColumn = sender as ASPxImage;
                GridViewDataItemTemplateContainer container = imgColumn.NamingContainer as GridViewDataItemTemplateContainer;

                // HttpContext.Cache is shared by all users of the application, so the list is
                // loaded once and reused for every row and request until it is evicted or
                // ClearList removes it.
                List<int> imageValue = HttpContext.Current.Cache["AbusiveUsageList"] as List<int>;

                if (imageValue == null)
                {
                    imageValue = lpwebfrontend.GetImageColumnValues("abusiveusage");
                    // Insert without a dependency or expiration keeps the list until memory
                    // pressure or an explicit Remove, so data changed elsewhere shows only after
                    // ClearList runs.
                    HttpContext.Current.Cache.Insert("AbusiveUsageList", imageValue);
                }

                string columnValue = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "idwasactivation"));
                // An empty id becomes 0, so such a row shows the icon only if the list contains 0;
                // a non-numeric value throws and the catch leaves the image's default visibility.
                int id = string.IsNullOrEmpty(columnValue) ? 0 : Convert.ToInt32(columnValue);

                bool isMatched = imageValue.Contains(id);

                if (isMatched)
                {
                    imgColumn.Visible = true;
                }
                else
                {
                    imgColumn.Visible = false;
                }
            }
            catch (Exception ex)
            {
                log.Error("OnAbusiveUsageInitForLicenses caused exception: " + ex.ToString());
                return;
            }
        }

        /// <summary>
        /// Same pattern as the abusive-usage handler, using the "notice" id list under its own
        /// cache key.
        /// </summary>
        protected void OnNoticeInitForLicenses(object sender, EventArgs e)
        {
            try
            {
                ASPxImage imgColumn = sender as ASPxImage;
                GridViewDataItemTemplateContainer container = imgColumn.NamingContainer as GridViewDataItemTemplateContainer;

                List<int> imageValue = HttpContext.Current.Cache["NoticeList"] as List<int>;

                if (imageValue == null)
                {
                    imageValue = lpwebfrontend.GetImageColumnValues("notice");
                    HttpContext.Current.Cache.Insert("NoticeList", imageValue);
                }

                string columnValue = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "idwasactivation"));
                int id = string.IsNullOrEmpty(columnValue) ? 0 : Convert.ToInt32(columnValue);

                bool isMatched = imageValue.Contains(id);

                if (isMatched)
                {
                    imgColumn.Visible = true;
                }
                else
                {
                    imgColumn.Visible = false;
                }
            }
            catch (Exception ex)
            {
                log.Error("OnNoticeInitForLicenses caused exception: " + ex.ToString());
                return;
            }
        }

        #endregion ImageInitMethods

        #region LinkInitMethods

        /// <summary>
        /// Shows the row's entrykey as link text, pointing to the key editor for that activation;
        /// the grid page index is carried in the query so the editor can return to the same page.
        /// </summary>
        protected void OnLicenseFilesKeyLinkInit(object sender, EventArgs e)
        {
            try
            {
                HtmlAnchor anchor = sender as HtmlAnchor;
                GridViewDataItemTemplateContainer container = anchor.NamingContainer as GridViewDataItemTemplateContainer;

                anchor.InnerText = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "entrykey"));
                string cellValue = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "idwasactivation"));
                string idLicValueSetForManageActivationItems = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "idLicValueSet"));
                // The activation id is concatenated unencoded, which works because it is a numeric
                // database id.
                anchor.Attributes["href"] = "~/EditKey.aspx?MKWebRF_idWASActivation=" + cellValue + "& PI=" + container.Grid.PageIndex;
            }
            catch (Exception ex)
            {
                log.Error("OnLicenseFilesKeyLinkInit Caused Exception: " + ex);
                return;
            }
        }

        /// <summary>
        /// Link text is the license value set name; the URL carries both the activation id and the
        /// value set id for the license view.
        /// </summary>
        protected void OnLicenseFileNameLinkInit(object sender, EventArgs e)
        {
            try
            {
                HtmlAnchor anchor = sender as HtmlAnchor;
                GridViewDataItemTemplateContainer container = anchor.NamingContainer as GridViewDataItemTemplateContainer;

                anchor.InnerText = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "LVSName"));
                string idWASActivation = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "idwasactivation"));
                string idLicValueSet = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "idLicValueSet"));
                anchor.Attributes["href"] = "~/LicenseView.aspx?MKWebRF_idWASActivation=" + idWASActivation + "&MKWebRF_idLicValueSet=" + idLicValueSet + "&PI=" + container.Grid.PageIndex;
            }
            catch (Exception ex)
            {
                log.Error("OnLicenseFilesResellerLinkInit Caused Exception: " + ex);
                return;
            }
        }

        /// <summary>
        /// Mode=1 opens the customer record for the row's customer id, while the reseller link
        /// below uses Mode=2 with the reseller's customer id.
        /// </summary>
        protected void OnLicenseFileCustomerNameLinkInit(object sender, EventArgs e)
        {
            try
            {
                HtmlAnchor anchor = sender as HtmlAnchor;
                GridViewDataItemTemplateContainer container = anchor.NamingContainer as GridViewDataItemTemplateContainer;

                anchor.InnerText = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "CompanyName"));
                string idWASActivation = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "idwasactivation"));
                string idCustomerInfo = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "idCustomerInfo"));
                anchor.Attributes["href"] = "~/ManageCustomer.aspx?Mode=1&MKWebRF_idWASActivation=" + idWASActivation + "&MKWebRF_idCustomerInfo=" + idCustomerInfo + "&PI=" + container.Grid.PageIndex;
            }
            catch (Exception ex)
            {
                log.Error("OnLicenseFileCustomerNameLinkInit Caused Exception: " + ex);
                return;
            }
        }

        /// <summary>
        /// Same target page as the customer link, but it reads the reseller columns and passes
        /// Mode=2.
        /// </summary>
        protected void OnLicenseFileResellerNameLinkInit(object sender, EventArgs e)
        {
            try
            {
                HtmlAnchor anchor = sender as HtmlAnchor;
                GridViewDataItemTemplateContainer container = anchor.NamingContainer as GridViewDataItemTemplateContainer;

                anchor.InnerText = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "CompanyNameReseller"));
                string idWASActivation = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "idwasactivation"));
                string idCustomerInfo = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, "idCustomerInfoReseller"));
                anchor.Attributes["href"] = "~/ManageCustomer.aspx?Mode=2&MKWebRF_idWASActivation=" + idWASActivation + "&MKWebRF_idCustomerInfo=" + idCustomerInfo + "&PI=" + container.Grid.PageIndex;
            }
            catch (Exception ex)
            {
                log.Error("OnLicenseFileResellerNameLinkInit Caused Exception: " + ex);
                return;
            }
        }

        #endregion LinkInitMethods
        #endregion Manage Activation/Request View

        #region Data Management Activation/Request View
            #region CustomColumnDisplayText

            /// <summary>
            /// Runs before the grid queries its data source, so every select, including callbacks,
            /// uses the SQL saved in ViewState. When nothing is saved, the data source keeps
            /// whatever settings it already has.
            /// </summary>
            protected void gvLicenseFilesExtended_BeforePerformDataSelect(object sender, EventArgs e)
            {
                try
                {

                    if (this.ViewState["DataManagementLicenseQuery"] != null)
                    {
                        string sSQL = Convert.ToString(this.ViewState["DataManagementLicenseQuery"]);
                        // The command is taken whole from ViewState and run against the configured
                        // connection string.
                        SqlDataSourceForLicenseFiles.SelectCommand = sSQL;
                        SqlDataSourceForLicenseFiles.ConnectionString = SelvaLix.service.ASConfiguration.ConnectionString;
                        // The provider name selects the MySQL ADO.NET provider, so the configured
                        // connection string must be a MySQL one.
                        SqlDataSourceForLicenseFiles.ProviderName = "MySql.Data.MySqlClient";
                        ASPxGridView grid = (ASPxGridView)sender;
                    }
                }
                catch (Exception ex)
                {
                    log.Error("gvLicenseFilesExtended_BeforePerformDataSelect caused exception: " + ex);
                }
            }

            /// <summary>
            /// Same mapping and override rules as gvLicenseFiles_CustomColumnDisplayText, but row
            /// values such as Projectname and Keytype are read from the extended grid.
            /// </summary>
            protected void gvLicenseFilesExtended_CustomColumnDisplayText(object sender, ASPxGridViewColumnDisplayTextEventArgs e)
            {
                try
                {
                    if (lpwebfrontend == null)
                    {
                        lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];
                    }

                    MKWeb.DataFields licences = lpwebfrontend.LicenseFileFields;
                    // Row values are read from this grid by visible index, so the index in the
                    // event args must belong to gvLicenseFilesExtended.
                    string projectName = Convert.ToString(gvLicenseFilesExtended.GetRowValues(e.VisibleIndex, "Projectname"));

                    foreach (DataField entry in licences)
                    {
                        // manipulating data after tryoing to convert using the datamanipulationxml-file from WebTemplate
                        if (entry.ManipulationData.Count > 0)
                        {

                            if (entry.Field.Equals(e.Column.FieldName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                for (int i = 0; i < entry.ManipulationData.Count; i++)
                                {
                                    if (Convert.ToString(e.Value) == entry.ManipulationData[i].DatabaseValue)
                                    {
                                        if (entry.ManipulationData[i].IsDepending)
                                        {
                                            if (e.Column.FieldName == "ModuleID")
                                            {
                                              e.DisplayText = entry.ManipulationData[i].DatabaseValue;
                                              foreach(ManipulationItem item in entry.ManipulationData[i].DependingField)
                                              {
                                                  if (projectName == item.DatabaseValue)
                                                  {
                                                      e.DisplayText = item.DisplayValue;
                                                  }
                                              }
                                            }
                                            else
                                            {
                                                e.DisplayText = entry.ManipulationData.DB2DisplayValue(Convert.ToString(e.Value), entry.ManipulationData[i].DependingField.DataField);
                                            }
                                        }
                                        else
                                        {
                                            e.DisplayText = entry.ManipulationData[i].DisplayValue;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // These overrides run after the rule loop; as in the other grid, only "true"
                    // in any case shows "True".
                    if (e.Column.FieldName == "islocked")
                    {
                        e.DisplayText = Convert.ToString(e.Value).ToLower() == "true" ? "True" : "False";
                    }

                    if (e.Column.FieldName == "Created" || e.Column.FieldName == "Modified")
                    {
                        if (!string.IsNullOrEmpty(Convert.ToString(e.Value)))
                        {
                            e.DisplayText = UserTimeZoneHelper.GetUserDate(this.Session, Convert.ToDateTime(e.Value));
                        }
                    }

                    if (e.Column.FieldName == "MaxTries")
                    {
                        // Empty MaxTries is filled from the project settings: Keytype "1" gives
                        // the key limit, "2" the entry limit, and "-1" when that check is
                        // disabled.
                        if (Convert.ToString(e.Value) == "")
                        {
                            WebProject prod = ASConfiguration.Projects.getProjectByIdOrDesc(projectName);
                            string typeid = Convert.ToString(gvLicenseFilesExtended.GetRowValues(e.VisibleIndex, "Keytype"));
                            if (prod != null)
                            {
                                if (typeid == "1")
                                {
                                    // key
                                    if (prod.CheckActivationKeys)
                                    {
                                        e.DisplayText = Convert.ToString(prod.NoOfAllowedKeyOccur);
                                    }
                                    else
                                    {
                                        e.DisplayText = "-1";
                                    }
                                }
                                else if (typeid == "2")
                                {
                                    // entry
                                    if (prod.CheckEntries)
                                    {
                                        e.DisplayText = Convert.ToString(prod.NoOfAllowedEntryOccur);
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
                catch (Exception ex)
                {
                    log.Error("gvLicenseFilesExtended_CustomColumnDisplayText caused exception: " + ex);
                }
            }

            #endregion CustomColumnDisplayText

            #region CachedListRefreshMethod

            /// <summary>
            /// Removing the cached id lists forces the next image Init to reload them from
            /// lpwebfrontend, so calling this after data changes keeps the icons current.
            /// </summary>
            protected void ClearList ()
            {
                HttpContext.Current.Cache.Remove ("AbusiveUsageList");
                HttpContext.Current.Cache.Remove ("NoticeList");
                HttpContext.Current.Cache.Remove ("LockedLicenseList");
            }

            #endregion CachedListRefreshMethod

            #region CheckboxInitMethods

                /// <summary>
                /// Reads the value of whichever column hosts the template
                /// (container.Column.FieldName), so one handler serves any boolean column. "1" is
                /// treated as "true", and every other value leaves the box unchecked.
                /// </summary>
                protected void OnIsLockedColumnInit(object sender, EventArgs e)
                {
                    try
                    {
                        ASPxCheckBox atChkbox = sender as ASPxCheckBox;
                        GridViewDataItemTemplateContainer container = atChkbox.NamingContainer as GridViewDataItemTemplateContainer;

                        string columnValue = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, container.Column.FieldName));
                        columnValue = columnValue.ToLower() == "1" ? "true" : columnValue;
                        bool locked = (columnValue.ToLower() == "true" ? true : false);

                        // Disabled so the checkbox only displays the stored state and cannot be
                        // toggled in the grid.
                        atChkbox.Enabled = false;

                        if (locked)
                        {
                            atChkbox.Checked = true;
                        }
                        else
                        {
                            atChkbox.Checked = false;
                        }
                    }
                    catch(Exception ex)
                    {
                        log.Error("OnIsLockedColumnInit Caused Exception: " + ex);
                        return;
                    }
                }

                /// <summary>
                /// Same logic as OnIsLockedColumnInit, attached to the checkbox template of the
                /// mass lock grid.
                /// </summary>
                protected void OnIsLockedColumnInitForMassLockKey(object sender, EventArgs e)
                {
                    try
                    {
                        ASPxCheckBox atChkbox = sender as ASPxCheckBox;
                        GridViewDataItemTemplateContainer container = atChkbox.NamingContainer as GridViewDataItemTemplateContainer;

                        string columnValue = Convert.ToString(container.Grid.GetRowValues(container.VisibleIndex, container.Column.FieldName));
                        columnValue = columnValue.ToLower() == "1" ? "true" : columnValue;
                        bool locked = (columnValue.ToLower() == "true" ? true : false);

                        atChkbox.Enabled = false;

                        if (locked)
                        {
                            atChkbox.Checked = true;
                        }
                        else
                        {
                            atChkbox.Checked = false;
                        }
                    }
                    catch(Exception ex)
                    {
                        log.Error("OnIsLockedColumnInit Caused Exception: " + ex);
                        return;
                    }
                }

            #endregion CheckboxInitMethods

        #endregion Data Management Activation/Request View

        #region Data Management Adapted

            #region ExportGrid

                protected void btnGenExport_Click(object sender, EventArgs e)
                {
                    try
                    {
                       string fileName = string.Empty;
                       // Request.Params reads the value from the query string, form, cookies or
                       // server variables. It picks the localized sheet and file name, and any
                       // other value, including none, gets the same text as "activations".
                       string gridType = Request.Params["showgrid"];

                       switch (gridType)
                       {
                            case "licencefiles":
                                fileName = LanguageCollection.getTextForID(lpwebfrontend.Language, 399);
                                break;
                            case "requests":
                                fileName = LanguageCollection.getTextForID(lpwebfrontend.Language, 116);
                                break;
                            case "activations":
                                fileName = LanguageCollection.getTextForID(lpwebfrontend.Language, 76);
                                break;
                            default:
                                fileName = LanguageCollection.getTextForID(lpwebfrontend.Language, 76);
                                break;
                       }

                       // The exporter is pointed at the grid whose ID was stored in ViewState
                       // earlier in the page's life; with no stored ID it receives an empty string
                       // and the export fails into the catch.
                       this.gridExport.GridViewID = Convert.ToString(this.ViewState["ExportGridID"]);

                       string pattern = "yyyy-MM-dd HH:mm:ss";
                       if (lpwebfrontend.userloggedin != null)
                       {
                            // The user's format uses uppercase year and day tokens, which .NET
                            // reads differently, so they are lowered. Example: "YYYY-MM-DD"
                            // becomes "yyyy-MM-dd HH:mm:ss", giving a name such as
                            // "Name_user_2000-01-31 12:00:00".
                            pattern = lpwebfrontend.userloggedin.User.DateFormat.Replace("YYYY", "yyyy").Replace("DD", "dd") + " HH:mm:ss";
                       }
                       string exportFileName = fileName + "_" + this.hfUserName.Value + "_" + DateTime.Now.ToString(pattern);

                       DevExpress.XtraPrinting.XlsxExportOptionsEx exportOptions = new DevExpress.XtraPrinting.XlsxExportOptionsEx();
                       exportOptions.SheetName = fileName;
                       // A data-aware export writes cell values rather than a rendered copy of the
                       // grid. Turning off sorting and filtering and using text mode keep the
                       // sheet as plain values in one file.
                       exportOptions.ExportType = DevExpress.Export.ExportType.DataAware;

                       exportOptions.AllowSortingAndFiltering = DevExpress.Utils.DefaultBoolean.False;
                       exportOptions.TextExportMode = DevExpress.XtraPrinting.TextExportMode.Text;
                       exportOptions.ExportMode = DevExpress.XtraPrinting.XlsxExportMode.SingleFile;

                       // Writes the workbook straight to the HTTP response as a download named
                       // from exportFileName.
                       this.gridExport.WriteXlsxToResponse(exportFileName, true, exportOptions);
                    }
                    catch (Exception ex)
                    {
                            log.Error("Data management data export caused exception: " + ex);
                            // On failure a localized generic error is shown in the page label
                            // instead of a file.
                            this.lblError.Text = LPWASLanguageCollection.getErrorText(this.lpwebfrontend.Language, "unexpected.error");
                            this.lblError.Visible = true;
                    }
                }

            #endregion ExportGrid

            #region Buttons
                /// <summary>
                /// Sets the button caption from the language table for the session user's language;
                /// the same applies to the lock and unlock buttons below.
                /// </summary>
                protected void btnSelectionDel_Load(object sender, EventArgs e)
                {
                   ASPxButton btn = (ASPxButton)sender;
                   if (btn != null)
                        btn.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 3022);
                }

                protected void btnSelectionLock_Load(object sender, EventArgs e)
                {
                   ASPxButton btn = (ASPxButton)sender;
                   if (btn != null)
                        btn.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 3151);
                }

                protected void btnSelectionUnLock_Load(object sender, EventArgs e)
                {
                   ASPxButton btn = (ASPxButton)sender;
                   if (btn != null)
                        btn.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 3154);
                }

            #endregion Buttons

            #region Grids

                /// <summary>
                /// Handles the client callback whose parameter is "Delete"; any other parameter
                /// does nothing.
                /// </summary>
                protected void gvMassDeleteKey_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
                {
                    if (e.Parameters == "Delete")
                    {
                        // Collects the idWASActivation values of all selected rows. Each is
                        // deleted in turn, and a failed deletion does not stop the rest.
                        List<Object> selection = this.gvMassDeleteKey.GetSelectedFieldValues ("idWASActivation");
                        bool flag = true;

                        if (selection.Count > 0)
                        {
                            foreach(Object item in selection)
                            {
                                bool delRes = DeleteKey(Convert.ToString(item));
                                if (delRes)
                                {
                                    log.Debug("Key Delete Successful");
                                }
                                else
                                {
                                    log.Error("Key Delete Failed");
                                    flag = false;
                                }

                                // The message is rewritten after every key, so after the loop it
                                // shows the failure text if any deletion failed, otherwise the
                                // success text.
                                if (flag)
                                {
                                    gvMassDeleteKey.JSProperties["cpMessage"] = LanguageCollection.getTextForID(lpwebfrontend.Language, 413);
                                }
                                else
                                {
                                    gvMassDeleteKey.JSProperties["cpMessage"] = LanguageCollection.getTextForID(lpwebfrontend.Language, 414);
                                }
                            }
                        }
                        else
                        {
                            // With nothing selected, a localized "select first" error is returned
                            // to the client instead.
                            gvMassDeleteKey.JSProperties["cpMessage"] = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "select.first", LanguageCollection.getTextForID(lpwebfrontend.Language, 616));
                        }

                        // Rebinding drops the deleted rows, so VisibleRowCount below reflects the
                        // remaining data.
                        this.gvMassDeleteKey.DataBind();

                        // Small result sets hide the search and group panels. The pager is hidden
                        // only when one page holds all rows: 7 rows with page size 10 hides it,
                        // while 7 rows with page size 5 keeps it.
                        if (this.gvMassDeleteKey.VisibleRowCount < 10)
                        {
                            gvMassDeleteKey.SettingsSearchPanel.Visible = false;
                            gvMassDeleteKey.Settings.ShowGroupPanel = false;
                            if (gvMassDeleteKey.SettingsPager.PageSize >= gvMassDeleteKey.VisibleRowCount)
                            {
                                gvMassDeleteKey.SettingsPager.Visible = false;
                            }
                        }
                        else
                        {
                            // Ten or more rows restore the search panel, group panel, pager and
                            // filter row.
                            gvMassDeleteKey.SettingsSearchPanel.Visible = true;
                            gvMassDeleteKey.Settings.ShowGroupPanel = true;
                            gvMassDeleteKey.SettingsPager.Visible    = true;
                            gvMassDeleteKey.Settings.ShowFilterRow = true;
                        }

                        // Deselect all rows.
                        gvMassDeleteKey.Selection.UnselectAll();
                    }
                }


            #endregion Grids

        #endregion Data Management Adapted

    #endregion GridEvents
    #endregion events
}
