/*
 * Reads coded request parameters and writes coded results for a web service, along with a few
 * small configuration collections. ASRPs.unpackParams picks a key-derivation scheme by control
 * type (101 or 715), derived from the web project's password, and decodes the incoming string with
 * it. The decoded text is split into a ticket timestamp and a plain XML body. The ticket must fall
 * within the project's allowed number of minutes of server time, and the XML's Ps elements then
 * become ASRP token/value items. On the way out, ASRRs gathers ASRR token/value results,
 * serializes them with a return code, message and ack, and codes the XML with a random salt and a
 * coded ticket using the RPW. Status is passed as integer codes, with 0 meaning success, while
 * Blacklists, lpFieldMaps and lpConnConfig hold table definitions, field-name mappings and product
 * entries.
 */
using System;
using System.Collections;
using System.Data;
using System.Reflection;
using System.Web;
using System.Web.Services;
using System.Web.SessionState;
using System.IO;
using System.Web.Configuration;
using System.Text;
using System.Xml;
using System.Security.Cryptography;
using AjaxPro;
using PelteLin.NET;
using System.Collections.Generic;

namespace LpWeb {
    /// <summary>
    /// One request parameter: a token taken from the Tk attribute of a Ps element and that
    /// element's text as its value.
    /// </summary>
    public class ASRP {
        private string sToken = "";
        private string sValueString = "";
        /// <summary>
        /// Owning list, used only to reject a token that already exists; it stays null with the
        /// default constructor, and then no uniqueness check runs.
        /// </summary>
        private ASRPs collection;
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ASRP() {
        }

        public ASRP(ASRPs coll) {
            this.collection = coll;
        }

        public string Token {
            get { return this.sToken; }
            set { this.sToken = value; }
        }
        public string ValueString {
            get { return this.sValueString; }
            set { this.sValueString = value; }
        }
        /// <summary>
        /// Returns 0 on success, 3061 for each structural problem checked here (null node, missing
        /// or empty Tk, duplicate token), and 3998 for any other exception; every failure is logged
        /// and swallowed rather than rethrown.
        /// </summary>
        public int readFromNode(XmlNode item) {
            int rc = 0;
            try {
                if (item != null) {
                    XmlAttribute att = item.Attributes["Tk"];
                    if (att != null) {
                        string strToken = att.InnerText;
                        if (strToken != "") {
                            // if a collection is here do a uniqueness check
                            if (collection != null) {
                                // The string indexer scans the owner linearly, so a second Ps with
                                // a Tk already added to the list is rejected with 3061.
                                if (collection[strToken] != null) {
                                    rc = 3061;
                                    throw new Exception("Token already exists");
                                }
                            }
                        } else {
                            rc = 3061;
                            throw new Exception("Empty Token attribute");
                        }
                        // Token is assigned only after all checks pass, so a rejected node never
                        // changes the Token of this object.
                        Token = strToken;
                    } else {
                        rc = 3061;
                        throw new Exception("No Token attribute found");
                    }
                    // InnerText joins the text of all descendants, so nested markup inside a Ps is
                    // flattened into one string.
                    ValueString = item.InnerText;
                } else {
                    rc = 3061;
                    throw new Exception("Empty ASReq-Param Node");
                }
            } catch (Exception ex) {
                log.Error("Error reading data for ASReq-Param", ex);
                // A nonzero rc means one of the checks above threw, and that code is kept; only
                // unexpected exceptions are turned into 3998.
                if (rc == 0) {
                    rc = 3998;
                }
            }
            return rc;
        }

        // debug output
        public void logMe() {
            log.Debug("Token '" + Token + "': '" + ValueString + "'");
        }
    }
    /// <summary>
    /// Incoming request: an ArrayList of ASRP items plus header values (request type, RPW, ticket).
    /// unpackParams is the entry point for coded input, while buildASRP can also be fed plain XML
    /// directly.
    /// </summary>
    public class ASRPs : System.Collections.ArrayList {
        private string sRequesttype = "";
        private string sRPW = "";
        private string sProjectname = "";
        private string sTicket = "";
        private int iControlType = 0;
        private string sUncodedParams = "";
        private WebProject theWebProject = null;
        /// <summary>
        /// Set together with bTicket by the Ticket setter; dtTicketInUTC only means something while
        /// bTicket is true.
        /// </summary>
        private DateTime dtTicketInUTC;
        private bool bTicket = false;

