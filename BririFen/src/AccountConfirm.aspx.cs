// Landing page of the mailed confirmation link (IdentityHelper.GetUserConfirmationRedirectUrl builds "AccountConfirm?code=..&userId=.."),
// which the first commit names but does not hold: it only calls the ConfirmEmail that the link implies.
using System;
using System.Web;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;

namespace BririFen
{
    public class AccountConfirm : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Literal StatusMessage;

        protected void Page_Load(object sender, EventArgs e)
        {
            string code = IdentityHelper.GetCodeFromRequest(Request);
            string userId = IdentityHelper.GetUserIdFromRequest(Request);
            var manager = Context.GetOwinContext().GetUserManager<ApplicationUserManager>();
            bool confirmed = code != null && userId != null && manager.ConfirmEmail(userId, code).Succeeded;
            StatusMessage.Text = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, confirmed ? "account_confirmed_msg" : "account_confirm_failed_msg");
        }
    }
}
