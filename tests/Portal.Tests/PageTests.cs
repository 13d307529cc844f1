/*
 * Tests portal pages by calling their handlers in this process through PageCall, on the database
 * of the shared PortalApp fixture. Each fact first calls SignedIn, which sets HttpContext.Current,
 * then calls New, which copies that context into the page. It then sets the controls the handler
 * reads. The results are checked in the database, in the page's message literals, in the
 * response's redirect location, or through an HTTP request to the running portal. Rows seeded with
 * WHERE NOT EXISTS and unique e-mail addresses keep the facts independent on the one database.
 */
using System;
using System.Collections.Specialized;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI.WebControls;
using BririFen;
using DevExpress.Web;
using DevExpress.Web.Data;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using Xunit;

namespace Portal.Tests
{
    /// <summary>The jobs of the pages behind the licence gate, run through each page's own code (PageCall).</summary>
    [Collection("portal")]
    public class PageTests
    {
        /// <summary>
        /// One app and one database for all the facts of the "portal" collection.
        /// </summary>
        private readonly PortalApp app;

        public PageTests(PortalApp app)
        {
            this.app = app;
        }

        private static string NewEmail(string name) => name + "." + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";

        /// <summary>
        /// A page built by New has null fields, so the handlers need real literals to write their
        /// texts into; the error one is returned because most facts check it.
        /// </summary>
        private static Literal Messages(object page)
        {
            PageCall.Set(page, "InfoMessage", new Literal());
            return PageCall.Set(page, "ErrorMessage", new Literal());
        }

        [Fact]
        public void ChangePasswordNeedsTheCurrentOneAndSetsTheNewOne()
        {
            string email = NewEmail("pwd");
            PageCall.SignedIn(app, email);
            var page = PageCall.New<ManagePassword>();
            Literal error = Messages(page);
            var current = PageCall.Set(page, "currentpasswordTextBox", new ASPxTextBox { Text = "Wrong#2026x" });
            PageCall.Set(page, "passwordTextBox", new ASPxTextBox { Text = "Changed#2026b" });
            PageCall.Set(page, "confirmPasswordTextBox", new ASPxTextBox { Text = "Changed#2026b" });
            page.Validate();
            PageCall.Call(page, "ChangePassword_Click", null, EventArgs.Empty);
            // SignedIn created the user with "Secret#2026a", so "Wrong#2026x" fails the
            // current-password check.
            Assert.Equal("Incorrect password.", error.Text);

            // The same page and controls are reused; only the current password changes to the
            // right one.
            current.Text = "Secret#2026a";
            PageCall.Call(page, "ChangePassword_Click", null, EventArgs.Empty);
            // Logging in over HTTP with the new password gets past the password check to the
            // licence gate's message, which shows that the change was stored.
            Assert.Contains("not licensed", PortalApp.Text(PortalApp.Post(app.NewClient(), "Login.aspx", "btnLogin", "txtEmail", email, "txtPassword", "Changed#2026b")));
        }

        [Fact]
        public void ProfileIsSaved()
        {
            string email = NewEmail("profile");
            PageCall.SignedIn(app, email);
            var page = PageCall.New<UserProfile>();
            Literal error = Messages(page);
            PageCall.Set(page, "txtEmail", new ASPxTextBox { Text = email });
            PageCall.Set(page, "chkTFA", new ASPxCheckBox { Checked = true });
            PageCall.Set(page, "firstNameTextBox", new ASPxTextBox { Text = "Jo" });
            PageCall.Set(page, "lastNameTextBox", new ASPxTextBox { Text = "Miller" });
            PageCall.Set(page, "companyNameTextBox", new ASPxTextBox { Text = "Miller Inc" });
            // Each combo box holds one selected item, so the handler reads, e.g., "de" as the
            // chosen language.
            foreach (var (field, value) in new[] { ("languageComboBox", "de"), ("themeComboBox", "Moderno"), ("timezoneComboBox", "UTC"), ("dateFormatComboBox", "dd/MM/yyyy HH:mm:ss") })
                PageCall.Set(page, field, new ASPxComboBox()).Items.Add(value, value).Selected = true;
            PageCall.Call(page, "UpdateUser_Click", null, EventArgs.Empty);
            Assert.Equal("", error.Text);
            // The checked chkTFA shows up as TwoFactorEnabled 1 in the joined string.
            Assert.Equal("Miller Inc|Moderno|UTC|1", app.Scalar("SELECT CONCAT(CompanyName, '|', Theme, '|', Timezone, '|', TwoFactorEnabled) FROM AspNetUsers WHERE UserName = @p0", email));
            // The language lives in the session; SignedIn opens a new session on every call, so
            // the next visitor sees "en".
            Assert.Equal("de", ResourceConfig.LanguageToken);
            PageCall.SignedIn(app, NewEmail("other")); // another visitor keeps the language of their own session
            Assert.Equal("en", ResourceConfig.LanguageToken);
        }