        // default constructor
        public ASRPs() {
        }
        /// <summary>
        /// ctype selects the decoding branch in decodeParams, and proj supplies the password and
        /// ticket window; unpackParams fails early with 3062 or 3063 if either is missing.
        /// </summary>
        public ASRPs(int ctype, WebProject proj) {
            this.ControlType = ctype;
            this.theWebProject = proj;
        }

        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string Requesttype {
            get { return this.sRequesttype; }
            set { this.sRequesttype = value; }
        }

        public string RPW {
            get { return this.sRPW; }
            set { this.sRPW = value; }
        }

        public string Projectname {
            get { return this.sProjectname; }
            set { this.sProjectname = value; }
        }

        public string Ticket {
            get { return this.sTicket; }
            // Parses the ISO text, converts it to UTC, then moves it back by Y hours and forward
            // by Y-5 minutes, where Y is the current year number; a ticket parsed as T is stored
            // as T - Y h + (Y - 5) min. An empty or unparsable value clears bTicket but leaves the
            // earlier dtTicketInUTC in place.
            set {
                this.sTicket = value;
                if (!String.IsNullOrEmpty(this.sTicket)) {
                    try {
                        DateTime dtLocal = SWUtil.parseISO(this.sTicket);
                        DateTime dtUTC = dtLocal.ToUniversalTime();
                        dtUTC = dtUTC.AddHours(-DateTime.Now.Year);
                        dtUTC = dtUTC.AddMinutes(DateTime.Now.Year - 5);
                        this.dtTicketInUTC = dtUTC;
                        this.bTicket = true;
                    } catch (Exception ex) {
                        log.Error("Ticket can not be interpreted correctly", ex);
                        this.bTicket = false;
                    }
                } else {
                    log.Error("Ticket is empty");
                    this.bTicket = false;
                }
            }
        }
        /// <summary>
        /// Holds the default DateTime value until a ticket has been parsed successfully;
        /// isTicketValid reads it only when bTicket is true.
        /// </summary>
        public DateTime TicketTSinUTC {
            get { return this.dtTicketInUTC; }
        }

        public int ControlType {
            get { return this.iControlType; }
            set { this.iControlType = value; }
        }

        public string UncodedParams {
            get { return this.sUncodedParams; }
            set { this.sUncodedParams = value; }
        }

        /// <summary>
        /// Returns an empty string and logs an error when no web project was given.
        /// </summary>
        public string ProjectPassword {
            get {
                string res = "";
                if (this.theWebProject != null) {
                    res = this.theWebProject.ProjectPassword;
                } else {
                    log.Error("No Project found and therefore no Project Password found!");
                    res = "";
                }
                return res;
            }
        }

        // indexer
        public ASRP this[int index] {
            get {
                return base[index] as ASRP;
            }
            set {
                base[index] = value;
            }
        }

        /// <summary>
        /// The getter returns the first item with a matching token, or null. The setter replaces
        /// every matching item and adds nothing when none match.
        /// </summary>
        public ASRP this[string token] {
            get {
                for (int i = 0; i < Count; i++) {
                    ASRP Thisitem = this[i];
                    if (Thisitem.Token == token) {
                        return Thisitem;
                    }
                }
                return null;
            }
            set {
                for (int i = 0; i < Count; i++) {
                    if (this[i].Token == token) {
                        this[i] = value;
                    }
                }
            }
        }

