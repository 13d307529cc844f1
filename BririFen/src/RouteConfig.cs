/*
 * Enables friendly URLs so pages answer without the .aspx extension; with auto redirect off,
 * requests that name .aspx are served rather than redirected.
 */
using System.Web;
using System.Web.Routing;
using Microsoft.AspNet.FriendlyUrls;
using BririFen.Models;

namespace BririFen
{
    public static class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            var settings = new FriendlyUrlSettings();
            settings.AutoRedirectMode = RedirectMode.Off;
            routes.EnableFriendlyUrls(settings);
        }
    }
}
