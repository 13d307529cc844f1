using System;
using System.Collections.Specialized;
using System.Web.UI.WebControls;
using BririFen;
using DevExpress.Web;
using DevExpress.Web.Data;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using Microsoft.AspNet.Identity.Owin;
using Xunit;

namespace Portal.Tests
{
    /// <summary>The jobs of the pages behind the licence gate, run through each page's own code (PageCall).</summary>
    [Collection("portal")]
    public class PageTests
    {
        private readonly PortalApp app;

        public PageTests(PortalApp app)
        {
            this.app = app;
        }

        private static string NewEmail(string name) => name + "." + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";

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
            Assert.Equal("Incorrect password.", error.Text);

            current.Text = "Secret#2026a";
            PageCall.Call(page, "ChangePassword_Click", null, EventArgs.Empty);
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
            foreach (var (field, value) in new[] { ("languageComboBox", "en"), ("themeComboBox", "Moderno"), ("timezoneComboBox", "UTC"), ("dateFormatComboBox", "dd/MM/yyyy HH:mm:ss") })
                PageCall.Set(page, field, new ASPxComboBox()).Items.Add(value, value).Selected = true;
            PageCall.Call(page, "UpdateUser_Click", null, EventArgs.Empty);
            Assert.Equal("", error.Text);
            Assert.Equal("Miller Inc|Moderno|UTC|1", app.Scalar("SELECT CONCAT(CompanyName, '|', Theme, '|', Timezone, '|', TwoFactorEnabled) FROM AspNetUsers WHERE UserName = @p0", email));
        }

        [Fact]
        public void KeysOfTheUserAreListed()
        {
            string email = NewEmail("keys");
            ASProjectService.save(app.ConnStr, new ASProject { Projectname = "CPKeys", VisibleInCP = true });
            Assert.True(ASActivationService.save(app.ConnStr, new ASActivation { Projectname = "CPKeys", Entrykey = "LIST-" + email, CPEMail = email }));
            PageCall.SignedIn(app, email);
            var page = PageCall.New<ManageKeys>();
            var grid = PageCall.Set(page, "dxManageKeys", new ASPxGridView());
            PageCall.Call(page, "dxManageKeys_BeforePerformDataSelect", grid, EventArgs.Empty);
            Assert.Equal("LIST-" + email, Assert.Single((ASActivationAggregate)grid.DataSource).Entrykey);
        }

        [Fact]
        public void SerialNumberIsClaimedOnceAndAnUnknownOneIsRefused()
        {
            string email = NewEmail("serial");
            Assert.True(ASActivationService.save(app.ConnStr, new ASActivation { Projectname = "DemoProject", Entrykey = "CLAIM-" + email }));
            PageCall.SignedIn(app, email);
            var page = PageCall.New<AddSerialNumber>();
            Literal error = Messages(page);
            var serial = PageCall.Set(page, "txtSerialNumber", new ASPxTextBox { Text = "NO-SUCH-" + email });
            PageCall.Call(page, "AddSerialNumberRequest", null, EventArgs.Empty);
            Assert.Equal("This serial number does not exist.", error.Text);

            serial.Text = "CLAIM-" + email;
            PageCall.Call(page, "AddSerialNumberRequest", null, EventArgs.Empty);
            Assert.Equal(email, app.Scalar("SELECT CPEMail FROM tblWASActivation WHERE Entrykey = @p0", serial.Text));
        }

        [Fact]
        public void LinkedEmailIsInvitedAndDeleted()
        {
            string email = NewEmail("owner"), linked = NewEmail("linked");
            PageCall.SignedIn(app, email, "http://127.0.0.1/ManageLinkedEmails.aspx");
            var page = PageCall.New<ManageLinkedEmails>();
            Messages(page);
            var grid = PageCall.Set(page, "dxManageUsers", new ASPxGridView());
            PageCall.Call(page, "dxManageUsers_RowInserting", grid, new ASPxDataInsertingEventArgs(new OrderedDictionary { { "LinkedEmail", linked } }));
            LinkedEMailAddress link = LinkedEMailAddressService.getLinkedEMail(app.ConnStr, email, linked);
            Assert.False(link.EmailConfirmed);

            grid.DataSource = new[] { new { idLinkedEMailAddress = link.idLinkedEMailAddress, LinkedEmail = linked } };
            grid.KeyFieldName = "idLinkedEMailAddress";
            grid.DataBind();
            PageCall.Call(page, "dxManageUsers_RowDeleting", grid, new ASPxDataDeletingEventArgs(new OrderedDictionary { { "idLinkedEMailAddress", link.idLinkedEMailAddress } }, new OrderedDictionary()));
            Assert.Null(LinkedEMailAddressService.getLinkedEMail(app.ConnStr, email, linked));
        }

