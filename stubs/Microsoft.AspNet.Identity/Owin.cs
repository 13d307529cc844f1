// Stand-in for Microsoft.AspNet.Identity.Owin (not served): SignInManager with its results, the data-protection token provider,
// per-request instances made by the factories registered with CreatePerOwinContext, and the short two-factor sign-in cookie.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;
using Microsoft.Owin.Security.DataProtection;

namespace Microsoft.AspNet.Identity.Owin
{
    public enum SignInStatus { Success, LockedOut, RequiresVerification, Failure }

    public class IdentityFactoryOptions<T>
    {
        public IDataProtectionProvider DataProtectionProvider { get; set; }
    }

    public class SignInManager<TUser, TKey> where TUser : class, IUser<TKey> where TKey : IEquatable<TKey>
    {
        public SignInManager(UserManager<TUser, TKey> userManager, IAuthenticationManager authenticationManager)
        {
            UserManager = userManager;
            AuthenticationManager = authenticationManager;
        }

        public UserManager<TUser, TKey> UserManager { get; set; }
        public IAuthenticationManager AuthenticationManager { get; set; }
        public string AuthenticationType { get; set; } = DefaultAuthenticationTypes.ApplicationCookie;

        public virtual Task<ClaimsIdentity> CreateUserIdentityAsync(TUser user) => Task.FromResult(UserManager.CreateIdentity(user, AuthenticationType));

        /// <summary>Writes the sign-in cookie and drops the two-factor one (no remember-browser cookie: the portal always passes false).</summary>
        public void SignIn(TUser user, bool isPersistent, bool rememberBrowser)
        {
            var identity = CreateUserIdentityAsync(user).GetAwaiter().GetResult();
            // Only the two-factor cookie is dropped here; Identity 2 also signs out the external
            // cookie before it signs in.
            AuthenticationManager.SignOut(DefaultAuthenticationTypes.TwoFactorCookie);
            AuthenticationManager.SignIn(new AuthenticationProperties { IsPersistent = isPersistent }, identity);
        }

        internal string VerifiedUserId() =>
            AuthenticationManager.AuthenticateAsync(DefaultAuthenticationTypes.TwoFactorCookie).GetAwaiter().GetResult()?.Identity.GetUserId();

        private TKey ToKey(string id) => (TKey)Convert.ChangeType(id, typeof(TKey));

        public bool SendTwoFactorCode(string provider)
        {
            var id = VerifiedUserId();
            if (id == null) return false;
            var token = UserManager.GenerateTwoFactorToken(ToKey(id), provider);
            UserManager.NotifyTwoFactorToken(ToKey(id), provider, token);
            return true;
        }

        /// <summary>A wrong code counts a failed attempt, so repeated wrong codes lock the account.</summary>
        public SignInStatus TwoFactorSignIn(string provider, string code, bool isPersistent, bool rememberBrowser)
        {
            var id = VerifiedUserId();
            var user = id == null ? null : UserManager.FindById(ToKey(id));
            if (user == null) return SignInStatus.Failure;
            if (UserManager.IsLockedOut(user.Id)) return SignInStatus.LockedOut;
            if (!UserManager.VerifyTwoFactorToken(user.Id, provider, code))
            {
                UserManager.AccessFailed(user.Id);
                return SignInStatus.Failure;
            }
            UserManager.ResetAccessFailedCount(user.Id);
            SignIn(user, isPersistent, rememberBrowser);
            return SignInStatus.Success;
        }

        /// <summary>With two-factor on and a provider that can reach the user, only the short two-factor cookie (the user id) is written.</summary>
        public SignInStatus PasswordSignIn(string userName, string password, bool isPersistent, bool shouldLockout)
        {
            var user = UserManager.FindByName(userName);
            if (user == null) return SignInStatus.Failure;
            if (UserManager.IsLockedOut(user.Id)) return SignInStatus.LockedOut;
            if (UserManager.CheckPassword(user, password))
            {
                UserManager.ResetAccessFailedCount(user.Id);
                if (user.TwoFactorEnabled && UserManager.GetValidTwoFactorProviders(user.Id).Count > 0)
                {
                    var identity = new ClaimsIdentity(DefaultAuthenticationTypes.TwoFactorCookie);
                    identity.AddClaim(new Claim(ClaimTypes.NameIdentifier, user.Id.ToString()));
                    AuthenticationManager.SignIn(identity);
                    return SignInStatus.RequiresVerification;
                }
                SignIn(user, isPersistent, false);
                return SignInStatus.Success;
            }
            if (shouldLockout)
            {
                UserManager.AccessFailed(user.Id);
                if (UserManager.IsLockedOut(user.Id)) return SignInStatus.LockedOut;
            }
            return SignInStatus.Failure;
        }
    }

