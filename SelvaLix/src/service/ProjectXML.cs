/*
 * Keeps a licence project's definition in memory and converts it to and from XML. The Default
 * settings become public fields, the licence modules become the list's own items, and the
 * configuration entries go into Configs. readFromXML fills the fields first, then collects every
 * Module element through LPModule.readFromNodeList, and only when at least one module loaded does
 * it hand the root node to Configs. buildXMLstring, logMe and logMeJson walk the same fields,
 * modules and configs in a fixed order and let each module and config write its own part. The
 * string indexer matches a module exactly by ID or name, whereas findModule and the two lookups
 * built on it match case-insensitively on ID only.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Text;
using log4net;

namespace SelvaLix.service
{
   /// <summary>
   /// A licence project definition: the Default settings of one project XML file plus its licence
   /// modules as list items and its configuration entries in Configs. Every item is expected to be
   /// an LPModule; the typed indexers and the foreach loops cast each element, so adding any other
   /// object through the untyped ArrayList methods breaks them.
   /// </summary>
   public class ProjectXML : ArrayList
    {
        /// <summary>
        /// One logger for the whole class, named after ProjectXML. Both the parse errors and the
        /// logMe dump go through it.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns null rather than throwing when the item at the index is not an LPModule.
        /// </summary>
        public LPModule this[int index]
        {
            // base[index] still throws ArgumentOutOfRangeException for an index outside
            // 0..Count-1; only a wrong item type turns into null.
            get { return base[index] as LPModule; }
            // Any LPModule can be stored here, including null, and no duplicate check runs against
            // the other items.
            set { base[index] = value; }
        }

        /// <summary>
        /// Looks a module up by ModuleID or by ModuleName, comparing exactly with case kept, and
        /// the first match wins. Returns null when nothing matches.
        /// </summary>
        public LPModule this[string moduleid]
        {
            // The scan runs in list order, which readFromXML makes the order of the Module
            // elements in the file.
            get
            {
                LPModule m;
                int i=0;
                for (; i<Count; i++) {
                    m = this[i];
                    // The == test compares ordinally, so "Mod1" does not match "MOD1". A null
                    // argument matches a module whose ModuleID or ModuleName is null.
                    if (m.ModuleID == moduleid || m.ModuleName == moduleid) {
                        return m;
                    }
                }
                return null;
            }
            // Replaces every module whose ID or name matches, not only the first one. When nothing
            // matches, the assignment is silently dropped and no module is added.
            set
            {
                // The loop keeps going after a hit, so each item whose ID or name equals moduleid
                // is overwritten with the same value object.
                for (int i = 0; i < Count; i++)
                {
                    if (this[i].ModuleID == moduleid || this[i].ModuleName == moduleid)
                    {
                        this[i] = value;
                    }
                }
            }
        }

        /// <summary>
        /// Read and written as an integer with default 0; no range is enforced here.
        /// </summary>
        public int CopyProtection = 0;
        public int DefaultDiffPct = 0; 
        /// <summary>
        /// buildXMLstring writes this value through LPUtils.codeStringForMac with a password
        /// derived from its pw argument. readFromXML stores the element text as read, trimmed.
        /// </summary>
        public string ProjectSecureKey = "";
        /// <summary>
        /// ReadKey and WriteKey are read and trimmed, and logMe shows them only as a mask.
        /// logMeJson and buildXMLstring do not include them.
        /// </summary>
        public string ReadKey = "";
        public string WriteKey = "";
        /// <summary>
        /// The two protected key fields are filled only by readFromXML. No method in this class
        /// writes or logs them.
        /// </summary>
        public string WriteKeyProtected = "";
        public string ReadKeyProtected = "";
        public string ProjectName = "";
        public string NameLicenceFile = "";
        public string CustomerName = "";
        /// <summary>
        /// Unlike most string settings around it, TagValue is stored without trimming, so leading
        /// and trailing blanks in the file survive.
        /// </summary>
        public string TagValue = "";
        public string WebServiceURL = "";
        public bool ShowWAStartPage = true;
        public bool ShowWAProgressPage = true;
        public bool ShowWAResultPage = true;
        /// <summary>
        /// The word form yields only 0 or 1, while a numeric element can bring any integer into
        /// this field.
        /// </summary>
        public int SecurityLevel = 0;
        /// <summary>
        /// After a read this holds 0 to 3 when the word form was used: auto 1, manual 2, online 3,
        /// anything else 0.
        /// </summary>
        public int TamperDetectionMode = 0;
        /// <summary>
        /// Stays -1 after a read of a file without the element, and buildXMLstring then writes
        /// "-1".
        /// </summary>
        public int TamperDetectionDays = 0;
        public int TamperDetectionGraceTimes = 0;
        /// <summary>
        /// After a read through the word form: on 1, frozen 2, deactivated 3, any other text 0.
        /// </summary>
        public int LicenceVerification = 0;
        public string EndVerification = "";
        public string Manufacturers = "";
        /// <summary>
        /// The field starts at 0, but readFromXML falls back to 1 when the element is missing.
        /// </summary>
        public int NextLicFileKey = 0;
        public bool AllowChangeWASURL = true;
        public bool AllowSetVal = true;
        public bool TamperDetection = false;
        /// <summary>
        /// The word form gives 1 only for "light" in any case and 0 for every other word.
        /// </summary>
        public int ConcurrentUserLevel = 0;
        /// <summary>
        /// Like TamperDetectionDays, an absent element leaves -1, which is logged and written back
        /// unchanged.
        /// </summary>
        public int CheckInterval = 0;
        public int DiffPct = 0;
        public string Reseller = "";
        public string AppVersion = "";
        public bool AllowApplySerialKey = true;
        /// <summary>
        /// Stored as read; readFromXML does not check that a module with this ID exists in the
        /// list.
        /// </summary>
        public string MainModuleID = "";
        public bool UseAlwaysAllModulesForCPSwOn = false;
        public bool NoKeys = false;
        /// <summary>
        /// Defaults to 0 both here and on read; this class does not interpret the value.
        /// </summary>
        public int WebRequestTimeoutInSec = 0;
        public bool AnonymizedMetrics = true;
        public int SignalState = 3;            // 0=no, 1=offline, 2=on NoResend, 3= on, 4=immediate
        public string SystemSignals = "";
        public int BackupInterval = 0;

        /// <summary>
        /// One instance for the object's lifetime. readFromXML fills it through
        /// readConfigsFromProjectXML, and the writers and loggers enumerate it as LPConfig items.
        /// </summary>
        public LPConfigs Configs = new LPConfigs();
        /// <summary>
        /// Set only once the Default element is found, so a file that fails earlier leaves the
        /// previous path in place.
        /// </summary>
        public string SourceFile = "";
        public bool isMain = false;
        public int idPLicence = 0;

        /// <summary>
        /// Loads the project definition from the file. It returns 0 on success, otherwise a
        /// 307x/3080 code, and each failure also posts a project info message. The module list is
        /// cleared only once the file exists and parses, so a missing file keeps the previous
        /// modules. Fields are assigned one by one, so a failure part way leaves a mix of old and
        /// new values.
        /// </summary>
        public int readFromXML(string filename, string projectname) {
            // Stays 0 on the success path; each failure branch overwrites it with its own code
            // before returning.
            int result = 0;

            try {
                // Only existence is checked here. Read errors and XML syntax errors surface as
                // exceptions from Load below.
                FileInfo fi = new FileInfo(filename);

                if (fi.Exists) {
                    XmlDocument doc = new XmlDocument();
                    // A malformed file throws before Clear runs, so the old modules stay and the
                    // catch block returns 3070.
                    doc.Load(filename);
                    log.Debug("Project " + projectname + ": ProjectXML " + filename + " successfully opened.");

                    // Clears before parsing so that a reload does not report the old modules as
                    // redefined.
                    Clear();

                    // XPath on the document node, so this matches only when the root element
                    // itself is named MelreZa.
                    XmlNode projectNode = doc.SelectSingleNode("MelreZa");
                    if (projectNode != null) {
                        // Only a direct child named Default counts; a Default element deeper in
                        // the tree is not found.
                        XmlNode projectdefaultNode = projectNode.SelectSingleNode("Default");
                        if (projectdefaultNode != null) {
                            SourceFile = filename;
                            // Each getter receives the Default node, an element name and the value
                            // to use when no value is read. Order among these assignments does not
                            // matter, since each reads its own element.
                            CopyProtection = LPUtils.getIntFromNode(projectdefaultNode, "CopyProtection", 0);
                            DefaultDiffPct = LPUtils.getIntFromNode(projectdefaultNode, "DefaultDiffPct", 0);
                            Manufacturers = LPUtils.getStringFromNode(projectdefaultNode, "Manufacturers", string.Empty);
                            // The key strings are trimmed, so whitespace or line breaks around the
                            // element text do not become part of the key.
                            ProjectSecureKey = LPUtils.getStringFromNode(projectdefaultNode, "ProjectSecureKey", string.Empty).Trim();
                            ReadKeyProtected = LPUtils.getStringFromNode(projectdefaultNode, "ReadKeyProtected", string.Empty).Trim();
                            WriteKeyProtected = LPUtils.getStringFromNode(projectdefaultNode, "WriteKeyProtected", string.Empty).Trim();
                            WriteKey = LPUtils.getStringFromNode(projectdefaultNode, "WriteKey", string.Empty).Trim();
                            ReadKey = LPUtils.getStringFromNode(projectdefaultNode, "ReadKey", string.Empty).Trim();
                            ProjectName = LPUtils.getStringFromNode(projectdefaultNode, "ProjectName", string.Empty).Trim();
                            NameLicenceFile = LPUtils.getStringFromNode(projectdefaultNode, "NameLicenceFile", string.Empty).Trim();
                            CustomerName = LPUtils.getStringFromNode(projectdefaultNode, "CustomerName", string.Empty).Trim();
                            TagValue = LPUtils.getStringFromNode(projectdefaultNode, "TagValue", string.Empty);
                            WebServiceURL = LPUtils.getStringFromNode(projectdefaultNode, "WebServiceURL", string.Empty).Trim();
                            ShowWAStartPage = LPUtils.getBoolFromNode(projectdefaultNode, "ShowWAStartPage", true);
                            ShowWAProgressPage = LPUtils.getBoolFromNode(projectdefaultNode, "ShowWAProgressPage", true);
                            ShowWAResultPage = LPUtils.getBoolFromNode(projectdefaultNode, "ShowWAResultPage", true);
                            AllowChangeWASURL = LPUtils.getBoolFromNode(projectdefaultNode, "AllowChangeWASURL", true);
                            AllowSetVal = LPUtils.getBoolFromNode(projectdefaultNode, "AllowSetVal", true);
                            // When the element is absent, TamperDetection defaults to true on
                            // read, while the field initialiser is false.
                            TamperDetection = LPUtils.getBoolFromNode(projectdefaultNode, "TamperDetection", true);
                            // -1 here means no integer could be read. The numeric form is tried
                            // first and the text form second, so both old word files and rewritten
                            // numeric files load.
                            SecurityLevel = LPUtils.getIntFromNode(projectdefaultNode, "SecurityLevel", -1);
                            // Any -1 from the integer read, whatever its cause, ends up here. For
                            // example " Advanced " trims and lowers to "advanced" and gives 1,
                            // while "Standard", an empty element or a missing one gives 0.
                            if (SecurityLevel == -1) {  // string value ("Standard", "Advanced")  instead of numbers
                                string help = LPUtils.getStringFromNode(projectdefaultNode, "SecurityLevel", string.Empty);
                                if (help.Trim().ToLower() == "advanced") { 
                                    SecurityLevel = 1;
                                } else {
                                    SecurityLevel = 0;
                                }
                            }
                            TamperDetectionMode = LPUtils.getIntFromNode(projectdefaultNode, "TamperDetectionMode", -1);
                            if (TamperDetectionMode == -1) { // string value ("auto", "manual", "online")  instead of numbers
                                // Trimmed and lowered before the switch, so "Manual " and "MANUAL"
                                // both become 2.
                                string help = LPUtils.getStringFromNode(projectdefaultNode, "TamperDetectionMode", string.Empty).Trim().ToLower();
                                switch (help) {
                                    case "auto": { TamperDetectionMode = 1; break; }
                                    case "manual": { TamperDetectionMode = 2; break; }
                                    case "online": { TamperDetectionMode = 3; break; }
                                    default: { TamperDetectionMode = 0; break; }
                                }
                            }
                            // Unlike the other settings, -1 is kept as the value when the element
                            // is absent.
                            TamperDetectionDays = LPUtils.getIntFromNode(projectdefaultNode, "TamperDetectionDays", -1);
                            // Unlike TamperDetectionDays, this falls back to 0 when the element is
                            // absent.
                            TamperDetectionGraceTimes = LPUtils.getIntFromNode(projectdefaultNode, "TamperDetectionGraceTimes", 0);
                            ConcurrentUserLevel = LPUtils.getIntFromNode(projectdefaultNode, "ConcurrentUserLevel", -1);
                            if (ConcurrentUserLevel == -1) {  // string value ("Light", "Advanced")  instead of numbers
                                // Compared after Trim and ToLower, so only the word light in any
                                // case and spacing gives 1.
                                string help = LPUtils.getStringFromNode(projectdefaultNode, "ConcurrentUserLevel", string.Empty);
                                if (help.Trim().ToLower() == "light") { 
                                    ConcurrentUserLevel = 1;
                                } else {
                                    ConcurrentUserLevel = 0;
                                }
                            }
                            // Also keeps -1 when absent; nothing here turns it into another value.
                            CheckInterval = LPUtils.getIntFromNode(projectdefaultNode, "CheckInterval", -1);
                            DiffPct = LPUtils.getIntFromNode(projectdefaultNode, "DiffPct", 0);
                            // A missing element gives 1, not the field's initial 0.
                            NextLicFileKey = LPUtils.getIntFromNode(projectdefaultNode, "NextLicFileKey", 1);
                            LicenceVerification = LPUtils.getIntFromNode(projectdefaultNode, "LicenceVerification", -1);

                            if (LicenceVerification == -1) { // string value ("On","Frozen","Deactivated")  instead of numbers
                                // For example "Frozen" gives 2, and an absent element gives an
                                // empty string and so 0.
                                string help = LPUtils.getStringFromNode(projectdefaultNode, "LicenceVerification", string.Empty).Trim().ToLower();
                                switch (help) {
                                    case "on": {LicenceVerification = 1;break; }
                                    case "frozen": {LicenceVerification = 2;break; }
                                    case "deactivated": {LicenceVerification = 3;break; }
                                    default: { LicenceVerification = 0; break; }
                                }
                            }
                            // EndVerification, Reseller and AppVersion are stored untrimmed and
                            // unparsed, exactly as the element text comes back.
                            EndVerification = LPUtils.getStringFromNode(projectdefaultNode, "EndVerification", string.Empty);
                            Reseller = LPUtils.getStringFromNode(projectdefaultNode, "Reseller", string.Empty);
                            AppVersion = LPUtils.getStringFromNode(projectdefaultNode, "AppVersion", string.Empty);
                            AllowApplySerialKey = LPUtils.getBoolFromNode(projectdefaultNode, "AllowApplySerialKey", true);
                            // Kept as plain text; the module list below is not consulted to
                            // validate it.
                            MainModuleID = LPUtils.getStringFromNode(projectdefaultNode, "MainModuleID", string.Empty);
                            UseAlwaysAllModulesForCPSwOn = LPUtils.getBoolFromNode(projectdefaultNode, "UseAlwaysAllModulesForCPSwOn", false);
                            NoKeys = LPUtils.getBoolFromNode(projectdefaultNode, "NoKeys", false);
                            // AppVersion is read a second time with the same default, so the
                            // result equals the earlier read.
                            AppVersion = LPUtils.getStringFromNode(projectdefaultNode, "AppVersion", string.Empty);
                            WebRequestTimeoutInSec = LPUtils.getIntFromNode(projectdefaultNode, "WebRequestTimeoutInSec", 0);
                            AnonymizedMetrics = LPUtils.getBoolFromNode(projectdefaultNode, "AnonymizedMetrics", true);
                            // A missing or unknown word falls back to 3 ("on"), the same as the
                            // field initialiser.
                            SignalState = LPUtils.getIntFromNode(projectdefaultNode, "SignalState", -1);

                            if (SignalState == -1) { // string value ("on", "Immediate", "Offline", "NoAutoResend", "off")  instead of numbers
                                // For example "NoAutoResend" lowers to "noautoresend" and gives 2,
                                // and "Immediate" gives 4.
                                string help = LPUtils.getStringFromNode(projectdefaultNode, "SignalState", string.Empty).Trim().ToLower();
                                switch (help) {
                                    case "on": { SignalState = 3; break; }
                                    case "offline": { SignalState = 1; break; }
                                    case "off": { SignalState = 0; break; }
                                    case "noautoresend": { SignalState = 2; break; }
                                    case "immediate": { SignalState = 4; break; }
                                    default: { SignalState = 3; break; }
                                }
                            }
                            // Stored as one raw string; nothing here splits or checks it.
                            SystemSignals = LPUtils.getStringFromNode(projectdefaultNode, "SystemSignals", string.Empty);
                            BackupInterval = LPUtils.getIntFromNode(projectdefaultNode, "BackupInterval", 0);


                            // modules:
                            XmlNodeList modulesNodeList = doc.GetElementsByTagName("Module");
                            if (modulesNodeList != null) {
                                foreach (XmlNode moduleNode in modulesNodeList) {
                                    // ModuleNumber takes precedence when both ModuleNumber and
                                    // ModuleID are present.
                                    XmlNode modul_id_node = moduleNode.SelectSingleNode("ModuleNumber");
                                    // A Module element without ModuleNumber falls back to its
                                    // ModuleID child.
                                    if (modul_id_node == null) {
                                        modul_id_node = moduleNode.SelectSingleNode("ModuleID");
                                    }
                                    if (modul_id_node == null) {
                                        // The error is recorded and the loop goes on with the next
                                        // Module element, so one bad module does not stop the
                                        // others from loading.
                                        result = 3072;
                                        log.Error("Project " + projectname + ": Error " + result.ToString() + ":node ModuleID in Module not found.");
                                        ASConfiguration.addProjectInfoMessage(projectname, 3072, string.Format("No ModuleID in ProjectXML"), 4511);
                                    } else {
                                        // IDs of 7 or more characters are rejected. The duplicate
                                        // check below upper-cases the ID, while the indexer
                                        // compares exactly, so "ab1" does not match an existing
                                        // "ab1" and passes as new.
                                        if (modul_id_node.InnerText.Length < 7) {
                                            if (this[modul_id_node.InnerText.ToUpper()] == null) {
                                                // A fresh LPModule is filled from the whole Module
                                                // element; what it reads from that element is up to
                                                // readFromNodeList.
                                                LPModule module = new LPModule();
                                                // A module whose readFromNodeList returns non-zero
                                                // is skipped. Its code stays in result only until
                                                // the count check below overwrites it.
                                                result = module.readFromNodeList(moduleNode, projectname);
                                                if (result == 0) {
                                                    // Added only when its reader returned 0, so the list
                                                    // holds only modules that parsed without error.
                                                    this.Add(module);
                                                }
                                            } else {
                                                // The module already in the list stays. Only the
                                                // later definition with the same ID is dropped and
                                                // reported.
                                                result = 3073;
                                                log.Error("Project " + projectname + ": Error " + result.ToString() + ": Module " + modul_id_node.InnerText + " redefined");
                                                ASConfiguration.addProjectInfoMessage(projectname, 3073, string.Format("Module {0} is redefined in ProjectXML", modul_id_node.InnerText), 4512, modul_id_node.InnerText);
                                            }
                                        } else {
                                            result = 3074;
                                            log.Error("Project " + projectname + ": Error " + result.ToString() + ": Module " + modul_id_node.InnerText + " ignored because name longer than 6 characters!");
                                            ASConfiguration.addProjectInfoMessage(projectname, 3074, string.Format("Modulename {0} is longer than 6 chartacters", modul_id_node.InnerText), 4513, modul_id_node.InnerText);
                                        }
                                    }
                                }
                                // Any module error above is cleared to 0 once at least one module
                                // loaded. A per-module failure is reported only through its
                                // message and log entry, not through the return value.
                                if (this.Count == 0) {
                                    // Reached when no Module element exists or every one was
                                    // rejected, for example a file whose only module ID has 8
                                    // characters.
                                    result = 3075;
                                    log.Error("Project " + projectname + ": Error " + result.ToString() + ": No modules in projectfile");
                                    ASConfiguration.addProjectInfoMessage(projectname, 3075, string.Format("No Modules in ProjectXML"), 4514);
                                } else {
                                    // With one or more modules loaded the method goes on to the
                                    // configs, even if some Module elements were rejected.
                                    result = 0;
                                }
                            } else {
                                // Unlike the branches above, this one does not reset result, so
                                // 3076 is what the caller sees.
                                result = 3076;
                                log.Error("Project " + projectname + ": Error " + result.ToString() + ": Node Module not found in projectfile");
                                ASConfiguration.addProjectInfoMessage(projectname, 3075, string.Format("No Modules in ProjectXML"), 4514);
                            }
                            // Configs are read only after the modules succeed. Their non-zero
                            // result becomes the return value.
                            if (result == 0) {
                                // The configs are read from the root element, not from Default,
                                // and their reader's code becomes this method's return value.
                                result = Configs.readConfigsFromProjectXML(projectNode);
                                if (result != 0) {
                                    // The message uses 3080, while result keeps the code that
                                    // readConfigsFromProjectXML returned.
                                    ASConfiguration.addProjectInfoMessage(projectname, 3080, string.Format("Reading Configs from ProjectXML failed"), 4520);
                                }
                            }
                        } else {
                            // Clear has already run, so after this failure the list is empty and
                            // only SourceFile and the fields keep earlier values.
                            result = 3077;
                            log.Error("Project " + projectname + ": Error " + result.ToString() + ": Projectfile " + filename + " is not a valid ProjectXML (missing Default)");
                            ASConfiguration.addProjectInfoMessage(projectname, 3078, string.Format("ProjectXML {0} is invalid", Path.GetFileName(filename)), 4515, Path.GetFileName(filename));
                        }
                    } else {
                        // The module list is also already cleared here; the root element had
                        // another name.
                        result = 3078;
                        log.Error("Project " + projectname + ": Error " + result.ToString() + ": Projectfile " + filename + " is not a valid ProjectXML");
                        ASConfiguration.addProjectInfoMessage(projectname, 3078, string.Format("ProjectXML {0} is invalid", Path.GetFileName(filename)), 4515, Path.GetFileName(filename));
                    }
                } else {
                    // Clear is never reached on this branch, so the modules and fields from any
                    // earlier load stay in place.
                    result = 3079;
                    log.Error("Project " + projectname + ": Error " + result.ToString() + ": Projectfile " + filename + " does not exist");
                    ASConfiguration.addProjectInfoMessage(projectname, 3079, string.Format("ProjectXML {0} can not be found", Path.GetFileName(filename)), 4516, Path.GetFileName(filename));
                }
            } catch (Exception e) {
                log.Error("Project " + projectname + ": Error reading ProjectXML", e);
                // A code set before the exception is kept. For example, if a module error set 3073
                // and a later module's reader throws, 3073 is returned, although the message
                // posted is the 3070 one.
                if (result == 0) {
                    result = 3070;
                }
                ASConfiguration.addProjectInfoMessage(projectname, 3070, string.Format("Unexpected Error reading ProjectXML"), 4517);
            }
            // 0 means the Default settings, at least one module and the configs all loaded.
            return result;
        }


        /// <summary>
        /// Produces the whole definition as an XML string, or an empty string on any error.
        /// controlType is used only in the error log. Modules are written under LicenceModules,
        /// whereas the reader looks for Module elements anywhere in the file.
        /// </summary>
        public string buildXMLstring(int controlType, string pw) {
            // Stays empty unless every step below succeeds, because OuterXml is assigned only at
            // the end.
            string filesOutput = "";
            try {
                XmlDocument doc = new XmlDocument();
                // The declaration says UTF-8, but OuterXml returns a .NET string, so the bytes
                // depend on how the caller writes that string.
                XmlDeclaration declaration = doc.CreateXmlDeclaration("1.0", null, null);
                declaration.Encoding = "UTF-8";
                // Standalone "yes" is written in the declaration next to the UTF-8 encoding name.
                declaration.Standalone = "yes";
                doc.AppendChild(declaration);

                // The root and Default element names match what readFromXML looks up, so the
                // output can be loaded again by it.
                XmlElement root = doc.CreateElement("MelreZa");
                doc.AppendChild(root);

                XmlElement projectdefaultNode = doc.CreateElement("Default");
                root.AppendChild(projectdefaultNode);

                // The order of elements here differs from the read order in places, which does not
                // matter because the reader looks each element up by name.
                LPUtils.addSimpleXMLElement("CopyProtection", Convert.ToString(CopyProtection), projectdefaultNode, doc);
                LPUtils.addSimpleXMLElement("DefaultDiffPct", Convert.ToString(DefaultDiffPct), projectdefaultNode, doc);
                LPUtils.addSimpleXMLElement("Manufacturers", Manufacturers, projectdefaultNode, doc);
                // Only ProjectSecureKey is encoded with pw. The read/write keys and their
                // protected forms are not written at all.
                LPUtils.addSimpleXMLElement("ProjectSecureKey", LPUtils.codeStringForMac(ProjectSecureKey, LPUtils.getMacPw3(pw)), projectdefaultNode, doc);
                LPUtils.addSimpleXMLElement("ProjectName", ProjectName, projectdefaultNode, doc);
                LPUtils.addSimpleXMLElement("NameLicenceFile", NameLicenceFile, projectdefaultNode, doc);
                LPUtils.addSimpleXMLElement("CustomerName", CustomerName, projectdefaultNode, doc);
                LPUtils.addSimpleXMLElement("TagValue", TagValue, projectdefaultNode, doc);
                LPUtils.addSimpleXMLElement("WebServiceURL", WebServiceURL, projectdefaultNode, doc);
                // Booleans go out as Convert.ToString gives them, "True" or "False".
                LPUtils.addSimpleXMLElement("ShowWAStartPage", Convert.ToString(ShowWAStartPage), projectdefaultNode, doc);
                LPUtils.addSimpleXMLElement("ShowWAProgressPage", Convert.ToString(ShowWAProgressPage), projectdefaultNode, doc);
                LPUtils.addSimpleXMLElement("ShowWAResultPage", Convert.ToString(ShowWAResultPage), projectdefaultNode, doc);
                LPUtils.addSimpleXMLElement("AllowChangeWASURL", Convert.ToString(AllowChangeWASURL), projectdefaultNode, doc);
                LPUtils.addSimpleXMLElement("AllowSetVal", Convert.ToString(AllowSetVal), projectdefaultNode, doc);
                LPUtils.addSimpleXMLElement("TamperDetection", Convert.ToString(TamperDetection), projectdefaultNode, doc);
                // Enumerated settings are written as numbers, and the reader takes them back
                // through its integer branch.
                LPUtils.addSimpleXMLElement("SecurityLevel", Convert.ToString(SecurityLevel), projectdefaultNode, doc);
                LPUtils.addSimpleXMLElement("TamperDetectionMode", Convert.ToString(TamperDetectionMode), projectdefaultNode, doc);
                // Sentinel values are written as they are. A TamperDetectionDays of -1 becomes
                // "-1", and a later read stores -1 again.
                LPUtils.addSimpleXMLElement("TamperDetectionDays", Convert.ToString(TamperDetectionDays), projectdefaultNode, doc);
                LPUtils.addSimpleXMLElement("TamperDetectionGraceTimes", Convert.ToString(TamperDetectionGraceTimes), projectdefaultNode, doc);
                LPUtils.addSimpleXMLElement("ConcurrentUserLevel", Convert.ToString(ConcurrentUserLevel), projectdefaultNode, doc);
                LPUtils.addSimpleXMLElement("CheckInterval", Convert.ToString(CheckInterval), projectdefaultNode, doc);
                LPUtils.addSimpleXMLElement("DiffPct", Convert.ToString(DiffPct), projectdefaultNode, doc);
                LPUtils.addSimpleXMLElement("NextLicFileKey", Convert.ToString(NextLicFileKey), projectdefaultNode, doc);
                LPUtils.addSimpleXMLElement("LicenceVerification", Convert.ToString(LicenceVerification), projectdefaultNode, doc);
                LPUtils.addSimpleXMLElement("EndVerification", EndVerification, projectdefaultNode, doc);
                LPUtils.addSimpleXMLElement("Reseller", Reseller, projectdefaultNode, doc);
                // Only the text AppVersion is written, once, even though readFromXML reads it
                // twice.
                LPUtils.addSimpleXMLElement("AppVersion", AppVersion, projectdefaultNode, doc);
                LPUtils.addSimpleXMLElement("MainModuleID", MainModuleID, projectdefaultNode, doc);
                LPUtils.addSimpleXMLElement("AllowApplySerialKey", Convert.ToString(AllowApplySerialKey), projectdefaultNode, doc);
                LPUtils.addSimpleXMLElement("UseAlwaysAllModulesForCPSwOn", Convert.ToString(UseAlwaysAllModulesForCPSwOn), projectdefaultNode, doc);
                LPUtils.addSimpleXMLElement("NoKeys", Convert.ToString(NoKeys), projectdefaultNode, doc);
                LPUtils.addSimpleXMLElement("WebRequestTimeoutInSec", Convert.ToString(WebRequestTimeoutInSec), projectdefaultNode, doc);
                LPUtils.addSimpleXMLElement("AnonymizedMetrics", Convert.ToString(AnonymizedMetrics), projectdefaultNode, doc);
                LPUtils.addSimpleXMLElement("SignalState", Convert.ToString(SignalState), projectdefaultNode, doc);
                LPUtils.addSimpleXMLElement("SystemSignals", SystemSignals, projectdefaultNode, doc);
                LPUtils.addSimpleXMLElement("BackupInterval", Convert.ToString(BackupInterval), projectdefaultNode, doc);

                // Each module appends its own element under this container; what it writes is
                // defined by LPModule.addModuleToXML.
                XmlElement modulesNodeList = doc.CreateElement("LicenceModules");
                root.AppendChild(modulesNodeList);
                // Every item is cast to LPModule on each iteration, so a list item of another type
                // throws and the method returns an empty string.
                foreach (LPModule m in this) {
                    m.addModuleToXML(modulesNodeList, doc);
                }
                // The configs go under a Configs element beside LicenceModules; on reading,
                // readConfigsFromProjectXML gets the root element.
                XmlElement configsNodeList = doc.CreateElement("Configs");
                root.AppendChild(configsNodeList);
                foreach (LPConfig c in Configs)
                {
                    c.addConfigToXML(configsNodeList, doc);
                }
                // OuterXml gives the whole document, declaration included, as one string without
                // added indentation.
                filesOutput = doc.OuterXml;
            } catch (Exception e) {
                // The exception and controlType go to the log; the caller only sees the empty
                // return value.
                log.Error("Building projectfile XML for controlType "+controlType.ToString()+ " failed", e);
                filesOutput = "";
            }
            return filesOutput;
        }

        /// <summary>
        /// Shows only whether a secret is set, e.g. "abc" gives "********" and "" gives "", so the
        /// length never appears in the log.
        /// </summary>
        private static string maskSecret(string secret) {
            // Null and empty both map to an empty string, so an unset key and an empty key look
            // the same.
            return string.IsNullOrEmpty(secret) ? string.Empty : "********";
        }

        /// <summary>
        /// cnt and maxno only label the header, e.g. "(2 of 5 in project X)".
        /// </summary>
        public void logMe(string projectname, int cnt, int maxno)  {
            // ProjectName is this definition's own name, while projectname is the caller's label
            // for the project that holds it.
            log.Debug(string.Format("------ Project-XML {0} ({1} of {2} in project {3}):",ProjectName, cnt, maxno, projectname));
            log.Debug(string.Format("CopyProtection              = {0}", CopyProtection));
            log.Debug(string.Format("SecurityLevel               = {0}", SecurityLevel));
            log.Debug(string.Format("NameLicenceFile             = {0}", NameLicenceFile));
            log.Debug(string.Format("NextLicFileKey              = {0}", NextLicFileKey));
            log.Debug(string.Format("CustomerName                = {0}", CustomerName));
            log.Debug(string.Format("TagValue                    = {0}", TagValue));
            log.Debug(string.Format("WebServiceURL               = {0}", WebServiceURL));
            log.Debug(string.Format("AppVersion                  = {0}", AppVersion));
            log.Debug(string.Format("MainModuleID                = {0}", MainModuleID));
            log.Debug(string.Format("ShowWAStartPage             = {0}", ShowWAStartPage));
            log.Debug(string.Format("ShowWAProgressPage          = {0}", ShowWAProgressPage));
            log.Debug(string.Format("ShowWAResultPage            = {0}", ShowWAResultPage));
            log.Debug(string.Format("AllowChangeWASURL           = {0}", AllowChangeWASURL));
            log.Debug(string.Format("AllowSetVal                 = {0}", AllowSetVal));
            log.Debug(string.Format("DefaultDiffPct              = {0}", DefaultDiffPct));
            log.Debug(string.Format("Manufacturers               = {0}", Manufacturers));
            // All three keys go through maskSecret, so the log shows whether they are set but
            // never their text or length.
            log.Debug(string.Format("ProjectSecureKey            = {0}", maskSecret(ProjectSecureKey)));
            log.Debug(string.Format("ReadKey                     = {0}", maskSecret(ReadKey)));
            log.Debug(string.Format("WriteKey                    = {0}", maskSecret(WriteKey)));
            log.Debug(string.Format("TamperDetection             = {0}", TamperDetection));
            log.Debug(string.Format("TamperDetectionMode         = {0}", TamperDetectionMode));
            log.Debug(string.Format("TamperDetectionDays         = {0}", TamperDetectionDays));
            log.Debug(string.Format("TamperDetectionGraceTimes   = {0}", TamperDetectionGraceTimes));
            log.Debug(string.Format("LicenceVerification         = {0}", LicenceVerification));
            log.Debug(string.Format("EndVerification             = {0}", EndVerification));
            log.Debug(string.Format("ConcurrentUserLevel         = {0}", ConcurrentUserLevel));
            log.Debug(string.Format("CheckInterval               = {0}", CheckInterval));
            log.Debug(string.Format("DiffPct                     = {0}", DiffPct));
            log.Debug(string.Format("Reseller                    = {0}", Reseller));
            log.Debug(string.Format("AllowApplySerialKey         = {0}", AllowApplySerialKey));
            log.Debug(string.Format("UseAlwaysAllModulesForCPSwOn= {0}", UseAlwaysAllModulesForCPSwOn));
            log.Debug(string.Format("WebRequestTimeoutInSec      = {0}", WebRequestTimeoutInSec));
            log.Debug(string.Format("AnonymizedMetrics           = {0}", AnonymizedMetrics));
            log.Debug(string.Format("SignalState                 = {0}", SignalState));
            log.Debug(string.Format("SystemSignals               = {0}", SystemSignals));
            log.Debug(string.Format("BackupInterval              = {0}", BackupInterval));
            log.Debug(".  .   .   .   .   .   .");
            // Each module logs itself with both names, after the project fields and a divider
            // line.
            foreach (LPModule m in this)  {
                m.logMe(this.ProjectName, projectname);
            }
            // The configs follow the modules, each logged by its own logMe, and a closing divider
            // ends the block.
            log.Debug(string.Format("* * * * * Configs of {0} in Project {1}:", this.ProjectName, projectname));
            foreach (LPConfig c in this.Configs) {
                c.logMe();
            }
            log.Debug("--------------------");
        }
        /// <summary>
        /// Appends fields to an open JSON object that the caller must start and close; the text
        /// ends with "] " and no closing brace. Values are inserted without escaping, and every
        /// value, numbers included, is quoted as a string. ProjectSecureKey appears unmasked here,
        /// unlike in logMe.
        /// </summary>
        public void logMeJson(StringBuilder json) {
            // Every field is written as a quoted string followed by ", ", so the key list can go
            // straight on to Modules without a comma check.
            json.Append(string.Format("\"ProjectName\": \"{0}\", ", ProjectName));
            json.Append(string.Format("\"CopyProtection\": \"{0}\", ", CopyProtection));
            json.Append(string.Format("\"SecurityLevel\": \"{0}\", ", SecurityLevel));
            json.Append(string.Format("\"NameLicenceFile\": \"{0}\", ", NameLicenceFile));
            json.Append(string.Format("\"NextLicFileKey\": \"{0}\", ", NextLicFileKey));
            json.Append(string.Format("\"CustomerName\": \"{0}\", ", CustomerName));
            json.Append(string.Format("\"TagValue\": \"{0}\", ", TagValue));
            json.Append(string.Format("\"WebServiceURL\": \"{0}\", ", WebServiceURL));
            json.Append(string.Format("\"AppVersion\": \"{0}\", ", AppVersion));
            json.Append(string.Format("\"MainModuleID\": \"{0}\", ", MainModuleID));
            json.Append(string.Format("\"ShowWAStartPage\": \"{0}\", ", ShowWAStartPage));
            json.Append(string.Format("\"ShowWAProgressPage\": \"{0}\", ", ShowWAProgressPage));
            json.Append(string.Format("\"ShowWAResultPage\": \"{0}\", ", ShowWAResultPage));
            json.Append(string.Format("\"AllowChangeWASURL\": \"{0}\", ", AllowChangeWASURL));
            json.Append(string.Format("\"AllowSetVal\": \"{0}\", ", AllowSetVal));
            json.Append(string.Format("\"DefaultDiffPct\": \"{0}\", ", DefaultDiffPct));
            json.Append(string.Format("\"Manufacturers\": \"{0}\", ", Manufacturers));
            // The read and write keys are left out of this output entirely.
            json.Append(string.Format("\"ProjectSecureKey\": \"{0}\", ", ProjectSecureKey));
            json.Append(string.Format("\"TamperDetection\": \"{0}\", ", TamperDetection));
            json.Append(string.Format("\"TamperDetectionMode\": \"{0}\", ", TamperDetectionMode));
            json.Append(string.Format("\"TamperDetectionDays\": \"{0}\", ", TamperDetectionDays));
            json.Append(string.Format("\"TamperDetectionGraceTimes\": \"{0}\", ", TamperDetectionGraceTimes));
            json.Append(string.Format("\"LicenceVerification\": \"{0}\", ", LicenceVerification));
            json.Append(string.Format("\"EndVerification\": \"{0}\", ", EndVerification));
            json.Append(string.Format("\"ConcurrentUserLevel\": \"{0}\", ", ConcurrentUserLevel));
            json.Append(string.Format("\"CheckInterval\": \"{0}\", ", CheckInterval));
            json.Append(string.Format("\"DiffPct\": \"{0}\", ", DiffPct));
            json.Append(string.Format("\"Reseller\": \"{0}\", ", Reseller));
            json.Append(string.Format("\"AllowApplySerialKey\": \"{0}\", ", AllowApplySerialKey));
            json.Append(string.Format("\"UseAlwaysAllModulesForCPSwOn\": \"{0}\", ", UseAlwaysAllModulesForCPSwOn));
            json.Append(string.Format("\"WebRequestTimeoutInSec\": \"{0}\", ", WebRequestTimeoutInSec));
            json.Append(string.Format("\"AnonymizedMetrics\": \"{0}\", ", AnonymizedMetrics));
            json.Append(string.Format("\"SignalState\": \"{0}\", ", SignalState));
            json.Append(string.Format("\"SystemSignals\": \"{0}\", ", SystemSignals));
            json.Append(string.Format("\"BackupInterval\": \"{0}\", ", BackupInterval));

            // The first module opens with "{ " and each later one with ", { ". The braces come
            // from here and the fields inside from the module, so two modules give "{ ...}, {
            // ...}".
            json.Append("\"Modules\": [ ");
            bool first = true;
            foreach (LPModule m in this) {
                if (!first)
                    json.Append(", { ");
                else {
                    json.Append("{ ");
                    first = false;
                }
                m.logMeJson(json);
                json.Append("}");
            }
            // An empty module list still produces "[ ], " so the Configs key that follows keeps
            // the fragment well formed.
            json.Append("], ");
            json.Append("\"Configs\": [ ");
            // first is reset so that the config array gets the same separator logic as the module
            // array.
            first = true;
            foreach (LPConfig c in this.Configs) {
                if (!first)
                    json.Append(", { ");
                else {
                    json.Append("{ ");
                    first = false;
                }
                c.logMeJson(json);
                json.Append("}");
            }
            // Ends after the Configs array with no comma or closing brace; the caller must add "}"
            // to finish the object.
            json.Append("] ");
        }

        /// <summary>
        /// Matches on ModuleID only, ignoring case, unlike the indexer. moduleId must not be null,
        /// and a module with a null ModuleID throws.
        /// </summary>
        public LPModule findModule(string moduleId) {
            // Stays null if no module matches, which getModuleNameByID and getModuletypeForID test
            // for.
            LPModule retM = null;
            foreach (LPModule m in this) {
                // Both sides are upper-cased with the current culture's rules, so "mod1" finds
                // "MOD1". The first match in list order wins.
                if (m.ModuleID.ToUpper() == moduleId.ToUpper()) {
                    retM = m;
                    break;
                }
            }
            return retM;
        }

        /// <summary>
        /// Returns an empty string for an unknown ID.
        /// </summary>
        public string getModuleNameByID(string moduleID) {
            string result = string.Empty;

            // Matches case-insensitively on ModuleID only, so passing a module's name here finds
            // nothing unless it equals some module's ID.
            LPModule m = findModule(moduleID);
            if (m != null) {
                // The name is returned as the module holds it, which may itself be empty or null.
                result = m.ModuleName;
            }
            return result;
        }

        /// <summary>
        /// Returns 1 for an unknown ID.
        /// </summary>
        public int getModuletypeForID(string moduleID) {
            // Because the fallback is 1, a caller cannot tell an unknown ID from a module whose
            // ModuleType is 1.
            int result = 1;

            LPModule m = findModule(moduleID);
            if (m != null) {
                // The type comes from the first case-insensitive ID match that findModule returns.
                result = m.ModuleType;
            }
            return result;
        }

    }
}
