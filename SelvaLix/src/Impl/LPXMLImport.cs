/*
 * Copies web project configurations into database entities and writes them to MySQL, and copies
 * stored licence rows back into ProjectXML objects. A store or save first looks up the project by
 * name on a short-lived connection. putWebProjectIntoObjects then maps the WebProject onto an
 * ASProject plus one ASPLicenceBO per ProjectXML, each holding a licence with its modules and
 * configs. overwriteObjectsOfWebProject or saveObjectsOfWebProject then writes project, licences,
 * modules, configs and key generator configs on a second connection inside one transaction, rolled
 * back as a whole when any step throws. Errors are logged and turned into integer return codes,
 * with 0 meaning success, and takeOverLicence carries row ids the other way so a ProjectXML filled
 * from the database can be saved back with saveWebProject.
 */
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.BObjects;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using SelvaLix.service;
using log4net;
using MySql.Data.MySqlClient;
using PelteLinMySQL.NET;
using System;
using System.Collections.Generic;
using System.IO;

namespace SelvaLix.Impl
{
    public class LPXMLImport
    {
        /// <summary>
        /// Shared by all static methods; every failure is logged here and returned as a code
        /// instead of being thrown to the caller.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public int importAllFileConfigs(string mainfolder)
        {
            int iRetVal = 0;

            try
            {
            }
            catch (Exception ex)
            {
                log.Error(String.Format("importing LP Files failed"), ex);
                iRetVal = 3999;
            }

            return iRetVal;
        }

        /// <summary>
        /// stores a B-Object containing the information of the WebProject configuration after the import from the product-key-autogenerator-config-files
        /// is done and so no projectxml information is filled into the objects. 
        /// </summary>
        /// <param name="connstring"></param>
        /// <param name="projects"></param>
        /// <returns></returns>
        public static int storeWebProjectsAfterImport(string connstring, WebProjects projects)
        {
            // Stays 0 unless an exception escapes the loop; a single project that fails to store
            // does not change it or stop the remaining projects.
            int iRetVal = 0;

            try
            {
                foreach (WebProject project in projects)
                {
                    // A project is stored as active only if it was active and has at least one
                    // ProjectXML; e.g. Active true with NoOfProjectXML 0 becomes false here, so
                    // the later zero-ProjectXML check in putWebProjectIntoObjects sees it inactive
                    // and logs no warning.
                    project.Active = project.Active && (project.NoOfProjectXML > 0);

                    // Each project is stored on its own connection and transaction, so a failing
                    // project leaves the projects stored before it committed.
                    int iRet = storeWebProjectAfterImport(connstring, project);
                    if (iRet != 0)
                    {
                        // On a nonzero result the project's projectConfigFile is passed to
                        // removeFileToRemove on the collection, and the loop goes on with the next
                        // project.
                        projects.removeFileToRemove(project.projectConfigFile);
                    }
                }

            }
            catch (Exception ex)
            {
                log.Error(String.Format("Error storing projects in database"), ex);
                iRetVal = 3998;
            }

            return iRetVal;
        }

