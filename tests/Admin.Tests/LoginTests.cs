/*
 * Checks admin login, the menu it brings and which pages a visitor may reach. After each request,
 * RequestMessage.RequestUri is read as the address the client ended on after redirects. That shows
 * whether the visitor landed on Login.aspx, Start.aspx or the page asked for. Some tests add users
 * straight into tblUser before logging in.
 */
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace Admin.Tests
{
    /// <summary>
    /// The admin collection shares one AdminApp across its classes, and the tests in it run one
    /// after another.
    /// </summary>
    [Collection("admin")]
    public class LoginTests
    {
        private readonly AdminApp app;

        public LoginTests(AdminApp app)
        {
            this.app = app;
        }

        [Fact]
        public void AdminLogsInAndLandsOnStartWithTheMenu()
        {
            using (HttpClient client = app.NewClient())
            {
                HttpResponseMessage res = AdminApp.Login(client, "admin", AdminApp.AdminPassword);
                string html = res.Content.ReadAsStringAsync().Result;
                Assert.EndsWith("/Start.aspx", res.RequestMessage.RequestUri.AbsolutePath);
                Assert.Contains("<div id=\"menuJson\">", html);
                Assert.Contains("ManageActivations.aspx?showgrid=requests", html);
                // the master's script shows the menu; Tools and Settings hold their own items
                Assert.Contains("JSON.parse(json.textContent)", html);
                // Each menu item names its parent by id, so these two items must sit under the
                // entries with ids 5 and 6.
                Assert.Contains("\"parentId\":5,\"text\":\"Create serial number\"", html);
                Assert.Contains("\"parentId\":6,\"text\":\"Password\"", html);
                Assert.Contains("Logout", html);
            }
        }

        [Fact]
        public void WrongPasswordShowsTheLoginError()
        {
            using (HttpClient client = app.NewClient())
            {
                HttpResponseMessage res = AdminApp.Login(client, "admin", "wrong");
                Assert.EndsWith("/Login.aspx", res.RequestMessage.RequestUri.AbsolutePath);
                Assert.Contains("Unknown user name or wrong password!", res.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void EmptyUserNameShowsTheRequiredFieldMessage()
        {
            using (HttpClient client = app.NewClient())
            {
                string html = AdminApp.Login(client, "", "x").Content.ReadAsStringAsync().Result;
                Match validator = Regex.Match(html, "<span[^>]*id=\"rfvUsername\"[^>]*>([^<]*)</span>");
                Assert.True(validator.Success);
                // Spaces are removed first, so an inline style written as display: none is caught
                // too.
                Assert.DoesNotContain("display:none", validator.Value.Replace(" ", ""));
                Assert.Equal("Please enter your user name!", validator.Groups[1].Value);
            }
        }

        [Fact]
        public void NonAdminUserIsRefusedUnderTheBasicLicence()
        {
            // The password is stored as the SHA1 hash that FormsAuthentication gives for this
            // text, so the login below can match it.
            app.Exec("INSERT INTO tblUser (Username, Password, eMail, IsActive, ViewAndModify, Language, PasswordUpdatedDate) "
                + "VALUES ('jdoe', @p0, 'jdoe@localhost', 1, 1, 'english', NOW())",
                System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile("Secret#1", "sha1"));
            using (HttpClient client = app.NewClient())
            {
                HttpResponseMessage res = AdminApp.Login(client, "jdoe", "Secret#1");
                Assert.EndsWith("/Login.aspx", res.RequestMessage.RequestUri.AbsolutePath);
                Assert.Contains("Access denied!", res.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void AUserWithoutEmailDoesNotShutTheAdminOut()
        {
            // This user has an empty eMail and a password that is no hash; the admin must still
            // reach ManageUsers while such a row exists.
            app.Exec("INSERT INTO tblUser (Username, Password, eMail, IsActive, ViewAndModify, Language, PasswordUpdatedDate) "
                + "VALUES ('nomail', 'x', '', 1, 1, 'english', NOW())");
            using (HttpClient client = app.NewClient())
            {
                AdminApp.Login(client, "admin", AdminApp.AdminPassword);
                HttpResponseMessage res = client.GetAsync("ManageUsers.aspx").Result;
                Assert.Equal(System.Net.HttpStatusCode.OK, res.StatusCode);
                Assert.EndsWith("/ManageUsers.aspx", res.RequestMessage.RequestUri.AbsolutePath);
            }
        }

        [Fact]
        public void KeyPagesSendVisitorsWithoutLoginToLogin()
        {
            using (HttpClient client = app.NewClient())
            {
                // None of these pages may be shown without a login, so each GET must end on
                // Login.aspx.
                foreach (string page in new[] { "LricenceInformation.aspx", "EditKey.aspx", "ModuleView.aspx", "Lookup.aspx", "SearchHelpInfo.aspx",
                    "ManageUsers.aspx", "ManageUser.aspx", "ManagePortalUsers.aspx", "UpdateSubscription.aspx", "AddSubscription.aspx" })
                {
                    HttpResponseMessage res = client.GetAsync(page).Result;
                    Assert.EndsWith("/Login.aspx", res.RequestMessage.RequestUri.AbsolutePath);
                }
            }
        }

        [Fact]
        public void LoginGoesBackToAnOriginOnThisHostOnly()
        {
            using (HttpClient client = app.NewClient())
            {
                // The login page is first opened with a relative originUrl, and the login that
                // follows must end on that page.
                client.GetAsync("Login.aspx?originUrl=ManageUsers.aspx").Wait();
                Assert.EndsWith("/ManageUsers.aspx", AdminApp.Login(client, "admin", AdminApp.AdminPassword).RequestMessage.RequestUri.AbsolutePath);
            }
            using (HttpClient client = app.NewClient())
            {
                // A separate client is used, so no origin carries over from above. An absolute
                // origin on another host must not be followed: the client stays on its own host
                // and lands on Start.aspx.
                client.GetAsync("Login.aspx?originUrl=" + System.Uri.EscapeDataString("http://other.invalid/Start.aspx")).Wait();
                HttpResponseMessage res = AdminApp.Login(client, "admin", AdminApp.AdminPassword);
                Assert.Equal(client.BaseAddress.Host, res.RequestMessage.RequestUri.Host);
                Assert.EndsWith("/Start.aspx", res.RequestMessage.RequestUri.AbsolutePath);
            }
        }

        [Fact]
        public void MenuJsonOnlyAfterLogin()
        {
            using (HttpClient client = app.NewClient())
            {
                // Before login, the menu source answers with the word unauthorized instead of
                // JSON.
                Assert.Equal("unauthorized", client.GetStringAsync("ASMenu.aspx").Result.Trim());
                AdminApp.Login(client, "admin", AdminApp.AdminPassword);
                string json = client.GetStringAsync("ASMenu.aspx").Result;
                // After login, the list opens with Start at id 1 with parentId -1 and includes an
                // item for ManageUsers.aspx.
                Assert.StartsWith("[{\"id\":1,\"parentId\":-1,\"text\":\"Start\"", json);
                Assert.Contains("\"url\":\"ManageUsers.aspx\"", json);
            }
        }
    }
}
