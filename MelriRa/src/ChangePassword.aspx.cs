/*
 * Lets a user set a new password for the account named by the idUser query value, either their own
 * or, with action=manage, another user's. Page_Load loads the session's LPWebFrontend and resets
 * the messages on every request, and Disabling sets the sidebar and tab session flags and the link
 * state from IsPasswordRequired. The first request loads the target user through UserId and fills
 * the texts. A postback runs the button stored in the master page's BtnAction. Save runs
 * checkInput, which calls ValidatePasswordNew, then matches the old password hash in tblUser,
 * stores the new SHA1 hash and redirects to Start.aspx. The checks pass their outcome through
 * lblError: any check that sets it visible makes the input count as invalid.
 */
using System;
using log4net;
using System.Reflection;

using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using PelteLinMySQL.NET;
using MelriRa;
using SelvaLix.Impl;
using SelvaLix.Model;
using SelvaLix.service;


public class ChangePassword : ActivationServerPage
{
    
    /// <summary>
    /// Typed access to the ASMaster master page, whose Theme and BtnAction Page_Load uses.
    /// </summary>
    new public ASMaster Master {
        get {
            return (ASMaster)base.Master;
        }
    }
    protected Image imgHeader;
    protected Label lblHeader;
    protected Label lblInformation;
    protected Label lblError;
    protected Label lblInfo;
    protected Label lblSubHeader;

    protected Label lblUsernameTxt;

    protected Label lblUsername;
    protected HtmlGenericControl divOldPwd;
    protected TextBox tbOldPassword;
    protected Label LabelOldPwd;
    protected TextBox tbNewPassword;
    protected Label LabelNewPwd;
    protected TextBox tbRepetition;
    protected Label LabelRep;

    protected RequiredFieldValidator RequiredFieldValidatorNewPassword;
    protected RequiredFieldValidator RequiredFieldValidatorRepetition;