        [Fact]
        public void KeysOfTheUserAreListed()
        {
            string email = NewEmail("keys");
            // The project must be visible in the portal and the activation must carry the user's
            // address for the grid to list it.
            ASProjectService.save(app.ConnStr, new ASProject { Projectname = "CPKeys", VisibleInCP = true });
            Assert.True(ASActivationService.save(app.ConnStr, new ASActivation { Projectname = "CPKeys", Entrykey = "LIST-" + email, CPEMail = email }));
            PageCall.SignedIn(app, email);
            var page = PageCall.New<ManageKeys>();
            var grid = PageCall.Set(page, "dxManageKeys", new ASPxGridView());
            // The handler sets the grid's DataSource. Assert.Single holds because the address is
            // new, so this user has exactly one activation.
            PageCall.Call(page, "dxManageKeys_BeforePerformDataSelect", grid, EventArgs.Empty);
            Assert.Equal("LIST-" + email, Assert.Single((ASActivationAggregate)grid.DataSource).Entrykey);
        }

        [Fact]
        public void SerialNumberIsClaimedOnceAndAnUnknownOneIsRefused()
        {
            string email = NewEmail("serial");
            // The activation has no CPEMail yet, so it is free to be claimed.
            Assert.True(ASActivationService.save(app.ConnStr, new ASActivation { Projectname = "DemoProject", Entrykey = "CLAIM-" + email }));
            PageCall.SignedIn(app, email);
            var page = PageCall.New<AddSerialNumber>();
            Literal error = Messages(page);
            var serial = PageCall.Set(page, "txtSerialNumber", new ASPxTextBox { Text = "NO-SUCH-" + email });
            PageCall.Call(page, "AddSerialNumberRequest", null, EventArgs.Empty);
            Assert.Equal("This serial number does not exist.", error.Text);

            serial.Text = "CLAIM-" + email;
            PageCall.Call(page, "AddSerialNumberRequest", null, EventArgs.Empty);
            // Claiming writes the signed-in user's address into CPEMail.
            Assert.Equal(email, app.Scalar("SELECT CPEMail FROM tblWASActivation WHERE Entrykey = @p0", serial.Text));
        }

