// The portal's start, which the first commit implies but does not hold (no Startup class, no Application_Start): the OWIN-style
// registrations on OwinHttpModule.App, routes, the WSWorker in application state, and log4net from web.config.
using System;
using System.Web;
using System.Web.Routing;
using BririFen.Models;
using Microsoft.AspNet.Identity;
using Microsoft.Owin.Host.SystemWeb;
using Microsoft.Owin.Security.Cookies;
using Owin;

namespace BririFen
{
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            log4net.Config.XmlConfigurator.Configure();
            IAppBuilder app = OwinHttpModule.App;
            app.CreatePerOwinContext(ApplicationDbContext.Create);
            app.CreatePerOwinContext<ApplicationUserManager>(ApplicationUserManager.Create);
            app.CreatePerOwinContext<ApplicationSignInManager>(ApplicationSignInManager.Create);
            app.UseCookieAuthentication(new CookieAuthenticationOptions { AuthenticationType = DefaultAuthenticationTypes.ApplicationCookie });
            app.UseTwoFactorSignInCookie(DefaultAuthenticationTypes.TwoFactorCookie, TimeSpan.FromMinutes(5));
            RouteConfig.RegisterRoutes(RouteTable.Routes);
            // BundleConfig.RegisterBundles is not called: Mono's System.Web.Extensions lacks ScriptManager.ScriptResourceMapping, and the
            // bundles stand-in only records bundles (pages name their scripts directly).
            Application["wsworker"] = new SelvaLix.service.WSWorker();
        }
    }
}
