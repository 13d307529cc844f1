/*
 * Drives the portal's account pages over HTTP through the shared PortalApp fixture. It covers
 * registering, confirming through the link in a captured mail, signing in, resending the
 * confirmation, resetting a password, refused input, gated-page redirects and two-factor sign-in.
 * Form posts name the button first, then field name and value pairs, and mails are looked up by
 * recipient and a start time taken just before the action. A fresh random address per test keeps
 * tests that share the fixture and database apart. Because the portal reports itself not licensed
 * or not enabled, a successful sign-in ends back on Login.aspx with that message, and the tests
 * treat that as success.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace Portal.Tests
{
    /// <summary>
    /// Membership in the "portal" collection keeps these tests from running in parallel with the
    /// other portal classes; the fixture arrives through the constructor.
    /// </summary>
    [Collection("portal")]
    public class AccountTests
    {
        private const string Password = "Secret#2026a";
        private readonly PortalApp app;

        public AccountTests(PortalApp app)
        {
            this.app = app;
        }

        /// <summary>
        /// confirm defaults to the password, so only the mismatch case passes one; firstName can be
        /// emptied to trip the required-field check.
        /// </summary>
        private HttpResponseMessage Register(HttpClient client, string email, string password, string confirm = null, string firstName = "Jane") =>
            PortalApp.Post(client, "Login.aspx", "btnRegister", "firstNameTextBox", firstName, "lastNameTextBox", "Doe", "companyNameTextBox", "Doe Ltd",
                "eMailTextBox", email, "passwordTextBox", password, "confirmPasswordTextBox", confirm ?? password);

        private HttpResponseMessage SignIn(HttpClient client, string email, string password) =>
            PortalApp.Post(client, "Login.aspx", "btnLogin", "txtEmail", email, "txtPassword", password);

        /// <summary>Registers and confirms through the mailed link; returns the confirmation page.</summary>
        private string RegisterAndConfirm(HttpClient client, string email)
        {
            // One second of slack before the post keeps a mail stamped in the same second from
            // being filtered out by app.Mail.
            DateTime start = DateTime.UtcNow.AddSeconds(-1);
            Assert.Contains("Your account was created.", PortalApp.Text(Register(client, email, Password)));
            string mail = app.Mail(email, start);
            Assert.Contains("Subject: Confirm your customer portal account", mail);
            // The mailed link is followed with the same client, so its cookies go along; callers
            // check the returned page text.
            return client.GetStringAsync(PortalApp.Link(mail)).Result;
        }

        [Fact]
        public void RegisterConfirmAndSignInEndsAtTheLicenceRefusal()
        {
            // Eight hex characters of a new GUID make the address unique, since users stay in the
            // database between tests and runs.
            string email = "jane." + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            using (HttpClient client = app.NewClient())
            {
                Assert.Contains("your e-mail address is confirmed", RegisterAndConfirm(client, email));
                // The stored flag is read to prove the link confirmed the account rather than only
                // showing a message.
                Assert.Equal(1, Convert.ToInt32(app.Scalar("SELECT EmailConfirmed FROM AspNetUsers WHERE UserName = @p0", email)));
                HttpResponseMessage res = SignIn(client, email, Password);
                // After automatic redirects, RequestMessage holds the final request, so its path
                // shows where the sign-in ended.
                Assert.EndsWith("/Login.aspx", res.RequestMessage.RequestUri.AbsolutePath);
                Assert.Contains("The customer portal is not licensed or not enabled.", PortalApp.Text(res));
                // the master page sends the signed-in user back to Login as well
                Assert.EndsWith("/Login.aspx", client.GetAsync("About.aspx").Result.RequestMessage.RequestUri.AbsolutePath);
            }
        }

        [Fact]
        public void UnconfirmedUserIsToldToConfirmAndCanHaveTheLinkSentAgain()
        {
            string email = "joe." + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            using (HttpClient client = app.NewClient())
            {
                Register(client, email, Password);
                // Taken after registering, so the link checked should come from the resend rather
                // than from the registration mail.
                DateTime start = DateTime.UtcNow.AddSeconds(-1);
                string html = PortalApp.Text(PortalApp.Post(client, "Login.aspx", "btnAccountConfirm", "txtAccountConfirm", email));
                Assert.Contains("A new confirmation link was sent to you.", html);
                string link = PortalApp.Link(app.Mail(email, start));
                Assert.Contains("/AccountConfirm?code=", link);
                Assert.Contains("your e-mail address is confirmed", client.GetStringAsync(link).Result);
            }
        }

        [Fact]
        public void ForgotPasswordMailsALinkThatSetsANewPassword()
        {
            string email = "ann." + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            using (HttpClient client = app.NewClient())
            {
                // The account is confirmed first, because the forgot-password form answers only
                // for confirmed accounts, as the unknown-address test's message shows.
                RegisterAndConfirm(client, email);
                DateTime start = DateTime.UtcNow.AddSeconds(-1);
                Assert.Contains("A link to reset your password was sent to you.",
                    PortalApp.Text(PortalApp.Post(client, "Login.aspx", "btnForgotPwd", "txtForgotEmail", email)));
                string link = PortalApp.Link(app.Mail(email, start));
                Assert.Contains("/ResetPassword?code=", link);
                // Mismatched new passwords give a generic error and leave the link usable for the
                // next post.
                Assert.Contains("An error occurred.", PortalApp.Text(PortalApp.Post(client, link, "btnSave", "passwordTextBox", "Changed#2026b", "confirmPasswordTextBox", "Changed#2026c")));
                HttpResponseMessage res = PortalApp.Post(client, link, "btnSave", "passwordTextBox", "Changed#2026b", "confirmPasswordTextBox", "Changed#2026b");
                Assert.Contains("Your password has been reset.", PortalApp.Text(res));
                // After the reset, the new password reaches the licence refusal and the old one is
                // rejected as an invalid login.
                Assert.Contains("not licensed", PortalApp.Text(SignIn(client, email, "Changed#2026b")));
                Assert.Contains("Invalid login attempt.", PortalApp.Text(SignIn(client, email, Password)));
            }
        }

        [Fact]
        public void ForgotPasswordForAnUnknownAddressSendsNothing()
        {
            using (HttpClient client = app.NewClient())
            {
                // No mail lookup follows; the page states that no confirmed account has this
                // address.
                Assert.Contains("No confirmed account exists for this e-mail address.",
                    PortalApp.Text(PortalApp.Post(client, "Login.aspx", "btnForgotPwd", "txtForgotEmail", "nobody@example.com")));
            }
        }

        [Fact]
        public void EmptyEmailAndWeakPasswordAreRefused()
        {
            using (HttpClient client = app.NewClient())
            {
                // empty required fields stop the button (the library checks them in the browser) and show "Required"
                Assert.Contains("Required", PortalApp.Text(Register(client, "", Password)));
                // A three-character password gets past the page and is refused with the length
                // rule appended to the page's own prefix.
                string weak = PortalApp.Text(Register(client, "weak." + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com", "abc"));
                Assert.Matches("The account could not be created. Passwords must be at least 8 characters", weak);
                string other = "other." + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
                // A confirmation that differs from the password also stops creation.
                Assert.Contains("The account could not be created.", PortalApp.Text(Register(client, other, Password, "Other#2026a")));
                Assert.Contains("Required", PortalApp.Text(Register(client, other, Password, firstName: "")));
                // Neither refused attempt for this address may have left a user row behind.
                Assert.Null(app.Scalar("SELECT Id FROM AspNetUsers WHERE UserName = @p0", other));
            }
        }

        [Fact]
        public void GatedPagesOnlyRedirectASignedInUserToLogin()
        {
            string email = "gate." + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            // Both clients share one cookie container: the redirecting one signs in, and the other
            // then sees each page's own 302 with the same session.
            var cookies = new CookieContainer();
            using (HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = cookies }) { BaseAddress = new Uri(app.BaseUrl) })
            using (HttpClient noRedirect = new HttpClient(new HttpClientHandler { CookieContainer = cookies, AllowAutoRedirect = false }) { BaseAddress = new Uri(app.BaseUrl) })
            {
                RegisterAndConfirm(client, email);
                SignIn(client, email, Password);
                // the first requests of these pages since the start, where the redirect's abort used to be swallowed
                foreach (string page in new[] { "Manage.aspx", "UserProfile.aspx", "ManagePassword.aspx", "AddSerialNumber.aspx", "EditKey.aspx", "ActivateLicense.aspx",
                    "ManageKeys.aspx", "ManageLinkedEmails.aspx", "LinkEmailAddress.aspx", "DownloadLinks.aspx", "Default.aspx", "Account/AddPhoneNumber.aspx" })
                {
                    HttpResponseMessage res = noRedirect.GetAsync(page).Result;
                    // Found is status 302; the Location header may be relative, so it is resolved
                    // against the base URL before its path is compared.
                    Assert.Equal(HttpStatusCode.Found, res.StatusCode);
                    Assert.Equal("/Login.aspx", new Uri(new Uri(app.BaseUrl), res.Headers.Location).AbsolutePath);
                    // The redirect must end the response before the page renders its form.
                    Assert.DoesNotContain("<form", PortalApp.Text(res));
                }
            }
        }

        [Fact]
        public void TwoFactorUserGetsTheMailedCodeAndTheLicenceGateSendsBackToLogin()
        {
            string email = "tfa." + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            using (HttpClient client = app.NewClient())
            {
                RegisterAndConfirm(client, email);
                // Two-factor is switched on directly in the database after confirmation, bypassing
                // the Manage page.
                app.Scalar("UPDATE AspNetUsers SET TwoFactorEnabled = 1 WHERE UserName = @p0", email);
                DateTime start = DateTime.UtcNow.AddSeconds(-1);
                HttpResponseMessage res = SignIn(client, email, Password);
                // TwoFactorAuthenticationSignIn's own code sent the code; its master page's licence gate then redirected
                Assert.EndsWith("/Login.aspx", res.RequestMessage.RequestUri.AbsolutePath);
                // The mailed code must be exactly six digits after the fixed prefix.
                Assert.Matches(new Regex("Your security code is : [0-9]{6}"), app.Mail(email, start));
            }
        }
    }
}
