/*
 * Tests the field-definition collections against a MySQL table. Items declares tblItem's columns,
 * New creates items bound to the collection, and storeCollInDB and readCollFromDB write and read
 * the whole collection through an SJDBProperty on the test database. xUnit builds a new instance,
 * and so a new TestDb, for each test, and Dispose releases it afterwards.
 */
using System;
using PelteLin.NET;
using PelteLinMySQL.NET;
using Xunit;
using SJDBProperty = PelteLin.NET.SJDBProperty;
using PelteLinObject = PelteLin.NET.PelteLinObject;
using PelteLinObjects = PelteLin.NET.PelteLinObjects;

namespace PelteLin.Tests
{
    public class PelteLinObjectsTests : IDisposable
    {
        public class Item : PelteLinObject
        {
        }

        public class Items : PelteLinObjects
        {
            public Items() : base(typeof(Item))
            {
                FieldDefs.Tablename = "tblItem";
                // idItem is marked as the auto-increment key; after a store, the items carry the
                // id the database assigned.
                FieldDefs.add("idItem", (int)DBTypes.DBInteger, (int)FieldDefs.DBPK_Autoinc, false);
                // Name's length of 5 is shorter than the varchar(20) column, so "first-too-long"
                // is stored and read back as "first".
                FieldDefs.add("Name", (int)DBTypes.DBString, 1, false, 5);
                FieldDefs.add("Note", (int)DBTypes.DBString, 1, true, 200);
                FieldDefs.add("Active", (int)DBTypes.DBBoolean, 1, true);
                FieldDefs.add("Valid", (int)DBTypes.DBDateTime, 1, true);
                FieldDefs.add("Created", (int)DBTypes.DBDateTime, 1, true);
            }

            public Item New(string name)
            {
                Item item = new Item();
                // The item is given this collection before any field is looked up by name.
                item.initObject(this);
                item.getFieldByName("Name").AsString = name;
                // Adding the item to the collection is what makes storeCollInDB write it.
                Add(item);
                return item;
            }
        }

        private readonly TestDb db = new TestDb(@"create table tblItem (idItem int auto_increment primary key,
            Name varchar(20) not null unique, Note varchar(200) null, Active tinyint(1) null, Valid datetime null,
            Created datetime not null default current_timestamp)");

        public void Dispose() => db.Dispose();

        [Fact]
        public void StoresNewRowsAndReadsThemBack()
        {
            SJDBProperty dbp = new SJDBProperty("", db.ConnStr);
            Items items = new Items();
            // The apostrophe and backslash must round trip unchanged.
            items.New("first-too-long").getFieldByName("Note").AsString = @"it's C:\dir";
            Item second = items.New("two");
            second.getFieldByName("Active").AsBoolean = true;
            second.getFieldByName("Valid").AsDate = new DateTime(2024, 5, 1, 13, 45, 0);
            Assert.True(items.storeCollInDB(dbp));
            Assert.True(second.getFieldByName("idItem").AsInteger > 0);

            Items read = new Items();
            Assert.True(read.readCollFromDB(dbp, "select * from tblItem order by idItem"));
            Assert.Equal(2, read.Count);
            Item first = (Item)read[0];
            Assert.Equal("first", first.getFieldByName("Name").AsString);
            Assert.Equal(@"it's C:\dir", first.getFieldByName("Note").AsString);
            Assert.True(first.getFieldByName("Valid").Null);
            // Created was never set, yet it comes back filled by the column's current_timestamp
            // default.
            Assert.False(first.getFieldByName("Created").Null);
            Assert.Equal(second.IDString, ((Item)read[1]).IDString);
            Assert.True(((Item)read[1]).getFieldByName("Active").AsBoolean);
            Assert.Equal(new DateTime(2024, 5, 1, 13, 45, 0), ((Item)read[1]).getFieldByName("Valid").AsDate);
        }

        [Fact]
        public void UpdatesOnlyChangedColumnsAndDeletes()
        {
            SJDBProperty dbp = new SJDBProperty("", db.ConnStr);
            Items items = new Items();
            items.New("a");
            items.New("b");
            Assert.True(items.storeCollInDB(dbp));
            // An outside change to Note that the items know nothing about.
            Assert.True(dbp.execQuery("update tblItem set Note = 'outside' where Name = 'a'"));

            ((Item)items[0]).getFieldByName("Name").AsString = "a2";
            ((Item)items[1]).deleteMe();
            // One store both renames "a" and deletes "b".
            Assert.True(items.storeCollInDB(dbp));
            // The deleted item leaves the collection as well as the table.
            Assert.Single(items);
            Assert.Equal(1, dbp.getInt("select count(*) as anz from tblItem", "anz"));
            // Note keeps the outside value, so the update wrote only the changed Name.
            Assert.Equal("outside", dbp.getStr("select Note from tblItem where Name = 'a2'", "Note"));
        }

        [Fact]
        public void ErrorsAreReportedAndRolledBack()
        {
            SJDBProperty dbp = new SJDBProperty("", db.ConnStr);
            Assert.False(new Items().readCollFromDB(dbp, "select * from tblMissing"));

            Items items = new Items();
            items.New("dup");
            // Both items are named "dup", which the unique key on Name refuses.
            items.New("dup");
            dbp.startTransaction();
            Assert.False(items.storeCollInDB(dbp));
            // Rolling back removes the first "dup" the failed store had inserted, so the table
            // stays empty.
            dbp.rollback();
            dbp.close();
            Assert.Equal(0L, db.Scalar("select count(*) from tblItem"));

            // For a missing table, execQuery reports -1 rather than throwing.
            Assert.Equal(-1, SWUtilMySql.execQuery(db.ConnStr, "update tblMissing set x = 1"));
            // The table is empty, so the given default of -7 comes back.
            Assert.Equal(-7, SWUtilMySql.getIntegerByQuery(db.ConnStr, "select idItem from tblItem", "idItem", -7));
            Assert.False(SWUtilMySql.existsRecord(db.ConnStr, "select * from tblItem"));
        }
    }
}
