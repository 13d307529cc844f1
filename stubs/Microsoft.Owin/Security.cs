// Stand-in for Microsoft.Owin.Security, .Cookies and .DataProtection (not served): the authentication manager writes a sign-in as a
// cookie holding the identity's claims, encrypted and signed with MachineKey.Protect; data protection is MachineKey.Protect too.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;
using System.Web.Security;
using Microsoft.Owin.Host.SystemWeb;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;
using Microsoft.Owin.Security.DataProtection;

namespace Microsoft.Owin.Security
{
    /// <summary>
    /// Each authentication type gets one cookie: SignIn packs expiry, persistence and claims, Read
    /// unpacks them and turns any failure into null, and SignOut overwrites cookies with an empty,
    /// already expired value.
    /// </summary>
    public enum AuthenticationMode { Active, Passive }

    /// <summary>
    /// Carries only IsPersistent, unlike Katana's class, which also holds ExpiresUtc, IssuedUtc, a
    /// redirect URI and a string dictionary.
    /// </summary>
    public class AuthenticationProperties
    {
        public bool IsPersistent { get; set; }
    }

    public class AuthenticateResult
    {
        public AuthenticateResult(ClaimsIdentity identity, AuthenticationProperties properties)
        {
            Identity = identity;
            Properties = properties;
        }

        public ClaimsIdentity Identity { get; }
        public AuthenticationProperties Properties { get; }
    }

    public interface IAuthenticationManager
    {
        void SignIn(params ClaimsIdentity[] identities);
        void SignIn(AuthenticationProperties properties, params ClaimsIdentity[] identities);
        /// <summary>Without types, every registered cookie is cleared.</summary>
        void SignOut(params string[] authenticationTypes);
        /// <summary>Null when the request has no valid cookie of that type.</summary>
        Task<AuthenticateResult> AuthenticateAsync(string authenticationType);
    }

    internal class CookieAuthenticationManager : IAuthenticationManager
    {
        private const string Purpose = "Microsoft.Owin.Security.Cookies";
        private readonly HttpContext context;

        public CookieAuthenticationManager(HttpContext context)
        {
            this.context = context;
        }

        private static CookieAuthenticationOptions Options(string authenticationType) =>
            OwinHttpModule.Cookies.FirstOrDefault(o => o.AuthenticationType == authenticationType);

        public void SignIn(params ClaimsIdentity[] identities) => SignIn(new AuthenticationProperties(), identities);

        // An identity whose type has no registered cookie is ignored, as OWIN does without a middleware for it.
        public void SignIn(AuthenticationProperties properties, params ClaimsIdentity[] identities)
        {
            foreach (var identity in identities)
            {
                var options = Options(identity.AuthenticationType);
                if (options == null) continue;
                // The expiry is fixed at sign-in and is never renewed, unlike Katana's cookie
                // middleware, whose SlidingExpiration is on by default.
                var expires = DateTime.UtcNow.Add(options.ExpireTimeSpan);
                var stream = new MemoryStream();
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write(expires.Ticks);
                    writer.Write(properties.IsPersistent);
                    writer.Write(identity.Claims.Count());
                    foreach (var claim in identity.Claims)
                    {
                        // Only each claim's type and value are stored, so Read rebuilds claims
                        // with the default issuer and value type, where Katana's ticket serializer
                        // keeps both.
                        writer.Write(claim.Type);
                        writer.Write(claim.Value);
                    }
                }
                var value = HttpServerUtility.UrlTokenEncode(MachineKey.Protect(stream.ToArray(), Purpose, options.AuthenticationType));
                var cookie = NewCookie(options.CookieName, value);
                if (properties.IsPersistent) cookie.Expires = expires;
                // The cookie is set as soon as SignIn runs, whereas Katana records a grant and
                // writes the cookie when response headers are sent.
                context.Response.Cookies.Set(cookie);
            }
        }

        public void SignOut(params string[] authenticationTypes)
        {
            foreach (var options in OwinHttpModule.Cookies.Where(o => authenticationTypes.Length == 0 || authenticationTypes.Contains(o.AuthenticationType)))
            {
                var cookie = NewCookie(options.CookieName, string.Empty);
                cookie.Expires = DateTime.UtcNow.AddYears(-1);
                context.Response.Cookies.Set(cookie);
            }
        }

        public Task<AuthenticateResult> AuthenticateAsync(string authenticationType)
        {
            var options = Options(authenticationType);
            return Task.FromResult(options == null ? null : Read(context, options));
        }

        private HttpCookie NewCookie(string name, string value) =>
            new HttpCookie(name, value) { HttpOnly = true, Path = "/", Secure = context.Request.IsSecureConnection };

        // A missing, altered or expired cookie reads as no sign-in.
        internal static AuthenticateResult Read(HttpContext context, CookieAuthenticationOptions options)
        {
            var value = context.Request.Cookies.Get(options.CookieName)?.Value;
            if (string.IsNullOrEmpty(value)) return null;
            try
            {
                using (var reader = new BinaryReader(new MemoryStream(MachineKey.Unprotect(HttpServerUtility.UrlTokenDecode(value), Purpose, options.AuthenticationType))))
                {
                    if (new DateTime(reader.ReadInt64(), DateTimeKind.Utc) < DateTime.UtcNow) return null;
                    var properties = new AuthenticationProperties { IsPersistent = reader.ReadBoolean() };
                    var identity = new ClaimsIdentity(options.AuthenticationType);
                    for (int i = reader.ReadInt32(); i > 0; i--)
                        identity.AddClaim(new Claim(reader.ReadString(), reader.ReadString()));
                    return new AuthenticateResult(identity, properties);
                }
            }
            catch (Exception)
            {
                // Mono's MachineKey throws various exception types (not only CryptographicException) for altered data.
                return null;
            }
        }
    }
}

namespace Microsoft.Owin.Security.Cookies
{
    public class CookieAuthenticationOptions
    {
        private string cookieName;

        public string AuthenticationType { get; set; } = "Cookies";
        public AuthenticationMode AuthenticationMode { get; set; } = AuthenticationMode.Active;
        public TimeSpan ExpireTimeSpan { get; set; } = TimeSpan.FromDays(14);

        public string CookieName
        {
            get => cookieName ?? ".AspNet." + AuthenticationType;
            set => cookieName = value;
        }
    }
}

namespace Owin
{
    public static class CookieAuthenticationExtensions
    {
        public static IAppBuilder UseCookieAuthentication(this IAppBuilder app, CookieAuthenticationOptions options)
        {
            ((AppBuilder)app).Cookies.Add(options);
            return app;
        }
    }
}

namespace Microsoft.Owin.Security.DataProtection
{
    public interface IDataProtector
    {
        byte[] Protect(byte[] userData);
        byte[] Unprotect(byte[] protectedData);
    }

    public interface IDataProtectionProvider
    {
        IDataProtector Create(params string[] purposes);
    }

    /// <summary>MachineKey works under Mono without a machineKey element (keys made per process); web.config's machineKey keeps tokens valid across restarts.</summary>
    public class MachineKeyDataProtectionProvider : IDataProtectionProvider
    {
        public IDataProtector Create(params string[] purposes) => new MachineKeyDataProtector(purposes);

        private class MachineKeyDataProtector : IDataProtector
        {
            private readonly string[] purposes;

            public MachineKeyDataProtector(string[] purposes)
            {
                this.purposes = purposes;
            }

            public byte[] Protect(byte[] userData) => MachineKey.Protect(userData, purposes);
            public byte[] Unprotect(byte[] protectedData) => MachineKey.Unprotect(protectedData, purposes);
        }
    }
}