        // self filling
        public int buildASRP(string xmlstring) {
            int rc = 0;
            try {
                // create an XML-Document from the string
                XmlDocument xmlDoc = new XmlDocument();
                // and load it from the string
                try {
                    xmlDoc.LoadXml(xmlstring);
                } catch (Exception) {
                    log.Error("No valid Request Parameters.");
                    rc = 3061;
                    // Rethrows so that the outer catch logs the error while keeping rc at 3061
                    // instead of 3998.
                    throw;
                }
                XmlNode rootNode;
                // use root element
                XmlElement rootElement = xmlDoc.DocumentElement;
                if (rootElement != null) {
                    if (rootElement.Name != "ASRPs") {
                        rc = 3061;
                        throw new Exception("Invalid Request Parameter Structure");
                    }
                } else {
                    rc = 3061;
                    throw new Exception("Strange Request Parameter Structure");
                }
                // Only the first Pars child of the root is read; any further Pars elements are
                // ignored.
                rootNode = rootElement.SelectSingleNode("Pars");
                if (rootNode != null) {
                    XmlAttribute att = rootNode.Attributes["rtype"];
                    if (att != null) {
                        this.Requesttype = att.InnerText;
                        // Requesttype is assigned before the emptiness check, so an empty value
                        // remains on the object even though the call fails.
                        if (this.Requesttype == "") {
                            rc = 3061;
                            throw new Exception("Empty requesttype set in ASReq");
                        }
                        // get the rpw attribute
                        att = rootNode.Attributes["rpw"];
                        if (att != null) {
                            this.RPW = att.InnerText;
                            if (String.IsNullOrEmpty(this.RPW)) {
                                rc = 3061;
                                throw new Exception("Empty rpw set in ASReq");
                            }
                        } else {
                            rc = 3061;
                            throw new Exception("No rpw set in ASReq");
                        }
                        // Walks only the direct children of Pars; comments, text nodes and
                        // elements not named Ps are passed over.
                        XmlNode item = rootNode.FirstChild;
                        if (item != null) {
                            while (item != null) {
                                if (item.Name == "Ps") {
                                    ASRP param = new ASRP(this);
                                    // Passing this turns on the duplicate check against items
                                    // added so far, so for two Ps with Tk "a" only the first is
                                    // kept.
                                    if (param.readFromNode(item) == 0) {
                                        this.Add(param);
                                    } else {
                                        log.Warn("A Parameter in ASReq can not be read");
                                    }
                                }
                                item = item.NextSibling;
                            }
                        } else {
                            log.Warn("No Parameters in ASReq");
                        }
                    } else {
                        rc = 3061;
                        throw new Exception("No requesttype set in ASReq");
                    }
                } else {
                    rc = 3061;
                    throw new Exception("Missing Parameters in ASReq");
                }
            } catch (Exception ex) {
                log.Error("Error reading ASReq Parameters", ex);
                if (rc == 0) {
                    rc = 3998;
                }
            }
            return rc;
        }
        public void logMe() {
            log.Debug("ASReq Parameters:");
            log.Debug("Requesttype=" + this.Requesttype);
            for (int i = 0; i < Count; i++) {
                this[i].logMe();
            }
            log.Debug("-----------------------");
        }
        /// <summary>
        /// Runs decode, then the ticket check, then takeOverParams, each stage only if the one
        /// before succeeded. Returns 3062 when ControlType is 0, 3063 when there is no project, the
        /// decode code, 3064 for a bad ticket, or the code from takeOverParams.
        /// </summary>
        public int unpackParams(string codedParams) {
            int rc = 0;
            if (this.ControlType != 0) {
                if (this.theWebProject != null) {
                    // unpack
                    rc = decodeParams(this.ControlType, this.theWebProject.ProjectPassword, codedParams);
                    if (rc == 0) {
                        // check ticket
                        if (isTicketValid()) {
                            // take over parameters
                            int rc2 = takeOverParams();
                            if (rc2 == 0) {
                                log.Debug("Successfully unpacked Params");
                                log.Debug("****** ASReq Params ******");
                                logMe();
                                log.Debug("******************************");
                            } else {
                                log.Error("Taking over params failed with error " + rc2);
                                rc = rc2;
                            }
                        } else {
                            log.Error("Invalid ticket!");
                            rc = 3064;
                        }
                    } else {
                        log.Error("Decoding params failed with error " + rc);
                    }
                } else {
                    log.Error("Web project dows not exist!");
                    rc = 3063;
                }
            } else {
                log.Error("Unknown or unset ControlType " + this.ControlType);
                rc = 3062;
            }
            return rc;
        }
        /// <summary>
        /// Every known-type branch overwrites the initial 3999, and an unknown type throws and ends
        /// as 3998. Failing to derive a key or to decode gives 3065, and a missing first marker
        /// gives 3066. Assigning Ticket goes through its setter, so the timestamp is parsed here as
        /// well.
        /// </summary>
        private int decodeParams(int ctrlType, string projectPw, string theCodedParams) {
            int rc = 3999;
            try {
                switch (ctrlType) {
                    case 101:
                        // get Mac-pw
                        string macPw = LPUtils.getMacPw3(projectPw);
                        if (!String.IsNullOrEmpty(macPw)) {
                            // decode params
                            string decparams = LPUtils.decodeStringForMac(theCodedParams, macPw);
                            if (!String.IsNullOrEmpty(decparams)) {
                                // The text from the first marker onward is split by the second
                                // marker: the part before it becomes the ticket and the rest
                                // becomes the plain parameter XML.
                                string testStr2 = SWUtil.getStrFrom(decparams, "##*#+", String.Empty);
                                if (!String.IsNullOrEmpty(testStr2)) {
                                    this.Ticket = SWUtil.getStrUpTo(testStr2, "#++#*#", String.Empty);
                                    this.UncodedParams = SWUtil.getStrFrom(testStr2, "#++#*#", String.Empty);
                                    rc = 0;
                                } else {
                                    log.Error("Param seem to be invalid. Expecting MAC-type...");
                                    rc = 3066;
                                }
                            } else {
                                log.Error("Decoding params failed Please check ProjectPassword in config!");
                                rc = 3065;
                            }
                        } else {
                            log.Error("Can not get my Security info");
                            rc = 3065;
                        }
                        break;
                    // Same shape as case 101, but with a different key derivation, a different
                    // decoder and different marker strings.
                    case 715:
                        // get Win-pw
                        string winPw = LPUtils.getWinPw4(projectPw);
                        if (!String.IsNullOrEmpty(winPw)) {
                            // decode params
                            string decparams = LPUtils.decodeStringForWin(theCodedParams, winPw);
                            if (!String.IsNullOrEmpty(decparams)) {
                                string testStr2 = SWUtil.getStrFrom(decparams, "##+*##*", String.Empty);
                                if (!String.IsNullOrEmpty(testStr2)) {
                                    this.Ticket = SWUtil.getStrUpTo(testStr2, "###**++##", String.Empty);
                                    this.UncodedParams = SWUtil.getStrFrom(testStr2, "###**++##", String.Empty);
                                    rc = 0;
                                } else {
                                    log.Error("Param seem to be invalid. Expecting WIN-type...");
                                    rc = 3066;
                                }
                            } else {
                                log.Error("Decoding params failed Please check ProjectPassword in config!");
                                rc = 3065;
                            }
                        } else {
                            log.Error("Can not get my Security info");
                            rc = 3065;
                        }
                        break;
                    default:
                        // Caught just below and reported as 3998.
                        throw new Exception("Unknown control type " + ctrlType);
                }
            } catch (Exception ex) {
                log.Error("Error decoding params for controltype " + ctrlType + ".", ex);
                rc = 3998;
            }
            return rc;
        }
        /// <summary>
        /// True only when a ticket is present, it parsed, a project exists, and the absolute minute
        /// difference to the current UTC time is within TicketValidMinutes. With a 10-minute
        /// window, a difference of -7 passes and 12 fails, so early and late tickets are treated
        /// alike.
        /// </summary>
        private bool isTicketValid() {
            // check ticket against current time (server)
            bool rc = false;
            try {
                if (!String.IsNullOrEmpty(this.Ticket)) {
                    if (this.bTicket) {
                        int diff = SWUtil.diffInMinutes(this.TicketTSinUTC, DateTime.Now.ToUniversalTime());
                        if (this.theWebProject != null) {
                            if (Math.Abs(diff) <= this.theWebProject.TicketValidMinutes) {
                                rc = true;
                            } else {
                                log.Error("Ticket mismatch(" + diff + ") at " + DateTime.Now.ToLongTimeString());
                                rc = false;
                            }
                        } else {
                            log.Error("No Web project to check Ticket Validity");
                            rc = false;
                        }
                    } else {
                        log.Error("Unparsable Ticket to check!");
                        rc = false;
                    }
                } else {
                    log.Error("No Ticket to check!");
                    rc = false;
                }
            } catch (Exception ex) {
                log.Error("Checking Ticket Validity failed", ex);
                rc = false;
            }
            return rc;
        }
        /// <summary>
        /// Feeds the decoded plain XML to buildASRP and returns its code. Returns 3067 when there
        /// is nothing to parse or parsing throws. RPW and Requesttype on this object come from that
        /// XML.
        /// </summary>
        private int takeOverParams() {
            int rc = 3998;
            try {
                if (!String.IsNullOrEmpty(this.UncodedParams)) {
                    rc = this.buildASRP(this.UncodedParams);
                } else {
                    log.Error("No params to take over");
                    rc = 3067;
                }
            } catch (Exception ex) {
                log.Error("Taking over params failed", ex);
                rc = 3067;
            }
            return rc;
        }



    }
    /// <summary>
    /// One result value, written out as an Rs element whose Tk attribute is the token and whose
    /// text is the value.
    /// </summary>
    public class ASRR {
        private string sToken = "";
        private string sValueString = "";
        private ASRRs collection;
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ASRR() {
        }