    protected HyperLink hlUserSettings2;
    protected HyperLink hlCustomizeViewAndModifyScreen;
    protected Label lblSave;
    protected Label lblCancel;
    /// <summary>
    /// Re-read from session at the start of every Page_Load, so it holds nothing between requests.
    /// </summary>
    private LPWebFrontend lpwebfrontend;
    /// <summary>
    /// Set only on the first request, before UserId is assigned; on postbacks it keeps its default
    /// false.
    /// </summary>
    private bool bManageUser;
    private string sUserID = "";
    private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private string UserId {
        get {
            return sUserID;
        }
        // Loads the target user into User4Settings and points both settings links at it, adding
        // action=manage when bManageUser is set, so bManageUser must already be known when this
        // runs.
        set {
            sUserID = value;
            lpwebfrontend.User4Settings = lpwebfrontend.Users.getByID(sUserID);
            // An id that matches no user sends the browser to ManageUsers.aspx.
            if (lpwebfrontend.User4Settings == null) {
                Response.Redirect("ManageUsers.aspx");
            }
            if (bManageUser) {
                hlUserSettings2.NavigateUrl = "UserSettings.aspx?idUser=" + sUserID + "&action=manage";
                hlCustomizeViewAndModifyScreen.NavigateUrl = "DisplayFields.aspx?action=manage&idUser=" + sUserID;
            } else {
                hlUserSettings2.NavigateUrl = "UserSettings.aspx?idUser=" + sUserID;
                hlCustomizeViewAndModifyScreen.NavigateUrl = "DisplayFields.aspx?idUser=" + sUserID;
            }
        }
    }
    /// <summary>
    /// Returns false whenever lblError is visible; this works because Page_Load hides and empties
    /// lblError at the start of each request.
    /// </summary>
    private bool checkInput() {
        if (LPWebFrontend.IsValidString(tbOldPassword.Text) &&
              LPWebFrontend.IsValidString(tbNewPassword.Text) &&
              LPWebFrontend.IsValidString(tbRepetition.Text) &&
              ValidatePasswordNew(tbNewPassword.Text)) {
            // Only reached once ValidatePasswordNew passed, so a mismatch with the repetition is
            // the only error this branch can raise.
            if (tbNewPassword.Text != tbRepetition.Text) {
                log.Debug("ChngPwd: new password != repetition");
                lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)LanguageCollection.appl.Password.pwd_not_the_same);
                lblError.Visible = true;
            }
        } else if (lblError.Text == "") {
            log.Debug("ChngPwd: entries not valid");
            lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)LanguageCollection.appl.Password.enter_valid_new_pwd);
            lblError.Visible = true;
        }
        return lblError.Visible ? false : true;
    }
    private void Save() {
        bool bUserView = false;
        string strOldPassword;
        string strSQL;
        string strNewPassword;
        bool bChanged = false;

        try {
            if (checkInput()) {
                // An empty old password stays empty rather than being hashed, so it can only match
                // an empty stored value or the null case below.
                if (tbOldPassword.Text != "")
                    strOldPassword = FormsAuthentication.HashPasswordForStoringInConfigFile(tbOldPassword.Text, "sha1");
                else
                    strOldPassword = "";
                // The old password counts as correct if its hash matches the stored one or the
                // user has no stored password at all, so a user whose Password is null passes with
                // any old-password entry.
                strSQL = "select * from tblUser where Username = N'" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(lpwebfrontend.User4Settings.User.Username ?? "") + "' and (Password = N'" + strOldPassword + "' or Password is null)";
                if (SWUtilMySql.existsRecord(ASConfiguration.ConnectionString, strSQL)) {
                    // The stored value is the hex SHA1 hash from FormsAuthentication, the same
                    // form the lookup above compares against.
                    strNewPassword = FormsAuthentication.HashPasswordForStoringInConfigFile(tbNewPassword.Text, "sha1");
                    // Clearing the ChangePassword flag together with the new hash and the update
                    // time means the next login is not sent here again.
                    lpwebfrontend.User4Settings.User.ChangePassword = false;
                    lpwebfrontend.User4Settings.User.Password = strNewPassword;
                    lpwebfrontend.User4Settings.User.PasswordUpdatedDate = DateTime.Now;
                    if (lpwebfrontend.User4Settings.save(ASConfiguration.ConnectionString)) {
                        lpwebfrontend.IsPasswordRequired = false;
                        if (bUserView) {
                            lpwebfrontend.ReloadMenues();
                            FillLabels();
                        }
                        // Re-enables the sidebar and tabs that Disabling switched off while a
                        // password change was required.
                        Session["EnableLPWASSidebar"] = "true";
                        Session["EnableLPWASTabs"] = "true";
                        bChanged = true;
                    } else {
                        // Text 284 is also the message the catch below shows for any exception in
                        // this method.
                        lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 284);
                        lblError.Visible = true;
                        lblInfo.Visible = false;
                    }
                } else {
                    log.Debug("ChngPwd: old password not correct");
                    lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)LanguageCollection.appl.Password.incorrect_current_pwd);
                    lblError.Visible = true;
                    lblInfo.Visible = false;
                }
            } else {
                lblInfo.Visible = false;
            }
        } catch (Exception ex) {
            log.Error("ChangePassword.Save causes an exception:", ex);
            lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 284);
            lblError.Visible = true;
        }
        // The redirect happens after the try block, so the abort that Response.Redirect raises is
        // not caught and reported as a save error.
        if (bChanged) {
            Response.Redirect("Start.aspx");
        }
    }
    private void FillControls() {

        log.Debug("ChngPwd: FillControls");
        // Shows the name of the user being edited, which can differ from the logged-in user.
        lblUsernameTxt.Text = lpwebfrontend.User4Settings.User.Username;
        // Appends text 344 and the target's name to the sub-header, so it must run after
        // FillLabels, which resets lblSubHeader.Text.
        if (lpwebfrontend.User4Settings.User.Username != "" && lpwebfrontend.User4Settings.User.Username != lpwebfrontend.userloggedin.User.Username) {
            lblSubHeader.Text += " " + LanguageCollection.getTextForID(lpwebfrontend.Language, 344) + " " + lpwebfrontend.User4Settings.User.Username;
        }
    }

    private void FillLabels() {
        log.Debug("ChngPwd: FillLabels");
        lblHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)LanguageCollection.appl.Password.ChangePasswordHeader);
        hlUserSettings2.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)LanguageCollection.appl.MasterPage.MyLoginSettings);
        hlCustomizeViewAndModifyScreen.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)LanguageCollection.appl.MasterPage.CustomizeViewAndModifyscreen);

        LabelOldPwd.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)LanguageCollection.appl.Password.CurrentPassword);
        LabelNewPwd.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)LanguageCollection.appl.Password.NewPassword);
        LabelRep.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)LanguageCollection.appl.Password.Repetition);
        lblUsername.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)LanguageCollection.appl.MasterPage.UsernameCapture);
        lblSubHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)LanguageCollection.appl.Password.ChangePasswordText);
        lblSave.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)LanguageCollection.appl.Buttontext.Save);
        lblCancel.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)LanguageCollection.appl.Buttontext.Cancel);
        RequiredFieldValidatorNewPassword.ErrorMessage = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)LanguageCollection.appl.Klammer.mandatoryInput);
        RequiredFieldValidatorRepetition.ErrorMessage = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)LanguageCollection.appl.Klammer.mandatoryInput);

        lblInformation.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)LanguageCollection.appl.Tooltip_help.desription_line_directory_service);
    }

    /// <summary>
    /// Runs on every request, before any button action, so a required password change keeps the
    /// sidebar, tabs and settings links off until Save succeeds.
    /// </summary>
    private void Disabling() {
        hlUserSettings2.Enabled = !lpwebfrontend.IsPasswordRequired;
        hlCustomizeViewAndModifyScreen.Enabled = !lpwebfrontend.IsPasswordRequired;
        if (lpwebfrontend.IsPasswordRequired) {
            Session["EnableLPWASSidebar"] = "false";
            Session["EnableLPWASTabs"] = "false";
            // A logged-in user with no stored password gets the old-password field hidden; the
            // lookup in Save accepts such a user through its null case.
            if (string.IsNullOrEmpty(lpwebfrontend.userloggedin.User.Password)) {
                divOldPwd.Style.Add("display", "none");
            }
        } else {
            Session["EnableLPWASSidebar"] = "true";
            Session["EnableLPWASTabs"] = "true";
            divOldPwd.Style.Remove("display");
        }
    }

    protected void Page_Load(object sender, EventArgs e) {
        try {
            lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];
            lblError.Visible = false;
            lblError.Text = "";
            lblInfo.Visible = false;
            lblInfo.Text = "";
            // Demo hosting users are sent back to Start.aspx with access=denied.
            if (ASConfiguration.IsDemoHostingAndUser(lpwebfrontend.userloggedin.User)) {
                Response.Redirect("Start.aspx?access=denied");
            }
            IsUserValid(lpwebfrontend, "no");
            log.Info("ChangePassword.aspx");
            // pwd=expired in the request adds the expired-password notice above the form.
            if (Request.Params["pwd"] == "expired") {
                lblInfo.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)LanguageCollection.appl.Password.expired);
                lblInfo.Visible = true;
            }
            Master.Theme = (int)ASMaster.Themes.NormalNoSidebar;
            Session["ShowLPWASSidebar"] = "true";
            Disabling();
            if (!IsPostBack) {
                // bManageUser is decided before UserId is set, because the UserId setter builds
                // the links from it.
                if (Request.Params["action"] == "manage")
                    bManageUser = true;
                else
                    bManageUser = false;
                UserId = Request.Params["idUser"];
                FillLabels();
                FillControls();
            } else {
                string sBtnAction;
                sBtnAction = Master.BtnAction;
                // The master page records which toolbar button caused the postback; save and
                // cancel are routed here and any other value is ignored.
                switch (sBtnAction) {
                    case "save":
                        lbSave_Click(sender, e);
                        break;
                    case "cancel":
                        lbCancel_Click(sender, e);
                        break;
                }
                // Clearing the action keeps a later postback from running the same button again.
                Master.BtnAction = string.Empty;
            }
        } catch (Exception ex) {
            log.Debug("An error in Change Password Page Load : " + ex);
            // A lost session leaves lpwebfrontend null, so the first member access above throws
            // and the user is sent to the login page marked as timed out.
            if (lpwebfrontend == null) {
                Response.Redirect("Login.aspx?timeout=true");
            }
        }
    }
    protected void lbSave_Click(object sender, EventArgs e) {
        log.Debug("ChngPwd.Save called");
        Save();
    }

    protected void lbCancel_Click(object sender, EventArgs e) {
        log.Debug("ChngPwd.Cancel called");
        // While a password change is required, cancelling is refused with a "specify field"
        // message built from text 2 instead of leaving the page.
        if (!lpwebfrontend.IsPasswordRequired) {
            Response.Redirect("Start.aspx");
        } else {
            lblError.Text = SelvaLix.service.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", LanguageCollection.getTextForID(lpwebfrontend.Language, 2));
            lblError.Visible = true;
        }
    }
    protected void lbLogout_Click(object sender, EventArgs e) {
        log.Debug("Logout");
        Session.Abandon();
        Response.Redirect("Login.aspx");
    }
    private bool ValidatePassword(string Value) {

        log.Debug("ChngPwd: ValidatePassword");
        bool bOk = true;
        if (Value.Length < 5) {
            lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)LanguageCollection.appl.Password.pwd_length_too_short);
            lblError.Visible = true;
            bOk = false;
        } else if (Value.ToLower().IndexOf(lblUsername.Text.ToLower()) != -1) {
            lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)LanguageCollection.appl.Password.pwd_contains_username);
            lblError.Visible = true;
            bOk = false;
        }
        return bOk;
    }
    /// <summary>
    /// Runs the rules in a fixed order and reports only the first one that fails. For "Abcdef1!"
    /// there are at least two lowercase letters, one uppercase A, eight characters, the digit 1 and
    /// the symbol !, so it passes unless it equals the old password or contains the text of
    /// lblUsername.
    /// </summary>
    private bool ValidatePasswordNew(string password) {

        string strPassword = password;
        bool bOk = true;
        // A blank password throws rather than returning false; inside Save that exception reaches
        // the catch, which shows text 284.
        if (string.IsNullOrWhiteSpace(strPassword)) {
            throw new Exception("Password should not be empty");
        }

        // One digit anywhere is enough for this pattern to match.
        var hasNumber = new System.Text.RegularExpressions.Regex(@"[0-9]+");
        var hasUpperChar = new System.Text.RegularExpressions.Regex(@"[A-Z]+");
        // Matches any run of 8 to 15 characters, so it acts as an eight-character minimum: a
        // 20-character password still contains a 15-character run and passes.
        var hasMinimum8Chars = new System.Text.RegularExpressions.Regex(@".{8,15}");
        // The lookahead needs two lowercase letters anywhere in the string, not next to each
        // other.
        var hasLowerChar = new System.Text.RegularExpressions.Regex(@"(?=(?:.*[a-z]){2,})");

        // Any one of the listed punctuation characters satisfies this; the trailing hyphen is a
        // literal.
        var hasSymbols = new System.Text.RegularExpressions.Regex(@"[!@#$%^&*()_+=\[{\]};:<>|./?,-]");

        if (!hasLowerChar.IsMatch(strPassword)) {
            lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)LanguageCollection.appl.Message.min_two_loweror_upper_letters);
            lblError.Visible = true;
            bOk = false;
        } else if (!hasUpperChar.IsMatch(strPassword)) {
            lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)LanguageCollection.appl.Message.Please_include_atleast_one_uppecase_character_in_password);
            lblError.Visible = true;
            bOk = false;
        } else if (!hasMinimum8Chars.IsMatch(strPassword)) {
            lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)LanguageCollection.appl.Password.pwd_length_too_short);
            lblError.Visible = true;
            bOk = false;
        } else if (!hasNumber.IsMatch(strPassword)) {
            lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)LanguageCollection.appl.Message.Please_include_atleast_two_numerical_character_in_password);
            lblError.Visible = true;
            bOk = false;
        } else if (!hasSymbols.IsMatch(strPassword)) {
            lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)LanguageCollection.appl.Message.one_special_symbols_in_passwords);
            lblError.Visible = true;
            bOk = false;
        } else if (tbOldPassword.Text == tbNewPassword.Text) {
            lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)LanguageCollection.appl.Message.new_password_shouldnot_be_old_old);
            lblError.Visible = true;
            bOk = false;
        } else if (strPassword.ToLower().IndexOf(lblUsername.Text.ToLower()) != -1) {
            lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, (int)LanguageCollection.appl.Password.pwd_contains_username);
            lblError.Visible = true;
            bOk = false;
        }

        return bOk;
    }
}