        [Fact]
        public void LinkedEmailIsInvitedAndDeleted()
        {
            string email = NewEmail("owner"), linked = NewEmail("linked");
            // The returned user's Id goes into the confirmation link built below.
            var user = PageCall.SignedIn(app, email, "http://127.0.0.1/ManageLinkedEmails.aspx");
            var page = PageCall.New<ManageLinkedEmails>();
            Messages(page);
            var grid = PageCall.Set(page, "dxManageUsers", new ASPxGridView());
            // The inserting handler gets the new row's values as the grid would pass them; the
            // link it stores starts unconfirmed.
            PageCall.Call(page, "dxManageUsers_RowInserting", grid, new ASPxDataInsertingEventArgs(new OrderedDictionary { { "LinkedEmail", linked } }));
            LinkedEMailAddress link = LinkedEMailAddressService.getLinkedEMail(app.ConnStr, email, linked);
            Assert.False(link.EmailConfirmed);
            // the mailed link leads to the portal's confirmation page
            string confirmLink = IdentityHelper.GetUserEmailLinkRedirectUrl(email, linked, user.Id, HttpContext.Current.Request);
            // Only the path and query of the link are kept, so the request goes to the running
            // portal at the client's BaseAddress.
            Assert.Contains("now linked", app.NewClient().GetStringAsync(new Uri(confirmLink).PathAndQuery).Result);
            LinkedEMailAddress confirmed = LinkedEMailAddressService.getLinkedEMail(app.ConnStr, email, linked);
            Assert.True(confirmed.EmailConfirmed && confirmed.ConfirmationTime != null);

            // The grid is bound to a one-row source keyed by idLinkedEMailAddress, so the deleting
            // handler works on a grid that holds the row.
            grid.DataSource = new[] { new { idLinkedEMailAddress = link.idLinkedEMailAddress, LinkedEmail = linked } };
            grid.KeyFieldName = "idLinkedEMailAddress";
            grid.DataBind();
            PageCall.Call(page, "dxManageUsers_RowDeleting", grid, new ASPxDataDeletingEventArgs(new OrderedDictionary { { "idLinkedEMailAddress", link.idLinkedEMailAddress } }, new OrderedDictionary()));
            // getLinkedEMail returns null once the row is gone.
            Assert.Null(LinkedEMailAddressService.getLinkedEMail(app.ConnStr, email, linked));
        }

        [Fact]
        public void AddressIsInvitedFromTheLinkFormOnce()
        {
            string email = NewEmail("inviter"), linked = NewEmail("invited");
            PageCall.SignedIn(app, email, "http://127.0.0.1/LinkEmailAddress.aspx");
            var page = PageCall.New<LinkEmailAddress>();
            Literal error = Messages(page);
            PageCall.Set(page, "txtLinkEmail", new ASPxTextBox { Text = linked });
            // The first send stores the link.
            PageCall.Call(page, "SendLinkEmailNotification", null, EventArgs.Empty);
            Assert.NotNull(LinkedEMailAddressService.getLinkedEMail(app.ConnStr, email, linked));
            // The second send for the same address is refused, with the message checked below.
            PageCall.Call(page, "SendLinkEmailNotification", null, EventArgs.Empty);
            Assert.Equal("This e-mail address is already linked to another account.", error.Text);
        }

        [Fact]
        public void TwoFactorIsSwitchedOnAndOffOnManage()
        {
            string email = NewEmail("manage");
            // Each pair is a handler and the TwoFactorEnabled value it should leave: enabling
            // first, then disabling, for the same user. Every round signs in afresh, so the
            // RedirectLocation it checks belongs to that round's response.
            foreach (var (handler, enabled) in new[] { ("TwoFactorEnable_Click", 1), ("TwoFactorDisable_Click", 0) })
            {
                PageCall.SignedIn(app, email, "http://127.0.0.1/Manage.aspx");
                PageCall.Call(PageCall.New<Manage>(), handler, null, EventArgs.Empty);
                Assert.Equal("/Manage", HttpContext.Current.Response.RedirectLocation);
                Assert.Equal(enabled, Convert.ToInt32(app.Scalar("SELECT TwoFactorEnabled FROM AspNetUsers WHERE UserName = @p0", email)));
            }
        }

        /// <summary>The cookies of the two-factor sign-in as the browser holds them: the verified user id, then the sign-in.</summary>
        private class TwoFactorCookies : IAuthenticationManager
        {
            /// <summary>
            /// TwoFactor is the identity of the two-factor cookie; SignedIn is the last identity of
            /// any other type.
            /// </summary>
            public ClaimsIdentity TwoFactor, SignedIn;
            public void SignIn(params ClaimsIdentity[] identities) => SignIn(null, identities);
            public void SignIn(AuthenticationProperties properties, params ClaimsIdentity[] identities)
            {
                // Only the first identity of a call is looked at.
                if (identities[0].AuthenticationType == DefaultAuthenticationTypes.TwoFactorCookie) TwoFactor = identities[0]; else SignedIn = identities[0];
            }
            /// <summary>
            /// Whatever types are asked for, only the two-factor cookie is cleared.
            /// </summary>
            public void SignOut(params string[] authenticationTypes) => TwoFactor = null;
            /// <summary>
            /// Returns a result only for the two-factor cookie type while that cookie is held; in
            /// every other case it returns null, as for a missing cookie.
            /// </summary>
            public Task<AuthenticateResult> AuthenticateAsync(string authenticationType) =>
                Task.FromResult(authenticationType == DefaultAuthenticationTypes.TwoFactorCookie && TwoFactor != null ? new AuthenticateResult(TwoFactor, new AuthenticationProperties()) : null);
        }

