using System;
using SelvaLix.Impl;
using Xunit;

namespace SelvaLix.Tests
{
    /// <summary>
    /// DatabaseUpdater.CheckDatabaseForEE on fresh databases made from db/AS3.sql (its own, since
    /// the updater changes the schema).
    /// </summary>
    public class DatabaseUpdaterTests
    {
        [Fact]
        public void RunsFromEmptyVersionTableToLastVersion()
        {
            using (As3Db db = new As3Db())
            {
                Assert.True(DatabaseUpdater.CheckDatabaseForEE(db.ConnStr));
                Assert.Equal(60021, Convert.ToInt32(db.Scalar("select max(versionno) from tblVersion")));
                Assert.True(Convert.ToInt32(db.Scalar("select count(*) from tblGeoLocationData")) > 0);
                Assert.Equal(1L, db.Scalar("select count(*) from tblUser where Username = 'supervisor'"));

                // A second run starts at the stored version and adds no step.
                Assert.True(DatabaseUpdater.CheckDatabaseForEE(db.ConnStr));
                Assert.Equal(16L, db.Scalar("select count(*) from tblVersion"));
            }
        }

        [Fact]
        public void ReturnsFalseWhenAStepFails()
        {
            using (As3Db db = new As3Db())
            {
                // Step 6.0.13 alters tblNotice.
                db.Exec("drop table tblNotice");
                Assert.False(DatabaseUpdater.CheckDatabaseForEE(db.ConnStr));
            }
        }
    }
}
