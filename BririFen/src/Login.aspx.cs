/*
 * Serves the sign-in page, whose four tabs handle password login, self-registration,
 * password-reset mail and resending the account confirmation mail. InitializeCulture takes a
 * culture from the browser. Page_Load turns it (first request) or the top language drop-down
 * (postback) into the shared ResourceConfig language token. FillLabels and the form-layout Load
 * handlers then fetch every caption for that token through CPConfiguration.getText. The button
 * handlers go through the OWIN-hosted ASP.NET Identity user manager, build mails from per-language
 * HTML templates and report the outcome in the ErrorMessage and SuccessMsg literals, usually
 * blanking the other one so a single message shows. A successful password check is followed by
 * license, portal-enabled, active-account, confirmed-email and password-expiry checks before the
 * user is sent on.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI.WebControls;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using BririFen.Models;
using DevExpress.Web;
using SelvaLix.service;
using System.Configuration;
using System.Web.Configuration;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using SelvaLix.Domain.Services;
using BririFen.Helpers;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using System.Net.NetworkInformation;
using System.Net.Mail;
using MySql.Data.MySqlClient;

namespace BririFen
{
    public partial class Login : System.Web.UI.Page
    {
        /// <summary>
        /// Connection string named "AS3", read once per page instance. LogIn and CreateUser_Click
        /// pass it to the email-uniqueness check, and LogIn reads tblCPConfig with it. IsCPEnabled
        /// and the language combos read through ASConfiguration.ConnectionString instead.
        /// </summary>
        string constring = ConfigurationManager.ConnectionStrings["AS3"].ConnectionString;
        /// <summary>
        /// Text for the version label: the localized "home_header" text, a space, then the
        /// four-part version of the executing assembly. It reads ResourceConfig.LanguageToken at
        /// the moment it is evaluated, so the header is in whatever language the token holds then.
        /// </summary>
        public string VersionString
        {
            get
            {
                return CPConfiguration.getText(ResourceConfig.LanguageToken, "home_header") + " " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }
        /// <summary>
        /// Runs after InitializeCulture, so on a first request CurrentCulture already reflects the
        /// browser's preferred language. Any exception, including one from a missing combo
        /// selection, is only logged and the page still renders.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // When the HostingIdSSO app setting is non-empty and occurs anywhere in the
                // requested URL, the request gets a permanent (301) redirect to an external
                // customer portal, and nothing below runs for it.
                string hostingId = ConfigurationManager.AppSettings["HostingIdSSO"];
                if (!string.IsNullOrEmpty(hostingId) && Request.Url.OriginalString.Contains(hostingId))
                {
                    log.Debug(" Contoso hosting customer of 00000000");
                    Response.RedirectPermanent("https://contoso.example/customerportal/s/");
                }
                if (!IsPostBack)
                {
                    // A query of "?signup=true" opens tab index 1, which FillLabels captions as
                    // the sign-up tab.
                    if (!String.IsNullOrEmpty(Request.QueryString["signup"]) && Request.QueryString["signup"] == "true")
                    {
                        LoginFormTabs.ActiveTabIndex = 1;
                    }
                    // "reg=success" is the query CreateUser_Click redirects to after a successful
                    // registration, so this shows the sign-up success text on the reloaded page.
                    if (!String.IsNullOrEmpty(Request.QueryString["reg"]) && Request.QueryString["reg"] == "success")
                    {
                        SuccessMsg.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "sign_up_success_msg");
                        SuccessMsg.Visible = true; ErrorMessage.Text = string.Empty;
                    }
                    version.Text = VersionString;
                    // First request only: the token is the two-letter name of the culture set in
                    // InitializeCulture. For example, a browser preferring "de-DE" gives "de".
                    ResourceConfig.SetLanguageToken(System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName);
                    // Fills the time zone, date format and both language combos, and selects their
                    // defaults. It runs on the first request only; on postbacks the combos keep
                    // their items and selections from view state.
                    FillPageControls();
                }
                else
                {
                    SuccessMsg.Text = string.Empty;
                    ErrorMessage.Text = string.Empty;
                    // On a postback the selected value of the top language drop-down drives the
                    // language, so changing it and posting back relabels the page. This is why its
                    // SelectedIndexChanged handler is empty.
                    ResourceConfig.SetLanguageToken(drpLanguageHome.SelectedItem.Value.ToString());
                }
                // Runs on every request, after the token is set, so labels and validation texts
                // always match the current token.
                FillLabels();
            }
            catch (Exception ex)
            {
                log.Error("Error occured in login page load : " + ex);
            }
        }
        /// <summary>
        /// Handles the sign-in button. It runs only when page validation passes and the email
        /// passes CheckUniqueEmailLinkedToZeroAccount. It then checks the password through the OWIN
        /// sign-in manager and branches on the returned SignInStatus.
        /// </summary>
        protected void LogIn(object sender, EventArgs e)
        {
            try
            {
                if (IsValid)
                {
                    // When this returns false, no password check is made and the
                    // "account_already_linked_error" text is shown instead.
                    if (CommonFunctions.CheckUniqueEmailLinkedToZeroAccount(constring, txtEmail.Text))
                    {
                        var manager = Context.GetOwinContext().GetUserManager<ApplicationUserManager>();
                        var signInManager = Context.GetOwinContext().GetUserManager<ApplicationSignInManager>();
                        log.Debug("Login  Details - Username :  " + txtEmail.Text);
                        // The typed email is used as the user name, matching CreateUser_Click,
                        // which sets UserName to the email. With shouldLockout false, a wrong
                        // password does not count toward lockout; LockedOut can still come back
                        // for an account that is already locked.
                        var result = signInManager.PasswordSignIn(txtEmail.Text, txtPassword.Text, chkRememberMe.Checked, shouldLockout: false);
                        switch (result)
                        {
                            case SignInStatus.Success:
                                log.Debug("Login Success");
                                // A correct password alone is not enough. The portal license must
                                // be valid and tblCPConfig must have the portal enabled, otherwise
                                // "cp_license_disabled" is shown.
                                if (ValidCPLicense() && IsCPEnabled())
                                {
                                    var userSF = (ApplicationUser)manager.FindByName(txtEmail.Text);
                                    if (userSF.IsActive)
                                    {
                                        if (userSF.EmailConfirmed)
                                        {                                            
                                            // Missing preferences fall back to "en" and the
                                            // "Material" theme, so the session always has a
                                            // language token and a theme.
                                            string language = string.IsNullOrEmpty(userSF.Language) ? "en" : userSF.Language;
                                            ResourceConfig.SetLanguageToken(language);
                                            string theme = string.IsNullOrEmpty(userSF.Theme) ? "Material" : userSF.Theme;
                                            GlobalResources.Theme = theme;
                                            userSF.LastLogin = System.DateTime.Now;
                                            // An account with no recorded password date starts its
                                            // expiry clock at this login, instead of counting from
                                            // DateTime.MinValue and being reported as expired at
                                            // once.
                                            if (userSF.PasswordUpdatedDate == DateTime.MinValue) userSF.PasswordUpdatedDate = DateTime.Now;
                                            // Saves LastLogin and any filled-in
                                            // PasswordUpdatedDate. The result is not checked, so a
                                            // failed update does not stop the login.
                                            var vIdentityResult = manager.Update(userSF);
                                            CPConfigAggregate cPConfigAggregate = null;
                                            cPConfigAggregate = CPConfigService.getByQuery(constring, "select * from tblCPConfig");
                                            // A period of 0, whether stored or because the query
                                            // returned no aggregate, turns expiry off. Any
                                            // positive value is a number of days checked by
                                            // IsPasswordExpired.
                                            int pwdExpiryPeriod = cPConfigAggregate != null ? cPConfigAggregate[0].PasswordExpiryPeriod : 0;
                                            bool pwdExpired = pwdExpiryPeriod == 0 ? false : IsPasswordExpired(pwdExpiryPeriod, userSF.PasswordUpdatedDate);
                                            // Response.Redirect(url) ends the response, so an
                                            // expired password goes to the change-password page
                                            // and the return-URL redirect below runs only when the
                                            // password has not expired.
                                            if (pwdExpired) Response.Redirect("ManagePassword.aspx?pwd=exp");
                                            IdentityHelper.RedirectToReturnUrl(Request.QueryString["ReturnUrl"], Response);
                                        }
                                        else
                                        {
                                            ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "account_not_confirmed_msg");
                                            SuccessMsg.Text = string.Empty;
                                        }
                                    }
                                    else
                                    {
                                        ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "login_blocked_msg");
                                        SuccessMsg.Text = string.Empty;
                                    }
                                }
                                else
                                {
                                    ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "cp_license_disabled");
                                    SuccessMsg.Text = string.Empty;
                                }
                                break;
                            case SignInStatus.LockedOut:
                                // A locked-out account goes to the lockout page with no message
                                // set here.
                                Response.Redirect("/Account/Lockout");
                                break;
                            case SignInStatus.RequiresVerification:
                                // Two-factor accounts go to the verification page, carrying the
                                // original ReturnUrl and the remember-me choice as "True" or
                                // "False". The second argument ends the response at once.
                                Response.Redirect(String.Format("TwoFactorAuthenticationSignIn?ReturnUrl={0}&RememberMe={1}", Request.QueryString["ReturnUrl"], chkRememberMe.Checked), true);
                                break;
                            case SignInStatus.Failure:
                            default:
                                // Wrong credentials, and any status without its own case, show the
                                // same "invalid_login_attempt" text, so the message does not say
                                // which part was wrong.
                                ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "invalid_login_attempt");
                                ErrorMessage.Visible = true;
                                SuccessMsg.Text = string.Empty;
                                break;
                        }
                    }
                    else
                    {
                        ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "account_already_linked_error");
                        SuccessMsg.Text = string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Error occured in LogIn : " + ex);
                // Any exception in the sign-in path ends here and shows the generic error text
                // rather than the specific one.
                ErrorMessage.Visible = true;
                ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "general_error_msg");
            }
        }
        /// <summary>
        /// Starts single sign-on through SAML. It builds an authentication request, URL-encodes it
        /// and sends the browser to the configured identity provider issuer URL with it as the
        /// SAMLRequest query parameter.
        /// </summary>
        protected void LoginWithSalesforce(object sender, EventArgs e)
        {
            AuthnRequest saml = new AuthnRequest();
            Response.Redirect(LoadProperties.idpIssuerUrl + "?SAMLRequest=" + Server.UrlEncode(saml.GetRequest()));
        }
        /// <summary>
        /// True when the whole days since the last password change exceed the period.
        /// Convert.ToInt32 rounds the fractional day count to the nearest whole number, ties to
        /// even. With a period of 90, 90.4 days rounds to 90 (not expired), 90.6 rounds to 91
        /// (expired), and exactly 90 days is not expired.
        /// </summary>
        public bool IsPasswordExpired(int pwdExpiryPeriod, DateTime passwordUpdatedDate)
        {
            bool status = false;
            DateTime updatedDate = passwordUpdatedDate;
            int days = Convert.ToInt32((System.DateTime.Now - updatedDate).TotalDays);
            if (days > pwdExpiryPeriod) status = true;
            return status;
        }
        protected void CreateUser_Click(object sender, EventArgs e)
        {
            try
            {
                // The captcha and the sign-up fields (required, matching passwords) are checked
                // first; nothing is looked up or created unless they pass.
                if (captcha.IsValid && ASPxEdit.ValidateEditorsInContainer(ccRegister, "SignUp") && passwordTextBox.Text == confirmPasswordTextBox.Text)
                {
                    // The same email gate as LogIn: when it fails, no user is created and
                    // "account_already_linked_error" is shown.
                    if (CommonFunctions.CheckUniqueEmailLinkedToZeroAccount(constring, eMailTextBox.Text))
                    {
                        var manager = Context.GetOwinContext().GetUserManager<ApplicationUserManager>();
                        var signInManager = Context.GetOwinContext().Get<ApplicationSignInManager>();
                        // The email doubles as the user name, which is what LogIn signs in with.
                        // Language, time zone and date format are taken from the combo values, so
                        // an empty selection throws and ends in the catch below. New accounts are
                        // active but not confirmed, and the three timestamps start at now, so
                        // password expiry counts from creation.
                        var user = new ApplicationUser() { UserName = eMailTextBox.Text, Email = eMailTextBox.Text, FirstName = firstNameTextBox.Text, 
                            LastName = lastNameTextBox.Text, CompanyName = companyNameTextBox.Text, Language = languageComboBox.SelectedItem.Value.ToString(), 
                            Timezone = timezoneComboBox.SelectedItem.Value.ToString(), DateFormat = dateFormatComboBox.SelectedItem.Value.ToString(),
                            CreatedDate = System.DateTime.Now, LastLogin = System.DateTime.Now, PasswordUpdatedDate = System.DateTime.Now,
                            TwoFactorEnabled = chkTFA.Checked, IsActive = true
                        };
                        log.Debug("Create User Details - Username :  " + eMailTextBox.Text + " First Name : " + firstNameTextBox.Text + " Last Name : " + lastNameTextBox.Text + " Company Name : " + companyNameTextBox.Text
                            + " Language : " + languageComboBox.SelectedItem.Value.ToString() + " Timezone : " + timezoneComboBox.SelectedItem.Value.ToString() + " DateFormat : " + dateFormatComboBox.SelectedItem.Value.ToString());
                        // Creates the user with the password through the user manager. Rejected
                        // passwords or duplicate names come back as a failed result, not an
                        // exception.
                        var result = manager.Create(user, passwordTextBox.Text);

                        if (result.Succeeded)
                        {
                            // The confirmation token is tied to the new user's id. The callback
                            // URL built from it is what the mailed link points to.
                            var code = manager.GenerateEmailConfirmationToken(user.Id);
                            var callbackUrl = IdentityHelper.GetUserConfirmationRedirectUrl(code, user.Id, Request);
                            string msgSubject = CPConfiguration.getText(ResourceConfig.LanguageToken, "sign_up_mail_subject");
                            // The template folder is named after the chosen language value. When
                            // that folder has no sign_up.html, the "english" template is used, so
                            // a mail is always built.
                            string bodyPath = Server.MapPath("~/EmailTemplates/" + languageComboBox.SelectedItem.Value.ToString() + "/sign_up.html");
                            if (!File.Exists(bodyPath)) bodyPath = Server.MapPath("~/EmailTemplates/english/sign_up.html");
                            var msgBody = SendHtmlEmailHelper.PopulateBody(eMailTextBox.Text, lastNameTextBox.Text, bodyPath, callbackUrl);
                            SendHtmlEmailHelper.SendHtmlFormattedEmail(msgSubject, msgBody, user.Email);
                            // Going back to the page with reg=success makes Page_Load show the
                            // sign-up success message on a fresh GET, and a refresh cannot
                            // resubmit the form.
                            Response.Redirect("Login?reg=success");
                        }
                        else
                        {
                            // Only the first Identity error is appended to the localized failure
                            // text. Any further errors are not shown.
                            ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "sign_up_failure_error") + " " + result.Errors.FirstOrDefault();
                            SuccessMsg.Text = string.Empty;
                        }
                    }
                    else
                    {
                        ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "account_already_linked_error");
                        SuccessMsg.Text = string.Empty;
                    }
                }
                else
                {
                    // Covers a wrong captcha, failed required or email-format checks in the
                    // sign-up container, and passwords that differ, all with one message. This
                    // branch leaves SuccessMsg as it was.
                    ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "sign_up_failure_error");
                }
            }
            catch (Exception ex)
            {
                log.Error("Error occured in CreateUser_Click : " + ex);
                ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "sign_up_failure_error");
            }
        }
        /// <summary>
        /// Sends a password-reset mail. Unknown users and users with an unconfirmed email get the
        /// same "user_not_confirmed" message and no mail.
        /// </summary>
        protected void Forgot(object sender, EventArgs e)
        {
            try
            {
                if (IsValid)
                {
                    log.Debug("Forgot Password  Details - Email :  " + txtForgotEmail.Text);
                    var manager = Context.GetOwinContext().GetUserManager<ApplicationUserManager>();
                    var user = manager.FindByName(txtForgotEmail.Text);
                    if (user == null || !manager.IsEmailConfirmed(user.Id))
                    {
                        ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "user_not_confirmed");
                        ErrorMessage.Visible = true;
                        return;
                    }
                    var code = manager.GeneratePasswordResetToken(user.Id);
                    var callbackUrl = IdentityHelper.GetResetPasswordRedirectUrl(user.Email, code, Request);
                    string msgSubject = CPConfiguration.getText(ResourceConfig.LanguageToken, "reset_password_mail_subject");
                    // The template follows the stored user's language, not the page language. A
                    // language with no password_reset.html falls back to the "english" template.
                    string bodyPath = Server.MapPath("~/EmailTemplates/" + user.Language + "/password_reset.html");
                    if (!File.Exists(bodyPath)) bodyPath = Server.MapPath("~/EmailTemplates/english/password_reset.html");
                    var msgBody = SendHtmlEmailHelper.PopulateBody(txtForgotEmail.Text, user.LastName, bodyPath, callbackUrl);
                    // The mail goes to the address as typed. This is the address FindByName
                    // matched, since user names are the emails.
                    SendHtmlEmailHelper.SendHtmlFormattedEmail(msgSubject, msgBody, txtForgotEmail.Text);
                    SuccessMsg.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "user_password_forgot");
                    SuccessMsg.Visible = true;
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged. No error text is set, so the user sees no message.
                log.Error("Error occured in Forgot : " + ex);
            }
        }
        /// <summary>
        /// Resends the confirmation mail to an existing user with a new token. It uses the same
        /// link builder and sign-up template as CreateUser_Click.
        /// </summary>
        protected void AccountConfirm(object sender, EventArgs e)
        {
            try
            {
                if (IsValid)
                {
                    log.Debug("Account Confirm Details - Email :  " + txtAccountConfirm.Text);
                    var manager = Context.GetOwinContext().GetUserManager<ApplicationUserManager>();
                    var user = manager.FindByName(txtAccountConfirm.Text);
                    if (user == null)
                    {
                        ErrorMessage.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "user_not_found_msg");
                        ErrorMessage.Visible = true;
                        return;
                    }

                    var code = manager.GenerateEmailConfirmationToken(user.Id);
                    var callbackUrl = IdentityHelper.GetUserConfirmationRedirectUrl(code, user.Id, Request);
                    string msgSubject = CPConfiguration.getText(ResourceConfig.LanguageToken, "sign_up_mail_subject");
                    // The template language comes from the sign-up tab's language combo, not from
                    // the stored user. The empty string passed below leaves the name field of the
                    // template blank.
                    string bodyPath = Server.MapPath("~/EmailTemplates/" + languageComboBox.SelectedItem.Value.ToString() + "/sign_up.html");
                    if (!File.Exists(bodyPath)) bodyPath = Server.MapPath("~/EmailTemplates/english/sign_up.html");
                    var msgBody = SendHtmlEmailHelper.PopulateBody(txtAccountConfirm.Text, string.Empty, bodyPath, callbackUrl);
                    SendHtmlEmailHelper.SendHtmlFormattedEmail(msgSubject, msgBody, txtAccountConfirm.Text);
                    SuccessMsg.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "user_account_confirm");
                    SuccessMsg.Visible = true;
                }
            }
            catch (Exception ex)
            {
                log.Error("Error occured in Account Confirm : " + ex);
            }
        }
        /// <summary>
        /// Sets every tab, button and validation text from the current language token. The tab
        /// indices 0 to 3 are sign-in, sign-up, forgot password and account confirmation, the order
        /// Page_Load relies on when it selects index 1 for sign-up.
        /// </summary>
        protected void FillLabels()
        {          
            try
            {
                LoginFormTabs.TabPages[0].Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "sign_in");
                LoginFormTabs.TabPages[1].Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "sign_up");
                LoginFormTabs.TabPages[2].Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "forgot_password");
                LoginFormTabs.TabPages[3].Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "account_confirm_tab");
                btnLogin.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "sign_in");
                btnLoginWithSalesforce.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "sign_in_salesforce");
                btnRegister.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "sign_up");
                btnForgotPwd.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "fgt_pwd_email_link");
                btnAccountConfirm.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "account_confirm_btn");
                ratingLabel.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "password_rating_label");
                // The captcha refresh button text is localized here along with the other captions.
                captcha.RefreshButton.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "captcha_refresh_text");
                lblHeader.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "login_header");

                ((ValidationPattern)(txtEmail.ValidationSettings.RequiredField)).ErrorText = CPConfiguration.getText(ResourceConfig.LanguageToken, "required_text");
                ((ValidationPattern)(txtEmail.ValidationSettings.RegularExpression)).ErrorText = CPConfiguration.getText(ResourceConfig.LanguageToken, "invalid_email_text");
                ((ValidationPattern)(txtPassword.ValidationSettings.RequiredField)).ErrorText = CPConfiguration.getText(ResourceConfig.LanguageToken, "required_text");
                ((ValidationPattern)(firstNameTextBox.ValidationSettings.RequiredField)).ErrorText = CPConfiguration.getText(ResourceConfig.LanguageToken, "required_text");
                ((ValidationPattern)(lastNameTextBox.ValidationSettings.RequiredField)).ErrorText = CPConfiguration.getText(ResourceConfig.LanguageToken, "required_text");
                ((ValidationPattern)(companyNameTextBox.ValidationSettings.RequiredField)).ErrorText = CPConfiguration.getText(ResourceConfig.LanguageToken, "required_text");
                ((ValidationPattern)(eMailTextBox.ValidationSettings.RequiredField)).ErrorText = CPConfiguration.getText(ResourceConfig.LanguageToken, "required_text");
                ((ValidationPattern)(passwordTextBox.ValidationSettings.RequiredField)).ErrorText = CPConfiguration.getText(ResourceConfig.LanguageToken, "required_text");
                ((ValidationPattern)(confirmPasswordTextBox.ValidationSettings.RequiredField)).ErrorText = CPConfiguration.getText(ResourceConfig.LanguageToken, "required_text");
                ((ValidationPattern)(captcha.ValidationSettings.RequiredField)).ErrorText = CPConfiguration.getText(ResourceConfig.LanguageToken, "required_text");
                ((ValidationPattern)(eMailTextBox.ValidationSettings.RegularExpression)).ErrorText = CPConfiguration.getText(ResourceConfig.LanguageToken, "invalid_email_text");
                ((ValidationPattern)(txtForgotEmail.ValidationSettings.RequiredField)).ErrorText = CPConfiguration.getText(ResourceConfig.LanguageToken, "required_text");
                ((ValidationPattern)(txtForgotEmail.ValidationSettings.RegularExpression)).ErrorText = CPConfiguration.getText(ResourceConfig.LanguageToken, "invalid_email_text");
                ((ValidationPattern)(txtAccountConfirm.ValidationSettings.RequiredField)).ErrorText = CPConfiguration.getText(ResourceConfig.LanguageToken, "required_text");
                ((ValidationPattern)(txtAccountConfirm.ValidationSettings.RegularExpression)).ErrorText = CPConfiguration.getText(ResourceConfig.LanguageToken, "invalid_email_text");
            }
            catch (Exception ex)
            {
                log.Error("Error occured in FillLabels : " + ex);
            }
        }
        /// <summary>
        /// Builds the sign-up choices. The system time zones are listed, with the server's local
        /// zone preselected. There are three date formats, German first and selected by default,
        /// and then both language combos. Each item's Value is a .NET format string, which
        /// CreateUser_Click stores as the user's DateFormat.
        /// </summary>
        protected void FillPageControls()
        {
            try
            {
                timezoneComboBox.Items.Clear();
                timezoneComboBox.DataSource = TimeZoneInfo.GetSystemTimeZones();
                timezoneComboBox.ValueField = "Id";
                timezoneComboBox.TextField = "DisplayName";
                timezoneComboBox.DataBind();
                // Compares ids with the server's local zone, so the default is the server's zone,
                // not the visitor's.
                foreach (ListEditItem item in timezoneComboBox.Items)
                {
                    if (item.Value.ToString() == TimeZoneInfo.Local.Id)
                    {
                        item.Selected = true;
                    }
                }
                dateFormatComboBox.Items.Clear();
                // Day and month are unpadded, so the sample on day 7 of month 4 reads "7.4." plus
                // the year for German and "4/7/" plus the year for American. The stored formats
                // still pad, with dd and MM.
                string currDay = System.DateTime.Now.Day.ToString();
                string currMonth = System.DateTime.Now.Month.ToString();
                string currYear = System.DateTime.Now.Year.ToString();
                ListEditItem dateFormatItem = new ListEditItem();
                dateFormatItem.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "dateformat_german") + ": " + currDay + "." + currMonth + "." + currYear;
                dateFormatItem.Value = "dd.MM.yyyy HH:mm:ss";
                dateFormatComboBox.Items.Add(dateFormatItem);  //German                   

                dateFormatItem = new ListEditItem();
                dateFormatItem.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "dateformat_american") + ": " + currMonth + "/" + currDay + "/" + currYear;
                dateFormatItem.Value = "MM/dd/yyyy HH:mm:ss";
                dateFormatComboBox.Items.Add(dateFormatItem);  //American

                dateFormatItem = new ListEditItem();
                dateFormatItem.Text = CPConfiguration.getText(ResourceConfig.LanguageToken, "dateformat_english") + ": " + currDay + "/" + currMonth + "/" + currYear;
                dateFormatItem.Value = "dd/MM/yyyy HH:mm:ss";
                dateFormatComboBox.Items.Add(dateFormatItem);  //English
                // The German format is preselected, so the combo always has a value when the
                // sign-up form is submitted.
                dateFormatComboBox.Items[0].Selected = true;
                FillLanguageCombo();
                FillLanguageComboTop();
            }
            catch (Exception ex)
            {
                log.Error("Error occured in FillPageControls : " + ex);
            }

        }
        /// <summary>
        /// Lists every row of tblCPLanguage in the sign-up language combo, text from LanguageName
        /// and value from LangToken. It selects the entry whose token equals the current culture's
        /// two-letter name. If no token matches, nothing is selected.
        /// </summary>
        private void FillLanguageCombo()
        {
            try
            {
                languageComboBox.Items.Clear();
                CPLanguageAggregate cpLanguageAggregate = CPLanguageService.getByQuery(ASConfiguration.ConnectionString, "SELECT * FROM tblCPLanguage");
                foreach (CPLanguage language in cpLanguageAggregate)
                {
                    ListEditItem item = new ListEditItem();
                    item.Text = language.LanguageName;
                    item.Value = language.LangToken;
                    languageComboBox.Items.Add(item);
                }
                foreach (ListEditItem item in languageComboBox.Items)
                {
                    if (System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName == item.Value.ToString())
                    {
                        item.Selected = true;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Error occured in login fill language combo : " + ex);
            }
        }
        /// <summary>
        /// Same as FillLanguageCombo, but for the top drop-down that Page_Load reads on every
        /// postback. If no token matches the browser culture, that read has no selected item and
        /// throws into Page_Load's catch.
        /// </summary>
        private void FillLanguageComboTop()
        {
            try
            {
                drpLanguageHome.Items.Clear();
                CPLanguageAggregate cpLanguageAggregate = CPLanguageService.getByQuery(ASConfiguration.ConnectionString, "SELECT * FROM tblCPLanguage");
                foreach (CPLanguage language in cpLanguageAggregate)
                {
                    ListEditItem item = new ListEditItem();
                    item.Text = language.LanguageName;
                    item.Value = language.LangToken;
                    drpLanguageHome.Items.Add(item);
                }
                foreach (ListEditItem item in drpLanguageHome.Items)
                {
                    if (System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName == item.Value.ToString())
                    {
                        item.Selected = true;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Error occured in login fill language combo top : " + ex);
            }
        }
        /*----------------------------Form Layout Begin ---------------------------*/
        protected void FormLayout_Load(object sender, EventArgs e)
        {
            try
            {
                // Captions are looked up by the layout item names given in the markup. A missing
                // name returns null and throws, which is logged and leaves the rest of the
                // captions untranslated.
                ASPxFormLayout FormLayout = sender as ASPxFormLayout;
                // This Load handler runs after Page_Load, because child controls load after the
                // page. The token it reads is therefore the one Page_Load just set.
                FormLayout.FindItemOrGroupByName("RegistrationData").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "registration_data");
                FormLayout.FindItemOrGroupByName("RegFirstName").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "first_name");
                FormLayout.FindItemOrGroupByName("RegLastName").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "last_name");
                FormLayout.FindItemOrGroupByName("RegCompanyName").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "company_name");
                FormLayout.FindItemOrGroupByName("RegLanguage").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "language_name");
                FormLayout.FindItemOrGroupByName("RegTimezone").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "user_timezone");
                FormLayout.FindItemOrGroupByName("RegDateFormat").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "user_dateformat");
                FormLayout.FindItemOrGroupByName("AuthorizationData").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "authorization_data");
                FormLayout.FindItemOrGroupByName("RegEmail").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "user_email");
                FormLayout.FindItemOrGroupByName("RegPwd").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "user_password");
                FormLayout.FindItemOrGroupByName("RegCnfrmPwd").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "user_confirm_password");
                FormLayout.FindItemOrGroupByName("RegTFA").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "user_tfa");
            }
            catch (Exception ex)
            {
                log.Error("Error occured in FormLayout_Load : " + ex);
            }
        }
        /// <summary>
        /// Captions the sign-in layout's group, email, password and remember-me items from the
        /// current token, in the same way.
        /// </summary>
        protected void LoginFormLayout_Load(object sender, EventArgs e)
        {
            try
            {
                ASPxFormLayout LoginFormLayout = sender as ASPxFormLayout;
                LoginFormLayout.FindItemOrGroupByName("LoginData").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "login_data");
                LoginFormLayout.FindItemOrGroupByName("LoginEmail").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "user_email");
                LoginFormLayout.FindItemOrGroupByName("LoginPwd").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "user_password");
                LoginFormLayout.FindItemOrGroupByName("LoginRmbrMe").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "user_remember_me");
            }
            catch (Exception ex)
            {
                log.Error("Error occured in LoginFormLayout_Load : " + ex);
            }
        }
        /// <summary>
        /// Captions the forgot-password layout's group and email field.
        /// </summary>
        protected void ForgotFormLayout_Load(object sender, EventArgs e)
        {
            try
            {
                ASPxFormLayout ForgotFormLayout = sender as ASPxFormLayout;
                ForgotFormLayout.FindItemOrGroupByName("FgtPwdData").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "forgot_pwd__data");
                ForgotFormLayout.FindItemOrGroupByName("FgtPwdEmail").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "user_email");
            }
            catch (Exception ex)
            {
                log.Error("Error occured in ForgotFormLayout_Load : " + ex);
            }
        }
        /// <summary>
        /// Captions the account-confirmation layout's group and email field.
        /// </summary>
        protected void AccountConfirmLayout_Load(object sender, EventArgs e)
        {
            try
            {
                ASPxFormLayout AccountConfirmLayout = sender as ASPxFormLayout;
                AccountConfirmLayout.FindItemOrGroupByName("AccCnfrmData").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "account_confirm__data");
                AccountConfirmLayout.FindItemOrGroupByName("AccountConfirmEmail").Caption = CPConfiguration.getText(ResourceConfig.LanguageToken, "user_email");
            }
            catch (Exception ex)
            {
                log.Error("Error occured in AccountConfirmLayout_Load : " + ex);
            }
        }
        /*----------------------------Form Layout End -----------------------------*/
        protected void drpLanguageHome_SelectedIndexChanged(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Runs before Page_Load. It sets both culture and UI culture from the first
        /// Accept-Language entry, or "en-us" when the browser sends none. An entry CultureInfo
        /// cannot parse, or an empty list, is logged and the thread keeps its default culture.
        /// </summary>
        protected override void InitializeCulture()
        {
            try
            {
                string sLanguageName = "en-us";

                if (Request.UserLanguages != null)
                {
                    sLanguageName = Request.UserLanguages[0];
                }
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(sLanguageName);
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(sLanguageName);
            }
            catch (Exception ex)
            {
                log.Error("Error occured in login initialize culture: " + ex);
            }
        }
        /// <summary>
        /// Switching tabs clears both message literals, so a result from one form does not show on
        /// another.
        /// </summary>
        protected void LoginFormTabs_TabClick(object source, TabControlCancelEventArgs e)
        {
            SuccessMsg.Text = string.Empty;
            ErrorMessage.Text = string.Empty;
        }
        /// <summary>
        /// The license counts as valid only when CPConfiguration reports result code 0 and at least
        /// one licensed user. Any other code, or a user count of 0, gives false and logs an error.
        /// </summary>
        protected bool ValidCPLicense()
        {
            bool isLicenseValid = false;
            int resultCode = CPConfiguration.getCPResultcode();
            int noOfUsers = System.Convert.ToInt32(CPConfiguration.getCPLicensedNoOfUsers());
            log.Debug("Check CP license  - Code : " + resultCode + " No of Users : " + noOfUsers);
            if (resultCode == 0 && noOfUsers > 0)
            {
                isLicenseValid = true;
            }
            else
            {
                log.Error("Not a valid CP license");
            }
            return isLicenseValid;
        }
        /// <summary>
        /// Reads the EnableCP flag from the first row of tblCPConfig. Only that first row is
        /// considered, so the table is treated as holding a single configuration row.
        /// </summary>
        protected bool IsCPEnabled()
        {
            string query = "Select * from tblCPConfig";
            CPConfigAggregate cPConfigAggregate = CPConfigService.getByQuery(ASConfiguration.ConnectionString, query);
            return cPConfigAggregate[0].EnableCP;
        }
        /// <summary>
        /// The log4net logger is named after the declaring type, Login, and is shared by every
        /// instance of the page.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
