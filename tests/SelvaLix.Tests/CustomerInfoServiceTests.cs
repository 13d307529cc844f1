/*
 * Tests ASCustomerInfoService on the shared as3 database. A saved customer is read back by company
 * name and address type, and a duplicate name resolves to the customer with more activation links.
 * Deleting a customer also removes its links, and failed reads give null.
 */
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using Xunit;

namespace SelvaLix.Tests
{
    [Collection("as3")]
    public class CustomerInfoServiceTests
    {
        private readonly As3Db db;

        public CustomerInfoServiceTests(As3Db db)
        {
            this.db = db;
        }

        /// <summary>
        /// Saves a customer of address type 1 with a fixed city and Newsletter2 set; save fills
        /// idCustomerInfo.
        /// </summary>
        private ASCustomerInfo SaveCustomer(string company)
        {
            ASCustomerInfo ci = new ASCustomerInfo { AddressType = 1, CompanyName = company, City = "Town", Newsletter2 = true };
            Assert.True(ASCustomerInfoService.save(db.ConnStr, ci));
            return ci;
        }

        [Fact]
        public void SavedCustomerIsReadByName()
        {
            ASCustomerInfo ci = SaveCustomer("Single Ltd");

            ASCustomerInfo loaded = ASCustomerInfoService.readByName(db.ConnStr, "Single Ltd", 1);
            Assert.Equal(ci.idCustomerInfo, loaded.idCustomerInfo);
            Assert.Equal("Town", loaded.City);
            Assert.True(loaded.Newsletter2);
            // The same name with address type 2 finds nothing, so the type is part of the lookup.
            Assert.Null(ASCustomerInfoService.readByName(db.ConnStr, "Single Ltd", 2));
        }

        [Fact]
        public void OfTwoCustomersWithTheSameNameTheOneWithMoreActivationsIsRead()
        {
            SaveCustomer("Twin Ltd");
            ASCustomerInfo linked = SaveCustomer("Twin Ltd");
            Assert.NotNull(ASCustomerInfoService.readByName(db.ConnStr, "Twin Ltd", 1));
            // Linking only the second customer to an activation makes it the one readByName
            // returns.
            db.Exec("insert into tblCustomerInfoWASActivation (idxCustomerInfo, idxWASActivation) values (" + linked.idCustomerInfo + ", 1)");

            Assert.Equal(linked.idCustomerInfo, ASCustomerInfoService.readByName(db.ConnStr, "Twin Ltd", 1).idCustomerInfo);
        }

        [Fact]
        public void DeletingACustomerRemovesItsLinks()
        {
            ASCustomerInfo ci = SaveCustomer("Gone Ltd");
            db.Exec("insert into tblCustomerInfoWASActivation (idxCustomerInfo, idxWASActivation) values (" + ci.idCustomerInfo + ", 1)");

            ASCustomerInfoService.deleteCustomer(db.ConnStr, ci.idCustomerInfo);

            Assert.Null(ASCustomerInfoService.readByName(db.ConnStr, "Gone Ltd", 1));
            // count(*) comes back as a long, hence 0L.
            Assert.Equal(0L, db.Scalar("select count(*) from tblCustomerInfoWASActivation where idxCustomerInfo = " + ci.idCustomerInfo));
        }

        [Fact]
        public void ReadingWithoutDatabaseGivesNull()
        {
            Assert.Null(ASCustomerInfoService.readByName(As3Db.Missing, "Any", 1));
            // A query on a table that does not exist also gives null rather than throwing.
            Assert.Null(ASCustomerInfoService.getByQuery(db.ConnStr, "select * from tblNoSuchTable"));
        }
    }
}
