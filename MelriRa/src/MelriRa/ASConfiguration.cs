/*
 * Exposes application settings as static properties read from the application configuration, most
 * on every access and a few cached in static fields. Project definitions are loaded lazily from an
 * XML file and synced into the tblProject table. Hosting data is loaded lazily from a separate
 * database using the installation's MirageId, and whether the installation is a hosting is decided
 * once. License state arrives from ALGWASWorker as ASLicenceInfos, a list with win first and mac
 * second, which the license checks here read by index or by type.
 */
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Web;
using LpLSDb;
using LpWeb;
using MKDebug;
using MKLanguageCollection;
using PelteLin.NET;
using ActivationServer.Extensions;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace MelriRa
{
    public static class ASConfiguration
    {
        /// <summary>
        /// Loads projects on first access. Because the test is Count == 0, a load that yields no
        /// projects is retried on every access, and RefreshProjects empties the collection to force
        /// a reload.
        /// </summary>
        public static WebProjects Projects
        {
            get
            {
                if (_wpCol.Count == 0)
                {
                    ReadProjects();
                }
                return _wpCol;
            }
        }
        public static string ConnectionString
        {
            get
            {
                string connStr = ConfigurationManager.ConnectionStrings["AS3"].ConnectionString;
                return connStr;
            }
        }
        public static string ConnectionStringHostingData
        {
            get
            {
                // Returns empty when no HD entry is configured; ReadHostingData then skips its
                // query.
                if (ConfigurationManager.ConnectionStrings["HD"] != null)
                {
                    return ConfigurationManager.ConnectionStrings["HD"].ConnectionString;
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        public static string LicProtectorWSConfig
        {
            get
            {
                return SWUtil.getAppConfig("licprotectorwsconfig", "licprotectorws.config", true);
            }
        }

        public static bool IsMME
        {
            get
            {
                return SWUtil.isStrYes(ConfigurationManager.AppSettings["MME"]);
            }
        }
        public static int LogLevel
        {
            get
            {
                try
                {
                    // Convert.ToInt32 returns 0 for a missing setting and throws on non-numeric
                    // text, which the catch also turns into 0.
                    return Convert.ToInt32(ConfigurationManager.AppSettings["loglevel"], 10);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }
        public static string BackupPath
        {
            get
            {
                if (!String.IsNullOrEmpty (ConfigurationManager.AppSettings["BackupPath"]))
                {
                    return SWUtil.fitPath(ConfigurationManager.AppSettings["BackupPath"]);
                }
                else
                {
                    // Without a BackupPath setting, backups go to a DBBackup folder under the
                    // parent of the application folder.
                    return SWUtil.fitPath(new DirectoryInfo(ApplicationPath).Parent.FullName) + "DBBackup";
                }
            }
        }
        public static bool AddNewReferenceIdOnNameChange
        {
            get
            {
                return SWUtil.isStrYes(SWUtil.getAppConfig("AddNewReferenceIdOnNameChange", "false"));
            }
        }
        public static string EmailConfiguratorURL
        {
            get
            {
                return ConfigurationManager.AppSettings["EmailConfiguratorURL"];
            }
        }
        public static int NumberOfInstCodes
        {
            get
            {
                // Defaults to 14 when unset. A non-numeric value makes the getter throw.
                if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["NumberOfInstCodes"]))
                    return Convert.ToInt32(ConfigurationManager.AppSettings["NumberOfInstCodes"]);
                else
                    return 14;
            }
        }
        public static string DebugMode
        {
            get
            {
                return SWUtil.getAppConfig("DebugMode", string.Empty);
            }
        }
        public static string Help
        {
            get
            {
                String help = ConfigurationManager.AppSettings["Help"];
                // When Help is unset, one of two built-in help addresses is picked by IsMME.
                if (String.IsNullOrEmpty(help))
                {
                    if (IsMME)
                    {
                        help = "http://www.onlinedocs.example/onlinehelp/lpmme/was/admin/5.0/help2000/index.html";
                    } else
                    {
                        help = "http://www.onlinedocs.example/onlinehelp/lp/was/admin/5.0/help2000/index.html";
                    }
                }
                return help;
            }
        }
        public static String ALGWAS
        {
            get
            {
                // A configured ALGWAS path is used as it stands. Otherwise the tool is expected at
                // alg/ALGWAS.exe under the site, which needs Server to have been assigned.
                if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["ALGWAS"]))
                {
                    return ConfigurationManager.AppSettings["ALGWAS"];
                }
                else
                {
                    return Server.MapPath("alg/ALGWAS.exe");
                }
            }
        }
        /// <summary>
        /// Must be assigned before ALGWAS or MirageId fall back to their defaults, since both call
        /// MapPath on it.
        /// </summary>
        public static HttpServerUtility Server { get; set; }
        /// <summary>
        /// Replaced as a whole by ALGWASWorker.CheckAndReadWASLicense and null until its first
        /// successful run.
        /// </summary>
        public static List<ASLicenceInfo> ASLicenceInfos
        {
            get;
            set;
        }
        /// <summary>
        /// Decided on first access and cached in _isHosting, which nothing here resets. It is a
        /// hosting if a fixed marker file sits in the NotificationFile's directory, or if DevMode
        /// contains hosting in any letter case.
        /// </summary>
        public static bool IsHosting
        {
            get
            {
                if (_isHosting == null)// IsHosting undefined (true or false)
                {
                    string notificationFile = SWUtil.getAppConfig("NotificationFile", string.Empty);
                    FileInfo fi = null;
                    if (!String.IsNullOrEmpty(notificationFile))
                    {
                        fi = new FileInfo(notificationFile);
                    }
                    // Without a NotificationFile setting, fi stays null and the marker file is
                    // never looked for.
                    if (fi != null &&
                        File.Exists(SWUtil.fitPath(fi.DirectoryName) + "j7892fhde2dz73zwdhx278zdhe28gd.hosting"))
                    {
                        _isHosting = true;
                        log.Debug("application is a hosting!");
                    }
                    else if (SWUtil.getAppConfig("DevMode", string.Empty).ToLower().IndexOf("hosting") != -1)
                    {
                        _isHosting = true;

                    }
                    else
                    {
                        _isHosting = false;
                    }
                }
                return _isHosting == true;
            }
        }
        public static string ApplicationPath
        {
            get
            {
                return SWUtil.fitPath(System.Threading.Thread.GetDomain().BaseDirectory);
            }
        }
        public static Shops Shops
        {
            get;
            set;
        }
        public static bool AbuseProtectionAlwaysOn
        {
            get
            {
                // True only for a non-empty value that isStrYes accepts.
                return (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["AbuseProtectionAlwaysOn"])) &&
                        SWUtil.isStrYes(ConfigurationManager.AppSettings["AbuseProtectionAlwaysOn"]);
            }
        }
        /// <summary>
        /// Basic means neither win nor mac is licensed. Missing license data, or fewer than two
        /// entries, also counts as basic.
        /// </summary>
        public static bool BasicLicense
        {
            get
            {
                if (ASLicenceInfos != null && ASLicenceInfos.Count >= 2)
                {
                    if (!ASLicenceInfos[0].Licensed && !ASLicenceInfos[1].Licensed)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
        }
        /// <summary>
        /// A failed or empty read leaves _hd null, so the query runs again on the next access.
        /// ReadHostingData's return value is not used here.
        /// </summary>
        public static HostingData HostingData
        {
            get
            {
                if (_hd == null)
                {
                    ReadHostingData();
                }
                return _hd;
            }
        }
        public static string MirageId
        {
            // returns digits, which refleced the mirageID of lp mme
            get
            {
                // Cached once non-empty; an empty result is worked out again on every access.
                if (String.IsNullOrEmpty(_mirageId))
                {
                    string strDevMode = SWUtil.getAppConfig("DevMode", string.Empty);

                    // A DevMode setting containing mirageid= takes precedence. The value runs to
                    // the next ';' or to the end, so hosting;mirageid=1234;x gives 1234. The key
                    // matches in any letter case, but the value keeps its own case.
                    if (strDevMode.ToLower().IndexOf("mirageid=") != -1)
                    {
                        log.Debug("ActivationServer in dev mode...");
                        string strTemp = strDevMode.Substring(strDevMode.ToLower().IndexOf("mirageid=") + "mirageid=".Length);
                        _mirageId = strTemp.Substring(0, strTemp.IndexOf(";") != -1 ? strTemp.IndexOf(";") : strTemp.Length);
                    }
                    else
                    {
                        log.Debug("read mirage id from system");
                        // Otherwise the id is the folder just above lpweb: a bin path of
                        // C:\sites\1234\lpweb\bin is cut to C:\sites\1234, whose last segment 1234
                        // is the id. Without lpweb in the path the id stays empty.
                        string path = Server.MapPath("bin");
                        if (path.IndexOf("lpweb", StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            // The -1 drops the separator in front of lpweb.
                            path = path.Substring(0, path.IndexOf("lpweb", StringComparison.OrdinalIgnoreCase) - 1);
                            if (!String.IsNullOrEmpty(path))
                            {
                                _mirageId = path.Substring(path.LastIndexOf("\\") + 1);
                            }
                        }
                    }
                }
                return _mirageId;
            }
        }

        /// <summary>
        /// Expired only when both win and mac have a real expiry date in the past. MinValue means
        /// no expiry, so one unlimited module keeps this false. Missing license data, or fewer than
        /// two entries, counts as expired.
        /// </summary>
        public static bool IsLicenseExpired
        { get
            {
                if (ASLicenceInfos != null && ASLicenceInfos.Count >= 2)
                {
                    if ((ASLicenceInfos[0].Expires != DateTime.MinValue && ASLicenceInfos[0].Expires < DateTime.Now) &&
                        (ASLicenceInfos[1].Expires != DateTime.MinValue && ASLicenceInfos[1].Expires < DateTime.Now))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Reads the project XML, then mirrors each project into tblProject. Missing ids are added
        /// with their description, changed descriptions are updated, and the collection is stored
        /// back. Database errors are logged and not rethrown, so the in-memory projects stay
        /// usable.
        /// </summary>
        private static void ReadProjects()
        {
            int ok = 0;
            ok = _wpCol.readFromXML(ASConfiguration.LicProtectorWSConfig);
            switch (ok)
            {
                case 0:
                    break;
                // 3002 and 3005 are accepted when some projects were still read; otherwise they
                // are logged like any other error code.
                case 3002:
                case 3005:
                    if (_wpCol.Count > 0)
                    {
                        break;
                    }
                    else
                    {
                        log.Warn("Reading product files failed with: " + LPWebFrontend.GetRequestResultString(ok.ToString (), 0));
                    }
                    break;
                default:
                    log.Warn("Reading product files failed with: " + LPWebFrontend.GetRequestResultString(ok.ToString (), 0));
                    break;
            }

            SJDBProperty property = null;
            LPWASProjects projects = new LPWASProjects();
            try
            {
                property = new SJDBProperty("", ASConfiguration.ConnectionString);
                property.open("", string.Empty);
                if (!projects.readCollFromDB(property, "select * from tblProject"))
                {
                    log.Error("Error while reading projects from db!");
                }

                // Rows in tblProject with no matching project in the XML are left unchanged.
                for (int i = 0; i < _wpCol.Count; i++)
                {
                    WebProject wp = _wpCol[i] as WebProject;
                    LPWASProject project = projects.GetByProjectId(wp.ProjectID);
                    if (project == null)
                    {
                        project = new LPWASProject();
                        project.initObject(projects);
                        project.getFieldByName("ProjectId").AsString = wp.ProjectID;
                        project.getFieldByName("Projectname").AsString = wp.ProjectDescription;
                        ((ArrayList)projects).Add(project);
                    } else if (project.getFieldByName("Projectname").AsString != wp.ProjectDescription)
                    {
                        project.getFieldByName("Projectname").AsString = wp.ProjectDescription;
                    }
                }
                if (!projects.storeCollInDB(property))
                {
                    log.Error("Error while storing projects to db!");
                }
            }
            catch (Exception e)
            {
                log.Error("ASConfiguration.ReadProjects caused an exception: ", e);
            }
            finally
            {
                if (property != null && property.Open)
                {
                    property.close();
                }
            }
        }

        /// <summary>
        /// Only empties the collection; the next Projects access reloads it.
        /// </summary>
        public static void RefreshProjects()
        {
            _wpCol = new WebProjects();
        }

        /// <summary>
        /// Returns Licensed for the first entry with the given type. Returns false when the list is
        /// null or has no such entry.
        /// </summary>
        private static Boolean isTypeAllowed(string theType)
        {
            bool res = false;
            if (ASLicenceInfos != null)
            {
                foreach (ASLicenceInfo i in ASLicenceInfos)
                {
                    if (i.Type == theType)
                    {
                        res = i.Licensed;
                        break;
                    }
                }
            }
            return res;
        }

        public static Boolean isMacAllowed()
        {
            return isTypeAllowed("mac");
        }

        public static Boolean isWinAllowed()
        {
            return isTypeAllowed("win");
        }

        /// <summary>
        /// Reads the hosting row for MirageId, but only when this is a hosting with an HD
        /// connection string. Returns false only on an exception, which also clears _hd. When no
        /// row matches, _hd is left unchanged.
        /// </summary>
        private static bool ReadHostingData()
        {
            bool ret = true;
            SqlConnection con = null;
            SqlDataReader dataReader = null;
            try
            {
                if (IsHosting && !String.IsNullOrEmpty(ASConfiguration.ConnectionStringHostingData))
                {
                    log.Debug("Read hosting data for id: " + ASConfiguration.MirageId);
                    // The configured string is passed through the Decrypt extension before
                    // connecting.
                    con = new SqlConnection(ASConfiguration.ConnectionStringHostingData.Decrypt());   // System.Data.SqlClient

                    string sqlStringSelect = "select ActiveUntil, NoOfTransPerRange, HostingType, TimeRange, LockHosting, SFHostingPackageName, " +
                        "MirageHostingId, ActiveFrom from tblHosting where MirageHostingId = @mirageId";

                    con.Open();
                    SqlCommand cmd = new SqlCommand(sqlStringSelect, con);
                    // MirageId goes in as a parameter rather than being spliced into the SQL; a
                    // null id is sent as an empty string.
                    cmd.Parameters.AddWithValue("@mirageId", ASConfiguration.MirageId ?? string.Empty);
                    dataReader = cmd.ExecuteReader();
                    if (dataReader.Read())
                    {
                        _hd = new HostingData();
                        _hd.ActiveUntil = dataReader.IsDBNull(0) ? DateTime.MinValue : dataReader.GetDateTime(0);
                        _hd.NoOfTransPerRange = dataReader.IsDBNull(1) ? 0 : dataReader.GetInt32(1);
                        _hd.HostingType = dataReader.IsDBNull(2) ? string.Empty : dataReader.GetString(2);
                        _hd.TimeRange = dataReader.IsDBNull(3) ? string.Empty : dataReader.GetString(3);
                        // Any nonzero LockHosting value counts as locked; NULL counts as unlocked.
                        _hd.LockHosting = (dataReader.IsDBNull(4) ? 0 : (dataReader.GetInt32(4) == 0 ? 0 : 1)) == 1;
                        _hd.HostingPackage = dataReader.IsDBNull(5) ? string.Empty : dataReader.GetString(5);
                        _hd.HostingId = dataReader.IsDBNull(6) ? string.Empty : dataReader.GetString(6);
                        _hd.ActiveFrom = dataReader.IsDBNull(7) ? DateTime.MinValue : dataReader.GetDateTime(7);
                        // Empty columns get defaults: a fixed ActiveUntil date, 100 transactions
                        // per range and a TimeRange of 1m. A stored 0 for transactions also
                        // becomes 100.
                        if (_hd.ActiveUntil == DateTime.MinValue)
                        {
                            _hd.ActiveUntil = new DateTime(2013, 12, 31);
                        }
                        if (_hd.NoOfTransPerRange == 0)
                        {
                            _hd.NoOfTransPerRange = 100;
                        }
                        if (string.IsNullOrEmpty(_hd.TimeRange))
                        {
                            _hd.TimeRange = "1m";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("ReadHostingData caused an exception:", e);
                ret = false;
                _hd = null;
            }
            finally
            {
                // Reader and connection are closed on every path, including after an exception.
                if (dataReader != null && !dataReader.IsClosed)
                {
                    dataReader.Close();
                }
                if (con != null)
                {
                    con.Close();
                }
            }
            return ret;
        }

        /// <summary>
        /// The next HostingData access rereads the row from the database.
        /// </summary>
        public static void ResetHostingData()
        {
            _hd = null;
        }


        /// <summary>
        /// True only for the two fixed MirageIds combined with a username that starts with demo in
        /// any letter case.
        /// </summary>
        public static bool IsDemoHostingAndUser(LPWASUser user)
        {
            try
            {
                // Computed on each call for the user passed in.
                return (ASConfiguration.MirageId == "9999999" || ASConfiguration.MirageId == "lptest") && user.getFieldByName("Username").AsString.ToLower().StartsWith("demo");
            }
            catch (Exception e)

            {
                log.Error("IsDemoHostingAndUser caused an exception:", e);
                // A null user or a missing Username field ends here and gives false.
                return false;
            }
        }

        // Constants
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // Members
        private static WebProjects _wpCol = new WebProjects();

        /// <summary>
        /// Null means not loaded yet, or that the last read failed.
        /// </summary>
        private static HostingData _hd = null;
        private static string _mirageId = string.Empty;
        /// <summary>
        /// Nullable so that a computed false can be told apart from not yet computed.
        /// </summary>
        private static bool? _isHosting = null;
    }

    /// <summary>
    /// License data for one module. ALGWASWorker fills Type, Licensed, ActivationState, Expires,
    /// Result and CheckModuleResult, while Key, CustomerName and Email are the input to
    /// ApplyWASKey.
    /// </summary>
    public class ASLicenceInfo
    {
        public string Type { get; set; }
        public bool Licensed { get; set; }
        public int ActivationState { get; set; }
        public DateTime Expires { get; set; }

        public string Key { get; set; }
        public string CustomerName { get; set; }
        public string Email { get; set; }

        public int Result { get; set; }
        public int CheckModuleResult { get; set; }

        /// <summary>
        /// Defaults describe an unlicensed module with no expiry. Result and CheckModuleResult
        /// start at -1, the same value ALGWASWorker uses when a result attribute is missing.
        /// </summary>
        public ASLicenceInfo()
        {
            Type = string.Empty;
            Licensed = false;
            ActivationState = 0;
            Expires = DateTime.MinValue;
            Key = string.Empty;
            CustomerName = string.Empty;
            Email = string.Empty;
            Result = -1;
            CheckModuleResult = -1;
        }

        /// <summary>
        /// Logs every field at debug level under idtext, writing *** in place of a non-empty key.
        /// </summary>
        public void logMe(String idtext)
        {
            log.Debug("LicenceInfo " + idtext + ": Type=" + Type + ", Licensed=" + Licensed + ", ActivationState=" + ActivationState +
                ", Expires=" + SWUtil.getDateTimeToISOStr(Expires) + ", Key=" + (String.IsNullOrEmpty(Key) ? String.Empty : "***") + ", Customer=" + CustomerName + ", EMail=" + Email +
                ", Result=" + Result + ", CMResult=" + CheckModuleResult);
        }

        /// <summary>
        /// logging
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
