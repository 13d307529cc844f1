/*
 * Drives an external license tool by writing XML command files into the application's alg folder,
 * running the tool with their paths as arguments and reading the XML result files it writes back.
 * CheckAndReadWASLicense checks two modules, runs a follow-up module check for any module whose
 * activation state is 2, and publishes both results to ASConfiguration.ASLicenceInfos. ApplyWASKey
 * sends a key with customer data and then rereads the license state through
 * CheckAndReadWASLicense. Each result file must pass checkALGWASVersion before its commands are
 * read. Command and result files are deleted before each run and again in finally blocks.
 */
using System;
using System.Collections.Generic;
using PelteLin.NET;
using System.Xml;
using System.IO;
using System.Diagnostics;
using System.Web;
using System.Reflection;

namespace MelriRa
{
    /// <summary>
    /// Holds per-instance file paths and locks. The constructor reads HttpContext.Current, so an
    /// instance can only be built while a web request is being served.
    /// </summary>
    public class ALGWASWorker
    {
        /// <summary>
        /// Every command, result and log path below is built from this folder. File names are
        /// appended without a separator, so the path returned by fitPath has to end with one.
        /// </summary>
        private String _algDir;
        /// <summary>
        /// Each operation has its own command/result pair, so a check run never touches the
        /// activation files and the reverse.
        /// </summary>
        private String _checkCommandFile;
        private String _checkResultFile;
        private String _checkModuleCommandFile;
        private String _checkModuleResultFile;
        private String _actCommandFile;
        private String _actResultFile;
        /// <summary>
        /// Passed to the tool with -l on every run. Unlike the command and result files, it is
        /// never deleted here.
        /// </summary>
        private String _logFile;

        /// <summary>
        /// Taken only around starting and reading the tool's process, so two runs of the tool from
        /// this instance never overlap.
        /// </summary>
        private object lockALGWASObject = new object();
        /// <summary>
        /// Serializes the two public methods on one instance. ApplyWASKey calls
        /// CheckAndReadWASLicense while holding this lock, which works because C# locks are
        /// reentrant on the same thread.
        /// </summary>
        private object lockObject = new object ();

        public ALGWASWorker()
        {
            _algDir = SWUtil.fitPath(HttpContext.Current.Server.MapPath("~/alg"));
            _checkCommandFile = _algDir + "ALGWASCmd_Check.xml";
            _checkResultFile = _algDir + "ALGWASRes_Check.xml";
            _checkModuleCommandFile = _algDir + "ALGWASCmd_CheckModule.xml";
            _checkModuleResultFile = _algDir + "ALGWASRes_CheckModule.xml";
            _actCommandFile = _algDir + "ALGWASCmd_Activation.xml";
            _actResultFile = _algDir + "ALGWASRes_Activation.xml";
            _logFile = _algDir + "alg_lic_call.log";
        }

