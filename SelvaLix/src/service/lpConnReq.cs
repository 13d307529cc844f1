/*
 * Holds a list of token/value parameters together with a return code, message and acknowledgement,
 * and turns it into an XML result that it packs or unpacks as an encoded string. Outbound,
 * packResult calls buildXML, puts a random prefix and an encoded time ticket in front, and encodes
 * the whole with RPW in the format chosen by the control type. Inbound, unpackResult decodes with
 * RPW, checks that the ticket lies within a day of now, then parses the XML into the Def values
 * and appends Rs entries through ASRR.readFromNode. RPW and a control type of 101 or 715 must be
 * set before packing, which only the two-argument constructor does.
 */
using log4net;
using PelteLinMySQL.NET;
using System;
using System.Collections;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace SelvaLix.service
{
    /// <summary>
    /// One named parameter: the token is written as the Tk attribute and the value as element text;
    /// the optional owning list lets readFromNode reject a token that is already listed there.
    /// </summary>
    public class ASRR
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private string sToken = "";
        private string sValueString = "";

        private ASRRs collection = null;

        public string Token { get => sToken; set => sToken = value; }
        public string ValueString { get => sValueString; set => sValueString = value; }

        /// <summary>
        /// Writes Token into the Tk attribute and ValueString as the element's inner text; returns
        /// 0, 3999 for a null element, or 3998 if writing throws.
        /// </summary>
        public int fillElement(XmlElement item)
        {
            int rVal = 0;

            try
            {
                if (item != null)
                {
                    item.SetAttribute("Tk", Token);
                    item.InnerText = ValueString;
                }
                else
                {
                    log.Error("Empty XML element to fill!");
                    rVal = 3999;
                }
            }
            catch (Exception ex)
            {
                log.Error("Error filling element for ASReq-Result", ex);
                if (rVal == 0)
                {
                    rVal = 3998;
                }
            }

            return rVal;
        }

        /// <summary>
        /// Loads Token and ValueString from an Rs node. Each failure path sets 3061 before
        /// throwing, so the catch keeps that code; only unexpected exceptions become 3998. A
        /// missing or empty token, or one already present in the owning list, fails with 3061 and
        /// leaves both properties unchanged.
        /// </summary>
        public int readFromNode(XmlNode item)
        {
            int rVal = 0;

            try
            {
                if (item != null)
                {
                    XmlAttribute attr = item.Attributes["Tk"];
                    if (attr != null)
                    {
                        string stk = attr.InnerText;
                        if (stk != "")
                        {
                            if (collection != null)
                            {
                                ASRR existingRR = collection[stk];
                                if (existingRR != null)
                                {
                                    rVal = 3061;
                                    throw new Exception("Token already exists");
                                }
                            }
                            else
                            {
                                // We have to trust the user of this object that he does not have an
                                // RR with the same Token id within a list of RRs
                                // can't check
                            }
                        }
                        else
                        {
                            rVal = 3061;
                            throw new Exception("Empty Token attribute");
                        }

                        // Token is assigned only after all checks have passed, so a rejected node
                        // never alters this item.
                        Token = stk;
                    }
                    else
                    {
                        rVal = 3061;
                        throw new Exception("No Token attribute found");
                    }

                    // The value is read only after the token is accepted; an element with no text
                    // gives "".
                    ValueString = item.InnerText;
                }
                else
                {
                    rVal = 3061;
                    throw new Exception("Empty ASRR Node");

                }
            }

            catch (Exception ex)
            {
                log.Error("Error reading data for ASRR", ex);
                if (rVal == 0)
                {
                    rVal = 3998;
                }
            }

            return rVal;
        }

        public void logMe()
        {
            log.Debug("Token '" + Token + "': '" + ValueString + "'");
        }

        public ASRR()
        {
        }

        /// <summary>
        /// Passing the list here only enables the duplicate check in readFromNode; it does not add
        /// this item to the list.
        /// </summary>
        public ASRR(ASRRs coll)
        {
            collection = coll;
        }
    }


    /// <summary>
    /// ArrayList of ASRR items plus result header fields. Returncode starts at 3998 and Ack at -1
    /// until they are set or read from a Def element.
    /// </summary>
    public class ASRRs : ArrayList
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string initialKeyMac = "<MAC_INITIAL_KEY>";
        private const string initialKeyWindows = "<WINDOWS_INITIAL_KEY>";

        private string sMessage = "";
        private int iReturncode = 3998;
        private int iAck = -1;
        /// <summary>
        /// Selects the packing format in packResult, either 101 or 715; the default constructor
        /// leaves 0, which makes packResult fail.
        /// </summary>
        private int controlType = 0;
        private string sRPW = "";
        public string Message { get => sMessage; set => sMessage = value; }
        public int Returncode { get => iReturncode; set => iReturncode = value; }
        public int Ack { get => iAck; set => iAck = value; }
        public string RPW { get => sRPW; set => sRPW = value; }

        public new ASRR this[int index]
        {
            get { return base[index] as ASRR; }
            set { base[index] = value; }
        }

        /// <summary>
        /// Linear search by token. The getter returns the first match or null. The setter replaces
        /// every item with that token and adds nothing when none matches, so new tokens are added
        /// through setParam.
        /// </summary>
        public ASRR this[string token]
        {
            get
            {
                for (int i = 0; i < Count; i++)
                {
                    var tmp = this[i];
                    if (tmp.Token == token)
                    {
                        return tmp;
                    }
                }
                return null;
            }
            set
            {
                for (int i = 0; i < Count; i++)
                {
                    if (this[i].Token == token)
                    {
                        this[i] = value;
                    }
                }
            }
        }

        /// <summary>
        /// Produces
        /// &lt;ASRRs&gt;&lt;Def&gt;&lt;RetCode/&gt;&lt;RetMsg/&gt;&lt;Ack/&gt;&lt;/Def&gt;&lt;Pars&gt;&lt;Rs
        /// Tk=...&gt;value&lt;/Rs&gt;...&lt;/Pars&gt;&lt;/ASRRs&gt; with a UTF-8 standalone
        /// declaration, with items in list order. Returns "" if any step throws.
        /// </summary>
        public string buildXML()
        {
            string rVal = "";

            try
            {
                XmlDocument doc = new XmlDocument();

                XmlDeclaration xmldecl;
                xmldecl = doc.CreateXmlDeclaration("1.0", null, null);
                xmldecl.Encoding = "UTF-8";
                xmldecl.Standalone = "yes";
                doc.AppendChild(xmldecl);


                XmlElement xmlCmd = doc.CreateElement("ASRRs");
                doc.AppendChild(xmlCmd);

                // element def
                XmlElement elemDef = doc.CreateElement("Def");
                XmlElement elemRetcode = doc.CreateElement("RetCode");
                elemRetcode.InnerText = Convert.ToString(Returncode);
                XmlElement elemMessage = doc.CreateElement("RetMsg");
                elemMessage.InnerText = Message;
                XmlElement elemAck = doc.CreateElement("Ack");
                elemAck.InnerText = Convert.ToString(Ack);

                XmlElement elemPars = doc.CreateElement("Pars");

                // put elements together
                elemDef.AppendChild(elemRetcode);
                elemDef.AppendChild(elemMessage);
                elemDef.AppendChild(elemAck);

                xmlCmd.AppendChild(elemDef);
                xmlCmd.AppendChild(elemPars);

                for (int i = 0; i < Count; i++)
                {
                    XmlElement elemRR = doc.CreateElement("Rs");
                    // The return code of fillElement is ignored here, so an item that fails to
                    // fill still gets its Rs element appended.
                    this[i].fillElement(elemRR);
                    elemPars.AppendChild(elemRR);
                }

                rVal = doc.OuterXml;

            }
            catch (Exception ex)
            {
                log.Error("Error building ASReq Result", ex);
                rVal = "";
            }

            return rVal;
        }

        public void logMe()
        {
            log.Debug("ASReq Result:");
            log.Debug("Returncode=" + Returncode);
            log.Debug("Message=" + Message);
            log.Debug("Ack=" + Ack);
            for (int i = 0; i < Count; i++)
            {
                this[i].logMe();
            }
            log.Debug("-----------------------");
        }

        // Tools
        private string getRandomString(int length, bool convertBase64)
        {
            // Draws one random byte at a time, discards 254 and 255, and appends each kept byte as
            // the char with that code. The string therefore has exactly length characters with
            // codes 0 to 253 before the optional Base64 conversion through LPUtils.
            StringBuilder stringBuilder = new StringBuilder();

            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[1];
                while (stringBuilder.Length < length)
                {
                    random.GetBytes(buffer);
                    if (buffer[0] < 254)
                    {
                        stringBuilder.Append(Convert.ToChar(buffer[0]));
                    }
                }
            }

            string rVal = stringBuilder.ToString();

            if (convertBase64)
            {
                rVal = LPUtils.convertToBase64(rVal);
            }

            return rVal;
        }


        // a delta for checking data with defference in timezones
        private string getTicket()
        {
            // Moves local now back by (Year + 54) hours and forward by (Year + 3) minutes before
            // converting to UTC. isTicketValid applies the reverse shift, which cancels exactly
            // only when both sides read the same current year.
            DateTime present = DateTime.Now;
            present = present.AddHours(-DateTime.Now.Year - 54);
            present = present.AddMinutes(DateTime.Now.Year + 3);

            string rVal = string.Format("{0:yyyy-MM-ddTHH:mm:sszzz}", present.ToUniversalTime());
            return rVal;
        }

        /// <summary>
        /// For 715 the layout is: random prefix, "++**#+", the ticket encoded with permutPw5(RPW +
        /// Windows initial key), "+++*#**", then the XML, all encoded with RPW through
        /// codeStringForWin. For 101 the separators differ and the ticket key is RPW itself coded
        /// with the Mac initial key. Any other control type, or any exception, returns "".
        /// </summary>
        public string packResult()
        {
            string rVal = "";

            try
            {
                string theData = buildXML();

                // A fresh 14-character random prefix makes identical results encode differently on
                // each call.
                string packValue = getRandomString(14, true); // to make the result always different
                string currentTicket = getTicket();

                log.Debug("****** ASReq result ******");
                log.Debug(theData);
                log.Debug("******************************");

                switch (controlType)
                {
                    // Mac format: the ticket key is RPW coded with the Mac initial key, and
                    // "***##+" and "**##**" separate the parts.
                    case 101:
                        // start: ticket encoding
                        currentTicket = LPUtils.codeStringForMac(currentTicket, LPUtils.codeStringForMac(RPW, initialKeyMac));
                        // end: ticket encoding

                        rVal = LPUtils.codeStringForMac(packValue + "***##+" + currentTicket + "**##**" + theData, RPW);
                        break;
                    // Windows format. decodeResult expects exactly these separators and this key
                    // derivation, so changing either side requires changing the other.
                    case 715:
                        // start: ticket encoding
                        string permutinitKey = RPW + initialKeyWindows;
                        permutinitKey = LPUtils.permutPw5(permutinitKey);
                        currentTicket = LPUtils.codeStringForWin(currentTicket, permutinitKey);
                        // end: ticket encoding

                        rVal = LPUtils.codeStringForWin(packValue + "++**#+" + currentTicket + "+++*#**" + theData, RPW);
                        break;

                    default:
                        // Throwing here sends control to the catch, so the caller receives "".
                        throw new Exception("Unknown control type " + controlType);
                }
            }
            catch (Exception ex)
            {
                log.Error("Packing result failed", ex);
                rVal = "";
            }

            return rVal;

        }

        /// <summary>
        /// Returns the value of the first item with this token, or "" with a warning when there is
        /// none, so callers cannot tell a missing parameter from an empty value.
        /// </summary>
        public string getParam(string theToken)
        {

            ASRR theASRR = this[theToken];

            if (theASRR != null)
            {
                return theASRR.ValueString;
            }
            else
            {
                log.Warn("Req Return param " + theToken + " not found.");
                return "";
            }
        }

        /// <summary>
        /// Updates the first item with the token, or appends a new item owned by this list; through
        /// this method each token is added at most once.
        /// </summary>
        public void setParam(string theToken, string theValue)
        {

            ASRR theASRR = this[theToken];

            if (theASRR == null)
            {
                theASRR = new ASRR(this);
                theASRR.Token = theToken;
                Add(theASRR);
            }

            theASRR.ValueString = theValue;
        }
        // Interpreting Result
        private int decodeResult(string codedResult, ref string decodedResult, ref string theTicket)
        {
            // Reverses the 715 packing. It decodes with RPW (6003 on failure) and requires
            // non-empty text (6002). It takes the ticket between "++**#+" and "+++*#**" (6001 if
            // that is empty) and everything after "+++*#**" as the XML, then decodes the ticket
            // with permutPw5(RPW + Windows key) (6004 on failure). Returns 0 only when every step
            // succeeds; only this layout is read, whatever controlType holds.
            int iResult = 3998;

            try
            {
                string strDataRow;

                try
                {
                    strDataRow = LPUtils.decodeStringForWin(codedResult, RPW);
                    iResult = 0;
                }
                catch (Exception)
                {
                    log.Error("Decrypting result failed!");
                    strDataRow = "";
                    iResult = 6003;
                }

                if (iResult == 0)
                {
                    if (!string.IsNullOrEmpty(strDataRow))
                    {
                        string proofTicket = SWUtil.getStrUpTo(SWUtil.getStrFrom(strDataRow, "++**#+", ""), "+++*#**", "");
                        if (!string.IsNullOrEmpty(proofTicket))
                        {
                            // decodedResult is set before the ticket is decoded, so it can already
                            // be filled when 6004 is returned.
                            decodedResult = SWUtil.getStrFrom(strDataRow, "+++*#**", "");

                            string permutinitKey = RPW + initialKeyWindows;
                            permutinitKey = LPUtils.permutPw5(permutinitKey);

                            try
                            {
                                theTicket = LPUtils.decodeStringForWin(proofTicket, permutinitKey);
                                iResult = 0;
                            }
                            catch (Exception ex)
                            {
                                log.Error("Decrypting ticket failed!", ex);
                                theTicket = "";
                                iResult = 6004;
                            }
                        }
                        else
                        {
                            log.Error("Ticket can not be extracted");
                            iResult = 6001;
                        }
                    }
                    else
                    {
                        log.Error("Decoding result failed");
                        iResult = 6002;
                    }
                }

            }
            catch (Exception ex)
            {
                log.Error("Error decoding result from ASReq", ex);
                iResult = 3998;
            }


            return iResult;
        }

        private bool isTicketValid(string aTicket)
        {
            // Accepts the ticket when, after getTicket's shift is undone, it lies within 1440
            // minutes of the current UTC time in either direction; empty or unparsable tickets are
            // rejected.
            bool rVal = false;
            try
            {
                if (!string.IsNullOrEmpty(aTicket))
                {
                    try
                    {
                        DateTime proof = SWUtil.parseISO(aTicket).ToUniversalTime();
                        proof = proof.AddHours(DateTime.Now.Year + 54);
                        proof = proof.AddMinutes(-DateTime.Now.Year - 3);

                        int diff = SWUtil.diffInMinutes(proof, DateTime.Now.ToUniversalTime());
                        // For example, a diff of -1440 or 1440 passes and a diff of 1441 fails;
                        // Math.Abs makes the sign of diffInMinutes irrelevant.
                        if (Math.Abs(diff) <= 1440)
                        {
                            rVal = true;
                        }
                        else
                        {
                            log.Error(string.Format("Ticket mismatch({0}) at {1}", diff, DateTime.Now.ToLongTimeString()));
                            rVal = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("Ticket can not be interpreted correctly", ex);
                        rVal = false;
                    }
                }
                else
                {
                    log.Error("No Ticket to check!");
                    rVal = false;
                }
            }
            catch (Exception ex)
            {
                log.Error("Error checking ticket", ex);
                rVal = false;
            }

            return rVal;
        }

        /// <summary>
        /// Parses decoded XML into this list. The root must be ASRRs; otherwise, and on XML syntax
        /// errors, the result is 7001. Def children set Returncode, Message and Ack, with
        /// unparsable numbers becoming -1, and each Rs under Pars becomes an item; a missing Pars
        /// gives 3061.
        /// </summary>
        private int buildASRP(string xmlstring)
        {
            int rVal = 0;

            try
            {
                XmlDocument doc = new XmlDocument();

                try
                {
                    doc.LoadXml(xmlstring);
                }
                catch (Exception ex)
                {
                    log.Error("No valid Result.", ex);
                    rVal = 7001;
                    // Rethrowing reaches the outer catch with 7001 already set.
                    throw;
                }

                XmlElement rootElement = doc.DocumentElement;
                if (rootElement != null)
                {
                    if (rootElement.Name == "ASRRs")
                    {
                        // good
                    }
                    else
                    {
                        rVal = 7001;
                        throw new Exception("Strange Result Structure");
                    }
                }
                else
                {
                    rVal = 7001;
                    throw new Exception("Strange Result Structure");
                }

                XmlNode nodeDef = rootElement.SelectSingleNode("Def");

                // If Def is absent, nodeDef is null and the exception raised here ends in the
                // outer catch as 7001.
                XmlNode nodeIter = nodeDef.FirstChild;
                if (nodeIter != null)
                {

                    for (; nodeIter != null; nodeIter = nodeIter.NextSibling)
                    {

                        if (nodeIter.Name == "RetCode")
                        {
                            Returncode = SWUtil.strToIntDef(nodeIter.InnerText, -1);
                        }

                        if (nodeIter.Name == "RetMsg")
                        {
                            Message = nodeIter.InnerText;
                        }

                        if (nodeIter.Name == "Ack")
                        {
                            Ack = SWUtil.strToIntDef(nodeIter.InnerText, -1);
                        }
                    }
                }
                else
                {
                    log.Error("No def in ASRR");
                }

                XmlNode nodePars = rootElement.SelectSingleNode("Pars");

                if (nodePars != null)
                {
                    nodeIter = nodePars.FirstChild;
                    if (nodeIter != null)
                    {
                        for (; nodeIter != null; nodeIter = nodeIter.NextSibling)
                        {

                            if (nodeIter.Name == "Rs")
                            {
                                // The item is created with this list as its owner, so readFromNode
                                // rejects tokens the list already holds; items that fail are
                                // logged and skipped without changing rVal. New items are appended
                                // to the existing contents, and the list is not cleared first.
                                ASRR newRR = new ASRR(this);

                                if (newRR.readFromNode(nodeIter) == 0)
                                {
                                    Add(newRR);
                                }
                                else
                                {
                                    log.Warn("A Parameter in ASRR can not be read");
                                }
                            }
                        }
                    }
                    else
                    {
                        log.Warn("No Parameters in ASRR");
                    }

                }
                else
                {
                    rVal = 3061;
                    throw new Exception("Missing Parameters in ASReq");
                }

            }

            catch (Exception ex)
            {
                log.Error("Error reading ASRR", ex);
                if (rVal == 0)
                {
                    rVal = 7001;
                }
            }

            return rVal;
        }

        /// <summary>
        /// Runs decodeResult, then the ticket check (3014 if it fails), then buildASRP, and returns
        /// the first non-zero code, or 0. The header fields keep their earlier values when decoding
        /// or the ticket check fails.
        /// </summary>
        public int unpackResult(string encodedResult)
        {
            string decodedResult = string.Empty;
            string theTicket = string.Empty;

            int iRes = decodeResult(encodedResult, ref decodedResult, ref theTicket);
            if (iRes == 0)
            {
                if (isTicketValid(theTicket))
                {
                    iRes = buildASRP(decodedResult);
                    if (iRes == 0)
                    {
                        log.Debug("Successfully unpacked Result");
                    }
                    else
                    {
                        log.Error(string.Format("Taking over result failed with error {0}", iRes));
                    }
                }
                else
                {
                    log.Error("Invalid ticket!");
                    iRes = 3014;
                }
            }
            else
            {
                log.Error(string.Format("Decoding result failed with error {0}", iRes));
            }

            return iRes;
        }


        public ASRRs()
        {
        }

        /// <summary>
        /// ctype selects packResult's format; rpw is the key for both packing and unpacking.
        /// </summary>
        public ASRRs(int ctype, string rpw)
        {
            controlType = ctype;
            RPW = rpw;
        }
    }
}
