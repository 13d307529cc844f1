/*
 * Shows and stores the settings of one module inside a license value set, either adding a new
 * module (module id "-1") or editing an existing one. Page_Load reads the set id, module id and
 * part id from the query string on the first request. It then fills the labels, combos and text
 * boxes and keeps the loaded LicValAggregate in the session, keyed by module id. On postback it
 * takes that aggregate back from the session and runs the master page's button action. Save checks
 * the input, writes one LicVal record per setting token through LicValService, marks the set as
 * changed and redirects to LicenseView. ModuleChanged is an AjaxPro call that returns the name,
 * type and value mode of the module picked in the combo.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using log4net;
using System.IO;

using PelteLinMySQL.NET;

using MelriRa;

using SelvaLix.service;
using SelvaLix.ServiceAccess;
using SelvaLix.Impl;

using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Services;
using SelvaLix.Domain.BObjects;

using MySql.Data.MySqlClient;

/// <summary>
/// Page for one module of a license value set; hfModuleId holds "-1" for a new module and the real
/// module id when editing, and most methods branch on that value.
/// </summary>
public class ModuleView : ActivationServerPage
{
    protected System.Web.UI.WebControls.Image imgHeader;
    protected Label lblHeader;
    protected Label lblInformation;
    protected Label lblError;
    protected Label lblInfo;
    protected Label lblSubHeader;
    protected DropDownList ddlModuleId;
    protected Label lblModuleId;
    protected TextBox tbModuleName;
    protected Label lblModuleName;
    protected TextBox tbNumberOfLicenses;
    protected DropDownList ddlValue;
    protected Label lblNumberOfLicenses;
    protected TextBox tbModuleType;
    protected Label lblModuleType;
    protected TextBox tbValidUntilDay;
    protected Label lblValidUntilDay;
    protected TextBox tbValidUntil;
    protected Label lblValidUntil;
    protected CheckBox chkDemo;
    protected TextBox tbInternalFlag;
    protected Label lblInternalFlag;
    protected DropDownList ddlActivationState;
    protected Label lblActivationState;
    protected AjaxControlToolkit.CalendarExtender ceValidUntilDay;
    protected Label lblSave;
    protected Label lblSaveAndActivate;
    protected Label lblCancel;
    /// <summary>
    /// The hidden fields carry the request state across postbacks: part id, module id, value set
    /// id, the project name once it is looked up, and whether the module uses the yes/no value
    /// combo ("yn") or the count text box ("std").
    /// </summary>
    protected HiddenField hfPartID;
    protected HiddenField hfModuleId;
    protected HiddenField hfIdLicValueSet;
    protected HiddenField hfProjectname;
    protected HiddenField hfModuleType;

    /// <summary>
    /// Frontend object taken from the session "LPWebFrontend" entry; gives the language for all
    /// texts, the logged-in user's date format and the DB-to-display converters.
    /// </summary>
    private MelriRa.LPWebFrontend lpwebfrontend;

    private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Typed access to the master page, used for its Theme and BtnAction members.
    /// </summary>
    public new ASMaster Master
    {
        get
        {
            return (ASMaster)base.Master;
        }
    }

    /// <summary>
    /// Records of the module being shown, indexed by token; stays empty for a new module until Save
    /// adds records, and is carried between requests through the session key "modValues" plus the
    /// module id.
    /// </summary>
    private SelvaLix.Domain.Aggregates.LicValAggregate modValues = new SelvaLix.Domain.Aggregates.LicValAggregate();

    /// <summary>
    /// Sets every caption from the language collection by numeric text id, so the page follows the
    /// user's language.
    /// </summary>
    private void FillLabels()
    {
        log.Debug("ModuleView.FillLabels called");
        lblHeader.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 26);
        lblInformation.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 468);
        lblModuleId.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 458);
        lblModuleName.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 459);
        lblNumberOfLicenses.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 460);
        lblModuleType.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 461);
        lblValidUntilDay.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 462);
        lblValidUntil.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 463);
        chkDemo.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 464);
        lblInternalFlag.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 465);
        lblActivationState.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 466);
        lblSave.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 72);
        lblSaveAndActivate.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 555);
        lblCancel.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 34);
    }

    /// <summary>
    /// Fills the two fixed combos and, for a new module only, the list of modules the project
    /// offers; an exception here disables every input and shows its message.
    /// </summary>
    private void FillCombos()
    {
        log.Debug("ModuleView.FillCombos called...");
        // Value
        ddlValue.Items.Clear();
        // The yes/no combo stores "1" and "0" as values, the same strings Save writes into token 1
        // for type-4 modules.
        ddlValue.Items.Add(new ListItem(SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 231), "1"));
        ddlValue.Items.Add(new ListItem(SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 232), "0"));
        ddlValue.SelectedIndex = 0;


        // Activation state
        ddlActivationState.Items.Clear();
        // Activation state values "0", "1" and "2"; the activate button in Page_Load selects "2"
        // before saving.
        ddlActivationState.Items.Add(new ListItem(SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 2521), "0"));
        ddlActivationState.Items.Add(new ListItem(SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 2522), "1"));
        ddlActivationState.Items.Add(new ListItem(SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 2523), "2"));
        ddlActivationState.SelectedIndex = 0;

        // Liste der Module (only on 'NEW')
        try
        {
            if (hfModuleId.Value == "-1")
            {
                string query;
                string selProjectname;
                // The project name is looked up once through the activation linked to this value
                // set and then cached in hfProjectname, so later postbacks and Save skip the
                // query; a bad set id turns into 0 through strToIntDef.
                if (String.IsNullOrEmpty(hfProjectname.Value))
                {
                    query = "select A.Projectname from tblWASActivation A inner join tblLVSActivation LVSA on A.idWASActivation = LVSA.idxWASActivation " +
                        "where LVSA.idxLicValueSet = " + SWUtil.strToIntDef(hfIdLicValueSet.Value, 0);

                    selProjectname = SWUtilMySql.getStringByQuery(ASConfiguration.ConnectionString, query, "Projectname", String.Empty);
                    hfProjectname.Value = selProjectname;
                }
                else
                {
                    selProjectname = hfProjectname.Value;
                }
                log.Debug("Projectname is: " + selProjectname);
                WebProject project = ASConfiguration.Projects.getProjectByIdOrDesc(selProjectname);
                // A missing project raises the text 467 message, which the catch below shows after
                // disabling the page.
                if (project != null)
                {
                    // The two false arguments are passed through to FillModuleCombo unchanged;
                    // afterwards the first entry is selected so the name and type boxes match what
                    // the combo shows.
                    lpwebfrontend.FillModuleCombo(ddlModuleId, project, false, false);
                    // select first item
                    if (ddlModuleId.Items.Count > 0)
                    {
                        ddlModuleId.SelectedIndex = 0;
                        if (project.MainProjectXML == null)
                        {
                            log.Info("The project " + project.Projectname + " has no MainProjectXML information!");
                        }
                        else
                        {
                            // Name and type come from MainProjectXML[0], which assumes the first
                            // project module is the one now selected in the combo.
                            tbModuleName.Text = project.MainProjectXML[0].ModuleName;
                            tbModuleType.Text = lpwebfrontend.DataManipulation.ModuleType.DB2DisplayValue(project.MainProjectXML[0].ModuleType.ToString(), string.Empty);
                            // Type 4 is handled as a yes/no module: hfModuleType "yn" makes Save
                            // read ddlValue, anything else means "std" and the count text box.
                            hfModuleType.Value = project.MainProjectXML[0].ModuleType == 4 ? "yn" : "std";
                            if (project.MainProjectXML[0].ModuleType == 4)
                            {
                                // Only one of the two value inputs is visible at a time; the label
                                // text swaps with them.
                                lblNumberOfLicenses.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 379); // Value
                                ddlValue.Style.Remove("display");
                                tbNumberOfLicenses.Style.Add("display", "none");
                            }
                            else
                            {
                                lblNumberOfLicenses.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 460);
                                ddlValue.Style.Add("display", "none");
                                tbNumberOfLicenses.Style.Remove("display");
                            }
                        }
                    }
                    else
                    {
                        // no modules in existing lic file --> only available moduls can be choosen
                    }
                }
                else
                {
                    // liste leer lassen
                    throw new Exception(SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 467));
                }
            }
            else
            {
                // keine Module suchen, da bereits vorhanden
            }
        }
        catch (Exception ex)
        {
            log.Error("ModuleView.FillCombos causes an exception: ", ex);
            DisablePage();
            lblError.Text = ex.Message;
            lblError.Visible = true;
        }

    }

    /// <summary>
    /// In edit mode loads the stored records of this module and spreads them over the inputs by
    /// token; in new mode it does nothing.
    /// </summary>
    private void FillTextboxes()
    {
        try
        {
            log.Debug("ModuleView.FillTextboxes called");
            // nur wenn ALT (ModuleId <> -1)
            if (hfModuleId.Value != "-1")
            {
                string strModType;
                // Only visible settings are read: each record must match a tblLVSCtrl row with
                // IsVisible = 1, and the control rows used are the project's own when any exist,
                // otherwise the ones with Projectname '*'. Only group type 1 and part type 1 are
                // read.
                string query = "select LV.* from tblLicVal LV " +
                    "inner join tblLicValueSet LVS on LV.idxLicValueSet = LVS.idLicValueSet " +
                    "inner join tblLVSActivation LVA on LVA.idxLicValueSet = LVS.idLicValueSet " +
                    "inner join tblWASActivation Act on Act.idWASActivation = LVA.idxWASActivation " +
                    "inner join tblLVSCtrl LVSC on LVSC.Grouptype = LV.Grouptype and LVSC.Projectname = IfNull((select distinct(Projectname) from tblLVSCtrl where Projectname = Act.Projectname), '*') " +
                    "and LVSC.Parttype = LV.Parttype and LVSC.Token = LV.LVToken and IFNULL(LVSC.IsVisible, 0) = 1 " +
                    "where LV.ModuleId = '" + MySqlHelper.EscapeString(hfModuleId.Value) + "' " +
                    " and LV.idxLicValueSet = " + SWUtil.strToIntDef(hfIdLicValueSet.Value, 0) +
                    " and LV.Parttype = 1 and LV.Grouptype = 1 order by LV.idLicVal, LVSC.Sortorder";
                // The loaded aggregate replaces the empty field, and Page_Load then stores it in
                // the session for Save to update.
                modValues = LicValService.getByQuery(ASConfiguration.ConnectionString, query);
                if (modValues != null)
                {
                    // The module id combo holds just the current id, since the id of an existing
                    // module cannot be changed.
                    ddlModuleId.Items.Clear();
                    ddlModuleId.Items.Add(hfModuleId.Value);
                    for (int i = 0; i < modValues.Count; i++)
                    {
                        LicVal modValue = modValues[i];
                        // Records arrive ordered by idLicVal, so token 1 can come before token 4,
                        // and the cases below are written so both orders end with the right input
                        // filled.
                        switch (modValue.LVToken)
                        {
                            case 1:
                                // NrOfLicenses / 'Value'
                                if (tbModuleType.Text == lpwebfrontend.DataManipulation.ModuleType.DB2DisplayValue("4", String.Empty))
                                {
                                    ddlValue.SelectedValue = modValue.getValue();
                                }
                                else
                                {
                                    tbNumberOfLicenses.Text = modValue.getValue();
                                }
                                break;
                            case 2:
                                // Token 2 holds the expiry day; the display value is cut to its
                                // first 10 characters, for example "dd.MM.yyyy" plus a time keeps
                                // only the date.
                                tbValidUntilDay.Text = lpwebfrontend.DataManipulation.DateTime.DB2DisplayValue(modValue.getValue(), String.Empty);
                                if (!String.IsNullOrEmpty(tbValidUntilDay.Text))
                                {
                                    tbValidUntilDay.Text = tbValidUntilDay.Text.Substring(0, 10);
                                }
                                break;
                            case 3:
                                chkDemo.Checked = SWUtil.isStrYes(modValue.getValue());
                                break;
                            case 4:
                                // When the type turns out to be "4" or "y" and token 1 was already
                                // put into the count box, the value moves to ddlValue and the box
                                // is cleared; for example token 1 = "1" then token 4 = "4" ends
                                // with ddlValue on "1" and an empty count box.
                                strModType = modValue.getValue();
                                tbModuleType.Text = lpwebfrontend.DataManipulation.ModuleType.DB2DisplayValue(strModType, String.Empty);
                                if ((strModType == "4" || strModType.ToLower() == "y") && !String.IsNullOrEmpty(tbNumberOfLicenses.Text))
                                {
                                    ddlValue.SelectedValue = tbNumberOfLicenses.Text;
                                    tbNumberOfLicenses.Text = "";
                                }
                                break;
                            case 5:
                                tbValidUntil.Text = modValue.getValue();
                                break;
                            case 6:
                                // Token 6 is used as the expiry day only when token 2 left the day
                                // box empty.
                                if (String.IsNullOrEmpty(tbValidUntilDay.Text))
                                {
                                    tbValidUntilDay.Text = lpwebfrontend.DataManipulation.DateTime.DB2DisplayValue(modValue.getValue(), String.Empty);
                                    if (!String.IsNullOrEmpty(tbValidUntilDay.Text))
                                    {
                                        tbValidUntilDay.Text = tbValidUntilDay.Text.Substring(0, 10);
                                    }
                                }
                                else
                                {
                                }
                                break;
                            case 7:
                                tbModuleName.Text = modValue.getValue();
                                break;
                            // Token 8 is read but not shown.
                            case 8:
                                break;
                            case 9:
                                // Internal flag text is stored wrapped in one leading and one
                                // trailing character (Save adds double quotes); Substring(1,
                                // Length - 2) removes them, so a stored value of 5 characters
                                // keeps the middle 3.
                                tbInternalFlag.Text = modValue.getValue();
                                if (tbInternalFlag.Text.Length >= 2)
                                    tbInternalFlag.Text = tbInternalFlag.Text.Substring(1, tbInternalFlag.Text.Length - 2);
                                break;
                            case 10:
                                ddlActivationState.SelectedValue = modValue.getValue();
                                break;
                        }
                    }

                    // Same visibility switch as in FillCombos, now based on the type display value
                    // the records produced.
                    if (tbModuleType.Text == lpwebfrontend.DataManipulation.ModuleType.DB2DisplayValue("4", String.Empty))
                    {
                        lblNumberOfLicenses.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 379); // Value
                        ddlValue.Style.Remove("display");
                        tbNumberOfLicenses.Style.Add("display", "none");
                    }
                    else
                    {
                        lblNumberOfLicenses.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 460);
                        ddlValue.Style.Add("display", "none");
                        tbNumberOfLicenses.Style.Remove("display");
                    }

                }
                else
                {
                    // A null aggregate from the query shows the text 455 message; exceptions are
                    // only logged.
                    lblError.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 455); // "Informationen zum Modul nicht gefunden!";
                    lblError.Visible = true;
                }
            }
            else
            {
                // keine modValues holen, da new!
            }
        }
        catch (Exception ex)
        {
            log.Error("ModuleView.FillTextboxes causes an exception: ", ex);
        } // enf of try !!!

    }

    /// <summary>
    /// Turns the user's date format into a .NET format string for the calendar: upper-case D and Y
    /// become d and y and lower-case m becomes M, so "DD.mm.YYYY" becomes "dd.MM.yyyy".
    /// </summary>
    private void InitAjaxCalendar()
    {
        ceValidUntilDay.Format = lpwebfrontend.userloggedin.User.DateFormat.Replace('D', 'd').Replace('Y', 'y').Replace('m', 'M');
    }

    /// <summary>
    /// Disables every input; FillCombos calls it when the module list cannot be built.
    /// </summary>
    private void DisablePage()
    {
        // Initial alles disablen, falls nötig wird später enabled
        tbInternalFlag.Enabled = false;
        tbModuleName.Enabled = false;
        tbModuleType.Enabled = false;
        tbNumberOfLicenses.Enabled = false;
        tbValidUntil.Enabled = false;
        tbValidUntilDay.Enabled = false;
        chkDemo.Enabled = false;
        ddlActivationState.Enabled = false;
        ddlModuleId.Enabled = false;
    }

    // some input validation
    private bool CheckInput()
    {
        bool allowedChange = true;

        ArrayList errorList = new ArrayList();
        try
        {
            log.Debug("ModuleView.CheckInput called...");

            //test for quotes
            tbInternalFlag.Text = LPWebFrontend.ValidateString(tbInternalFlag.Text);
            //--- End test for quotes


            //test valid until it is not empty
            if (!String.IsNullOrEmpty(tbValidUntilDay.Text))
            {
                // GetDateFromFormated returns DateTime.MinValue when the text cannot be read as a
                // date, which is the failure signal tested here.
                DateTime test = lpwebfrontend.GetDateFromFormated(tbValidUntilDay.Text, "");
                if (test == DateTime.MinValue)
                {
                    errorList.Add(LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", lblValidUntilDay.Text.Replace(":", String.Empty), SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 59))); // Fehler bei %1: %2
                    allowedChange = false;
                    log.Warn("valid until day must be from type date!");
                }
                else
                {
                    // Test OK
                }
            }
            //--- End test valid until it is not empty

            //test NumofLicences
            if (!String.IsNullOrEmpty(tbNumberOfLicenses.Text))
            {
                try
                {
                    // Only the conversion matters; the parsed number is discarded, and any
                    // non-integer text such as "12a" lands in the catch.
                    Convert.ToInt32(tbNumberOfLicenses.Text, 10);
                }
                catch (Exception)
                {
                    errorList.Add(LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", lblNumberOfLicenses.Text.Replace(":", String.Empty), SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 61))); // Fehler bei %1: %2
                    allowedChange = false;
                    log.Warn("number of licenses must be from type integer!");
                }
            }
            //--- End test NumofLicences

            // test valid until if it is not empty
            if (!String.IsNullOrEmpty(tbValidUntil.Text))
            {
                try
                {
                    // The valid-for-month field must also be a base-10 integer when filled; empty
                    // is allowed and Save then writes "0".
                    Convert.ToInt32(tbValidUntil.Text, 10);
                }
                catch (Exception)
                {
                    errorList.Add(LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", lblValidUntil.Text.Replace(":", String.Empty), SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 61))); // Fehler bei %1: %2
                    allowedChange = false;
                    log.Error("number of licenses must be from type integer!");
                }
            }
            //--- End test valid until if it is not empty

            // ModuleId (new/edit --> read-only, no need for checking)
            //--- End checking ModuleId
            
            //test ModuleId if new already exists in this license
            if (hfModuleId.Value == "-1")
            {
                string query = "select * from tblLicVal where idxLicValueSet = " + SWUtil.strToIntDef(hfIdLicValueSet.Value, 0) + " and ModuleId = '" + MySqlHelper.EscapeString(ddlModuleId.SelectedValue) + "'";
                if (SWUtilMySql.existsRecord(ASConfiguration.ConnectionString, query))
                {
                    errorList.Add(LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "already.exists", SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 46))); // genau einmal! in der Lizenzdatei
                    allowedChange = false;
                    log.Error("ModuleId '" + ddlModuleId.SelectedValue + "' already defined in liense file(id: " + hfIdLicValueSet.Value + ")!");
                }
            }
            //--- End test ModuleId if new already exists in this license
        }
        catch (Exception ex)
        {
            // Any exception counts as a failed check and its message joins the list.
            log.Error("ModuleView.CheckInput causes an exception: ", ex);
            errorList.Add(ex.Message);
            allowedChange = false;
        } // end of try !!
        if (errorList.Count > 0)
        {
            lblError.Visible = true;
            for (int i = 0; i < errorList.Count; i++)
            {
                // Messages are appended to whatever lblError already shows, so each one starts on
                // its own line.
                if (!String.IsNullOrEmpty(lblError.Text))
                {
                    lblError.Text += "<br />";
                }
                lblError.Text += errorList[i].ToString();
            }
        }
        else
        {
        }
        return allowedChange;
    }

    /// <summary>
    /// Writes the module's settings; in new mode it builds fresh LicVal records, in edit mode it
    /// updates the records loaded by FillTextboxes. Success redirects to the license view, and any
    /// failure shows the text 456 message.
    /// </summary>
    private void Save()
    {
        try
        {
            log.Debug("Store License File information.");

            if (CheckInput())
            { // CheckInput gibt `false` bei Fehler zurück
                string query;
                // New mode: every record gets the same value set id, group type 1, part type 1,
                // part id and module id, and differs only in token and value.
                if (hfModuleId.Value == "-1")
                {
                    //NEW mode
                    log.Debug("Create new module.");
                    string selProjectname;
                    // Same cached project name lookup as in FillCombos, needed again because the
                    // project supplies the module's name and type.
                    if (String.IsNullOrEmpty(hfProjectname.Value))
                    {
                        query = "select A.Projectname from tblWASActivation A inner join tblLVSActivation LVSA on A.idWASActivation = LVSA.idxWASActivation " +
                            "where LVSA.idxLicValueSet = " + SWUtil.strToIntDef(hfIdLicValueSet.Value, 0);

                        selProjectname = SWUtilMySql.getStringByQuery(ASConfiguration.ConnectionString, query, "Projectname", String.Empty);
                        hfProjectname.Value = selProjectname;
                    }
                    else
                    {
                        selProjectname = hfProjectname.Value;
                    }
                    log.Debug("Projectname is: " + selProjectname);


                    LicVal modValue;
                    WebProject project = ASConfiguration.Projects.getProjectByIdOrDesc(selProjectname);
                    // The module definition is taken from the project by the selected module id;
                    // without MainProjectXML it is null and tokens 4 and 7 are not written.
                    LPModule module = project.MainProjectXML != null ? project.MainProjectXML[ddlModuleId.SelectedValue] : null;
                    // Num Of Licenses / 'Value'
                    modValue = new LicVal();
                    modValue.idxLicValueSet = SWUtil.strToIntDef(hfIdLicValueSet.Value, 0);
                    modValue.Grouptype = 1;
                    modValue.ModuleID = ddlModuleId.SelectedValue;
                    modValue.Parttype = 1;
                    modValue.PartID = SWUtil.strToIntDef(hfPartID.Value, 0);
                    modValue.LVToken = 1;
                    // hfModuleType, set in FillCombos, decides whether the value comes from the
                    // yes/no combo or the count text box.
                    if (hfModuleType.Value == "yn")
                    {
                        modValue.setValue(ddlValue.SelectedValue);
                    }
                    else
                    {
                        modValue.setValue(tbNumberOfLicenses.Text);
                    }
                    modValues.Add(modValue);
                    // Valid Until Day
                    modValue = new LicVal();
                    modValue.idxLicValueSet = SWUtil.strToIntDef(hfIdLicValueSet.Value, 0);
                    modValue.Grouptype = 1;
                    modValue.ModuleID = ddlModuleId.SelectedValue;
                    modValue.Parttype = 1;
                    modValue.PartID = SWUtil.strToIntDef(hfPartID.Value, 0);
                    modValue.LVToken = 2;
                    if (!String.IsNullOrEmpty(tbValidUntilDay.Text))
                    {
                        // The date is stored in the sortable universal form "yyyy-MM-dd HH:mm:ssZ"
                        // without the trailing Z; an empty day stores an empty string.
                        string strDaBa = lpwebfrontend.GetDateFromFormated(tbValidUntilDay.Text, "").ToString("u");
                        strDaBa = strDaBa.TrimEnd('Z'); // remove 'Z' from end
                        modValue.setValue(strDaBa);
                    }
                    else
                    {
                        modValue.setValue("");
                    }
                    modValues.Add(modValue);
                    // set demo flag
                    modValue = new LicVal();
                    modValue.idxLicValueSet = SWUtil.strToIntDef(hfIdLicValueSet.Value, 0);
                    modValue.Grouptype = 1;
                    modValue.ModuleID = ddlModuleId.SelectedValue;
                    modValue.Parttype = 1;
                    modValue.PartID = SWUtil.strToIntDef(hfPartID.Value, 0);
                    modValue.LVToken = 3;
                    if (chkDemo.Checked)
                    {
                        modValue.setValue("1");
                    }
                    else
                    {
                        modValue.setValue("0");
                    }
                    modValues.Add(modValue);

                    // set ModuleType - from project/moduleId (not allowed to change type for existing modules --> cheating avoided)
                    if (module != null)
                    {
                        modValue = new LicVal();
                        modValue.idxLicValueSet = SWUtil.strToIntDef(hfIdLicValueSet.Value, 0);
                        modValue.Grouptype = 1;
                        modValue.ModuleID = ddlModuleId.SelectedValue;
                        modValue.Parttype = 1;
                        modValue.PartID = SWUtil.strToIntDef(hfPartID.Value, 0);
                        modValue.LVToken = 4;
                        // The type character from the module definition is stored in upper case.
                        modValue.setValue(module.ModuleTypeChar.ToUpper()); // like y, n, std, etc.
                        modValues.Add(modValue);
                    }
                    else
                    {
                        log.Info("The project " + project.Projectname + " has no MainProjectXML information!");
                    }
                    // set ValidForMonth
                    modValue = new LicVal();
                    modValue.idxLicValueSet = SWUtil.strToIntDef(hfIdLicValueSet.Value, 0);
                    modValue.Grouptype = 1;
                    modValue.ModuleID = ddlModuleId.SelectedValue;
                    modValue.Parttype = 1;
                    modValue.PartID = SWUtil.strToIntDef(hfPartID.Value, 0);
                    modValue.LVToken = 5;
                    if (!String.IsNullOrEmpty(tbValidUntil.Text))
                    {
                        modValue.setValue(tbValidUntil.Text);
                    }
                    else
                    {
                        // An empty valid-for-month field is stored as "0".
                        modValue.setValue("0");
                    }
                    modValues.Add(modValue);

                    if (module != null)
                    {
                        // set ModuleName
                        modValue = new LicVal();
                        modValue.idxLicValueSet = SWUtil.strToIntDef(hfIdLicValueSet.Value, 0);
                        modValue.Grouptype = 1;
                        modValue.ModuleID = ddlModuleId.SelectedValue;
                        modValue.Parttype = 1;
                        modValue.PartID = SWUtil.strToIntDef(hfPartID.Value, 0);
                        modValue.LVToken = 7;
                        modValue.setValue(module.ModuleName);
                        modValues.Add(modValue);
                    }
                    else
                    {
                        log.Info("The project " + project.Projectname + " has no MainProjectXML information!");
                    }
                    // set Internal
                    modValue = new LicVal();
                    modValue.idxLicValueSet = SWUtil.strToIntDef(hfIdLicValueSet.Value, 0);
                    modValue.Grouptype = 1;
                    modValue.ModuleID = ddlModuleId.SelectedValue;
                    modValue.Parttype = 1;
                    modValue.PartID = SWUtil.strToIntDef(hfPartID.Value, 0);
                    modValue.LVToken = 9;
                    // The internal flag is stored inside double quotes; FillTextboxes strips the
                    // first and last character when reading it back.
                    modValue.setValue("\"" + tbInternalFlag.Text + "\"");
                    modValues.Add(modValue);
                    // set Activation state
                    modValue = new LicVal();
                    modValue.idxLicValueSet = SWUtil.strToIntDef(hfIdLicValueSet.Value, 0);
                    modValue.Grouptype = 1;
                    modValue.ModuleID = ddlModuleId.SelectedValue;
                    modValue.Parttype = 1;
                    modValue.PartID = SWUtil.strToIntDef(hfPartID.Value, 0);
                    modValue.LVToken = 10;
                    modValue.setValue(ddlActivationState.SelectedValue);
                    modValues.Add(modValue);
                    // All records are saved in one call; the set's modified date is updated and
                    // the page redirects only when it reports success, otherwise the thrown
                    // exception reaches the catch below.
                    if (LicValService.saveLicVals(ASConfiguration.ConnectionString, modValues))
                    {
                        SaveModifiedDate();
                        Response.Redirect("LicenseView.aspx?MKWebRF_idLicValueSet=" + hfIdLicValueSet.Value + "&AccIdx=2");
                    }
                    else
                    {
                        throw new Exception("Unable to store license data!");
                    }
                }
                else
                {
                    //EDIT mode
                    log.Debug("Store existing module.");

                    // Edit mode: each getValue call finds the loaded record of this module whose
                    // token is the fifth argument, matching the token numbers of FillTextboxes,
                    // and setValue changes it in the aggregate from the session.
                    if (tbModuleType.Text == lpwebfrontend.DataManipulation.ModuleType.DB2DisplayValue("4", String.Empty))
                    {
                        modValues.getValue(1, hfModuleId.Value, 1, String.Empty, 1, false).setValue(ddlValue.SelectedValue);
                    }
                    else
                    {
                        modValues.getValue(1, hfModuleId.Value, 1, String.Empty, 1, false).setValue(tbNumberOfLicenses.Text);
                    }
                    if (!String.IsNullOrEmpty(tbValidUntilDay.Text))
                    {
                        string strDaBa = lpwebfrontend.GetDateFromFormated(tbValidUntilDay.Text, "").ToString("u");
                        strDaBa = strDaBa.TrimEnd('Z'); // remove 'Z' from end
                        modValues.getValue(1, hfModuleId.Value, 1, String.Empty, 2, false).setValue(strDaBa);
                    }
                    else
                    {
                        modValues.getValue(1, hfModuleId.Value, 1, String.Empty, 2, false).setValue("");
                        // Clearing the day also clears token 6, because FillTextboxes would
                        // otherwise show it again as a fallback; token 6 may not exist, hence the
                        // null check.
                        if (modValues.getValue(1, hfModuleId.Value, 1, String.Empty, 6, false) != null)
                        {
                            modValues.getValue(1, hfModuleId.Value, 1, String.Empty, 6, false).setValue("");
                        }
                    }
                    if (chkDemo.Checked)
                    {
                        modValues.getValue(1, hfModuleId.Value, 1, String.Empty, 3, false).setValue("1");
                    }
                    else
                    {
                        modValues.getValue(1, hfModuleId.Value, 1, String.Empty, 3, false).setValue("0");
                    }
                    if (!String.IsNullOrEmpty(tbValidUntil.Text))
                    {
                        modValues.getValue(1, hfModuleId.Value, 1, String.Empty, 5, false).setValue(tbValidUntil.Text);
                    }
                    else
                    {
                        modValues.getValue(1, hfModuleId.Value, 1, String.Empty, 5, false).setValue("0");
                    }
                    modValues.getValue(1, hfModuleId.Value, 1, String.Empty, 9, false).setValue("\"" + tbInternalFlag.Text + "\"");
                    modValues.getValue(1, hfModuleId.Value, 1, String.Empty, 10, false).setValue(ddlActivationState.SelectedValue);
                    // The modified date is updated only if at least one record reports changed
                    // attributes, so saving without changes leaves it as it was.
                    bool objLicValModified = false;
                    foreach (LicVal licval in modValues)
                    {
                        if (licval.ChangedAttributes.Count > 0)
                        {
                            objLicValModified = true;
                            break;
                        }
                    }
                    if (LicValService.saveLicVals(ASConfiguration.ConnectionString, modValues))
                    {
                        if (objLicValModified)
                        {
                            SaveModifiedDate();
                        }
                        Response.Redirect("LicenseView.aspx?MKWebRF_idLicValueSet=" + hfIdLicValueSet.Value + "&AccIdx=2");
                    }
                    else
                    {
                        throw new Exception("Unable to store license data!");
                    }
                }
            }
            else
            {
                // wird von der CheckInput eigentlich schon abgefangen!
            }
        }
        catch (Exception ex)
        {
            log.Error("ModuleView.Save causes an exception: ", ex);
            lblError.Text = SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 456); // Änderungen konnten nicht gespeichert werden!
            lblError.Visible = true;
        }
    }

    /// <summary>
    /// Marks the value set as changed through LVSBO.setLVSchanged; an empty set id throws, and all
    /// errors are only logged so a saved module is never reported as failed here.
    /// </summary>
    private void SaveModifiedDate()
    {
        // Update modified date because something was changed
        try
        {
            string licValSetQuery = "select LVS.* from tblLicValueSet LVS";
            if (!String.IsNullOrEmpty(hfIdLicValueSet.Value))
            {
                licValSetQuery += " where LVS.idLicValueSet = " + SWUtil.strToIntDef(hfIdLicValueSet.Value, 0);
            }
            else
            {
                throw new Exception("No idLicValueSet found!");
            }
            LVSBO.setLVSchanged(licValSetQuery, ASConfiguration.ConnectionString);
        }
        catch (Exception ex)
        {
            log.Error("Unable to store the modified date due to errors:", ex);
        }
    }

    /// <summary>
    /// AjaxPro entry called from the page when another module is picked; returns "name#_#type
    /// display#_#yn or std#_#value label", or an empty string when the project or module is unknown
    /// or an error occurs.
    /// </summary>
    [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
    public string ModuleChanged(string project, string moduleId)
    {
        string ret = "";
        try
        {
            log.Debug("Module chaged. Projectname is " + project + " and module new is " + moduleId);
            // The frontend is read from the session here because this call sets the field itself
            // instead of relying on Page_Load, and it is needed below for the language and type
            // display.
            lpwebfrontend = Session["LPWebFrontend"] as LPWebFrontend;
            WebProject webPro = ASConfiguration.Projects.getProjectByIdOrDesc(project);
            if (webPro != null)
            {
                LPModule module = webPro.MainProjectXML[moduleId];
                if (module != null)
                {
                    if (webPro.MainProjectXML == null)
                    {
                        log.Info("The project " + webPro.Projectname + " has no MainProjectXML information!");
                    }
                    else
                    {
                        // Type 4 answers "yn" with the text 379 label and all other types "std"
                        // with the text 460 label, the same split FillCombos uses.
                        if (module.ModuleType == 4)
                        {
                            ret = module.ModuleName + "#_#" + lpwebfrontend.DataManipulation.ModuleType.DB2DisplayValue(module.ModuleType.ToString(), String.Empty) + "#_#yn#_#" + SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 379);
                            // Value
                        }
                        else
                        {
                            ret = module.ModuleName + "#_#" + lpwebfrontend.DataManipulation.ModuleType.DB2DisplayValue(module.ModuleType.ToString(), String.Empty) + "#_#std#_#" + SelvaLix.Impl.LanguageCollection.getTextForID(lpwebfrontend.Language, 460);
                            // NumberOfLicences
                        }
                    }
                }
                else
                {
                    // modul not available
                }
            }
            else
            {
                // project not available
            }
        }
        catch (Exception ex)
        {
            log.Error("Error in DetermineModules (Ajax): ", ex);
            ret = "";
        }
        return ret;
    }
    /// <summary>
    /// Entry point of every request: registers the Ajax type, checks the user's "vam" right, then
    /// runs the first-load setup or the postback button action.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            //Register the ModuleView class for Ajax stuff
            //(In this case it is still important to call this function; see documentation)
            AjaxPro.Utility.RegisterTypeForAjax(typeof(ModuleView));

            bool okay = true;

            //check validity
            lpwebfrontend = (MelriRa.LPWebFrontend)Session["LPWebFrontend"];

            lblError.Visible = false;
            lblInfo.Visible = false;

            // Without the right the request is redirected to the start page with access=denied.
            okay = IsUserValid(lpwebfrontend, "vam"); // view activation modules

            log.Info("ModuleView.aspx");
            if (okay)
            {
                Master.Theme = (int)ASMaster.Themes.LICENSE;

                if (!IsPostBack)
                {
                    // Query string values are kept in hidden fields so postbacks still know the
                    // set, module and part after the query string is gone.
                    hfIdLicValueSet.Value = Request.Params["MKWebRF_idLicValueSet"];
                    hfModuleId.Value = Request.Params["MKWebRF_ModuleId"];
                    hfPartID.Value = Request.Params["MKWebRF_PartID"];

                    // The module id combo is enabled only for a new module; name and type are
                    // always read-only because they come from the project.
                    if (hfModuleId.Value == "-1")
                    {
                        // Neuanlage
                        ddlModuleId.Enabled = true;
                        tbModuleName.Enabled = false;
                        tbModuleType.Enabled = false;
                    }
                    else
                    {
                        // Existierende Datei wird bearbeitet
                        ddlModuleId.Enabled = false;
                        tbModuleName.Enabled = false;
                        tbModuleType.Enabled = false;
                    }

                    // Order matters: FillCombos sets the type and hfModuleType for a new module,
                    // and FillTextboxes then reads tbModuleType and fills modValues, which is
                    // stored next.
                    FillLabels();
                    FillCombos();
                    FillTextboxes();

                    InitAjaxCalendar();

                    // The key includes the module id, so pages for different modules keep separate
                    // aggregates; a new module uses the key "modValues-1".
                    Session["modValues" + hfModuleId.Value] = modValues;
                }
                else
                {
                    // read licvalue aggregate again
                    modValues = Session["modValues" + hfModuleId.Value] as LicValAggregate;

                    //processing button-events in the master page
                    switch (Master.BtnAction)
                    {
                        case "save":
                            lbSave_Click(sender, e);
                            break;
                        // Activate clears both validity fields, unchecks demo and sets the
                        // activation state to "2", then saves like the save button.
                        case "activate":
                            tbValidUntil.Text = string.Empty;
                            tbValidUntilDay.Text = string.Empty;
                            chkDemo.Checked = false;
                            ddlActivationState.SelectedValue = "2";
                            lbSave_Click(sender, e);
                            break;
                        case "cancel":
                            lbCancel_Click(sender, e);
                            break;
                    }
                    //do the button action only one time - now EMPTY
                    Master.BtnAction = string.Empty;
                }
            }
            else
            {
                // No Access! - 'Page was not able to load!'
                log.Debug("Access Denied!");
                Response.Redirect("Start.aspx?access=denied");
            }
        }
        catch (System.Threading.ThreadAbortException)
        {
            // the redirect to Login or Start ends the request
            throw;
        }
        catch (Exception ex)
        {
            log.Error("ModuleView.Page_Load causes an exception: ", ex);
            // Any other exception shows the generic "unexpected.error" text.
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            lblError.Visible = true;
        }
    }
    //============================================================

    //specific button event handling for this page
    protected void lbSave_Click(object sender, EventArgs e)
    {
        log.Debug("ModuleView.Save called");
        Save();
    }

    /// <summary>
    /// Returns to the license view of the same value set without saving; AccIdx=2 is passed on as
    /// in Save's redirect.
    /// </summary>
    protected void lbCancel_Click(object sender, EventArgs e)
    {
        log.Debug("ModuleView.Cancel called");
        Response.Redirect("LicenseView.aspx?MKWebRF_idLicValueSet=" + hfIdLicValueSet.Value + "&AccIdx=2");
    }
}