        /// <summary>
        /// Runs a check for MMF001 (win) and MMF002 (mac) and parses the result code, activation
        /// state and expiry of each. When either module has activation state 2, it runs a module
        /// check and stores that result code. Returns true after storing both infos, even when the
        /// tool returned a nonzero code and the infos keep their defaults. Returns false only when
        /// an exception is thrown, and then ASLicenceInfos keeps its previous value.
        /// forceCheckModule is written as bool.ToString, that is True or False.
        /// </summary>
        public bool CheckAndReadWASLicense(bool forceCheckModule)
        {
            lock (lockObject)
            {
                try
                {
                    log.Debug("ALGWASWorker.ReadWASLicense called...");
                    ASLicenceInfo wlInfo = new ASLicenceInfo();
                    ASLicenceInfo blInfo = new ASLicenceInfo();

                    // The command ids check_win and check_mac are the ids the result file is later
                    // searched for.
                    String cmdXml = "<ALGWASCmd><Version>" +
                        Assembly.GetExecutingAssembly().GetName().Version.ToString() +
                        "</Version>" +
                        "<Commands>" +
                        "<Command id=\"check_win\" type=\"check\"><ModuleID>MMF001</ModuleID></Command>" +
                        "<Command id=\"check_mac\" type=\"check\"><ModuleID>MMF002</ModuleID></Command>" +
                        "</Commands></ALGWASCmd>";
                    log.Info("Call Check with command: " + cmdXml);
                    StreamWriter file = null;
                    // The command is written only when no file exists at that path; otherwise the
                    // file already there is what the tool reads. The finally block deletes it
                    // after the run either way.
                    if (!File.Exists(_checkCommandFile))
                    {
                        file = new StreamWriter(_checkCommandFile);
                        file.Write(cmdXml);
                        file.Close();
                    }

                    // Removing an old result first means a result file found after the run can
                    // only come from this run.
                    if (File.Exists(_checkResultFile))
                    {
                        log.Debug("The result file already exists. Delete it...");
                        File.Delete(_checkResultFile);
                    }
                    // Paths are quoted so folders containing spaces reach the tool as single
                    // arguments.
                    String parm = " -lic \"" + _checkCommandFile + "\"" +
                                            " -xlic \"" + _checkResultFile + "\"" +
                                            " -l \"" + _logFile + "\"";

                    int ret = CallALGWAS (parm);

                    switch (ret)
                    {
                        // Exit code 0 requires the result file to exist and to hold both commands.
                        // A missing file or node throws, and the method then returns false.
                        case 0:
                            if (File.Exists(_checkResultFile))
                            {
                                XmlDocument doc = new XmlDocument();
                                doc.Load(_checkResultFile);
                                // Rejects a result from a tool with a different major version, or
                                // one with a stale ticket, before any value is read.
                                checkALGWASVersion(doc);
                                XmlNode nodeWin = doc.SelectSingleNode("//Command[@id='check_win']");
                                if (nodeWin == null) { throw new Exception("The result file doesn't contain win information!"); }

                                wlInfo.Type = "win";
                                // A missing result attribute reads as -1 and a missing
                                // ActivationState as 0. Non-numeric text makes Convert throw,
                                // which ends in the catch.
                                wlInfo.Result = Convert.ToInt32(ReadAttribute(nodeWin, "result", "-1"), 10);
                                wlInfo.ActivationState = Convert.ToInt32(ReadNode(nodeWin, "ActivationState", "0"), 10);
                                // Result codes 0 and 1 both count as licensed. Anything else,
                                // including the -1 default, does not.
                                if (wlInfo.Result == 0 || wlInfo.Result == 1)
                                {
                                    wlInfo.Licensed = true;
                                }
                                else
                                {
                                    wlInfo.Licensed = false;
                                }
                                // Replacing spaces with T turns a space-separated date and time
                                // into the form XmlConvert parses. When Expires is absent, the
                                // default is DateTime.MinValue serialized the same way, so it
                                // parses back to MinValue. An empty Expires element also gives
                                // MinValue through the check on the next line.
                                String strApplyDate = ReadNode(nodeWin, "Expires", XmlConvert.ToString(DateTime.MinValue, XmlDateTimeSerializationMode.Local)).Replace(" ", "T");
                                wlInfo.Expires = (strApplyDate == String.Empty) ? DateTime.MinValue : XmlConvert.ToDateTime(strApplyDate, XmlDateTimeSerializationMode.Local);
                                wlInfo.logMe("Win-License");

                                XmlNode nodeMac = doc.SelectSingleNode("//Command[@id='check_mac']");
                                if (nodeMac == null) { throw new Exception("The result file doesn't contain mac information!"); }

                                // Same parsing as for win, against the check_mac command.
                                blInfo.Type = "mac";
                                blInfo.Result = Convert.ToInt32(ReadAttribute(nodeMac, "result", "-1"), 10);
                                blInfo.ActivationState = Convert.ToInt32(ReadNode(nodeMac, "ActivationState", "0"), 10);
                                if (blInfo.Result == 0 || blInfo.Result == 1)
                                {
                                    blInfo.Licensed = true;
                                }
                                else
                                {
                                    blInfo.Licensed = false;
                                }
                                strApplyDate = ReadNode(nodeMac, "Expires", XmlConvert.ToString(DateTime.MinValue, XmlDateTimeSerializationMode.Local)).Replace(" ", "T");
                                blInfo.Expires = (strApplyDate == String.Empty) ? DateTime.MinValue : XmlConvert.ToDateTime(strApplyDate, XmlDateTimeSerializationMode.Local);
                                blInfo.logMe("Mac-License");
                            }
                            else
                            {
                                throw new Exception("There result file wasn't created!");
                            }
                            break;
                        // A nonzero exit code, including -1 from a failed process start, is only
                        // logged. Both infos stay unlicensed with state 0, so no module check
                        // follows and true is still returned.
                        default:
                            log.Error("The ALGWAS returns: " + ret);
                            break;
                    }
                    // Activation state 2 on either module triggers a second tool run. Only modules
                    // in that state get a checkmodule command, so the command holds one or two
                    // entries.
                    if (wlInfo.ActivationState == 2  || blInfo.ActivationState == 2)
                    {
                        cmdXml = "<ALGWASCmd><Version>" +
                            Assembly.GetExecutingAssembly().GetName().Version.ToString() +
                            "</Version>" +
                            "<Commands>" +
                            ((wlInfo.ActivationState == 2) ? ("<Command id=\"checkmodule_win\" type=\"checkmodule\"><ModuleID>MMF001</ModuleID><ForceCheck>" + forceCheckModule.ToString() + "</ForceCheck></Command>") : (String.Empty)) +
                            ((blInfo.ActivationState == 2) ? ("<Command id=\"checkmodule_mac\" type=\"checkmodule\"><ModuleID>MMF002</ModuleID><ForceCheck>" + forceCheckModule.ToString() + "</ForceCheck></Command>") : (String.Empty)) +
                            "</Commands></ALGWASCmd>";
                        log.Info("Call CheckModule with command: " + cmdXml);
                        // Unlike the check command, this file is always rewritten, so its module
                        // list matches the current states.
                        if (File.Exists(_checkModuleCommandFile))
                        {
                            log.Debug("The cmd file already exists. Delete it...");
                            File.Delete(_checkModuleCommandFile);
                        }

                        file = new StreamWriter(_checkModuleCommandFile);
                        file.Write(cmdXml);
                        file.Close();

                        if (File.Exists(_checkModuleResultFile))
                        {
                            log.Debug("The result file already exists. Delete it...");
                            File.Delete(_checkModuleResultFile);
                        }
                        parm = " -lic \"" + _checkModuleCommandFile + "\"" +
                                " -xlic \"" + _checkModuleResultFile + "\"" +
                                " -l \"" + _logFile + "\"";

                        ret = CallALGWAS(parm);

                        // A nonzero exit leaves CheckModuleResult at -1 for the modules that were
                        // asked about.
                        switch (ret)
                        {
                            case 0:
                                if (File.Exists(_checkModuleResultFile))
                                {
                                    XmlDocument doc = new XmlDocument();
                                    doc.Load(_checkModuleResultFile);
                                    checkALGWASVersion(doc);

                                    // Nodes are looked up only for modules that were included in
                                    // the command. A missing node for one of them throws.
                                    if (wlInfo.ActivationState == 2)
                                    {

                                        XmlNode nodeWin = doc.SelectSingleNode("//Command[@id='checkmodule_win']");
                                        if (nodeWin == null) { throw new Exception("The result file doesn't contain win information!"); }
                                        wlInfo.CheckModuleResult = Convert.ToInt32(ReadAttribute(nodeWin, "result", "-1"), 10);
                                        log.Debug("CheckModule Win returns: " + wlInfo.CheckModuleResult);
                                    }

                                    if (blInfo.ActivationState == 2)
                                    {
                                        XmlNode nodeMac = doc.SelectSingleNode("//Command[@id='checkmodule_mac']");
                                        if (nodeMac == null) { throw new Exception("The result file doesn't contain mac information!"); }
                                        blInfo.CheckModuleResult = Convert.ToInt32(ReadAttribute(nodeMac, "result", "-1"), 10);
                                        log.Debug("CheckModule Mac returns: " + blInfo.CheckModuleResult);
                                    }
                                }
                                else
                                {
                                    throw new Exception("There result file wasn't created!");
                                }
                                break;
                            default:
                                log.Error("The ALGWAS returns: " + ret);
                                break;
                        }
                    }

                    // Index 0 is win and index 1 is mac; ASConfiguration.BasicLicense and
                    // IsLicenseExpired read the list by these positions.
                    ASConfiguration.ASLicenceInfos = new List <ASLicenceInfo> () { wlInfo, blInfo };

                    return true;
                }
                catch (Exception e)
                {
                    log.Error("ALGWASWorker.IsWASLicensed caused an exception:", e);
                    return false;
                }
                finally
                {
                    // All four check files are removed on every exit path, including the return
                    // inside try, so nothing from this run is left for the next call.
                    if (File.Exists(_checkModuleCommandFile))
                    {
                        log.Debug("Clean up check module command file...");
                        File.Delete(_checkModuleCommandFile);
                    }

                    if (File.Exists(_checkModuleResultFile))
                    {
                        log.Debug("Clean up check module result file...");
                        File.Delete(_checkModuleResultFile);
                    }

                    if (File.Exists(_checkCommandFile))
                    {
                        log.Debug("Clean up check command file...");
                        File.Delete(_checkCommandFile);
                    }

                    if (File.Exists(_checkResultFile))
                    {
                        log.Debug("Clean up check result file...");
                        File.Delete(_checkResultFile);
                    }
                }
            }
        }

