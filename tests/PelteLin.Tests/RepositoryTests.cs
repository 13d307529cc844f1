/*
 * Tests a Dapper-based Repository against a MariaDB database of its own. xUnit builds a new
 * RepositoryTests for each fact, so every fact gets a fresh TestDb with tblWidget, which Dispose
 * drops again. The two Entity subclasses record a property's name in _changedAttributes only when
 * its setter gets a different value. The facts check what Save does with that list: it fills the
 * key, clears the list, writes only the changed columns, and keeps the list when the insert fails.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using MySql.Data.MySqlClient;
using PelteLin.NET.Dapper.Attributes;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using PelteLin.NET.Dapper.Domain.Entities;
using Xunit;

namespace PelteLin.Tests
{
    public class RepositoryTests : IDisposable
    {
        /// <summary>
        /// Setting the same value twice marks nothing, because each setter adds the name only when
        /// the value differs.
        /// </summary>
        public class Widget : Entity
        {
            private int _idWidget;
            private string _name;
            private string _note;

            public Widget()
            {
                _tablename = "tblWidget";
            }

            /// <summary>
            /// The key's setter records no change, so loading or filling idWidget never puts it
            /// into ChangedAttributes.
            /// </summary>
            [Key]
            [Editable(false)]
            public int idWidget { get { return _idWidget; } set { _idWidget = value; } }

            [Database(NotNull = true)]
            public string Name { get { return _name; } set { if (_name != value) { _name = value; _changedAttributes.Add("Name"); } } }

            public string Note { get { return _note; } set { if (_note != value) { _note = value; _changedAttributes.Add("Note"); } } }
        }

        /// <summary>
        /// TestDb creates no tblPrice; CreatedTableKeepsAmountsAndRatesAsSaved makes it with
        /// repo.CreateTable&lt;Price&gt;, so its column types come from the repository's mapping of
        /// decimal and double.
        /// </summary>
        public class Price : Entity
        {
            private int _idPrice;
            private decimal _amount;
            private double _rate;

            public Price()
            {
                _tablename = "tblPrice";
            }

            [Key]
            [Editable(false)]
            public int idPrice { get { return _idPrice; } set { _idPrice = value; } }

            public decimal Amount { get { return _amount; } set { if (_amount != value) { _amount = value; _changedAttributes.Add("Amount"); } } }

            public double Rate { get { return _rate; } set { if (_rate != value) { _rate = value; _changedAttributes.Add("Rate"); } } }
        }

        private readonly TestDb db = new TestDb(
            "create table tblWidget (idWidget int auto_increment primary key, Name varchar(40) not null, Note varchar(200) null)");

        public void Dispose() => db.Dispose();

        [Fact]
        public void SavesLoadsAndUpdatesOnlyChangedColumns()
        {
            using (MySqlConnection conn = new MySqlConnection(db.ConnStr))
            {
                conn.Open();
                Repository repo = new Repository(conn);
                // The initializer sets Name and Note, so both are listed as changed before the
                // first Save.
                Widget w = new Widget { Name = "gear", Note = "new" };
                Assert.True(repo.Save(w));
                Assert.True(w.idWidget > 0);
                Assert.Empty(w.ChangedAttributes);

                Widget loaded = repo.LoadByQuery<Widget>("select * from tblWidget where idWidget = @id", null, new { id = w.idWidget }).Single();
                Assert.Equal("new", loaded.Note);
                // Note is changed behind the repository's back. Only Name is then set, so
                // again.Note still reading "outside" shows that the update wrote Name alone;
                // writing every column would have put "new" back.
                new MySqlCommand("update tblWidget set Note = 'outside'", conn).ExecuteNonQuery();
                loaded.Name = "cog";
                Assert.True(repo.Save(loaded));

                Widget again = repo.LoadAll<Widget>().Single();
                Assert.Equal("cog", again.Name);
                Assert.Equal("outside", again.Note);
            }
        }

        [Fact]
        public void CreatedTableKeepsAmountsAndRatesAsSaved()
        {
            using (MySqlConnection conn = new MySqlConnection(db.ConnStr))
            {
                conn.Open();
                Repository repo = new Repository(conn);
                repo.CreateTable<Price>();
                // Both values must come back exactly, e.g. 123456.78 needs two decimal places and
                // 0.123456789 a double column, not a rounded or single-precision one.
                Assert.True(repo.Save(new Price { Amount = 123456.78m, Rate = 0.123456789 }));
                Price loaded = repo.LoadAll<Price>().Single();
                Assert.Equal(123456.78m, loaded.Amount);
                Assert.Equal(0.123456789, loaded.Rate);
            }
        }

        [Fact]
        public void FailedInsertReturnsFalseAndKeepsTheChanges()
        {
            using (MySqlConnection conn = new MySqlConnection(db.ConnStr))
            {
                conn.Open();
                // Name stays null, which the not-null Name column refuses, so the insert fails.
                Widget w = new Widget { Note = "no name" };
                Assert.False(new Repository(conn).Save(w));
                Assert.Equal(0, w.idWidget);
                Assert.Contains("Note", w.ChangedAttributes);
                // Compared with 0L because MySQL returns COUNT(*) as BIGINT.
                Assert.Equal(0L, db.Scalar("select count(*) from tblWidget"));
            }
        }
    }
}
