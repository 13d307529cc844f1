// Landing page of the mailed invitation to link an e-mail address (IdentityHelper.GetUserEmailLinkRedirectUrl builds
// "EmailLinkConfirm?pemail=..&lemail=..&userId=.."), which the first commit names but does not hold: it marks the link confirmed.
using System;
using System.Configuration;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;

namespace BririFen
{
    public class EmailLinkConfirm : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Literal StatusMessage;
        private string constring = ConfigurationManager.ConnectionStrings["AS3"].ConnectionString;

        protected void Page_Load(object sender, EventArgs e)
        {
            string primaryEmail = IdentityHelper.GetPrimaryEmailFromRequest(Request);
            var user = Context.GetOwinContext().GetUserManager<ApplicationUserManager>().FindById(IdentityHelper.GetUserIdFromRequest(Request) ?? "");
            LinkedEMailAddress link = LinkedEMailAddressService.getLinkedEMail(constring, primaryEmail, IdentityHelper.GetLinkedEmailFromRequest(Request));
            bool confirmed = false;
            // All three conditions must hold: the user from userId exists, a link record for the
            // primary and linked address exists, and that user's e-mail equals the primary address
            // ignoring case; otherwise nothing is saved.
            if (user != null && link != null && string.Equals(user.Email, primaryEmail, StringComparison.OrdinalIgnoreCase))
            {
                link.EmailConfirmed = true;
                // Stamped with the server's local time.
                link.ConfirmationTime = DateTime.Now;
                confirmed = LinkedEMailAddressService.save(constring, link);
            }
            // The confirmed text appears only when save returns true; an unmet condition or a
            // failed save shows the general confirmation failure.
            StatusMessage.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, confirmed ? "email_link_confirmed_msg" : "account_confirm_failed_msg");
        }
    }
}