        public ASRR(ASRRs coll) {
            this.collection = coll;
        }

        public string Token {
            get { return this.sToken; }
            set { this.sToken = value; }
        }
        public string ValueString {
            get { return this.sValueString; }
            set { this.sValueString = value; }
        }
        /// <summary>
        /// Returns 0 on success, 3999 for a null element and 3998 on an exception; buildXML ignores
        /// this code and appends the element either way.
        /// </summary>
        public int fillElement(XmlElement item) {
            int rc = 0;
            try {
                if (item != null) {
                    item.SetAttribute("Tk", this.Token);
                    item.InnerText = ValueString;
                } else {
                    log.Error("Empty XML element to fill!");
                    rc = 3999;
                }
            } catch (Exception ex) {
                log.Error("Error filling element for ASReq-Result", ex);
                if (rc == 0) {
                    rc = 3998;
                }
            }
            return rc;
        }

        // debug output
        public void logMe() {
            log.Debug("Token '" + Token + "': '" + ValueString + "'");
        }
    }
    /// <summary>
    /// Outgoing result: an ArrayList of ASRR items plus a return code, message and ack. Returncode
    /// starts at 3998 and Ack at -1, so those values are sent unless a caller sets them.
    /// controlType is only set by the two-argument constructor; with the default constructor it
    /// stays 0, and packResult throws internally and returns an empty string.
    /// </summary>
    public class ASRRs : System.Collections.ArrayList {
        private string sMessage = "";
        private int iReturncode = 3998;
        private int iAck = -1;
        private string sRPW = "";
        private int controlType;

