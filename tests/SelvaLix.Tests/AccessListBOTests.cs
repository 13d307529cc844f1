/*
 * Saves an access list and its items through the services on one connection. It then finds the
 * list by name in an AccessListsBO and loads its items back from the database.
 */
using MySql.Data.MySqlClient;
using SelvaLix.Domain.BObjects;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using Xunit;

namespace SelvaLix.Tests
{
    [Collection("as3")]
    public class AccessListBOTests
    {
        private readonly As3Db db;

        public AccessListBOTests(As3Db db)
        {
            this.db = db;
        }

        [Fact]
        public void ItemsOfTheListAreLoadedAndListsFoundByName()
        {
            AccessListBO bo = new AccessListBO();
            bo.AccessList.Name = "ValidIPAddresses";
            bo.AccessListItems.AddValue("10.0.0.1");
            bo.AccessListItems.AddValue("10.0.0.2");
            using (MySqlConnection conn = new MySqlConnection(db.ConnStr))
            {
                Assert.True(new AccessListService(conn).Save(bo.AccessList));
                AccessListItemService itemSvc = new AccessListItemService(conn);
                foreach (AccessListItem item in bo.AccessListItems)
                {
                    // Each item takes the list's id, which saving the list fills in, so the list
                    // must be saved before its items.
                    item.idxAccessList = bo.AccessList.idAccessList;
                    Assert.True(itemSvc.Save(item));
                }
            }
            // A row under the next list id checks that loading takes only this list's items.
            db.Exec("insert into tblAccessListItem (idxAccessList, Value) values (" + (bo.AccessList.idAccessList + 1) + ", 'other')");

            AccessListsBO lists = new AccessListsBO { new AccessListBO { AccessList = new AccessList { Name = "Other" } }, new AccessListBO { AccessList = bo.AccessList } };
            AccessListBO found = lists["ValidIPAddresses"];
            Assert.True(found.loadAccessListItems(db.ConnStr));
            Assert.Equal(new[] { "10.0.0.1", "10.0.0.2" }, new[] { found.AccessListItems[0].Value, found.AccessListItems[1].Value });
            Assert.Null(lists["Missing"]);
            // With As3Db.Missing as the connection string, loading returns false.
            Assert.False(found.loadAccessListItems(As3Db.Missing));
        }
    }
}
