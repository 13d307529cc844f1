/*
 * Lets a signed-in user change their password. The first request sets texts and shows an expiry
 * notice when the pwd query value is exp, and each postback starts with both message literals
 * hidden. ChangePassword_Click asks the OWIN user manager to change the password, stamps the
 * modification and password-update times on the user, signs the user in again and redirects to
 * ~/Default.aspx. Failures go to ErrorMessage. Each event handler catches and logs exceptions, and
 * Page_Load and ChangePassword_Click also show the general error text.
 */
using log4net;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using BririFen.Models;
using System;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;

namespace BririFen
{
    public class ManagePassword : System.Web.UI.Page
    {
        protected DevExpress.Web.ASPxLabel lblHeader;
        protected DevExpress.Web.ASPxFormLayout FormLayout;
        protected DevExpress.Web.ASPxTextBox currentpasswordTextBox;
        protected DevExpress.Web.ASPxTextBox passwordTextBox;
        protected DevExpress.Web.ASPxRatingControl ratingControl;
        protected DevExpress.Web.ASPxLabel ratingLabel;
        protected DevExpress.Web.ASPxTextBox confirmPasswordTextBox;
        protected DevExpress.Web.ASPxButton btnSave;
        protected System.Web.UI.WebControls.Literal ErrorMessage;
        protected System.Web.UI.WebControls.Literal InfoMessage;

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        protected string SuccessMessage
        {
            get;
            private set;
        }
        /// <summary>
        /// An exception from the user manager is logged and reported as "no password" by returning
        /// false.
        /// </summary>
        private bool HasPassword(ApplicationUserManager manager)
        {
            try
            {
                return manager.HasPassword(User.Identity.GetUserId());
            }
            catch (Exception e)
            {
                log.Error("Error occured in HasPassword : " + e);
                return false;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                var manager = Context.GetOwinContext().GetUserManager<ApplicationUserManager>();
                // First request only: set the texts and read any notice from the query string.
                if (!IsPostBack)
                {
                    FillLabels();
                    string message = Request.QueryString["m"];
                    if (message != null)
                    {
                        // When m is present, the form posts to ~/Manage instead of back to this
                        // page.
                        Form.Action = ResolveUrl("~/Manage");
                    }
                    string pwdStatus = Request.QueryString["pwd"];
                    // pwd=exp shows the expiry text. Any other value, or no value, leaves
                    // InfoMessage as the markup sets it.
                    if (pwdStatus == "exp")
                    {
                        InfoMessage.Visible = true;
                        InfoMessage.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "pwd_expired_msg");
                    }
                }
                else
                {
                    // Each postback starts with both messages hidden, so a message from an earlier
                    // round trip does not stay on screen.
                    InfoMessage.Visible = false;
                    ErrorMessage.Visible = false;
                }
            }
            catch (Exception ex)
            {
                // Any failure here is logged and shown as the general error text.
                log.Error("Error occured in ManagePassword Page_Load : " + ex);
                ErrorMessage.Visible = true;
                ErrorMessage.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "general_error_msg");
            }
        }
        protected void FillLabels()
        {
            try
            {
                btnSave.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "change_password");
                lblHeader.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "manage_password");
                currentpasswordTextBox.ValidationSettings.RequiredField.ErrorText = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "required_text");
                passwordTextBox.ValidationSettings.RequiredField.ErrorText = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "required_text");
                confirmPasswordTextBox.ValidationSettings.RequiredField.ErrorText = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "required_text");
            }
            catch (Exception ex)
            {
                log.Error("Error occured in FillLabels : " + ex);
            }
        }
        protected void ChangePassword_Click(object sender, EventArgs e)
        {
            try
            {
                // IsValid is the page's validation result. If it is false, nothing is changed and
                // no message is set.
                if (IsValid)
                {
                    // Example: a current password "abc" and a new password "abc" skip the change
                    // with no message, and the user manager is never called.
                    if (currentpasswordTextBox.Text != passwordTextBox.Text)
                    {
                        var manager = Context.GetOwinContext().GetUserManager<ApplicationUserManager>();
                        var signInManager = Context.GetOwinContext().Get<ApplicationSignInManager>();
                        // Only the user id is logged, never the password values.
                        log.Debug("Change Password  Details - User Id :  " + User.Identity.GetUserId());
                        // The user manager checks the current password and validates the new one.
                        // Failures come back in result.Errors rather than as exceptions.
                        var result = manager.ChangePassword(User.Identity.GetUserId(), currentpasswordTextBox.Text, passwordTextBox.Text);
                        if (result.Succeeded)
                        {
                            // The user is reloaded after the change, so the two timestamps are set
                            // on the stored record and Update saves them.
                            var user = manager.FindById(User.Identity.GetUserId());
                            user.ModifiedDate = DateTime.Now;
                            user.PasswordUpdatedDate = DateTime.Now;
                            var result2 = manager.Update(user);
                            // Signing in again issues a new cookie from the updated user, so the
                            // current session continues after the password change.
                            signInManager.SignIn(user, isPersistent: false, rememberBrowser: false);
                            Response.Redirect("~/Default.aspx");
                        }
                        else
                        {
                            ErrorMessage.Visible = true;
                            // Only the first error is shown, for example the message for a wrong
                            // current password.
                            ErrorMessage.Text = result.Errors.First();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Error occured in ChangePassword_Click : " + ex);
                ErrorMessage.Visible = true;
                ErrorMessage.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "general_error_msg");
            }
        }
        protected void FormLayout_Load(object sender, EventArgs e)
        {
            try
            {
                // All four named items must exist in the layout. A missing one is caught and
                // logged, and the captions after it keep their markup text.
                DevExpress.Web.ASPxFormLayout formLayout = sender as DevExpress.Web.ASPxFormLayout;
                formLayout.FindItemOrGroupByName("UserData").Caption = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "change_password_form");
                formLayout.FindItemOrGroupByName("CurrentPassword").Caption = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "current_password");
                formLayout.FindItemOrGroupByName("NewPassword").Caption = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "new_password");
                formLayout.FindItemOrGroupByName("ConfirmNewPassword").Caption = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "confirm_new_password");
            }
            catch (Exception ex)
            {
                log.Error("Error occured in FormLayout_Load : " + ex);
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
    }
}
