/*
 * Checks the admin configuration pages through a logged-in HttpClient on the AdminApp shared by
 * the "admin" collection: company data, logo upload, licence key entry, e-mail settings and the
 * portal restart. ConfForm posts name/value pairs to a page, and the tests read labels and field
 * values from the returned HTML. Tests that change EmailSettings.xml keep its previous text and
 * write it back in finally, so later tests see the file unchanged.
 */
using System;
using System.IO;
using System.Net.Http;
using Xunit;

namespace Admin.Tests
{
    /// <summary>
    /// All classes in the "admin" collection share one AdminApp, and xUnit does not run their tests
    /// in parallel.
    /// </summary>
    [Collection("admin")]
    public class CompanyAndEmailTests
    {
        private readonly AdminApp app;

        public CompanyAndEmailTests(AdminApp app)
        {
            this.app = app;
        }

        [Fact]
        public void CompanyDataIsSavedAndReloaded()
        {
            using (HttpClient client = app.LoggedIn())
            {
                string html = ConfForm.PostBack(client, "CompanyInformationView.aspx", "ctl00$hfBtnAction", "save",
                    "ctl00$MainContent$tbCompanyName", "Saved Corp", "ctl00$MainContent$ddlPwdExpiryPeriod", "90");
                Assert.Equal("Data saved.", ConfForm.Label(html, "lblInfo"));
                // A fresh GET proves both values were stored, not just echoed back by the
                // postback.
                var fields = ConfForm.Fields(client.GetStringAsync("CompanyInformationView.aspx").Result);
                Assert.Equal("Saved Corp", fields["ctl00$MainContent$tbCompanyName"]);
                Assert.Equal("90", fields["ctl00$MainContent$ddlPwdExpiryPeriod"]);
            }
        }

        [Fact]
        public void AnUploadedLogoIsStoredAndShown()
        {
            using (HttpClient client = app.LoggedIn())
            {
                string html = client.GetStringAsync("CompanyInformationView.aspx").Result;
                // Each upload posts the fields of the page returned by the previous post, so the
                // second upload starts from the state the first left behind.
                foreach (string file in new[] { "notes.txt", "upload.png" })
                {
                    var fields = ConfForm.Fields(html);
                    fields["ctl00$hfBtnAction"] = "save";
                    MultipartFormDataContent form = new MultipartFormDataContent();
                    foreach (var field in fields)
                    {
                        form.Add(new StringContent(field.Value), field.Key);
                    }
                    // Both files get the same four bytes, the PNG signature; only the file name
                    // differs.
                    form.Add(new ByteArrayContent(new byte[] { 0x89, 0x50, 0x4E, 0x47 }), "ctl00$MainContent$uploadLogo", file);
                    html = client.PostAsync("CompanyInformationView.aspx", form).Result.Content.ReadAsStringAsync().Result;
                }
                // The .txt upload is not stored and the image still shows the default logo, while
                // the .png upload is written to pagecontent/img.
                Assert.False(File.Exists(Path.Combine(app.WebRoot, "pagecontent", "img", "notes.txt")));
                Assert.Contains("id=\"ctl00_MainContent_imgCompanyLogo\" src=\"pagecontent/img/Mirage_AS6_Logo.png\"", html);
                Assert.True(File.Exists(Path.Combine(app.WebRoot, "pagecontent", "img", "upload.png")));
            }
        }

        [Fact]
        public void AppliedLicenceKeyIsRefused()
        {
            using (HttpClient client = app.LoggedIn())
            {
                // The .x and .y fields are what a browser sends when the image button is clicked.
                string html = ConfForm.PostBack(client, "CompanyInformationView.aspx", "ctl00$MainContent$tbApplyKey", "ABCD-EFGH-IJKL",
                    "ctl00$MainContent$imgbtnApplyKey.x", "3", "ctl00$MainContent$imgbtnApplyKey.y", "3");
                Assert.Equal("Invalid key applied, please try again!", ConfForm.Label(html, "lblError"));
                // A refused key leaves the activation state at "not activated".
                Assert.Equal("not activated", ConfForm.Label(html, "lblActivationStateTxtWin"));
                // Clicking with no key entered gets a different message, starting "Please
                // specify".
                html = ConfForm.PostBack(client, "CompanyInformationView.aspx", "ctl00$MainContent$imgbtnApplyKey.x", "3", "ctl00$MainContent$imgbtnApplyKey.y", "3");
                Assert.StartsWith("Please specify", ConfForm.Label(html, "lblError"));
            }
        }