        /// <summary>
        /// changes the WebProject-BO object and embed it into Domain-Entities-Objects
        /// </summary>
        /// <param name="project"></param>
        /// <param name="asproject"></param>
        /// <param name="plicencesbo"></param>
        /// <param name="doUpdate"></param>
        /// <returns></returns>
        private static int putWebProjectIntoObjects(WebProject project, ASProject asproject, List<ASPLicenceBO> plicencesbo, bool doUpdate = false)
        {
            // Returns 0, or 3998 when any mapping step throws; asproject and plicencesbo may then
            // be partly filled.
            int iRetVal = 0;

            try
            {
                log.Debug(String.Format("Preparing Project {0} to be saved...", project.Projectname));

                // Only on update is the WebProject's id copied; on an import of an existing
                // project the ASProject was loaded from the database and keeps its loaded
                // idProject, and for a new project it keeps what a new ASProject holds.
                if (doUpdate)
                {
                    asproject.idProject = project.idProject;
                }
                // Plain field-by-field copy of project settings; takeOverLicence only maps
                // licences, modules and configs back, so these project settings have no reverse
                // mapping in this class.
                asproject.Projectname = project.Projectname;
                asproject.Projectdesc = project.ProjectDescription;
                asproject.CheckActivationKeys = project.CheckActivationKeys;
                asproject.NoOfAllowedKeyOccur = project.NoOfAllowedKeyOccur;

                asproject.CheckEntries = project.CheckEntries;
                asproject.CheckInits = project.CheckInits;
                asproject.EntryRequired = project.EntryRequired;
                asproject.InitSystemIDRequired = project.InitSystemIDRequired;
                asproject.ActivationKeyRequired = project.ActivationKeyRequired;
                asproject.AllowReactivation = project.AllowReactivation;
                asproject.IgnoreLocalInstCodes = project.IgnoreLocalInstCodes;
                asproject.MinIdenticalInstcodes = project.MinIdenticalInstcodes;

                asproject.NoOfAllowedEntryOccur = project.NoOfAllowedEntryOccur;
                asproject.NoOfAllowedInitOccur = project.NoOfAllowedInitOccur;
                asproject.CheckLicenceDays = project.CheckLicenceDays;
                // The WebProject's IsSerial value is stored under the different name
                // ModsThatAreSerials.
                asproject.ModsThatAreSerials = project.IsSerial;

                asproject.StoreKey = project.StoreKey;
                asproject.NumberOfKeysToDisplay = project.NumberOfKeysToDisplay;
                asproject.TicketValidMinutes = project.TicketValidMinutes;

                asproject.NewWebActivationForModule = project.NewWebActivationForModule;
                asproject.MultipleLVS = project.MultipleLVS;
                asproject.LvsDefaultName = project.LvsDefaultName;
                asproject.LvsOverwriteServerChanges = project.LvsOverwriteServerChanges;
                asproject.AcceptCallWithoutValidTicket = project.AcceptCallWithoutValidTicket;

                asproject.ALGCallAllowedFrom = project.ALGCallAllowedFrom;
                asproject.ProjectPassword = project.ProjectPassword;

                asproject.CustomerInfoMapping = project.CustomerInfoMapping;
                asproject.NoOfErrsToActivateAbuse = project.NoOfErrsToActivateAbuse;

                asproject.SerialType = project.SerialType;
                asproject.SerialLength = project.SerialLength;
                asproject.SerialDelimChar = project.SerialDelimChar;
                asproject.SerialDelimEvery = project.SerialDelimEvery;

                asproject.DefaultLicenceInfo = project.DefaultLicenceInfo;
                asproject.ExpiresAfterDay = project.ExpiresAfterDay;
                asproject.DefaultMaxVersion = project.DefaultMaxVersion;
                asproject.WindowsProject = project.WindowsProject;
                asproject.MACProject = project.MACProject;
                asproject.SimpleDeactivateMatching = project.SimpleDeactivateMatching;
                asproject.UseHostnameMatching = project.UseHostnameMatching;
                /// Schreibe im Importfile auch die .Active-Eigenschaft
                asproject.Active = project.Active;

                // Joins the instance code type numbers into one semicolon-separated string: [1, 4,
                // 7] gives "1;4;7", a single 2 gives "2", and an empty list gives an empty string.
                // The separator is only added once the string already holds a value.
                string sInstCode = "";
                foreach (int iInstCode in project.InstCodeTypes)
                {
                    if (!String.IsNullOrEmpty(sInstCode))
                    {
                        sInstCode += ";";
                    }
                    sInstCode += iInstCode.ToString();
                }
                asproject.InstCodeTypes = sInstCode;
                // Reset before the second join so CheckInstCodeTypes does not start with the
                // values of InstCodeTypes.
                sInstCode = "";
                foreach (int iInstCode in project.CheckInstCodeTypes)
                {
                    if (!String.IsNullOrEmpty(sInstCode))
                    {
                        sInstCode += ";";
                    }
                    sInstCode += iInstCode.ToString();
                }
                asproject.CheckInstCodeTypes = sInstCode;
                
                // Licence objects are only built when there is at least one ProjectXML; otherwise
                // plicencesbo stays empty and only the project row is written.
                if (project.NoOfProjectXML > 0)
                {
                    // Marks the first ProjectXML in enumeration order as the main licence; e.g.
                    // with three ProjectXMLs the first gets IsMain true and the other two false.
                    bool bIsMainLicenceSet = false;
                    foreach(ProjectXML xml in project.ProjectXMLs.AllProjectXML)
                    {
                        ASPLicenceBO bo = new ASPLicenceBO();
                        // The business object is added to the list before its fields are set, so
                        // plicencesbo holds the licences in the same order as AllProjectXML, and a
                        // partly filled one stays in the list if a later copy throws.
                        plicencesbo.Add(bo);

                        if (doUpdate)
                        {
                            // With doUpdate the licence keeps the id it got from takeOverLicence
                            // and carries it into saveObjectsOfWebProject; otherwise the id is
                            // left as constructed.
                            bo.plicence.idPLicence = xml.idPLicence;
                        }
                        // SourceFile is used later both to load the file content into the database
                        // and to link key generator configs whose ProjectXMLFilename equals it.
                        bo.plicence.SourceFile = xml.SourceFile;
                        bo.plicence.CopyProtection = xml.CopyProtection;
                        bo.plicence.ProjectName = xml.ProjectName;
                        bo.plicence.SecurityLevel = xml.SecurityLevel;
                        bo.plicence.NameLicenceFile = xml.NameLicenceFile;
                        bo.plicence.NextLicFileKey = xml.NextLicFileKey;
                        bo.plicence.CustomerName = xml.CustomerName;
                        bo.plicence.TagValue = xml.TagValue;
                        bo.plicence.WebServiceURL = xml.WebServiceURL;
                        bo.plicence.AppVersion = xml.AppVersion;
                        bo.plicence.MainModuleID = xml.MainModuleID;
                        bo.plicence.ShowWAStartPage = xml.ShowWAStartPage;
                        bo.plicence.ShowWAProgressPage = xml.ShowWAProgressPage;
                        bo.plicence.ShowWAResultPage = xml.ShowWAResultPage;
                        bo.plicence.AllowChangeWASURL = xml.AllowChangeWASURL;
                        bo.plicence.AllowSetVal = xml.AllowSetVal;
                        bo.plicence.DefaultDiffPct = xml.DefaultDiffPct;
                        bo.plicence.Manufacturers = xml.Manufacturers;
                        bo.plicence.ProjectSecureKey = xml.ProjectSecureKey;
                        bo.plicence.ReadKey = xml.ReadKey;
                        bo.plicence.WriteKey = xml.WriteKey;
                        bo.plicence.TamperDetection = xml.TamperDetection;
                        bo.plicence.TamperDetectionMode = xml.TamperDetectionMode;
                        bo.plicence.TamperDetectionDays = xml.TamperDetectionDays;
                        bo.plicence.TamperDetectionGraceTimes = xml.TamperDetectionGraceTimes;
                        bo.plicence.LicenceVerification = xml.LicenceVerification;
                        bo.plicence.EndVerification = xml.EndVerification;
                        bo.plicence.ConcurrentUserLevel = xml.ConcurrentUserLevel;
                        bo.plicence.CheckInterval = xml.CheckInterval;
                        bo.plicence.DiffPct = xml.DiffPct;
                        bo.plicence.Reseller = xml.Reseller;
                        bo.plicence.AllowApplySerialKey = xml.AllowApplySerialKey;
                        bo.plicence.UseAlwaysAllModulesForCPSwOn = xml.UseAlwaysAllModulesForCPSwOn;
                        bo.plicence.WebRequestTimeoutInSec = xml.WebRequestTimeoutInSec;
                        bo.plicence.AnonymizedMetrics = xml.AnonymizedMetrics;
                        bo.plicence.SignalState = xml.SignalState;
                        bo.plicence.SystemSignals = xml.SystemSignals;
                        bo.plicence.BackupInterval = xml.BackupInterval;

                        if (!bIsMainLicenceSet)
                        {
                            bo.plicence.IsMain = true;
                            bIsMainLicenceSet = true;
                        }
                        else
                        {
                            bo.plicence.IsMain = false;
                        }

                        /// pmodules    
                        foreach (LPModule module in xml)
                        {
                            // Enumerating the ProjectXML itself yields its modules; each becomes a
                            // new PModule added to this licence's pmodules in the same order.
                            PModule pmodule = new PModule();
                            if (doUpdate)
                            {
                                pmodule.idPModule = module.idPModule;
                            }
                            pmodule.ModuleID = module.ModuleID;
                            pmodule.ModuleName = module.ModuleName;
                            pmodule.ModuleType = module.ModuleType;
                            pmodule.Value = module.Value;
                            pmodule.Days = module.Days;
                            pmodule.ValidUntilDay = module.ValidUntilDay;
                            pmodule.LoadAsDefault = module.LoadAsDefault;
                            pmodule.WebActivation = module.WebActivation;
                            pmodule.TagValueModule = module.TagValueModule;
                            pmodule.IsSerial = module.IsSerial;
                            pmodule.ActivationStateAfterCPon = module.ActivationStateAfterCPon;
                            pmodule.EasyGoWorkflow = module.EasyGoWorkflow;
                            pmodule.AllowDeactivate = module.AllowDeactivate;
                            pmodule.AbsoluteLics = module.AbsoluteLics;
                            pmodule.AbsoluteDays = module.AbsoluteDays;
                            pmodule.Demoversion = module.Demoversion;
                            pmodule.ForceOnlineCheck = module.ForceOnlineCheck;
                            pmodule.ModuleVerification = module.ModuleVerification;
                            // The verification end is copied from the string form
                            // EndModuleVerificationString, matching the reverse mapping in
                            // takeOverLicence.
                            pmodule.EndModuleVerification = module.EndModuleVerificationString;
                            pmodule.SubGraceDays = module.SubGraceDays;
                            pmodule.LocalReuse = module.LocalReuse;
                            pmodule.CopyProtectionSwitchOnKey = module.CopyProtectionSwitchOnKey;
                            pmodule.CopyProtectionSwitchOffKey = module.CopyProtectionSwitchOffKey;
                            
                            bo.pmodules.Add(pmodule);
                        }

                        // pconfigs
                        foreach (LPConfig config in xml.Configs)
                        {
                            // Each LPConfig becomes a PConfig in this licence's pconfigs; its
                            // isVisible flag and Tag field are copied to IsVisible and ConfigTag.
                            PConfig pconfig = new PConfig();
                            if (doUpdate)
                            {
                                pconfig.idPConfig = config.idPConfig;
                            }

                            pconfig.Configname = config.Configname;
                            pconfig.Configvalue = config.Configvalue;
                            pconfig.IsSystem = config.IsSystem;
                            pconfig.IsVisible = config.isVisible;
                            pconfig.ConfigTag = config.Tag;

                            bo.pconfigs.Add(pconfig);
                        }

                    }
                }
                else
                {
                    // Reached with zero ProjectXMLs: an active project is switched off in both the
                    // WebProject and the ASProject so the stored row matches; an inactive one is
                    // left as it is without a warning.
                    if (project.Active)
                    {
                        log.Warn(String.Format("Project {0} is deactivated for there can not be found a ProjectXML configuration", project.Projectname));
                        project.Active = false;
                        asproject.Active = false;
                    }
                }

            }
            catch (Exception ex)
            {
                // Returns 3998 after logging; plicencesbo and asproject keep whatever was filled
                // before the exception.
                log.Error(String.Format("Error putting project into objects"), ex);
                iRetVal = 3998;
            }

            return iRetVal;
        }

