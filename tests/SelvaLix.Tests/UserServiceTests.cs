/*
 * Saves a user through ASUserService, reloads it with a raw query, changes it and saves again. It
 * then reads the column straight from the database to confirm the update. A query on a missing
 * table must make LoadByQuery return null rather than throw.
 */
using System.Linq;
using MySql.Data.MySqlClient;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using Xunit;

namespace SelvaLix.Tests
{
    [Collection("as3")]
    public class UserServiceTests
    {
        private readonly As3Db db;

        public UserServiceTests(As3Db db)
        {
            this.db = db;
        }

        [Fact]
        public void SavedUserIsLoadedAndUpdated()
        {
            using (MySqlConnection conn = new MySqlConnection(db.ConnStr))
            {
                ASUserService svc = new ASUserService(conn);
                ASUser user = new ASUser { Username = "jdoe", FirstName = "John", IsActive = true, SessionTimeout = 20 };
                Assert.True(svc.Save(user));

                ASUser loaded = svc.LoadByQuery("select * from tblUser where Username = 'jdoe'").Single();
                Assert.Equal("John", loaded.FirstName);
                Assert.Equal(20, loaded.SessionTimeout);
                loaded.LastName = "Doe";
                Assert.True(svc.Save(loaded));
                // db.Scalar bypasses the service; user.idUser is usable because the first Save
                // wrote the new id back into the object.
                Assert.Equal("Doe", db.Scalar("select LastName from tblUser where idUser = " + user.idUser));
            }
        }

        [Fact]
        public void ABadQueryGivesNull()
        {
            using (MySqlConnection conn = new MySqlConnection(db.ConnStr))
            {
                Assert.Null(new ASUserService(conn).LoadByQuery("select * from tblNoSuchTable"));
            }
        }
    }
}
