// Stand-in for OWIN and Microsoft.Owin.Host.SystemWeb (not served): the application's registrations (IAppBuilder), the per-request
// context (a bag kept in HttpContext.Items) reached through GetOwinContext(), and the module that sets HttpContext.User from the sign-in cookie.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Claims;
using System.Threading;
using System.Web;
using Microsoft.Owin;
using Microsoft.Owin.Host.SystemWeb;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;

[assembly: InternalsVisibleTo("Identity.Tests")]

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }
    }
}

namespace Microsoft.Owin
{
    public interface IOwinContext
    {
        IDictionary<string, object> Environment { get; }
        IAuthenticationManager Authentication { get; }
        T Get<T>(string key);
        IOwinContext Set<T>(string key, T value);
    }

    public class OwinContext : IOwinContext
    {
        internal OwinContext(HttpContext httpContext)
        {
            Authentication = new CookieAuthenticationManager(httpContext);
        }

        public IDictionary<string, object> Environment { get; } = new Dictionary<string, object>();
        public IAuthenticationManager Authentication { get; }

        public T Get<T>(string key) => Environment.TryGetValue(key, out var value) ? (T)value : default(T);

        public IOwinContext Set<T>(string key, T value)
        {
            Environment[key] = value;
            return this;
        }
    }
}

namespace Microsoft.Owin.Host.SystemWeb
{
    internal class AppBuilder : global::Owin.IAppBuilder
    {
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        public List<CookieAuthenticationOptions> Cookies { get; } = new List<CookieAuthenticationOptions>();
    }

    /// <summary>
    /// Registered in web.config. Application_Start configures <see cref="App"/> (UseCookieAuthentication, CreatePerOwinContext, ...).
    /// On AuthenticateRequest the user comes from the active sign-in cookie; at EndRequest the per-request objects are disposed.
    /// </summary>
    public class OwinHttpModule : IHttpModule
    {
        public static global::Owin.IAppBuilder App { get; } = new AppBuilder();

        internal static List<CookieAuthenticationOptions> Cookies => ((AppBuilder)App).Cookies;

        public void Init(HttpApplication application)
        {
            application.AuthenticateRequest += (s, e) => Authenticate(((HttpApplication)s).Context);
            application.EndRequest += (s, e) => End(((HttpApplication)s).Context);
        }

        internal static void Authenticate(HttpContext context)
        {
            foreach (var options in Cookies)
            {
                if (options.AuthenticationMode != AuthenticationMode.Active) continue;
                var identity = CookieAuthenticationManager.Read(context, options)?.Identity;
                if (identity == null) continue;
                context.User = Thread.CurrentPrincipal = new ClaimsPrincipal(identity);
                return;
            }
            if (context.User == null) context.User = new ClaimsPrincipal(new ClaimsIdentity());
        }

        internal static void End(HttpContext context)
        {
            if (!(context.Items[HttpContextExtensions.ItemKey] is OwinContext owin)) return;
            context.Items.Remove(HttpContextExtensions.ItemKey);
            foreach (var value in owin.Environment.Values)
                (value as IDisposable)?.Dispose();
        }

        public void Dispose()
        {
        }
    }
}

// In the global namespace (the real one is in System.Web) because BririFen's ManageLinkedEmails calls GetOwinContext without importing System.Web.
public static class HttpContextExtensions
{
    internal const string ItemKey = "owin.Context";

    public static IOwinContext GetOwinContext(this HttpContext context)
    {
        if (!(context.Items[ItemKey] is OwinContext owin))
            context.Items[ItemKey] = owin = new OwinContext(context);
        return owin;
    }

    public static IOwinContext GetOwinContext(this HttpRequest request) => HttpContext.Current.GetOwinContext();
}
