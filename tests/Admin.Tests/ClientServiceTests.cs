/*
 * Exercises the licensing web service end to end against its own admin app and database. The
 * ClientApp fixture seeds every project before the first request and is shared by all tests here,
 * so each test uses its own entry keys. Tests send SOAP 1.1 envelopes to jobservice.asmx through
 * Soap. Requests go either as plain elements built by Request, or as packed parameter strings
 * built by Pack or PackWithSid and posted through ASReq; packed answers are decoded by Unpack.
 * Serials come from the admin page via Serial, and results are confirmed with direct SQL on the
 * shared database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;
using PelteLinMySQL.NET;
using SelvaLix.service;
using Xunit;

namespace Admin.Tests
{
    /// <summary>
    /// An app of its own whose project is configured for the client calls before the app first
    /// reads its projects: a project password, reactivation on the same host, one module with a
    /// secure key for key generation.
    /// </summary>
    public sealed class ClientApp : IDisposable
    {
        /// <summary>
        /// Pack codes parameters with this password; a string coded with any other password gets an
        /// empty answer.
        /// </summary>
        public const string Password = "pw-client";
        public AdminApp App { get; } = new AdminApp();

        public ClientApp()
        {
            // The UPDATE has no WHERE, so every project gets these settings. CheckLicenceDays = 30
            // is why the tests expect the next validation to start with today's date plus 30 days.
            App.Exec("UPDATE tblProject SET ProjectPassword = @p0, TicketValidMinutes = 60, AllowReactivation = 1, UseHostnameMatching = 1, CheckLicenceDays = 30", Password);
            // The four statements must run in this order, because each INSERT reads the ids
            // written by the one before it. This one gives each project one main licence.
            App.Exec("INSERT INTO tblPLicence (idxProject, IsMain, ProjectName, ProjectSecureKey) SELECT idProject, 1, Projectname, '0123456789ABCDEF0123' FROM tblProject");
            // Attaches module MOD1 to every licence. The tests that look up MOD1 expect code 0
            // because of this row.
            App.Exec("INSERT INTO tblPModule (idxPLicence, ModuleID, ModuleName, Value, WebActivation) SELECT idPLicence, 'MOD1', 'Module one', '1', 3 FROM tblPLicence");
            // Key-generation rows for MOD1 per project and licence. The MOD2 test inserts the same
            // pair of rows (module and key-gen) before expecting MOD2 to be known.
            App.Exec("INSERT INTO tblPKeyGenConf (idxProject, idxPLicence, ModuleID, KeyForModuleID) SELECT idxProject, idPLicence, 'MOD1', 0 FROM tblPLicence");
        }

        public void Dispose()
        {
            App.Dispose();
        }
    }

    /// <summary>
    /// IClassFixture gives all tests of this class one ClientApp. Rows written by one test stay
    /// visible to the others, whatever order the tests run in.
    /// </summary>
    public class ClientServiceTests : IClassFixture<ClientApp>
    {
        /// <summary>
        /// Namespace of the service's operation, parameter and result elements. Requests are built
        /// in it, and answers are searched in it.
        /// </summary>
        private static readonly XNamespace Ns = "http://www.mirage-systems.de/";
        private readonly ClientApp client;

        public ClientServiceTests(ClientApp client)
        {
            this.client = client;
        }

        // Calls an operation of jobservice.asmx over SOAP 1.1; the result element.
        private XElement Soap(string op, XElement[] args)
        {
            // The body holds one element named after the operation, with the given arguments as
            // its children.
            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
            XDocument env = new XDocument(new XElement(soap + "Envelope", new XElement(soap + "Body", new XElement(Ns + op, args))));
            using (HttpClient http = client.App.NewClient())
            {
                StringContent body = new StringContent(env.ToString(), Encoding.UTF8, "text/xml");
                // An ASMX service picks the operation from this quoted SOAPAction value, so it
                // must match op.
                body.Headers.Add("SOAPAction", "\"http://www.mirage-systems.de/" + op + "\"");
                HttpResponseMessage res = http.PostAsync("jobservice.asmx", body).Result;
                // Single() throws unless exactly one op+"Result" element comes back. A SOAP fault
                // or an empty page therefore fails the test at this point.
                return XDocument.Parse(res.Content.ReadAsStringAsync().Result).Descendants(Ns + op + "Result").Single();
            }
        }

        /// <summary>
        /// The defaults pc-1 and a hex system id are the ones the service accepts. Passing the
        /// non-hex "NO-HEX" instead yields 3998.
        /// </summary>
        private XElement Request(string op, string project, string key, string module, string host = "pc-1", string sysid = "1A2B3C4D")
        {
            return Soap(op, new[] { new XElement(Ns + "request", new XElement(Ns + "Projectname", project), new XElement(Ns + "Modulename", module),
                new XElement(Ns + "EntryKey", key), new XElement(Ns + "SystemID", sysid), new XElement(Ns + "Hostname", host)) });
        }

        // A serial of module MOD1 made on CreateSerialnumber.aspx; its key.
        private string Serial(string maxTries, bool locked)
        {
            using (HttpClient http = client.App.NewClient())
            {
                // The admin page needs a logged-in session. The GET fetches the page's current
                // form state before Post sends the chosen values.
                AdminApp.Login(http, "admin", AdminApp.AdminPassword);
                Dictionary<string, string> form = new Dictionary<string, string> { { "ctl00$hfBtnAction", "save" }, { "ddlProjects", "DemoProject" },
                    { "ddlModules", "MOD1" }, { "tbNumberOfSNs", "1" }, { "tbAmount", "1" }, { "tbMaxTries", maxTries } };
                if (locked)
                {
                    // An unchecked box is simply left out of the form, so only the locked case
                    // adds the field.
                    form["chkIsLocked"] = "on";
                }
                // Returns the text of lblKeys. With tbNumberOfSNs = 1, that is the single new
                // serial key.
                return KeysApp.Text(KeysApp.Post(http, "CreateSerialnumber.aspx", http.GetStringAsync("CreateSerialnumber.aspx").Result, form), "lblKeys");
            }
        }

        // A client's ticket: the time scrambled with the ticket key.
        private static XElement Ticket(string key = "CHANGE_ME_TICKET_KEY")
        {
            // Scrambles the current local time with the given key. The default key is the one the
            // service accepts; "other" is refused with 3014 in the tests below.
            return new XElement(Ns + "ticket", SWUtil.scrambleTimestamp(DateTime.Now, key, 5));
        }

        private static string Field(XElement result, string name)
        {
            // Casting an XElement to string yields null when the element is missing, so an absent
            // field fails an Assert.Equal instead of throwing.
            return (string)result.Element(Ns + name);
        }

        [Fact]
        public void ChkLicForANewEntryKeyCreatesTheLicenceEntry()
        {
            // ChkLic takes its request as a JSON string and answers in JSON. A NextCheck beginning
            // with "20" is a year-based date.
            string json = (string)Soap("ChkLic", new[] { new XElement(Ns + "reqjson", "{\"Projectname\":\"DemoProject\",\"EntryKey\":\"CHK-1\",\"SysId\":\"1A2B3C4D\"}") });
            Assert.StartsWith("{\"ChkLicError\":0,\"NextCheck\":\"20", json);
            // The new entry key gets exactly one activation row, with Keytype 3.
            Assert.Equal(1L, Convert.ToInt64(client.App.ExecuteScalar("SELECT COUNT(*) FROM tblWASActivation WHERE Entrykey = 'CHK-1' AND Keytype = 3")));
            Assert.StartsWith("{\"ChkLicError\":3063,", (string)Soap("ChkLic", new[] { new XElement(Ns + "reqjson", "{\"Projectname\":\"Nope\",\"EntryKey\":\"CHK-1\"}") }));
            // Input that is not JSON gets only the error code, with no other fields.
            Assert.Equal("{\"ChkLicError\":3061}", (string)Soap("ChkLic", new[] { new XElement(Ns + "reqjson", "no json") }));
        }

        [Fact]
        public void ActivateCheckAndDeactivateAModule()
        {
            XElement act = Request("ActivateModule", "DemoProject", "KEY-1", "MOD1");
            Assert.Equal("0", Field(act, "Returncode"));
            // Keys is a timestamp, a semicolon, at least two dash-joined groups of five letters or
            // digits, and a closing semicolon.
            Assert.Matches("^20[0-9-]+T[0-9:]+;[0-9A-Za-z]{5}(-[0-9A-Za-z]{5})+;$", Field(act, "Keys"));
            // An Ack other than -1 is the id that Acknowledge later takes.
            Assert.NotEqual("-1", Field(act, "Ack"));

            XElement check = Request("CheckModule", "DemoProject", "KEY-1", "MOD1");
            Assert.Equal("0", Field(check, "Returncode"));
            Assert.StartsWith(DateTime.Now.AddDays(30).ToString("yyyy-MM-dd"), Field(check, "NextValidation"));

            // Deactivating with an empty module name must leave no active slot for the key, which
            // the join query below counts.
            Assert.Equal("0", Field(Request("DeactivateModule", "DemoProject", "KEY-1", ""), "Returncode"));
            Assert.Equal(0L, Convert.ToInt64(client.App.ExecuteScalar("SELECT COUNT(*) FROM tblWASActivationSlot s JOIN tblWASActivation a ON a.idWASActivation = s.idxWASActivation "
                + "WHERE a.Entrykey = 'KEY-1' AND s.Active <> 0")));
        }

        [Fact]
        public void UnknownProjectAndUnknownKeyAreRefused()
        {
            Assert.Equal("3063", Field(Request("CheckModule", "Nope", "KEY-1", "MOD1"), "Returncode"));
            Assert.Equal("3015", Field(Request("DeactivateModule", "DemoProject", "NEVER-USED", ""), "Returncode"));
            // The unknown module is refused with 3101 before any activation row is written, as the
            // zero count for KEY-2 shows.
            XElement sysid = Request("ActivateModule", "DemoProject", "KEY-2", "NOMOD");
            Assert.Equal("3101", Field(sysid, "Returncode"));
            Assert.Equal(0L, Convert.ToInt64(client.App.ExecuteScalar("SELECT COUNT(*) FROM tblWASActivation WHERE Entrykey = 'KEY-2'")));
        }

        [Fact]
        public void OneTrySerialRunsOnOneComputerUntilDeactivatedByItsModule()
        {
            string key = Serial("1", false);
            // With one try, pc-1 activates and a second host, pc-2, is refused with 3010.
            // Deactivating through the module frees the try, so pc-2 then checks fine.
            Assert.Equal("0", Field(Request("ActivateModule", "DemoProject", key, "MOD1"), "Returncode"));
            Assert.Equal("3010", Field(Request("ActivateModule", "DemoProject", key, "MOD1", "pc-2"), "Returncode"));
            Assert.Equal("0", Field(Request("DeactivateModule", "DemoProject", key, "MOD1"), "Returncode"));
            Assert.Equal("0", Field(Request("CheckModule", "DemoProject", key, "MOD1", "pc-2"), "Returncode"));
            // The reactivation reuses the key's single activation row instead of adding one.
            Assert.Equal(1L, Convert.ToInt64(client.App.ExecuteScalar("SELECT COUNT(*) FROM tblWASActivation WHERE Entrykey = @p0", key)));
            // A serial created as locked is refused with 3018 on its first check.
            Assert.Equal("3018", Field(Request("CheckModule", "DemoProject", Serial("1", true), "MOD1"), "Returncode"));
        }

        [Fact]
        public void DeactivatingWithTheModuleNameFreesTheLicenceEntry()
        {
            // The activation result is not checked here; only the deactivation by module name and
            // the freed slots are.
            Request("ActivateModule", "DemoProject", "KEY-DM", "MOD1");
            Assert.Equal("0", Field(Request("DeactivateModule", "DemoProject", "KEY-DM", "MOD1"), "Returncode"));
            Assert.Equal(0L, Convert.ToInt64(client.App.ExecuteScalar("SELECT COUNT(*) FROM tblWASActivationSlot s JOIN tblWASActivation a ON a.idWASActivation = s.idxWASActivation "
                + "WHERE a.Entrykey = 'KEY-DM' AND s.Active <> 0")));
        }

        [Fact]
        public void ActivationRefusedForABadSystemIdGivesTheTryBack()
        {
            string key = Serial("1", false);
            // The non-hex system id is refused with 3998. Tries stays 0, so the single try is
            // still there for the following activation with the default id.
            Assert.Equal("3998", Field(Request("ActivateModule", "DemoProject", key, "MOD1", "pc-1", "NO-HEX"), "Returncode"));
            Assert.Equal(0L, Convert.ToInt64(client.App.ExecuteScalar("SELECT Tries FROM tblWASActivation WHERE Entrykey = @p0", key)));
            Assert.Equal("0", Field(Request("ActivateModule", "DemoProject", key, "MOD1"), "Returncode"));
        }

        [Fact]
        public void AcknowledgedActivationMarksItsAnswerAndARejectedOneIsRolledBack()
        {
            string ack = Field(Request("ActivateModule", "DemoProject", "KEY-A1", "MOD1"), "Ack");
            // Acknowledging with a valid ticket and ok = true marks the answer row, which is found
            // through its request's TheKey.
            Assert.Equal("0", (string)Soap("Acknowledge", new[] { Ticket(), new XElement(Ns + "ackID", ack), new XElement(Ns + "ok", "true") }));
            Assert.Equal(true, client.App.ExecuteScalar("SELECT a.IsAcknowledged FROM tblAnswer a JOIN tblWASRequest r ON r.idWASRequest = a.idxWASRequest WHERE r.TheKey = 'KEY-A1'"));

            string rejected = Field(Request("ActivateModule", "DemoProject", "KEY-A2", "MOD1"), "Ack");
            // The ticket made with the wrong key is refused with 3014 and changes nothing. The
            // same rejection sent as a packed ASReq call (ACK id, S = "0") is accepted and removes
            // KEY-A2's activation row. Acknowledging that id again afterwards gets 3015.
            Assert.Equal("3014", (string)Soap("Acknowledge", new[] { Ticket("other"), new XElement(Ns + "ackID", rejected), new XElement(Ns + "ok", "false") }));
            Assert.Equal(0, Unpack((string)ASReq(Pack(ClientApp.Password, "Acknowledge", "ACK", rejected, "S", "0"))).Returncode);
            Assert.Equal(0L, Convert.ToInt64(client.App.ExecuteScalar("SELECT COUNT(*) FROM tblWASActivation WHERE Entrykey = 'KEY-A2'")));
            Assert.Equal("3015", (string)Soap("Acknowledge", new[] { Ticket(), new XElement(Ns + "ackID", rejected), new XElement(Ns + "ok", "true") }));
        }

        [Fact]
        public void ModuleAddedToTheDatabaseIsKnownAfterRefresh()
        {
            // The result of TestConfiguration for MOD2 shows whether the service's loaded
            // configuration knows the module.
            Func<string> test = () => (string)Soap("TestConfiguration", new[] { new XElement(Ns + "project", "DemoProject"), new XElement(Ns + "moduleID", "MOD2") });
            Assert.Equal("3101", test());
            client.App.Exec("INSERT INTO tblPModule (idxPLicence, ModuleID, ModuleName) SELECT idPLicence, 'MOD2', 'Module two' FROM tblPLicence");
            client.App.Exec("INSERT INTO tblPKeyGenConf (idxProject, idxPLicence, ModuleID, KeyForModuleID) SELECT idxProject, idPLicence, 'MOD2', 0 FROM tblPLicence");
            // MOD2 stays unknown (3101) after the inserts and after a Refresh with a wrong ticket.
            // Only a Refresh with a valid ticket reloads, after which MOD2 tests as 0.
            Assert.Equal("3014", (string)Soap("Refresh", new[] { Ticket("other") }));
            Assert.Equal("3101", test());
            Assert.Equal("0", (string)Soap("Refresh", new[] { Ticket() }));
            Assert.Equal("0", test());
        }

        [Fact]
        public void TestConfigurationAndVersion()
        {
            Assert.Equal("0", (string)Soap("TestConfiguration", new[] { new XElement(Ns + "project", "DemoProject"), new XElement(Ns + "moduleID", "MOD1") }));
            Assert.Equal("3101", (string)Soap("TestConfiguration", new[] { new XElement(Ns + "project", "DemoProject"), new XElement(Ns + "moduleID", "X") }));
            Assert.Equal("3063", (string)Soap("TestConfiguration", new[] { new XElement(Ns + "project", "Nope"), new XElement(Ns + "moduleID", "MOD1") }));
            // With fullInfo false, Version answers only digits, a dot and digits.
            Assert.Matches("^[0-9]+\\.[0-9]+$", (string)Soap("Version", new[] { new XElement(Ns + "fullInfo", "false") }));
            // The server's own licence client refuses every serial.
            Assert.Equal("3015", (string)Soap("License", new[] { new XElement(Ns + "newSerial", "AAAAA-BBBBB-CCCCC") }));
        }

        // The client's packing: parameters coded with the project password, result coded with rpw.
        private XElement ASReq(string parms)
        {
            // The string value of the result is the packed answer, or an empty string when the
            // service gives no answer.
            return Soap("ASReq", new[] { new XElement(Ns + "projectname", "DemoProject"), new XElement(Ns + "ctype", "715"), new XElement(Ns + "parms", parms) });
        }

        /// <summary>
        /// A packing with no system id, so PackWithSid never needs to retry it.
        /// </summary>
        private static string Pack(string password, string rtype, params string[] tokens)
        {
            return PackWithSid(password, rtype, null, tokens);
        }

        // sid: the system id, coded as the client codes it with the ticket time of the packing.
        private static string PackWithSid(string password, string rtype, string sid, params string[] tokens)
        {
            DateTime now = DateTime.UtcNow;
            // Cuts the time down to whole seconds. For example, 12:00:05.730 becomes 12:00:05.000,
            // and the SID key below is derived from that second.
            now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
            ASRPs p = new ASRPs((int)EnumControltype.ct_Win, new WebProject { ProjectPassword = password });
            p.Requesttype = rtype;
            // Unpack decodes the answer with this same RPW value, so the two must match.
            p.RPW = "rpw-1";
            // Tokens come as name/value pairs. An odd count throws at tokens[i + 1].
            for (int i = 0; i < tokens.Length; i += 2)
            {
                p.setParam(tokens[i], tokens[i + 1]);
            }
            if (sid != null)
            {
                p.setParam("SID", LPUtils.codeStringForWin(sid, LPUtils.getWinPw8(password, now)));
            }
            // The whole parameter set is coded with a key derived from the password alone.
            string coded = p.getAsEncodedString(LPUtils.getWinPw4(password));
            // If the clock has passed into the next second while packing, the SID key's second is
            // stale, so the packing is redone.
            return sid == null || DateTime.UtcNow - now < TimeSpan.FromSeconds(1) ? coded : PackWithSid(password, rtype, sid, tokens);
        }

        private static ASRRs Unpack(string answer)
        {
            ASRRs rrs = new ASRRs((int)EnumControltype.ct_Win, "rpw-1");
            // Asserts only that the answer decodes; the service's own Returncode is read from the
            // returned object.
            Assert.Equal(0, rrs.unpackResult(answer));
            return rrs;
        }

        [Fact]
        public void PackedCheckModuleRequestIsAnsweredPacked()
        {
            Request("ActivateModule", "DemoProject", "KEY-3", "MOD1");
            // PN, EK, MID and HN carry the project, entry key, module and host. NV in the answer
            // is the next validation date.
            string answer = (string)ASReq(Pack(ClientApp.Password, "CheckModule", "PN", "DemoProject", "EK", "KEY-3", "MID", "MOD1", "HN", "pc-1"));
            ASRRs rrs = Unpack(answer);
            Assert.Equal(0, rrs.Returncode);
            Assert.StartsWith(DateTime.Now.AddDays(30).ToString("yyyy-MM-dd"), rrs.getParam("NV"));

            string unknown = (string)ASReq(Pack(ClientApp.Password, "NoSuchCall", "PN", "DemoProject"));
            // A request type the service does not know still gets a packed answer, carrying 3061.
            Assert.Equal(3061, Unpack(unknown).Returncode);
        }

        [Fact]
        public void PackedInitLicenceMakesTheEntryOfTheSystemAndItsKey()
        {
            // InitLicence makes the coded system id the Entrykey of a Keytype 3 entry. CN is
            // stored as the customer name of the linked request.
            ASRRs rrs = Unpack((string)ASReq(PackWithSid(ClientApp.Password, "InitLicence", "5E6F7A8B", "PN", "DemoProject", "MID", "MOD1", "ST", "1", "CN", "ACME")));
            Assert.Equal(0, rrs.Returncode);
            Assert.Matches("^20[0-9-]+T[0-9:]+;[0-9A-Za-z]{5}(-[0-9A-Za-z]{5})+;$", rrs.getParam("KY"));
            Assert.Equal("ACME", client.App.ExecuteScalar("SELECT r.Customername FROM tblWASActivation a JOIN tblWASRequestActivationLink l ON l.idxWASActivation = a.idWASActivation "
                + "JOIN tblWASRequest r ON r.idWASRequest = l.idxWASRequest WHERE a.Entrykey = '5E6F7A8B' AND a.Keytype = 3"));
        }

        [Fact]
        public void UploadedLicenceValuesAreDownloaded()
        {
            Request("ActivateModule", "DemoProject", "KEY-U", "MOD1");
            string serial = Serial("2", false);
            // The serial has two tries, so both hosts can activate it and it gets a module entry.
            Assert.Equal("0", Field(Request("ActivateModule", "DemoProject", serial, "MOD1"), "Returncode"));
            Assert.Equal("0", Field(Request("ActivateModule", "DemoProject", serial, "MOD1", "pc-2"), "Returncode"));
            // The values are joined with NUL characters and encoded the way the service reads
            // LicData. Every item after the first is the Hex4 form of its text.
            string[] items = { LVSBO_Flag, Hex4("1"), Hex4("Pro"), Hex4("MID"), Hex4("MOD1"), Hex4("MOD1--1"), Hex4("5") };
            string lic = PelteLin64.encryptBase64(Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Join("\0", items))), "");
            Func<string, string, XElement[]> req = (key, module) => new[] { new XElement(Ns + "request", new XElement(Ns + "Projectname", "DemoProject"),
                new XElement(Ns + "Modulename", module), new XElement(Ns + "EntryKey", key), new XElement(Ns + "LicData", lic)) };
            // Uploading for a key without an activation entry gets 3015.
            Assert.Equal("3015", (string)Soap("UploadLic", req("KEY-NONE", "MOD1")));

            // The licence entry of a key (Keytype 3), and the module entry (Keytype 2) of a serial made in the admin app.
            foreach (string[] entry in new[] { new[] { "KEY-U", "" }, new[] { serial, "MOD1" } })
            {
                Assert.Equal("0", (string)Soap("UploadLic", req(entry[0], entry[1])));
                string values = "";
                // Polls up to 20 times, 250 ms apart (about five seconds), until the downloaded
                // values contain the Hex4 form of "MOD1--1". The assertion after the loop then
                // compares all the items.
                for (int i = 0; i < 20 && !values.Contains(Hex4("MOD1--1")); i++)
                {
                    System.Threading.Thread.Sleep(250); // the values are written after the commit
                    XElement down = Soap("DownloadLic", req(entry[0], entry[1]));
                    Assert.Equal("0", Field(down, "Returncode"));
                    values = PelteLin64.decode64(PelteLin64.decryptBase64(Field(down, "licData"), ""));
                }
                Assert.Equal(items, values.Split('\0'));
            }
        }

        /// <summary>
        /// The first item of the uploaded licence values, sent as it stands, not hex-coded.
        /// </summary>
        private const string LVSBO_Flag = "$##$ID4##$$#$";

        private static string Hex4(string s)
        {
            // Writes each character's code as four hex digits. For example, "1" gives "0031", and
            // "Pro" gives "00500072006F".
            return string.Concat(s.Select(c => ((int)c).ToString("X4")));
        }

        [Fact]
        public void CustomerInfoIsStoredFromAPackedCallOnly()
        {
            // CN, LAN and EMA land in the CompanyName, LastName and eMail columns of the customer
            // row for EK.
            Assert.Equal(0, Unpack((string)ASReq(Pack(ClientApp.Password, "SendCustomerinfo", "PN", "DemoProject", "EK", "KEY-C", "CN", "ACME Ltd", "LAN", "Doe", "EMA", "doe@acme.test"))).Returncode);
            Assert.Equal("doe@acme.test", client.App.ExecuteScalar("SELECT eMail FROM tblCustomerInfo WHERE EntryKey = 'KEY-C' AND CompanyName = 'ACME Ltd' AND LastName = 'Doe'"));
            // Sent directly, customer data needs the client's ticket.
            Assert.Equal("3014", (string)Soap("SendCustomerinfo", new[] { new XElement(Ns + "cust", new XElement(Ns + "Projectname", "DemoProject"),
                new XElement(Ns + "EntryKey", "KEY-D"), new XElement(Ns + "CompanyName", "Other")) }));
        }

        [Fact]
        public void PackedMetricsAreStored()
        {
            // One integer metric (t="i") in section Usage, entry Starts, with value 7. It is
            // stored as iValue under a head row whose Serial is the SN parameter.
            string mdata = "<MDs><MD t=\"i\" sec=\"Usage\" et=\"Starts\">7</MD></MDs>";
            Assert.Equal(0, Unpack((string)ASReq(Pack(ClientApp.Password, "SendMData", "PRJ", "DemoProject", "MID", "MOD1", "SN", "KEY-M", "ANO", "0", "MDATA", mdata))).Returncode);
            Assert.Equal(7L, Convert.ToInt64(client.App.ExecuteScalar("SELECT d.iValue FROM tblMData d JOIN tblMDataHead h ON h.idMDataHead = d.idxMDataHead WHERE h.Serial = 'KEY-M'")));
            // Without MID and SN, and with a root other than MDs, the call gets 3061.
            Assert.Equal(3061, Unpack((string)ASReq(Pack(ClientApp.Password, "SendMData", "PRJ", "DemoProject", "MDATA", "<Other/>"))).Returncode);
        }

        [Fact]
        public void TestJoinCustomerJoinsTheGivenCustomersIntoANewOne()
        {
            client.App.Exec("INSERT INTO tblCustomerInfo (CompanyName, Projectname, AddressType) VALUES ('Join A', 'DemoProject', 1), ('Join B', 'DemoProject', 1)");
            // GROUP_CONCAT gives the comma-separated list of ids that TestJoinCustomer expects.
            string ids = Convert.ToString(client.App.ExecuteScalar("SELECT GROUP_CONCAT(idCustomerInfo) FROM tblCustomerInfo WHERE CompanyName LIKE 'Join %'"));
            Assert.Equal("0", (string)Soap("TestJoinCustomer", new[] { new XElement(Ns + "listWithComma", ids) }));
            // After the join, neither source row remains under its old company name.
            Assert.Equal(0L, Convert.ToInt64(client.App.ExecuteScalar("SELECT COUNT(*) FROM tblCustomerInfo WHERE CompanyName LIKE 'Join %'")));
        }

        [Fact]
        public void BrokenOrWronglyCodedParametersGetNoAnswer()
        {
            // Both an unparseable string and one coded with the wrong password get an empty string
            // instead of a packed error.
            Assert.Equal("", (string)ASReq("broken parameter string"));
            Assert.Equal("", (string)ASReq(Pack("other-password", "CheckModule", "PN", "DemoProject")));
        }

        [Fact]
        public void ChkLicPageAnswersOnlyOverHttps()
        {
            using (HttpClient http = client.App.NewClient())
            {
                Assert.Equal("This service answers only over a secure connection (HTTPS).",
                    http.GetStringAsync("ChkLic.aspx?projectname=DemoProject&entrykey=CHK-2").Result.Trim());
            }
            // Over plain HTTP the page refuses before any request row is written for CHK-2.
            Assert.Equal(0L, Convert.ToInt64(client.App.ExecuteScalar("SELECT COUNT(*) FROM tblWASRequest WHERE TheKey = 'CHK-2'")));

            // Over HTTPS (self-signed certificate of the start script) the licence check runs: a new entry.
            HttpClientHandler trustAll = new HttpClientHandler { ServerCertificateCustomValidationCallback = (m, c, ch, e) => true };
            using (HttpClient https = new HttpClient(trustAll) { BaseAddress = new Uri(client.App.HttpsUrl) })
            {
                string answer = https.GetStringAsync("ChkLic.aspx?projectname=DemoProject&entrykey=CHK-3").Result;
                // Spaces are stripped first, so the match holds however the JSON is spaced.
                Assert.Contains("\"ChkLicError\":0", answer.Replace(" ", ""));
            }
            Assert.Equal(1L, Convert.ToInt64(client.App.ExecuteScalar("SELECT COUNT(*) FROM tblWASRequest WHERE TheKey = 'CHK-3'")));
        }
    }
}
