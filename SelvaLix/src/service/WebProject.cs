// Written for this build: the configuration of one licensed product (project), as ASConfiguration
// loads it from tblProject (getFromDB) and as WebProjects imports it from a project config file
// (readFromXMLNode). LPXMLImport writes it back into the same tables.
using System;
using System.Collections;
using System.IO;
using System.Xml;
using log4net;
using MySql.Data.MySqlClient;
using PelteLinMySQL.NET;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;

namespace SelvaLix.service
{
    public class WebProject
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// These initial values act as defaults. readFromXMLNode passes most fields' current values
        /// as fallbacks, so they survive wherever the node lacks an element. getFromDB overwrites
        /// all of them from the row.
        /// </summary>
        public int idProject = 0;
        public string Projectname = "";
        public string ProjectDescription = "";
        public bool Active = true;
        /// <summary>
        /// ProjectPassword does not follow that rule: readFromXMLNode falls back to empty, not to
        /// the current value.
        /// </summary>
        public string ProjectPassword = "";

        public bool CheckActivationKeys = false;
        /// <summary>
        /// The three occurrence limits (key, entry, init) all start at 1 and are only held here.
        /// </summary>
        public int NoOfAllowedKeyOccur = 1;
        public bool CheckEntries = false;
        public bool CheckInits = false;
        public bool EntryRequired = false;
        public bool InitSystemIDRequired = false;
        public bool ActivationKeyRequired = false;
        public bool AllowReactivation = false;
        public bool IgnoreLocalInstCodes = false;
        public int MinIdenticalInstcodes = 0;
        public int NoOfAllowedEntryOccur = 1;
        public int NoOfAllowedInitOccur = 1;
        /// <summary>
        /// CheckLicenceDays is the project-wide value getCheckModuleDays returns when a module sets
        /// no days of its own.
        /// </summary>
        public int CheckLicenceDays = 0;
        /// <summary>
        /// Module ids that are serials, ";"-separated (tblProject.ModsThatAreSerials).
        /// </summary>
        public string IsSerial = "";
        public bool StoreKey = false;
        public int NumberOfKeysToDisplay = 0;
        public int TicketValidMinutes = 0;
        public bool NewWebActivationForModule = false;
        public bool MultipleLVS = false;
        public string LvsDefaultName = "";
        public bool LvsOverwriteServerChanges = false;
        public bool AcceptCallWithoutValidTicket = false;
        public string ALGCallAllowedFrom = "";
        public int CustomerInfoMapping = 0;
        public int NoOfErrsToActivateAbuse = 0;
        /// <summary>
        /// Serial format settings (type, length, delimiter character and delimiter spacing) are
        /// held here only, copied from the row or read from the node.
        /// </summary>
        public int SerialType = 0;
        public int SerialLength = 0;
        public string SerialDelimChar = "";
        public int SerialDelimEvery = 0;
        public string DefaultLicenceInfo = "";
        public int ExpiresAfterDay = 0;
        public string DefaultMaxVersion = "";
        /// <summary>
        /// By default only WindowsProject is true; MACProject must be set explicitly.
        /// </summary>
        public bool WindowsProject = true;
        public bool MACProject = false;
        public bool SimpleDeactivateMatching = false;
        public bool UseHostnameMatching = false;

        /// <summary>
        /// Installation code types the project requires, and those compared to recognise a
        /// reactivation (ints).
        /// </summary>
        public ArrayList InstCodeTypes = new ArrayList();
        /// <summary>
        /// Filled by toIntList the same way as InstCodeTypes, from the row or from the config node.
        /// </summary>
        public ArrayList CheckInstCodeTypes = new ArrayList();

        /// <summary>
        /// Key generator (ALG) of the project: folder, program and config file name.
        /// </summary>
        public string GeneratorPath = "";
        public string GeneratorApp = "";
        public string GeneratorConfig = "";
        /// <summary>
        /// productFilename comes only from the node's ProductFilename element; getFromDB leaves it
        /// unchanged.
        /// </summary>
        public string productFilename = "";
        /// <summary>
        /// Must be set before readFromXMLNode so that relative ProjectXML, Product ProjectXML and
        /// SourceFile paths resolve against the config file's folder. When it is empty, those paths
        /// are used exactly as written.
        /// </summary>
        public string projectConfigFile = "";