        /// <summary>
        /// overwrites the WebProject Configuration
        /// </summary>
        /// <param name="connstring"></param>
        /// <param name="asproject"></param>
        /// <param name="productlist"></param>
        /// <param name="plicencesbo"></param>
        /// <param name="doOverwrite"></param>
        /// <returns></returns>
        private static int overwriteObjectsOfWebProject(string connstring, ASProject asproject, PKeyGenConfAggregate productlist, List<ASPLicenceBO> plicencesbo, bool doOverwrite)
        {
            int iRet;
            // 0 on success, 3008 when a step inside the transaction fails and everything is rolled
            // back, 3998 when opening the connection or beginning the transaction throws.
            int iRetVal = 0;

            try
            {
                log.Debug(String.Format("overwriting Project {0}...", asproject.Projectname));

                // Opens its own connection; the caller's lookup connection is already closed, so
                // the lookup and this write are not in the same transaction.
                using (MySqlConnection conn = new MySqlConnection(connstring))
                {
                    conn.Open();
                    ASProjectService proService = new ASProjectService(conn);
                    // All deletes and saves below share this transaction, so a project is either
                    // fully replaced or left as it was.
                    MySqlTransaction transaction = conn.BeginTransaction();
                    try
                    {
                        // Set only for a project that already exists: its old licences and the
                        // rows hanging on them are removed before the new ones are inserted, so
                        // modules or configs from a previous import do not remain.
                        if (doOverwrite)
                        {
                            /// remove all configs for project  
                            log.Debug(String.Format("Removing old configuration for project {0} ...", asproject.idProject));

                            // Configs and modules are deleted before tblPLicence because they are
                            // found through a subselect on tblPLicence; deleting licences first
                            // would leave the subselect empty and these rows behind. E.g. project
                            // 12 with licences 30 and 31 deletes all configs and modules with
                            // idxPLicence 30 or 31.
                            iRet = SWUtilMySql.execQuery(conn, transaction, String.Format("DELETE FROM tblPConfig WHERE idxPLicence in (SELECT idPLicence FROM tblPLicence WHERE idxProject = {0});", asproject.idProject));
                            // A negative result from execQuery counts as failure and is thrown,
                            // which sends control to the rollback.
                            if (iRet < 0)
                            {
                                throw new Exception("Error deleting PConfigs");
                            }

                            iRet = SWUtilMySql.execQuery(conn, transaction, String.Format("DELETE FROM tblPModule WHERE idxPLicence in (SELECT idPLicence FROM tblPLicence WHERE idxProject = {0});", asproject.idProject));
                            if (iRet < 0)
                            {
                                throw new Exception("Error deleting PModule");
                            }
                            // Key generator configs reference the project directly, so they are
                            // deleted by idxProject.
                            iRet = SWUtilMySql.execQuery(conn, transaction, String.Format("DELETE FROM tblPKeyGenConf WHERE idxProject = {0};", asproject.idProject));
                            if (iRet < 0)
                            {
                                throw new Exception("Error deleting PKeyGenConf");
                            }
                            iRet = SWUtilMySql.execQuery(conn, transaction, String.Format("DELETE FROM tblPLicence WHERE idxProject = {0};", asproject.idProject));
                            if (iRet < 0)
                            {
                                throw new Exception("Error deleting PLicence");
                            }
                        }

                        // The project is saved first because each licence and key generator config
                        // below takes asproject.idProject as its reference to the project.
                        if (!proService.Save(asproject, transaction))
                        {
                            throw new Exception("Error saving Project");
                        }

                        /// plicences
                        foreach (ASPLicenceBO bo in plicencesbo)
                        {
                            log.Debug(String.Format("Storing ProjectXML {0}...", bo.plicence.ProjectName));

                            // Each licence is linked to the project and saved; its idPLicence is
                            // read afterwards to link its modules and configs, so the licence must
                            // be saved before them.
                            bo.plicence.idxProject = asproject.idProject;
                            PLicenceService plicenceService = new PLicenceService(conn);
                            // A false result from any Save is turned into an exception so the
                            // whole transaction rolls back.
                            if (!plicenceService.Save(bo.plicence, transaction))
                            {
                                throw new Exception(String.Format("Error saving PLicence {0}", bo.plicence.ProjectName));
                            }

                            // Storing the ProjectXML file content does not decide success: a
                            // missing file or a failed store is only logged and does not roll back
                            // the licence.
                            if (!String.IsNullOrEmpty(bo.plicence.SourceFile))
                            {
                                if (File.Exists(bo.plicence.SourceFile))
                                {
                                    if (PLicenceService.storeFileContentInDB(conn, transaction, bo.plicence.SourceFile, bo.plicence))
                                    {
                                        log.Debug(String.Format("Project-XML-File {0} successfully stored in database", bo.plicence.SourceFile));
                                    }
                                    else
                                    {
                                        log.Error(String.Format("Error storing Project-XML-File {0} in database", bo.plicence.SourceFile));
                                    }
                                }
                                else
                                {
                                    log.Error(String.Format("Expected Project-XML-File {0} could not be found to be stored in the database", bo.plicence.SourceFile));
                                }
                            }

                            /// store modules
                            PModuleService pmoduleService = new PModuleService(conn);
                            // Every module and config is pointed at its own licence's idPLicence
                            // before saving.
                            foreach (PModule module in bo.pmodules)
                            {
                                module.idxPLicence = bo.plicence.idPLicence;
                                if (!pmoduleService.Save(module, transaction))
                                {
                                    throw new Exception(String.Format("Error saving PModule {0} from {1}", module.ModuleID, bo.plicence.ProjectName));
                                }
                            }

                            /// store configs
                            PConfigService pconfigService = new PConfigService(conn);
                            foreach (PConfig config in bo.pconfigs)
                            {
                                config.idxPLicence = bo.plicence.idPLicence;
                                if (!pconfigService.Save(config, transaction))
                                {
                                    throw new Exception(String.Format("Error saving PConfig {0} in {1}", config.Configname, bo.plicence.ProjectName));
                                }
                            }

                        }
                        /// product-keygen-configs
                        /// storing serial-keygenconfig-files with idxPKeyGenConf as Id
                        PKeyGenConfService keygenService = new PKeyGenConfService(conn);
                        // Each key generator config is linked to the licence whose SourceFile
                        // equals its ProjectXMLFilename, by exact string match with the first
                        // match winning; a config naming a file that no ProjectXML was read from
                        // throws and rolls back the whole project.
                        foreach (PKeyGenConf key in productlist)
                        {
                            ASPLicenceBO bo = plicencesbo.Find(x => x.plicence.SourceFile == key.ProjectXMLFilename);
                            if (bo != null)
                            {
                                key.idxPLicence = bo.plicence.idPLicence;
                            }
                            else
                            {
                                throw new Exception(String.Format("No connected PLicence for the product (PKeyGenConf) {0}", key.ModuleID));
                            }
                            // Also linked to the project directly, which is what the delete by
                            // idxProject above relies on.
                            key.idxProject = asproject.idProject;
                            if (!keygenService.Save(key, transaction))
                            {
                                throw new Exception(String.Format("Error saving PKeyGenConf {0}", key.ModuleID));
                            }

                            // As with the ProjectXML files, the key generator source file is
                            // stored only if it exists, and a failed store is only logged.
                            if (!String.IsNullOrEmpty(key.SourceFile))
                            {
                                if (File.Exists(key.SourceFile))
                                {
                                    if (keygenService.storeFileContentInDB(conn, key.SourceFile, key))
                                    {
                                        log.Debug(String.Format(" config-autogenerator-file {0} successfully stored in database", key.SourceFile));
                                    }
                                    else
                                    {
                                        log.Error(String.Format("Error storing config-autogenerator-file {0} in database", key.SourceFile));
                                    }
                                }
                                else
                                {
                                    log.Error(String.Format("Expected config-autogenerator-file {0} could not be found to be stored in the database", key.SourceFile));
                                }
                            }
                        }

                        // Reached only when every Save succeeded and every key generator config
                        // found its licence.
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        /// alles wieder rückgängig machen
                        transaction.Rollback();
                        // After the rollback the error is logged and 3008 returned; the using
                        // block disposes the connection.
                        log.Error(String.Format("Error overwriting Project configuration"), ex);
                        iRetVal = 3008;
                          
                    }
                }

            }
            catch (Exception ex)
            {
                // Covers failures outside the transaction, such as opening the connection; returns
                // 3998.
                log.Error(String.Format("Error overwriting project in database"), ex);
                iRetVal = 3998;
            }

            return iRetVal;
        }

