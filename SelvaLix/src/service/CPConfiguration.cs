/*
 * Works out the customer portal licence and serves localized portal texts, both read lazily and
 * then held in static fields. Getters such as getCPPackageName call checkCPPackage, which keeps
 * the last licence result for 120 minutes and otherwise calls loadCPPackage. loadCPPackage reads
 * the company row, sends a JSON check to the register web service, and maps the reply to a
 * CPPackage. Usable replies are saved encrypted in CompanyInformation, and that saved copy stands
 * in when the service errors, for CPCHECK_GRACEHOURS. Texts are loaded once into a dictionary
 * keyed by language and token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MySql.Data.MySqlClient;
using System.ServiceModel;

using SelvaLix.Impl;

using log4net;

using PelteLinMySQL.NET;

using SelvaLix.Registerserver;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SelvaLix.Extensions;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;

namespace SelvaLix.service
{
    /// <summary>
    /// Basic configuration Informations for the CP (licence data and texts)
    /// </summary>
    public static class CPConfiguration
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Keys have the form "lang..TOKEN", with the language lower-cased and the token
        /// upper-cased, as built in ReadCPTextsFromDB and getText.
        /// </summary>
        private static SortedList<string, string> _langtexts = new SortedList<string, string>();
        private static List<CPPackage> _CPPackages = new List<CPPackage>();
        /// <summary>
        /// A value of -1 means the user count has not been read yet; getCPCurrentNoOfUsers replaces
        /// it with the first non-negative query result.
        /// </summary>
        private static int _CPCurrentNoOfUsers = -1;

        public static string TOKENDEFAULTLANGUAGE = "en";
        /// <summary>
        /// Number of hours for which a saved licence result may replace a failed live check in
        /// loadCPPackage.
        /// </summary>
        public static int CPCHECK_GRACEHOURS = 72;

        private static SortedList<string, string> LangTexts
        {
            get
            {
                // An empty dictionary triggers a read, so if the tables hold no rows or the read
                // fails, the database is queried again on every access.
                if (_langtexts.Count == 0)
                {
                    ReadCPTextsFromDB();
                }

                return _langtexts;
            }
        }

        ///////////////////
        // Functions
        ///////////////////
        #region Functions

        public static string getText(string langToken, string textId) 
        {
            string res = "";

            // Lookup example: getText("EN", "welcome") looks for the key "en..WELCOME".
            if (LangTexts.TryGetValue(string.Format("{0}..{1}", langToken.ToLower(), textId.ToUpper()), out res) == true) 
            {
            }
            else 
            {
                // A missing text in another language falls back once to the default language, and
                // a miss there ends in "". The recursion therefore stops after at most one extra
                // call.
                if (langToken != TOKENDEFAULTLANGUAGE) 
                {
                    res = getText(TOKENDEFAULTLANGUAGE, textId);
                }
                else
                {
                    res = "";
                }
            }

            return res;            
        }

        public static string getCPPackageName()
        {
            string res = "";

            // checkCPPackage may reload the licence, and loadCPPackage throws on unexpected
            // errors, so each of these getters can throw. If no package could be built, the getter
            // returns its default value instead.
            if (checkCPPackage() == true)
            {
                res = cppck.Packagename;
            }
            
            return res;
        }
        public static int getCPLicensedNoOfUsers()
        {
            int res = 0;

            if (checkCPPackage() == true)
            {
                res = cppck.NoOfUsers;
            }

            return res;
        }
        public static int getCPResultcode()
        {
            int res = -1;

            if (checkCPPackage() == true)
            {
                res = cppck.Resultcode;
            }

            return res;
        }
        public static int getCPCurrentNoOfUsers()
        {
            // The user count is cached for the process lifetime. ResetLicenseInfo does not clear
            // it, so a licence recheck sends the count from the first successful read.
            if (_CPCurrentNoOfUsers < 0)
            {
                // Counts distinct e-mail addresses across active users and linked addresses, so an
                // address present in both sources counts once.
                string query = 
                    @"
SELECT Count(*) AS anz FROM
(
	SELECT DISTINCT EMail FROM
	(	SELECT EMail FROM AspNetUsers WHERE Ifnull(IsActive, 0) = 1
		UNION
		SELECT DISTINCT LinkedEmail AS EMail from tblLinkedEMailAddress
	) x
) y;";
                // The reader returns -1 when no value is found. That keeps _CPCurrentNoOfUsers
                // negative, so the next call queries again.
                long cnt = SWUtilMySql.getLongByQuery(ASConfiguration.ConnectionString, query, "anz", -1);
                _CPCurrentNoOfUsers = (int)cnt;
            }

            return _CPCurrentNoOfUsers;
        }

        private static CPPackage cppck = null;
        private static DateTime lastReadCPPackage = DateTime.MinValue;
        private static bool checkCPPackage()
        {
            // The cached result expires after 120 minutes. Example: a result read at 10:00 is
            // still used at 11:59 and reloaded on the first call at or after 12:00.
            if (cppck != null && DateTime.Now.Subtract(lastReadCPPackage).TotalMinutes >= 120)
            {
                log.Info(string.Format("CP Licence Check from {0:HH:mm:ss} has been expired after {1} minutes and has to be repeated...", lastReadCPPackage, 120));
                ResetLicenseInfo();
            }

            if (cppck == null)
            {
                // The timestamp is set before loading, so the 120-minute window is measured from
                // the start of the load. If the load leaves cppck null, the next call loads again
                // because of the null check, whatever the timestamp says.
                lastReadCPPackage = DateTime.Now;
                loadCPPackage();
            }

            return cppck != null;
        }

        /// <summary>
        /// Checkt die Lizenz und holt entsprechend gelizenzierter Informationen zur CP
        /// </summary>
        private static void loadCPPackage()
        {
            try
            {
                log.Debug(string.Format("Requesting data for CP..."));
                
                // Licencing for CP

                // CompanyInformation.HostingID (= ChkEntryKey) muss gesetzt sein
                string hostingId = "";
                string strMainUserEMail = "";
                string companyName = "";

                using (MySqlConnection conn = new MySqlConnection(ASConfiguration.ConnectionString))
                {
                    conn.Open();
                    // The second SELECT of the UNION returns a row with an empty eMail, so company
                    // data can be read even when no active administrator with an e-mail exists.
                    // Only the first row returned is used.
                    using (MySqlCommand cmd = new MySqlCommand(
@"
SELECT u.eMail, ci.CompanyName, ci.HostingID
FROM tblCompanyInformation ci LEFT JOIN tblUser u ON 1=1
WHERE u.IsActive <> 0 
  AND u.IsAdministrator <> 0
  AND ifnull(u.eMail, '') <> ''
UNION   
SELECT '' as eMail, CompanyName, HostingID FROM tblCompanyInformation;", conn))
                    {
                        using (MySqlDataReader rdr = cmd.ExecuteReader())
                        {
                            if (rdr.Read())
                            {
                                hostingId = rdr.getStringFromReader("HostingID", "");
                                companyName = rdr.getStringFromReader("CompanyName", "");
                                strMainUserEMail = rdr.getStringFromReader("eMail", "");
                            }
                            else
                            {
                                log.Error(string.Format("No CompanyInformation. HostingID is necessary to check CP status"));
                            }
                        }

                    }
                }

                // Without a HostingID no service call is made, and the else branch sets result
                // code 3040 with zero users.
                if (string.IsNullOrEmpty(hostingId) == false)
                {
                    JObject jChk = new JObject();
                    jChk.Add("Projectname", "CustomerPortal62");
                    jChk.Add("EntryKey", hostingId);
                    jChk.Add("SysId", OPLicence.UUID);
                    jChk.Add("Customer", companyName);
                    jChk.Add("EMail", strMainUserEMail);
                    jChk.Add("AppVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                    // May query the database for the current user count if it has not been read
                    // yet.
                    jChk.Add("NoOfCPUsers", getCPCurrentNoOfUsers());

                    string strPackage = "";
                    int resultCode = -1;
                    int NoOfUsers = -1;

                    bool doLookUp = false;
                    bool saveresult = false;

                    try
                    {
                        log.Debug(string.Format("Now checking license with {0}...", jChk.ToString()));
                        // The register server's address is the setting RegisterServerURL (default: the
                        // maker's server); a plain http address, e.g. a local stand-in, gets the http binding.
                        string registerServerUrl = SWUtil.getAppConfig("RegisterServerURL", "https://registerserver.net/00000000/lpws.asmx");
                        // The binding is chosen by the URL scheme: a URL starting with "http:"
                        // gets BasicHttpBinding, and any other URL gets BasicHttpsBinding.
                        System.ServiceModel.Channels.Binding binding = registerServerUrl.StartsWith("http:") ? (System.ServiceModel.Channels.Binding)new BasicHttpBinding() : new BasicHttpsBinding();
                        EndpointAddress endpoint = new EndpointAddress(registerServerUrl);
                        MelreZaASPNetWebServiceSoapClient client = new MelreZaASPNetWebServiceSoapClient(binding, endpoint);
                        string strChkLicRes = client.ChkLic(jChk.ToString());

                        // An empty reply is turned into code 3040 with the placeholder package
                        // name. That result is neither saved nor replaced by the cached copy.
                        if (string.IsNullOrEmpty(strChkLicRes) == true)
                        {
                            NoOfUsers = 0;
                            strPackage = "<<Not set>>";
                            resultCode = 3040;
                            doLookUp = false;
                            saveresult = false;

                            log.Debug(string.Format("Checking CP License returns nothing and results in returncode {0}. So it seems CP is not allowed for this key", resultCode));
                        }
                        else
                        {
                            try
                            {
                                dynamic jsonChkReturn = JToken.Parse(strChkLicRes);
                                // Through the dynamic JObject, a missing ChkLicError property
                                // reads as null and so counts as 0, meaning success.
                                resultCode = jsonChkReturn.ChkLicError ?? 0;

                                if (resultCode == 0)
                                {
                                    NoOfUsers = jsonChkReturn.Users ?? 0;
                                    strPackage = jsonChkReturn.CPPck ?? "";
                                    // Code 0 with an empty package name is handled like an empty
                                    // reply, with code 3040 and nothing saved.
                                    if (!string.IsNullOrEmpty(strPackage))
                                    {
                                        doLookUp = false;
                                        saveresult = true;
                                        log.Debug(string.Format("Checking CP License successfully returns Package {0} and {1} users.", strPackage, NoOfUsers));
                                    }
                                    else
                                    {
                                        NoOfUsers = 0;
                                        strPackage = "<<Not set>>";
                                        resultCode = 3040;
                                        doLookUp = false;
                                        saveresult = false;
                                        log.Debug(string.Format("Checking CP License returns no data, that results in returncode {0}. So it seems CP is not allowed for this key", resultCode));
                                    }
                                }
                                else
                                {
                                    // These codes do not trigger the cached-copy lookup. Their
                                    // users and package are kept and saved as the last result
                                    // together with the code, just as a success would be.
                                    List<int> happyCodes = new List<int> { 3018, 3019, 3010, 3015 };
                                    if (happyCodes.Contains(resultCode))
                                    {
                                        NoOfUsers = jsonChkReturn.Users ?? 0;
                                        strPackage = jsonChkReturn.CPPck ?? "";

                                        doLookUp = false;
                                        saveresult = true;
                                        log.Debug(string.Format("Checking CP License results in returncode {0}. So it seems CP is not allowed for this key", resultCode));
                                    }
                                    else
                                    {
                                        // Any other nonzero code keeps that code but asks for the
                                        // cached copy. If the cached copy is missing or too old,
                                        // the package is built with this code, an empty package
                                        // name and -1 users.
                                        doLookUp = true;
                                        saveresult = false;
                                        log.Debug(string.Format("Checking CP License results in error {0}. A lookup to the last successful call will be necessary.", resultCode));
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error(string.Format("Checking CP License returns invalid data. So it seems CP is not allowed for this key"), ex);
                                doLookUp = false;
                                saveresult = false;
                                // An unparsable reply becomes code 3067 and is neither saved nor
                                // replaced by the cached copy.
                                resultCode = 3067;
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error(string.Format("CP Licensing call to Mirage failed. A lookup to the last successful call will be necessary."), ex);
                        // A transport or client failure leaves resultCode at -1. Unless the cached
                        // copy sets a code, no package is built, and the next getter call retries.
                        doLookUp = true;
                        saveresult = false;
                    }

                    if (doLookUp)
                    {
                        CompanyInformation ci = CompanyInformationService.getIt(ASConfiguration.ConnectionString);
                        if (ci != null)
                        {
                            if (string.IsNullOrEmpty(ci.CPLicResult) == false)
                            {
                                // The cached copy is the encrypted JSON written in the saveresult
                                // branch below, with the fields CPPck, Users, TS and Result.
                                dynamic CachedCP = JToken.Parse(ci.CPLicResult.Decrypt());

                                DateTime TS = DateTime.MinValue;
                                string strTS = CachedCP.TS ?? "";

                                // A TS that is not an ISO date leaves TS at DateTime.MinValue,
                                // which falls outside any grace period.
                                if (strTS.isISODate() == true)
                                {
                                    TS = strTS.getDateTimeFromISOString();
                                }

                                // Example: with 72 grace hours, a copy saved 50 hours ago is used
                                // and one saved 80 hours ago is ignored.
                                if (DateTime.Now.Subtract(TS).TotalHours <= CPCHECK_GRACEHOURS)
                                {
                                    strPackage = CachedCP.CPPck ?? "";
                                    NoOfUsers = CachedCP.Users ?? 0;
                                    resultCode = CachedCP.Result ?? -1;
                                    log.Debug(string.Format("Last successful information has been {0}/{1}/{2}", strPackage, NoOfUsers, resultCode));
                                }
                                else
                                {
                                    log.Debug(string.Format("Last successful information can not be used for it is outside the grace period"));
                                }
                            }
                            else
                            {
                                log.Debug(string.Format("No last successful information exists"));
                            }
                        }
                        else
                        {
                            log.Error(string.Format("Can not read CompanyInformation"));
                        }
                    }

                    // Only a negative code, that is a failed call with no usable cached copy,
                    // leaves cppck null. Every service error code is stored in the package.
                    if (resultCode >= 0)
                    {
                        cppck = new CPPackage();
                        cppck.NoOfUsers = NoOfUsers;
                        cppck.Packagename = strPackage;
                        cppck.Resultcode = resultCode;

                        log.Debug(string.Format("Check CP data returns NoOfUsers {0} in package {1} with code {2}", cppck.NoOfUsers, cppck.Packagename, cppck.Resultcode));
                    }
                    else
                    {
                        log.Warn(string.Format("Check CP data fails"));
                    }

                    if (saveresult)
                    {
                        CompanyInformation ci = CompanyInformationService.getIt(ASConfiguration.ConnectionString);
                        if (ci != null)
                        {
                            JObject CPCheckRes = new JObject();
                            CPCheckRes.Add("CPPck", strPackage);
                            // A new GUID is added on each save, so the encrypted text changes even
                            // when the licence data is the same.
                            CPCheckRes.Add("GID", Guid.NewGuid().ToString());
                            CPCheckRes.Add("Users", NoOfUsers);
                            // Saved with the local time in ISO form. The lookup branch compares it
                            // with DateTime.Now, in local time, to apply the grace period.
                            CPCheckRes.Add("TS", DateTime.Now.getDateTimeToISOStr());
                            CPCheckRes.Add("Result", resultCode);

                            ci.CPLicResult = CPCheckRes.ToString().Encrypt();
                            if (CompanyInformationService.save(ASConfiguration.ConnectionString, ci) == true)
                            {
                                log.Debug(string.Format("Successfully saved CP Check LastResult {0}", resultCode));
                            }
                            else
                            {
                                log.Error(string.Format("Cannot save CP Check LastResult for {0}", resultCode));
                            }

                        }
                    }
                }
                else
                {
                    log.Error(string.Format("No Hosting Id to do the ChkLic call to check CP"));
                    // Storing a package with code 3040 keeps checkCPPackage from returning false,
                    // so no new check is made until the 120-minute expiry.
                    cppck = new CPPackage();
                    cppck.NoOfUsers = 0;
                    cppck.Packagename = "";
                    cppck.Resultcode = 3040;

                }
            }
            catch (System.Exception ex)
            {
                log.Error(string.Format("Error loading CP data from Mirage"), ex);
                // The original exception is logged above and is not attached to the new exception
                // thrown to the getter's caller.
                throw new Exception(string.Format("Can not get CP license data"));
            }
        }

        public static List<CPPackage> CPPackages
        {
            get
            {
                // The package list is fixed and built on first access. Callers receive the shared
                // list itself, so changes they make to it stay in the static field.
                if (_CPPackages.Count == 0) 
                {
                    CPPackage cpp = new CPPackage();

                    cpp.Packagename = "Customer Portal - Free Basic Package";
                    cpp.Orderable = true;
                    cpp.NoOfUsers = 20;
                    cpp.Articlenumber = "12345-678903";
                    _CPPackages.Add(cpp);

                    cpp = new CPPackage();
                    cpp.Packagename = "Customer Portal - S1";
                    cpp.Orderable = true;
                    cpp.NoOfUsers = 100;
                    cpp.Articlenumber = "12345-678902";
                    _CPPackages.Add(cpp);

                    cpp = new CPPackage();
                    cpp.Packagename = "Customer Portal - S2";
                    cpp.Orderable = true;
                    cpp.NoOfUsers = 200;
                    cpp.Articlenumber = "12345-678901";
                    _CPPackages.Add(cpp);
                }
                return _CPPackages;
            }

        }

        public static void ResetLicenseInfo()
        {
            // Only the package is cleared. The next getter call sees cppck null and loads again,
            // resetting the timestamp at that point.
            cppck = null;
        }

        // Lädt die CP-Texte aus der Datenbank
        private static void ReadCPTextsFromDB()
        {
            try
            {
                // The dictionary is cleared before the read. An exception part way through leaves
                // it partly filled, and it is not retried unless it is empty.
                _langtexts.Clear();

                using (MySqlConnection conn = new MySqlConnection(ASConfiguration.ConnectionString))
                {
                    conn.Open();
                    using (MySqlCommand cmd = new MySqlCommand(
@"
SELECT
    l.LangToken,
    t.Token,
    IF(t.UseNewText = 1, t.CPTextNew, t.CPTextOrg) as CPText
FROM tblCPLanguage l INNER JOIN tblCPText t ON t.idxCPLanguage = l.idCPLanguage
ORDER BY l.LangToken, t.Token", conn))
                    {
                        using (MySqlDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                string key = string.Format("{0}..{1}", rdr.getStringFromReader("LangToken", "").ToLower(), rdr.getStringFromReader("Token", "").ToUpper());
                                // Assigning by indexer instead of Add means two rows that map to
                                // the same key, differing only in letter case, overwrite each
                                // other instead of throwing.
                                _langtexts[key] = rdr.getStringFromReader("CPText", "");
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                log.Error(string.Format("Error reading cp texts from database"), ex);
            }
        }

        #endregion Functions



    }
}