        [Fact]
        public void EmailSettingsAreWrittenToTheSettingsFile()
        {
            string file = Path.Combine(app.WebRoot, "pagecontent", "EmailSettings.xml");
            string before = File.ReadAllText(file);
            try
            {
                using (HttpClient client = app.LoggedIn())
                {
                    // A non-numeric port is refused with a "wrong type" message.
                    string html = ConfForm.PostBack(client, "EmailSettings.aspx", "ctl00$hfBtnAction", "save", "ctl00$MainContent$tbPort", "25x");
                    Assert.Contains("wrong type", ConfForm.Label(html, "lblError"));
                    html = ConfForm.PostBack(client, "EmailSettings.aspx", "ctl00$hfBtnAction", "save",
                        "ctl00$MainContent$tbServer", "smtp.localhost", "ctl00$MainContent$tbPort", "2626",
                        "ctl00$MainContent$tbSender", "noreply@localhost");
                    Assert.Equal("The e-mail settings are saved.", ConfForm.Label(html, "lblError"));
                    // After a valid save, server, port and sender appear as elements of the
                    // settings file.
                    string xml = File.ReadAllText(file);
                    Assert.Contains("<SMTPServer>smtp.localhost</SMTPServer>", xml);
                    Assert.Contains("<SMTPPort>2626</SMTPPort>", xml);
                    Assert.Contains("<ResponseSenderAddress>noreply@localhost</ResponseSenderAddress>", xml);
                }
            }
            finally
            {
                File.WriteAllText(file, before);
            }
        }

        [Fact]
        public void TheEmailPasswordIsKeptByASaveWithoutRetyping()
        {
            string file = Path.Combine(app.WebRoot, "pagecontent", "EmailSettings.xml");
            string before = File.ReadAllText(file);
            try
            {
                using (HttpClient client = app.LoggedIn())
                {
                    // The first session stores the password. A new login then loads a page whose
                    // password boxes start empty.
                    ConfForm.PostBack(client, "EmailSettings.aspx", "ctl00$hfBtnAction", "save",
                        "ctl00$MainContent$tbPassword", "mail#pass", "ctl00$MainContent$tbRepetition", "mail#pass");
                }
                using (HttpClient client = app.LoggedIn())
                {
                    string html = client.GetStringAsync("EmailSettings.aspx").Result;
                    // the page's script fills both (empty) password boxes from hfTmp, as the browser runs it
                    Assert.Matches(@"getElementById\('ctl00_MainContent_tbPassword'\).value = document.getElementById\('ctl00_MainContent_tbRepetition'\).value =\s*"
                        + @"document.getElementById\('ctl00_MainContent_hfTmp'\).value;", html);
                    // hfTmp holds the stored password. Copying it into both boxes does what the
                    // page script would do in a browser.
                    string stored = ConfForm.Fields(html)["ctl00$MainContent$hfTmp"];
                    // PostBackFrom posts from the page already loaded, rather than fetching it
                    // again.
                    html = ConfForm.PostBackFrom(client, "EmailSettings.aspx", html, "ctl00$hfBtnAction", "save",
                        "ctl00$MainContent$tbPassword", stored, "ctl00$MainContent$tbRepetition", stored);
                    Assert.Equal("The e-mail settings are saved.", ConfForm.Label(html, "lblError"));
                    // The file still holds the first password, so saving without retyping it kept
                    // the value.
                    Assert.Contains("<SMTPPassword>mail#pass</SMTPPassword>", File.ReadAllText(file));
                }
            }
            finally
            {
                File.WriteAllText(file, before);
            }
        }

        [Fact]
        public void EmailPasswordAndRepetitionMustMatch()
        {
            using (HttpClient client = app.LoggedIn())
            {
                string html = ConfForm.PostBack(client, "EmailSettings.aspx", "ctl00$hfBtnAction", "save",
                    "ctl00$MainContent$tbPassword", "one", "ctl00$MainContent$tbRepetition", "two");
                // Different password and repetition values are refused with this message.
                Assert.Equal("The passwords do not match!", ConfForm.Label(html, "lblError"));
            }
        }

        [Fact]
        public void RestartTogglesTheMarkerFileOfThePortal()
        {
            // The marker lives in the portal's bin folder under the script root.
            string marker = Path.Combine(ScriptedApp.Root(), "BririFen", "web", "bin", "restartme.txt");
            // The folder must exist for the page to create the marker file in it.
            Directory.CreateDirectory(Path.GetDirectoryName(marker)); // the portal's build folder
            bool before = File.Exists(marker);
            using (HttpClient client = app.LoggedIn())
            {
                string html = ConfForm.PostBack(client, "CPRestartService.aspx", "ctl00$hfBtnAction", "restart");
                Assert.Equal("The customer portal is told to restart.", ConfForm.Label(html, "lblInfo"));
                // Each restart flips the marker: it is created when absent and deleted when
                // present. Two restarts therefore leave it as it was at the start.
                Assert.NotEqual(before, File.Exists(marker));
                ConfForm.PostBack(client, "CPRestartService.aspx", "ctl00$hfBtnAction", "restart");
                Assert.Equal(before, File.Exists(marker));
            }
        }
    }
}
