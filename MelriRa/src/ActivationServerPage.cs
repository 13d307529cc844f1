// Written for this build from its callers (the first commit's pages derive from it but it does not hold it):
// the base page that checks the logged-in user, the session time-out and the routing the login flags imply.
using System.Web.UI;
using MelriRa;

public class ActivationServerPage : Page
{
    /// <summary>
    /// False when the user lacks the right ("no": any logged-in user). Without a logged-in user the
    /// browser goes to Login; a pending two-factor setup or agreement goes to its page first.
    /// </summary>
    public bool IsUserValid(LPWebFrontend lpwebfrontend, string right)
    {
        if (lpwebfrontend == null)
        {
            lpwebfrontend = Session["LPWebFrontend"] as LPWebFrontend;
        }
        if (lpwebfrontend == null || lpwebfrontend.userloggedin == null)
        {
            Response.Redirect("Login.aspx?timeout=true");
            return false;
        }
        lpwebfrontend.userloggedin.timeoutSessionIfNec(Session, Request, Response);

        string page = System.IO.Path.GetFileName(Request.Path).ToLower();
        if (lpwebfrontend.IsTwoFactorAuthRequired && page != "twofactorauth.aspx" && page != "recoverycodes.aspx")
        {
            Response.Redirect("TwoFactorAuth.aspx");
        }
        else if (!lpwebfrontend.IsMasterSubscriptionAgreementAgreed && page != "mastersubscriptionagreement.aspx")
        {
            Response.Redirect("MasterSubscriptionAgreement.aspx");
        }

        SelvaLix.Domain.Entities.ASUser user = lpwebfrontend.userloggedin.User;
        switch (right)
        {
            case "no": return true;
            case "admin": return user.IsAdministrator;
            case "mcpusers": return user.IsAdministrator;
            case "tls": return user.Tools;
            case "vam": return user.ViewAndModify;
            case "key": return user.CreateKeys;
            case "met": return user.Metrics;
            case "car": return user.CreateAddressOrReseller;
            case "dlu": return user.DeactivateLicenseUsage;
            default: return false;
        }
    }
}

namespace MKWeb
{
    /// <summary>
    /// The same base page under the name some pages use.
    /// </summary>
    public class ActivationServerPage : global::ActivationServerPage
    {
    }
}
