/*
 * Lets a user edit one license value row of a license value set, or add a new one. On first load,
 * Page_Load copies the set and row ids from the query string into hidden fields, fills the labels
 * and, for an existing row, loads it through a joined SQL query into dataValues. That aggregate is
 * then parked in session under a key built from the row id. On postback, the aggregate comes back
 * from session and the master page's button action selects save or cancel. Save validates the
 * input, adds, updates or replaces the row, persists the aggregate, refreshes the set's modified
 * date and redirects to LicenseView.aspx.
 */
using System;
using System.Data;
using System.Collections;
using System.Reflection;
using log4net;
using SelvaLix.Domain.Aggregates;
using MelriRa;
using SelvaLix.Domain.BObjects;
using SelvaLix.service;
using SelvaLix.Impl;
using System.Text;
using PelteLinMySQL.NET;
using SelvaLix.Domain.Services;
using SelvaLix.Domain.Entities;
using PelteLin.NET;
using SWUtil = PelteLinMySQL.NET.SWUtil;

public class DataView : ActivationServerPage
{
    #region fields
    /// <summary>
    /// Shared between FillTextboxes and Save. It starts as an empty aggregate and on postback is
    /// replaced by the copy kept in session.
    /// </summary>
    LicValAggregate dataValues = new LicValAggregate();
    private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Read from session in Page_Load before anything else runs; its Language selects every
    /// displayed text.
    /// </summary>
    private LPWebFrontend lpwebfrontend;
    #endregion
    #region data components
    protected System.Web.UI.WebControls.Image imgHeader;
    protected System.Web.UI.WebControls.Label lblHeader;
    protected System.Web.UI.WebControls.Label lblInformation;
    protected System.Web.UI.WebControls.Label lblError;
    protected System.Web.UI.WebControls.Label lblInfo;
    protected System.Web.UI.WebControls.Label lblSubHeader;
    protected System.Web.UI.WebControls.TextBox tbParameter;
    protected System.Web.UI.WebControls.Label lblParameter;
    protected System.Web.UI.WebControls.TextBox tbValue;
    protected System.Web.UI.WebControls.Label lblValue;
    protected System.Web.UI.WebControls.CheckBox chkVisibleInLicenseViewer;
    protected System.Web.UI.WebControls.Label lblSave;
    protected System.Web.UI.WebControls.Label lblCancel;
    /// <summary>
    /// Holds the edited row id across postbacks; "-1" means a new row, both here and in Save.
    /// </summary>
    protected System.Web.UI.WebControls.HiddenField hfIdLicVal;
    /// <summary>
    /// Holds the owning set id across postbacks. It is used for the new row's idxLicValueSet, the
    /// modified-date query and every redirect.
    /// </summary>
    protected System.Web.UI.WebControls.HiddenField hfIdLicValueSet;
    /// <summary>
    /// Typed as ASMaster so Page_Load can set Theme and read and clear BtnAction.
    /// </summary>
    public new ASMaster Master
    {
        get { return (ASMaster)base.Master; }
    }
    #endregion

