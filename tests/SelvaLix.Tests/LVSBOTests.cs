/*
 * Round-trips licence value sets between upload and download. Store reads an activation's value
 * set, tags its values, applies the transport list, stores it in a committed transaction and saves
 * the values. Download fetches the licence, decrypts and decodes it, checks the leading transport
 * flag and turns each hex item back into text. The tests cover returned values, deletion of values
 * left out of a later upload, refusal of badly laid out data with 3998, and removal of value sets
 * with their key.
 */
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using PelteLinMySQL.NET;
using SelvaLix.Domain.BObjects;
using SelvaLix.service;
using Xunit;

namespace SelvaLix.Tests
{
    [Collection("as3")]
    public class LVSBOTests
    {
        private readonly As3Db db;

        public LVSBOTests(As3Db db)
        {
            this.db = db;
        }

        /// <summary>
        /// Transport list of name and value pairs: 22 items giving 11 pairs.
        /// </summary>
        private static readonly string[] Upload =
        {
            "1", "LicVal", "KEY--K0", "LK1", "MID", "M1", "M1--2", "5", "M1--K0##1", "MK", "M1--K0##2", "True",
            "M1--U0##1", "bob", "M1--U0##2", "admin", "CID", "cfg", "0--C2", "on", "0--C3", "True"
        };

        private void Store(int idAct, params string[] transport)
        {
            LVSBO lvs = new LVSBO(db.ConnStr);
            Assert.Equal(0, lvs.readLVSbyQuery("from tblLVSActivation a inner join tblLicValueSet v on a.idxLicValueSet = v.idLicValueSet where a.idxWASActivation = " + idAct));
            // Every loaded value is tagged first, so values absent from the new transport list can
            // be dropped when stored.
            lvs.tagAllLicValues();
            Assert.Equal(0, lvs.applyTransportData(transport.ToList(), true));
            using (MySqlConnection conn = new MySqlConnection(db.ConnStr))
            {
                conn.Open();
                MySqlTransaction trans = conn.BeginTransaction();
                // storeUploadedLic runs in this transaction, which is committed before the values
                // are saved on a separate connection.
                Assert.Equal(0, lvs.storeUploadedLic(conn, trans, false, null, idAct));
                trans.Commit();
            }
            Assert.True(lvs.SaveLicValsAsync(db.ConnStr, lvs.myLicValueSet.idLicValueSet).Result);
        }

        private List<string> Download(int idAct)
        {
            string lic = null;
            int idLVS = 0;
            Assert.Equal(0, new LicUploader(db.ConnStr).downloadLic("", idAct, 1, true, true, "", ref lic, false, ref idLVS, "\0"));
            // The licence text is decrypted and base64 decoded, then split on the NUL separator
            // passed to downloadLic.
            List<string> items = PelteLin64.decode64(PelteLin64.decryptBase64(lic, "")).Split('\0').ToList();
            Assert.Equal(LVSBO.TransportFlagHex4, items[0]);
            return items.Skip(1).Select(SWUtil.Hex4StringToString).ToList();
        }

        [Fact]
        public void UploadedLicenceDataComesBackOnDownload()
        {
            Store(501, Upload);

            // The download holds all uploaded pairs plus the entries 0--C1, 0--C4 and 0--C5, which
            // were never uploaded.
            Assert.Equal(new[]
            {
                "1", "LicVal", "KEY--K0", "LK1", "MID", "M1", "M1--2", "5", "M1--K0##1", "MK", "M1--K0##2", "True",
                "M1--U0##1", "bob", "M1--U0##2", "admin", "CID", "cfg", "0--C1", "cfg", "0--C2", "on", "0--C3", "True",
                "0--C4", "False", "0--C5", "0"
            }, Download(501));
        }

        [Fact]
        public void ValuesNoLongerUploadedAreDeleted()
        {
            Store(502, Upload);
            Store(502, "1", "LicVal2", "MID", "M1", "M1--2", "6");

            Assert.Equal(new[] { "1", "LicVal2", "MID", "M1", "M1--2", "6" }, Download(502));
            Assert.Equal("1", db.Scalar("SELECT COUNT(*) FROM tblLVSActivation WHERE idxWASActivation = 502").ToString());
        }

        [Fact]
        public void TransportDataOutOfLayoutIsRefused()
        {
            LVSBO lvs = new LVSBO(db.ConnStr);
            // An odd-length list and a pair whose name does not fit the layout both give 3998.
            Assert.Equal(3998, lvs.applyTransportData(new List<string> { "1" }, true));
            Assert.Equal(3998, lvs.applyTransportData(new List<string> { "NOPAIR", "x" }, true));
        }

        [Fact]
        public void DeletedKeyTakesItsValueSetsAlong()
        {
            db.Exec("INSERT INTO tblWASActivation (Projectname, Entrykey) VALUES ('P', 'DEL-KEY')");
            int idAct = (int)db.Scalar("SELECT idWASActivation FROM tblWASActivation WHERE Entrykey = 'DEL-KEY'");
            Store(idAct, Upload);

            Assert.True(LVSBO.DeleteKey(idAct.ToString(), db.ConnStr));
            Assert.Equal("0", db.Scalar("SELECT COUNT(*) FROM tblWASActivation WHERE idWASActivation = " + idAct).ToString());
            Assert.Equal("0", db.Scalar("SELECT COUNT(*) FROM tblLVSActivation WHERE idxWASActivation = " + idAct).ToString());
            Assert.False(LVSBO.DeleteKey("x", db.ConnStr));
        }
    }
}