        /// <summary>
        /// stores a Webproject B-Object from the product-key-autogenerator-config-files after migration-import is done. 
        /// </summary>
        /// <param name="connstring">The connection string to database.</param>
        /// <param name="project">The project B-Object containing all project information to store in database.</param>
        /// <returns></returns>
        public static int storeWebProjectAfterImport(string connstring, WebProject project)
        {
            // 0 on success, otherwise the code from overwriteObjectsOfWebProject, or 3998 when the
            // lookup throws.
            int iRetVal = 0;

            try
            {
                log.Debug(String.Format("Storing Project {0} after Import...", project.Projectname));

                ASProject asproject;
                List<ASPLicenceBO> plicencesbo = new List<ASPLicenceBO>();
                // True means no project with this name exists yet, so it is inserted and no old
                // rows are deleted.
                bool doInsertInDB = true;

                // This connection is only used for the lookup; it is closed again before mapping
                // and writing, which open their own connection.
                using (MySqlConnection conn = new MySqlConnection(connstring))
                {
                    conn.Open();
                    ASProjectService proService = new ASProjectService(conn);
                    // The name is matched exactly against tblProject after
                    // MySqlHelper.EscapeString; a null name is searched as an empty string.
                    ASProjectAggregate oProjects = proService.LoadByQuery(String.Format("SELECT * FROM tblProject WHERE Projectname = '{0}'", MySqlHelper.EscapeString(project.Projectname ?? String.Empty)));
                    doInsertInDB = oProjects.Count == 0;
                    // If several rows share the name, only the first is used; an existing project
                    // keeps its loaded idProject, so the write replaces that project's licences,
                    // modules, configs and key generator configs.
                    asproject = doInsertInDB ? new ASProject() : oProjects[0];
                }

                /// first put stuff to objects
                putWebProjectIntoObjects(project, asproject, plicencesbo);

                /// then overwte
                iRetVal = overwriteObjectsOfWebProject(connstring, asproject, project.ProductList, plicencesbo, !doInsertInDB);

            }
            catch (Exception ex)
            {
                // Returns 3998 when the lookup or the connection fails.
                log.Error(String.Format("Error storing Project after Import into database"), ex);
                iRetVal = 3998;
            }

            return iRetVal;
        }


