/*
 * Exercises the portal configuration page with ConfForm.PostBack, which posts the page with the
 * given name/value pairs. The hidden action field selects saveappconfig. One test saves three
 * settings and reads them back from the rendered form. Another starts from an empty tblCPConfig so
 * the save must create the row, and a third shows that an invalid logo e-mail address fails.
 */
using System.Net.Http;
using Xunit;

namespace Admin.Tests
{
    [Collection("admin")]
    public class PortalConfigTests
    {
        private readonly AdminApp app;

        public PortalConfigTests(AdminApp app)
        {
            this.app = app;
        }

        [Fact]
        public void ApplicationSettingsOfThePortalAreSavedAndShownAgain()
        {
            using (HttpClient client = app.LoggedIn())
            {
                string html = ConfForm.PostBack(client, "PortalConfig.aspx", "ctl00$hfBtnAction", "saveappconfig",
                    "ctl00$MainContent$portalConfigTabs$tbContactUs", "http://127.0.0.1/contact",
                    "ctl00$MainContent$portalConfigTabs$chkAllowAddKeys", "on",
                    "ctl00$MainContent$portalConfigTabs$ddlLogoSize", "200");
                Assert.Equal("The settings are saved.", ConfForm.Label(html, "lblInfo"));
                // The settings are read from a fresh GET of the page, not from the postback
                // answer, so they must come from storage.
                var fields = ConfForm.Fields(client.GetStringAsync("PortalConfig.aspx").Result);
                Assert.Equal("http://127.0.0.1/contact", fields["ctl00$MainContent$portalConfigTabs$tbContactUs"]);
                Assert.Equal("200", fields["ctl00$MainContent$portalConfigTabs$ddlLogoSize"]);
                // The check box is asserted by whether its key is present rather than by a value.
                Assert.True(fields.ContainsKey("ctl00$MainContent$portalConfigTabs$chkAllowAddKeys"));
            }
        }

        [Fact]
        public void TheFirstSaveStoresThePasswordExpiry()
        {
            // Emptying tblCPConfig makes this the first save, which must insert the row instead of
            // updating it. The other tests of the collection then see the table as this test
            // leaves it.
            app.Exec("DELETE FROM tblCPConfig");
            using (HttpClient client = app.LoggedIn())
            {
                ConfForm.PostBack(client, "PortalConfig.aspx", "ctl00$hfBtnAction", "saveappconfig", "ctl00$MainContent$portalConfigTabs$ddlPwdExpiryPeriod", "90");
                Assert.Equal("90", app.Scalar("SELECT PasswordExpiryPeriod FROM tblCPConfig"));
            }
        }

        [Fact]
        public void AnInvalidLogoAddressIsNotSaved()
        {
            using (HttpClient client = app.LoggedIn())
            {
                string html = ConfForm.PostBack(client, "PortalConfig.aspx", "ctl00$hfBtnAction", "saveappconfig",
                    "ctl00$MainContent$portalConfigTabs$tbLogoEmail", "not-an-address");
                // Only the logo address is set, and the whole save is reported as failed in
                // lblError.
                Assert.Equal("Saving failed!", ConfForm.Label(html, "lblError"));
            }
        }
    }
}
