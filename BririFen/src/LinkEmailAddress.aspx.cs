/*
 * Lets a signed-in user ask to link a second email address to their account. On the first request
 * FillLabels sets the button, header and validation texts, and LinkEmailFormLayout_Load sets the
 * layout captions, all looked up by key for ResourceConfig.LanguageToken. When the send event
 * fires, SendLinkEmailNotification runs two helper checks against the database named by constring,
 * stores the link request, builds a confirmation URI from both addresses and the user id, and
 * mails that link to the requested address. The outcome is shown in either InfoMessage or
 * ErrorMessage.
 */
using log4net;
using System;
using System.Web;
using System.Reflection;
using System.Configuration;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using BririFen.Models;
using MySql.Data.MySqlClient;
namespace BririFen
{
    public class LinkEmailAddress : System.Web.UI.Page
    {
        protected DevExpress.Web.ASPxLabel lblHeader;
        protected DevExpress.Web.ASPxGlobalEvents GlobalEventsManage;
        protected DevExpress.Web.ASPxFormLayout LinkEmailFormLayout;
        protected DevExpress.Web.ASPxTextBox txtLinkEmail;
        protected DevExpress.Web.ASPxButton btnLinkEmail;
        protected System.Web.UI.WebControls.Literal ErrorMessage;
        protected System.Web.UI.WebControls.Literal InfoMessage;

        /// <summary>
        /// Read from the "AS3" connection-string entry when the page object is built, and passed to
        /// every database call in SendLinkEmailNotification.
        /// </summary>
        string constring = ConfigurationManager.ConnectionStrings["AS3"].ConnectionString;
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        protected string StatusMessage
        {
            get;
            private set;
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            // Texts are set only on the first request, not on postback.
            if (!IsPostBack)
            {
                FillLabels();
            }
        }
        protected void FillLabels()
        {
            // A failed lookup is only logged, so the page still renders with the texts the
            // controls already had.
            try
            {
                btnLinkEmail.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "fgt_pwd_email_link");
                lblHeader.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "lnk_email_address_form");
                txtLinkEmail.ValidationSettings.RequiredField.ErrorText = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "required_text");
                txtLinkEmail.ValidationSettings.RegularExpression.ErrorText = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "invalid_email_text");
            }
            catch (Exception ex)
            {
                log.Error("Error occured in FillLabels : " + ex);
            }
        }
        protected void SendLinkEmailNotification(object sender, EventArgs e)
        {
            // The user manager comes from this request's OWIN context, and the signed-in user is
            // loaded by id. That user's Email is the requesting address throughout the method.
            var manager = Context.GetOwinContext().GetUserManager<ApplicationUserManager>();
            var user = manager.FindById(User.Identity.GetUserId());
            if (BririFen.Helpers.CommonFunctions.CheckUniqueEmailLinkRequestForCurrentUser(constring, user.Email, txtLinkEmail.Text) && BririFen.Helpers.CommonFunctions.CheckUniqueEmailLinkedToZeroAccount(constring, txtLinkEmail.Text) && user.Email != txtLinkEmail.Text)
            {
                try
                {
                    // The request is stored before the mail is sent, so a failed send still leaves
                    // the stored entry in place.
                    SelvaLix.Domain.Services.LinkedEMailAddressService.addLinkedEMail(constring, user.Email, txtLinkEmail.Text);
                    string linkedEmail = txtLinkEmail.Text;
                    string UserWhichCreatedTheDummyEntry = user.Email;
                    // The confirmation URI carries the requesting address, the linked address and
                    // the user id. The link in the mail body points to it.
                    string redirectUri = IdentityHelper.GetUserEmailLinkRedirectUrl(UserWhichCreatedTheDummyEntry, linkedEmail, user.Id, Request);
                    // The mail goes to the address typed in the box, not to the user's own, and
                    // names the requester in the body.
                    bool success = Helpers.SendHtmlEmailHelper.SendHtmlFormattedEmail("Confirm to Link your account", user.Email + " has requested to link your email address to his account."
                            + "Once you confirm to be linked, your login for the Customer Portal will be disabled if found."
                            + "Please confirm your account by clicking <a href=\"" + redirectUri + "\">here</a>.", txtLinkEmail.Text);
                    // The send result chooses the message: the success text in InfoMessage, or
                    // email_send_failure in ErrorMessage.
                    if (success == true)
                    {
                        InfoMessage.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "email_link_success_msg");
                        InfoMessage.Visible = true;
                    }
                    else
                    {
                        ErrorMessage.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "email_send_failure");
                        ErrorMessage.Visible = true;
                    }
                }
                catch (MySqlException ex)
                {
                    log.Error("Error occured in SendLinkEmailNotification : " + ex);
                }
            }
            else
            {
                // Every failed check above gives this same message, so the user cannot tell which
                // check failed.
                ErrorMessage.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "account_already_linked_error");
                ErrorMessage.Visible = true;
            }
        }
        protected void LinkEmailFormLayout_Load(object sender, EventArgs e)
        {
            try
            {
                // The named items LinkEmailData and Email must exist in the layout. If one is
                // missing, the failure is caught and logged, and any caption after it keeps its
                // markup text.
                DevExpress.Web.ASPxFormLayout formLayout = sender as DevExpress.Web.ASPxFormLayout;
                formLayout.FindItemOrGroupByName("LinkEmailData").Caption = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "lnk_email_address_subheader");
                formLayout.FindItemOrGroupByName("Email").Caption = @SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "user_email");
            }
            catch (Exception ex)
            {
                log.Error("Error occured in LinkEmailFormLayout_Load : " + ex);
            }
        }

        /// <summary>
        /// Copies each identity error into ModelState under an empty key, which makes it a
        /// model-level error rather than a field error.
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