        /// <summary>
        /// Sends info.Key, customer name and email in one applyoractivate command, then refreshes
        /// the stored license state. Returns an empty string on result 0, and text with localized
        /// entry 627 on result 258. Any other result gives "Error: " plus the code. A tool failure
        /// or any exception, such as a null info or an empty key, gives the unexpected.error text.
        /// </summary>
        public String ApplyWASKey(ASLicenceInfo info, String language)
        {
            lock (lockObject)
            {
                try
                {
                    log.Debug("ALGWASWorker.ActivateWAS called...");

                    if (info == null) { throw new Exception("ASLicenceInfo is null"); }
                    if (String.IsNullOrEmpty(info.Key)) { throw new Exception("ASLicenceInfo doesn't contain a key"); }

                    // Key, customer name and email are XML-escaped, so characters like < or &
                    // cannot break the command document.
                    String escapedKey = System.Security.SecurityElement.Escape(info.Key);
                    String cmdXml = "<ALGWASCmd><Version>" +
                        Assembly.GetExecutingAssembly().GetName().Version.ToString() +
                        "</Version>" +
                        "<Commands>" +
                        "<Command id=\"applyoractivate\" type=\"applyoractivate\"><Key>" + escapedKey + "</Key><Customername>" + System.Security.SecurityElement.Escape(info.CustomerName) + "</Customername><EMail>" + System.Security.SecurityElement.Escape(info.Email) + "</EMail></Command>" +
                        "</Commands></ALGWASCmd>";

                    if (File.Exists(_actCommandFile))
                    {
                        log.Debug("The command file already exists. Delete it...");
                        File.Delete(_actCommandFile);
                    }
                    // The escaped key is replaced with *** so it never reaches the log.
                    log.Info("Write command file: " + cmdXml.Replace(escapedKey, "***"));
                    StreamWriter file = new StreamWriter(_actCommandFile);
                    file.Write(cmdXml);
                    file.Close();

                    if (File.Exists(_actResultFile))
                    {
                        log.Debug("The result file already exists. Delete it...");
                        File.Delete(_actResultFile);
                    }
                    // -tck passes the current time scrambled by SWUtil.scrambleTimestamp. Only the
                    // activation run sends a ticket; the check runs do not.
                    String parm = " -lic \"" + _actCommandFile + "\"" +
                                            " -xlic \"" + _actResultFile + "\"" +
                                            " -tck " + SWUtil.scrambleTimestamp(DateTime.Now, "COMMAND_TICKET_KEY_PLACEHOLDER", 5) +
                                            " -l \"" + _logFile + "\"";

                    int ret = CallALGWAS(parm);

                    switch (ret)
                    {
                        case 0:
                            if (File.Exists(_actResultFile))
                            {
                                XmlDocument doc = new XmlDocument();
                                doc.Load(_actResultFile);
                                checkALGWASVersion(doc);

                                XmlNode nodeActivate = doc.SelectSingleNode("//Command[@id='applyoractivate']");
                                if (nodeActivate == null) { throw new Exception("The result file doesn't contain applyoractivate information!"); }

                                int result = Convert.ToInt32(ReadAttribute(nodeActivate, "result", "-1"), 10);
                                // The license state is reread before returning, whatever the
                                // result code, so ASLicenceInfos reflects the key just applied.
                                // The nested call uses its own files and lock re-entry, and its
                                // return value is not used here.
                                CheckAndReadWASLicense (false);
                                if (result == 0)
                                {
                                    return string.Empty;

                                }
                                else if (result == 258)
                                {
                                    return "Error: 258 (" + MKLanguageCollection.LanguageCollection.getTextForID(language, 627) + ")";
                                }
                                else
                                {
                                    return "Error: " + result.ToString ();

                                }
                            }
                            else
                            {
                                throw new Exception("There result file wasn't created!");
                            }
                        // Reached for any nonzero exit code, including -1 from CallALGWAS when the
                        // process could not be run.
                        default:
                            log.Error("The ALGWAS returns: " + ret);
                            return LPWASLanguageCollection.getErrorText(language, "unexpected.error");
                    }
                }
                catch (Exception e)
                {
                    log.Error("ALGWASWorker.ActivateWAS caused an exception:", e);
                    return LPWASLanguageCollection.getErrorText(language, "unexpected.error");
                }
                finally
                {
                    // Runs after every return path, including the successful one, so activation
                    // files never outlive the call.
                    if (File.Exists(_actCommandFile))
                    {
                        log.Debug("Clean up command file...");
                        File.Delete(_actCommandFile);
                    }

                    if (File.Exists(_actResultFile))
                    {
                        log.Debug("Clean up result file...");
                        File.Delete(_actResultFile);
                    }
                }
            }
        }

