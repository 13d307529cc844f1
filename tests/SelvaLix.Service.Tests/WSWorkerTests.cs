/*
 * Drives WSWorker's service methods against the shared service database and checks both their
 * result codes and the rows they leave behind. The covered cases are creating an activation for a
 * new key, refusing unknown projects and StrictPrj keys, making portal activation keys per module,
 * freeing a slot through the GUI call and giving back a try when a module is deactivated. Each
 * test uses its own key, so rows left by other tests in the collection do not change its counts.
 */
using Newtonsoft.Json.Linq;
using SelvaLix.service;
using Xunit;

namespace SelvaLix.Service.Tests
{
    [Collection("svc")]
    public class WSWorkerTests
    {
        private readonly ServiceDb db;
        /// <summary>
        /// xUnit builds a new class instance for every test, so each test gets a fresh WSWorker.
        /// </summary>
        private readonly WSWorker ws = new WSWorker();

        public WSWorkerTests(ServiceDb db)
        {
            this.db = db;
        }

        /// <summary>
        /// Calls ChkLic with fixed client values for everything but project and key, then parses
        /// the returned JSON string; the answer's ChkLicError holds the result code.
        /// </summary>
        private JObject ChkLic(string project, string key)
        {
            return JObject.Parse(ws.ChkLic(project, 83, key, "SYS1", "Customer", "c@example.com", "1.0", "127.0.0.1", "host1", "req1"));
        }

        [Fact]
        public void CheckLicenceOfNewEntryCreatesActivation()
        {
            JObject answer = ChkLic("TestPrj", "NEW-KEY-1");

            Assert.Equal(0, (int)answer["ChkLicError"]);
            // The first check of a new key records one try on a Keytype 3 activation and one
            // active slot.
            Assert.Equal("1", db.Scalar("SELECT Tries FROM tblWASActivation WHERE Entrykey = 'NEW-KEY-1' AND Keytype = 3").ToString());
            Assert.Equal("1", db.Scalar("SELECT COUNT(*) FROM tblWASActivationSlot s JOIN tblWASActivation a ON s.idxWASActivation = a.idWASActivation WHERE a.Entrykey = 'NEW-KEY-1' AND s.Active").ToString());
            // Unset dates are stored as NULL.
            Assert.Equal(System.DBNull.Value, db.Scalar("SELECT ExpiresAt FROM tblWASActivation WHERE Entrykey = 'NEW-KEY-1'"));
            Assert.Equal(System.DBNull.Value, db.Scalar("SELECT Deactivated FROM tblWASRequest WHERE TheKey = 'NEW-KEY-1'"));
        }

        [Fact]
        public void UnknownProjectIsRefused()
        {
            Assert.Equal(WSWorker.UnknownProject, (int)ChkLic("NoSuchPrj", "ANY")["ChkLicError"]);
        }

        [Fact]
        public void KeyThatMustBeEnteredFirstIsRefusedButRequestStored()
        {
            // StrictPrj refuses a key that has no activation yet: no activation row is made, but
            // the request is still logged in tblWASRequest with result 3015.
            Assert.Equal(3015, (int)ChkLic("StrictPrj", "WRONG-KEY")["ChkLicError"]);
            Assert.Equal("0", db.Scalar("SELECT COUNT(*) FROM tblWASActivation WHERE Entrykey = 'WRONG-KEY'").ToString());
            Assert.Equal("3015", db.Scalar("SELECT Result FROM tblWASRequest WHERE TheKey = 'WRONG-KEY'").ToString());
        }

        [Fact]
        public void ActivationKeyForUserIsMadeForConfiguredModule()
        {
            ActivationKeyForCP key = ws.getActivationKeyForUser("TestPrj", "MOD1", "CP-KEY-1", "Customer", "c@example.com", "1A2B3C4D", 1, "127.0.0.1", "CP");

            Assert.Equal(0, key.ResultCode);
            Assert.False(string.IsNullOrEmpty(key.ActivationKey));
            // The returned key is also the SentKey stored in the answer row linked to the request.
            Assert.Equal(key.ActivationKey, db.Scalar("SELECT SentKey FROM tblAnswer a JOIN tblWASRequest r ON a.idxWASRequest = r.idWASRequest WHERE r.TheKey = 'CP-KEY-1'"));
        }

        [Fact]
        public void ActivationKeyForUnconfiguredModuleFails()
        {
            Assert.Equal(3101, ws.getActivationKeyForUser("TestPrj", "NOMOD", "CP-KEY-2", "C", "c@example.com", "1A2B3C4D", 1, "127.0.0.1", "LP").ResultCode);
        }

        [Fact]
        public void SlotDeactivatedByGuiIsFreedOnce()
        {
            ChkLic("TestPrj", "SLOT-KEY");
            int idAct = (int)db.Scalar("SELECT idWASActivation FROM tblWASActivation WHERE Entrykey = 'SLOT-KEY'");
            int idSlot = (int)db.Scalar("SELECT idWASActivationSlot FROM tblWASActivationSlot WHERE idxWASActivation = " + idAct);

            // Freeing the slot marks it inactive and lowers Tries from 1 to 0; a second call on
            // the same slot returns 3010 instead of lowering it again.
            Assert.Equal(0, ws.deactivateSlotByGUI("127.0.0.1", idAct, idSlot, "admin", "User"));
            Assert.False(System.Convert.ToBoolean(db.Scalar("SELECT Active FROM tblWASActivationSlot WHERE idWASActivationSlot = " + idSlot)));
            Assert.Equal("0", db.Scalar("SELECT Tries FROM tblWASActivation WHERE idWASActivation = " + idAct).ToString());
            Assert.Equal(3010, ws.deactivateSlotByGUI("127.0.0.1", idAct, idSlot, "admin", "User"));
        }

        [Fact]
        public void ModuleDeactivationGivesTheTryBack()
        {
            // The activation is inserted directly with Tries 1, so the deactivation can be seen
            // bringing it to 0.
            db.Exec("INSERT INTO tblWASActivation (Projectname, ModuleID, Keytype, Entrykey, Tries) VALUES ('TestPrj', 'MOD1', 2, 'MOD-KEY', 1)");
            WebProject proj = ASConfiguration.Projects.getProject("TestPrj");

            LPAdvResult res = ws.doDeactivateModule("TestPrj", "MOD1", "MOD-KEY", "", "host1", "", new DataWorker(db.ConnStr, ""), proj, "admin");

            Assert.Equal(0, res.Returncode);
            Assert.Equal("0", db.Scalar("SELECT Tries FROM tblWASActivation WHERE Entrykey = 'MOD-KEY'").ToString());
            Assert.Equal(3015, ws.doDeactivateModule("TestPrj", "MOD1", "NO-SUCH-KEY", "", "", "", new DataWorker(db.ConnStr, ""), proj, "admin").Returncode);
        }
    }
}
