/*
 * Imports activation keys for a chosen project and key type from an uploaded CSV file whose values
 * are separated by semicolons. Page_Load checks the user's rights, fills the labels and lists on
 * the first request, and on a postback runs the button action that the master page reports.
 * DoImport saves the upload in the session's user directory and reads its first line as the header
 * that names the columns. It then checks each data line column by column and fills fields the CSV
 * leaves out from the "same values" controls and the project's defaults. Each key is then stored,
 * with an optional reseller link, in its own transaction. Rejected lines and their reasons go to
 * an errors CSV offered through a link, and a summary counts imported and failed lines.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data;
using System.IO;
using System.Text;

using System.Reflection;

using log4net;

using AjaxPro;


using System.Data.SqlClient;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.DataAccess.Services;
using SelvaLix.Domain.Services;
using SelvaLix.Domain.Entities;
using SelvaLix.service;
using PelteLin.NET.Dapper;
using MySql.Data.MySqlClient;

using MelriRa;
using PelteLinMySQL.NET;
using SelvaLix.Impl;

namespace ActivationServer.Admin
{
    public class Import : ActivationServerPage
    {
        /// <summary>
        /// One log4net logger for the whole page, named after the declaring type.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// Control fields filled in by ASP.NET from the markup controls with matching IDs; the code
        /// below only reads and sets their properties.
        /// </summary>
        protected Image imgHeader;
        protected Label lblHeader;
        protected Label lblInformation;
        protected Label lblError;
        protected Label lblSubHeader;
        protected DropDownList ddlProjects;
        protected Label LabelProject;
        protected DropDownList ddlImporttype;
        protected Label LabelImporttype;
        /// <summary>
        /// Its Value holds the client-side file name, which DoImport uses only to test for
        /// emptiness and the "csv" ending; the content comes from PostedFile.
        /// </summary>
        protected HtmlInputFile uploadCSV;
        protected RequiredFieldValidator RequiredFieldValidatorProject;
        protected RequiredFieldValidator RequiredFieldValidatorImportType;
        protected Label lblSelect;
        protected Label lblSameValues;
        protected DropDownList ddlSVModules;
        protected Label lblSVModule;
        protected DropDownList ddlSVIsLocked;
        protected Label lblSVIsLocked;
        protected TextBox tbSVMaxTries;
        protected Label lblSVMaxTries;
        protected TextBox tbSVCheckLicenceDays;
        protected Label lblSVCheckLicenceDays;
        protected TextBox tbSVExternalGroup;
        protected Label lblSVExternalGroup;
        protected TextBox tbSVExternalID;
        protected Label lblSVExternalID;
        protected Image imgClearReseller;
        protected Image imgSearchReseller;
        protected TextBox tbSVReseller;
        protected TextBox tbResellerActTxt;
        protected Label lblSVReseller;
        protected TextBox tbSVNotice;
        protected Label lblSVNotice;
        protected RegularExpressionValidator revSVMaxTries;
        protected RegularExpressionValidator revSVCheckLicenceDays;
        /// <summary>
        /// Shown and hidden only together with divSum through SumVisibility.
        /// </summary>
        protected HtmlGenericControl pSumLine;
        protected HtmlGenericControl divSum;
        protected Label lblSummaryHead;
        protected Label lblSummary;
        protected HyperLink hlErrors;
        protected Label lblStart;
        protected Label lblCancel;
        /// <summary>
        /// When non-empty, its value is stored as idxCustomerInfo in the reseller link row that
        /// DoImport writes for each saved key.
        /// </summary>
        protected HiddenField hfResellerResult;

        /// <summary>
        /// Loaded from the session at the start of every Page_Load; all other methods read the
        /// language and fill helpers from it, so they depend on Page_Load having run first.
        /// </summary>
        private LPWebFrontend lpwebfrontend;

        /// <summary>
        /// Hides the base Master with a typed cast so Page_Load can set Theme and read or clear
        /// BtnAction.
        /// </summary>
        public new ASMaster Master
        {
            get { return (ASMaster)base.Master; }
        }

        /// <summary>
        /// Keeps the summary block and its separator line in step: Page_Load hides both on every
        /// request and DoImport shows both after a run.
        /// </summary>
        private bool SumVisibility
        {
            get { return divSum.Visible; }
            set
            {
                divSum.Visible = value;
                pSumLine.Visible = value;
            }
        }

        /// <summary>
        /// Sets every localized caption and validator message; Page_Load calls it only on the
        /// first, non-postback request.
        /// </summary>
        private void FillLabels()
        {
            log.Debug("Import.FillLabels called");

            // Sets the hint text that the reseller search box shows while it is empty.
            tbResellerActTxt.Attributes["placeholder"] = LanguageCollection.getTextForID(lpwebfrontend.Language, 3024);
            lblHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 28); // Import;
            lblSubHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 161); // Import des entry_keys par CSV Datei, fuer:;
            lblStart.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 13); // start;
            lblCancel.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 34); // cancel;
            lblSelect.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 14); // choose;
            lblSummaryHead.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 162); // Importzusammenfassung;
            lblInformation.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 163); // Information zum Format der CSV-Datei;
            // Captions of input fields get a trailing colon; the validator messages below reuse
            // the same text IDs without it.
            LabelProject.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 85) + ":"; // Projekt;
            LabelImporttype.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 243) + ":"; // Importtype;
            // Required-field messages are built from the "specify.field" template with the field's
            // own caption put into it.
            RequiredFieldValidatorProject.ErrorMessage = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", LanguageCollection.getTextForID(lpwebfrontend.Language, 85));
            RequiredFieldValidatorImportType.ErrorMessage = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", LanguageCollection.getTextForID(lpwebfrontend.Language, 243));
            lblSameValues.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 532); // Werte fuer alle Zeilen der CSV-Datei;

            lblSVModule.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 46) + ":"; // Model;
            lblSVIsLocked.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 35) + ":"; // Locked;
            lblSVMaxTries.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 36) + ":"; // Maximum tries;
            lblSVCheckLicenceDays.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 71) + ":"; // Check licence after;
            lblSVExternalGroup.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 87) + ":"; // External group;
            lblSVExternalID.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 88) + ":"; // External ID;
            lblSVNotice.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 252) + ":"; // Notice;
            lblSVReseller.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 492) + ":"; // Reseller;

            // The range messages name 0 to 9999, which fits the four-character limit that DoImport
            // applies to maxtries and checklicencedays values in the CSV.
            revSVMaxTries.ErrorMessage = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "invalid.range", LanguageCollection.getTextForID(lpwebfrontend.Language, 36), "0", "9999");
            revSVCheckLicenceDays.ErrorMessage = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "invalid.range", LanguageCollection.getTextForID(lpwebfrontend.Language, 71), "0", "9999");
        }

        /// <summary>
        /// Fills the project, import type, lock state and module lists and sets whether the
        /// reseller controls are visible; called only on the first request.
        /// </summary>
        private void FillCombos()
        {
            log.Debug("Import.FillCombos called");

            // With a reseller already chosen, the clear icon shows and the search box is hidden;
            // with none, the search box shows and the clear icon is hidden.
            if (!string.IsNullOrEmpty(tbSVReseller.Text))
            {
                imgClearReseller.Style.Remove("visibility");
                tbResellerActTxt.Style.Add("visibility", "hidden");
            }
            else
            {
                imgClearReseller.Style.Add("visibility", "hidden");
                tbResellerActTxt.Style.Remove("visibility");
            }

            // The project list is filled first because FillModuleCombo at the end reads its
            // selected value.
            lpwebfrontend.FillProjectCombo(ddlProjects, true, false, true, false, true, lpwebfrontend.userloggedin);

            // Cleared before adding so a repeat call does not duplicate the two entries.
            ddlImporttype.Items.Clear();

            // Each item's value is the KeyType enum number as a string; DoImport compares
            // SelectedValue with these strings and converts it to the stored Keytype.
            ListItem lstItemforddl = new ListItem();
            lstItemforddl.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 2039); // CDKEY mit AutoMODID
            lstItemforddl.Value = ((int)ASActivationService.KeyType.CDKEY).ToString();
            ddlImporttype.Items.Add(lstItemforddl);

            lstItemforddl = new ListItem();
            lstItemforddl.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 2008); // CDKEY mit spezieller ModuleID
            lstItemforddl.Value = ((int)ASActivationService.KeyType.MODID).ToString();
            ddlImporttype.Items.Add(lstItemforddl);

            ddlSVIsLocked.Items.Clear();
            // The empty first item means "no fixed lock state"; DoImport applies this list only
            // when its value is non-empty, and "1" or "0" goes to isStrYes.
            ddlSVIsLocked.Items.Add(string.Empty);
            ddlSVIsLocked.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 533), "1")); // Locked;
            ddlSVIsLocked.Items.Add(new ListItem(LanguageCollection.getTextForID(lpwebfrontend.Language, 534), "0")); // Unlocked;

            FillModuleCombo();
        }

        /// <summary>
        /// Loads the modules of the selected project; it also runs when the project selection
        /// changes.
        /// </summary>
        private void FillModuleCombo()
        {
            if (!string.IsNullOrEmpty(ddlProjects.SelectedValue))
            {
                WebProject projectactual = ASConfiguration.Projects.getProjectByIdOrDesc(ddlProjects.SelectedValue);
                lpwebfrontend.FillModuleCombo(ddlSVModules, projectactual, false, true);
                // The empty entry at index 0 means "no fixed module", so DoImport leaves ModuleID
                // as the CSV set it unless a real module is picked.
                ddlSVModules.Items.Insert(0, string.Empty);
            }
            else
            {
                // With no project selected the module list is left as it was.
                return;
            }
        }

        /// <summary>
        /// AjaxPro method for the reseller search; it needs read-write session access because the
        /// lookup setup is passed the Session, while GetLookupResult below only reads it.
        /// </summary>
        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public void PrepareLookup(string field)
        {
            MelriRa.clLookup.PrepareLookup(field, string.Empty, string.Empty, string.Empty, Session, (int)MelriRa.clLookup.resultInfo.CustomerInfo_companyname);
        }

        /// <summary>
        /// Returns the lookup outcome for the given field, read from the session by the shared
        /// frontend helper.
        /// </summary>
        [AjaxMethod(HttpSessionStateRequirement.Read)]
        public string GetLookupResult(string field)
        {
            return LPWebFrontend.HandleCustomerLookupResult(Session, field);
        }

        /// <summary>
        /// Runs the whole import on one postback; lines are read, checked and stored one at a time,
        /// so keys saved before a later failure stay in the database.
        /// </summary>
        private void DoImport()
        {
            // Declared outside the try so the finally block can dispose the reader even when
            // reading throws.
            CSVReader reader = null;
            try
            {
                // Without both a project and an import type nothing happens and no message is
                // shown; the validators are meant to catch this first.
                if (!string.IsNullOrEmpty(ddlProjects.SelectedValue) && !string.IsNullOrEmpty(ddlImporttype.SelectedValue))
                {
                    WebProject webproject = ASConfiguration.Projects.getProjectByIdOrDesc(ddlProjects.SelectedValue);

                    // An empty file name or one not ending in "csv" (case ignored) only makes the
                    // "choose" label visible.
                    if (!string.IsNullOrEmpty(uploadCSV.Value))
                    {
                        if (uploadCSV.Value.ToLower().EndsWith("csv"))
                        {
                            // Both files have fixed names in the user's directory, so every import
                            // replaces the previous upload and error file.
                            string path = SWUtil.fitPath(Session["UserDirectory"].ToString()) + "import.csv";
                            string pathDownload = SWUtil.fitPath(Session["UserDirectory"].ToString()) + "errors.csv";
                            // The link URL is the path from "pagecontent" onward; for example
                            // ".../web/pagecontent/u1/errors.csv" gives
                            // "pagecontent/u1/errors.csv".
                            string download = pathDownload.Substring(pathDownload.IndexOf("pagecontent"));
                            // Despite its name this list collects every line that contains a
                            // semicolon; index 0 is the header, and its count feeds the summary.
                            ArrayList alCSVFirstLine = new ArrayList();
                            ArrayList alErrorLines = new ArrayList();
                            System.Web.HttpPostedFile file = uploadCSV.PostedFile;
                            // The old upload is removed first so the reader never sees a stale
                            // file.
                            if (File.Exists(path))
                            {
                                File.Delete(path);
                            }
                            if (file.InputStream.CanRead) // Reading is allowed
                            {
                                file.SaveAs(path); // Saving into the local folder
                            }
                            else
                            {
                                // Appends the "cannot be read" text and shows the error label.
                                lblError.Text += LanguageCollection.getTextForID(lpwebfrontend.Language, 17); // Datei kann nicht gelesen werden!\n;
                                lblError.Visible = true;
                            }

                            // Reads from the saved copy, not from the upload stream.
                            reader = new CSVReader(path);
                            log.Debug("Read lines...");
                            string[] line;
                            ArrayList alCSVHeader = new ArrayList();
                            // Only element 0 of each returned array is used and split on ';' here;
                            // a line without any semicolon is skipped and counted nowhere,
                            // including a header with one column.
                            while ((line = reader.GetCSVLine()) != null)
                            {   // column separator must be csv
                                if (line.GetValue(0).ToString().IndexOf(";") == -1)
                                    continue;

                                // The line is recorded before the header test, so the first line
                                // with a semicolon becomes the header and every later one is data.
                                alCSVFirstLine.Add(line.GetValue(0).ToString());  // 0 ist die Zeile, Header steht im index 0
                                ASActivation activation = new ASActivation();
                                string strErrors = string.Empty;
                                string[] lineValue = line.GetValue(0).ToString().Split(';');
                                // A count above one means a header has already been recorded, so
                                // this is a data line.
                                if (alCSVFirstLine.Count > 1) // the first csv line is the header
                                {
                                    // Value i is matched with header name i, compared trimmed and
                                    // in lower case; unknown names fall to the default case.
                                    for (int i = 0; i < lineValue.GetLength(0); i++) // Loop over current line values
                                    {
                                        switch (alCSVHeader[i].ToString().Trim().ToLower())
                                        {
                                            // Entrykey must be present and at most 255 characters;
                                            // the value is assigned even when it fails, but any
                                            // error text stops the save.
                                            case "entrykey":
                                                if (string.IsNullOrEmpty(lineValue.GetValue(i).ToString()))
                                                {
                                                    strErrors += LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", alCSVHeader[i].ToString()) + " ";
                                                }
                                                else if (lineValue.GetValue(i).ToString().Length > 255)
                                                {
                                                    strErrors += LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "too.long", alCSVHeader[i].ToString(), "255") + " ";
                                                }
                                                activation.Entrykey = lineValue.GetValue(i).ToString();
                                                break;
                                            // ModuleID may be empty only for the CDKEY import
                                            // type, is limited to 50 characters and must resolve
                                            // in the project's module XML; that lookup runs for
                                            // every value, an empty one included.
                                            case "moduleid":
                                                if (string.IsNullOrEmpty(lineValue.GetValue(i).ToString())
                                                    && ddlImporttype.SelectedValue != ((int)ASActivationService.KeyType.CDKEY).ToString())
                                                {
                                                    strErrors += LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", alCSVHeader[i].ToString()) + " ";
                                                }
                                                if (lineValue.GetValue(i).ToString().Length > 50)
                                                {
                                                    strErrors += LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "too.long", alCSVHeader[i].ToString(), "50") + " ";
                                                }
                                                if (webproject.MainProjectXML[lineValue.GetValue(i).ToString()] == null)
                                                {
                                                    // Message 688 gets the module in "(1)" and the
                                                    // project description, or the project name when that
                                                    // is empty, in "(2)".
                                                    strErrors += LanguageCollection.getTextForID(lpwebfrontend.Language, 688).Replace("(1)", lineValue.GetValue(i).ToString()).Replace("(2)", (string.IsNullOrEmpty(webproject.ProjectDescription)) ? webproject.Projectname : webproject.ProjectDescription) + " ";
                                                }
                                                activation.ModuleID = lineValue.GetValue(i).ToString();
                                                break;
                                            case "externalgroup":
                                                if (lineValue.GetValue(i).ToString().Length > 50)
                                                {
                                                    strErrors += LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "too.long", alCSVHeader[i].ToString(), "50") + " ";
                                                }
                                                activation.ExternalGroup = lineValue.GetValue(i).ToString();
                                                break;
                                            case "externalid":
                                                if (lineValue.GetValue(i).ToString().Length > 50)
                                                {
                                                    strErrors += LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "too.long", alCSVHeader[i].ToString(), "50") + " ";
                                                }
                                                activation.ExternalID = lineValue.GetValue(i).ToString();
                                                break;
                                            // Any text is accepted here; isStrYes turns it into
                                            // the boolean.
                                            case "islocked":
                                                activation.IsLocked = SWUtil.isStrYes(lineValue.GetValue(i).ToString());
                                                break;
                                            // An empty value takes the project's limit:
                                            // NoOfAllowedKeyOccur for CDKEY imports, otherwise
                                            // NoOfAllowedEntryOccur; a given value is limited to
                                            // four characters (at most 9999).
                                            case "maxtries":
                                                if (string.IsNullOrEmpty(lineValue.GetValue(i).ToString()))
                                                {   // lock the max tries with the project settings
                                                    if (ddlImporttype.SelectedValue == ((int)ASActivationService.KeyType.CDKEY).ToString())
                                                        activation.MaxTries = webproject.NoOfAllowedKeyOccur;
                                                    else
                                                        activation.MaxTries = webproject.NoOfAllowedEntryOccur;
                                                }
                                                else
                                                {
                                                    if (lineValue.GetValue(i).ToString().Length > 4)
                                                    {
                                                        strErrors += LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "too.long", alCSVHeader[i].ToString(), "4") + " ";
                                                    }
                                                    activation.MaxTries = Convert.ToInt32(lineValue.GetValue(i).ToString());
                                                }
                                                break;
                                            case "checklicencedays":
                                                if (lineValue.GetValue(i).ToString().Length > 4)
                                                {
                                                    strErrors += LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "too.long", alCSVHeader[i].ToString(), "4") + " ";
                                                }
                                                // An empty value becomes 0 days; otherwise the
                                                // number is converted after the same four-character
                                                // check.
                                                activation.CheckLicenceDays = string.IsNullOrEmpty(lineValue.GetValue(i).ToString()) ? 0 : Convert.ToInt32(lineValue.GetValue(i).ToString());
                                                break;
                                            case "notice":
                                                // Notice may hold up to 8000 characters.
                                                if (lineValue.GetValue(i).ToString().Length > 8000)
                                                {
                                                    strErrors += LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "too.long", alCSVHeader[i].ToString(), "8000") + " ";
                                                }
                                                activation.Notice = lineValue.GetValue(i).ToString();
                                                break;
                                            // A non-empty value under an unknown column rejects
                                            // the line; empty values under such columns are
                                            // ignored.
                                            default:
                                                if (lineValue.GetValue(i).ToString() != "")
                                                {
                                                    strErrors += LanguageCollection.getTextForID(lpwebfrontend.Language, 153).Replace("(1)", "'" + alCSVHeader[i].ToString() + "'") + " ";
                                                    // The page-level label is overwritten each time, so
                                                    // only the last unknown column named is shown.
                                                    lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 153).Replace("(1)", "'" + alCSVHeader[i].ToString() + "'"); // [1] not defined;
                                                    lblError.Visible = true;
                                                }
                                                break;
                                        }
                                    }

                                    // Page values fill a field only when the raw header line lacks
                                    // that column name (substring, case ignored) and the control
                                    // is non-empty; with header "Entrykey;Notice" and max tries
                                    // "3" on the page, MaxTries becomes 3.
                                    if (string.IsNullOrEmpty(strErrors))
                                    {
                                        // Setting of fixed values
                                        if (alCSVFirstLine[0].ToString().ToLower().IndexOf("moduleid") == -1
                                            && !string.IsNullOrEmpty(ddlSVModules.SelectedValue))
                                            activation.ModuleID = ddlSVModules.SelectedValue;
                                        if (alCSVFirstLine[0].ToString().ToLower().IndexOf("islocked") == -1
                                            && !string.IsNullOrEmpty(ddlSVIsLocked.SelectedValue))
                                            activation.IsLocked = SWUtil.isStrYes(ddlSVIsLocked.SelectedValue);
                                        if (alCSVFirstLine[0].ToString().ToLower().IndexOf("externalgroup") == -1
                                            && !string.IsNullOrEmpty(tbSVExternalGroup.Text))
                                            activation.ExternalGroup = tbSVExternalGroup.Text;
                                        if (alCSVFirstLine[0].ToString().ToLower().IndexOf("externalid") == -1
                                            && !string.IsNullOrEmpty(tbSVExternalID.Text))
                                            activation.ExternalID = tbSVExternalID.Text;
                                        if (alCSVFirstLine[0].ToString().ToLower().IndexOf("maxtries") == -1
                                            && !string.IsNullOrEmpty(tbSVMaxTries.Text))
                                            activation.MaxTries = Convert.ToInt32(tbSVMaxTries.Text);
                                        if (alCSVFirstLine[0].ToString().ToLower().IndexOf("checklicencedays") == -1
                                            && !string.IsNullOrEmpty(tbSVCheckLicenceDays.Text))
                                            activation.CheckLicenceDays = Convert.ToInt32(tbSVCheckLicenceDays.Text);
                                        if (alCSVFirstLine[0].ToString().ToLower().IndexOf("notice") == -1
                                            && !string.IsNullOrEmpty(tbSVNotice.Text))
                                            activation.Notice = tbSVNotice.Text;

                                        // Licence info, expiry, max version, project name and key
                                        // type always come from the project and the import type
                                        // dropdown, never from the CSV.
                                        activation.LicenceInfo = webproject.DefaultLicenceInfo;
                                        activation.ExpiresAfterDays = webproject.ExpiresAfterDay;
                                        activation.MaxVersion = webproject.DefaultMaxVersion;
                                        activation.Projectname = webproject.Projectname;
                                        activation.Keytype = Convert.ToInt32(ddlImporttype.SelectedValue);

                                        // Failures in this block become error lines and the loop
                                        // goes on with the next line.
                                        try
                                        {
                                            // Prevent doubble use of the key
                                            string strSelect = "select * from tblWASActivation where Entrykey = '" + MySqlHelper.EscapeString(activation.Entrykey) + "'";
                                            // A key already in tblWASActivation is not saved
                                            // again; text 20 is thrown and ends up in the error
                                            // file.
                                            if (!SWUtilMySql.existsRecord(ASConfiguration.ConnectionString, strSelect))
                                            {
                                                // Each key gets its own connection and transaction,
                                                // so the activation row and its reseller link are
                                                // committed or rolled back together.
                                                using (MySqlConnection dbConn = new MySqlConnection(ASConfiguration.ConnectionString))
                                                {
                                                    dbConn.Open();
                                                    MySqlTransaction transaction = dbConn.BeginTransaction();
                                                    {
                                                        try
                                                        {
                                                            log.Debug(string.Format("Store key {0} in transaction...", activation.Entrykey));
                                                            ASActivationService service = new ASActivationService(dbConn);
                                                            // A false return from Save is turned into an
                                                            // exception so the catch below rolls back.
                                                            if (!service.Save(activation, transaction))
                                                                throw new Exception(LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "save.failed")); // Unable to save! Please check the input data!
                                                            
                                                            // Store the reseller
                                                            if (!string.IsNullOrEmpty(hfResellerResult.Value))
                                                            {
                                                                // The link row uses the idWASActivation value that
                                                                // the activation holds after Save.
                                                                log.Debug(string.Format("Store reseller link in tblCustomerInfoWASActivation: {0}", activation.Entrykey));
                                                                strSelect = "insert into tblCustomerInfoWASActivation (idxCustomerInfo, idxWASActivation) values (@idxCustomerInfo, @idxWASActivation)";
                                                                using (MySqlCommand command = new MySqlCommand(strSelect, dbConn, transaction))
                                                                {
                                                                    command.Parameters.AddWithValue("@idxCustomerInfo", hfResellerResult.Value);
                                                                    command.Parameters.AddWithValue("@idxWASActivation", activation.idWASActivation);
                                                                    // A negative affected-row count is treated as a
                                                                    // failed insert.
                                                                    if (command.ExecuteNonQuery() < 0)
                                                                        throw new Exception(LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "save.failed")); // Unable to save! Please check the input data!
                                                                }
                                                            }

                                                            log.Debug(string.Format("Commit transaction for key: {0}", activation.Entrykey));
                                                            transaction.Commit();
                                                        }
                                                        catch (Exception)
                                                        {
                                                            // Rolls back and rethrows so the outer catch records
                                                            // the line with the message.
                                                            transaction.Rollback();
                                                            throw;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                                throw new Exception(LanguageCollection.getTextForID(lpwebfrontend.Language, 20)); // Key vorhanden!;
                                        }
                                        catch (Exception ex)
                                        {
                                            // The error line is the raw line plus ";" and the
                                            // message, which fills the extra Errors column of the
                                            // error file.
                                            alErrorLines.Add(line.GetValue(0).ToString() + ";" + ex.Message);
                                            log.Error(string.Format("Import: unable to store key {0}", activation.Entrykey), ex);
                                        }
                                    }
                                    else
                                        alErrorLines.Add(line.GetValue(0).ToString() + ";" + strErrors);
                                }
                                else
                                { // Kopfzeile, Definition der Spalten
                                    // Projectname and KeyType are always placed at the end of the
                                    // header list, so both are taken from the page; dropping such
                                    // a column from its real position moves every later column one
                                    // place left.
                                    for (int i = 0; i < lineValue.GetLength(0); i++)
                                    {
                                        if (lineValue.GetValue(i).ToString().ToLower() != "projectname" && lineValue.GetValue(i).ToString().ToLower() != "keytype")
                                            alCSVHeader.Add(lineValue.GetValue(i).ToString());
                                    }
                                    alCSVHeader.Add("Projectname");
                                    alCSVHeader.Add("KeyType");
                                }
                            }

                            // Generate csv file with errors
                            if (alErrorLines.Count > 0)
                            {
                                // The error file repeats the original header with an added
                                // ";Errors" column, written once before the first error line.
                                string errorText = string.Empty;
                                for (int i = 0; i < alErrorLines.Count; i++)
                                {
                                    if (i == 0)
                                    {
                                        errorText += alCSVFirstLine[0].ToString() + ";Errors\n";
                                    }

                                    errorText += alErrorLines[i].ToString() + "\n";
                                }

                                // File.Create replaces any earlier error file; the text is written
                                // as UTF-8 bytes.
                                using (FileStream fs = File.Create(pathDownload))
                                {
                                    byte[] errorTextByte = new UTF8Encoding(true).GetBytes(errorText);
                                    fs.Write(errorTextByte, 0, errorTextByte.Length);
                                    fs.Close();
                                    hlErrors.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 159); // Download starten;
                                    // The link points to the relative URL worked out at the start.
                                    hlErrors.NavigateUrl = download;
                                    hlErrors.Visible = true;
                                }
                            }

                            // Summary of the import
                            int count = alCSVFirstLine.Count - 1 - alErrorLines.Count;
                            // Data lines minus errors: a header plus 10 lines with 3 errors gives
                            // 11 - 1 - 3 = 7; with no line read the result is -1 and is clamped to
                            // 0.
                            if (count < 0)
                                count = 0;
                            lblSummary.Text = count.ToString() + " " + LanguageCollection.getTextForID(lpwebfrontend.Language, 157) + "<br />"; // Zeile sind ohne Fehler importiert;
                            lblSummary.Text += alErrorLines.Count.ToString() + " " + LanguageCollection.getTextForID(lpwebfrontend.Language, 158); // Zeile sind gar nicht oder mit Fehler importiert;
                            SumVisibility = true;
                        }
                        else
                            lblSelect.Visible = true;
                    }
                    else
                        lblSelect.Visible = true;
                }
                else
                { }
            }
            catch (Exception ex)
            {
                // Any exception here, such as a failed number conversion, stops the remaining
                // lines; text 21 and the message are shown and the summary stays hidden.
                log.Error("Error during import: ", ex);
                lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 21) + " " + ex.Message;
                lblError.Visible = true;
            }
            finally
            {
                // Closes the CSV file whether the import ended normally or not.
                if (reader != null)
                    reader.Dispose();
            }
        }

        #region Events

        /// <summary>
        /// Registers the page with AjaxPro for the lookup methods, then resets the error, "choose"
        /// label and summary, so only messages set during this request show.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            AjaxPro.Utility.RegisterTypeForAjax(typeof(Import));

            // The frontend object must already be in the session; every later step reads the
            // language and user from it.
            lpwebfrontend = ((LPWebFrontend)Session["LPWebFrontend"]);
            lblError.Visible = false;
            lblError.Text = "";
            bool writevalid = true;
            lblSelect.Visible = false;
            SumVisibility = false;

            // Only users passing this rights check may use the page; others are redirected below.
            writevalid = IsUserValid(lpwebfrontend, "tls");

            log.Info("Import.aspx");
            Master.Theme = (int)ASMaster.Themes.Jobs;
            Session["ShowLPWASSidebar"] = "true";
            if (writevalid)
            {
                if (!IsPostBack)
                {
                    FillLabels();
                    FillCombos();
                }
                else // Postback
                {
                    // The master page's toolbar reports which button was pressed; "start" runs the
                    // import and "cancel" leaves the page.
                    switch (Master.BtnAction)
                    {
                        case "start":
                            lbStart_Click(sender, e);
                            break;
                        case "cancel":
                            lbCancel_Click(sender, e);
                            break;
                        default: { } break;
                    }
                    // Cleared after handling so the action is not run again on the next postback.
                    Master.BtnAction = string.Empty;
                }
            }
            else
            {
                log.Debug("Access Denied!");
                // Denied users go to the start page with an access flag in the query string.
                Response.Redirect("Start.aspx?access=denied");
            }
        }

        protected void ddlImporttype_SelectedIndexChanged(object sender, EventArgs e)
        {
            log.Debug("Import.SelectedIndexChanged called");

            // For the MODID type the format help marks ModuleID with an asterisk, matching
            // DoImport's rule that ModuleID is then required.
            if (ddlImporttype.SelectedValue == ((int)ASActivationService.KeyType.MODID).ToString())
                lblInformation.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 163).Replace("ModuleID", "ModuleID*"); // Information zum Format der CSV-Datei;
            else
                lblInformation.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 163); // Information zum Format der CSV-Datei;
        }

        #region Button

        /// <summary>
        /// Runs the import; it is reached through the master page's "start" action.
        /// </summary>
        protected void lbStart_Click(object sender, EventArgs e)
        {
            log.Debug("Import.Import called");

            DoImport();
        }

        /// <summary>
        /// Leaves the page without importing.
        /// </summary>
        protected void lbCancel_Click(object sender, EventArgs e)
        {
            log.Debug("Import.Cancel called");

            Response.Redirect("Start.aspx");
        }

        protected void lbLogout_Click(object sender, EventArgs e)
        {
            log.Debug("Import.Logout called");

            // Ends the session before redirecting, so the user must log in again.
            Session.Abandon();
            Response.Redirect("Login.aspx");
        }
        #endregion //Button

        /// <summary>
        /// Reloads the modules so the "same values" module list matches the newly selected project.
        /// </summary>
        protected void ddlProjects_SelectedIndexChanged(object sender, EventArgs e)
        {
            FillModuleCombo();
        }

        #endregion //Events
    }
}