        // default constructor
        public ASRRs() {
        }
        public ASRRs(int ctype, string rpw) {
            this.controlType = ctype;
            this.RPW = rpw;
        }

        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string Message {
            get { return this.sMessage; }
            set { this.sMessage = value; }
        }

        public int Returncode {
            get { return this.iReturncode; }
            set { this.iReturncode = value; }
        }

        public int Ack {
            get { return this.iAck; }
            set { this.iAck = value; }
        }

        public string RPW {
            get { return this.sRPW; }
            set { this.sRPW = value; }
        }

        // indexer
        public ASRR this[int index] {
            get {
                return base[index] as ASRR;
            }
            set {
                base[index] = value;
            }
        }

        /// <summary>
        /// Same lookup rules as the integer-keyed list: the first match is returned, or null, and
        /// the setter replaces all matches.
        /// </summary>
        public ASRR this[string token] {
            get {
                for (int i = 0; i < Count; i++) {
                    ASRR Thisitem = this[i];
                    if (Thisitem.Token == token) {
                        return Thisitem;
                    }
                }
                return null;
            }
            set {
                for (int i = 0; i < Count; i++) {
                    if (this[i].Token == token) {
                        this[i] = value;
                    }
                }
            }
        }

        // self filling
        public string buildXML() {
            string resul = "";
            try {
                string xmlVersion = "1.0";
                string xmlEncoding = "UTF-8";
                string xmlStandalone = "yes";
                // create XML Document
                XmlDocument theRes = new XmlDocument();
                // create and append xml declaration
                XmlDeclaration xmlnode = theRes.CreateXmlDeclaration(xmlVersion, null, null);
                xmlnode.Encoding = xmlEncoding;
                xmlnode.Standalone = xmlStandalone;
                theRes.AppendChild(xmlnode);
                // create and append root element
                XmlElement rootNode = theRes.CreateElement("ASRRs");
                theRes.AppendChild(rootNode);
                // create subelements
                XmlElement subDefNode = theRes.CreateElement("Def");
                XmlElement subRetCodeNode = theRes.CreateElement("RetCode");
                subRetCodeNode.InnerText = Convert.ToString(this.Returncode);
                XmlElement subRetMsgNode = theRes.CreateElement("RetMsg");
                subRetMsgNode.InnerText = this.Message;
                XmlElement subAckNode = theRes.CreateElement("Ack");
                subAckNode.InnerText = Convert.ToString(this.Ack);
                XmlElement subParsNode = theRes.CreateElement("Pars");
                // compose xml
                subDefNode.AppendChild(subRetCodeNode);
                subDefNode.AppendChild(subRetMsgNode);
                subDefNode.AppendChild(subAckNode);
                rootNode.AppendChild(subDefNode);
                rootNode.AppendChild(subParsNode);
                // Rs elements appear in list order, which for setParam is the order in which
                // tokens were first added.
                for (int i = 0; i < this.Count; i++) {
                    XmlElement thePar = theRes.CreateElement("Rs");
                    this[i].fillElement(thePar);
                    subParsNode.AppendChild(thePar);
                }
                resul = theRes.OuterXml;
            } catch (Exception ex) {
                log.Error("Error building ASReq Result", ex);
                resul = "";
            }
            return resul;
        }
        public void logMe() {
            log.Debug("ASReq Result:");
            log.Debug("Returncode=" + Returncode);
            log.Debug("Message=" + Message);
            log.Debug("Ack=" + Ack);
            for (int i = 0; i < Count; i++) {
                this[i].logMe();
            }
            log.Debug("-----------------------");
        }
        /// <summary>
        /// Draws one byte at a time from a cryptographic generator and turns each byte into the
        /// char with that code. For length 14 this gives 14 characters, which are then Base64-coded
        /// when requested.
        /// </summary>
        private string getRandomString(int length, bool convertBase64) {
            // returns a random string (optionally base64 coded)
            StringBuilder randomStr = new StringBuilder();
            byte[] oneByte = new byte[1];
            using (RandomNumberGenerator toRan = RandomNumberGenerator.Create()) {
                int i;
                for (i = 0; i < length; i++) {
                    do {
                        toRan.GetBytes(oneByte);
                    } while (oneByte[0] >= 254);
                    randomStr.Append(Convert.ToChar(oneByte[0]));
                }
            }
            string res = randomStr.ToString();
            if (convertBase64) {
                res = LPUtils.convertToBase64(res);
            }
            return res;
        }
        /// <summary>
        /// Takes the current local time, moves it back by Y + 54 hours and forward by Y + 3 minutes
        /// (Y being the current year number), converts it to UTC, and formats it as year-month-day
        /// T hour:minute:second with an offset.
        /// </summary>
        private string getTicket() {
            DateTime dtResTime = DateTime.Now;
            DateTime dtLocal = DateTime.Now;
            dtResTime = dtResTime.AddHours(-dtLocal.Year - 54);
            dtResTime = dtResTime.AddMinutes(DateTime.Now.Year + 3);
            string res = String.Format("{0:yyyy-MM-ddTHH:mm:sszzz}", dtResTime.ToUniversalTime());
            return res;
        }
        /// <summary>
        /// Codes salt + marker + coded ticket + marker + XML into one string. For 101 the ticket
        /// key is the RPW coded with a fixed key string; for 715 it is RPW plus a fixed string,
        /// permuted by permutPw5. Returns an empty string on any exception. If buildXML returns an
        /// empty string, packing still goes ahead with an empty XML part.
        /// </summary>
        public string packResult() {
            string rc = "";
            try {
                string theXmlCode = this.buildXML();
                string theSalt = this.getRandomString(14, true);
                string theTicket = this.getTicket();
                log.Debug("****** ASReq result ******");
                // Logs the full plain result XML at debug level before it is coded.
                log.Debug(theXmlCode);
                log.Debug("******************************");
                switch (this.controlType) {
                    case 101:
                        {
                            // code ticket first
                            theTicket = LPUtils.codeStringForMac(theTicket, LPUtils.codeStringForMac(this.RPW, "<MAC_TICKET_KEY>"));
                            // code params with RPW
                            rc = LPUtils.codeStringForMac(theSalt + "***##+" + theTicket + "**##**" + theXmlCode, this.RPW);
                        }
                        break;
                    case 715:
                        {
                            // compose base pw
                            string basePw = this.RPW + "<WIN_TICKET_KEY>";
                            // permutate pw
                            basePw = LPUtils.permutPw5(basePw);
                            // code ticket first
                            theTicket = LPUtils.codeStringForWin(theTicket, basePw);
                            // code params with RPW
                            rc = LPUtils.codeStringForWin(theSalt + "++**#+" + theTicket + "+++*#**" + theXmlCode, this.RPW);
                        }
                        break;
                    default:
                        throw new Exception("Unknown control type " + this.controlType);
                }
            } catch (Exception ex) {
                log.Error("Packing result failed", ex);
                rc = "";
            }
            return rc;
        }
        /// <summary>
        /// Returns an empty string with a warning when the token is absent, so a missing token and
        /// a stored empty value look the same to the caller.
        /// </summary>
        public string getParam(string theToken) {
            ASRR param = this[theToken];
            if (param != null) {
                return param.ValueString;
            } else {
                log.Warn("Req Return param " + theToken + " not found.");
                return "";
            }
        }
        /// <summary>
        /// Updates the first item with this token, or appends a new ASRR at the end when there is
        /// none.
        /// </summary>
        public void setParam(string theToken, string theValue) {
            ASRR param = this[theToken];
            if (param == null) {
                param = new ASRR(this);
                param.Token = theToken;
                this.Add(param);
            }
            param.ValueString = theValue;
        }



    }
    public class Blacklist : PelteLinObject {