        /// <summary>
        /// saves a WebProject and its configuration
        /// </summary>
        /// <param name="connstring"></param>
        /// <param name="asproject"></param>
        /// <param name="productlist"></param>
        /// <param name="plicencesbo"></param>
        /// <returns></returns>
        private static int saveObjectsOfWebProject(string connstring, ASProject asproject, PKeyGenConfAggregate productlist, List<ASPLicenceBO> plicencesbo)
        {
            // Same return codes as overwriteObjectsOfWebProject: 0, 3008 after a rollback, or 3998
            // when the connection fails.
            int iRetVal = 0;

            try
            {
                log.Debug(String.Format("saving Project {0} (idProject is {1})...", asproject.Projectname, asproject.idProject));

                // Unlike overwriteObjectsOfWebProject, nothing is deleted, no file content is
                // stored and key generator configs are not matched to licences; rows are written
                // with the ids the objects carry.
                using (MySqlConnection conn = new MySqlConnection(connstring))
                {
                    conn.Open();
                    ASProjectService proService = new ASProjectService(conn);
                    // One transaction for project, licences, modules, configs and key generator
                    // configs; any failed Save throws and rolls back all of them.
                    MySqlTransaction transaction = conn.BeginTransaction();
                    try
                    {
                        /// update stuff
                        if (!proService.Save(asproject, transaction))
                        {
                            throw new Exception("Error saving Project");
                        }

                        /// plicences
                        foreach (ASPLicenceBO bo in plicencesbo)
                        {
                            log.Debug(String.Format("Storing ProjectXML {0}...", bo.plicence.ProjectName));

                            // The licence is saved before its modules and configs because they
                            // take its idPLicence.
                            bo.plicence.idxProject = asproject.idProject;
                            PLicenceService plicenceService = new PLicenceService(conn);
                            if (!plicenceService.Save(bo.plicence, transaction))
                            {
                                throw new Exception(String.Format("Error saving PLicence {0}", bo.plicence.ProjectName));
                            }

                            /// store modules
                            PModuleService pmoduleService = new PModuleService(conn);
                            foreach (PModule module in bo.pmodules)
                            {
                                module.idxPLicence = bo.plicence.idPLicence;
                                if (!pmoduleService.Save(module, transaction))
                                {
                                    throw new Exception(String.Format("Error saving PModule {0} from {1}", module.ModuleID, bo.plicence.ProjectName));
                                }
                            }

                            /// store configs
                            PConfigService pconfigService = new PConfigService(conn);
                            foreach (PConfig config in bo.pconfigs)
                            {
                                config.idxPLicence = bo.plicence.idPLicence;
                                if (!pconfigService.Save(config, transaction))
                                {
                                    throw new Exception(String.Format("Error saving PConfig {0} in {1}", config.Configname, bo.plicence.ProjectName));
                                }
                            }
                        }
                        /// product-keygen-configs
                        PKeyGenConfService keygenService = new PKeyGenConfService(conn);
                        // Key generator configs are only linked to the project here; their
                        // idxPLicence is left as it is in the product list.
                        foreach (PKeyGenConf key in productlist)
                        {
                            key.idxProject = asproject.idProject;
                            if (!keygenService.Save(key, transaction))
                            {
                                throw new Exception(String.Format("Error saving PKeyGenConf {0}", key.ModuleID));
                            }
                        }

                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        /// alles wieder rückgängig machen
                        transaction.Rollback();
                        // Rolled back and logged; returns 3008.
                        log.Error(String.Format("Error saving Project configuration"), ex);
                        iRetVal = 3008;
                    }
                }

            }
            catch (Exception ex)
            {
                // Returns 3998 on failures outside the transaction, such as opening the
                // connection.
                log.Error(String.Format("Error saving project in database"), ex);
                iRetVal = 3998;
            }

            return iRetVal;
        }

