/*
 * Lets a user choose which columns the activation overview and the request overview show, plus
 * whether the module name replaces the project name, either for themselves or, in manage mode, for
 * another user picked from a drop-down. Each field is identified by the integer value of an
 * ActivationUserSettingsField member, and that same integer is used as the language text ID for
 * the checkbox label. Save turns the checked boxes into semicolon-joined ID strings on the chosen
 * user object. CheckTheBoxes reverses this by translating stored IDs back to text and matching
 * them against the checkbox labels. Whether ddlUsers is visible decides the target user:
 * User4Settings when visible, the logged-in user otherwise. Page_Load sets that visibility from
 * the "action" parameter on the first request and routes later postbacks through the master page's
 * BtnAction.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Web;
using System.Reflection;
using log4net;

using MelriRa;
using SelvaLix.service;
using SelvaLix.Impl;

public partial class DisplayFields : ActivationServerPage
{
    #region members

    /// <summary>
    /// Id of the user whose settings are being edited, kept as the query-string text; always
    /// written through the UserId setter so the lookup and the link stay in step.
    /// </summary>
    private string sUserID = "";

    /// <summary>
    /// Frontend state taken from the session at the start of every Page_Load; every other method
    /// reads users, language and the logged-in user from it.
    /// </summary>
    private LPWebFrontend lpwebfrontend;

    /// <summary>
    /// Plain field, so it is not kept between requests: false on every postback until
    /// ddlUsers_SelectedIndexChanged sets it. It only affects which link the UserId setter builds.
    /// </summary>
    private bool bManageUser;

    #endregion members


    #region private properties

    /// <summary>
    /// One logger per class, named after the declaring type, shared by all instances of the page.
    /// </summary>
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Hides the base Master with a cast to ASMaster so Theme and BtnAction can be used without
    /// casting each time.
    /// </summary>
    public ASMaster Master
    {
        get
        {
            return (ASMaster)base.Master;
        }
    }

    private string UserId
    {
        get
        {
            return sUserID;
        }
        // Besides storing the id, this loads the matching user into User4Settings and points the
        // user-settings link at it, so assigning UserId is how the page switches which user is
        // being edited.
        set
        {
            sUserID = value;
            lpwebfrontend.User4Settings = lpwebfrontend.Users.getByID(sUserID);
            // An unknown or missing id leaves User4Settings null; Response.Redirect ends the
            // request here, so the link below is only built for a user that was found.
            if (lpwebfrontend.User4Settings == null)
            {
                Response.Redirect("ManageUsers.aspx");
            }
            // In manage mode the link carries action=manage so the settings page opens in the same
            // mode.
            if (bManageUser) { hlUserSettings.NavigateUrl = "UserSettings.aspx?idUser=" + sUserID + "&action=manage"; }
            else { hlUserSettings.NavigateUrl = "UserSettings.aspx?idUser=" + sUserID; }
        }
    }


    /// <summary>
    /// Each checked box adds its field's integer ID, in the order of the if statements below, not
    /// the order in which boxes were clicked. For example, with only CheckLicenceDays and Country
    /// checked, the activation list holds those two IDs in that order and is stored joined with
    /// ";". If no box is checked, each list is empty and is stored as whatever ArrayList2String
    /// gives for an empty list.
    /// </summary>
    private void Save() // Save the selected Fields into an Arraylist, convert Arraylist into a String and save it to db
    {
        ArrayList DisplayFieldsActivation = new ArrayList();

        if (chkCheckLicenceDays.Checked == true) { DisplayFieldsActivation.Add(Convert.ToInt32(ActivationUserSettingsField.CheckLicenceDays)); }

        if (chkEntrykey.Checked == true) { DisplayFieldsActivation.Add(Convert.ToInt32(ActivationUserSettingsField.Thekey)); }

        if (chkExternalGroup.Checked == true) { DisplayFieldsActivation.Add(Convert.ToInt32(ActivationUserSettingsField.ExternalGroup)); }

        if (chkExternalID.Checked == true) { DisplayFieldsActivation.Add(Convert.ToInt32(ActivationUserSettingsField.ExternalID)); }

        if (chkIsLocked.Checked == true) { DisplayFieldsActivation.Add(Convert.ToInt32(ActivationUserSettingsField.Islocked)); }

        if (chkKeytype.Checked == true) { DisplayFieldsActivation.Add(Convert.ToInt32(ActivationUserSettingsField.Keytype)); }

        if (chkMaxTries.Checked == true) { DisplayFieldsActivation.Add(Convert.ToInt32(ActivationUserSettingsField.MaxTries)); }

        if (chkModuleIDAct.Checked == true) { DisplayFieldsActivation.Add(Convert.ToInt32(ActivationUserSettingsField.Moduleid)); }

        if (chkProjectnameAct.Checked == true) { DisplayFieldsActivation.Add(Convert.ToInt32(ActivationUserSettingsField.Projectname)); }

        if (chkTries.Checked == true) { DisplayFieldsActivation.Add(Convert.ToInt32(ActivationUserSettingsField.Tries)); }

        if (chkCustomerNameAct.Checked == true) { DisplayFieldsActivation.Add(Convert.ToInt32(ActivationUserSettingsField.Customername)); }

        if (chkEmailAct.Checked == true) { DisplayFieldsActivation.Add(Convert.ToInt32(ActivationUserSettingsField.Email)); }

        if (chkCreated.Checked == true) { DisplayFieldsActivation.Add(Convert.ToInt32(ActivationUserSettingsField.Created)); }

        if (chkResellerAct.Checked == true) { DisplayFieldsActivation.Add(Convert.ToInt32(ActivationUserSettingsField.Reseller)); }

        if (chkCountry.Checked == true) { DisplayFieldsActivation.Add(Convert.ToInt32(ActivationUserSettingsField.Country)); }


        log.Debug("DispFlds.Save: Activations wrote to List");

        // Request fields are kept in a separate list and string, so a field such as Customername
        // can be picked for one overview and not the other.
        ArrayList DisplayFieldsRequest = new ArrayList();

        if (chkRequestTime.Checked == true) { DisplayFieldsRequest.Add(Convert.ToInt32(ActivationUserSettingsField.RequestTime)); }

        if (chkCustomername.Checked == true) { DisplayFieldsRequest.Add(Convert.ToInt32(ActivationUserSettingsField.Customername)); }

        if (chkEMail.Checked == true) { DisplayFieldsRequest.Add(Convert.ToInt32(ActivationUserSettingsField.Email)); }

        if (chkFileDate.Checked == true) { DisplayFieldsRequest.Add(Convert.ToInt32(ActivationUserSettingsField.FileDate)); }

        if (chkFileVersion.Checked == true) { DisplayFieldsRequest.Add(Convert.ToInt32(ActivationUserSettingsField.FileVersion)); }

        if (chkIPAddress.Checked == true) { DisplayFieldsRequest.Add(Convert.ToInt32(ActivationUserSettingsField.IP)); }

        if (chkLicenceID.Checked == true) { DisplayFieldsRequest.Add(Convert.ToInt32(ActivationUserSettingsField.Licenceid)); }

        if (chkLPVersion.Checked == true) { DisplayFieldsRequest.Add(Convert.ToInt32(ActivationUserSettingsField.LPVersion)); }

        if (chkModuleID.Checked == true) { DisplayFieldsRequest.Add(Convert.ToInt32(ActivationUserSettingsField.Moduleid)); }

        if (chkOEMname.Checked == true) { DisplayFieldsRequest.Add(Convert.ToInt32(ActivationUserSettingsField.OEMname)); }

        if (chkProjectname.Checked == true) { DisplayFieldsRequest.Add(Convert.ToInt32(ActivationUserSettingsField.Projectname)); }

        if (chkRequesttype.Checked == true) { DisplayFieldsRequest.Add(Convert.ToInt32(ActivationUserSettingsField.Requesttype)); }

        if (chkResult.Checked == true) { DisplayFieldsRequest.Add(Convert.ToInt32(ActivationUserSettingsField.Result)); }

        if (chkRunNo.Checked == true) { DisplayFieldsRequest.Add(Convert.ToInt32(ActivationUserSettingsField.RunNo)); }

        if (chkTheKey.Checked == true) { DisplayFieldsRequest.Add(Convert.ToInt32(ActivationUserSettingsField.Thekey)); }

        if (chkReseller.Checked == true) { DisplayFieldsRequest.Add(Convert.ToInt32(ActivationUserSettingsField.Reseller)); }

        if (chkVersion.Checked == true) { DisplayFieldsRequest.Add(Convert.ToInt32(ActivationUserSettingsField.ModuleVersion)); }

        if (chkCallerType.Checked == true) { DisplayFieldsRequest.Add(Convert.ToInt32(ActivationUserSettingsField.CallerType)); }


        log.Debug("DispFlds.Save: Requests wrote to List");

        // Set by whichever branch below runs, so the result message always reflects the save that
        // actually happened.
        bool bInsertSuccess;

        //set show modulename
        if (ddlUsers.Visible)
        {
            //ArrayList Fields to String and save in User4Settings
            lpwebfrontend.User4Settings.User.DisplayFieldsWASActivation = LPWebFrontend.ArrayList2String(DisplayFieldsActivation, ";");
            // The drop-down's visibility, fixed on the first request, decides the target: in
            // manage mode the edited user is saved, otherwise the logged-in user's own object is
            // changed and saved.
            lpwebfrontend.User4Settings.User.DisplayFieldsWASRequest = LPWebFrontend.ArrayList2String(DisplayFieldsRequest, ";");
            lpwebfrontend.User4Settings.User.ShowModulename = chkShowModulename.Checked;

            // save writes to the database using the configured connection string and returns false
            // on failure, which selects the error message below.
            bInsertSuccess = lpwebfrontend.User4Settings.save(ASConfiguration.ConnectionString);
        }
        else
        {
            //ArrayList Fields to String and save in logged in User-Object
            lpwebfrontend.userloggedin.User.DisplayFieldsWASActivation = LPWebFrontend.ArrayList2String(DisplayFieldsActivation, ";");
            // Changing userloggedin directly means the new choice is already in the session object
            // when the save call is made.
            lpwebfrontend.userloggedin.User.DisplayFieldsWASRequest = LPWebFrontend.ArrayList2String(DisplayFieldsRequest, ";");
            lpwebfrontend.userloggedin.User.ShowModulename = chkShowModulename.Checked;

            // Both branches store the same three values, so Save and CheckTheBoxes must agree on
            // which object the drop-down's visibility selects.
            bInsertSuccess = lpwebfrontend.userloggedin.save(ASConfiguration.ConnectionString);
        }


        //message for the user
        if (bInsertSuccess == true)
        {
            // Message text comes from the language table by fixed ID, in the frontend's current
            // language.
            log.Debug("DispFlds.Save successful!");
            lblInfo.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 281);//Successfully changed!  
            lblInfo.Visible = true;
            // Called only after a successful save, so the frontend is told of the change only once
            // it has reached the database.
            lpwebfrontend.DisplayFieldsChanged();
        }
        else
        {
            // On failure the user objects keep the new values in memory even though the save did
            // not succeed.
            log.Debug("DispFlds.Save failed!");
            lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 282);// action failed
            lblError.Visible = true;
        }
    }

    /// <summary>
    /// Must run after FillLabels, FillLabelsActivation and FillLabelsRequest, because it appends to
    /// the header texts they set; running it first would have the suffix overwritten.
    /// </summary>
    private void FillCombos()
    {
        log.Debug("DispFlds.FillCombos");

        // The "settings of <name>" suffix is added only when a user with a non-empty name other
        // than the logged-in user is being edited, so headers stay plain when users edit their own
        // settings.
        if (lpwebfrontend.User4Settings.User.Username != "" && lpwebfrontend.User4Settings.User.Username != lpwebfrontend.userloggedin.User.Username)
        {
            string sAdd = " " + LanguageCollection.getTextForID(lpwebfrontend.Language, 344) + " " + lpwebfrontend.User4Settings.User.Username; // User-Settings of
            lblHeaderAct.Text += sAdd;
            lblSubHeader.Text += sAdd;
            lblGeneralHeader.Text += sAdd;
        }

        //fill Drop-Down list with users
        lpwebfrontend.FillUserCombo(ddlUsers);
    }


    /// <summary>
    /// Sets the page-wide texts from the language table; the comments give the meaning of each
    /// fixed text ID.
    /// </summary>
    private void FillLabels()
    {
        log.Debug("DispFlds.FillLabels");
        lblHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 28);//Display-Fields
        hlUserSettings.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 82);//User-Settings

        lblSave.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 72);//Save
        lblCancel.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 34);//Cancel

        lblGeneralHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 581);//"General"
        // The checkbox label itself is translated text, unlike the field boxes, whose label IDs
        // come from the enum.
        chkShowModulename.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 582);//"Show Modulename instead of Project at Activations- and Request-Overview"
    }


    /// <summary>
    /// Labels come from the enum values used as text IDs, so these Text values are also the keys
    /// CheckTheBoxesActivation matches stored fields against. They must be filled before the boxes
    /// are checked.
    /// </summary>
    private void FillLabelsActivation() // Fill the Checkboxes-Labels with dtb (). 
    {
        log.Debug("DispFlds.FillLabelsActivation");
        lblHeaderAct.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 149);//For Activations
        lblInformation.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 148);//Please select which fiels you want to see in activation overview

        chkCheckLicenceDays.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.CheckLicenceDays));//Checklicencedays
        chkProjectnameAct.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.Projectname));//Projectname
        chkExternalGroup.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.ExternalGroup));//External Group
        chkModuleIDAct.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.Moduleid));//ModuleID
        chkExternalID.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.ExternalID));//External ID
        chkKeytype.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.Keytype));//Keytype
        chkEntrykey.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.Thekey));//The Key
        chkIsLocked.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.Islocked));//Is-Locked
        chkTries.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.Tries));//Tries
        chkMaxTries.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.MaxTries));//Max Tries
        chkCustomerNameAct.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.Customername));//Customername
        chkEmailAct.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.Email));//Email
        chkCreated.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.Created));//Created
        chkResellerAct.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.Reseller));//Reseller
        chkCountry.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.Country));//Country
    }

    /// <summary>
    /// Same scheme as FillLabelsActivation for the request boxes; some fields share an ID with an
    /// activation box and so get the same label text.
    /// </summary>
    private void FillLabelsRequest() // Fill the Checkboxes-Labels with dtb (). 
    {
        log.Debug("DispFlds.FillLabelsRequest");
        lblSubHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 147);//Please select which fiels you want to see in requests overview
        chkModuleID.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.Moduleid));//ModuleID
        chkProjectname.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.Projectname));//Projectname
        chkIPAddress.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.IP));//IP-Address
        chkLicenceID.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.Licenceid));//Licence-ID
        chkRequestTime.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.RequestTime));//Request-Time
        chkEMail.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.Email));//E-Mail
        chkTheKey.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.Thekey));//The-Key
        chkRequesttype.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.Requesttype));//Request-Type
        chkFileVersion.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.FileVersion));//File-Version
        chkResult.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.Result));//Result
        chkFileDate.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.FileDate));//File-Date
        chkLPVersion.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.LPVersion));//LP-Version
        chkCustomername.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.Customername));//Customername
        chkOEMname.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.OEMname));//OEM
        chkRunNo.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.RunNo));//Run-No.
        chkReseller.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.Reseller));//Reseller
        chkVersion.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.ModuleVersion));//Version
        chkCallerType.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ActivationUserSettingsField.CallerType));//CallerType
    }

    /// <summary>
    /// Order matters: everything is cleared first so boxes that are no longer stored do not stay
    /// checked from an earlier user or view state, then both lists are applied, then the general
    /// flag.
    /// </summary>
    private void CheckTheBoxes() // Checks the saved fields in the checkboxes. 
    {
        log.Debug("DispFlds.CheckTheBoxes");

        //uncheck all the boxes
        UncheckTheBoxes();

        //Check selected Display Fields
        CheckTheBoxesActivation();

        //Check selected Display Fields
        CheckTheBoxesRequest();
        
        // Uses the same visibility test as Save, so the boxes show the settings of the user that
        // Save will write.
        if (ddlUsers.Visible)
        {
            chkShowModulename.Checked = lpwebfrontend.User4Settings.User.ShowModulename;
        }
        else
        {
            chkShowModulename.Checked = lpwebfrontend.userloggedin.User.ShowModulename;
        }
    }

    /// <summary>
    /// Clears every field box of both groups and the general flag; the grouping under the comments
    /// below is only for reading, as all boxes end up unchecked either way.
    /// </summary>
    private void UncheckTheBoxes()
    {
        log.Debug("DispFlds.UncheckTheBoxes");

        //Uncheck all Activations
        chkCheckLicenceDays.Checked = false;
        chkExternalGroup.Checked = false;
        chkExternalID.Checked = false;
        chkIsLocked.Checked = false;
        chkKeytype.Checked = false;
        chkMaxTries.Checked = false;
        chkModuleIDAct.Checked = false;
        chkProjectnameAct.Checked = false;
        chkTries.Checked = false;
        chkCustomerNameAct.Checked = false;
        chkEmailAct.Checked = false;
        chkCountry.Checked = false;
        chkEntrykey.Checked = false;

        //Uncheck all Requests
        chkRequestTime.Checked = false;
        chkCustomername.Checked = false;
        chkEMail.Checked = false;
        chkCreated.Checked = false;
        chkFileDate.Checked = false;
        chkFileVersion.Checked = false;
        chkIPAddress.Checked = false;
        chkLicenceID.Checked = false;
        chkLPVersion.Checked = false;
        chkModuleID.Checked = false;
        chkOEMname.Checked = false;
        chkProjectname.Checked = false;
        chkRequesttype.Checked = false;
        chkResult.Checked = false;
        chkRunNo.Checked = false;
        chkReseller.Checked = false;
        chkVersion.Checked = false;
        chkCallerType.Checked = false;
        chkTheKey.Checked = false;

        //Uncheck all Activations and Requests
        chkResellerAct.Checked = false;

        //Uncheck all General
        chkShowModulename.Checked = false;
    }

    /// <summary>
    /// Parses the stored activation string into IDs, translates each ID to its label text, and
    /// checks the first box whose current Text equals that text. For example, a stored ID for
    /// Country gives the Country label and checks chkCountry. Matching is by text, so it depends on
    /// the labels having been filled in the same language.
    /// </summary>
    private void CheckTheBoxesActivation()
    {
        log.Debug("DispFlds.CheckTheBoxesActivation");

        // Reset for every entry in the loop below, either by the lookup or by the catch.
        string sField = "";

        ArrayList DisplayFieldsActivation = new ArrayList();

        // Reads from the same user object that Save writes to, chosen by the drop-down's
        // visibility.
        if (ddlUsers.Visible)
        {
            DisplayFieldsActivation = LPWebFrontend.String2ArrayList(lpwebfrontend.User4Settings.User.DisplayFieldsWASActivation, ";");
        }
        else
        {
            DisplayFieldsActivation = LPWebFrontend.String2ArrayList(lpwebfrontend.userloggedin.User.DisplayFieldsWASActivation, ";");
        }

        // Check boxes with saved fields
        for (int i = 0; i < DisplayFieldsActivation.Count; i++)
        {
            // An entry that is not a number makes Convert.ToInt32 throw, and the lookup itself may
            // throw; either way the entry is treated as empty text instead of stopping the page.
            try
            {
                sField = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(DisplayFieldsActivation[i]));
            }
            catch (Exception)
            {
                sField = "";
            }

            // The else-if chain stops at the first match, so each stored entry checks at most one
            // box; duplicate IDs just check the same box again.
            if (sField == chkCheckLicenceDays.Text) { chkCheckLicenceDays.Checked = true; }
            else if (sField == chkExternalGroup.Text) { chkExternalGroup.Checked = true; }
            else if (sField == chkExternalID.Text) { chkExternalID.Checked = true; }
            else if (sField == chkIsLocked.Text) { chkIsLocked.Checked = true; }
            else if (sField == chkKeytype.Text) { chkKeytype.Checked = true; }
            else if (sField == chkMaxTries.Text) { chkMaxTries.Checked = true; }
            else if (sField == chkModuleIDAct.Text) { chkModuleIDAct.Checked = true; }
            else if (sField == chkProjectnameAct.Text) { chkProjectnameAct.Checked = true; }
            else if (sField == chkTries.Text) { chkTries.Checked = true; }
            else if (sField == chkCustomerNameAct.Text) { chkCustomerNameAct.Checked = true; }
            else if (sField == chkEmailAct.Text) { chkEmailAct.Checked = true; }
            else if (sField == chkCreated.Text) { chkCreated.Checked = true; }
            else if (sField == chkResellerAct.Text) { chkResellerAct.Checked = true; }
            else if (sField == chkCountry.Text) { chkCountry.Checked = true; }
            else if (sField == chkEntrykey.Text) { chkEntrykey.Checked = true; }
        }
    }

    /// <summary>
    /// Same text-matching scheme as CheckTheBoxesActivation, applied to the request string and the
    /// request checkboxes.
    /// </summary>
    private void CheckTheBoxesRequest()
    {
        log.Debug("DispFlds.CheckTheBoxesRequest");

        string sField = "";

        ArrayList DisplayFieldsRequest = new ArrayList();

        if (ddlUsers.Visible)
        {
            // Takes the request string from the same object Save updates, so the activation and
            // request boxes always reflect one user.
            DisplayFieldsRequest = LPWebFrontend.String2ArrayList(lpwebfrontend.User4Settings.User.DisplayFieldsWASRequest, ";");
        }
        else
        {
            DisplayFieldsRequest = LPWebFrontend.String2ArrayList(lpwebfrontend.userloggedin.User.DisplayFieldsWASRequest, ";");
        }

        // Check boxes with saved fields
        for (int i = 0; i < DisplayFieldsRequest.Count; i++)
        {
            try
            {
                // Each stored ID is translated with the same language lookup used to fill the
                // request labels, so a stored field finds its box only while both use the same
                // language.
                sField = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(DisplayFieldsRequest[i]));
            }
            catch (Exception)
            {
                // A failed conversion or lookup yields empty text so that entry is skipped and the
                // remaining stored fields are still applied.
                sField = "";
            }

            // A stored ID that translates to no request label leaves every box unchanged; a text
            // shared by two boxes would only check the first one in this chain.
            if (sField == chkRequestTime.Text) { chkRequestTime.Checked = true; }
            else if (sField == chkCustomername.Text) { chkCustomername.Checked = true; }
            else if (sField == chkEMail.Text) { chkEMail.Checked = true; }
            else if (sField == chkFileDate.Text) { chkFileDate.Checked = true; }
            else if (sField == chkFileVersion.Text) { chkFileVersion.Checked = true; }
            else if (sField == chkIPAddress.Text) { chkIPAddress.Checked = true; }
            else if (sField == chkLicenceID.Text) { chkLicenceID.Checked = true; }
            else if (sField == chkLPVersion.Text) { chkLPVersion.Checked = true; }
            else if (sField == chkModuleID.Text) { chkModuleID.Checked = true; }
            else if (sField == chkOEMname.Text) { chkOEMname.Checked = true; }
            else if (sField == chkProjectname.Text) { chkProjectname.Checked = true; }
            else if (sField == chkRequesttype.Text) { chkRequesttype.Checked = true; }
            else if (sField == chkResult.Text) { chkResult.Checked = true; }
            else if (sField == chkRunNo.Text) { chkRunNo.Checked = true; }
            else if (sField == chkReseller.Text) { chkReseller.Checked = true; }
            else if (sField == chkVersion.Text) { chkVersion.Checked = true; }
            else if (sField == chkCallerType.Text) { chkCallerType.Checked = true; }
            else if (sField == chkTheKey.Text) { chkTheKey.Checked = true; }
        }
    }

    #endregion private methods

    /// <summary>
    /// Runs on every request before any control event handler, so lpwebfrontend is always set
    /// before Save or ddlUsers_SelectedIndexChanged use it.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        //get frontend from the session object. 
        lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];

        // Messages are cleared on each request so a result shown after one save does not remain on
        // the next postback.
        lblError.Visible = false;
        lblError.Text = "";
        lblInfo.Visible = false;
        lblInfo.Text = "";

        //user must be logged in..
        IsUserValid(lpwebfrontend, "no");

        // The log entry records each request to this page, both first loads and postbacks.
        log.Info("DisplayFields.aspx");

        Master.Theme = 2;

        // This session flag is set on every request to this page, whether or not it is a postback.
        Session["ShowLPWASSidebar"] = "true";

        // Labels, mode and checkbox state are set only on the first request; on postbacks the
        // controls keep their texts and checked states, and Save reads those states.
        if (!IsPostBack)
        {
            FillLabels();
            FillLabelsActivation();
            FillLabelsRequest();

            // Only action=manage shows the user drop-down; any other value or none at all edits
            // the logged-in user's own settings.
            if (Request.Params["action"] == "manage")
            {
                bManageUser = true;
                ddlUsers.Visible = true;
            }
            else
            {
                bManageUser = false;
                ddlUsers.Visible = false;
            }

            // Must come after bManageUser is set, because the setter chooses the link from it; a
            // missing idUser makes the lookup fail and the setter redirects.
            UserId = Request.Params["idUser"]; // get user to edit settings
            // Comes after UserId so User4Settings is loaded before its name is compared, and
            // before CheckTheBoxes so the drop-down is filled first.
            FillCombos();

            CheckTheBoxes();
        }
        else
        {
            // Save and cancel are raised by the master page, which reports the clicked button
            // through BtnAction; the matching handler is called directly here.
            switch (Master.BtnAction)
            {
                case "save":
                    lbSave_Click(sender, e);
                    break;
                case "cancel":
                    lbCancel_Click(sender, e);
                    break;
            }

            // Cleared after handling so a later postback from another control does not repeat the
            // save or cancel.
            Master.BtnAction = string.Empty;

        }
    }

    /// <summary>
    /// Only logs and calls Save; Page_Load calls it when BtnAction is "save".
    /// </summary>
    protected void lbSave_Click(object sender, EventArgs e)
    {
        log.Debug("DispFlds.Save called");

        Save();
    }

    /// <summary>
    /// Leaves without saving; any boxes changed on the page are lost.
    /// </summary>
    protected void lbCancel_Click(object sender, EventArgs e)
    {
        log.Debug("DispFlds.Cancel called");

        Response.Redirect("Start.aspx");
    }

    /// <summary>
    /// Switching users forces manage mode so the rebuilt link keeps action=manage, then reloads the
    /// boxes from the newly selected user.
    /// </summary>
    protected void ddlUsers_SelectedIndexChanged(object sender, EventArgs e)
    {
        log.Debug("DispFlds.Userlist changed");

        bManageUser = true;
        // The user is first taken from the Users collection by the selected value; assigning
        // UserId below then looks it up again by id and replaces User4Settings with that result.
        lpwebfrontend.User4Settings = lpwebfrontend.Users[ddlUsers.SelectedValue];
        UserId = lpwebfrontend.User4Settings.User.idUser.ToString();

        // The name check matches FillCombos, so the suffix is only added when the selected user is
        // not the logged-in user.
        if (lpwebfrontend.User4Settings.User.Username != "" && lpwebfrontend.User4Settings.User.Username != lpwebfrontend.userloggedin.User.Username)
        {
            string sAdd = " " + LanguageCollection.getTextForID(lpwebfrontend.Language, 344) + " " + lpwebfrontend.User4Settings.User.Username; // User-Settings of
            lblHeaderAct.Text += sAdd;
            lblSubHeader.Text += sAdd;
            lblGeneralHeader.Text += sAdd;
        }
        // Runs after User4Settings points to the selected user, so the boxes show that user's
        // stored fields and flag.
        CheckTheBoxes();
    }
}
