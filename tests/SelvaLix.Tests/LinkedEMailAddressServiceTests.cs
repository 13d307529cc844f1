/*
 * Tests LinkedEMailAddressService on the shared as3 database. A link is added unconfirmed and
 * active with an invitation time, and adding it again returns the same row. Only confirmed links
 * are counted, duplicates make getLinkedEMail return null, and without a database nothing is
 * added.
 */
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using Xunit;

namespace SelvaLix.Tests
{
    [Collection("as3")]
    public class LinkedEMailAddressServiceTests
    {
        private readonly As3Db db;

        public LinkedEMailAddressServiceTests(As3Db db)
        {
            this.db = db;
        }

        [Fact]
        public void AddedLinkIsUnconfirmedAndReused()
        {
            LinkedEMailAddress lem = LinkedEMailAddressService.addLinkedEMail(db.ConnStr, "p1@x.test", "l1@x.test");

            Assert.True(lem.idLinkedEMailAddress > 0);
            // The lookup uses upper-case letters and still finds the row, so addresses are matched
            // regardless of case.
            LinkedEMailAddress loaded = LinkedEMailAddressService.getLinkedEMail(db.ConnStr, "P1@x.test", "L1@x.test");
            Assert.Equal(lem.idLinkedEMailAddress, loaded.idLinkedEMailAddress);
            Assert.False(loaded.EmailConfirmed);
            Assert.True(loaded.IsActiveLinkedEmail);
            Assert.NotNull(loaded.InvitationTime);
            Assert.Equal(lem.idLinkedEMailAddress, LinkedEMailAddressService.addLinkedEMail(db.ConnStr, "p1@x.test", "l1@x.test").idLinkedEMailAddress);
        }

        [Fact]
        public void OnlyConfirmedLinksAreCounted()
        {
            LinkedEMailAddressService.addLinkedEMail(db.ConnStr, "p2@x.test", "l2@x.test");
            LinkedEMailAddress confirmed = LinkedEMailAddressService.addLinkedEMail(db.ConnStr, "p3@x.test", "l2@x.test");
            confirmed.EmailConfirmed = true;
            Assert.True(LinkedEMailAddressService.save(db.ConnStr, confirmed));

            // Two links point to the same linked address, and only the confirmed one counts; the
            // lookup again ignores case.
            Assert.Equal(1, LinkedEMailAddressService.getNoOfConfirmedForLinkedEMail(db.ConnStr, "L2@x.test"));
        }

        [Fact]
        public void DuplicateLinksAreNotReturnedAndADeletedLinkIsGone()
        {
            LinkedEMailAddress first = LinkedEMailAddressService.addLinkedEMail(db.ConnStr, "p4@x.test", "l4@x.test");
            // A second identical row is inserted directly, and with two matches getLinkedEMail
            // returns null.
            db.Exec("insert into tblLinkedEMailAddress (PrimaryEmail, LinkedEmail) values ('p4@x.test', 'l4@x.test')");
            Assert.Null(LinkedEMailAddressService.getLinkedEMail(db.ConnStr, "p4@x.test", "l4@x.test"));

            // The extra row is removed first, so deleting the first link leaves no match.
            db.Exec("delete from tblLinkedEMailAddress where idLinkedEMailAddress <> " + first.idLinkedEMailAddress + " and PrimaryEmail = 'p4@x.test'");
            Assert.True(LinkedEMailAddressService.delete(db.ConnStr, first));
            Assert.Null(LinkedEMailAddressService.getLinkedEMail(db.ConnStr, "p4@x.test", "l4@x.test"));
        }

        [Fact]
        public void WithoutDatabaseNoLinkIsAdded()
        {
            Assert.Null(LinkedEMailAddressService.addLinkedEMail(As3Db.Missing, "p5@x.test", "l5@x.test"));
        }
    }
}