        /// <summary>
        /// Writes an edited WebProject back over an existing project: the project must already
        /// exist under its name, and putWebProjectIntoObjects runs with doUpdate so the ids taken
        /// over from the database are kept. Returns 0, 3998 when the project is missing or the
        /// lookup fails, or the code from saveObjectsOfWebProject.
        /// </summary>
        public static int saveWebProject(string connstring, WebProject project)
        {
            int iRetVal = 0;

            try
            {
                log.Debug(String.Format("Saving Project {0}...", project.Projectname));

                ASProject asproject;
                List<ASPLicenceBO> plicencesbo = new List<ASPLicenceBO>();
                bool doSaveInDB = true;

                using (MySqlConnection conn = new MySqlConnection(connstring))
                {
                    conn.Open();
                    ASProjectService proService = new ASProjectService(conn);
                    ASProjectAggregate oProjects = proService.LoadByQuery(String.Format("SELECT * FROM tblProject WHERE Projectname = '{0}'", MySqlHelper.EscapeString(project.Projectname ?? String.Empty)));
                    // Here a missing project is an error; the exception is caught below and
                    // returns 3998, so nothing is written.
                    doSaveInDB = oProjects.Count == 0;

                    if (doSaveInDB)
                    {
                        throw new Exception(String.Format("Project {0} can not be found in database and therefore can not be saved for it has to exist!", project.Projectname));
                    }

                    // Only the first matching row is used.
                    asproject = oProjects[0];
                }

                /// first put stuff to objects
                putWebProjectIntoObjects(project, asproject, plicencesbo, true);

                /// then save
                iRetVal = saveObjectsOfWebProject(connstring, asproject, project.ProductList, plicencesbo);

            }
            catch (Exception ex)
            {
                log.Error(String.Format("Error saving Project back into database"), ex);
                iRetVal = 3998;
            }

            return iRetVal;
        }