    #region private methods
    /// <summary>
    /// Each text is looked up by a numeric id in the current user's language.
    /// </summary>
    private void FillLabels()
    {
        log.Debug("LicenseView.FillLabels called");
        lblHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 26);
        lblInformation.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 468);
        lblParameter.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 477);
        lblValue.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 478);
        chkVisibleInLicenseViewer.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 479);
        lblSave.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 72);
        lblCancel.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 34);

    }
    private void FillTextboxes()
    {
        try
        {
            log.Debug("ModuleView.FillTextboxes called");
            // For "-1" nothing is queried, so the form stays empty and dataValues stays the empty
            // aggregate that Page_Load stores.
            if (hfIdLicVal.Value != "-1")
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("select LV.* from tblLicVal LV ");
                sb.Append("inner join tblLicValueSet LVS on LV.idxLicValueSet = LVS.idLicValueSet ");
                sb.Append(" inner join tblLVSActivation LVA on LVA.idxLicValueSet = LVS.idLicValueSet ");
                sb.Append(" inner join tblWASActivation Act on Act.idWASActivation = LVA.idxWASActivation");
                // Keeps only rows whose control entry is visible. The project match falls back to
                // '*' when the activation's project has no control rows of its own.
                sb.Append(" inner join tblLVSCtrl LVSC on LVSC.Grouptype = LV.Grouptype and LVSC.Projectname = IfNull((select distinct(Projectname) from tblLVSCtrl where Projectname = Act.Projectname), '*') and LVSC.Parttype = LV.Parttype and LVSC.Token = LV.LVToken and IFNULL(LVSC.IsVisible, 0) = 1");
                // The id goes through strToIntDef with default -1, so only an integer is appended
                // to the query.
                sb.Append(" where ifnull(LV.idLicVal, '') = " + SWUtil.strToIntDef(hfIdLicVal.Value, -1));
                sb.Append(" order by LV.idLicVal, LVSC.Sortorder");
                // A null result is reported as a read error and an empty result as not found; both
                // show the same text.
                dataValues = LicValService.getByQuery(ASConfiguration.ConnectionString, sb.ToString());
                if (dataValues != null)
                {
                    if (dataValues.Count > 0)
                    {
                        // Only the first row fills the form, although the joins can return more
                        // than one.
                        LicVal data = dataValues[0];
                        tbValue.Text = data.getValue();
                        chkVisibleInLicenseViewer.Checked = data.isVisible;
                        tbParameter.Text = data.Partname;
                        tbParameter.ToolTip = data.Partname; // save old value for deletion of old entry
                    }
                    else
                    {
                        log.Error("No LicValues found!");
                        lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 455);
                        lblError.Visible = true;
                    }
                }
                else
                {
                    log.Error("Error while reading LicValues!");
                    lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 455);
                    lblError.Visible = true;
                }

            }
            else
            { // new modul
            }
        }
        catch (Exception e)
        {
            // Exceptions are only logged; the form may stay partly filled and no error label is
            // shown.
            log.Error("ModuleView.FillTextboxes causes an exception: ", e);
        }
    }
    /// <summary>
    /// Returns false when the parameter name is empty after cleaning or when an exception occurs.
    /// Messages are appended to lblError after any text it already holds.
    /// </summary>
    private bool CheckInput()
    {
        bool returnValue = true;
        ArrayList errorTexts = new ArrayList();
        try
        {
            log.Debug("DataView.CheckInput called...");
            // The cleaned value is written back into the textbox, so Save stores and compares the
            // cleaned name.
            tbParameter.Text = LPWebFrontend.ValidateString(tbParameter.Text);
            if (string.IsNullOrEmpty(tbParameter.Text))
            { // Parameter name not given
                // The parameter label's text, without its colon, is passed as the field name
                // inside the error text.
                errorTexts.Add(LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", lblParameter.Text.Replace(":", string.Empty)));
                returnValue = false;
                log.Warn("Parameter name wasn't specified!");
            }
            else
            {
            }
        }
        catch (Exception e)
        {
            log.Error("DataView.CheckInput causes an exception: ", e);
            errorTexts.Add(e.Message);
            returnValue = false;
        }
        if (errorTexts.Count > 0)
        {
            lblError.Visible = true;
            for (int i = 0; i < errorTexts.Count; i++)
            {
                // A separator goes in only when the label already has text; for two messages this
                // gives "a<br />b".
                if (!string.IsNullOrEmpty(lblError.Text))
                {
                    lblError.Text += "<br />";
                }
                lblError.Text += errorTexts[i].ToString();
            }
        }
        else
        { // OK no validation event
        }
        return returnValue;
    }
    private void Save()
    {
        try
        {
            log.Debug("Store License File information.");
            // A failed validation leaves the page showing the messages from CheckInput, without
            // saving or redirecting.
            if (CheckInput())
            {
                // A new row is added to the aggregate restored from session. If that session entry
                // is gone, the null aggregate makes Add throw, and the catch below shows the save
                // error.
                if (hfIdLicVal.Value == "-1")
                { // Save new modul
                    log.Debug("Create new data.");
                    LicVal data = new LicVal();
                    // A missing or non-numeric set id becomes 0.
                    data.idxLicValueSet = SWUtil.strToIntDef(hfIdLicValueSet.Value, 0);
                    // These group, part and token values are the same ones the update branch
                    // passes to getValue, so a row created here is found there later.
                    data.Grouptype = 2;
                    data.Parttype = 2;
                    data.Partname = tbParameter.Text;
                    data.LVToken = 1;
                    data.LVName = tbParameter.Text;
                    data.setValue(tbValue.Text);
                    data.isVisible = chkVisibleInLicenseViewer.Checked;
                    dataValues.Add(data);
                    if (LicValService.saveLicVals(ASConfiguration.ConnectionString, dataValues))
                    {
                        SaveModifiedDate();
                        Response.Redirect("LicenseView.aspx?MKWebRF_idLicValueSet=" + hfIdLicValueSet.Value + "&AccIdx=3");
                    }
                    else
                    {
                        throw new Exception("Unable to store license data!");
                    }
                }
                else
                { // Update the existing modul
                    log.Debug("Store existing data.");
                    // The ToolTip still holds the name loaded by FillTextboxes. If the name is
                    // unchanged, the existing entry is updated in place.
                    if (tbParameter.Text == tbParameter.ToolTip) // Single update possible
                    {
                        dataValues.getValue(2, string.Empty, 2, tbParameter.Text, 1, false).setValue(tbValue.Text);
                        dataValues.getValue(2, string.Empty, 2, tbParameter.Text, 1, false).isVisible = chkVisibleInLicenseViewer.Checked;
                    }
                    else // delete existing entry and add new one
                    {
                        // On a rename, the entry under the old name is marked for deletion before
                        // the new name is looked up.
                        dataValues.getValue(2, string.Empty, 2, tbParameter.ToolTip, 1, false).deleteMe();
                        // Only this lookup of the new name passes true. The calls after it pass
                        // false and set visibility, set id and name on the entry this call
                        // returned.
                        dataValues.getValue(2, string.Empty, 2, tbParameter.Text, 1, true).setValue(tbValue.Text);
                        dataValues.getValue(2, string.Empty, 2, tbParameter.Text, 1, false).isVisible = chkVisibleInLicenseViewer.Checked;
                        dataValues.getValue(2, string.Empty, 2, tbParameter.Text, 1, false).idxLicValueSet = SWUtil.strToIntDef(hfIdLicValueSet.Value, 0);
                        dataValues.getValue(2, string.Empty, 2, tbParameter.Text, 1, false).LVName = tbParameter.Text;
                    }
                    // The date is refreshed only when at least one entity has changed attributes;
                    // an unchanged save still saves and redirects.
                    bool changed = false;
                    foreach (PelteLin.NET.Dapper.Domain.Entities.Entity entity in dataValues)
                    {
                        if (entity.ChangedAttributes.Count > 0)
                        {
                            changed = true;
                            break;
                        }
                    }
                    if (LicValService.saveLicVals(ASConfiguration.ConnectionString, dataValues))
                    {
                        if (changed)
                        {
                            SaveModifiedDate();
                        }
                        Response.Redirect("LicenseView.aspx?MKWebRF_idLicValueSet=" + hfIdLicValueSet.Value + "&AccIdx=3");
                    }
                    else
                    {
                        throw new Exception("Unable to store lic value data!");
                    }
                }
            }
            else
            {//error
            }
        }
        catch (Exception e)
        {
            // Any exception in saving or validation ends here. The generic save error replaces
            // whatever lblError held.
            log.Error("DataView.Save causes an exception: ", e);
            lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 456);
            lblError.Visible = true;
        }
    }
    /// <summary>
    /// Stored the modified date of the license value set
    /// </summary>
    private void SaveModifiedDate()
    {
        try
        {
            string query = "select LVS.* from tblLicValueSet LVS";
            if (!string.IsNullOrEmpty(hfIdLicValueSet.Value))
            {
                query += " where LVS.idLicValueSet = " + SWUtil.strToIntDef(hfIdLicValueSet.Value, 0);
            }
            else
            {
                throw new Exception("No idLicValueSet found!");
            }
            //set last modified date of Lic Value Set 
            LVSBO.setLVSchanged(query, ASConfiguration.ConnectionString);
        }
        catch (Exception e)
        {
            log.Error("Unable to store the modified date due to errors:", e);
        }
    }
    #endregion

    #region eventhandling
    protected void Page_Load(object sender, EventArgs e)
    {
        bool isAllowed = true;
        // Session holds the user's front-end object; it is handed to IsUserValid together with the
        // "vam" key.
        lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];
        // Both labels are hidden on every request, so messages never carry over from an earlier
        // postback.
        lblError.Visible = false;
        lblInfo.Visible = false;

        // Check if user valid
        isAllowed = IsUserValid(lpwebfrontend, "vam");
        log.Info("DataView.aspx");

        if (isAllowed)
        {
            Master.Theme = 1;
            if (!IsPostBack)
            {
                hfIdLicValueSet.Value = Request.Params["MKWebRF_idLicValueSet"];
                hfIdLicVal.Value = Request.Params["MKWebRF_idLicVal"];
                FillLabels();
                FillTextboxes();
                // The key combines a prefix and the row id, such as "dataValues-1" for a new row,
                // so each row keeps its own aggregate in session.
                Session["dataValues" + hfIdLicVal.Value] = dataValues;
            }
            else
            {
                // The hidden field still holds the same id, so this reads the key stored on first
                // load; as yields null if the entry is missing.
                dataValues = Session["dataValues" + hfIdLicVal.Value] as LicValAggregate;
                // The save and cancel buttons live on the master page, which reports the pressed
                // one through BtnAction.
                switch (Master.BtnAction)
                {
                    case "save":
                        lbSave_Click(sender, e);
                        break;
                    case "cancel":
                        lbCancel_Click(sender, e);
                        break;
                    default:
                        break;
                }
                // Cleared after dispatching so a later postback does not repeat the action.
                Master.BtnAction = string.Empty;
            }
        }
        else
        { // Redirect for invalid user
            log.Debug("Access Denied!");
            Response.Redirect("Start.aspx?access=denied");
        }
    }

    /// <summary>
    /// Handles the save button by running Save, which does its own validation and redirects only
    /// after a successful save.
    /// </summary>
    protected void lbSave_Click(object sender, EventArgs e)
    {
        log.Debug("DataView.Save called");
        Save();
    }
    protected void lbCancel_Click(object sender, EventArgs e)
    {
        log.Debug("DataView.Cancel called");
        // Returns to the set's view with the same AccIdx as after a save; nothing entered here is
        // stored.
        Response.Redirect("LicenseView.aspx?MKWebRF_idLicValueSet=" + hfIdLicValueSet.Value + "&AccIdx=3");
    }
    #endregion
}