        /// <summary>
        /// Replaced with a new instance on every getFromDB or readFromXMLNode call, never appended
        /// to.
        /// </summary>
        public ProjectXMLs ProjectXMLs = new ProjectXMLs();
        /// <summary>
        /// Product settings from tblPKeyGenConf or from Product elements; also replaced on each
        /// load.
        /// </summary>
        public PKeyGenConfAggregate ProductList = new PKeyGenConfAggregate();

        /// <summary>
        /// The project's id in config files and requests is its name.
        /// </summary>
        public string ProjectID
        {
            get { return Projectname; }
        }

        public ProjectXML MainProjectXML
        {
            // getFromDB adds licences with IsMain first, so which entry counts as main follows
            // that order within ProjectXMLs.
            get { return ProjectXMLs.MainProject; }
        }

        public int NoOfProjectXML
        {
            get { return ProjectXMLs.Count; }
        }

        public ProjectXML getProjectXML(int idxPLicence)
        {
            // Looks the definition up by its tblPLicence id, not by its position in the list.
            return ProjectXMLs.getProjectXMLwithDBId(idxPLicence);
        }

        /// <summary>
        /// The module by ID or name from the project's licence definitions, main one first.
        /// </summary>
        public LPModule getModuleByIdOrName(string module)
        {
            // A null or empty name never matches any module.
            if (string.IsNullOrEmpty(module))
            {
                return null;
            }
            // The main definition is checked first, so a module defined in several definitions
            // resolves to the main one's entry.
            if (MainProjectXML != null && MainProjectXML[module] != null)
            {
                return MainProjectXML[module];
            }
            // Otherwise the first definition in AllProjectXML that knows the module wins.
            foreach (ProjectXML px in ProjectXMLs.AllProjectXML)
            {
                if (px[module] != null)
                {
                    return px[module];
                }
            }
            return null;
        }

        /// <summary>
        /// IDs of the modules whose ID or name contains the text (any case), joined by ", ".
        /// </summary>
        public string getModuleIDsByPartOfIdOrName(string part)
        {
            string ids = "";
            // A null part becomes "", and Contains("") is true, so null or empty input matches
            // every module.
            string p = (part ?? "").ToLower();
            foreach (ProjectXML px in ProjectXMLs.AllProjectXML)
            {
                foreach (LPModule m in px)
                {
                    // Both sides are lower-cased, so the match ignores case; a null ModuleID or
                    // ModuleName counts as empty.
                    if ((m.ModuleID ?? "").ToLower().Contains(p) || (m.ModuleName ?? "").ToLower().Contains(p))
                    {
                        // Duplicates are skipped by wrapping the list in commas with spaces
                        // removed. For example, ids "A1, B2" becomes ",A1,B2,"; for ModuleID B2 it
                        // contains ",B2,", so B2 is not added a second time.
                        if (("," + ids.Replace(" ", "") + ",").IndexOf("," + m.ModuleID + ",") == -1)
                        {
                            ids += string.IsNullOrEmpty(ids) ? m.ModuleID : ", " + m.ModuleID;
                        }
                    }
                }
            }
            return ids;
        }

        /// <summary>
        /// Days until a module has to be checked again: the module's own CheckModuleDays when its
        /// licence definition sets one (0 or more), otherwise the project's CheckLicenceDays.
        /// </summary>
        public int getCheckModuleDays(string module)
        {
            // An unknown module falls straight through to the project value.
            LPModule m = getModuleByIdOrName(module);
            // A negative CheckModuleDays means the module sets none. With CheckLicenceDays 30, a
            // module with -1 yields 30 and a module with 0 yields 0.
            if (m != null && m.CheckModuleDays >= 0)
            {
                return m.CheckModuleDays;
            }
            return CheckLicenceDays;
        }

        /// <summary>
        /// A module is a simple product when its licence definition carries the project secure
        /// key: the key is then made in-process and the generator is not needed. Returns 0 and the
        /// key, 3101 for an unknown module, 3102 when the definition has no secure key.
        /// </summary>
        public int doSimpleProduct(string algpath, string algconfig, string module, ref string PSK)
        {
            // algpath and algconfig appear only in this log line; the outcome depends on the
            // module alone.
            log.Debug(string.Format("Checking module {0} of {1} ({2}{3}) for a simple product...", module, Projectname, algpath, algconfig));
            foreach (ProjectXML px in ProjectXMLs.AllProjectXML)
            {
                // A null module is searched as the empty string.
                if (px.findModule(module ?? "") != null)
                {
                    // The first definition holding the module decides; later definitions are not
                    // consulted, even if they carry a key.
                    if (string.IsNullOrEmpty(px.ProjectSecureKey))
                    {
                        return 3102;
                    }
                    // PSK is written only on success, so on 3101 or 3102 the caller's value stays
                    // untouched.
                    PSK = px.ProjectSecureKey;
                    return 0;
                }
            }
            return 3101;
        }