        /// <summary>
        /// Overwrite ProjectXML with informations from database
        /// </summary>
        /// <param name="pxml"></param>
        /// <param name="plicence"></param>
        /// <param name="modules"></param>
        /// <param name="configs"></param>
        /// <returns></returns>
        public static int takeOverLicence(ProjectXML pxml, PLicence plicence, PModuleAggregate modules, PConfigAggregate configs)
        {
            // Set to 0 only after every field, module and config has been copied, so any exception
            // leaves this failure code.
            int iRetVal = 3998; // Schwerer Fehler!

            try
            {
                // Copies a licence row back into the ProjectXML; nullable strings become empty
                // strings so the ProjectXML receives no null for them.
                pxml.CopyProtection = plicence.CopyProtection;
                pxml.ProjectName = plicence.ProjectName ?? String.Empty;
                pxml.SecurityLevel = plicence.SecurityLevel;
                pxml.NameLicenceFile = plicence.NameLicenceFile ?? String.Empty;
                pxml.NextLicFileKey = plicence.NextLicFileKey;
                pxml.CustomerName = plicence.CustomerName ?? String.Empty;
                pxml.TagValue = plicence.TagValue ?? String.Empty;
                pxml.WebServiceURL = plicence.WebServiceURL ?? String.Empty;
                pxml.AppVersion = plicence.AppVersion ?? String.Empty;
                pxml.MainModuleID = plicence.MainModuleID ?? String.Empty;
                pxml.ShowWAStartPage = plicence.ShowWAStartPage;
                pxml.ShowWAProgressPage = plicence.ShowWAProgressPage;
                pxml.ShowWAResultPage = plicence.ShowWAResultPage;
                pxml.AllowChangeWASURL = plicence.AllowChangeWASURL;
                pxml.AllowSetVal = plicence.AllowSetVal;
                pxml.DefaultDiffPct = plicence.DefaultDiffPct;
                pxml.Manufacturers = plicence.Manufacturers ?? String.Empty;
                pxml.ProjectSecureKey = plicence.ProjectSecureKey ?? String.Empty;
                pxml.ReadKey = plicence.ReadKey ?? String.Empty;
                pxml.WriteKey = plicence.WriteKey ?? String.Empty;
                pxml.TamperDetection = plicence.TamperDetection;
                pxml.TamperDetectionMode = plicence.TamperDetectionMode;
                pxml.TamperDetectionDays = plicence.TamperDetectionDays;
                pxml.TamperDetectionGraceTimes = plicence.TamperDetectionGraceTimes;
                pxml.LicenceVerification = plicence.LicenceVerification;
                pxml.EndVerification = plicence.EndVerification ?? String.Empty;
                pxml.ConcurrentUserLevel = plicence.ConcurrentUserLevel;
                pxml.CheckInterval = plicence.CheckInterval;
                pxml.DiffPct = plicence.DiffPct;
                pxml.Reseller = plicence.Reseller ?? String.Empty;
                pxml.AllowApplySerialKey = plicence.AllowApplySerialKey;
                pxml.UseAlwaysAllModulesForCPSwOn = plicence.UseAlwaysAllModulesForCPSwOn;
                pxml.WebRequestTimeoutInSec = plicence.WebRequestTimeoutInSec;
                pxml.AnonymizedMetrics = plicence.AnonymizedMetrics;
                pxml.SignalState = plicence.SignalState;
                pxml.SystemSignals = plicence.SystemSignals ?? String.Empty;
                pxml.BackupInterval = plicence.BackupInterval;
                // IsMain and the row id are carried over, so putWebProjectIntoObjects with
                // doUpdate can later write to the same licence row.
                pxml.isMain = plicence.IsMain;
                pxml.idPLicence = plicence.idPLicence;

                /// pmodules    
                foreach (PModule module in modules)
                {
                    // Each stored module becomes a new LPModule appended to pxml; modules already
                    // in pxml are kept, so calling this on a filled ProjectXML adds to it.
                    LPModule pmodule = new LPModule();
                    pmodule.ModuleID = module.ModuleID ?? String.Empty;
                    pmodule.ModuleName = module.ModuleName ?? String.Empty;
                    pmodule.ModuleType = module.ModuleType;
                    pmodule.Value = module.Value ?? String.Empty;
                    pmodule.Days = module.Days;
                    pmodule.ValidUntilDay = module.ValidUntilDay ?? String.Empty;
                    pmodule.LoadAsDefault = module.LoadAsDefault;
                    pmodule.WebActivation = module.WebActivation;
                    pmodule.TagValueModule = module.TagValueModule ?? String.Empty;
                    pmodule.IsSerial = module.IsSerial;
                    pmodule.ActivationStateAfterCPon = module.ActivationStateAfterCPon;
                    pmodule.EasyGoWorkflow = module.EasyGoWorkflow;
                    pmodule.AllowDeactivate = module.AllowDeactivate;
                    pmodule.AbsoluteLics = module.AbsoluteLics;
                    pmodule.AbsoluteDays = module.AbsoluteDays;
                    pmodule.Demoversion = module.Demoversion;
                    pmodule.ForceOnlineCheck = module.ForceOnlineCheck;
                    pmodule.ModuleVerification = module.ModuleVerification;
                    pmodule.EndModuleVerificationString = module.EndModuleVerification ?? String.Empty;
                    pmodule.SubGraceDays = module.SubGraceDays;
                    pmodule.LocalReuse = module.LocalReuse;
                    pmodule.CopyProtectionSwitchOnKey = module.CopyProtectionSwitchOnKey ?? String.Empty;
                    pmodule.CopyProtectionSwitchOffKey = module.CopyProtectionSwitchOffKey ?? String.Empty;
                    // The module id travels with the LPModule so it can be copied back on update.
                    pmodule.idPModule = module.idPModule;

                    pxml.Add(pmodule);
                }

                // pconfigs
                foreach (PConfig config in configs)
                {
                    // Configs are appended to pxml.Configs the same way, with their idPConfig;
                    // ConfigTag is copied as is, without the empty-string default used for the
                    // other strings.
                    LPConfig pconfig = new LPConfig();
                    pconfig.Configname = config.Configname ?? String.Empty;
                    pconfig.Configvalue = config.Configvalue ?? String.Empty;
                    pconfig.IsSystem = config.IsSystem;
                    pconfig.isVisible = config.IsVisible;
                    pconfig.Tag = config.ConfigTag;
                    pconfig.idPConfig = config.idPConfig;

                    pxml.Configs.Add(pconfig);
                }
                iRetVal = 0;
            }
            catch (Exception ex)
            {
                // Logs and returns the preset 3998; pxml may already be partly overwritten.
                log.Error("Error taking over Licence from database", ex);
            }
            return iRetVal;
        }
    }
}