        public Blacklist()
            : base() {
            InitBlock();
        }

        private void InitBlock() {
        }

        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public bool isARequestValueOnBlacklist(LPRequest req, string ip) {
            return false;
        }


    }
    /// <summary>
    /// Row collection for the tblBlacklist table; passing the Blacklist type to the base defines
    /// the row class. Columns are an integer key, two 255-length strings, two 40-length strings and
    /// two datetime fields.
    /// </summary>
    public class Blacklists : PelteLinObjects {

        public Blacklists()
            : base(new Blacklist().GetType()) {
            InitBlock();
            FieldDefs.Tablename = "tblBlacklist";

            FieldDefs.@add("idBlacklist", COLTYPE.ctKeyInteger, 4, false);
            FieldDefs.@add("Projectname", COLTYPE.ctString, 1, true, 255);
            FieldDefs.@add("Condition", COLTYPE.ctString, 1, true, 255);
            FieldDefs.@add("Created", COLTYPE.ctDateTime, 1, true);
            FieldDefs.@add("CreatedBy", COLTYPE.ctString, 1, true, 40);
            FieldDefs.@add("Modified", COLTYPE.ctDateTime, 1, true);
            FieldDefs.@add("ModifiedBy", COLTYPE.ctString, 1, true, 40);
        }

        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private void InitBlock() {
        }
    }
    /// <summary>
    /// One pair linking an external field name to the name it is mapped to.
    /// </summary>
    public class lpFieldMap {
        private string sFieldname;
        private string sMappedTo;
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // constructor
        public lpFieldMap() {
            this.sFieldname = "";
            this.sMappedTo = "";
        }