        /// <summary>
        /// Takes the project row and loads its licence definitions (tblPLicence with modules and
        /// configs) and key generator settings (tblPKeyGenConf). Returns 0 or 3009.
        /// </summary>
        public int getFromDB(ASProject p)
        {
            try
            {
                // Fields are copied one by one, with null strings turned into empty ones. A
                // failure later in the method leaves the fields already overwritten in place.
                idProject = p.idProject;
                Projectname = p.Projectname ?? "";
                // An empty or null description falls back to the project name.
                ProjectDescription = string.IsNullOrEmpty(p.Projectdesc) ? Projectname : p.Projectdesc;
                Active = p.Active;
                ProjectPassword = p.ProjectPassword ?? "";
                CheckActivationKeys = p.CheckActivationKeys;
                NoOfAllowedKeyOccur = p.NoOfAllowedKeyOccur;
                CheckEntries = p.CheckEntries;
                CheckInits = p.CheckInits;
                EntryRequired = p.EntryRequired;
                InitSystemIDRequired = p.InitSystemIDRequired;
                ActivationKeyRequired = p.ActivationKeyRequired;
                AllowReactivation = p.AllowReactivation;
                IgnoreLocalInstCodes = p.IgnoreLocalInstCodes;
                MinIdenticalInstcodes = p.MinIdenticalInstcodes;
                NoOfAllowedEntryOccur = p.NoOfAllowedEntryOccur;
                NoOfAllowedInitOccur = p.NoOfAllowedInitOccur;
                CheckLicenceDays = p.CheckLicenceDays;
                IsSerial = p.ModsThatAreSerials ?? "";
                StoreKey = p.StoreKey;
                NumberOfKeysToDisplay = p.NumberOfKeysToDisplay;
                TicketValidMinutes = p.TicketValidMinutes;
                NewWebActivationForModule = p.NewWebActivationForModule;
                MultipleLVS = p.MultipleLVS;
                LvsDefaultName = p.LvsDefaultName ?? "";
                LvsOverwriteServerChanges = p.LvsOverwriteServerChanges;
                AcceptCallWithoutValidTicket = p.AcceptCallWithoutValidTicket;
                ALGCallAllowedFrom = p.ALGCallAllowedFrom ?? "";
                // tblProject.CustomerInfoMapping holds the mapping number.
                CustomerInfoMapping = Convert.ToInt32(p.CustomerInfoMapping);
                NoOfErrsToActivateAbuse = p.NoOfErrsToActivateAbuse;
                SerialType = p.SerialType;
                SerialLength = p.SerialLength;
                SerialDelimChar = p.SerialDelimChar ?? "";
                SerialDelimEvery = p.SerialDelimEvery;
                DefaultLicenceInfo = p.DefaultLicenceInfo ?? "";
                ExpiresAfterDay = p.ExpiresAfterDay;
                DefaultMaxVersion = p.DefaultMaxVersion ?? "";
                WindowsProject = p.WindowsProject;
                MACProject = p.MACProject;
                SimpleDeactivateMatching = p.SimpleDeactivateMatching;
                UseHostnameMatching = p.UseHostnameMatching;
                // Both code-type lists are rebuilt from their text form, so non-numeric entries
                // are dropped instead of failing the load.
                InstCodeTypes = toIntList(p.InstCodeTypes);
                CheckInstCodeTypes = toIntList(p.CheckInstCodeTypes);
                // The generator is a program of this server, not of the project row.
                GeneratorPath = SWUtil.getAppConfig("GeneratorPath", "");
                // The generator settings come from the application config, so every project loaded
                // from the database shares the same generator.
                GeneratorApp = SWUtil.getAppConfig("GeneratorApp", "");
                GeneratorConfig = SWUtil.getAppConfig("GeneratorConfig", "");

                // One connection serves the licence, module, config and generator queries. It is
                // opened explicitly and closed when the using block ends, including on the early
                // 3009 return.
                using (MySqlConnection conn = new MySqlConnection(ASConfiguration.ConnectionString))
                {
                    conn.Open();
                    // Reset before loading, so a failure partway through leaves only the
                    // definitions added up to that point.
                    ProjectXMLs = new ProjectXMLs();
                    // IsMain DESC puts main definitions first, then orders by id; this fixes the
                    // order of ProjectXMLs.
                    PLicenceAggregate licences = new PLicenceAggregate(new PLicenceService(conn).LoadByQuery("SELECT * FROM tblPLicence WHERE idxProject = @id ORDER BY IsMain DESC, idPLicence", null, new { id = idProject }));
                    foreach (PLicence pl in licences)
                    {
                        // Modules and configs are fetched per licence, so each licence row costs
                        // two more queries.
                        PModuleAggregate modules = new PModuleAggregate(new PModuleService(conn).LoadByQuery("SELECT * FROM tblPModule WHERE idxPLicence = @id ORDER BY idPModule", null, new { id = pl.idPLicence }));
                        PConfigAggregate configs = new PConfigAggregate(new PConfigService(conn).LoadByQuery("SELECT * FROM tblPConfig WHERE idxPLicence = @id ORDER BY idPConfig", null, new { id = pl.idPLicence }));
                        ProjectXML px = new ProjectXML();
                        // Any non-zero result from takeOverLicence aborts the whole load with
                        // 3009. ProductList then stays as it was before the call.
                        if (Impl.LPXMLImport.takeOverLicence(px, pl, modules, configs) != 0)
                        {
                            return 3009;
                        }
                        // SourceFile is set from the licence row after the conversion, with null
                        // becoming empty.
                        px.SourceFile = pl.SourceFile ?? "";
                        ProjectXMLs.Add(px);
                    }
                    // Key generator settings are selected by project, not by licence.
                    ProductList = new PKeyGenConfAggregate(new PKeyGenConfService(conn).LoadByQuery("SELECT * FROM tblPKeyGenConf WHERE idxProject = @id", null, new { id = idProject }));
                }
            }
            catch (Exception ex)
            {
                // p may be null here, because reading p.idProject at the start throws straight
                // into this catch.
                log.Error(string.Format("Loading project {0} from database failed", p == null ? "" : p.Projectname), ex);
                return 3009;
            }
            return 0;
        }