        [Fact]
        public void TwoFactorCodeIsResentAndVerified()
        {
            string email = NewEmail("tfa");
            var user = PageCall.SignedIn(app, email, "http://127.0.0.1/TwoFactorAuthenticationSignIn.aspx");
            // Two-factor sign-in is switched on after SignedIn has made the user, so
            // PasswordSignIn answers RequiresVerification.
            app.Scalar("UPDATE AspNetUsers SET TwoFactorEnabled = 1 WHERE UserName = @p0", email);
            var manager = HttpContext.Current.GetOwinContext().GetUserManager<ApplicationUserManager>();
            var cookies = new TwoFactorCookies();
            // The sign-in manager works on the fake cookies, so the test can read what it signs
            // in.
            var signIn = new ApplicationSignInManager(manager, cookies);
            // With verification required, the manager signs in the two-factor identity, which
            // lands in cookies.TwoFactor and is what ResendCode and VerifyTFA read back.
            Assert.Equal(SignInStatus.RequiresVerification, signIn.PasswordSignIn(email, "Secret#2026a", false, false));
            var page = PageCall.New<TwoFactorAuthenticationSignIn>();
            // Messages returns only the error literal, so InfoMessage is replaced by one the test
            // keeps.
            Literal error = Messages(page), info = PageCall.Set(page, "InfoMessage", new Literal());
            PageCall.Set(page, "manager", manager);
            PageCall.Set(page, "signinManager", signIn);
            PageCall.Call(page, "ResendCode", null, EventArgs.Empty);
            Assert.Equal("A new code was sent to you.", info.Text);
            var code = PageCall.Set(page, "txtTFACode", new ASPxTextBox { Text = "000000" });
            PageCall.Call(page, "VerifyTFA", null, EventArgs.Empty);
            Assert.Equal("Invalid code", error.Text);
            // A valid code for the "Email Code" provider, made by the same manager for this user.
            code.Text = manager.GenerateTwoFactorToken(user.Id, "Email Code");
            PageCall.Call(page, "VerifyTFA", null, EventArgs.Empty);
            // A successful check signs the user's identity in through the fake cookies and
            // redirects to the site root.
            Assert.Equal(user.Id, cookies.SignedIn.GetUserId());
            Assert.Equal("/", HttpContext.Current.Response.RedirectLocation);
        }

        [Fact]
        public void DownloadLinksOfTheProjectAreLinked()
        {
            // The insert runs once per database, so the fact can run again on the same fixture.
            app.Scalar("INSERT INTO tblProject (Projectname, Projectdesc, Active) SELECT 'DlPrj', 'Download project', 1 FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM tblProject WHERE Projectname = 'DlPrj')");
            int project = Convert.ToInt32(app.Scalar("SELECT idProject FROM tblProject WHERE Projectname = 'DlPrj'"));
            Assert.True(ProjectDownloadService.save(app.ConnStr, new ProjectDownload { idxProject = project, DownloadDesc = "Setup", DownloadURL = "http://127.0.0.1/setup.exe" }));
            // The project and its download must be seen by the project list the pages read, so it
            // is reloaded.
            SelvaLix.service.ASConfiguration.RefreshProjects();
            // The query string names the project whose downloads the page lists.
            PageCall.SignedIn(app, NewEmail("download"), "http://127.0.0.1/DownloadLinks.aspx", "pname=DlPrj");
            var page = PageCall.New<DownloadLinks>();
            var grid = PageCall.Set(page, "dxDownloadLinks", new ASPxGridView());
            PageCall.Call(page, "dxDownloadLinks_BeforePerformDataSelect", grid, EventArgs.Empty);
            var link = new System.Web.UI.HtmlControls.HtmlAnchor();
            // The anchor is placed in a template container for row 0 of the DownloadURL column, as
            // the grid's template would place it, so OnDownloadLinkInit finds its row and column
            // there.
            new GridViewDataItemTemplateContainer(grid, new GridViewDataColumn { FieldName = "DownloadURL" }, 0, null).Controls.Add(link);
            PageCall.Call(page, "OnDownloadLinkInit", link, EventArgs.Empty);
            Assert.Equal("http://127.0.0.1/setup.exe", link.HRef);
        }