        // properties
        public string Fieldname {
            get {
                return this.sFieldname;
            }
            set {
                this.sFieldname = value;
            }
        }
        public string MappedTo {
            get {
                return this.sMappedTo;
            }
            set {
                this.sMappedTo = value;
            }
        }

        /// <summary>
        /// Reads the Fieldname and MappedTo child elements, using an empty string for any that is
        /// missing, and then returns the result of CheckData.
        /// </summary>
        public int ReadFromNodeList(XmlNode item) {
            int rc = lpConnConst.lpcNoError;
            try {
                XmlNode subNode = item.SelectSingleNode("Fieldname");
                if (subNode != null) {
                    this.sFieldname = subNode.InnerText;
                } else {
                    this.sFieldname = "";
                }
                subNode = item.SelectSingleNode("MappedTo");
                if (subNode != null) {
                    this.sMappedTo = subNode.InnerText;
                } else {
                    this.sMappedTo = "";
                }
                rc = this.CheckData();
            } catch (Exception ex) {
                log.Error("lpFieldMap.ReadFromNodeList failed with: ", ex);
            }
            return rc;
        }

        /// <summary>
        /// Returns lpcProductData if either value is empty, otherwise lpcNoError.
        /// </summary>
        public int CheckData() {
            int rc = lpConnConst.lpcNoError;
            if (this.sFieldname == "") {
                rc = lpConnConst.lpcProductData;
            }
            if (this.sMappedTo == "") {
                rc = lpConnConst.lpcProductData;
            }
            return rc;
        }
        public void LogMe(int idx) {
            log.Debug("cmcmcmcmcm  content of Fieldmapping " + idx + ":");
            log.Debug("  Fieldname    = " + this.sFieldname);
            log.Debug("  MappedTo     = " + this.sMappedTo);
            log.Debug("  -------------------------------------------");
        }

    }
    /// <summary>
    /// Typed list of lpFieldMap with lookups in both directions; each lookup is a linear scan that
    /// returns the first match.
    /// </summary>
    public class lpFieldMaps : CollectionBase {
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // indexer
        public lpFieldMap this[int index] {
            get {
                return List[index] as lpFieldMap;
            }
            set {
                List[index] = value;
            }
        }
        public void Add(lpFieldMap obj) {
            List.Add(obj);
        }

