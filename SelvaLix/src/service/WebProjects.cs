/*
 * Keeps the configured web projects as a list of WebProject objects and imports them from XML
 * configuration files. readFromXMLtoImport clears the list, reads the given file and then every
 * *.config file in a pconfig folder beside it, appending each Project element whose ID is new.
 * Each file read without error is noted in filesToRemove. When
 * Impl.LPXMLImport.storeWebProjectsAfterImport returns success, each noted file is renamed with a
 * .done suffix. The lookups differ in case handling: existsProject and findProject match names
 * exactly, while getProject and getProjectByIdOrDesc ignore case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using PelteLinMySQL.NET;
using System.Collections;
using log4net;
using System.IO;

namespace SelvaLix.service
{
    public class WebProjects : ArrayList
    {
        /// <summary>
        /// Each read runs only when its source exists. The file's result is taken first, and the
        /// folder's result is kept only if the file step returned lpcNoError, so a failure code
        /// from the file wins. Storing runs whatever these returned, and 3002 is returned if
        /// anything outside the inner calls throws.
        /// </summary>
        public int readFromXMLtoImport(string filename)
        {
            int retv = lpConnConst.lpcNoError;
            try
            {
                this.Clear();
                filesToRemove.Clear();
                string projconfigdir = "";
                FileInfo fi = new FileInfo(filename);
                if (fi.Exists)
                {
                    //Check if not each project has its own config
                    projconfigdir = SWUtil.fitPath(fi.Directory.FullName) + "pconfig";
                    // The pconfig folder is looked up next to filename whether or not the file
                    // exists. The file is read before the folder, so its projects win over
                    // duplicate IDs found in the folder.
                    int i = readPConfigFileToImport(filename);
                    if (retv == lpConnConst.lpcNoError)
                    {
                        retv = i;
                    }
                }
                else
                {
                    projconfigdir = SWUtil.fitPath(fi.Directory.FullName) + "pconfig";
                }
                DirectoryInfo di = new DirectoryInfo(projconfigdir);
                if (di.Exists)
                {
                    int i = readPConfigsFromDirToImport(projconfigdir);
                    if (retv == lpConnConst.lpcNoError)
                    {
                        retv = i;
                    }
                }
                // Files are renamed only when storing returns lpcNoError; otherwise they stay in
                // place under their original names.
                if (Impl.LPXMLImport.storeWebProjectsAfterImport(ASConfiguration.ConnectionString, this) == lpConnConst.lpcNoError)
                {
                    foreach (string s in filesToRemove)
                    {
                        if (File.Exists(s))
                        {
                            try
                            {
                                // An older .done file is deleted first so File.Move does not fail
                                // on an existing target. A failure for one file is logged and the
                                // loop goes on.
                                if (File.Exists(s + ".done"))
                                {
                                    log.Debug(String.Format("file {0} already exists and will be deleted...", s + ".done"));
                                    File.Delete(s + ".done");
                                }
                                File.Move(s, s + ".done");
                                log.Debug(String.Format("successfully renamed file {0} to {1}.", s, s + ".done"));
                            }
                            catch (System.Exception ex)
                            {
                                log.Error(String.Format("Renaming file {0} to {1} failed!", s, s + ".done"), ex);
                            }
                        }
                    }
                }
                // The text is used as a format string, with the project count filling {0}.
                logAll("All {0} projects that have been imported:");
            }
            catch (System.Exception ex)
            {
                log.Error(String.Format("Error reading from XML to Import"), ex);
                retv = 3002;
            }
            return retv;
        }
        /// <summary>
        /// Returns 3002 only when an exception escapes. A missing file or a failed parse is only
        /// logged and still returns lpcNoError, but such a file is not added to filesToRemove and
        /// so is not renamed.
        /// </summary>
        public int readPConfigFileToImport(string pconfigfile)
        {
            int retv = lpConnConst.lpcNoError;
            try
            {
                if (File.Exists(pconfigfile))
                {
                    int i = appendFromXMLtoImport(pconfigfile);
                    if (i == lpConnConst.lpcNoError)
                    {
                        log.Debug(String.Format("Project-Config {0} successfully read.", pconfigfile));
                        filesToRemove.Add(pconfigfile);
                    }
                    else
                    {
                        log.Warn(String.Format("Reading Project-Config {0} failed with errorcode {1}", pconfigfile, i));
                    }
                }
                else
                {
                    log.Warn(String.Format("Project-Config {0} does not exist and can not be imported.", pconfigfile));
                }
            }
            catch (System.Exception ex)
            {
                log.Error(String.Format("Error importing Project-Config"), ex);
                retv = 3002;
            }
            return retv;
        }
        /// <summary>
        /// Reads the files in the order Directory.GetFiles returns them, which is not guaranteed to
        /// be sorted and decides which of two duplicate IDs is kept. web.config is skipped in any
        /// letter case. Each file read without error is added to filesToRemove, and a failed file
        /// only gets a warning.
        /// </summary>
        public int readPConfigsFromDirToImport(string pconfigdir)
        {
            int retv = lpConnConst.lpcNoError;
            try
            {
                if (Directory.Exists(pconfigdir))
                {
                    log.Debug(String.Format("Importing Project-Configs from folder {0}...", pconfigdir));
                    string[] pconfigcfgarr = Directory.GetFiles(pconfigdir, "*.config");
                    foreach (string s in pconfigcfgarr)
                    {
                        string f = Path.GetFileName(s);
                        if (!String.IsNullOrEmpty(f))
                        {
                            if (f.ToLower() == "web.config")
                            {
                            }
                            else
                            {
                                int i = appendFromXMLtoImport(s);
                                if (i == lpConnConst.lpcNoError)
                                {
                                    log.Debug(String.Format("Project-Config {0} successfully read.", s));
                                    filesToRemove.Add(s);
                                }
                                else
                                {
                                    log.Warn(String.Format("Reading Project-Config {0} failed with errorcode {1}", s, i));
                                }
                            }
                        }
                    }
                }
                else
                {
                    log.Warn(String.Format("Project-Config folder {0} does not exist.", pconfigdir));
                }
            }
            catch (System.Exception ex)
            {
                log.Error(String.Format("Error importing Project-Configs from folder."), ex);
                retv = 3002;
            }
            return retv;
        }
        /// <summary>
        /// GetElementsByTagName returns Project elements at any depth in the document. Each one
        /// needs a ProjectID child with non-empty text and an ID not already in the list. A skipped
        /// element gets a project info message and processing goes on. A file with no Project
        /// elements returns lpcNoError.
        /// </summary>
        public int appendFromXMLtoImport(string filename)
        {
            int retv = lpConnConst.lpcNoError;
            try
            {
                log.Debug(String.Format("Importing PConfig {0}...", filename));
                XmlDocument doc = new XmlDocument();
                if (doc != null)
                {
                    doc.Load(filename);
                    XmlNodeList projlist = doc.GetElementsByTagName("Project");
                    if (projlist.Count > 0)
                    {
                        int cntp = 0;
                        foreach (XmlNode projnode in projlist)
                        {
                            cntp++;
                            XmlNode pidnode = projnode.SelectSingleNode("ProjectID");
                            if (pidnode != null)
                            {
                                if (pidnode.InnerText.Length > 0)
                                {
                                    if (!this.existsProject(pidnode.InnerText))
                                    {
                                        log.Debug(String.Format("Now importing Project {0} (no. {1} of {2})...", pidnode.InnerText, cntp, projlist.Count));
                                        // A new project is marked active and linked to its source
                                        // file before readFromXMLNode fills it. A project that
                                        // fails to read is not added, its code is kept in retv and
                                        // later projects are still read. The last failure code is
                                        // returned, so the file is not marked for removal.
                                        WebProject p = new WebProject();
                                        p.Active = true;
                                        p.projectConfigFile = filename;
                                        int i = p.readFromXMLNode(projnode);
                                        if (i != lpConnConst.lpcNoError)
                                        {
                                            retv = i;
                                            log.Error(String.Format("Error {1} reading Project {0}.", pidnode.InnerText, i));
                                        }
                                        else
                                        {
                                            log.Debug(String.Format("Project {0} successfully read.", pidnode.InnerText));
                                            this.Add(p);
                                        }
                                    }
                                    else
                                    {
                                        log.Warn(String.Format("Project {0} have been already read and will be ignored.", pidnode.InnerText));
                                        ASConfiguration.addProjectInfoMessage(
                                            pidnode.InnerText
                                            , 3094
                                            , String.Format("Projectname {0} already exists", pidnode.InnerText)
                                            , 4503
                                            , pidnode.InnerText
                                            , ""
                                            , ""
                                            );
                                        continue;
                                    }
                                }
                                else
                                {
                                    log.Warn(String.Format("PConfig {0} contains a project with empty ID. This will be ignored.", filename));
                                    ASConfiguration.addProjectInfoMessage(
                                            ""
                                            , 3091
                                            , String.Format("Invalid empty Projectname (Id) in file {0}", Path.GetFileName(filename))
                                            , 4502
                                            , Path.GetFileName(filename)
                                            , ""
                                            , ""
                                            );
                                    continue;
                                }
                            }
                            else
                            {
                                log.Warn(String.Format("PConfig {0} contains a project without ProjectID. This will be ignored.", filename));
                                ASConfiguration.addProjectInfoMessage(
                                        ""
                                        , 3094
                                        , String.Format("No Project Definiton in file {0}", Path.GetFileName(filename))
                                        , 4501
                                        , Path.GetFileName(filename)
                                        , ""
                                        , ""
                                        );
                                continue;
                            }
                        }
                    }
                    else
                    {
                    }
                }
                else
                {
                    retv = 3002;
                }
            }
            catch (System.Exception ex)
            {
                // A load or parse error in the XML returns 3002.
                log.Error(String.Format("Error appending projects from {0}", filename), ex);
                retv = 3002;
            }
            return retv;
        }
        // -------------------------------------------------
        // locate a project
        public bool existsProject(string projectname)
        {
            // Matches Projectname exactly and case-sensitively. Any exception while scanning, such
            // as a null Projectname, is logged and gives false.
            bool bResult = false;
            try
            {
                foreach (WebProject p in this)
                {
                    if (p.Projectname.Equals(projectname))
                    {
                        bResult = true;
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                log.Error("existsProject fails.", ex);
            }
            return bResult;
        }
        /// <summary>
        /// Matches case-insensitively through ToUpper and returns the first match. It returns null
        /// when nothing matches or when an exception occurs, such as a null projectname.
        /// </summary>
        public WebProject getProject(string projectname)
        {
            WebProject r = null;
            try
            {
                foreach (WebProject p in this)
                {
                    if (p.Projectname.ToUpper().Equals(projectname.ToUpper()))
                    {
                        r = p;
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                log.Error("getProject fails.", ex);
            }
            return r;
        }
        /// <summary>
        /// Works like getProject but also matches ProjectDescription case-insensitively, and
        /// returns the first project matching either field.
        /// </summary>
        public WebProject getProjectByIdOrDesc(string projectId_Desc)
        {
            WebProject r = null;
            try
            {
                foreach (WebProject p in this)
                {
                    if (p.Projectname.ToUpper().Equals(projectId_Desc.ToUpper()) || p.ProjectDescription.ToUpper().Equals(projectId_Desc.ToUpper()))
                    {
                        r = p;
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                log.Error("getProjectByIdOrDesc fails.", ex);
            }
            return r;
        }
        // -------------------------------------------------
        // log
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Logs the count line, then each project through logMe, numbered from 1.
        /// </summary>
        public void logAll(string line)
        {
            if (this.Count > 0)
            {
                log.Debug(String.Format(line, Count));
                int i = 0;
                foreach (WebProject p in this)
                {
                    p.logMe(++i);
                }
                log.Debug("+++++++++++++++ ------------");
            }
            else
            {
                log.Debug(" --- No projects ---");
            }
        }
        /// <summary>
        /// Unlike getProject, this compares exactly and case-sensitively and has no exception
        /// handling; checkCustomerinfo uses it to resolve the project name.
        /// </summary>
        public WebProject findProject(string pname)
        {
            foreach (WebProject p in this)
            {
                if (p.Projectname.Equals(pname))
                {
                    return p;
                }
            }
            return null;
        }
        //
        // ---------------------------------------------------------
        private List<string> filesToRemove = new List<string>();
        /// <summary>
        /// Removes the first matching path. A file removed before the rename loop in
        /// readFromXMLtoImport runs is not renamed, and each import starts with a cleared list.
        /// </summary>
        public void removeFileToRemove(string afile)
        {
            if (filesToRemove != null)
            {
                if (filesToRemove.Remove(afile))
                {
                    log.Debug(string.Format("Successfully removed file {0} from removing list.", afile));
                }
                else
                {
                    log.Debug(string.Format("Can not remove file {0} from removing list.", afile));
                }
            }
        }
    }
}