        /// <summary>
        /// Throws unless the result has a ResultVersion whose major part matches this assembly's.
        /// If a ResultTicket is present, its unscrambled time must also lie within 240 minutes of
        /// the local clock in either direction. A result without a ticket passes that second check.
        /// </summary>
        private static void checkALGWASVersion(XmlDocument doc)
        {
            XmlNode versionNode = doc.SelectSingleNode("//ResultVersion");
            if (versionNode != null)
            {
                String strALGWASMainVersion = versionNode.InnerText;
                // Both versions are reduced to the part getStrUpTo returns for "." and trimmed. An
                // empty major part never counts as a match.
                String algMajor = SWUtil.getStrUpTo(strALGWASMainVersion, ".").Trim();
                String asMainVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                String asMajor = SWUtil.getStrUpTo(asMainVersion, ".").Trim();
                if (asMajor == algMajor && !String.IsNullOrEmpty(asMajor))
                {
                    log.Debug("Base-Version of AS (" + asMainVersion + ") and ALGWAS (" + strALGWASMainVersion + ") is identical.");
                }
                else
                {
                    throw new Exception("AS " + asMainVersion + " and ALGWAS " + strALGWASMainVersion + " can not be used together.");
                }
            }
            else
            {
                throw new Exception("AS " + Assembly.GetExecutingAssembly().GetName().Version.ToString() + " can not use this version of ALGWAS.");
            }

            XmlNode ticketNode = doc.SelectSingleNode("//ResultTicket");
            if (ticketNode != null)
            {
                DateTime ticket = SWUtil.unscrambleTimestamp(ticketNode.InnerText, "RESULT_TICKET_KEY_PLACEHOLDER", 5);
                TimeSpan diff = ticket - DateTime.Now;
                // 240 minutes is four hours. A ticket three hours behind gives a diff of -180 and
                // passes; one five hours ahead gives 300 and throws.
                if (Math.Abs(diff.TotalMinutes) > 240)
                {
                    throw new Exception("The result file's ticket is not valid. Probably a wrong version of ALGWAS is used!");
                }
            }
        }

