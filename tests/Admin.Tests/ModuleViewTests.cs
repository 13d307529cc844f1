using System.Collections.Generic;
using System.Net.Http;
using Xunit;

namespace Admin.Tests
{
    [Collection("keys")]
    public class ModuleViewTests
    {
        private readonly KeysApp keys;

        public ModuleViewTests(KeysApp keys)
        {
            this.keys = keys;
        }

        [Fact]
        public void SavesTheValuesOfANewModuleInALicenceFile()
        {
            using (HttpClient client = keys.LoggedIn())
            {
                string id = CreateSerialnumberTests.CreateKey(client);
                keys.App.Exec("INSERT INTO tblLicValueSet (LVSName, Sourcetype, Code) VALUES (CONCAT('LF-', @p0), 1, 'C1')", id);
                string lvs = keys.Scalar("SELECT idLicValueSet FROM tblLicValueSet WHERE LVSName = CONCAT('LF-', @p0)", id);
                keys.App.Exec("INSERT INTO tblLVSActivation (idxLicValueSet, idxWASActivation) VALUES (@p0, @p1)", lvs, id);
                string url = "ModuleView.aspx?MKWebRF_idLicValueSet=" + lvs + "&MKWebRF_ModuleId=-1&MKWebRF_PartID=1";
                string page = client.GetStringAsync(url).Result;
                Assert.Contains("<option selected=\"selected\" value=\"MOD01\">Main module</option>", page);
                KeysApp.Post(client, url, page, new Dictionary<string, string>
                {
                    { "ctl00$hfBtnAction", "save" }, { "ddlModuleId", "MOD01" }, { "tbNumberOfLicenses", "5" }, { "ddlActivationState", "1" }
                });
                Assert.Equal("5", keys.Scalar("SELECT LVChangeValue FROM tblLicVal WHERE idxLicValueSet = @p0 AND ModuleID = 'MOD01' AND LVToken = 1", lvs));
                Assert.Equal("Main module", keys.Scalar("SELECT LVChangeValue FROM tblLicVal WHERE idxLicValueSet = @p0 AND LVToken = 7", lvs));
            }
        }

        [Fact]
        public void DataViewChangesOneDataValueOfALicenceFile()
        {
            using (HttpClient client = keys.LoggedIn())
            {
                string id = CreateSerialnumberTests.CreateKey(client);
                keys.App.Exec("INSERT INTO tblLicValueSet (LVSName, Sourcetype, Code) VALUES (CONCAT('DV-', @p0), 1, 'C1')", id);
                string lvs = keys.Scalar("SELECT idLicValueSet FROM tblLicValueSet WHERE LVSName = CONCAT('DV-', @p0)", id);
                keys.App.Exec("INSERT INTO tblLVSActivation (idxLicValueSet, idxWASActivation) VALUES (@p0, @p1)", lvs, id);
                keys.App.Exec("INSERT INTO tblLVSCtrl (Projectname, Grouptype, Parttype, Token, IsVisible) SELECT '*', 2, 2, 1, 1 FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM tblLVSCtrl)");
                keys.App.Exec("INSERT INTO tblLicVal (idxLicValueSet, Grouptype, ModuleID, Parttype, Partname, LVToken, LVName, LVValue, isVisible) VALUES (@p0, 2, '', 2, 'Seats', 1, 'Seats', '3', 1)", lvs);
                string lv = keys.Scalar("SELECT idLicVal FROM tblLicVal WHERE idxLicValueSet = @p0", lvs);
                string url = "DataView.aspx?MKWebRF_idLicValueSet=" + lvs + "&MKWebRF_idLicVal=" + lv;
                string page = client.GetStringAsync(url).Result;
                Assert.Contains("value=\"3\" name=\"ctl00$MainContent$tbValue\"", page);
                KeysApp.Post(client, url, page, new Dictionary<string, string> { { "ctl00$hfBtnAction", "save" }, { "tbParameter", "Seats" }, { "tbValue", "8" }, { "chkVisibleInLicenseViewer", "on" } });
                Assert.Equal("8", keys.Scalar("SELECT LVChangeValue FROM tblLicVal WHERE idLicVal = @p0", lv));
            }
        }
    }
}