        /// <summary>
        /// Reads one Project element of a project config file. The elements carry the names of
        /// the fields above (ProjectID for the name); ProjectXML elements name licence definition
        /// files and Product elements the key generator settings per module, with file paths
        /// relative to the config file. Returns 0, or 3002 when the node cannot be read.
        /// </summary>
        public int readFromXMLNode(XmlNode n)
        {
            try
            {
                // Only the name is trimmed; a missing ProjectID leaves the name empty.
                Projectname = LPUtils.getStringFromNode(n, "ProjectID", "").Trim();
                // The description falls back to the name just read, not to the previous
                // description.
                ProjectDescription = LPUtils.getStringFromNode(n, "ProjectDescription", Projectname);
                Active = LPUtils.getBoolFromNode(n, "Active", Active);
                ProjectPassword = LPUtils.getStringFromNode(n, "ProjectPassword", "");
                CheckActivationKeys = LPUtils.getBoolFromNode(n, "CheckActivationKeys", CheckActivationKeys);
                NoOfAllowedKeyOccur = LPUtils.getIntFromNode(n, "NoOfAllowedKeyOccur", NoOfAllowedKeyOccur);
                CheckEntries = LPUtils.getBoolFromNode(n, "CheckEntries", CheckEntries);
                CheckInits = LPUtils.getBoolFromNode(n, "CheckInits", CheckInits);
                EntryRequired = LPUtils.getBoolFromNode(n, "EntryRequired", EntryRequired);
                InitSystemIDRequired = LPUtils.getBoolFromNode(n, "InitSystemIDRequired", InitSystemIDRequired);
                ActivationKeyRequired = LPUtils.getBoolFromNode(n, "ActivationKeyRequired", ActivationKeyRequired);
                AllowReactivation = LPUtils.getBoolFromNode(n, "AllowReactivation", AllowReactivation);
                IgnoreLocalInstCodes = LPUtils.getBoolFromNode(n, "IgnoreLocalInstCodes", IgnoreLocalInstCodes);
                MinIdenticalInstcodes = LPUtils.getIntFromNode(n, "MinIdenticalInstcodes", MinIdenticalInstcodes);
                NoOfAllowedEntryOccur = LPUtils.getIntFromNode(n, "NoOfAllowedEntryOccur", NoOfAllowedEntryOccur);
                NoOfAllowedInitOccur = LPUtils.getIntFromNode(n, "NoOfAllowedInitOccur", NoOfAllowedInitOccur);
                CheckLicenceDays = LPUtils.getIntFromNode(n, "CheckLicenceDays", CheckLicenceDays);
                // The serial module list is read from an element called IsSerial, whereas
                // getFromDB takes it from ModsThatAreSerials.
                IsSerial = LPUtils.getStringFromNode(n, "IsSerial", IsSerial);
                StoreKey = LPUtils.getBoolFromNode(n, "StoreKey", StoreKey);
                NumberOfKeysToDisplay = LPUtils.getIntFromNode(n, "NumberOfKeysToDisplay", NumberOfKeysToDisplay);
                TicketValidMinutes = LPUtils.getIntFromNode(n, "TicketValidMinutes", TicketValidMinutes);
                NewWebActivationForModule = LPUtils.getBoolFromNode(n, "NewWebActivationForModule", NewWebActivationForModule);
                MultipleLVS = LPUtils.getBoolFromNode(n, "MultipleLVS", MultipleLVS);
                LvsDefaultName = LPUtils.getStringFromNode(n, "LvsDefaultName", LvsDefaultName);
                LvsOverwriteServerChanges = LPUtils.getBoolFromNode(n, "LvsOverwriteServerChanges", LvsOverwriteServerChanges);
                AcceptCallWithoutValidTicket = LPUtils.getBoolFromNode(n, "AcceptCallWithoutValidTicket", AcceptCallWithoutValidTicket);
                ALGCallAllowedFrom = LPUtils.getStringFromNode(n, "ALGCallAllowedFrom", ALGCallAllowedFrom);
                CustomerInfoMapping = LPUtils.getIntFromNode(n, "CustomerInfoMapping", CustomerInfoMapping);
                NoOfErrsToActivateAbuse = LPUtils.getIntFromNode(n, "NoOfErrsToActivateAbuse", NoOfErrsToActivateAbuse);
                SerialType = LPUtils.getIntFromNode(n, "SerialType", SerialType);
                SerialLength = LPUtils.getIntFromNode(n, "SerialLength", SerialLength);
                SerialDelimChar = LPUtils.getStringFromNode(n, "SerialDelimChar", SerialDelimChar);
                SerialDelimEvery = LPUtils.getIntFromNode(n, "SerialDelimEvery", SerialDelimEvery);
                DefaultLicenceInfo = LPUtils.getStringFromNode(n, "DefaultLicenceInfo", DefaultLicenceInfo);
                ExpiresAfterDay = LPUtils.getIntFromNode(n, "ExpiresAfterDay", ExpiresAfterDay);
                DefaultMaxVersion = LPUtils.getStringFromNode(n, "DefaultMaxVersion", DefaultMaxVersion);
                WindowsProject = LPUtils.getBoolFromNode(n, "WindowsProject", WindowsProject);
                MACProject = LPUtils.getBoolFromNode(n, "MACProject", MACProject);
                SimpleDeactivateMatching = LPUtils.getBoolFromNode(n, "SimpleDeactivateMatching", SimpleDeactivateMatching);
                UseHostnameMatching = LPUtils.getBoolFromNode(n, "UseHostnameMatching", UseHostnameMatching);
                // Missing code-type elements give empty lists, not the previous ones.
                InstCodeTypes = toIntList(LPUtils.getStringFromNode(n, "InstCodeTypes", ""));
                CheckInstCodeTypes = toIntList(LPUtils.getStringFromNode(n, "CheckInstCodeTypes", ""));
                // Unlike getFromDB, the generator settings come from the node and default to
                // empty.
                GeneratorPath = LPUtils.getStringFromNode(n, "GeneratorPath", "");
                GeneratorApp = LPUtils.getStringFromNode(n, "GeneratorApp", "");
                GeneratorConfig = LPUtils.getStringFromNode(n, "GeneratorConfig", "");
                productFilename = LPUtils.getStringFromNode(n, "ProductFilename", "");

                // The config file's folder is resolved against the current directory and passed
                // through SWUtil.fitPath. inDir later prefixes relative names with this value by
                // plain concatenation.
                string dir = string.IsNullOrEmpty(projectConfigFile) ? "" : SWUtil.fitPath(Path.GetDirectoryName(Path.GetFullPath(projectConfigFile)));
                ProjectXMLs = new ProjectXMLs();
                // Each ProjectXML element holds a file name as its inner text. A file whose
                // readFromXML returns non-zero is skipped without failing the node.
                foreach (XmlNode x in n.SelectNodes("ProjectXML"))
                {
                    ProjectXML px = new ProjectXML();
                    if (px.readFromXML(inDir(dir, x.InnerText.Trim()), Projectname) == 0)
                    {
                        ProjectXMLs.Add(px);
                    }
                }
                ProductList = new PKeyGenConfAggregate();
                foreach (XmlNode x in n.SelectNodes("Product"))
                {
                    // Missing product elements get fixed defaults: false for KeyForModuleID, 0 for
                    // KeyWithDemo, -999 for KeyWithValue and -1 for the remaining key settings.
                    PKeyGenConf k = new PKeyGenConf();
                    k.ModuleID = LPUtils.getStringFromNode(x, "ModuleID", "");
                    // A missing ProjectXML element gives an empty name, which inDir returns
                    // unchanged.
                    k.ProjectXMLFilename = inDir(dir, LPUtils.getStringFromNode(x, "ProjectXML", ""));
                    string src = LPUtils.getStringFromNode(x, "SourceFile", "");
                    k.SourceFile = string.IsNullOrEmpty(src) ? "" : inDir(dir, src);
                    k.KeyForModuleID = LPUtils.getBoolFromNode(x, "KeyForModuleID", false);
                    k.KeyWithDemo = LPUtils.getIntFromNode(x, "KeyWithDemo", 0);
                    k.KeyWithValue = LPUtils.getIntFromNode(x, "KeyWithValue", -999);
                    k.KeyWithAbsValue = LPUtils.getIntFromNode(x, "KeyWithAbsValue", -1);
                    k.KeyWithDays = LPUtils.getIntFromNode(x, "KeyWithDays", -1);
                    k.KeyWithAbsDays = LPUtils.getIntFromNode(x, "KeyWithAbsDays", -1);
                    k.KeyWithWebActivation = LPUtils.getIntFromNode(x, "KeyWithWebActivation", -1);
                    ProductList.Add(k);
                }
            }
            catch (Exception ex)
            {
                // Projectname may already be set when a later element fails, so the log names the
                // partly read project.
                log.Error(string.Format("Reading project {0} from XML failed", Projectname), ex);
                return 3002;
            }
            return 0;
        }

