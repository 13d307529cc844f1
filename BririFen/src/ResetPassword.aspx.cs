/*
 * Completes a password reset for a request that carries a reset code. The first request sets texts
 * and fills the email box with the primary email that IdentityHelper reads from the request.
 * Reset_Click takes the code from the request, finds the user by the typed address, and asks the
 * OWIN user manager to reset the password with that code. On success it stamps the modification
 * time and redirects to ~/Account/ResetPasswordConfirmation. Failures are written to ErrorMessage,
 * and exceptions are logged and replaced by the general error text.
 */
using System;
using System.Web;
using System.Web.UI;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using BririFen.Models;
using SelvaLix.Domain.Services;
using System.Linq;
using log4net;
using System.Reflection;

namespace BririFen
{
    public class ResetPassword : System.Web.UI.Page
    {
        protected DevExpress.Web.ASPxLabel lblHeader;
        protected DevExpress.Web.ASPxGlobalEvents GlobalEventsManage;
        protected DevExpress.Web.ASPxFormLayout FormLayout;
        protected DevExpress.Web.ASPxTextBox eMailTextBox;
        protected DevExpress.Web.ASPxTextBox passwordTextBox;
        protected DevExpress.Web.ASPxRatingControl ratingControl;
        protected DevExpress.Web.ASPxLabel ratingLabel;
        protected DevExpress.Web.ASPxTextBox confirmPasswordTextBox;
        protected DevExpress.Web.ASPxButton btnSave;
        protected System.Web.UI.WebControls.Literal ErrorMessage;
        protected System.Web.UI.WebControls.Literal InfoMessage;

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        protected string StatusMessage
        {
            get;
            private set;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    // The box is prefilled only on the first request; on postback the text the
                    // user typed is kept. A null or empty email from the request gives an empty
                    // box.
                    FillLabels();
                    var primaryEmail = IdentityHelper.GetPrimaryEmailFromRequest(Request);
                    eMailTextBox.Text = !string.IsNullOrEmpty(primaryEmail) ? primaryEmail : string.Empty;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one in reading the request, is logged and shown as the
                // general error text.
                log.Error("Error occured in reset password page load : " + ex);
                ErrorMessage.Visible = true;
                ErrorMessage.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "general_error_msg");
            }
        }
        protected void FillLabels()
        {
            try
            {
                btnSave.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "change_password");
                lblHeader.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "reset_password");
                eMailTextBox.ValidationSettings.RequiredField.ErrorText = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "required_text");
                passwordTextBox.ValidationSettings.RequiredField.ErrorText = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "required_text");
                confirmPasswordTextBox.ValidationSettings.RequiredField.ErrorText = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "required_text");
            }
            catch (Exception ex)
            {
                // A failed lookup is only logged, so the page renders with the texts the controls
                // already had.
                log.Error("Error occured in FillLabels : " + ex);
            }
        }
        protected void Reset_Click(object sender, EventArgs e)
        {
            try
            {
                // Without a code in the request, with an empty field or with passwords that differ,
                // only the general error is shown and nothing is changed.
                var code = IdentityHelper.GetCodeFromRequest(Request);
                if (code != null && IsValid && passwordTextBox.Text == confirmPasswordTextBox.Text)
                {
                    // The user manager comes from this request's OWIN context.
                    var manager = Context.GetOwinContext().GetUserManager<ApplicationUserManager>();
                    // The typed address is looked up as a user name, not as an email.
                    ApplicationUser user = manager.FindByName(eMailTextBox.Text);
                    if (user == null)
                    {
                        // When no user is found, the not-found text is set and the method returns
                        // before any reset is tried.
                        ErrorMessage.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "user_not_found_msg");
                        return;
                    }
                    log.Debug("Reset Password  Details - Username :  " + eMailTextBox.Text);
                    // The user manager checks the code against this user. A code issued for
                    // another user, or one no longer valid, fails with errors in result rather
                    // than an exception.
                    var result = manager.ResetPassword(user.Id, code, passwordTextBox.Text);
                    if (result.Succeeded)
                    {
                        // Only ModifiedDate is stamped after a reset, and Update saves it before
                        // the redirect.
                        user.ModifiedDate = DateTime.Now;
                        var result2 = manager.Update(user);
                        Response.Redirect("~/Account/ResetPasswordConfirmation");
                        return;
                    }
                    // The first identity error is shown. FirstOrDefault gives null when the list
                    // is empty, which leaves the literal blank.
                    ErrorMessage.Text = result.Errors.FirstOrDefault();
                    return;
                }
                ErrorMessage.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "general_error_msg");
            }
            catch (Exception ex)
            {
                log.Error("Error occured in Reset_Click : " + ex);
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
                formLayout.FindItemOrGroupByName("Email").Caption = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "user_email");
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
