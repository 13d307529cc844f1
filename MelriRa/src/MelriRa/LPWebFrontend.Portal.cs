// Written for this build from its callers (the first commit uses this LPWebFrontend member but does not hold it).
namespace MelriRa
{
    public partial class LPWebFrontend
    {
        /// <summary>
        /// The tab control takes the user's theme, as the grids do (SetGridTheme).
        /// </summary>
        public void SetTabControlTheme(DevExpress.Web.ASPxTabControlBase tabControl)
        {
            if (userloggedin != null && !string.IsNullOrEmpty(userloggedin.User.UserTheme))
            {
                tabControl.Theme = userloggedin.User.UserTheme;
            }
        }
    }
}
