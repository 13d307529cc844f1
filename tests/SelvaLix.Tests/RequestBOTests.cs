/*
 * Stores requests through LPRequest.protocolRequest and checks how ASRequestBO and ASSlotBO use
 * them. A request reloaded by id rebuilds an LPAdvRequest with its installation codes. A slot
 * matches a new request by codes, else optionally by host name. Each Request call stores a new row
 * under project "P" and entry key "RB-KEY".
 */
using System.Collections;
using MySql.Data.MySqlClient;
using SelvaLix.Domain.BObjects;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using SelvaLix.service;
using Xunit;

namespace SelvaLix.Tests
{
    [Collection("as3")]
    public class RequestBOTests
    {
        private readonly As3Db db;

        public RequestBOTests(As3Db db)
        {
            this.db = db;
        }

        private ASRequestBO Request(string codes, string host)
        {
            ASRequestBO bo = new LPRequest { Projectname = "P", EntryKey = "RB-KEY", InstCodes = codes, Hostname = host }.protocolRequest(db.ConnStr, "10.0.0.1", 1);
            Assert.NotNull(bo);
            return bo;
        }

        [Fact]
        public void StoredRequestIsRebuiltWithItsInstallationCodes()
        {
            // The new wrapper holds only the reloaded row, so the codes in the result, including
            // the empty middle one in "A;;C", must survive storage and rebuilding.
            ASRequestBO stored = new ASRequestBO { request = ASRequestService.getByQuery(db.ConnStr, "SELECT * FROM tblWASRequest WHERE idWASRequest = " + Request("A;;C", "h").request.idWASRequest)[0] };

            LPAdvRequest adv = stored.buildLPAdvResult(22, db.ConnStr);

            Assert.Equal("A;;C", adv.InstCodes);
            Assert.Equal(22, adv.Requesttype);
            Assert.Equal("RB-KEY", adv.EntryKey);
        }

        [Fact]
        public void SlotIsRecognisedByInstallationCodesElseByHostName()
        {
            ASSlotBO slotBO = new ASSlotBO { slot = new ASActivationSlot { idxRequestForInstcodes = Request("A;B", "host1").request.idWASRequest, Hostname = "host1" } };
            using (MySqlConnection conn = new MySqlConnection(db.ConnStr))
            {
                Assert.True(slotBO.LoadRequestAndInstcodes(new ASRequestService(conn), new ASInstCodeService(conn)));
            }
            ArrayList none = new ArrayList();

            // 1 means the codes matched, here despite "a" versus "A"; 2 means only the host name
            // matched, also ignoring case; 0 comes when the last argument turns the host fallback
            // off or the list passed in holds 2.
            Assert.Equal(1, slotBO.matchesRequestWithType(Request("a;B", "other"), none, 0, false, true));
            Assert.Equal(2, slotBO.matchesRequestWithType(Request("X;Y", "HOST1"), none, 0, false, true));
            Assert.Equal(0, slotBO.matchesRequestWithType(Request("X;Y", "host1"), none, 0, false, false));
            Assert.Equal(0, slotBO.matchesRequestWithType(Request("A;Y", "other"), new ArrayList { 2 }, 0, false, true));
        }
    }
}
