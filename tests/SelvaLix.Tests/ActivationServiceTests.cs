/*
 * Exercises ASActivationService on the shared as3 database: saving and reading activations,
 * claiming a serial for a portal owner with addSerialInCP, and listing an owner's activations
 * together with those of linked addresses. Each test uses its own key so shared rows do not
 * collide.
 */
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using Xunit;

namespace SelvaLix.Tests
{
    [Collection("as3")]
    public class ActivationServiceTests
    {
        private readonly As3Db db;

        public ActivationServiceTests(As3Db db)
        {
            this.db = db;
        }

        /// <summary>
        /// Saves an activation with Tries 1 for project Prj; save fills idWASActivation on the
        /// object.
        /// </summary>
        private ASActivation SaveActivation(string key)
        {
            ASActivation act = new ASActivation { Projectname = "Prj", ModuleID = "M1", Keytype = 1, Entrykey = key, Tries = 1 };
            Assert.True(ASActivationService.save(db.ConnStr, act));
            return act;
        }

        [Fact]
        public void SavedActivationIsFoundByKeyAndId()
        {
            ASActivation act = SaveActivation("KEY-SAVE");

            Assert.True(act.idWASActivation > 0);
            ASActivation loaded = ASActivationService.getByID(db.ConnStr, act.idWASActivation);
            Assert.Equal("KEY-SAVE", loaded.Entrykey);
            Assert.Equal(1, loaded.Tries);
            // MaxTries was never set, so it reads back as null.
            Assert.Null(loaded.MaxTries);
            Assert.Single(ASActivationService.getByKey(db.ConnStr, "KEY-SAVE", "Prj"));
        }

        [Fact]
        public void ClaimingASerialStoresTheOwnerAndRefusesAnotherOne()
        {
            ASActivation act = SaveActivation("KEY-CLAIM");

            Assert.Equal(0, ASActivationService.addSerialInCP(db.ConnStr, "owner@x.test", "KEY-CLAIM", "Prj"));
            Assert.Equal("owner@x.test", ASActivationService.getByID(db.ConnStr, act.idWASActivation).CPEMail);
            // Claiming again with the same owner in different letter case still gives 0; only a
            // different address gets 3010.
            Assert.Equal(0, ASActivationService.addSerialInCP(db.ConnStr, "OWNER@x.test", "KEY-CLAIM", "Prj"));
            Assert.Equal(3010, ASActivationService.addSerialInCP(db.ConnStr, "other@x.test", "KEY-CLAIM", "Prj"));
        }

        [Fact]
        public void UnknownSerialIsNotClaimed()
        {
            Assert.Equal(3015, ASActivationService.addSerialInCP(db.ConnStr, "owner@x.test", "NO-SUCH-KEY", "Prj"));
        }

        [Fact]
        public void ClaimWithoutDatabaseFails()
        {
            // Without a usable database the claim returns 3999 and save returns false.
            Assert.Equal(3999, ASActivationService.addSerialInCP(As3Db.Missing, "owner@x.test", "KEY", "Prj"));
            Assert.False(ASActivationService.save(As3Db.Missing, new ASActivation()));
        }

        [Fact]
        public void PortalListsActivationsOfTheOwnerAndOfConfirmedLinkedAddresses()
        {
            Assert.True(ASProjectService.save(db.ConnStr, new ASProject { Projectname = "CPPrj", VisibleInCP = true }));
            ASActivation own = new ASActivation { Projectname = "CPPrj", Entrykey = "CP-OWN", CPEMail = "cpowner@x.test" };
            ASActivation linked = new ASActivation { Projectname = "CPPrj", Entrykey = "CP-LINKED", CPEMail = "cplinked@x.test" };
            Assert.True(ASActivationService.save(db.ConnStr, own));
            Assert.True(ASActivationService.save(db.ConnStr, linked));
            // The link starts unconfirmed, so only the owner's own activation is listed at first.
            LinkedEMailAddress lem = LinkedEMailAddressService.addLinkedEMail(db.ConnStr, "cpowner@x.test", "cplinked@x.test");

            Assert.Single(ASActivationService.getForCPEMail(db.ConnStr, "cpowner@x.test"));
            lem.EmailConfirmed = true;
            Assert.True(LinkedEMailAddressService.save(db.ConnStr, lem));
            // Once the link is confirmed and saved, the linked address's activation is listed too,
            // here filtered by project CPPrj.
            Assert.Equal(2, ASActivationService.getForCPEMail(db.ConnStr, "cpowner@x.test", "CPPrj").Count);
        }
    }
}
