/*
 * Tests that the licence stays basic and refuses any serial. It also tests that RegisterServer,
 * run against a local address after a company row is inserted, leaves result 3015 and zero
 * licensed users in CPConfiguration.
 */
using System.Threading;
using SelvaLix.service;
using Xunit;

namespace SelvaLix.Service.Tests
{
    [Collection("svc")]
    public class LicenceTests
    {
        private readonly ServiceDb db;

        public LicenceTests(ServiceDb db)
        {
            this.db = db;
        }

        [Fact]
        public void OnPremiseLicenceRefusesSerialAndStaysBasic()
        {
            ASConfiguration.ObtainLicenceInfo();

            Assert.True(ASConfiguration.BasicLicense);
            Assert.NotEqual(0, ASConfiguration.ApplyNewSerial("ANY-SERIAL"));
            Assert.True(ASConfiguration.BasicLicense);
        }

        [Fact]
        public void RegisterServerRefusesCustomerPortal()
        {
            db.Exec("INSERT INTO tblCompanyInformation (CompanyName, HostingID) VALUES ('Test Company', 'H-4711')");
            // A background thread cannot keep the test process alive if Main does not return. The
            // half-second sleep gives Main time to set the CPConfiguration values read below.
            new Thread(() => RegisterServer.Program.Main(new[] { "http://127.0.0.1:18093/00000000/" })) { IsBackground = true }.Start();
            Thread.Sleep(500);

            Assert.Equal(3015, CPConfiguration.getCPResultcode());
            Assert.Equal(0, CPConfiguration.getCPLicensedNoOfUsers());
        }
    }
}
