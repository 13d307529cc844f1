/*
 * Serves an ASP.NET page of DevExpress grids that list activation records and let a user bulk-edit
 * two per-activation settings: the licence check days and the maximum number of tries. Before each
 * grid binds, its BeforePerformDataSelect handler copies a SQL query stored in ViewState into the
 * matching SqlDataSource. CustomColumnDisplayText then turns raw cell values into display text
 * using the session's activation field definitions and the project configuration. CustomCallback
 * handlers react to client commands by updating each selected row through UpdateOnlineChecks or
 * UpdateKeyIDUsage and recording a notice for it. They report the outcome through the grid's
 * cpMessage JS property, then rebind the grid and adjust its search panel, group panel, pager and
 * filter row. All handlers share the lpwebfrontend field (language, logged-in user and field
 * definitions) and the inherited log.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SelvaLix.exceptions;
using SelvaLix.Impl;
using SelvaLix.service;
using DevExpress.Export;
using DevExpress.Web;
using MelriRa;
using LPWManager.exceptions;
using log4net;

    public partial class ManageActivations : ActivationServerPage
    {
        /// <summary>
        /// Runs before gvOnlineChecks fetches data. It uses the same ViewState key and the same
        /// SqlDataSourceForKeyList as gvKeyIDUsage, so both grids show the result of one stored
        /// query.
        /// </summary>
        protected void gvOnlineChecks_BeforePerformDataSelect(object sender, System.EventArgs e)
        {
            try
            {
                // When no query has been stored yet, the data source keeps the command, connection
                // and provider it already had.
                if (ViewState["DataManagementKeyListQuery"] != null)
                {
                    string selectQueryTemp = Convert.ToString(ViewState["DataManagementKeyListQuery"]);
                    SqlDataSourceForKeyList.SelectCommand = selectQueryTemp;
                    SqlDataSourceForKeyList.ConnectionString = ASConfiguration.ConnectionString;
                    // This provider name makes the data source open a MySQL connection, so the
                    // stored query must be valid MySQL.
                    SqlDataSourceForKeyList.ProviderName = "MySql.Data.MySqlClient";
                    ASPxGridView grid = (ASPxGridView)sender;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so binding goes on with whatever data
                // source settings were in place.
                log.Error("gvOnlineChecks_BeforePerformDataSelect caused exception: " + ex);
            }
        }

        /// <summary>
        /// Called once per cell. It starts from the grid's default text and overrides it in several
        /// steps; a later step wins over an earlier one for the same column.
        /// </summary>
        protected void gvOnlineChecks_CustomColumnDisplayText(object sender, ASPxGridViewColumnDisplayTextEventArgs e)
        {
            try
            {
                // If the field is still empty it is loaded from the session. When the session has
                // no such entry the cast yields null, the member access on the next line throws,
                // and the catch logs it.
                if (lpwebfrontend == null)
                {
                    #region Beim ersten mal HTTPSession

                    lpwebfrontend = (LPWebFrontend)this.Session["LPWebFrontend"];

                    #endregion
                }

                MKWeb.DataFields _KeyFields = lpwebfrontend.ActivationFields;
                SelvaLix.service.WebProject project;
                // The row's project name is read once per cell. It selects the ModuleID label and
                // the project whose limits fill an empty MaxTries.
                string _projectname = Convert.ToString(gvOnlineChecks.GetRowValues(e.VisibleIndex, new string[] { "Projectname" }));

                // Every field definition whose Field equals the column name is applied. When
                // several manipulation entries match the cell value, the last one processed sets
                // the text.
                foreach (MKWeb.DataField _field in _KeyFields)
                {
                    if (_field.ManipulationData.Count > 0)
                    {
                        if (_field.Field == e.Column.FieldName)
                        {
                            for (int i = 0; i < _field.ManipulationData.Count; i++)
                            {
                                // The match is an exact, case-sensitive string comparison. A null
                                // value becomes an empty string and so matches only an entry whose
                                // DatabaseValue is empty.
                                if (Convert.ToString(e.Value) == _field.ManipulationData[i].DatabaseValue)
                                {
                                    if (_field.ManipulationData[i].IsDepending == true)
                                    {
                                        // For ModuleID the raw value is shown unless a depending
                                        // item's DatabaseValue equals the row's project name. For
                                        // example, value "5" with depending items for projects "A"
                                        // and "B" on a row of project "B" shows the display value
                                        // of the "B" item.
                                        if (e.Column.FieldName == "ModuleID")
                                        {
                                            e.DisplayText = _field.ManipulationData[i].DatabaseValue;
                                            foreach (MKDataManipulation.ManipulationItem item in _field.ManipulationData[i].DependingField)
                                            {
                                                if (_projectname == item.DatabaseValue)
                                                {
                                                    e.DisplayText = item.DisplayValue;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Other depending columns get their text from
                                            // DB2DisplayValue, called with the raw value and the
                                            // depending field's DataField.
                                            e.DisplayText = _field.ManipulationData.DB2DisplayValue(Convert.ToString(e.Value), _field.ManipulationData[i].DependingField.DataField);
                                        }
                                    }
                                    else
                                        e.DisplayText = _field.ManipulationData[i].DisplayValue;
                                }
                            }
                        }
                    }
                }

                // This step runs after the mapping loop, so it overrides any mapping. Any value
                // whose lowercase form is not "true", including an empty one, shows "False".
                if (e.Column.FieldName == "IsLocked")
                    e.DisplayText = (Convert.ToString(e.Value).ToLower() == "true" ? "True" : "False");

                // Empty dates keep their default text. A value that Convert.ToDateTime cannot
                // parse throws and ends in the catch.
                if (e.Column.FieldName == "Created")//Create Date Time with respect to the User TimeZone
                {
                    if (!string.IsNullOrEmpty(Convert.ToString(e.Value)))
                        e.DisplayText = MelriRa.helper.UserTimeZoneHelper.GetUserDate(Session, Convert.ToDateTime(e.Value));
                }

                // An empty MaxTries is filled from the project's limit. Keytype "1" uses the
                // activation-key limit and keytype "2" the entry limit, and "-1" is shown when
                // that check is turned off. For example, keytype "1" with CheckActivationKeys set
                // and NoOfAllowedKeyOccur 3 shows "3". An unknown project or any other keytype
                // leaves the cell blank.
                if (e.Column.FieldName == "MaxTries")
                {
                    if (Convert.ToString(e.Value) == "")
                    {
                        project = ASConfiguration.Projects.getProjectByIdOrDesc(_projectname);
                        string keytype = Convert.ToString(gvOnlineChecks.GetRowValues(e.VisibleIndex, new string[] { "Keytype" }));
                        if (project != null)
                        {
                            if (keytype == "1")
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
                            else if (keytype == "2")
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
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, so the cell keeps whatever DisplayText was
                // set before the exception.
                log.Error("gvOnlineChecks_CustomColumnDisplayText caused exception: " + ex);
            }
        }

        /// <summary>
        /// Handles client callbacks for gvOnlineChecks. "SaveOC" sets the entered day count on the
        /// selected rows, "CancelRLVD" sets -1 on them, and any other parameter does nothing.
        /// </summary>
        protected void gvOnlineChecks_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            string SaveNoticeText = string.Empty;
            // Both values are read before the parameter is checked, so lpwebfrontend and its
            // logged-in user must be set for every callback.
            string loggedInUsername = lpwebfrontend.userloggedin.User.Username;
            LPWASEditKey activ = new LPWASEditKey();

            if (e.Parameters == "SaveOC")
            {
                if (string.IsNullOrEmpty(txtOnlineCheckVal.Text))
                {
                    gvOnlineChecks.JSProperties["cpMessage"] = LanguageCollection.getTextForID(lpwebfrontend.Language, 4051);
                }
                else
                {
                    // The accepted range is 0 to 999999 inclusive. A value outside it only sets
                    // the message, and nothing is updated or rebound.
                    int gratis = Convert.ToInt32(txtOnlineCheckVal.Text);

                    if (gratis < 0 || gratis > 999999)
                    {
                        gvOnlineChecks.JSProperties["cpMessage"] = LanguageCollection.getTextForID(lpwebfrontend.Language, 4050);
                    }
                    else
                    {
                        // The same text is parsed again, so this value always equals gratis.
                        int checkOnlineDays = Convert.ToInt32(txtOnlineCheckVal.Text);

                        // Collects the idWASActivation value of each selected row. These ids drive
                        // both the update and the notice.
                        List<object> gridArray = gvOnlineChecks.GetSelectedFieldValues(new string[] { "idWASActivation" });
                        // Once any row fails, this flag stays false. For three rows where the
                        // second fails, the final message is text 3153 even though the third
                        // succeeds.
                        bool isSucess = true;
                        if (gridArray.Count > 0)
                        {
                            foreach (object ob in gridArray)
                            {
                                bool isUpdated = UpdateOnlineChecks(Convert.ToString(ob), checkOnlineDays);

                                if (isUpdated)
                                {
                                    // A notice is saved only for rows whose update succeeded. It
                                    // holds text 3020 followed by the entered value and is
                                    // attributed to the logged-in user.
                                    SaveNoticeText = LanguageCollection.getTextForID(lpwebfrontend.Language, 3020) + " " + txtOnlineCheckVal.Text;
                                    activ.SaveAutomateNotices(SaveNoticeText, Convert.ToInt32(ob), loggedInUsername);
                                    log.Debug("Key Update Successful");
                                }
                                else
                                {
                                    log.Error("Key Update Failed");
                                    isSucess = false;
                                }
                                // The message is rewritten on each pass, so only the value after
                                // the last row reaches the client.
                                if (isSucess)
                                    gvOnlineChecks.JSProperties["cpMessage"] = LanguageCollection.getTextForID(lpwebfrontend.Language, 3152);
                                else
                                    gvOnlineChecks.JSProperties["cpMessage"] = LanguageCollection.getTextForID(lpwebfrontend.Language, 3153);
                            }
                        }
                        else
                        {
                            // With no rows selected nothing is updated, but the grid is still
                            // rebound and its selection cleared below.
                            gvOnlineChecks.JSProperties["cpMessage"] = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "select.first", LanguageCollection.getTextForID(lpwebfrontend.Language, 616));
                        }
                        // Rebinding runs the BeforePerformDataSelect handler again, so the grid
                        // shows the saved values.
                        gvOnlineChecks.DataBind();
                        // Below 10 rows the search and group panels are hidden, and the pager is
                        // hidden when the page size is at least the row count. For example, 7 rows
                        // with page size 10 hide the pager. The filter row is turned on only in
                        // the other branch and is not turned off here.
                        if (gvOnlineChecks.VisibleRowCount < 10)
                        {
                            gvOnlineChecks.SettingsSearchPanel.Visible = false;
                            gvOnlineChecks.Settings.ShowGroupPanel = false;

                            if (!(gvOnlineChecks.SettingsPager.PageSize < gvOnlineChecks.VisibleRowCount))
                            {
                                gvOnlineChecks.SettingsPager.Visible = false;
                            }
                        }
                        else
                        {
                            gvOnlineChecks.SettingsSearchPanel.Visible = true;
                            gvOnlineChecks.Settings.ShowGroupPanel = true;
                            gvOnlineChecks.SettingsPager.Visible = true;
                            gvOnlineChecks.Settings.ShowFilterRow = true;
                        }
                        // Clearing the selection means the next command starts from no selected
                        // rows.
                        gvOnlineChecks.Selection.UnselectAll();
                    }
                }
            }
            else if (e.Parameters == "CancelRLVD")
            {

                // Same flow as SaveOC, but it ignores the text box and writes -1 to every selected
                // row.
                List<object> gridArray = gvOnlineChecks.GetSelectedFieldValues(new string[] { "idWASActivation" });
                bool isSucess = true;
                if (gridArray.Count > 0)
                {
                    foreach (object ob in gridArray)
                    {
                        bool isUpdated = UpdateOnlineChecks(Convert.ToString(ob), -1);

                        if (isUpdated)
                        {
                            // The notice records -1 as the new value, matching what was written.
                            SaveNoticeText = SaveNoticeText = LanguageCollection.getTextForID(lpwebfrontend.Language, 3020) + " -1";
                            activ.SaveAutomateNotices(SaveNoticeText, Convert.ToInt32(ob), loggedInUsername);
                            log.Debug("Key Update Successful");
                        }
                        else
                        {
                            log.Error("Key Update Failed");
                            isSucess = false;
                        }

                        if (isSucess)
                            gvOnlineChecks.JSProperties["cpMessage"] = LanguageCollection.getTextForID(lpwebfrontend.Language, 3152);
                        else
                            gvOnlineChecks.JSProperties["cpMessage"] = LanguageCollection.getTextForID(lpwebfrontend.Language, 3153);
                    }
                }
                else
                {
                    gvOnlineChecks.JSProperties["cpMessage"] = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "select.first", LanguageCollection.getTextForID(lpwebfrontend.Language, 616));
                }
                // Same rebinding and panel rules as in the SaveOC branch.
                gvOnlineChecks.DataBind();
                if (gvOnlineChecks.VisibleRowCount < 10)
                {
                    gvOnlineChecks.SettingsSearchPanel.Visible = false;
                    gvOnlineChecks.Settings.ShowGroupPanel = false;

                    if (!(gvOnlineChecks.SettingsPager.PageSize < gvOnlineChecks.VisibleRowCount))
                    {
                        gvOnlineChecks.SettingsPager.Visible = false;
                    }
                }
                else
                {
                    gvOnlineChecks.SettingsSearchPanel.Visible = true;
                    gvOnlineChecks.Settings.ShowGroupPanel = true;
                    gvOnlineChecks.SettingsPager.Visible = true;
                    gvOnlineChecks.Settings.ShowFilterRow = true;
                }
                gvOnlineChecks.Selection.UnselectAll();
            }
        }


        /// <summary>
        /// Loads one activation by id, sets CheckLicenceDays and saves it. It returns false only
        /// when the save reports failure or something throws; a missing record still returns true.
        /// </summary>
        private bool UpdateOnlineChecks(string sIdWASActivation, int checkLicenseDays)
        {
            try
            {
                bool success = true;

                // The id is converted to an integer before it is concatenated, so a non-numeric id
                // throws here and the method returns false.
                SelvaLix.Domain.Aggregates.ASActivationAggregate entity = SelvaLix.Domain.Services.ASActivationService.getByQuery(ASConfiguration.ConnectionString, "SELECT * FROM tblWASActivation WHERE idWASActivation = " + Convert.ToInt32(sIdWASActivation));
                if (entity != null)
                {
                    if (entity.Count > 0)
                    {
                        // Only the first returned row is changed.
                        SelvaLix.Domain.Entities.ASActivation ac = entity[0];

                        ac.CheckLicenceDays = checkLicenseDays;
                        if (!SelvaLix.Domain.Services.ASActivationService.save(ASConfiguration.ConnectionString, ac))
                        {
                            success = false;
                        }
                    }
                }
                // Still true when the query found nothing, so callers treat a missing row as
                // updated.
                return success;
            }
            catch (Exception ex)
            {
                log.Error("Error while saving changes: ", ex);
                // Any exception, including one from the lookup or the save, is logged and turned
                // into false for the caller's message.
                return false;
            }
        }

        /// <summary>
        /// Sets the localized caption of the save button when it loads, which needs lpwebfrontend
        /// to be set by then.
        /// </summary>
        protected void btnSelectionSave_Load(object sender, System.EventArgs e)
        {
            ASPxButton btn = (ASPxButton)sender;
            if (btn != null)
                btn.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 4046);
        }

        /// <summary>
        /// Sets the localized caption of the cancel button in the same way.
        /// </summary>
        protected void btnSelectionCancel_Load(object sender, System.EventArgs e)
        {
            ASPxButton btn = (ASPxButton)sender;
            if (btn != null)
                btn.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 216);
        }

        #region Manage KeyID usage
        /// <summary>
        /// Same as the online-check handler, binding gvKeyIDUsage to the shared key-list query and
        /// data source.
        /// </summary>
        protected void gvKeyIDUsage_BeforePerformDataSelect(object sender, System.EventArgs e)
        {
            try
            {
                if (ViewState["DataManagementKeyListQuery"] != null)
                {
                    string selectQueryTemp = Convert.ToString(ViewState["DataManagementKeyListQuery"]);
                    SqlDataSourceForKeyList.SelectCommand = selectQueryTemp;
                    SqlDataSourceForKeyList.ConnectionString = ASConfiguration.ConnectionString;
                    SqlDataSourceForKeyList.ProviderName = "MySql.Data.MySqlClient";
                    ASPxGridView grid = (ASPxGridView)sender;
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed, so binding goes on with the previous data source settings.
                log.Error("gvKeyIDUsage_BeforePerformDataSelect caused exception: " + ex);
            }
        }

        /// <summary>
        /// Uses the same display rules as gvOnlineChecks, but reads the project name and keytype
        /// from gvKeyIDUsage rows.
        /// </summary>
        protected void gvKeyIDUsage_CustomColumnDisplayText(object sender, ASPxGridViewColumnDisplayTextEventArgs e)
        {
            try
            {
                // Loads lpwebfrontend from the session if it is still empty, as in the other grid.
                if (lpwebfrontend == null)
                {
                    #region Beim ersten mal HTTPSession

                    lpwebfrontend = (LPWebFrontend)this.Session["LPWebFrontend"];

                    #endregion
                }

                // Field definitions come from the same ActivationFields collection as the other
                // grid, so both grids show mapped values the same way.
                MKWeb.DataFields _KeyFields = lpwebfrontend.ActivationFields;
                SelvaLix.service.WebProject project;
                string _projectname = Convert.ToString(gvKeyIDUsage.GetRowValues(e.VisibleIndex, new string[] { "Projectname" }));

                foreach (MKWeb.DataField _field in _KeyFields)
                {
                    if (_field.ManipulationData.Count > 0)
                    {
                        if (_field.Field == e.Column.FieldName)
                        {
                            for (int i = 0; i < _field.ManipulationData.Count; i++)
                            {
                                if (Convert.ToString(e.Value) == _field.ManipulationData[i].DatabaseValue)
                                {
                                    if (_field.ManipulationData[i].IsDepending == true)
                                    {
                                        // ModuleID shows the depending item whose DatabaseValue
                                        // equals the row's project name, falling back to the raw
                                        // value.
                                        if (e.Column.FieldName == "ModuleID")
                                        {
                                            e.DisplayText = _field.ManipulationData[i].DatabaseValue;
                                            foreach (MKDataManipulation.ManipulationItem item in _field.ManipulationData[i].DependingField)
                                            {
                                                if (_projectname == item.DatabaseValue)
                                                {
                                                    e.DisplayText = item.DisplayValue;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            e.DisplayText = _field.ManipulationData.DB2DisplayValue(Convert.ToString(e.Value), _field.ManipulationData[i].DependingField.DataField);
                                        }
                                    }
                                    else
                                        e.DisplayText = _field.ManipulationData[i].DisplayValue;
                                }
                            }
                        }
                    }
                }

                // Overrides any mapping so the cell shows "True" only for a value equal to "true"
                // in any case.
                if (e.Column.FieldName == "IsLocked")
                    e.DisplayText = (Convert.ToString(e.Value).ToLower() == "true" ? "True" : "False");

                // Converts non-empty dates to the user's time zone. A value that cannot be parsed
                // throws and is logged.
                if (e.Column.FieldName == "Created")//Create Date Time with respect to the User TimeZone
                {
                    if (!string.IsNullOrEmpty(Convert.ToString(e.Value)))
                        e.DisplayText = MelriRa.helper.UserTimeZoneHelper.GetUserDate(Session, Convert.ToDateTime(e.Value));
                }

                // An empty MaxTries shows the project limit for keytype "1" or "2", or "-1" when
                // that check is off.
                if (e.Column.FieldName == "MaxTries")
                {
                    if (Convert.ToString(e.Value) == "")
                    {
                        project = ASConfiguration.Projects.getProjectByIdOrDesc(_projectname);
                        string keytype = Convert.ToString(gvKeyIDUsage.GetRowValues(e.VisibleIndex, new string[] { "Keytype" }));
                        if (project != null)
                        {
                            if (keytype == "1")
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
                            else if (keytype == "2")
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
            }
            catch (Exception ex)
            {
                // The cell keeps whatever DisplayText was set before the exception.
                log.Error("gvKeyIDUsage_CustomColumnDisplayText caused exception: " + ex);
            }
        }

        /// <summary>
        /// Handles callbacks for gvKeyIDUsage. Only "SaveMKIU" updates rows; any other parameter
        /// just sets the select-first message and rebinds.
        /// </summary>
        protected void gvKeyIDUsage_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            if (e.Parameters == "SaveMKIU")
            {
                // Empty input returns at once with a message, skipping the rebind and selection
                // reset further down.
                if (string.IsNullOrEmpty(txtKeyIdUsageVal.Text))
                {
                    gvKeyIDUsage.JSProperties["cpMessage"] = LanguageCollection.getTextForID(lpwebfrontend.Language, 6048);
                    return;
                }
                else
                {
                    int val = Convert.ToInt32(txtKeyIdUsageVal.Text);

                    // Accepted values run from 1 to 999999999. Anything outside returns early like
                    // empty input.
                    if (val < 1 || val > 999999999)
                    {
                        gvKeyIDUsage.JSProperties["cpMessage"] = LanguageCollection.getTextForID(lpwebfrontend.Language, 6047);
                        return;
                    }
                    else
                    {
                        int maxKeyIdUsage = Convert.ToInt32(txtKeyIdUsageVal.Text);

                        // Ids of the selected rows, each passed to UpdateKeyIDUsage.
                        List<object> gridArray = gvKeyIDUsage.GetSelectedFieldValues(new string[] { "idWASActivation" });
                        bool isSucess = true;
                        if (gridArray.Count > 0)
                        {
                            foreach (object ob in gridArray)
                            {
                                // Unlike the online-check path, the notice for this change is
                                // written inside UpdateKeyIDUsage.
                                bool isUpdated = UpdateKeyIDUsage(Convert.ToString(ob), maxKeyIdUsage);

                                if (isUpdated)
                                {
                                    log.Debug("Key Update Successful");
                                }
                                else
                                {
                                    log.Error("Key Update Failed");
                                    isSucess = false;
                                }
                                // The message is rewritten on each pass, and a single failure
                                // keeps it on text 3153.
                                if (isSucess)
                                    gvKeyIDUsage.JSProperties["cpMessage"] = LanguageCollection.getTextForID(lpwebfrontend.Language, 3152);
                                else
                                    gvKeyIDUsage.JSProperties["cpMessage"] = LanguageCollection.getTextForID(lpwebfrontend.Language, 3153);
                            }
                        }
                        else
                        {
                            gvKeyIDUsage.JSProperties["cpMessage"] = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "select.first", LanguageCollection.getTextForID(lpwebfrontend.Language, 616));
                        }
                        // Rebinding and panel rules follow the online-check grid. After a save,
                        // the grid is bound again in the code below this branch.
                        gvKeyIDUsage.DataBind();
                        if (gvKeyIDUsage.VisibleRowCount < 10)
                        {
                            gvKeyIDUsage.SettingsSearchPanel.Visible = false;
                            gvKeyIDUsage.Settings.ShowGroupPanel = false;

                            if (!(gvKeyIDUsage.SettingsPager.PageSize < gvKeyIDUsage.VisibleRowCount))
                            {
                                gvKeyIDUsage.SettingsPager.Visible = false;
                            }
                        }
                        else
                        {
                            gvKeyIDUsage.SettingsSearchPanel.Visible = true;
                            gvKeyIDUsage.Settings.ShowGroupPanel = true;
                            gvKeyIDUsage.SettingsPager.Visible = true;
                            gvKeyIDUsage.Settings.ShowFilterRow = true;
                        }
                        gvKeyIDUsage.Selection.UnselectAll();
                    }
                }

            }
            else
            {
                // Any parameter other than "SaveMKIU" only sets the select-first message.
                gvKeyIDUsage.JSProperties["cpMessage"] = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "select.first", LanguageCollection.getTextForID(lpwebfrontend.Language, 616));
            }
            // Reached after a completed SaveMKIU and after any other parameter. It applies the
            // same 10-row threshold for the panels and pager and then clears the selection.
            gvKeyIDUsage.DataBind();
            if (gvKeyIDUsage.VisibleRowCount < 10)
            {
                gvKeyIDUsage.SettingsSearchPanel.Visible = false;
                gvKeyIDUsage.Settings.ShowGroupPanel = false;

                if (!(gvKeyIDUsage.SettingsPager.PageSize < gvKeyIDUsage.VisibleRowCount))
                {
                    gvKeyIDUsage.SettingsPager.Visible = false;
                }
            }
            else
            {
                gvKeyIDUsage.SettingsSearchPanel.Visible = true;
                gvKeyIDUsage.Settings.ShowGroupPanel = true;
                gvKeyIDUsage.SettingsPager.Visible = true;
                gvKeyIDUsage.Settings.ShowFilterRow = true;
            }
            gvKeyIDUsage.Selection.UnselectAll();
        }


        /// <summary>
        /// Loads one activation by id and sets MaxTries to the requested value, but never below the
        /// recorded Tries. With Tries 7, a request of 5 stores 7 and a request of 10 stores 10.
        /// </summary>
        private bool UpdateKeyIDUsage(string sIdWASActivation, int maxKeyIdUsage)
        {
            try
            {
                bool success = true;

                SelvaLix.Domain.Aggregates.ASActivationAggregate entity = SelvaLix.Domain.Services.ASActivationService.getByQuery(ASConfiguration.ConnectionString, "SELECT * FROM tblWASActivation WHERE idWASActivation = " + Convert.ToInt32(sIdWASActivation));
                if (entity != null)
                {
                    if (entity.Count > 0)
                    {
                        SelvaLix.Domain.Entities.ASActivation ac = entity[0];
                        // The previous limit is captured before it is changed, for use in the
                        // notice.
                        int oldMaxTries = Convert.ToInt32(ac.MaxTries);
                        if (maxKeyIdUsage < Convert.ToInt32(ac.Tries))
                            ac.MaxTries = ac.Tries;
                        else
                            ac.MaxTries = maxKeyIdUsage;

                        // The notice is written only after a successful save, so a failed save
                        // leaves no notice for that row.
                        if (!SelvaLix.Domain.Services.ASActivationService.save(ASConfiguration.ConnectionString, ac))
                        {
                            success = false;
                        }
                        else
                        {
                            string SaveNoticeText = string.Empty;
                            // This runs inside the try. If building or saving the notice throws,
                            // the method returns false even though the new limit is already saved.
                            string loggedInUsername = lpwebfrontend.userloggedin.User.Username;
                            LPWASEditKey activ = new LPWASEditKey();
                            // Placeholders "(1)" and "(2)" in text 3017 become the old limit and
                            // the requested value. The requested value may differ from the stored
                            // one when it was raised to Tries; for example, old 3 and request 5
                            // give "3" and "5".
                            SaveNoticeText = LanguageCollection.getTextForID(lpwebfrontend.Language, 3017).Replace("(1)", Convert.ToString(oldMaxTries)).Replace("(2)", Convert.ToString(maxKeyIdUsage));
                            activ.SaveAutomateNotices(SaveNoticeText, Convert.ToInt32(sIdWASActivation), loggedInUsername);
                        }
                    }
                }
                // Stays true when no row matched the id, as in UpdateOnlineChecks.
                return success;
            }
            catch (Exception ex)
            {
                log.Error(" gvKeyIDUsage Error while saving changes: ", ex);
                // Any exception, including a non-numeric id, is logged and reported to the caller
                // as a failure.
                return false;
            }
        }

        /// <summary>
        /// Sets the localized caption of the key-id usage save button when it loads.
        /// </summary>
        protected void btnKeyIdUsageSelectionSave_Load(object sender, System.EventArgs e)
        {
            ASPxButton btn = (ASPxButton)sender;
            if (btn != null)
                btn.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 6041);
        }
        #endregion

        /// <summary>
        /// Binds the licence-file grid from its own ViewState key and data source, so its query is
        /// kept apart from the key-list grids. When no query is stored, the data source keeps its
        /// existing settings.
        /// </summary>
        protected void gvLicenseFiles_BeforePerformDataSelect(object sender, System.EventArgs e)
        {
            try
            {
                if (ViewState["DataManagementLicenseQuery"] != null)
                {
                    string selectQueryTemp = Convert.ToString(ViewState["DataManagementLicenseQuery"]);
                    SqlDataSourceForLicenseFiles.SelectCommand = selectQueryTemp;
                    SqlDataSourceForLicenseFiles.ConnectionString = ASConfiguration.ConnectionString;
                    SqlDataSourceForLicenseFiles.ProviderName = "MySql.Data.MySqlClient";
                    ASPxGridView grid = (ASPxGridView)sender;
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed, so the grid binds with whatever the data source already
                // held.
                log.Error("gvLicenseFiles_BeforePerformDataSelect caused exception: " + ex);
            }
        }
    }