        [Fact]
        public void ChosenSlotIsDeactivatedWithANotice()
        {
            string email = NewEmail("slot");
            app.Scalar("INSERT INTO tblProject (Projectname, Projectdesc, Active) SELECT 'SlotPrj', 'Slot project', 1 FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM tblProject WHERE Projectname = 'SlotPrj')");
            // An activation owned by this user, with one active slot on host pc1.
            app.Scalar("INSERT INTO tblWASActivation (Projectname, Keytype, Entrykey, Tries, CPEMail) VALUES ('SlotPrj', 1, @p0, 1, @p1)", "SLOT-" + email, email);
            int act = Convert.ToInt32(app.Scalar("SELECT idWASActivation FROM tblWASActivation WHERE Entrykey = @p0", "SLOT-" + email));
            app.Scalar("INSERT INTO tblWASActivationSlot (idxWASActivation, Hostname, Hosttype, Active) VALUES (@p0, 'pc1', 0, 1)", act);
            int slot = Convert.ToInt32(app.Scalar("SELECT idWASActivationSlot FROM tblWASActivationSlot WHERE idxWASActivation = @p0", act));
            SelvaLix.service.ASConfiguration.RefreshProjects();
            // The page reads the activation's id from the query string.
            PageCall.SignedIn(app, email, "http://127.0.0.1/EditKey.aspx", "MKWebRF_idWASActivation=" + act);
            var page = PageCall.New<EditKey>();
            var grid = PageCall.Set(page, "gvDeactivate", new ASPxGridView());
            // The keys are given as the grid would pass them for the chosen slot.
            var keys = new OrderedDictionary { { "idWASActivation", act }, { "idWASActivationSlot", slot }, { "idWASRequest", 0 } };
            PageCall.Call(page, "gvDeactivate_RowDeleting", grid, new ASPxDataDeletingEventArgs(keys, new OrderedDictionary()));
            Assert.False(Convert.ToBoolean(app.Scalar("SELECT Active FROM tblWASActivationSlot WHERE idWASActivationSlot = @p0", slot)));
            // Deactivating also writes an automated notice, naming the portal and the user as its
            // creator.
            Assert.Equal("Customer Portal (" + email + ")", app.Scalar("SELECT CreatedBy FROM tblNotice WHERE idxWASActivation = @p0 AND IsAutomatedNotice = 1", act));

            // another customer's activation, asked for by its id: not listed, not deactivated
            string other = "SLOT-" + NewEmail("other");
            app.Scalar("INSERT INTO tblWASActivation (Projectname, Keytype, Entrykey, Tries, CPEMail) VALUES ('SlotPrj', 1, @p0, 2, 'other@example.com')", other);
            int otherAct = Convert.ToInt32(app.Scalar("SELECT idWASActivation FROM tblWASActivation WHERE Entrykey = @p0", other));
            app.Scalar("INSERT INTO tblWASActivationSlot (idxWASActivation, Hostname, Hosttype, Active) VALUES (@p0, 'pc2', 0, 1)", otherAct);
            int otherSlot = Convert.ToInt32(app.Scalar("SELECT idWASActivationSlot FROM tblWASActivationSlot WHERE idxWASActivation = @p0", otherAct));
            PageCall.SignedIn(app, email, "http://127.0.0.1/EditKey.aspx", "MKWebRF_idWASActivation=" + otherAct);
            page = PageCall.New<EditKey>();
            grid = PageCall.Set(page, "gvDeactivate", new ASPxGridView());
            // The data source picks up the select command that the handler builds for the grid.
            var source = PageCall.Set(page, "SqlDataSourceForDeactivate", new SqlDataSource());
            PageCall.Call(page, "gvDeactivate_BeforePerformDataSelect", grid, EventArgs.Empty);
            // Run on the database for another customer's activation, that command finds no row, so
            // ExecuteScalar gives null.
            Assert.Null(app.Scalar(source.SelectCommand));
            keys = new OrderedDictionary { { "idWASActivation", otherAct }, { "idWASActivationSlot", otherSlot }, { "idWASRequest", 0 } };
            PageCall.Call(page, "gvDeactivate_RowDeleting", grid, new ASPxDataDeletingEventArgs(keys, new OrderedDictionary()));
            // The other customer's slot stays active after the deleting handler runs.
            Assert.True(Convert.ToBoolean(app.Scalar("SELECT Active FROM tblWASActivationSlot WHERE idWASActivationSlot = @p0", otherSlot)));
        }

