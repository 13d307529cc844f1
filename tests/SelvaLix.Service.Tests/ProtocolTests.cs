/*
 * Round-trips client parameters: an ASRPs message encoded with a key derived from the project
 * password unpacks to the same parameters under that project, while unpacking under a project with
 * another password returns 3065.
 */
using SelvaLix.service;
using Xunit;

namespace SelvaLix.Service.Tests
{
    [Collection("svc")]
    public class ProtocolTests
    {
        public ProtocolTests(ServiceDb db)
        {
        }

        [Fact]
        public void EncodedClientParametersUnpackOnlyWithTheProjectPassword()
        {
            WebProject proj = ASConfiguration.Projects.getProject("TestPrj");
            ASRPs sent = new ASRPs((int)EnumControltype.ct_Win, proj);
            sent.Requesttype = "11";
            sent.RPW = "rpw";
            sent.setParam("PN", "TestPrj");
            // The encoding key is LPUtils.getWinPw4 of the project password, and the receiver is
            // built for the same project.
            string coded = sent.getAsEncodedString(LPUtils.getWinPw4(proj.ProjectPassword));

            ASRPs received = new ASRPs((int)EnumControltype.ct_Win, proj);
            Assert.Equal(0, received.unpackParams(coded));
            Assert.Equal("TestPrj", received.getParam("PN"));

            // The same encoded text is given to a project whose password differs.
            WebProject other = new WebProject { ProjectPassword = "other", TicketValidMinutes = 60 };
            Assert.Equal(3065, new ASRPs((int)EnumControltype.ct_Win, other).unpackParams(coded));
        }
    }
}
