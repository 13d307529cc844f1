/*
 * Checks the page that deactivates a module on one computer, using keys made by
 * CreateSerialnumberTests.CreateKey. The second test writes a request, its installation code and
 * an active slot straight into the database, so the page has a computer to deactivate. It then
 * posts a token together with that code and reads the slot and request tables back.
 */
using System.Collections.Generic;
using System.Net.Http;
using Xunit;

namespace Admin.Tests
{
    [Collection("keys")]
    public class DeactivateModuleTests
    {
        private readonly KeysApp keys;

        public DeactivateModuleTests(KeysApp keys)
        {
            this.keys = keys;
        }

        [Fact]
        public void ShowsTheKeyAndAsksForTheDeactivationToken()
        {
            using (HttpClient client = keys.App.LoggedIn())
            {
                string id = CreateSerialnumberTests.CreateKey(client);
                string url = "DeactivateModule.aspx?idWasActivation=" + id;
                string page = client.GetStringAsync(url).Result;
                Assert.Contains("lblModuleIDTxt\">MOD01</span>", page);
                // The installation-code field named for row 13, column 4 must appear in the page.
                Assert.Contains("ddmbInstCodes_DM$r13c4", page);
                // No tbToken is posted, so the page must stop at the token check.
                string html = KeysApp.Post(client, url, page, new Dictionary<string, string> { { "ctl00$hfBtnAction", "save" }, { "hfIdWASActivation", id } });
                Assert.Equal("Please specify Deactivation token!", KeysApp.Text(html, "lblError"));
            }
        }

        [Fact]
        public void DeactivatesTheModuleOnTheComputerWithTheGivenCodes()
        {
            using (HttpClient client = keys.App.LoggedIn())
            {
                string id = CreateSerialnumberTests.CreateKey(client);
                keys.App.Exec("INSERT INTO tblWASRequest (Projectname, ModuleID, TheKey, RequestTime, Requesttype, Result, Hostname) "
                    + "SELECT Projectname, ModuleID, Entrykey, NOW(), 31, 0, 'PC-TWO' FROM tblWASActivation WHERE idWASActivation = @p0", id);
                // The installation code and the slot below both refer to the request with the
                // highest id, the newest one in the table.
                keys.App.Exec("INSERT INTO tblInstcode (idxWASRequest, Code, Instcode) SELECT MAX(idWASRequest), 1, 'ABCD1234' FROM tblWASRequest");
                keys.App.Exec("INSERT INTO tblWASActivationSlot (idxWASActivation, idxRequestForInstcodes, idxRequestOfLastActivation, Hostname, Hosttype, NoOfActivations, Active) "
                    + "SELECT @p0, MAX(idWASRequest), MAX(idWASRequest), 'PC-TWO', 0, 1, 1 FROM tblWASRequest", id);
                string url = "DeactivateModule.aspx?idWasActivation=" + id;
                // The code posted in the first grid row is the one stored in tblInstcode, which
                // ties the deactivation to the PC-TWO slot.
                KeysApp.Post(client, url, client.GetStringAsync(url).Result, new Dictionary<string, string>
                {
                    { "ctl00$hfBtnAction", "save" }, { "hfIdWASActivation", id }, { "tbToken", "T-1" }, { "ddmbInstCodes_DM$r0c4", "ABCD1234" }
                });
                Assert.Equal("False", keys.App.Scalar("SELECT Active FROM tblWASActivationSlot WHERE idxWASActivation = @p0", id));
                Assert.Equal("22", keys.App.Scalar("SELECT R.Requesttype FROM tblWASRequest R JOIN tblWASActivationSlot S ON S.idxRequestOfLastDeactivation = R.idWASRequest WHERE S.idxWASActivation = @p0", id));
            }
        }
    }
}