        /// <summary>
        /// no is only the position shown in the log line; the method writes at debug level and
        /// changes nothing.
        /// </summary>
        public void logMe(int no)
        {
            log.Debug(string.Format("+++ Project {0}: {1} ({2}), id {3}, active {4}, {5} licence definition(s), {6} product(s), entry required {7}, reactivation {8}, check licence days {9}",
                no, Projectname, ProjectDescription, idProject, Active, NoOfProjectXML, ProductList.Count, EntryRequired, AllowReactivation, CheckLicenceDays));
        }

        private static string inDir(string dir, string file)
        {
            // Empty or rooted names are returned unchanged; any other name gets dir prepended with
            // no separator added. For example, dir C:\cfg\ and a.xml give C:\cfg\a.xml, and with
            // an empty dir a.xml stays a.xml.
            return string.IsNullOrEmpty(file) || Path.IsPathRooted(file) ? file : dir + file;
        }

        // "1;4;7" (or comma-separated) to a list of ints; non-numbers are skipped.
        private static ArrayList toIntList(string s)
        {
            ArrayList al = new ArrayList();
            // Both ';' and ',' split the text and empty pieces are dropped, so "1; 4,,x;7" yields
            // 1, 4 and 7.
            foreach (string part in (s ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int i;
                // Pieces are trimmed before parsing, so spaces around numbers are accepted;
                // anything that does not parse, such as x, is skipped.
                if (int.TryParse(part.Trim(), out i))
                {
                    al.Add(i);
                }
            }
            return al;
        }
    }
}