    public static class SignInManagerExtensions
    {
        /// <summary>The user id held by the two-factor cookie, or null (one type argument, as the portal calls it).</summary>
        public static string GetVerifiedUserId<TUser>(this SignInManager<TUser, string> manager) where TUser : class, IUser<string> => manager.VerifiedUserId();
    }

    /// <summary>Tokens of one day over user id, purpose, security stamp and creation time, protected by the data protector.</summary>
    public class DataProtectorTokenProvider<TUser> : IUserTokenProvider<TUser, string> where TUser : class, IUser<string>
    {
        public DataProtectorTokenProvider(IDataProtector protector)
        {
            Protector = protector;
        }

        public IDataProtector Protector { get; }
        public TimeSpan TokenLifespan { get; set; } = TimeSpan.FromDays(1);

        public string Generate(string purpose, UserManager<TUser, string> manager, TUser user)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(DateTime.UtcNow.Ticks);
                writer.Write(user.Id);
                writer.Write(purpose ?? string.Empty);
                writer.Write(user.SecurityStamp ?? string.Empty);
            }
            return Convert.ToBase64String(Protector.Protect(stream.ToArray()));
        }

        public bool Validate(string purpose, string token, UserManager<TUser, string> manager, TUser user)
        {
            try
            {
                using (var reader = new BinaryReader(new MemoryStream(Protector.Unprotect(Convert.FromBase64String(token)))))
                {
                    return new DateTime(reader.ReadInt64(), DateTimeKind.Utc).Add(TokenLifespan) >= DateTime.UtcNow
                        && reader.ReadString() == user.Id
                        && reader.ReadString() == (purpose ?? string.Empty)
                        && reader.ReadString() == (user.SecurityStamp ?? string.Empty);
                }
            }
            catch (Exception)
            {
                // Altered or foreign tokens (Mono's MachineKey throws various exception types for them).
                return false;
            }
        }

        public void Notify(string token, UserManager<TUser, string> manager, TUser user)
        {
        }

        public bool IsValidProviderForUser(UserManager<TUser, string> manager, TUser user) => true;
    }

    /// <summary>Get&lt;T&gt;() and GetUserManager&lt;T&gt;() give the request's instance, made on first use by the registered factory.</summary>
    public static class OwinContextExtensions
    {
        /// <summary>
        /// Here the instance is made on the first Get in a request and is never disposed. Identity
        /// 2's CreatePerOwinContext middleware makes it when the request starts and disposes it
        /// when the request ends.
        /// </summary>
        public static T Get<T>(this IOwinContext context) where T : class
        {
            var key = global::Owin.AppBuilderExtensions.Key(typeof(T));
            var value = context.Get<T>(key);
            if (value == null && global::Owin.AppBuilderExtensions.Factories.TryGetValue(typeof(T), out var create))
                context.Set(key, value = (T)create(context));
            return value;
        }

        public static T GetUserManager<T>(this IOwinContext context) where T : class => context.Get<T>();
    }
}

namespace Owin
{
    /// <summary>The application's registrations, called once from Application_Start on OwinHttpModule.App.</summary>
    public static class AppBuilderExtensions
    {
        /// <summary>
        /// Registrations are kept process-wide in this static map rather than as middleware in the
        /// pipeline of the IAppBuilder passed in. A later registration for the same type therefore
        /// replaces the earlier one for every app.
        /// </summary>
        internal static readonly ConcurrentDictionary<Type, Func<IOwinContext, object>> Factories = new ConcurrentDictionary<Type, Func<IOwinContext, object>>();

        internal static string Key(Type type) => "AspNet.Identity.Owin:" + type.AssemblyQualifiedName;

        public static IAppBuilder CreatePerOwinContext<T>(this IAppBuilder app, Func<T> createCallback) where T : class =>
            app.CreatePerOwinContext<T>((options, context) => createCallback());

        public static IAppBuilder CreatePerOwinContext<T>(this IAppBuilder app, Func<IdentityFactoryOptions<T>, IOwinContext, T> createCallback) where T : class
        {
            var options = new IdentityFactoryOptions<T> { DataProtectionProvider = new MachineKeyDataProtectionProvider() };
            Factories[typeof(T)] = context => createCallback(options, context);
            return app;
        }

        public static IAppBuilder UseTwoFactorSignInCookie(this IAppBuilder app, string authenticationType, TimeSpan expires) =>
            app.UseCookieAuthentication(new CookieAuthenticationOptions
            {
                AuthenticationType = authenticationType,
                AuthenticationMode = AuthenticationMode.Passive,
                ExpireTimeSpan = expires
            });
    }
}
