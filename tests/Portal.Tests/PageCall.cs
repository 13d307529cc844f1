using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Security.Claims;
using System.Web;
using System.Web.SessionState;
using BririFen;
using BririFen.Models;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;

namespace Portal.Tests
{
    /// <summary>
    /// Calls a portal page's own code in this process, for a signed-in user, as the page calls it behind the licence gate that
    /// the master page keeps closed over HTTP: the portal's start (Global) on the fixture's database, a request of its own,
    /// the page's controls set as the markup declares them.
    /// </summary>
    public static class PageCall
    {
        private static Global application;
        private static FieldInfo configSystemField;
        private static object clientConfigSystem;

        // Mono's System.Web puts its own configuration system in place once it is touched, and that one needs a hosted
        // application; the test process keeps reading its App.config.
        private static void KeepClientConfiguration()
        {
            if (configSystemField == null)
            {
                foreach (FieldInfo f in typeof(ConfigurationManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                    if (f.FieldType.Name == "IInternalConfigSystem") configSystemField = f;
                clientConfigSystem = configSystemField.GetValue(null);
            }
            configSystemField.SetValue(null, clientConfigSystem);
        }

        public static void Start(PortalApp app)
        {
            if (application != null) return;
            KeepClientConfiguration();
            AppDomain.CurrentDomain.SetData(".appVPath", "/"); // the application's root, for the pages' "~/" redirects
            ConnectionStringSettings cs = ConfigurationManager.ConnectionStrings["AS3"];
            foreach (FieldInfo f in typeof(ConfigurationElement).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                if (f.FieldType == typeof(bool) && f.Name.ToLower().Contains("readonly")) f.SetValue(cs, false);
            cs.ConnectionString = app.ConnStr;
            // EF reads its configuration once, here, before System.Web takes over the configuration system of this process.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(ApplicationDbContext).TypeHandle);
            var global = new Global();
            typeof(Global).GetMethod("Application_Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(global, new object[] { null, EventArgs.Empty });
            KeepClientConfiguration();
            application = global;
        }

        /// <summary>A new request to <paramref name="url"/> by the user, in a session of its own; the user is made (confirmed) when missing.</summary>
        public static ApplicationUser SignedIn(PortalApp app, string email, string url = "http://127.0.0.1/Default.aspx", string query = "")
        {
            Start(app);
            HttpContext.Current = new HttpContext(new HttpRequest("", url, query), new HttpResponse(TextWriter.Null)) { ApplicationInstance = application };
            SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer(Guid.NewGuid().ToString("N"),
                new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            KeepClientConfiguration();
            var manager = HttpContext.Current.GetOwinContext().GetUserManager<ApplicationUserManager>();
            var user = manager.FindByName(email);
            if (user == null)
            {
                user = new ApplicationUser { UserName = email, Email = email, EmailConfirmed = true, IsActive = true, LastName = "Doe",
                    CreatedDate = DateTime.Now, LastLogin = DateTime.Now, PasswordUpdatedDate = DateTime.Now };
                if (!manager.Create(user, "Secret#2026a").Succeeded) throw new InvalidOperationException("user not created");
            }
            HttpContext.Current.User = new ClaimsPrincipal(manager.CreateIdentity(user, DefaultAuthenticationTypes.ApplicationCookie));
            return user;
        }

        /// <summary>
        /// The page object without its constructors: Mono's Page constructor reads the hosted application's configuration, which a
        /// test process has not. The request and the page's own field initializer (the connection string) are set as they would be.
        /// </summary>
        public static T New<T>() where T : System.Web.UI.Page
        {
            var page = (T)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(T));
            foreach (FieldInfo f in typeof(System.Web.UI.Page).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                if (f.FieldType == typeof(HttpContext)) f.SetValue(page, HttpContext.Current);
                else if (f.FieldType == typeof(HttpApplicationState)) f.SetValue(page, application.Application);
                else if (f.FieldType == typeof(HttpRequest)) f.SetValue(page, HttpContext.Current.Request);
                else if (f.FieldType == typeof(HttpResponse)) f.SetValue(page, HttpContext.Current.Response);
            page.GetType().GetField("constring", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(page, ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
            return page;
        }

        public static T Set<T>(object page, string field, T control)
        {
            page.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(page, control);
            return control;
        }

        public static void Call(object page, string method, params object[] args) =>
            page.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(page, args);
    }
}
