/*
 * Imports language XML files into the database, reading only files whose change time is later than
 * a single timestamp stored in CPConfig. syncLanguageFolder walks every .xml file in a folder and
 * hands each one to syncIfLanguageFileHasBeenChanged. If any file was imported, it moves the
 * stored timestamp to the current time. The per-file method creates missing CPLanguage rows by
 * token and inserts or updates one CPText per text id under that language. Both methods catch and
 * log every exception instead of throwing it to the caller.
 */
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using log4net;
using PelteLinMySQL.NET;
using System;
using System.IO;
using System.Reflection;
using System.Xml;

namespace SelvaLix.Impl
{
    /// <summary>
    /// SelvaLix does not use the .NET-default handling for different languages, rather an ASGuard-specific language handling is used. 
    /// Languages are identified by Tokens (en, de, jp...), and every Language is class of a given number of Texts with predefined tokens(e.g. TXT_CATEGORY).
    /// </summary>
    public class ASLanguage
    {
        /// <summary>
        /// Log Object using log4net
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Syncs all Language Files of the selected folder with the SelvaLix Language Framework and saves them to the database
        /// </summary>
        /// <returns></returns>
        public bool syncLanguageFolder(string connectionstring, string languagexmlfolder, string forArea) {
            
            // This is never changed below, so the method always returns true; failures of single
            // files or of the folder scan are only logged.
            bool result = true;

            try
            {
                // Only the top folder is searched, not subfolders. A missing folder throws here
                // and ends in the catch below with nothing imported.
                string[] filesToImport = System.IO.Directory.GetFiles(languagexmlfolder, "*.xml");

                // Check if any one of the Language files has been changed; in this case, set the CPConfig Value
                bool importIsExecuted = false;
                // Every file is compared against the same stored timestamp, because that timestamp
                // is moved only after the loop. Updating it per file would let a file with an
                // older change time be skipped just because another file was imported first.
                foreach (string langFile in filesToImport)
                {
                    if (syncIfLanguageFileHasBeenChanged(connectionstring, langFile, forArea))
                    {
                        importIsExecuted = true;
                    }
                }

                if (importIsExecuted)
                {
                    log.Debug(string.Format("Last Change of Languages has to be set to {0} for there are changed language files...", DateTime.Now));
                    CPConfig cpc = CPConfigService.getIt(connectionstring);
                    // The current time is stored, not the newest file date, so on the next run a
                    // file is imported only if its change time is later than this run.
                    cpc.LastChangesOfLangFiles = DateTime.Now;
                    CPConfigService.save(connectionstring, cpc);
                }
            }
            catch(Exception ex){
                log.Error("Error syncing Language Folder", ex);
            }


            return result;
        }