        /// <summary>
        /// Returns the text of the first node that the XPath name selects under parent, or
        /// defaultValue when there is none. An element that exists but is empty gives an empty
        /// string, not the default.
        /// </summary>
        private String ReadNode(XmlNode parent, String name, String defaultValue)
        {
            XmlNode node = parent.SelectSingleNode(name);
            if (node == null) { return defaultValue; }
            return node.InnerText;
        }

        /// <summary>
        /// Returns defaultValue when parent has no attribute of that name.
        /// </summary>
        private String ReadAttribute(XmlNode parent, String name, String defaultValue)
        {
            XmlAttribute attr = parent.Attributes[name];
            if (attr == null) { return defaultValue; }
            return attr.Value;
        }

        /// <summary>
        /// Starts the configured tool with paramList, waits for it to finish and returns its exit
        /// code. Any exception, such as a missing executable, is logged and turned into -1, which
        /// callers treat like any other nonzero code.
        /// </summary>
        private int CallALGWAS (string paramList)
        {
            try
            {
                log.Debug("ALGWASWorker.CallALGWAS was called with: " + ASConfiguration.ALGWAS + " " + paramList);
                ProcessStartInfo psi = new ProcessStartInfo(ASConfiguration.ALGWAS, paramList);
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                // UseShellExecute must be false for standard output to be redirected.
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                using (Process process = new Process())
                {
                    lock (lockALGWASObject)
                    {
                        process.StartInfo = psi;
                        process.Start();
                        // Output is read to the end before WaitForExit. Waiting first could block
                        // forever once the tool filled the output pipe and waited for a reader.
                        String result = process.StandardOutput.ReadToEnd();
                        process.WaitForExit();
                        int ret = process.ExitCode;
                        log.Info("The ALGWAS returns " + ret + ": " + result);
                        return ret;
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("ALGWASWorker.CallALGWAS caused an exception:", e);
                return -1;
            }
        }

        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