        [Fact]
        public void LicenceIsActivatedWithAnUnlockKey()
        {
            string email = NewEmail("act");
            // All four inserts go in one call, each guarded by NOT EXISTS, so a second run on the
            // same database adds nothing.
            app.Scalar(@"INSERT INTO tblProject (Projectname, Projectdesc, Active, NoOfAllowedEntryOccur, CheckLicenceDays, TicketValidMinutes, ProjectPassword)
SELECT 'ActPrj', 'Activation project', 1, 2, 30, 60, 'secret' FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM tblProject WHERE Projectname = 'ActPrj');
INSERT INTO tblPLicence (idxProject, ProjectName, ProjectSecureKey, IsMain) SELECT idProject, 'ActPrj', 'A1B2C3D4E5F60718', 1 FROM tblProject p
  WHERE Projectname = 'ActPrj' AND NOT EXISTS (SELECT 1 FROM tblPLicence WHERE ProjectName = 'ActPrj');
INSERT INTO tblPModule (idxPLicence, ModuleID, ModuleName) SELECT idPLicence, 'MOD1', 'Module one' FROM tblPLicence l
  WHERE ProjectName = 'ActPrj' AND NOT EXISTS (SELECT 1 FROM tblPModule m WHERE m.idxPLicence = l.idPLicence);
INSERT INTO tblPKeyGenConf (idxProject, idxPLicence, ModuleID) SELECT idxProject, idPLicence, 'MOD1' FROM tblPLicence l
  WHERE ProjectName = 'ActPrj' AND NOT EXISTS (SELECT 1 FROM tblPKeyGenConf c WHERE c.idxPLicence = l.idPLicence);");
            SelvaLix.service.ASConfiguration.RefreshProjects();
            // The query string names the unlock key, the project and the module the page
            // activates.
            PageCall.SignedIn(app, email, "http://127.0.0.1/ActivateLicense.aspx", "key=ACT-" + email + "&pname=ActPrj&mod=MOD1");
            var page = PageCall.New<ActivateLicense>();
            Literal error = Messages(page);
            // The page's constructor never runs, so its user manager is set by hand.
            PageCall.Set(page, "manager", System.Web.HttpContext.Current.GetOwinContext().GetUserManager<ApplicationUserManager>());
            PageCall.Set(page, "SystemIDTextBox", new ASPxTextBox { Text = "1A2B3C4D" });
            PageCall.Set(page, "customerNameTextBox", new ASPxTextBox { Text = "Doe Ltd" });
            PageCall.Set(page, "lblKeyHeader", new ASPxLabel());
            PageCall.Set(page, "divCreatedKey", new System.Web.UI.HtmlControls.HtmlGenericControl("div"));
            var keys = PageCall.Set(page, "lblKeys", new ASPxLabel());
            PageCall.Call(page, "ActivateLicense_Click", null, EventArgs.Empty);
            Assert.Equal("", error.Text ?? "");
            // The key shown to the user must equal the SentKey stored in the answer to the request
            // made for this unlock key.
            Assert.Equal(keys.Text, app.Scalar("SELECT SentKey FROM tblAnswer a JOIN tblWASRequest r ON a.idxWASRequest = r.idWASRequest WHERE r.TheKey = @p0", "ACT-" + email));
            Assert.False(string.IsNullOrEmpty(keys.Text));
        }
    }
}
