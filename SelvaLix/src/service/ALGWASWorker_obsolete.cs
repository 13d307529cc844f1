/*
 * Runs an external licence tool as a child process and exchanges XML files with it to read and
 * activate licences for two modules, storing the outcome in ASConfiguration.ASLicenceInfos. Each
 * public operation writes a command document into the tool folder and deletes any stale result
 * file. It then launches the tool with the command, result and log paths. On exit code 0 it loads
 * the result document, validates its version and ticket in checkALGWASVersion, and reads
 * per-command result attributes and child nodes through ReadNode and ReadAttribute.
 * CheckAndReadWASLicense runs a check pass and, when either module reports activation state 2, a
 * second checkmodule pass; ApplyWASKey sends an apply-or-activate command and then reruns the
 * check so the configuration follows the new state. Both public methods hold lockObject, process
 * launches are serialized on lockALGWASObject, and the command and result files are removed in
 * finally blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security;
using System.Xml;

using log4net;
using PelteLinMySQL.NET;
using SelvaLix.Impl;

namespace SelvaLix.service
{
    /// <summary>
    /// Bridge to the ALGWAS.exe to check the licence. It is a direct (synchronous) API.
    /// </summary>
    /// <example>new ALGWASWorker(algPath).CheckAndReadWASLicense</example>
    /// 
    /// <param name="algPath">the path to the folder with the algwas.exe.</param>
    public class ALGWASWorker_obsolete
    {
        /// <summary>
        /// Reads the WAS licence and sets the license info in the configuration. This method uses the ALGWAS.exe.
        /// </summary>
        /// 
        /// <returns>true, if the licence is fine (the WAS license is read out and stored in the configuration). False otherwise.</returns>
        public bool CheckAndReadWASLicense(bool forceCheckModule)
        {
            // Serializes whole check runs on this instance because every run uses the same fixed
            // command and result file paths; C# locks are reentrant, so ApplyWASKey can call this
            // method while it already holds the lock.
            lock (this.lockObject)
            {
                // Any exception is logged and turns into a false return, including those thrown
                // below for missing result files or nodes and for failed version or ticket checks;
                // the finally block then removes the files.
                try
                {
                    log.Debug("ALGWASWorker.ReadWASLicense called...");

                    // prepare output
                    ASLicenceInfo licInfo = new ASLicenceInfo();
                    // licInfo describes module MMF001 under type "win" and licInfo2 module MMF002
                    // under type "mac"; both go into the configuration even when their fields were
                    // never filled from a result file.
                    ASLicenceInfo licInfo2 = new ASLicenceInfo();

                    // prepare the command file for the CHECK
                    string paramList = "<ALGWASCmd>" +
                        "<Version>" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + "</Version>" +
                        "<Commands>" +
                        "<Command id=\"check_win\" type=\"check\">" +
                        "<ModuleID>MMF001</ModuleID>" +
                        "</Command>" +
                        "<Command id=\"check_mac\" type=\"check\">" +
                        "<ModuleID>MMF002</ModuleID>" +
                        "</Command>" +
                        "</Commands>" +
                        "</ALGWASCmd>";

                    // The command file is written only when none exists yet, so a file already at
                    // that path is passed to the tool as it is instead of this freshly built
                    // command.
                    log.Info("Call Check with command: " + paramList);
                    StreamWriter fout = null;
                    if (!File.Exists(this._checkCommandFile))
                    {
                        fout = new StreamWriter(this._checkCommandFile);
                        fout.Write(paramList);
                        fout.Close();
                    }

                    // A stale result file is removed first, so the File.Exists test after the call
                    // only sees output of this run.
                    if (File.Exists(this._checkResultFile))
                    {
                        log.Debug("The result file already exists. Delete it...");
                        File.Delete(this._checkResultFile);
                    }

                    // Paths are wrapped in quotes so folders containing spaces stay single
                    // arguments; -lic names the command file, -xlic the result file and -l the
                    // tool's log file.
                    string param = " -lic \"" + this._checkCommandFile +
                        "\" -xlic \"" + this._checkResultFile +
                        "\" -l \"" + this._logFile + "\"";
                    // CallALGWAS returns the tool's exit code, or -1 when starting or waiting on
                    // the process threw, and that value lands in the default branch.
                    int res = this.CallALGWAS(param);

                    switch (res)
                    {
                        // Only exit code 0 leads to parsing; a missing result file despite code 0
                        // is thrown as an error, so the method returns false.
                        case 0:     // operation successful
                            {
                                // hand over license information
                                if (File.Exists(this._checkResultFile))
                                {
                                    //parse result
                                    XmlDocument doc = new XmlDocument();
                                    doc.Load(this._checkResultFile);

                                    // check version of result.
                                    checkALGWASVersion(doc);

                                    // *******************************************
                                    // *** Fetch WIN license information
                                    XmlNode wComm = doc.SelectSingleNode("//Command[@id='check_win']");
                                    // A result without the check_win command fails the whole run,
                                    // so no partially filled configuration is stored.
                                    if (wComm == null)
                                    {
                                        throw new Exception("The result file doesn't contain win information!");
                                    }

                                    licInfo.Type = "win";
                                    // The result attribute falls back to "-1" and ActivationState
                                    // to "0" when absent; Convert.ToInt32 with base 10 throws on
                                    // non-numeric text, which the catch below turns into false.
                                    licInfo.Result = Convert.ToInt32(this.ReadAttribute(wComm, "result", "-1"), 10);
                                    licInfo.ActivationState = Convert.ToInt32(this.ReadNode(wComm, "ActivationState", "0"), 10);

                                    // Result codes 0 and 1 both count as licensed; any other
                                    // value, including the -1 fallback for a missing attribute,
                                    // gives Licensed false.
                                    if (licInfo.Result == 0 ||
                                        licInfo.Result == 1)
                                    {
                                        licInfo.Licensed = true;
                                    }
                                    else
                                    {
                                        licInfo.Licensed = false;
                                    }

                                    // The tool may separate date and time with a space; replacing
                                    // it with "T" yields the form XmlConvert.ToDateTime expects.
                                    // When Expires is absent the fallback is DateTime.MinValue
                                    // already in XML form, so it converts back to MinValue.
                                    string date = this.ReadNode(wComm, "Expires", XmlConvert.ToString(DateTime.MinValue, XmlDateTimeSerializationMode.Local)).Replace(" ", "T");
                                    // An Expires element that is present but empty is mapped to
                                    // DateTime.MinValue instead of being parsed, since an empty
                                    // string cannot be converted.
                                    licInfo.Expires = (date == string.Empty) ? DateTime.MinValue : XmlConvert.ToDateTime(date, XmlDateTimeSerializationMode.Local);

                                    licInfo.logMe("Win-License");
                                    // *******************************************
                                    // *** Fetch OSX license information
                                    XmlNode mComm = doc.SelectSingleNode("//Command[@id='check_mac']");
                                    // The same rules as for the win entry apply here to the
                                    // check_mac command and licInfo2.
                                    if (mComm == null)
                                    {
                                        throw new Exception("The result file doesn't contain mac information!");
                                    }

                                    licInfo2.Type = "mac";
                                    licInfo2.Result = Convert.ToInt32(this.ReadAttribute(mComm, "result", "-1"), 10);
                                    licInfo2.ActivationState = Convert.ToInt32(this.ReadNode(mComm, "ActivationState", "0"), 10);

                                    if (licInfo2.Result == 0 ||
                                        licInfo2.Result == 1)
                                    {
                                        licInfo2.Licensed = true;
                                    }
                                    else
                                    {
                                        licInfo2.Licensed = false;
                                    }

                                    date = this.ReadNode(mComm, "Expires", XmlConvert.ToString(DateTime.MinValue, XmlDateTimeSerializationMode.Local)).Replace(" ", "T");
                                    licInfo2.Expires = (date == string.Empty) ? DateTime.MinValue : XmlConvert.ToDateTime(date, XmlDateTimeSerializationMode.Local);
                                    licInfo2.logMe("Mac-License");
                                    // 
                                    // *******************************************
                                }
                                else
                                {
                                    throw new Exception("There result file wasn't created!");
                                }
                                break;
                            }
                        // A non-zero exit code is only logged; the method carries on with the info
                        // objects as constructed, still stores them and still returns true.
                        default:
                            {
                                log.Error("The ALGWAS returns: " + res.ToString());
                                break;
                            }
                    }

                    // The second pass runs only when at least one module reported ActivationState
                    // 2, and its command holds a checkmodule entry just for those modules; for
                    // example win 2 and mac 0 yields a document with checkmodule_win only.
                    if (licInfo.ActivationState == 2 || licInfo2.ActivationState == 2)
                    {
                        // forceCheckModule is written via bool.ToString, so the ForceCheck element
                        // contains "True" or "False".
                        paramList = "<ALGWASCmd>" +
                            "<Version>" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + "</Version>" +
                            "<Commands>" +
                            (licInfo.ActivationState == 2 ? "<Command id=\"checkmodule_win\" type=\"checkmodule\">" +
                            "<ModuleID>MMF001</ModuleID>" +
                            "<ForceCheck>" + forceCheckModule.ToString() + "</ForceCheck>" +
                            "</Command>" : string.Empty) +
                            (licInfo2.ActivationState == 2 ? "<Command id=\"checkmodule_mac\" type=\"checkmodule\">" +
                            "<ModuleID>MMF002</ModuleID>" +
                            "<ForceCheck>" + forceCheckModule.ToString() + "</ForceCheck>" +
                            "</Command>" : string.Empty) +
                            "</Commands>" +
                            "</ALGWASCmd>";

                        log.Info("Call CheckModule with command: " + paramList);
                        // Unlike the check command file, this command file is always deleted and
                        // rewritten, because its content depends on the activation states just
                        // read.
                        if (File.Exists(this._checkModuleCommandFile))
                        {
                            log.Debug("The cmd file already exists. Delete it...");
                            File.Delete(this._checkModuleCommandFile);
                        }

                        fout = new StreamWriter(this._checkModuleCommandFile);
                        fout.Write(paramList);
                        fout.Close();

                        if (File.Exists(this._checkModuleResultFile))
                        {
                            log.Debug("The result file already exists. Delete it...");
                            File.Delete(this._checkModuleResultFile);
                        }

                        param = " -lic \"" + this._checkModuleCommandFile +
                            "\" -xlic \"" + this._checkModuleResultFile +
                            "\" -l \"" + this._logFile + "\"";
                        // res is reused; a failure here is logged in the default branch below but
                        // leaves the results of the first pass in place.
                        res = this.CallALGWAS(param);

                        switch (res)
                        {
                            case 0:     // operation successful
                                {
                                    // hand over license information
                                    if (File.Exists(this._checkModuleResultFile))
                                    {
                                        //parse result
                                        XmlDocument doc = new XmlDocument();
                                        doc.Load(this._checkModuleResultFile);

                                        // check version of result.
                                        checkALGWASVersion(doc);

                                        // Only commands that were actually sent are looked up, so
                                        // no node is expected for a module that was not queried.
                                        if (licInfo.ActivationState == 2)
                                        {
                                            // *******************************************
                                            // *** Fetch WIN license information
                                            XmlNode wComm = doc.SelectSingleNode("//Command[@id='checkmodule_win']");
                                            if (wComm == null)
                                            {
                                                throw new Exception("The result file doesn't contain win information!");
                                            }

                                            // CheckModuleResult falls back to -1 when the result
                                            // attribute is missing; here it is only logged and
                                            // kept on the info object.
                                            licInfo.CheckModuleResult = Convert.ToInt32(this.ReadAttribute(wComm, "result", "-1"), 10);
                                            log.Debug("CheckModule Win returns: " + licInfo.CheckModuleResult.ToString());
                                        }

                                        if (licInfo2.ActivationState == 2)
                                        {
                                            // *******************************************
                                            // *** Fetch OSX license information
                                            XmlNode mComm = doc.SelectSingleNode("//Command[@id='checkmodule_mac']");
                                            if (mComm == null)
                                            {
                                                throw new Exception("The result file doesn't contain mac information!");
                                            }

                                            licInfo2.CheckModuleResult = Convert.ToInt32(this.ReadAttribute(mComm, "result", "-1"), 10);
                                            log.Debug("CheckModule Mac returns: " + licInfo2.CheckModuleResult.ToString());
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception("There result file wasn't created!");
                                    }

                                    break;
                                }
                            default:
                                {
                                    log.Error("The ALGWAS returns: " + res.ToString());
                                    break;
                                }
                        }
                    }

                    // The configuration receives a new list with exactly two entries, win first
                    // and mac second, replacing any earlier list.
                    ASConfiguration.ASLicenceInfos = new System.Collections.Generic.List<ASLicenceInfo>() { licInfo, licInfo2 };

                    return true;
                }
                catch(Exception e)
                {
                    log.Error("ALGWASWorker.IsWASLicensed caused an exception:", e);
                    return false;
                }
                finally
                {
                    // The command and result files of both passes are removed whether the run
                    // succeeded or failed; the log file is kept.
                    if (File.Exists(this._checkModuleCommandFile))
                    {
                        log.Debug("Clean up check module command file...");
                        File.Delete(this._checkModuleCommandFile);
                    }
                    if (File.Exists(this._checkModuleResultFile))
                    {
                        log.Debug("Clean up check module result file...");
                        File.Delete(this._checkModuleResultFile);
                    }
                    if (File.Exists(this._checkCommandFile))
                    {
                        log.Debug("Clean up check command file...");
                        File.Delete(this._checkCommandFile);
                    }
                    if (File.Exists(this._checkResultFile))
                    {
                        log.Debug("Clean up check result file...");
                        File.Delete(this._checkResultFile);
                    }
                }
            }
        }

        /// <summary>
        /// Activates the WAS licence on this computer.
        /// </summary>
        /// <returns>Error messages. A message is a content string. Empty content means no error occurred.</returns>
        public string ApplyWASKey(ASLicenceInfo info, string language)
        {
            // Shares lockObject with CheckAndReadWASLicense because both work on files in the same
            // folder and this method calls the check at the end.
            lock (this.lockObject)
            {
                try
                {
                    log.Debug("ALGWASWorker.ActivateWAS called...");

                    // A missing info object or key is thrown and caught below, so the caller gets
                    // the localized "unexpected.error" text rather than an exception.
                    if(info == null)
                    {
                        throw new Exception("ASLicenceInfo is null");
                    }

                    if(String.IsNullOrEmpty(info.Key))
                    {
                        throw new Exception("ASLicenceInfo doesn't contain a key");
                    }

                    // prepare the command file
                    string keyElement = "<Key>" + SecurityElement.Escape(info.Key) + "</Key>";
                    // Key, customer name and e-mail pass through SecurityElement.Escape so
                    // characters such as < or & cannot break the XML; keyElement is kept
                    // separately so the exact key text can be masked in the log line below.
                    string paramList = "<ALGWASCmd>" +
                        "<Version>" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + "</Version>" +
                        "<Commands>" +
                        "<Command id=\"applyoractivate\" type=\"applyoractivate\">" +
                        keyElement +
                        "<Customername>" + SecurityElement.Escape(info.CustomerName) + "</Customername>" +
                        "<EMail>" + SecurityElement.Escape(info.Email) + "</EMail>" +
                        "</Command>" +
                        "</Commands>" +
                        "</ALGWASCmd>";

                    if (File.Exists(this._actCommandFile))
                    {
                        log.Debug("The command file already exists. Delete it...");
                        File.Delete(this._actCommandFile);
                    }

                    // Replace swaps the escaped key element for <Key>***</Key>, so the key text is
                    // not written to the log by this line.
                    log.Info("Write command file: " + paramList.Replace(keyElement, "<Key>***</Key>"));
                    StreamWriter fout = new StreamWriter(this._actCommandFile);
                    fout.Write(paramList);
                    fout.Close();

                    if (File.Exists(this._actResultFile))
                    {
                        log.Debug("The result file already exists. Delete it...");
                        File.Delete(this._actResultFile);
                    }

                    // Besides the file arguments, -tck passes the current local time run through
                    // SWUtil.scrambleTimestamp with the given key and 5.
                    string param = " -lic \"" + this._actCommandFile +
                        "\" -xlic \"" + this._actResultFile +
                        "\" -tck " + SWUtil.scrambleTimestamp(DateTime.Now, "<TICKET_SCRAMBLE_KEY>", 5) +
                        " -l \"" + this._logFile + "\"";
                    int res = this.CallALGWAS(param);

                    switch (res)
                    {
                        case 0:     // operation successful
                            {
                                // hand over license information
                                if (File.Exists(this._actResultFile))
                                {
                                    //parse result
                                    XmlDocument doc = new XmlDocument();
                                    doc.Load(this._actResultFile);

                                    // check version of result.
                                    checkALGWASVersion(doc);

                                    // *******************************************
                                    // *** Fetch activation result
                                    XmlNode aoaComm = doc.SelectSingleNode("//Command[@id='applyoractivate']");
                                    if (aoaComm == null)
                                    {
                                        throw new Exception("The result file doesn't contain applyoractivate information!");
                                    }

                                    // The result attribute defaults to -1 when absent, so a result
                                    // file without it yields the message "Error: -1".
                                    int errorCode = Convert.ToInt32(this.ReadAttribute(aoaComm, "result", "-1"), 10);

                                    // the call the check_win to update the license.
                                    this.CheckAndReadWASLicense(false);

                                    // The check was rerun just above, before this test, so
                                    // ASConfiguration is refreshed after every parsed activation
                                    // attempt, successful or not, and the check's own boolean
                                    // result is ignored. Code 0 then yields an empty string, read
                                    // as success; 258 adds the localized text with id 627 for the
                                    // given language; any other code, e.g. 12, gives "Error: 12".
                                    if (errorCode == 0)
                                    {
                                        return "";
                                    }
                                    else if (errorCode == 258)
                                    {
                                        return "Error: 258 (" + LanguageCollection.getTextForID(language, 627) + ")";
                                    }
                                    else
                                    {
                                        return "Error: " + errorCode.ToString();
                                    }
                                }
                                else
                                {
                                    throw new Exception("There result file wasn't created!");
                                }
                            }
                        // Any non-zero exit code, including -1 from CallALGWAS, returns the
                        // generic localized error without reading a result file.
                        default:
                            {
                                log.Error("The ALGWAS returns: " + res.ToString());
                                return LPWASLanguageCollection.getErrorText(language, "unexpected.error");
                            }
                    }
                }
                catch (Exception e)
                {
                    log.Error("ALGWASWorker.ActivateWAS caused an exception:", e);
                    return LPWASLanguageCollection.getErrorText(language, "unexpected.error");
                }
                finally
                {
                    // Only the activation files are deleted here; the nested check call, when it
                    // ran, removed its own files in its own finally block.
                    if (File.Exists(this._actCommandFile))
                    {
                        log.Debug("Clean up command file...");
                        File.Delete(this._actCommandFile);
                    }
                    if (File.Exists(this._actResultFile))
                    {
                        log.Debug("Clean up result file...");
                        File.Delete(this._actResultFile);
                    }
                }
            }
        }

        // ***********************************************************
        // ***** Helpers *********************************************
        // ***********************************************************

        /// <summary>
        /// Checks (to a certain degree) the version of the ALGWAS.exe.
        /// </summary>
        /// 
        /// <param name="doc">the result document from ALGWAS.exe call.</param>
        private static void checkALGWASVersion(XmlDocument doc)
        {
            // read the version from the result file, even if this is a legacy ALGWAS.exe ( < 2).
            XmlNode versionNode = doc.SelectSingleNode("//ResultVersion");
            // A result without a ResultVersion node is rejected outright.
            if (versionNode != null)
            {
                // strip results from version
                string resultVersion = versionNode.InnerText;
                // Both version strings go through the same SWUtil.getStrUpTo call with "." and are
                // trimmed; only these reduced values are compared, not the full versions.
                string resultBaseVersion = SWUtil.getStrUpTo(resultVersion, ".", "").Trim();

                // strip AS from version
                string assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                string assemblyBaseVersion = SWUtil.getStrUpTo(assemblyVersion, ".", "").Trim();

                // compare base version
                if ((resultBaseVersion == assemblyBaseVersion) && (!String.IsNullOrEmpty(assemblyBaseVersion)))
                {
                    log.Debug("Base-Version of AS (" + assemblyVersion + ") and ALGWAS (" + resultVersion + ") is identical.");
                }
                else
                {
                    throw new Exception("AS " + assemblyVersion + " and ALGWAS " + resultVersion + " can not be used together.");
                }
            }
            else
            {
                throw new Exception("AS " + Assembly.GetExecutingAssembly().GetName().Version.ToString() + " can not use this version of ALGWAS.");
            }

            // check ticket to ensure that we really called ALGWAS.exe.
            XmlNode tckNode = doc.SelectSingleNode("//ResultTicket");
            // The ticket is optional: without a ResultTicket node the time check is skipped
            // entirely.
            if(tckNode != null)
            {
                DateTime tck = SWUtil.unscrambleTimestamp(tckNode.InnerText, "<RESULT_TICKET_KEY>", 5);

                // The window is symmetric: a ticket more than 240 minutes before or after the
                // current local time throws, e.g. a ticket 250 minutes old fails while one 200
                // minutes ahead passes.
                if (Math.Abs((tck - DateTime.Now).TotalMinutes) > 240)
                {
                    throw new Exception("The result file's ticket is not valid. Probably a wrong version of ALGWAS is used!");
                }
            }
        }

        /// <summary>
        /// Reads out the xml node value from the parent. Returns the default value if the node is not found.
        /// </summary>
        private string ReadNode(XmlNode parent, string name, string defaultValue)
        {
            // name is evaluated as an XPath relative to parent, so a plain element name matches a
            // direct child; only the first match is used.
            XmlNode node = parent.SelectSingleNode(name);
            if (node == null)
            {
                return defaultValue;
            }
            else
            {
                // An element that exists but is empty returns an empty string rather than the
                // default, which callers have to handle themselves, as the Expires parsing does.
                return node.InnerText;
            }
        }

        /// <summary>
        /// Reads out the xml node attribute from the parent. Returns the default value if the attribute is not found.
        /// </summary>
        private string ReadAttribute(XmlNode parent, string name, string defaultValue)
        {
            // The Attributes collection yields null for a name that is not present, which maps to
            // the default value.
            XmlAttribute att = parent.Attributes[name];
            if (att == null)
            {
                return defaultValue;
            }
            else
            {
                return att.Value;
            }
        }

        /// <summary>
        /// Calls the ALGWAS.exe safely and synchronously.
        /// </summary>
        /// 
        /// <param name="paramList">a list of parameters for the call..</param>
        /// <returns>The return value of ALGWAS.exe. -1 for a fatal error.</returns>
        private int CallALGWAS(string paramList)
        {
            // Every exception from building or running the process, such as a missing executable,
            // is logged and returned as -1, so callers only ever see exit codes.
            try
            {
                log.Debug("ALGWASWorker.CallALGWAS was called with: " + ASConfiguration.ALGWAS + " " + paramList);

                // The executable path comes from ASConfiguration.ALGWAS, not from the folder
                // passed to the constructor; that folder only decides where command, result and
                // log files go.
                ProcessStartInfo procList = new ProcessStartInfo(ASConfiguration.ALGWAS, paramList);
                procList.WindowStyle = ProcessWindowStyle.Hidden;
                // UseShellExecute has to be false for standard output to be redirected; the
                // captured output is used only for the log entry below.
                procList.UseShellExecute = false;

                procList.RedirectStandardOutput = true;

                using (Process proc = new Process())
                {
                    // A second lock around start and wait keeps the tool runs of this instance
                    // strictly one at a time.
                    lock (this.lockALGWASObject)
                    {
                        proc.StartInfo = procList;
                        proc.Start();
                        // Reading the output to the end before WaitForExit avoids a hang in which
                        // the child blocks on a full output pipe while this thread waits for it to
                        // exit.
                        string processConsoleOutput = proc.StandardOutput.ReadToEnd();
                        proc.WaitForExit();
                        int iError = proc.ExitCode;

                        log.Info("The ALGWAS returns " + iError.ToString() + ": " + processConsoleOutput);

                        // Returning from inside the using block still disposes the Process object.
                        return iError;
                    }
                }
            }
            catch(Exception e)
            {
                log.Error("ALGWASWorker.CallALGWAS caused an exception:", e);
                return -1;
            }
        }

        /// <summary>
        /// Guards only the start-and-wait section in CallALGWAS; it is an instance field, so
        /// separate workers do not exclude each other.
        /// </summary>
        private object lockALGWASObject = new object();

        // Path to the ALGWAS.exe
        private string _algDir = null;

        // Path to the CheckCommandFile - ALGWAS.exe Check
        string _checkCommandFile = null;

        // Path to the CheckResultFile - ALGWAS.exe Check
        string _checkResultFile = null;

        // Path to the CheckModuleCommandFile - ALGWAS.exe CheckModule
        string _checkModuleCommandFile = null;

        // Path to the CheckModuleResultFile - ALGWAS.exe CheckModule
        string _checkModuleResultFile = null;

        // Path to the ActCommandFile - ALGWAS.exe Activate
        string _actCommandFile = null;

        // Path to the ActResultFile - ALGWAS.exe Activate
        string _actResultFile = null;

        // Path to the logFile
        string _logFile = null;

        /// <summary>
        /// Guards the two public operations; like the other lock it belongs to this instance only.
        /// </summary>
        private object lockObject = new object();

        /// <summary>
        /// Log4Net log object for logging events to the AS log.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Constructs a new WAS worker.
        /// </summary>
        /// 
        /// <param name="algPath">the path to the folder with the algwas.exe.</param>
        public ALGWASWorker_obsolete(string algPath)
        {
            // The file names below are appended without adding a separator, so the value from
            // SWUtil.fitPath decides where the files land.
            this._algDir = SWUtil.fitPath(algPath);
            this._checkCommandFile = this._algDir + "ALGWASCmd_Check.xml";
            this._checkResultFile = this._algDir + "ALGWASRes_Check.xml";
            this._checkModuleCommandFile = this._algDir + "ALGWASCmd_CheckModule.xml";
            this._checkModuleResultFile = this._algDir + "ALGWASRes_CheckModule.xml";
            this._actCommandFile = this._algDir + "ALGWASCmd_Activation.xml";
            this._actResultFile = this._algDir + "ALGWASRes_Activation.xml";
            // The log file path is handed to every tool call via -l and, unlike the XML files, is
            // never deleted by this class.
            this._logFile = this._algDir + "alg_lic_call.log";
        }
    }
}
