/*
 * Tests LicValService and LicValAggregate on the shared as3 database. A changed value is stored
 * beside the original with a modifier, and a delete-tag sweep removes values not asked for. A save
 * that fails partway stores none of its values.
 */
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using Xunit;

namespace SelvaLix.Tests
{
    [Collection("as3")]
    public class LicValServiceTests
    {
        private readonly As3Db db;

        public LicValServiceTests(As3Db db)
        {
            this.db = db;
        }

        /// <summary>
        /// Loads every value of one value set; each test uses its own set number.
        /// </summary>
        private LicValAggregate Load(int set)
        {
            return LicValService.getByQuery(db.ConnStr, "select * from tblLicVal where idxLicValueSet = " + set);
        }

        [Fact]
        public void ChangedValuesAreStoredBesideTheOriginal()
        {
            LicVal lv = new LicVal { idxLicValueSet = 7, Grouptype = 1, ModuleID = "M1", Parttype = 1, LVToken = 1, LVValue = "5" };
            Assert.True(LicValService.saveLicVals(db.ConnStr, new LicValAggregate(new[] { lv })));

            LicVal loaded = Load(7).getValue(1, "", 1, "", 1, false);
            Assert.Equal("5", loaded.getValue());
            // Setting the same value leaves Modifier at 0; only a different value marks it
            // modified.
            loaded.setValue("5");
            Assert.Equal(0, loaded.Modifier);
            loaded.setValue("9");
            Assert.True(LicValService.saveLicVals(db.ConnStr, new LicValAggregate(new[] { loaded })));

            LicVal changed = Load(7)[0];
            // After saving, LVValue still holds the original 5, while getValue returns the new 9.
            Assert.Equal("5", changed.LVValue);
            Assert.Equal(LicVal.ModifierModified, changed.Modifier);
            Assert.Equal("9", changed.getValue());
        }

        [Fact]
        public void SweepDeletesTheValuesNotAskedFor()
        {
            LicValAggregate lvs = new LicValAggregate();
            // getValue with false only looks up and gives null when missing; with true it adds the
            // value, here P1 and P2.
            Assert.Null(lvs.getValue(2, "", 2, "P1", 1, false));
            lvs.getValue(2, "", 2, "P1", 1, true).idxLicValueSet = 8;
            lvs.getValue(2, "", 2, "P2", 1, true).idxLicValueSet = 8;
            Assert.True(LicValService.saveLicVals(db.ConnStr, lvs));

            LicValAggregate loaded = Load(8);
            // setDelTag marks every value, asking for P2 clears its mark, and setDelIfTagged
            // deletes the rest on save, leaving only P2.
            loaded.setDelTag();
            loaded.getValue(2, "", 2, "P2", 1, false);
            loaded.setDelIfTagged();
            Assert.True(LicValService.saveLicVals(db.ConnStr, loaded));

            Assert.Equal("P2", Load(8)[0].Partname);
            Assert.Single(Load(8));
        }

        [Fact]
        public void AFailingSaveStoresNothing()
        {
            Assert.Null(LicValService.getByQuery(As3Db.Missing, "select * from tblLicVal"));
            LicVal tooLong = new LicVal { idxLicValueSet = 9, ModuleID = new string('x', 60) };
            // The second value's 60-character ModuleID makes the save fail, and the first value of
            // the same call is not stored either.
            Assert.False(LicValService.saveLicVals(db.ConnStr, new LicValAggregate(new[] { new LicVal { idxLicValueSet = 9 }, tooLong })));
            Assert.Empty(Load(9));
        }
    }
}
