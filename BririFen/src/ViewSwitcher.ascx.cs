/*
 * User control that names the current and alternate view (mobile or desktop) and builds a link to
 * the friendly-URL switch route. It hides itself when that route is not registered.
 */
using System;
using System.Web;
using Microsoft.AspNet.FriendlyUrls;
using Microsoft.AspNet.FriendlyUrls.Resolvers;
using System.Web.Routing;

namespace BririFen {
    public class ViewSwitcher : System.Web.UI.UserControl
    {
        protected string CurrentView { get; private set; }
        protected string AlternateView { get; private set; }
        protected string SwitchUrl { get; private set; }

        protected void Page_Load(Object sender, EventArgs e)
        {
            var viewSwitchingEnabled = WebFormsFriendlyUrlResolver.IsMobileView(new System.Web.HttpContextWrapper(Context));
            CurrentView = viewSwitchingEnabled ? "Mobile" : "Desktop";
            AlternateView = viewSwitchingEnabled ? "Desktop" : "Mobile";

            string switchRouteName = "AspNet.FriendlyUrls.SwitchView";
            var switchRoute = RouteTable.Routes[switchRouteName];
            if (switchRoute == null)
            {
                this.Visible = false;
            }
            else
            {
                var targetUrl = GetRouteUrl(switchRouteName, new { view = AlternateView, redirect = true });
                // The current raw URL goes into ReturnUrl so the switch can send the user back to
                // this page. For example, "/Shop?x=1" is encoded as "%2fShop%3fx%3d1".
                targetUrl += "?ReturnUrl=" + HttpUtility.UrlEncode(Request.RawUrl);
                SwitchUrl = targetUrl;
            }
        }
    }
}