        [Fact]
        public void ChosenSlotIsDeactivatedWithANotice()
        {
            string email = NewEmail("slot");
            app.Scalar("INSERT INTO tblProject (Projectname, Projectdesc, Active) SELECT 'SlotPrj', 'Slot project', 1 FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM tblProject WHERE Projectname = 'SlotPrj')");
            app.Scalar("INSERT INTO tblWASActivation (Projectname, Keytype, Entrykey, Tries, CPEMail) VALUES ('SlotPrj', 1, @p0, 1, @p0)", "SLOT-" + email);
            int act = Convert.ToInt32(app.Scalar("SELECT idWASActivation FROM tblWASActivation WHERE Entrykey = @p0", "SLOT-" + email));
            app.Scalar("INSERT INTO tblWASActivationSlot (idxWASActivation, Hostname, Hosttype, Active) VALUES (@p0, 'pc1', 0, 1)", act);
            int slot = Convert.ToInt32(app.Scalar("SELECT idWASActivationSlot FROM tblWASActivationSlot WHERE idxWASActivation = @p0", act));
            SelvaLix.service.ASConfiguration.RefreshProjects();
            PageCall.SignedIn(app, email, "http://127.0.0.1/EditKey.aspx", "MKWebRF_idWASActivation=" + act);
            var page = PageCall.New<EditKey>();
            var grid = PageCall.Set(page, "gvDeactivate", new ASPxGridView());
            var keys = new OrderedDictionary { { "idWASActivation", act }, { "idWASActivationSlot", slot }, { "idWASRequest", 0 } };
            PageCall.Call(page, "gvDeactivate_RowDeleting", grid, new ASPxDataDeletingEventArgs(keys, new OrderedDictionary()));
            Assert.False(Convert.ToBoolean(app.Scalar("SELECT Active FROM tblWASActivationSlot WHERE idWASActivationSlot = @p0", slot)));
            Assert.Equal("Customer Portal (" + email + ")", app.Scalar("SELECT CreatedBy FROM tblNotice WHERE idxWASActivation = @p0 AND IsAutomatedNotice = 1", act));
        }

        [Fact]
        public void LicenceIsActivatedWithAnUnlockKey()
        {
            string email = NewEmail("act");
            app.Scalar(@"INSERT INTO tblProject (Projectname, Projectdesc, Active, NoOfAllowedEntryOccur, CheckLicenceDays, TicketValidMinutes, ProjectPassword)
SELECT 'ActPrj', 'Activation project', 1, 2, 30, 60, 'secret' FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM tblProject WHERE Projectname = 'ActPrj');
INSERT INTO tblPLicence (idxProject, ProjectName, ProjectSecureKey, IsMain) SELECT idProject, 'ActPrj', 'A1B2C3D4E5F60718', 1 FROM tblProject p
  WHERE Projectname = 'ActPrj' AND NOT EXISTS (SELECT 1 FROM tblPLicence WHERE ProjectName = 'ActPrj');
INSERT INTO tblPModule (idxPLicence, ModuleID, ModuleName) SELECT idPLicence, 'MOD1', 'Module one' FROM tblPLicence l
  WHERE ProjectName = 'ActPrj' AND NOT EXISTS (SELECT 1 FROM tblPModule m WHERE m.idxPLicence = l.idPLicence);
INSERT INTO tblPKeyGenConf (idxProject, idxPLicence, ModuleID) SELECT idxProject, idPLicence, 'MOD1' FROM tblPLicence l
  WHERE ProjectName = 'ActPrj' AND NOT EXISTS (SELECT 1 FROM tblPKeyGenConf c WHERE c.idxPLicence = l.idPLicence);");
            SelvaLix.service.ASConfiguration.RefreshProjects();
            PageCall.SignedIn(app, email, "http://127.0.0.1/ActivateLicense.aspx", "key=ACT-" + email + "&pname=ActPrj&mod=MOD1");
            var page = PageCall.New<ActivateLicense>();
            Literal error = Messages(page);
            PageCall.Set(page, "manager", System.Web.HttpContext.Current.GetOwinContext().GetUserManager<ApplicationUserManager>());
            PageCall.Set(page, "SystemIDTextBox", new ASPxTextBox { Text = "1A2B3C4D" });
            PageCall.Set(page, "customerNameTextBox", new ASPxTextBox { Text = "Doe Ltd" });
            PageCall.Set(page, "lblKeyHeader", new ASPxLabel());
            PageCall.Set(page, "divCreatedKey", new System.Web.UI.HtmlControls.HtmlGenericControl("div"));
            var keys = PageCall.Set(page, "lblKeys", new ASPxLabel());
            PageCall.Call(page, "ActivateLicense_Click", null, EventArgs.Empty);
            Assert.Equal("", error.Text ?? "");
            Assert.Equal(keys.Text, app.Scalar("SELECT SentKey FROM tblAnswer a JOIN tblWASRequest r ON a.idxWASRequest = r.idWASRequest WHERE r.TheKey = @p0", "ACT-" + email));
            Assert.False(string.IsNullOrEmpty(keys.Text));
        }
    }
}