        public string GetMappingFor(string sFieldname) {
            string rc = "unknown";
            
            lpFieldMap fm = this.GetFieldMapByName(sFieldname);
            if (fm != null) {
                rc = fm.MappedTo;
            } // rc="unknown" if nothing was found to avoid crashes
            
            log.Debug("GetMappingFor('" + sFieldname + "') returns '" + rc + "'");
            return rc;
        }
        /// <summary>
        /// Compares with ==, so matching is exact and case-sensitive; null is returned when nothing
        /// matches.
        /// </summary>
        public lpFieldMap GetFieldMapByName(string sFieldname) {
            
            for (int i = 0; i < this.Count; i++) {
                if (this[i].Fieldname == sFieldname) {
                    return this[i];
                }
            }
            return null;
        }
        /// <summary>
        /// The reverse lookup also returns only the first match, so two field names mapped to the
        /// same target return the earlier one.
        /// </summary>
        public lpFieldMap GetFieldMapByMapping(string sMapping) {
            
            for (int i = 0; i < this.Count; i++) {
                if (this[i].MappedTo == sMapping) {
                    return this[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Keyed on Fieldname alone: an existing entry keeps its MappedTo even when sMappedTo
        /// differs.
        /// </summary>
        public void AddFieldMapIfNotExists(string sFieldname, string sMappedTo) {
            
            if (this.GetFieldMapByName(sFieldname) == null) {
                lpFieldMap fm = new lpFieldMap();
                fm.Fieldname = sFieldname;
                fm.MappedTo = sMappedTo;
                this.Add(fm);
            }
        }
        /// <summary>
        /// Adds nine default mappings; because each add is skipped when the field name already
        /// exists, entries added before Init take precedence over these defaults.
        /// </summary>
        public void Init() {
            this.AddFieldMapIfNotExists("OrderID", "PURCHASE_ID");
            this.AddFieldMapIfNotExists("RegistrationName1", "REG_NAME");
            this.AddFieldMapIfNotExists("RegistrationName2", "COMPANY");
            this.AddFieldMapIfNotExists("RegistrationName3", "LASTNAME");
            this.AddFieldMapIfNotExists("RegistrationName4", "EMAIL");
            this.AddFieldMapIfNotExists("Manufacturer", "RESELLER");
            this.AddFieldMapIfNotExists("InstallationCode", "ADDITIONAL1");
            this.AddFieldMapIfNotExists("ProductID", "PRODUCT_ID");
            this.AddFieldMapIfNotExists("Quantity", "QUANTITY");

        }
        public void LogAll() {
            log.Debug("MMMMMMMM All Fieldmappings:");
            log.Debug(this.Count + " Fieldmappings...");
            for (int i = 0; i < this.Count; i++) {
                this[i].LogMe(i);
            }
        }


    }
    /// <summary>
    /// Typed list holding lpConnProduct entries, accessed by index.
    /// </summary>
    public class lpConnConfig : CollectionBase {
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // indexer
        public lpConnProduct this[int index] {
            get {
                return List[index] as lpConnProduct;
            }
            set {
                List[index] = value;
            }
        }
        public void Add(lpConnProduct obj) {
            List.Add(obj);
        }



    }
}
