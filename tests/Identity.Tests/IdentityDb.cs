/*
 * Builds the fixture the identity tests share: a user type and EF context over the AspNetUsers
 * table, a user manager set up with validators, lockout and token providers, and a database whose
 * two tables are cut out of the schema script. A static constructor adds the cookie middlewares
 * once to the shared app. Request fakes successive HTTP requests by copying the cookies one
 * response set into the next request, which is how tests carry a sign-in forward.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Host.SystemWeb;
using Microsoft.Owin.Security.Cookies;
using Microsoft.Owin.Security.DataProtection;
using Owin;
using SelvaLix.Tests;
using Xunit;

namespace Identity.Tests
{
    /// <summary>The portal's user: Identity columns plus profile columns of AspNetUsers, and one property that is no column.</summary>
    public class PortalUser : IdentityUser
    {
        public string FirstName { get; set; }
        public DateTime LastLogin { get; set; }
        public bool IsActive { get; set; }
        public string NotAColumn { get; set; }
    }

    public class PortalContext : IdentityDbContext<PortalUser>
    {
        public PortalContext(string connectionString) : base(connectionString)
        {
        }
    }

    public class PortalUserManager : UserManager<PortalUser>
    {
        /// <summary>
        /// Every mail the manager sends is kept here instead of going out; each manager has its own
        /// list, so a test sees only its own mails.
        /// </summary>
        public List<IdentityMessage> Mails { get; } = new List<IdentityMessage>();

        private class MailBox : IIdentityMessageService
        {
            private readonly List<IdentityMessage> mails;
            public MailBox(List<IdentityMessage> mails) { this.mails = mails; }
            public Task SendAsync(IdentityMessage message) { mails.Add(message); return Task.FromResult(0); }
        }

        // Set up as BririFen's ApplicationUserManager.Create does.
        public PortalUserManager(string connectionString) : base(new UserStore<PortalUser>(new PortalContext(connectionString)))
        {
            // Lets email addresses serve as user names, and the unique-email rule is what refuses
            // a second account with a taken address.
            UserValidator = new UserValidator<PortalUser>(this) { AllowOnlyAlphanumericUserNames = false, RequireUniqueEmail = true };
            PasswordValidator = new PasswordValidator { RequiredLength = 8, RequireNonLetterOrDigit = true, RequireDigit = true, RequireLowercase = true, RequireUppercase = true };
            RegisterTwoFactorProvider("Email Code", new EmailTokenProvider<PortalUser> { Subject = "Code", BodyFormat = "Your code: {0}" });
            // New users start with lockout enabled, and five failed attempts lock them for five
            // minutes.
            UserLockoutEnabledByDefault = true;
            DefaultAccountLockoutTimeSpan = TimeSpan.FromMinutes(5);
            MaxFailedAccessAttemptsBeforeLockout = 5;
            EmailService = new MailBox(Mails);
            // Reset and confirmation tokens are protected with their purpose, so a token made for
            // one purpose does not validate for another.
            UserTokenProvider = new DataProtectorTokenProvider<PortalUser>(new MachineKeyDataProtectionProvider().Create("ASP.NET Identity"));
        }
    }

    /// <summary>A database of its own holding AspNetUsers and AspNetUserLogins as db/AS3.sql creates them; the cookies registered as the portal's start does.</summary>
    public sealed class IdentityDb : OwnDatabase
    {
        /// <summary>
        /// A static constructor runs once per type, so the middlewares are added to the shared app
        /// a single time however many instances exist.
        /// </summary>
        static IdentityDb()
        {
            OwinHttpModule.App.UseCookieAuthentication(new CookieAuthenticationOptions { AuthenticationType = DefaultAuthenticationTypes.ApplicationCookie });
            // The two-factor cookie keeps the password-checked user for five minutes, until the
            // code is entered.
            OwinHttpModule.App.UseTwoFactorSignInCookie(DefaultAuthenticationTypes.TwoFactorCookie, TimeSpan.FromMinutes(5));
        }

        public IdentityDb() : base("idtest_")
        {
            var schema = File.ReadAllText(SchemaFile());
            foreach (var table in new[] { "AspNetUsers", "AspNetUserLogins" })
            {
                // Lazily matches from the table's CREATE TABLE to the first closing ")
                // ENGINE=...;", with Singleline letting the match span lines; the table name goes
                // into the pattern unescaped.
                var ddl = Regex.Match(schema, @"CREATE TABLE " + table + @" \(.*?\) ENGINE=[^;]*;", RegexOptions.Singleline).Value;
                Exec(ddl);
            }
        }

        public PortalUserManager Manager() => new PortalUserManager(ConnStr);

        /// <summary>A request carrying the cookies a previous response set.</summary>
        public static HttpContext Request(HttpContext previous = null)
        {
            // A request to /Login whose response writes into a StringWriter is enough for an OWIN
            // context without a server.
            var context = new HttpContext(new HttpRequest("", "http://localhost/Login", ""), new HttpResponse(new StringWriter()));
            if (previous != null)
                foreach (string key in previous.Response.Cookies)
                {
                    var cookie = previous.Response.Cookies[key];
                    // Cookies without a value are left out, so only cookies that carry one reach
                    // the next request.
                    if (!string.IsNullOrEmpty(cookie.Value)) context.Request.Cookies.Add(new HttpCookie(cookie.Name, cookie.Value));
                }
            return context;
        }
    }

    /// <summary>
    /// xUnit creates one IdentityDb for every test class in the "identity" collection and disposes
    /// it after the last one.
    /// </summary>
    [CollectionDefinition("identity")]
    public class IdentityCollection : ICollectionFixture<IdentityDb>
    {
    }
}
