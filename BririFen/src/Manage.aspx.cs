/*
 * Runs the account management page for the signed-in user. On every request Page_Load reads the
 * phone number, the two-factor flag and the external-login count through the OWIN user manager. On
 * the first request it also sets texts, chooses between the change-password and create-password
 * links, and turns the m query value into a status message. The click handlers change the phone or
 * two-factor settings and redirect back to ~/Manage, where a fresh Page_Load reads the stored
 * state. FormLayout_Load sets the layout captions separately.
 */
using log4net;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using BririFen.Models;
using System;
using System.Reflection;
using System.Web;
using System.Web.UI;

namespace BririFen
{
    public class Manage : System.Web.UI.Page
    {
        protected DevExpress.Web.ASPxLabel lblHeader;
        protected System.Web.UI.WebControls.PlaceHolder successMessage;
        protected DevExpress.Web.ASPxFormLayout FormLayout;
        protected System.Web.UI.WebControls.HyperLink ChangeProfile;
        protected System.Web.UI.WebControls.HyperLink ChangePassword;
        protected System.Web.UI.WebControls.HyperLink CreatePassword;
        protected System.Web.UI.WebControls.HyperLink ManageLogins;
        protected System.Web.UI.WebControls.Literal ErrorMessage;
        protected System.Web.UI.WebControls.Literal InfoMessage;

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        protected string SuccessMessage { get; private set; }

        /// <summary>
        /// Asks the user manager whether the signed-in user's account has a local password.
        /// </summary>
        private bool HasPassword(ApplicationUserManager manager)
        {
            return manager.HasPassword(User.Identity.GetUserId());
        }

        public bool HasPhoneNumber { get; private set; }

        public bool TwoFactorEnabled { get; private set; }

        public bool TwoFactorBrowserRemembered { get; private set; }

        /// <summary>
        /// The number of external logins linked to the signed-in user, read again on each load.
        /// </summary>
        public int LoginsCount { get; set; }
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                var manager = Context.GetOwinContext().GetUserManager<ApplicationUserManager>();
                HasPhoneNumber = String.IsNullOrEmpty(manager.GetPhoneNumber(User.Identity.GetUserId()));
                TwoFactorEnabled = manager.GetTwoFactorEnabled(User.Identity.GetUserId());
                LoginsCount = manager.GetLogins(User.Identity.GetUserId()).Count;
                var authMgr = HttpContext.Current.GetOwinContext().Authentication;
                // Link visibility and the status message are set only on the first request; a
                // postback keeps the earlier state.
                if (!IsPostBack)
                {
                    FillLabels();
                    // With a password, the change link is shown. Without one, the create link is
                    // shown and the change link is hidden.
                    if (HasPassword(manager))
                    {
                        ChangePassword.Visible = true;
                    }
                    else
                    {
                        CreatePassword.Visible = true;
                        ChangePassword.Visible = false;
                    }
                    // m carries a result code added by a redirect, such as the one in
                    // RemovePhone_Click.
                    string message = Request.QueryString["m"];
                    if (message != null)
                    {
                        // The next postback goes to ~/Manage without the m value, so the message
                        // is not mapped again on a later request.
                        Form.Action = ResolveUrl("~/Manage");
                        // Example: m=RemovePhoneNumberSuccess gives "Phone number was removed".
                        // Only ChangePwdSuccess is looked up by key; the other codes give fixed
                        // English text. Any unknown value gives an empty string, which keeps the
                        // placeholder hidden.
                        SuccessMessage =
                            message == "ChangePwdSuccess" ? SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "change_password_success_msg")
                            : message == "SetPwdSuccess" ? "Your password has been set."
                            : message == "RemoveLoginSuccess" ? "The account was removed."
                            : message == "AddPhoneNumberSuccess" ? "Phone number has been added"
                            : message == "RemovePhoneNumberSuccess" ? "Phone number was removed"
                            : String.Empty;
                        successMessage.Visible = !String.IsNullOrEmpty(SuccessMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one in FillLabels, is only logged. The page renders with
                // whatever was set before the error.
                log.Error("Error occured in manage page load : " + ex);
            }
        }

        /// <summary>
        /// Copies each identity error into ModelState under an empty key, which makes it a
        /// model-level error.
        /// </summary>
        private void AddErrors(IdentityResult result)
        {
            foreach (var error in result.Errors)
            {
                ModelState.AddModelError("", error);
            }
        }

        /// <summary>
        /// Clears the phone number, signs the user in again and redirects with
        /// m=RemovePhoneNumberSuccess. If clearing fails or the user cannot be found, the handler
        /// returns and the page renders without a message.
        /// </summary>
        protected void RemovePhone_Click(object sender, EventArgs e)
        {
            var manager = Context.GetOwinContext().GetUserManager<ApplicationUserManager>();
            var signInManager = Context.GetOwinContext().Get<ApplicationSignInManager>();
            var result = manager.SetPhoneNumber(User.Identity.GetUserId(), null);
            if (!result.Succeeded)
            {
                return;
            }
            var user = manager.FindById(User.Identity.GetUserId());
            if (user != null)
            {
                // The sign-in builds a new, non-persistent cookie from the changed user record, so
                // the session continues after the update.
                signInManager.SignIn(user, isPersistent: false, rememberBrowser: false);
                Response.Redirect("~/Manage?m=RemovePhoneNumberSuccess");
            }
        }
        // DisableTwoFactorAuthentication
        protected void TwoFactorDisable_Click(object sender, EventArgs e)
        {
            var manager = Context.GetOwinContext().GetUserManager<ApplicationUserManager>();
            // The redirect follows whatever the result is. The reloaded page reads the stored
            // flag, so it shows the state actually saved.
            manager.SetTwoFactorEnabled(User.Identity.GetUserId(), false);

            Response.Redirect("~/Manage");
        }
        //EnableTwoFactorAuthentication
        protected void TwoFactorEnable_Click(object sender, EventArgs e)
        {
            var manager = Context.GetOwinContext().GetUserManager<ApplicationUserManager>();
            manager.SetTwoFactorEnabled(User.Identity.GetUserId(), true);
            Response.Redirect("~/Manage");
        }
        protected void FillLabels()
        {
            // There is no try here; an exception goes up to the catch in Page_Load, which logs it.
            lblHeader.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "manage_account");
            ChangeProfile.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "user_profile");
            ChangePassword.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "change_password");
            CreatePassword.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "create_password");
            ManageLogins.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "external_logins");
        }

        protected void FormLayout_Load(object sender, EventArgs e)
        {
            // All five named items must exist in the layout, because each caption is set directly
            // on the lookup result and this handler has no catch.
            DevExpress.Web.ASPxFormLayout formLayout = sender as DevExpress.Web.ASPxFormLayout;
            formLayout.FindItemOrGroupByName("UserData").Caption = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "user_manage");
            formLayout.FindItemOrGroupByName("UpdateProfile").Caption = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "user_profile");
            formLayout.FindItemOrGroupByName("ChangePassword").Caption = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "user_password");
            formLayout.FindItemOrGroupByName("ExternalLogins").Caption = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "external_logins");
            formLayout.FindItemOrGroupByName("TFA").Caption = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "user_tfa");
        }
    }
}
