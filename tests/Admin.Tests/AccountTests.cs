/*
 * Drives the admin web app over HTTP through the shared "acct" fixture: logs in, posts WebForms
 * forms, reads labels from the returned HTML, and checks or changes the database and the mail sink
 * directly. Several tests change the admin user's password, e-mail and second factor, or the
 * company's expiry and two-factor settings. They restore these in finally blocks, so the next test
 * in the collection can log in with AdminApp.AdminPassword and land on Start.aspx.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using OtpNet;
using Xunit;

namespace Admin.Tests
{
    [Collection("acct")]
    public class AccountTests
    {
        /// <summary>
        /// WebForms uses this prefix in the posted names of the server controls inside the master
        /// page's MainContent placeholder. Login.aspx fields below are posted without it.
        /// </summary>
        private const string P = "ctl00$MainContent$";
        private readonly AcctApp acct;

        public AccountTests(AcctApp acct)
        {
            this.acct = acct;
        }

        /// <summary>
        /// Sets the admin password back to its SHA1 form hash, clears the must-change flag, stamps
        /// the update date as now, and removes the TOTP secret and recovery codes. It also turns
        /// off two-factor and password expiry company-wide. Without this, a later login would be
        /// sent to ChangePassword.aspx or TwoFactorAuth.aspx instead of Start.aspx.
        /// </summary>
        private void ResetAdmin()
        {
            acct.App.Exec("UPDATE tblUser SET Password = @p0, ChangePassword = 0, PasswordUpdatedDate = NOW(), SecretAccessKey = NULL, RecoveryCodes = NULL WHERE Username = 'admin'",
                System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(AdminApp.AdminPassword, "sha1"));
            acct.App.Exec("UPDATE tblCompanyInformation SET TwoFactorAuth = 0, PasswordExpiryPeriod = 0");
        }

        /// <summary>
        /// Abcdefgh1 has upper and lower case letters, a digit and nine characters, so the only
        /// rule it breaks is the special-symbol rule, and only that error is expected.
        /// </summary>
        [Fact]
        public void PasswordThatBreaksThePolicyIsRefused()
        {
            using (HttpClient client = acct.App.NewClient())
            {
                AdminApp.Login(client, "admin", AdminApp.AdminPassword);
                string html = client.GetStringAsync("ChangePassword.aspx?idUser=1").Result;
                html = AcctApp.Post(client, "ChangePassword.aspx?idUser=1", html, "save",
                    P + "tbOldPassword", AdminApp.AdminPassword, P + "tbNewPassword", "Abcdefgh1", P + "tbRepetition", "Abcdefgh1");
                Assert.Equal("The password must contain at least one special symbol!", AcctApp.Span(html, "lblError"));
            }
        }

        [Fact]
        public void ExpiredPasswordLeadsFromLoginToChangePasswordAndTheNewOneLogsIn()
        {
            // An update date in 2020 with a 30-day period is past expiry whenever the test runs.
            acct.App.Exec("UPDATE tblUser SET PasswordUpdatedDate = '2020-01-01' WHERE Username = 'admin'");
            acct.App.Exec("UPDATE tblCompanyInformation SET PasswordExpiryPeriod = 30");
            try
            {
                using (HttpClient client = acct.App.NewClient())
                {
                    HttpResponseMessage res = AdminApp.Login(client, "admin", AdminApp.AdminPassword);
                    // The request message of the response carries the URL reached after redirects.
                    // The leading slash is trimmed so the URL can be posted back as a relative
                    // path, as the other calls are.
                    string url = res.RequestMessage.RequestUri.PathAndQuery.TrimStart('/');
                    Assert.Equal("ChangePassword.aspx?idUser=1&pwd=expired", url);
                    string html = res.Content.ReadAsStringAsync().Result;
                    Assert.Equal("Your password has expired. Please choose a new one.", AcctApp.Span(html, "lblInfo"));
                    // until it is changed, the tabs, the sidebar and the menu offer no links
                    Assert.DoesNotContain("href=\"../", html);
                    Assert.Contains("links = false", html);
                    AcctApp.Post(client, url, html, "save",
                        P + "tbOldPassword", AdminApp.AdminPassword, P + "tbNewPassword", "New#Pass2027", P + "tbRepetition", "New#Pass2027");
                }
                // A fresh client has no cookies left from the change page, so this login really
                // checks the new password. Reaching Start.aspx shows it is no longer treated as
                // expired.
                using (HttpClient client = acct.App.NewClient())
                {
                    Assert.EndsWith("/Start.aspx", AdminApp.Login(client, "admin", "New#Pass2027").RequestMessage.RequestUri.AbsolutePath);
                }
            }
            finally
            {
                ResetAdmin();
            }
        }

        [Fact]
        public void TwoFactorSetupRefusesAWrongPinTakesTheRightOneAndMailsTheRecoveryCodes()
        {
            // ResetAdmin left the admin with no SecretAccessKey, so with two-factor on, login goes
            // to the setup page with a QR image and a manual key.
            acct.App.Exec("UPDATE tblCompanyInformation SET TwoFactorAuth = 1");
            try
            {
                string[] codes;
                string secret;
                using (HttpClient client = acct.App.NewClient())
                {
                    HttpResponseMessage res = AdminApp.Login(client, "admin", AdminApp.AdminPassword);
                    Assert.EndsWith("/TwoFactorAuth.aspx", res.RequestMessage.RequestUri.AbsolutePath);
                    string html = res.Content.ReadAsStringAsync().Result;
                    Assert.Contains("src=\"data:image/png;base64,", html);
                    string key = AcctApp.Span(html, "lblManualSetupCode");
                    // Kept as text so the later login can check that neither the page nor its view
                    // state reveals it.
                    secret = System.Text.Encoding.ASCII.GetString(Base32Encoding.ToBytes(key));
                    html = AcctApp.Post(client, "TwoFactorAuth.aspx", html, "validate", P + "txtCode", "000000");
                    Assert.Contains("000000 is not a valid PIN", AcctApp.Span(html, "lblValidationResult"));
                    // Otp.NET's defaults (30-second step, six digits, SHA1) compute the current
                    // PIN from the same Base32 key the page showed.
                    string pin = new Totp(Base32Encoding.ToBytes(key)).ComputeTotp();
                    html = AcctApp.Post(client, "TwoFactorAuth.aspx", html, "validate", P + "txtCode", pin);
                    Assert.Contains("Generate recovery codes", html);

                    // This postback answers with the codes as plain text, one per line. Either
                    // line ending is split and blank lines are dropped, leaving eight codes of
                    // eight lowercase hex digits.
                    codes = AcctApp.Post(client, "RecoveryCodes.aspx", html, "recoverycodes").Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries);
                    Assert.Equal(8, codes.Length);
                    Assert.All(codes, c => Assert.Matches("^[0-9a-f]{8}$", c));
                    html = AcctApp.Post(client, "RecoveryCodes.aspx", html, "next");
                    Assert.Contains("<div id=\"start\">", html);
                }
                // Enabling two-factor sends a notice to the admin's address, which the mail sink
                // stores.
                string mail = acct.WaitForMail("admin@mail.local");
                Assert.Contains("Subject: Two-factor authentication enabled", mail);

                // next login: a recovery code instead of the PIN, once
                using (HttpClient client = acct.App.NewClient())
                {
                    string html = AdminApp.Login(client, "admin", AdminApp.AdminPassword).Content.ReadAsStringAsync().Result;
                    // Once a secret is stored, the page shows no setup code and asks only for a
                    // PIN. The view state is base64-decoded so a copy of the secret there would
                    // also be caught.
                    Assert.Equal("", AcctApp.Span(html, "lblManualSetupCode"));
                    Assert.DoesNotContain(secret, html);
                    Assert.DoesNotContain(secret, System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(ScriptedApp.HiddenFields(html)["__VIEWSTATE"])));
                    html = AcctApp.Post(client, "TwoFactorAuth.aspx", html, "validate", P + "txtCode", codes[0]);
                    Assert.Contains("<div id=\"start\">", html);
                }
                // Reusing the same recovery code fails, which shows each code works only once.
                using (HttpClient client = acct.App.NewClient())
                {
                    string html = AdminApp.Login(client, "admin", AdminApp.AdminPassword).Content.ReadAsStringAsync().Result;
                    html = AcctApp.Post(client, "TwoFactorAuth.aspx", html, "validate", P + "txtCode", codes[0]);
                    Assert.Contains("is not a valid PIN", AcctApp.Span(html, "lblValidationResult"));
                }
            }
            finally
            {
                ResetAdmin();
            }
        }

        [Fact]
        public void ForgotPasswordMailsANewPasswordThatMustBeChanged()
        {
            acct.App.Exec("UPDATE tblUser SET eMail = 'forgot@localhost' WHERE Username = 'admin'");
            try
            {
                using (HttpClient client = acct.App.NewClient())
                {
                    string form = client.GetStringAsync("Login.aspx").Result;
                    Dictionary<string, string> fields = ScriptedApp.HiddenFields(form);
                    // Imitates the LinkButton's __doPostBack by naming it as event target, while
                    // the hidden fields from the GET keep view state and event validation intact.
                    fields["__EVENTTARGET"] = "lbRequestPassword";
                    fields["tbEmail"] = "nobody@localhost";
                    HttpResponseMessage res = client.PostAsync("Login.aspx", new FormUrlEncodedContent(fields)).Result;
                    // An unknown address stays on Login.aspx with an error. A known one redirects
                    // to ?mail=sent.
                    Assert.Equal("/Login.aspx", res.RequestMessage.RequestUri.PathAndQuery);
                    Assert.Contains("No user found for this e-mail address!", res.Content.ReadAsStringAsync().Result);

                    fields["tbEmail"] = "forgot@localhost";
                    res = client.PostAsync("Login.aspx", new FormUrlEncodedContent(fields)).Result;
                    Assert.Equal("/Login.aspx?mail=sent", res.RequestMessage.RequestUri.PathAndQuery);
                }
                string mail = acct.WaitForMail("forgot@localhost");
                // The new password is the first bold paragraph of the mail. It is HTML-decoded
                // before login because its special symbols may be written as entities.
                string password = Regex.Match(mail, "<p><b>([^<]+)</b></p>").Groups[1].Value;
                Assert.NotEqual("", password);
                using (HttpClient client = acct.App.NewClient())
                {
                    HttpResponseMessage res = AdminApp.Login(client, "admin", System.Net.WebUtility.HtmlDecode(password));
                    // The mailed password logs in but goes straight to the change page, without
                    // the pwd=expired query that password expiry adds.
                    Assert.Equal("/ChangePassword.aspx?idUser=1", res.RequestMessage.RequestUri.PathAndQuery);
                }
            }
            finally
            {
                acct.App.Exec("UPDATE tblUser SET eMail = 'admin@mail.local' WHERE Username = 'admin'");
                ResetAdmin();
            }
        }

        [Fact]
        public void DueNotificationAfterLoginIsMarkedSeenAndNotShownAgain()
        {
            string file = System.IO.Path.Combine(acct.App.WebRoot, "pagecontent", "Notification.xml");
            string plain = System.IO.File.ReadAllText(file);
            // Deleting first makes the write below create a new file, rather than change the
            // shipped one through the link. The finally block writes the saved text back as a
            // plain file.
            System.IO.File.Delete(file); // the run's link to the shipped file
            // One notification shown once, to all users, in English only.
            System.IO.File.WriteAllText(file, "<Notifications xmlns=\"http://www.mirage-systems.de/ActivationServer/4.0/Notification\">"
                + "<Notification id=\"n1\"><ShowType>once</ShowType><Users all=\"true\" /><Languages><Language code=\"en\"><Title>Maintenance</Title>"
                + "<NotificationText>Down on Sunday</NotificationText></Language></Languages></Notification></Notifications>");
            try
            {
                using (HttpClient client = acct.App.NewClient())
                {
                    HttpResponseMessage res = AdminApp.Login(client, "admin", AdminApp.AdminPassword);
                    Assert.EndsWith("/Notification.aspx", res.RequestMessage.RequestUri.AbsolutePath);
                    string html = res.Content.ReadAsStringAsync().Result;
                    Assert.Equal("Maintenance", AcctApp.Span(html, "lblHead"));
                    // A once-only notice hides its reject button. Spaces are removed so that both
                    // "display:none" and "display: none" match.
                    Assert.Contains("display:none", Regex.Match(html, "<input[^>]*id=\"btnReject\"[^>]*>").Value.Replace(" ", ""));
                    Dictionary<string, string> fields = ScriptedApp.HiddenFields(html);
                    // Posting the button's name and caption is how the browser reports which
                    // submit button was pressed.
                    fields["btnOk"] = "OK";
                    res = client.PostAsync("Notification.aspx", new FormUrlEncodedContent(fields)).Result;
                    Assert.EndsWith("/Start.aspx", res.RequestMessage.RequestUri.AbsolutePath);
                }
                // Pressing OK stores the notice as seen and not rejected, so the next login goes
                // straight to Start.aspx.
                Assert.Equal("n1|False", acct.App.Scalar("SELECT CONCAT(NotificationId, '|', IF(Rejected, 'True', 'False')) FROM tblUserNotification WHERE idxUser = 1"));
                using (HttpClient client = acct.App.NewClient())
                {
                    Assert.EndsWith("/Start.aspx", AdminApp.Login(client, "admin", AdminApp.AdminPassword).RequestMessage.RequestUri.AbsolutePath);
                }
            }
            finally
            {
                System.IO.File.WriteAllText(file, plain);
            }
        }

        [Fact]
        public void AgreementIsShownAndItsAcceptanceNeedsBothConfirmations()
        {
            using (HttpClient client = acct.App.NewClient())
            {
                AdminApp.Login(client, "admin", AdminApp.AdminPassword);
                string html = client.GetStringAsync("MasterSubscriptionAgreement.aspx").Result;
                Assert.Contains("<p>Master Subscription Agreement</p>", html);
                // The document is compared byte for byte with the copy under the source tree, so
                // any rewriting on the way out would fail.
                Assert.Equal(System.IO.File.ReadAllBytes(System.IO.Path.Combine(ScriptedApp.Root(), "MelriRa", "web", "pagecontent", "MasterSubscriptionAgreement.docx")),
                    client.GetByteArrayAsync("pagecontent/MasterSubscriptionAgreement.docx").Result); // the whole file, as a static file
                Assert.Equal("14 days left to accept the agreement.", AcctApp.Span(html, "lblDaysLeft"));
                // An unchecked checkbox is left out of the post, as browsers do, so only the first
                // statement is confirmed here.
                html = AcctApp.Post(client, "MasterSubscriptionAgreement.aspx", html, "save", P + "chkAgree", "on");
                Assert.Equal("Please confirm both statements to accept the agreement!", AcctApp.Span(html, "lblError"));
                Assert.Equal("", acct.App.Scalar("SELECT AgreementDate FROM tblUser WHERE idUser = 1"));
                // With both boxes sent, the acceptance is stored and AgreementDate gets a value.
                html = AcctApp.Post(client, "MasterSubscriptionAgreement.aspx", html, "save", P + "chkAgree", "on", P + "chkAuthorizeUser", "on");
                Assert.Equal("You have accepted the master subscription agreement:", AcctApp.Span(html, "lblAccpetanceMsg"));
                Assert.NotEqual("", acct.App.Scalar("SELECT AgreementDate FROM tblUser WHERE idUser = 1"));
            }
        }
    }
}