        /// <summary>
        /// Syncs the given Language File with the SelvaLix Language File and changes the DB-Values
        /// </summary>
        /// <returns></returns>
        public bool syncIfLanguageFileHasBeenChanged(string connectionstring, string languagexmlfile, string forArea)
        {
            // True only when the file was newer than the stored timestamp and its languages were
            // processed; false when it was skipped or any exception occurred.
            bool result = false;
            try
            {
                if (!File.Exists(languagexmlfile))
                {
                    // This is thrown inside the try, so the catch at the end logs it and the
                    // method returns false instead of throwing to the caller.
                    throw new Exception(string.Format("Language file {0} does not exist", languagexmlfile));
                }
                
                // Open the xml Stuff
                XmlDocument xdoc = new XmlDocument();
                xdoc.Load(languagexmlfile);

                // Check the Root Node
                XmlNode xroot = xdoc.SelectSingleNode("ASLanguage");
                if (xroot == null)
                {
                    throw new Exception(string.Format("File {0} seems not to be a valid Language File", languagexmlfile));
                }

                // Now check if there is a section "LastChange" within it
                // receive the file date
                DateTime fileLastWriteTime = File.GetLastWriteTime(languagexmlfile);
                // An ISO date in Main/LastChange takes precedence over the file system's write
                // time, so a copied or touched file does not count as changed unless this date
                // says so. A missing or non-ISO value leaves the write time in place.
                XmlNode xlastchange = xroot.SelectSingleNode("Main/LastChange");
                if (xlastchange != null)
                {
                    if (SWUtil.isISODate(xlastchange.InnerText))
                    {
                        // override LastWriteTime only with ISO-date from file if quest is really an ISO-String
                        fileLastWriteTime = SWUtil.getDateTimeFromISOString(xlastchange.InnerText);
                    }
                }

                // get information about last changes of language files and compare with 
                CPConfig cpc = CPConfigService.getIt(connectionstring);
                // A null stored timestamp counts as DateTime.MinValue, so on the first run every
                // valid file is imported. An equal time is not newer, so that file is skipped.
                if ((cpc.LastChangesOfLangFiles ?? DateTime.MinValue) < fileLastWriteTime)
                {
                    log.Debug(string.Format("Language File {0} of {1} is newer than {2} and has to be imported...", Path.GetFileName(languagexmlfile), fileLastWriteTime, cpc.LastChangesOfLangFiles ?? DateTime.MinValue));

                    result = true;
                    // Go through the Languages
                    XmlNodeList langs = xroot.SelectNodes("Languages/Language");
                    int cntLang = 0;
                    foreach (XmlNode xlang in langs)
                    {
                        cntLang++;
                        string langArea = SWUtil.readXmlAttribute(xlang, "area", "CP");
                        string langToken = SWUtil.readXmlAttribute(xlang, "token", "");
                        string langName = SWUtil.readXmlAttribute(xlang, "name", "");
                        string langIsDefault = SWUtil.readXmlAttribute(xlang, "default", "false");

                        // A language without a token is skipped with a warning that gives its
                        // 1-based position in the file.
                        if (!string.IsNullOrEmpty(langToken))
                        {
                            // Check and add if not exists
                            CPLanguage newlang = CPLanguageService.getCPLanguage(connectionstring, langToken);
                            // Only a missing language is created. An existing one keeps its stored
                            // name and allowed flag, so the file never overwrites changes made
                            // elsewhere.
                            if (newlang == null)
                            {
                                newlang = new CPLanguage();
                                newlang.LangToken = langToken;
                                newlang.LanguageName = langName;
                                newlang.LanguageIsAllowed = true;
                                if (!CPLanguageService.save(connectionstring, newlang))
                                {
                                    log.Error(string.Format("Can not save new Language {0}", langToken));
                                }                                    
                            }
                            else
                            {
                                // this is existing, so should currently do nothing - just let the language flag go as it could have been changed at control panel
                            }

                            // Get the texts for the language
                            CPTextAggregate langtxtsForToken = CPTextService.getAllForLanguage(connectionstring, langToken);

                            // Go through the Texts
                            XmlNodeList langtexts = xlang.SelectNodes("Text");
                            int cntText = 0;
                            foreach (XmlNode xlangtext in langtexts)
                            {
                                cntText++;
                                string textToken = SWUtil.readXmlAttribute(xlangtext, "id", "");
                                string textValue = SWUtil.readXmlAttribute(xlangtext, "value", "");

                                // Texts are matched by id within the collection loaded once per
                                // language, so no further database read is needed per text.
                                if (!string.IsNullOrEmpty(textToken))
                                {
                                    // save inside class
                                    CPText dbtext = langtxtsForToken.getForToken(textToken);

                                    // A text id not yet in the database becomes a new CPText tied
                                    // to the language's id, with UseNewText set to false.
                                    if (dbtext == null)
                                    {
                                        dbtext = new CPText();
                                        dbtext.Token = textToken;
                                        dbtext.UseNewText = false;
                                        dbtext.idxCPLanguage = newlang.idCPLanguage;
                                    }

                                    // Only CPTextOrg is taken from the file; other fields of an
                                    // existing text stay as loaded.
                                    if (dbtext.CPTextOrg != textValue)
                                    {
                                        dbtext.CPTextOrg = textValue;
                                    }

                                    // Save runs for every text with an id, whether or not its
                                    // value changed. A failed save is logged and the loop
                                    // continues with the next text.
                                    if (!CPTextService.save(connectionstring, dbtext))
                                    {
                                        log.Error(string.Format("Can not store text {0} for language {1}", textToken, langToken));
                                    }
                                }
                                else
                                {
                                    // cntText is the 1-based position of the text within its
                                    // language element.
                                    log.Warn(string.Format("Text {0} in language {1} has no id set!", cntText, langToken));
                                }
                            }
                        }
                        else
                        {
                            log.Warn(string.Format("Language {0} has no token set!", cntLang));
                        }
                    }
                }
                else
                {
                    log.Debug(string.Format("Language File {0} of {1} seems to be already integrated {2} and will be ignored.", Path.GetFileName(languagexmlfile), fileLastWriteTime, cpc.LastChangesOfLangFiles));
                }
            }
            catch (Exception ex)
            {
                log.Error("Error syncing Language File", ex);
                result = false;
            }
            return result;
        }
    }
}
