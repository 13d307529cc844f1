/*
 * Tests the module and data edit pages of a licence file. Each test creates a key with
 * CreateSerialnumberTests.CreateKey and attaches a fresh value set to that key's activation. It
 * then opens the page by query string, posts a save and reads the stored values back from
 * tblLicVal. A save writes into LVChangeValue of the row for a given LVToken, so these tests fix
 * which token each form field ends up in.
 */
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

        // An empty licence file of a new key of the project; its id.
        private string LicenceFile(HttpClient client, string project, string module)
        {
            // Builds a value set whose name comes from the key id, so every call gets its own row
            // even though the collection shares one database. It looks the set up again by that
            // name and links it to the key's activation. For key id 42 the set is named UP-42, and
            // the returned id is what the pages take as MKWebRF_idLicValueSet.
            string id = CreateSerialnumberTests.CreateKey(client, project, module);
            keys.App.Exec("INSERT INTO tblLicValueSet (LVSName, Sourcetype, Code) VALUES (CONCAT('UP-', @p0), 1, 'C1')", id);
            string lvs = keys.App.Scalar("SELECT idLicValueSet FROM tblLicValueSet WHERE LVSName = CONCAT('UP-', @p0)", id);
            keys.App.Exec("INSERT INTO tblLVSActivation (idxLicValueSet, idxWASActivation) VALUES (@p0, @p1)", lvs, id);
            return lvs;
        }

        [Fact]
        public void SavesTheValuesOfANewModuleInALicenceFile()
        {
            using (HttpClient client = keys.App.LoggedIn())
            {
                string lvs = LicenceFile(client, "DemoProject", "MOD01");
                // ModuleId -1 opens the page for a module the file does not hold yet. The page
                // then offers the project's modules in a drop-down, and the main module is
                // preselected.
                string url = "ModuleView.aspx?MKWebRF_idLicValueSet=" + lvs + "&MKWebRF_ModuleId=-1&MKWebRF_PartID=1";
                string page = client.GetStringAsync(url).Result;
                Assert.Contains("<option selected=\"selected\" value=\"MOD01\">Main module</option>", page);
                KeysApp.Post(client, url, page, new Dictionary<string, string>
                {
                    { "ctl00$hfBtnAction", "save" }, { "ddlModuleId", "MOD01" }, { "tbNumberOfLicenses", "5" }, { "ddlActivationState", "1" }
                });
                // The posted licence count of 5 lands in LVChangeValue of the token 1 row for
                // MOD01. The module's name lands in the token 7 row, which the next check reads.
                Assert.Equal("5", keys.App.Scalar("SELECT LVChangeValue FROM tblLicVal WHERE idxLicValueSet = @p0 AND ModuleID = 'MOD01' AND LVToken = 1", lvs));
                Assert.Equal("Main module", keys.App.Scalar("SELECT LVChangeValue FROM tblLicVal WHERE idxLicValueSet = @p0 AND LVToken = 7", lvs));
            }
        }

        [Fact]
        public void ShowsAndChangesAnUploadedModuleValue()
        {
            using (HttpClient client = keys.App.LoggedIn())
            {
                string lvs = LicenceFile(client, "DemoProject", "MOD01");
                // the module values (token, value) as an upload of the licence file stores them
                foreach (string[] value in new[] { new[] { "1", "3" }, new[] { "2", "" }, new[] { "3", "0" }, new[] { "4", "U" }, new[] { "5", "0" }, new[] { "9", "\"\"" }, new[] { "10", "1" } })
                {
                    // These rows fill only LVValue and leave LVChangeValue empty. The page must
                    // therefore show what was uploaded: token 4 U comes back as module type User,
                    // and token 1 3 as the licence count.
                    keys.App.Exec("INSERT INTO tblLicVal (idxLicValueSet, Grouptype, ModuleID, Parttype, LVToken, LVValue) VALUES (@p0, 1, 'MOD01', 1, @p1, @p2)", lvs, value[0], value[1]);
                }
                string url = "ModuleView.aspx?MKWebRF_idLicValueSet=" + lvs + "&MKWebRF_ModuleId=MOD01&MKWebRF_PartID=1";
                string page = client.GetStringAsync(url).Result;
                Assert.Contains("value=\"User\" name=\"ctl00$MainContent$tbModuleType\"", page);
                Assert.Contains("value=\"3\" name=\"ctl00$MainContent$tbNumberOfLicenses\"", page);
                // Only the licence count is posted. The save is expected to write the new 6 into
                // LVChangeValue of token 1 while the uploaded value stays in LVValue.
                KeysApp.Post(client, url, page, new Dictionary<string, string> { { "ctl00$hfBtnAction", "save" }, { "tbNumberOfLicenses", "6" } });
                Assert.Equal("6", keys.App.Scalar("SELECT LVChangeValue FROM tblLicVal WHERE idxLicValueSet = @p0 AND LVToken = 1", lvs));
            }
        }

        [Fact]
        public void SavesTheValueOfANewYesNoModuleAndShowsItsType()
        {
            using (HttpClient client = keys.App.LoggedIn())
            {
                string lvs = LicenceFile(client, "SecondProject", "MOD02");
                string url = "ModuleView.aspx?MKWebRF_idLicValueSet=" + lvs + "&MKWebRF_ModuleId=-1&MKWebRF_PartID=1";
                string page = client.GetStringAsync(url).Result;
                // The module of SecondProject takes its value from ddlValue instead of
                // tbNumberOfLicenses. Its value 0 is stored in token 1 and the type letter Y in
                // token 4, so reading both in token order gives 0|Y.
                KeysApp.Post(client, url, page, new Dictionary<string, string> { { "ctl00$hfBtnAction", "save" }, { "ddlModuleId", "MOD02" }, { "ddlValue", "0" }, { "ddlActivationState", "1" } });
                Assert.Equal("0|Y", keys.App.Scalar("SELECT GROUP_CONCAT(LVChangeValue ORDER BY LVToken SEPARATOR '|') FROM tblLicVal WHERE idxLicValueSet = @p0 AND LVToken IN (1, 4)", lvs));
                // Reopening with the real module id instead of -1 shows the saved module. Token 4
                // Y renders as Yes/No and value 0 as not activated.
                string shown = client.GetStringAsync("ModuleView.aspx?MKWebRF_idLicValueSet=" + lvs + "&MKWebRF_ModuleId=MOD02&MKWebRF_PartID=1").Result;
                Assert.Contains("value=\"Yes/No\" name=\"ctl00$MainContent$tbModuleType\"", shown);
                Assert.Contains("<option selected=\"selected\" value=\"0\">not activated</option>", shown);
            }
        }

        [Fact]
        public void DataViewChangesOneDataValueOfALicenceFile()
        {
            using (HttpClient client = keys.App.LoggedIn())
            {
                string lvs = LicenceFile(client, "DemoProject", "MOD01");
                // A data row with Grouptype 2 and no module, holding value 3. Because the set is
                // new, the next query finds only this row.
                keys.App.Exec("INSERT INTO tblLicVal (idxLicValueSet, Grouptype, ModuleID, Parttype, Partname, LVToken, LVName, LVValue, isVisible) VALUES (@p0, 2, '', 2, 'Seats', 1, 'Seats', '3', 1)", lvs);
                string lv = keys.App.Scalar("SELECT idLicVal FROM tblLicVal WHERE idxLicValueSet = @p0", lvs);
                string url = "DataView.aspx?MKWebRF_idLicValueSet=" + lvs + "&MKWebRF_idLicVal=" + lv;
                string page = client.GetStringAsync(url).Result;
                Assert.Contains("value=\"3\" name=\"ctl00$MainContent$tbValue\"", page);
                // Only tbValue changes, to 8. tbParameter repeats the row's name, and the check
                // box is posted on to match the inserted isVisible of 1. The new value is read
                // from LVChangeValue of that same row.
                KeysApp.Post(client, url, page, new Dictionary<string, string> { { "ctl00$hfBtnAction", "save" }, { "tbParameter", "Seats" }, { "tbValue", "8" }, { "chkVisibleInLicenseViewer", "on" } });
                Assert.Equal("8", keys.App.Scalar("SELECT LVChangeValue FROM tblLicVal WHERE idLicVal = @p0", lv));
            }
        }
    }
}
