/*
 * Tests the user pages of the admin app: the user list, editing, the IP access list, the action
 * buttons, required fields, project assignment through the selection popup, portal users with
 * their linked e-mails, and the choice of grid columns. NewUser inserts a user directly and
 * returns its id. SaveUser posts the ManageUser form with its checked boxes kept. Call posts JSON
 * to an AjaxPro handler, which takes the method name from the X-AjaxPro-Method header and answers
 * with a value property.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Admin.Tests
{
    [Collection("acct")]
    public class UserTests
    {
        /// <summary>
        /// Prefix of the content fields' names as the page renders them.
        /// </summary>
        private const string P = "ctl00$MainContent$";
        private const string Ajax = "ajaxpro/ActivationServer.ManageUser,MelriRa.ashx";
        private readonly AcctApp acct;

        public UserTests(AcctApp acct)
        {
            this.acct = acct;
        }

        private string NewUser(string name)
        {
            // The new user is active, has ViewAndModify and AllAddresses set, and gets an e-mail
            // address built from the name, which the reset test waits for.
            acct.App.Exec("INSERT INTO tblUser (Username, Password, FirstName, LastName, Alias, eMail, IsActive, ViewAndModify, Language, PasswordUpdatedDate, AllAddresses) "
                + "VALUES (@p0, 'x', 'John', 'Doe', @p0, @p1, 1, 1, 'english', NOW(), 1)", name, name + "@mail.local");
            // Each test passes a name of its own, so this lookup finds the one row just inserted.
            return acct.App.Scalar("SELECT idUser FROM tblUser WHERE Username = @p0", name);
        }

        // the form of ManageUser as the browser posts it: its fields and the boxes that are checked
        private static string SaveUser(HttpClient client, string url, string html, params string[] values)
        {
            // Boxes rendered as checked are posted as on, like a browser would; leaving them out
            // would post them as unchecked. The regex expects type, name and checked in that
            // order.
            List<string> boxes = new List<string>();
            foreach (Match m in Regex.Matches(html, "type=\"checkbox\" name=\"([^\"]+)\" checked"))
            {
                boxes.Add(m.Groups[1].Value);
                boxes.Add("on");
            }
            // The caller's name/value pairs are appended after the boxes, flat as name, value,
            // name, value.
            boxes.AddRange(values);
            return AcctApp.Post(client, url, html, "save", boxes.ToArray());
        }

        private static JObject Call(HttpClient client, string method, string json)
        {
            HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post, Ajax) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
            // AjaxPro picks the server method from this header, not from the URL.
            req.Headers.Add("X-AjaxPro-Method", method);
            return JObject.Parse(client.SendAsync(req).Result.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void ManageUsersListsTheUsersWithEditLinksAndNoNewUserUnderTheBasicLicence()
        {
            string id = NewUser("lister");
            using (HttpClient client = acct.App.LoggedIn())
            {
                string html = client.GetStringAsync("ManageUsers.aspx").Result;
                // The supervisor is not listed. Under the basic licence there is no New user
                // button, and option=new sends the admin back to the list.
                Assert.Contains("href=\"ManageUser.aspx?MKWebRF_idUser=" + id + "&amp;PI=0\">lister</a>", html);
                Assert.DoesNotContain("supervisor", html);
                Assert.DoesNotContain("btnNewUser", html);
                HttpResponseMessage res = client.GetAsync("ManageUser.aspx?option=new&PI=0").Result;
                Assert.EndsWith("/ManageUsers.aspx", res.RequestMessage.RequestUri.AbsolutePath);
            }
        }

        [Fact]
        public void EditedUserIsSaved()
        {
            string id = NewUser("editor");
            using (HttpClient client = acct.App.LoggedIn())
            {
                string url = "ManageUser.aspx?MKWebRF_idUser=" + id + "&PI=0";
                // The pattern with wildcards goes into a ValidIPAddresses access list linked to
                // the user, and chkCreateKeys on stores CreateKeys as 1.
                string html = SaveUser(client, url, client.GetStringAsync(url).Result,
                    P + "tbFirstName", "Johnny", P + "tbIPAddress", "10.0.*.*", P + "chkCreateKeys", "on");
                Assert.Equal("The data has been saved.", AcctApp.Span(html, "lblInfo"));
                Assert.Equal("Johnny|1", acct.App.Scalar("SELECT CONCAT(FirstName, '|', CreateKeys) FROM tblUser WHERE idUser = @p0", id));
                Assert.Equal("10.0.*.*", acct.App.Scalar("SELECT i.Value FROM tblAccessListItem i JOIN tblAccessList l ON l.idAccessList = i.idxAccessList "
                    + "JOIN tblUserAccessList u ON u.idxAccessList = l.idAccessList WHERE u.idxUser = @p0 AND l.Name = 'ValidIPAddresses'", id));
            }
        }

        [Fact]
        public void IpAccessListIsShownAgainKeptWithoutDuplicatesAndChecksTheLogin()
        {
            string url = "ManageUser.aspx?MKWebRF_idUser=1&PI=0";
            // Counts the items across all access lists linked to user 1.
            const string items = "SELECT COUNT(*) FROM tblAccessListItem i JOIN tblUserAccessList u ON u.idxAccessList = i.idxAccessList WHERE u.idxUser = 1";
            try
            {
                using (HttpClient client = acct.App.LoggedIn())
                {
                    string html = client.GetStringAsync(url).Result;
                    // The save with this e-mail is refused. The next save refetches the page, so
                    // it starts from the unchanged form.
                    Assert.Equal("This is no valid e-mail address!", AcctApp.Span(SaveUser(client, url, html, P + "tbEmail", "admin@localhost"), "lblError"));
                    // the seeded admin saves unchanged but for the list
                    html = SaveUser(client, url, client.GetStringAsync(url).Result, P + "tbIPAddress", "10.20.30.40; 127.0.*.*");
                    // Two entries are separated by a semicolon, one of them with wildcards.
                    Assert.Equal("The data has been saved.", AcctApp.Span(html, "lblInfo"));
                }
                using (HttpClient client = acct.App.LoggedIn())
                {
                    string html = client.GetStringAsync(url).Result;
                    // A fresh login shows the list again, joined as it was entered.
                    Assert.Contains("value=\"10.20.30.40; 127.0.*.*\"", html);
                    Assert.Equal("The data has been saved.", AcctApp.Span(SaveUser(client, url, html), "lblInfo"));
                    // Saving the shown list unchanged must leave two items rather than add them
                    // again.
                    Assert.Equal("2", acct.App.Scalar(items));
                    // Saving a single address shows only that one.
                    Assert.Contains("value=\"10.20.30.40\"", SaveUser(client, url, html, P + "tbIPAddress", "10.20.30.40"));
                }
                using (HttpClient client = acct.App.NewClient())
                {
                    // The list now holds only that single address, and the admin's login from the
                    // test client is denied.
                    Assert.Contains("Access denied!", AdminApp.Login(client, "admin", AdminApp.AdminPassword).Content.ReadAsStringAsync().Result);
                }
            }
            finally
            {
                // Runs even when an assertion failed, so the shared admin can log in again for the
                // collection's other tests.
                acct.App.Exec("DELETE FROM tblUserAccessList WHERE idxUser = 1");
            }
        }

        [Fact]
        public void ButtonsFindTheirFieldsAndResetAndDeleteTheUser()
        {
            string id = NewUser("leaver");
            // The secret key is stored encrypted with EncryptString, so the reset has a value to
            // clear.
            acct.App.Exec("UPDATE tblUser SET SecretAccessKey = @p0 WHERE idUser = @p1", SelvaLix.Extensions.StringExtension.EncryptString("JBFHX9CSUMMI2IFV"), id);
            using (HttpClient client = acct.App.LoggedIn())
            {
                string url = "ManageUser.aspx?MKWebRF_idUser=" + id + "&PI=0";
                string html = client.GetStringAsync(url).Result;
                // the page script finds each field by the id it renders with
                string hfUserId = Regex.Match(html, "function clientIdOf\\(id\\) \\{ return '(\\w+)'").Groups[1].Value;
                // clientIdOf returns the rendered id of hfUserId. Putting each field the script
                // asks for in place of that name must give an id present in the HTML. The two
                // alternatives match quotes encoded as &#39; and plain quotes.
                foreach (Match used in Regex.Matches(html, "clientIdOf\\(&#39;(\\w+)&#39;\\)|clientIdOf\\('(\\w+)'\\)"))
                {
                    Assert.Contains("id=\"" + hfUserId.Replace("hfUserId", used.Groups[1].Value + used.Groups[2].Value) + "\"", html);
                }

                // All three actions post the form of the first GET. Delete comes last because it
                // removes the user the others act on.
                Assert.Equal("The two-factor authentication has been reset.", AcctApp.Span(AcctApp.Post(client, url, html, "resettwofactorauth"), "lblInfo"));
                Assert.Equal("", acct.App.Scalar("SELECT SecretAccessKey FROM tblUser WHERE idUser = @p0", id));
                Assert.Equal("A new password has been sent to the user.", AcctApp.Span(AcctApp.Post(client, url, html, "reset"), "lblInfo"));
                // WaitForMail waits for the mail sent to the user's address. The reset also sets
                // ChangePassword, which reads back as True.
                Assert.Contains("To: leaver@mail.local", acct.WaitForMail("leaver@mail.local"));
                Assert.Equal("True", acct.App.Scalar("SELECT ChangePassword FROM tblUser WHERE idUser = @p0", id));

                AcctApp.Post(client, url, html, "delete");
                Assert.Equal("0", acct.App.Scalar("SELECT COUNT(*) FROM tblUser WHERE idUser = @p0", id));
            }
        }

        [Fact]
        public void EmptyRequiredFieldIsRefused()
        {
            string id = NewUser("blank");
            using (HttpClient client = acct.App.LoggedIn())
            {
                string url = "ManageUser.aspx?MKWebRF_idUser=" + id + "&PI=0";
                // Alias is blanked together with another change. The save is refused, so FirstName
                // keeps the John that NewUser set.
                string html = SaveUser(client, url, client.GetStringAsync(url).Result, P + "tbAlias", "", P + "tbFirstName", "Changed");
                Assert.Equal("Please specify Alias!", AcctApp.Span(html, "lblError"));
                Assert.Equal("John", acct.App.Scalar("SELECT FirstName FROM tblUser WHERE idUser = @p0", id));
            }
        }

        [Fact]
        public void TwoProjectsAreAssignedThroughTheSelectionPopup()
        {
            string id = NewUser("assignee");
            using (HttpClient client = acct.App.LoggedIn())
            {
                // The user page is loaded first. PrepareMultipleSelection then sets up the popup
                // for the Projects field before the popup page is fetched.
                client.GetStringAsync("ManageUser.aspx?MKWebRF_idUser=" + id + "&PI=0").Wait();
                Call(client, "PrepareMultipleSelection", "{\"field\":\"Projects\"}");
                string popup = client.GetStringAsync("FormMultipleSelection.aspx").Result;
                Assert.Contains("DemoProject - Demo project", popup);
                // The popup's hidden fields are posted with its first two boxes ticked and OK
                // pressed, and the answer must carry close.
                Dictionary<string, string> fields = ScriptedApp.HiddenFields(popup);
                fields["multiSel$cb0"] = "on";
                fields["multiSel$cb1"] = "on";
                fields["btnSelect"] = "OK";
                Assert.Contains("value=\"close\"", client.PostAsync("FormMultipleSelection.aspx", new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result);
                // The result is selected# followed by the names joined with a semicolon and space.
                // It is passed unchanged to AssignProjects, whose empty value means success.
                string result = (string)Call(client, "GetMultipleSelectionResult", "{\"field\":\"Projects\"}")["value"];
                Assert.Equal("selected#DemoProject; SecondProject", result);
                Assert.Equal("", (string)Call(client, "AssignProjects", "{\"userId\":\"" + id + "\",\"projects\":\"" + result + "\"}")["value"]);
                Assert.Equal("DemoProject,SecondProject", acct.App.Scalar("SELECT GROUP_CONCAT(p.Projectname ORDER BY p.Projectname) FROM tblProjectUser pu "
                    + "JOIN tblProject p ON p.idProject = pu.idxProject WHERE pu.idxUser = @p0", id));

                // the popup opened again shows them checked
                Call(client, "PrepareMultipleSelection", "{\"field\":\"Projects\"}");
                // cb\d matches single-digit boxes only, which covers the two projects.
                Assert.Equal(2, Regex.Matches(client.GetStringAsync("FormMultipleSelection.aspx").Result, "name=\"multiSel\\$cb\\d\" checked").Count);
            }
        }

        [Fact]
        public void PortalUserIsBlockedAndItsLinkedEmailsShownAndDeleted()
        {
            acct.App.Exec("INSERT INTO AspNetUsers (Id, Email, UserName, FirstName, LastName, IsActive, EmailConfirmed) VALUES ('pu1', 'pia@mail.local', 'pia@mail.local', 'Pia', 'Portal', 1, 1)");
            acct.App.Exec("INSERT INTO tblLinkedEMailAddress (PrimaryEmail, LinkedEmail, EmailConfirmed, InvitationTime) VALUES ('pia@mail.local', 'pia2@mail.local', 1, NOW())");
            using (HttpClient client = acct.App.LoggedIn())
            {
                string html = client.GetStringAsync("ManagePortalUsers.aspx").Result;
                // The Block link's target and argument are read from its __doPostBack call, whose
                // quotes are HTML-encoded. They are then posted the way a click would post them.
                Match block = Regex.Match(html, "__doPostBack\\(&#39;([^&]+)&#39;,&#39;(Custom\\|Block\\|\\d+)&#39;\\)\">Block<");
                Assert.True(block.Success);
                html = AcctApp.Post(client, "ManagePortalUsers.aspx", html, "", "__EVENTTARGET", block.Groups[1].Value, "__EVENTARGUMENT", block.Groups[2].Value);
                Assert.Contains(">Unblock<", html);
                // Once blocked, the portal user's IsActive reads back as False.
                Assert.Equal("False", acct.App.Scalar("SELECT IsActive FROM AspNetUsers WHERE Id = 'pu1'"));

                // For this page, MKWebRF_idUser carries the portal user's e-mail instead of a
                // number.
                html = client.GetStringAsync("ManageLinkedEmails.aspx?MKWebRF_idUser=pia@mail.local&PI=0").Result;
                Assert.Contains("pia@mail.local - e-mail addresses linked to this portal user", html);
                Assert.Contains("pia2@mail.local", html);
                html = AcctApp.Post(client, "ManageLinkedEmails.aspx?MKWebRF_idUser=pia@mail.local&PI=0", html, "",
                    "__EVENTTARGET", P + "dxManageUsers", "__EVENTARGUMENT", "Delete|0");
                Assert.DoesNotContain("pia2@mail.local", html);
                Assert.Equal("0", acct.App.Scalar("SELECT COUNT(*) FROM tblLinkedEMailAddress WHERE PrimaryEmail = 'pia@mail.local'"));
            }
        }

        [Fact]
        public void ChosenGridColumnsAreStoredAndShownChecked()
        {
            string id = NewUser("columns");
            using (HttpClient client = acct.App.LoggedIn())
            {
                // a visit with an unknown user goes back to the list and leaves the page working
                Assert.EndsWith("/ManageUsers.aspx", client.GetAsync("DisplayFields.aspx?action=manage&idUser=999999").Result.RequestMessage.RequestUri.AbsolutePath);
                // The same client keeps working with the page after being sent back for an unknown
                // user.
                string url = "DisplayFields.aspx?action=manage&idUser=" + id;
                string html = AcctApp.Post(client, url, client.GetStringAsync(url).Result, "save",
                    P + "chkEntrykey", "on", P + "chkCountry", "on", P + "chkTheKey", "on", P + "chkResult", "on");
                Assert.Equal("Successfully changed!", AcctApp.Span(html, "lblInfo"));
                // Each ticked column is stored as a code in one of two lists, and the stored
                // string is compared exactly.
                Assert.Equal("39;203|69;39", acct.App.Scalar("SELECT CONCAT(DisplayFieldsWASActivation, '|', DisplayFieldsWASRequest) FROM tblUser WHERE idUser = @p0", id));
                MatchCollection checkedBoxes = Regex.Matches(client.GetStringAsync(url).Result, "name=\"ctl00\\$MainContent\\$(\\w+)\" checked");
                // The boxes are read back in page order, which must match the order ticked.
                Assert.Equal(new[] { "chkEntrykey", "chkCountry", "chkTheKey", "chkResult" }, checkedBoxes.Cast<Match>().Select(m => m.Groups[1].Value));
            }
        }
    }
}
