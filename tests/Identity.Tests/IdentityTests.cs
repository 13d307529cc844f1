/*
 * Exercises the user manager and sign-in against the shared identity database. Each test makes its
 * own user with a random address, so tests never clash over names in the one database. Sign-in
 * flows run over fake requests, each built from the previous response's cookies, so the password
 * step, the two-factor step and later authentication see the cookies a browser would send.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Host.SystemWeb;
using Owin;
using Xunit;

namespace Identity.Tests
{
    [Collection("identity")]
    public class IdentityTests
    {
        /// <summary>
        /// Meets every rule of the manager's password validator: eight characters, upper and lower
        /// case, a digit and a symbol.
        /// </summary>
        private const string Password = "Secret#123";
        private readonly IdentityDb db;

        public IdentityTests(IdentityDb db)
        {
            this.db = db;
        }

        private PortalUser NewUser(PortalUserManager manager, bool confirmed = true, bool twoFactor = false)
        {
            var email = Guid.NewGuid().ToString("N").Substring(0, 10) + "@example.com";
            var user = new PortalUser { UserName = email, Email = email, FirstName = "Ann", IsActive = true, EmailConfirmed = confirmed, TwoFactorEnabled = twoFactor };
            // Creation runs the user and password validators; a failure stops the test here.
            Assert.True(manager.Create(user, Password).Succeeded);
            return user;
        }

        private static ApplicationSignIn SignIn(PortalUserManager manager, HttpContext context) => new ApplicationSignIn(manager, context);

        public class ApplicationSignIn : SignInManager<PortalUser, string>
        {
            /// <summary>
            /// The sign-in manager writes its cookies through this request's OWIN authentication
            /// manager, so they end up in that request's response.
            /// </summary>
            public ApplicationSignIn(PortalUserManager manager, HttpContext context) : base(manager, context.GetOwinContext().Authentication)
            {
            }
        }

        [Fact]
        public void CreatedUserKeepsItsColumnsAndOnlyTheRightPasswordChecks()
        {
            var manager = db.Manager();
            var user = NewUser(manager);
            var found = manager.FindByName(user.UserName);
            Assert.Equal(user.Id, found.Id);
            Assert.Equal("Ann", found.FirstName);
            Assert.True(found.IsActive && found.LockoutEnabled);
            // LastLogin is never set, so it comes back as DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, found.LastLogin);
            Assert.True(manager.CheckPassword(found, Password));
            // A password differing only in its last digit must fail the check.
            Assert.False(manager.CheckPassword(found, "Secret#124"));
        }

        [Fact]
        public void WeakPasswordAndTakenEmailAreRefused()
        {
            var manager = db.Manager();
            var weak = manager.Create(new PortalUser { UserName = "weak@example.com", Email = "weak@example.com" }, "short");
            Assert.False(weak.Succeeded);
            // "short" breaks several rules, yet the test expects a single error entry that
            // contains the length rule.
            Assert.Contains("at least 8 characters", weak.Errors.Single());
            var user = NewUser(manager);
            var taken = manager.Create(new PortalUser { UserName = user.UserName, Email = user.Email }, Password);
            Assert.False(taken.Succeeded);
            // The refused create left no row behind.
            Assert.Null(manager.FindByName("weak@example.com"));
        }

        [Fact]
        public void EmailConfirmationTokenConfirmsOnlyForItsPurpose()
        {
            var manager = db.Manager();
            var user = NewUser(manager, confirmed: false);
            // A reset token fails as a confirmation token because its purpose differs.
            Assert.False(manager.ConfirmEmail(user.Id, manager.GeneratePasswordResetToken(user.Id)).Succeeded);
            Assert.True(manager.ConfirmEmail(user.Id, manager.GenerateEmailConfirmationToken(user.Id)).Succeeded);
            Assert.True(manager.IsEmailConfirmed(user.Id));
        }

        [Fact]
        public void PasswordResetTokenSetsTheNewPasswordOnce()
        {
            var manager = db.Manager();
            var user = NewUser(manager);
            var token = manager.GeneratePasswordResetToken(user.Id);
            Assert.True(manager.ResetPassword(user.Id, token, "Other#4567").Succeeded);
            Assert.True(manager.CheckPassword(manager.FindById(user.Id), "Other#4567"));
            // The new password changed the security stamp, so the mailed token is spent.
            Assert.Equal("Invalid token.", manager.ResetPassword(user.Id, token, "Third#8901").Errors.Single());
        }

        [Fact]
        public void SignInCookieSetsTheUserThroughTheModule()
        {
            var manager = db.Manager();
            var user = NewUser(manager);
            var login = IdentityDb.Request();
            Assert.Equal(SignInStatus.Success, SignIn(manager, login).PasswordSignIn(user.UserName, Password, false, false));

            var next = IdentityDb.Request(login);
            // The next request carries the application cookie; after Authenticate its User must
            // hold the signed-in id and name.
            OwinHttpModule.Authenticate(next);
            Assert.Equal(user.Id, next.User.Identity.GetUserId());
            Assert.Equal(user.UserName, next.User.Identity.GetUserName());

            var forged = IdentityDb.Request(login);
            var cookie = forged.Request.Cookies[".AspNet.ApplicationCookie"];
            // Replaces the character at index 20 with 'B' when it is 'A' and with 'A' otherwise,
            // so the cookie always changes in exactly one place; the value needs at least 21
            // characters.
            cookie.Value = cookie.Value.Substring(0, 20) + (cookie.Value[20] == 'A' ? 'B' : 'A') + cookie.Value.Substring(21);
            OwinHttpModule.Authenticate(forged);
            // A cookie that fails validation yields no named identity.
            Assert.True(string.IsNullOrEmpty(forged.User.Identity.Name));
        }

        [Fact]
        public void TwoFactorSignInNeedsTheMailedCode()
        {
            var manager = db.Manager();
            var user = NewUser(manager, twoFactor: true);
            var login = IdentityDb.Request();
            Assert.Equal(SignInStatus.RequiresVerification, SignIn(manager, login).PasswordSignIn(user.UserName, Password, false, false));
            // Because verification is still needed, the password step sets no application cookie
            // value; only the two-factor cookie is carried on.
            Assert.True(string.IsNullOrEmpty(login.Response.Cookies.Get(".AspNet.ApplicationCookie").Value));

            var page = IdentityDb.Request(login);
            var signIn = SignIn(manager, page);
            // The verified user id comes from the two-factor cookie copied from the login
            // response.
            Assert.Equal(user.Id, signIn.GetVerifiedUserId<PortalUser>());
            Assert.True(signIn.SendTwoFactorCode("Email Code"));
            // Single holds because this manager was made for this test and its mail list started
            // empty.
            var mail = manager.Mails.Single();
            Assert.Equal(user.Email, mail.Destination);
            // The mailed body is "Your code: " followed by the six-digit code, which this pattern
            // picks out.
            var code = Regex.Match(mail.Body, @"\d{6}").Value;
            // Any code other than the real one must fail; "000001" is used only when the real code
            // is "000000".
            Assert.Equal(SignInStatus.Failure, signIn.TwoFactorSignIn("Email Code", code == "000000" ? "000001" : "000000", false, false));
            Assert.Equal(SignInStatus.Success, signIn.TwoFactorSignIn("Email Code", code, false, false));
            Assert.False(string.IsNullOrEmpty(page.Response.Cookies.Get(".AspNet.ApplicationCookie").Value));
        }

        [Fact]
        public void WrongTwoFactorCodesLockTheAccount()
        {
            var manager = db.Manager();
            var user = NewUser(manager, twoFactor: true);
            var login = IdentityDb.Request();
            SignIn(manager, login).PasswordSignIn(user.UserName, Password, false, false);
            var signIn = SignIn(manager, IdentityDb.Request(login));
            // Adding 500000 modulo 1000000 never returns the same number, e.g. 123456 becomes
            // 623456 and 876543 becomes 376543; D6 then pads a result like 12345 to "012345".
            var wrong = (int.Parse(manager.GenerateTwoFactorToken(user.Id, "Email Code")) + 500000) % 1000000;
            // Five wrong codes reach MaxFailedAccessAttemptsBeforeLockout.
            for (int i = 0; i < 5; i++)
                signIn.TwoFactorSignIn("Email Code", wrong.ToString("D6"), false, false);
            Assert.True(manager.IsLockedOut(user.Id));
            // Even the right password on a fresh request now reports LockedOut.
            Assert.Equal(SignInStatus.LockedOut, SignIn(manager, IdentityDb.Request()).PasswordSignIn(user.UserName, Password, false, false));
        }

        [Fact]
        public void ManagePageCountsExternalLogins()
        {
            var manager = db.Manager();
            var user = NewUser(manager);
            // Writes the login row straight into the table, since no external provider runs in the
            // test.
            db.Exec("INSERT INTO AspNetUserLogins (LoginProvider, ProviderKey, UserId) VALUES ('Google', 'k1', '" + user.Id + "')");
            Assert.Equal("Google", manager.GetLogins(user.Id).Single().LoginProvider);
        }

        /// <summary>
        /// Records whether it was disposed, to show when the per-request object ends.
        /// </summary>
        public class Counted : IDisposable
        {
            public bool Disposed;
            public void Dispose() => Disposed = true;
        }

        [Fact]
        public void RequestObjectsAreMadeOnceAndDisposedAtEndRequest()
        {
            // Registers a factory on the shared app that makes one Counted per OWIN context.
            OwinHttpModule.App.CreatePerOwinContext(() => new Counted());
            var context = IdentityDb.Request();
            var owin = context.GetOwinContext();
            var counted = owin.Get<Counted>();
            // Both lookups return the object stored for this context, so they must be the same
            // instance.
            Assert.Same(counted, owin.GetUserManager<Counted>());
            OwinHttpModule.End(context);
            Assert.True(counted.Disposed);
            // After the request has ended, asking the context again yields a new instance.
            Assert.NotSame(counted, context.GetOwinContext().Get<Counted>());
        }
    }
}
