// Stand-in for Microsoft.AspNet.FriendlyUrls (not served): what BririFen's RouteConfig and ViewSwitcher call. No extensionless routes and no mobile views.
using System.Web;
using System.Web.Routing;

namespace Microsoft.AspNet.FriendlyUrls
{
    public enum RedirectMode { Off, Permanent, Temporary }

    public class FriendlyUrlSettings
    {
        public RedirectMode AutoRedirectMode { get; set; }
    }

    public static class RouteCollectionExtensions
    {
        // Pages stay reachable by their .aspx names; no route is added (so the view switcher hides itself).
        public static void EnableFriendlyUrls(this RouteCollection routes, FriendlyUrlSettings settings)
        {
        }
    }
}

namespace Microsoft.AspNet.FriendlyUrls.Resolvers
{
    public static class WebFormsFriendlyUrlResolver
    {
        public static bool IsMobileView(HttpContextBase httpContext) => false;
    }
}
