/*
 * Holds process-wide settings read from the application config and caches derived state: hosting
 * mode, the hosting record, the MirageId, the win and mac licence infos, the OP licence check
 * interval and the web projects. Projects and AllProjects load lazily. On first use, or after
 * RefreshProjects replaces both collections, project files are imported into the database and read
 * back, and ProjectInfoMessages gathers the load errors. ObtainLicenceInfo fills ASLicenceInfos
 * from HostingData in hosting mode or from OPLicence otherwise. isWinAllowed, isMacAllowed,
 * BasicLicense and IsLicenseExpired read that list, so it must be filled first for them to reflect
 * a real licence. HostingData depends on IsHosting and MirageId, which may in turn need Server to
 * be assigned.
 */
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using SelvaLix.Extensions;
using SelvaLix.Impl;
using MySql.Data.MySqlClient;
using PelteLinMySQL.NET;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace SelvaLix.service
{
  /// <summary>
  /// Process-wide settings hub; every member is static and the cached fields below are shared by
  /// all requests; only the project collections are loaded under a lock.
  /// </summary>
  public static class ASConfiguration
  {
    private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Active projects only. ImportProjectsIntoDB also uses this instance to run the XML import
    /// before ReadProjectsFromDB clears and refills it.
    /// </summary>
    private static WebProjects _activeProjects = new WebProjects();
    /// <summary>
    /// Every project row that loaded without error, active or not. It is filled in the same pass as
    /// _activeProjects.
    /// </summary>
    private static WebProjects _allProjects = new WebProjects();
    /// <summary>
    /// Guards both project collections. Because C# locks are reentrant, RefreshProjects can hold it
    /// while calling the Projects and AllProjects getters, which take it again.
    /// </summary>
    private static readonly object _projectsLock = new object();

    /// <summary>
    /// Cached hosting record. Null means it is not read yet, it was expired by the 120 minute
    /// check, it was reset, or the last read failed or found no row. The HostingData getter retries
    /// whenever it is null.
    /// </summary>
    private static HostingData _hd = null;
    /// <summary>
    /// Set just before each hosting read. The HostingData getter compares against it to drop the
    /// cache after 120 minutes.
    /// </summary>
    private static DateTime _lastReadHostingData = DateTime.MinValue;

    /// <summary>
    /// Empty means not resolved yet, so MirageId redoes its lookup on every access until a
    /// non-empty value is found.
    /// </summary>
    private static string _mirageId = string.Empty;
    /// <summary>
    /// Null until IsHosting first runs. After that it is fixed for the life of the process.
    /// </summary>
    private static bool? _isHosting = null;

    /// <summary>
    /// -1 means not read yet. Any value stored later is clamped to 10..10080, so the config is read
    /// at most once unless this stays negative.
    /// </summary>
    private static int _checkForOPLicenceInMinutes = -1;

    /// <summary>
    /// The active Webprojects, only changes when service is restartet or project config changed
    /// </summary>
    public static WebProjects Projects
    {
      get
      {
        // The load runs inside the lock so that concurrent first readers do not import and read
        // the projects twice. If the database yields no active project, the count stays 0 and
        // every later read repeats the whole import and read.
        lock (_projectsLock)
        {
          if (_activeProjects.Count==0)
          {
            // Messages are cleared first so that after the load they describe only this load.
            // RefreshProjects logs them afterwards.
            ProjectInfoMessages.Clear();
            // The import must come before the read so that project files just added or changed in
            // the config are already in tblProject when it is read back.
            ImportProjectsIntoDB();
            ReadProjectsFromDB();
          }
          return _activeProjects;
        }
      }
    }

    /// <summary>
    /// The all Webprojects which have been read in last loop, only changes when service is restartet
    /// </summary>
    public static WebProjects AllProjects
    {
      get
      {
        lock (_projectsLock)
        {
          if (_allProjects.Count == 0)
          {
            // Clearing here also drops any messages collected by a Projects load just before,
            // which matters when RefreshProjects calls both getters in a row.
            ProjectInfoMessages.Clear();
            ImportProjectsIntoDB();
            ReadProjectsFromDB();
          }
          return _allProjects;
        }
      }
    }

    public static string ConnectionString
    {
      get
      {
        // A missing AS3 entry gives a null from the indexer, so this getter throws instead of
        // returning empty.
        return ConfigurationManager.ConnectionStrings["AS3"].ConnectionString;
      }
    }

    public static string ConnectionStringHostingData
    {
      get
      {
        // Returns empty when no HD entry exists. ReadHostingData treats empty as having no hosting
        // database and reads nothing.
        return ConfigurationManager.ConnectionStrings["HD"] == null ? string.Empty : ConfigurationManager.ConnectionStrings["HD"].ConnectionString;
      }
    }

    /// <summary>
    /// LicProtectorWSConfig to be used, needs to be set for service!
    /// </summary>
    public static string LicProtectorWSConfig
    {
      get
      {
        return SWUtil.getAppConfig("licprotectorwsconfig", "licprotectorws.config", true);
      }
    }

    /// <summary>
    /// Is this Mirage 'OnPremise' or MME/MirageServer
    /// </summary>
    public static bool IsMME
    {
      get
      {
        return SWUtil.isStrYes(ConfigurationManager.AppSettings["MME"]);
      }
    }

    /// <summary>
    /// Current Log-Level, read always from config
    /// </summary>
    public static int LogLevel
    {
      get
      {
        try
        {
          // A missing key reaches Convert.ToInt32 as null, which yields 0. A non-numeric value
          // throws and the catch also returns 0.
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

        // The default is the parent folder of ApplicationPath with DBBackup appended, built
        // through fitPath. A configured value is passed through fitPath as well.
        return string.IsNullOrEmpty(ConfigurationManager.AppSettings["BackupPath"]) ? SWUtil.fitPath(new DirectoryInfo(ApplicationPath).Parent.FullName) + "DBBackup" : SWUtil.fitPath(ConfigurationManager.AppSettings["BackupPath"]);
      }
    }

    public static bool DoSlotUpdates
    {
      get
      {
        // This stays on unless the setting holds a value that isStrNo accepts. Missing, empty or
        // any other text all count as on.
        return string.IsNullOrEmpty(ConfigurationManager.AppSettings["SlotUpdates"]) || SWUtil.isStrNo(ConfigurationManager.AppSettings["SlotUpdates"])==false;
      }
    }

    public static bool RollbackForMissingAcks
    {
      get
      {
        // Same rule as DoSlotUpdates: only a value isStrNo accepts turns it off.
        return string.IsNullOrEmpty(ConfigurationManager.AppSettings["RollbackForMissingAcks"]) || SWUtil.isStrNo(ConfigurationManager.AppSettings["RollbackForMissingAcks"]) == false;
      }
    }

    /*
     * ObtainLicenceInfo()
     * gets current licence so we know 
     * - which transfer paths (Mac and/or Win) are allowed
     * - when the licence is invalid
     * - which level the client has selected for license check
     * 
     * if (IsHosting) get it from hosting db else get serial from AS db, send it to activation WS and get Licence
     */
    public static void ObtainLicenceInfo()
    {
      // Any exception is only logged. ASLicenceInfos then keeps its previous list, which is still
      // null if no earlier call has succeeded.
      try
      {
        //we can not get a ASLicenceInfo object, so let's build them on our own...
        ASLicenceInfo winfo = new ASLicenceInfo();
        // Both infos start unlicensed and expire a day from now. These defaults apply whenever no
        // hosting record or matching serial is found.
        ASLicenceInfo minfo = new ASLicenceInfo();

        winfo.Type = "win";
        winfo.Result = 0;
        winfo.ActivationState = 2;
        winfo.Licensed = false;
        winfo.Expires = DateTime.Now.AddDays(1);

        minfo.Type = "mac";
        minfo.Result = 0;
        minfo.ActivationState = 2;
        minfo.Licensed = false;
        minfo.Expires = DateTime.Now.AddDays(1);

        // IsHosting picks the source. The hosting record decides for hosted setups, and OPLicence
        // module data decides otherwise.
        if (IsHosting)
        {
          //for hosting take the data from the hosting db
          log.Debug(string.Format("Obtaining licence info from hosting..."));

          // Each access to HostingData runs its expiry check and can trigger a reload, so a reload
          // between these accesses can change the values read below.
          if (HostingData != null)
          {
            // Adding a day and taking the date moves expiry to the midnight after the last active
            // day. For example, ActiveUntil on day D at 15:00 becomes D+1 at 00:00.
            winfo.Expires = HostingData.ActiveUntil.AddDays(1).Date;
            minfo.Expires = HostingData.ActiveUntil.AddDays(1).Date;

            string hostingType = HostingData.HostingType;
            // Only the three listed strings are matched, and they must match exactly. Any other
            // HostingType, including an empty one, falls to default and licenses Windows only.
            switch (hostingType)
            {
              case "Free Basic":
                winfo.Licensed = false;
                minfo.Licensed = false;
                log.Debug(string.Format("Used License for Hosting {0} is {1}.", HostingData.HostingId, "Free Basic"));
                break;
              case "Window + Mac":
                winfo.Licensed = true;
                minfo.Licensed = true;
                log.Debug(string.Format("Used License for Hosting {0} is {1}.", HostingData.HostingId, "Windows and Mac"));
                break;
              case "Mac":
                winfo.Licensed = false;
                minfo.Licensed = true;
                log.Debug(string.Format("Used License for Hosting {0} is {1}.", HostingData.HostingId, "Mac only"));
                break;
              default:
                winfo.Licensed = true;
                minfo.Licensed = false;
                log.Debug(string.Format("Used License for Hosting {0} is {1}.", HostingData.HostingId, "Windows only"));
                break;
            }
          }
          else
          {
            log.Error(string.Format("There are no hosting data availlable. Using settings for 'Free Basic'..."));
          }
        }
        else
        {
          log.Debug(string.Format("Obtaining licence info from Mirage Activation Service..."));
          
          //AS on premise or MME, ask mirage wservice
          string theCompanyName = "Not Set Yet"; // this is used to create a new customer account should one not exist
          string theMirageId = string.Empty; //leave EMPTY to get mirage id from OPLicence
          // Only the first company row is used. Without rows the placeholder name is sent, which
          // the comment above says is used to create a customer account.
          CompanyInformationAggregate ciurl = CompanyInformationService.getByQuery(ConnectionString, "SELECT * FROM tblCompanyInformation");
          if(ciurl != null && ciurl.Count > 0)
          {
            theCompanyName = ciurl[0].CompanyName;
          }

          List<ModData> opLicences = OPLicence.getInfo(ConnectionString, theCompanyName ?? "", theMirageId);
          // The module names are matched exactly. SHY001 fills the win info and SHY002 the mac
          // info. The serial is stored even when Status is not 0, but only Status 0 marks the type
          // licensed.
          foreach (ModData modInfo in opLicences)
          {
            // Add window licence
            if (modInfo.Name == "SHY001")
            {
              winfo.Serial = modInfo.Serial;
              if (modInfo.Status == 0)
              {
                log.Debug(string.Format("Serial for Windows found and Licence activated"));
                winfo.Licensed = true;
              }

              else
              {
                log.Debug(string.Format("Serial for Windows found, but Licence can't be activated for state {0}", modInfo.Status));
              }
            }

            // Add MAC licence
            if (modInfo.Name == "SHY002")
            {
              minfo.Serial = modInfo.Serial;
              if (modInfo.Status == 0)
              {
                log.Debug(string.Format("Serial for MAC found and Licence activated"));
                minfo.Licensed = true;
              }
              else
              {
                log.Debug(string.Format("Serial for MAC found, but Licence can't be activated for state {0}", modInfo.Status));
              }
            }
          }
        }

        // Both branches of the condition give 0, so CheckModuleResult ends as 0 for both types
        // whatever Expires holds.
        winfo.CheckModuleResult = winfo.Expires > DateTime.Now ? 0 : 0;
        minfo.CheckModuleResult = minfo.Expires > DateTime.Now ? 0 : 0;

        //set it
        ASLicenceInfos = new List<ASLicenceInfo>() { winfo, minfo };
      }
      catch (Exception e)
      {
        log.Error(string.Format("Error obtaining Licence Info"), e);
      }
    }

    /// <summary>
    /// Apply a new serial for win or mac
    /// </summary>
    public static int ApplyNewSerial(string serial)
    {
      // This value is returned only when OPLicence.applyNewSerial throws before returning a
      // result. Otherwise its return code is passed through.
      int res = 3999;
      try
      {
        res = OPLicence.applyNewSerial(ConnectionString, serial);
        if (res == 0)
        {
          // The infos are refreshed only on success, so a new serial shows up at once in
          // isWinAllowed, isMacAllowed and the serial getters.
          ObtainLicenceInfo();
        }
        else
        {
          log.Error(string.Format("Applying the serial {0} failed with error {1}", serial, res));
        }
      }
      catch (Exception e)
      {
        log.Error(string.Format("Error applying new serial {0}", serial), e);
      }
      return res;
    }

    /// <summary>
    /// retrieve the last online result, -1 is error
    /// </summary>
    public static int GetLastOnlineResultFor(string winOrMacOrSerial)
    {
      // The value stays -1 when anything throws. That includes a null argument, which fails at
      // ToLower and is caught below.
      int res = -1;
      try
      {
        if (IsHosting)
        {
          log.Debug(string.Format("No Online Result in hosting mode!"));
          res = 0;  //always zero in plain hosting mode
        }
        else
        {
          // win and mac are matched without regard to case. Any other text, such as "MAC1", is
          // treated as a serial number.
          if (winOrMacOrSerial.ToLower() == "win")
          {
            LastOnlineResult losres = OPLicence.getLastOnlineResult("SHY001");
            log.Debug(string.Format("Last online result for Win is {0}", losres.OnlineResult));
            res = losres.OnlineResult;
          }
          else if (winOrMacOrSerial.ToLower() == "mac")
          {
            LastOnlineResult losres = OPLicence.getLastOnlineResult("SHY002");
            log.Debug(string.Format("Last online result for Mac is {0}", losres.OnlineResult));
            res = losres.OnlineResult;
          }
          else
          {
            LastOnlineResult losres = OPLicence.getLastOnlineResultForSerial(winOrMacOrSerial);
            if(losres == null)
            {
              log.Debug(string.Format("Serial {0} can not be found, no last online result.", winOrMacOrSerial));
              // -10 keeps an unknown serial apart from both 0 and the -1 used for exceptions.
              res = -10; //just anything different from zero
            }
            else
            {
              log.Debug(string.Format("Last online result for {1} is {0}", losres.OnlineResult, OPLicence.getIDforModule(losres.ID)));
              res = losres.OnlineResult;
            }
          }
        }
      }
      catch (Exception e)
      {
        log.Error(string.Format("Error getting last online result"), e);
      }
      return res;
    }

    public static bool AddNewReferenceIdOnNameChange
    {
      get
      {
        return SWUtil.isStrYes(SWUtil.getAppConfig("AddNewReferenceIdOnNameChange", "false"));
      }
    }

    #region >> Mostly taken from old service app and web.config <<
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
        // The default is 14 when the setting is missing or empty. A non-numeric value makes
        // Convert.ToInt32 throw to the caller.
        return string.IsNullOrEmpty(ConfigurationManager.AppSettings["NumberOfInstCodes"]) ? 14 : Convert.ToInt32(ConfigurationManager.AppSettings["NumberOfInstCodes"]);
      }
    }

    public static string DebugMode
    {
      get
      {
        return PelteLinMySQL.NET.SWUtil.getAppConfig("DebugMode", string.Empty);
      }
    }

    public static string Help
    {
      get
      {
        string tmp = ConfigurationManager.AppSettings["Help"];
        // Only a missing or empty setting falls back to a built-in help address. IsMME chooses
        // which of the two is used.
        if (string.IsNullOrEmpty(tmp))
        {
          if (IsMME)
          {
            tmp = @"http://docs.example/onlinehelp/lpmme/was/admin/6.0/help2000/index.html";
          }
          else
          {
            tmp = @"http://docs.example/onlinehelp/lp/was/admin/6.0/help2000/index.html";
          }
        }
        else
        {
          //use setting from config    
        }

        return tmp;
      }
    }

    public static string ALGWAS
    {
      get
      {
        // The default path is resolved through Server, so Server must be assigned before this
        // getter is read without an ALGWAS setting.
        return string.IsNullOrEmpty(ConfigurationManager.AppSettings["ALGWAS"]) ?  Server.MapPath(@"alg/ALGWAS.exe") : ConfigurationManager.AppSettings["ALGWAS"];
      }
    }
    #endregion

    #region >> Collected Licence Infos and Hosting data collection <<
    /// <summary>
    /// Must be assigned before MirageId is resolved without a DevMode mirageid, and before ALGWAS
    /// is read without its setting. Both call Server.MapPath.
    /// </summary>
    public static System.Web.HttpServerUtility Server { get; set; }

    /// <summary>
    /// a collection with ASLicenceInfo for Win and Mac or Win/Mac to be used
    /// </summary>
    public static List<ASLicenceInfo> ASLicenceInfos { get; set; }
    #endregion >> Collected Licence Infos and Hosting data collection


    public static bool IsHosting
    {
      get
      {
        // The check runs once. The first result is cached, so changes to the marker file or to
        // DevMode take effect only after a restart.
        if (!_isHosting.HasValue)
        {
          string nf = SWUtil.getAppConfig("NotificationFile", string.Empty);
          FileInfo fi = null;
          if (!string.IsNullOrEmpty(nf))
          {
            // Only the directory of NotificationFile is used. It is where the marker file below is
            // looked for.
            fi = new FileInfo(nf);
          }

          //we are running in Hosting Mode if a special file is present or the devmode explicitely says hosting...
          if (fi != null && File.Exists(SWUtil.fitPath(fi.DirectoryName) + "j7892fhde2dz73zwdhx278zdhe28gd.hosting"))
          {
            _isHosting = true;
            log.Debug("ActivationServer runs in Hosting-Mode.");
          }
          else if (SWUtil.getAppConfig("DevMode", string.Empty).ToLower().IndexOf("hosting") != -1)
          {

            #region >> Log this new config option <<
            string devModeValue = ConfigurationManager.AppSettings["DevMode"];
            devModeValue = devModeValue == null ? "" : devModeValue;

            log.Debug(string.Format("DevMode is {0}/{1} - ActivationServer runs in Hosting-Mode.", SWUtil.getAppConfig("DevMode", string.Empty), devModeValue));
            #endregion >> Log this new config option <<

            _isHosting = true;
          }
          else
          {
            log.Debug(string.Format("ActivationServer runs in OnPremise-Mode."));
            _isHosting = false;
          }
        }
        return _isHosting.HasValue && _isHosting.Value == true;
      }
    }
    /// <summary>
    /// Application Path of this (web) service, where our rule file etc. resides
    /// </summary>
    public static string ApplicationPath
    {
      get
      {
        return SWUtil.fitPath(System.Threading.Thread.GetDomain().BaseDirectory);
      }
    }

    public static ASShopAggregate Shops { get; set; }

    /// <summary>
    /// Flag for 'AlwaysOn' on Abuse Protection checks
    /// </summary>
    public static bool AbuseProtectionAlwaysOn
    {
      get
      {
        return string.IsNullOrEmpty(ConfigurationManager.AppSettings["AbuseProtectionAlwaysOn"]) ? false : SWUtil.isStrYes(ConfigurationManager.AppSettings["AbuseProtectionAlwaysOn"]);
      }
    }

    /// <summary>
    /// True when no list with at least two entries exists, or when neither of the first two entries
    /// is licensed. It becomes false as soon as win or mac is licensed.
    /// </summary>
    public static bool BasicLicense
    {
      get
      {
        if (ASLicenceInfos != null && ASLicenceInfos.Count > 1)
        {
          if (ASLicenceInfos[0].Licensed == false && ASLicenceInfos[1].Licensed == false)
          {
            return true;
          }
          return false;
        }
        return true;
      }
    }

    public static HostingData HostingData
    {
      get
      {
        // Check if valid
        if (_hd != null && DateTime.Now.Subtract(_lastReadHostingData).TotalMinutes >= 120)
        {
          log.Info(string.Format("AS Licence Check from {0:HH:mm:ss} has been expired after {1} minutes and has to be repeated...", _lastReadHostingData, 120));
          _hd = null;
        }

        if (_hd == null)
        {
          if (IsHosting)
          {
            // Set last time reading licence
            _lastReadHostingData = DateTime.Now;

            // The bool result is not checked. Success is judged only by whether _hd is non-null
            // afterwards.
            ReadHostingData();
            try
            {

              //assign new customer name and/or hosting id as mirage id - if not already set
              if (_hd != null && string.IsNullOrEmpty(_hd.Customername) == false)
              {
                using (MySqlConnection con = new MySqlConnection(ConnectionString))
                {
                  // Only an empty or NULL CompanyName is filled, so a name already stored is never
                  // overwritten by the hosting record.
                  using (MySqlCommand com = new MySqlCommand(@"
    UPDATE tblCompanyInformation
    SET CompanyName = @paramCustomer
    WHERE ifnull(CompanyName, '') = '';", con))
                  {
                    MySqlParameter paramCustomer = new MySqlParameter("@paramCustomer", MySqlDbType.String);
                    com.Parameters.Add(paramCustomer);
                    paramCustomer.Value = _hd.Customername;
                    con.Open();

                    // The log line appears only when exactly one row changed. Zero rows, or more
                    // than one, pass without a message.
                    if (com.ExecuteNonQuery() == 1)
                    {
                      log.Debug(string.Format("CompanyInfo's Customername has been successfully updated to {0}", _hd.Customername));
                    }
                  }
                }
              }
              if (_hd != null && string.IsNullOrEmpty(_hd.HostingId) == false)
              {
                using (MySqlConnection con = new MySqlConnection(ConnectionString))
                {
                  // Every row whose HostingId differs is overwritten, so tblCompanyInformation
                  // always ends up holding the hosting record's id.
                  using (MySqlCommand com = new MySqlCommand(@"
    UPDATE tblCompanyInformation
    SET HostingId = @parHostingId
    WHERE ifnull(HostingId, '') <> @parHostingId;", con))
                  {
                    MySqlParameter paramHostingId = new MySqlParameter("@parHostingId", MySqlDbType.String);
                    com.Parameters.Add(paramHostingId);
                    paramHostingId.Value = _hd.HostingId;
                    con.Open();

                    if (com.ExecuteNonQuery() == 1)
                    {
                      log.Debug(string.Format("CompanyInfo's HostingId has been successfully updated to {0}", _hd.HostingId));
                    }
                  }
                }
              }
            }
            catch (Exception e)
            {
              log.Error(string.Format("Error updating Customername or HostingId"), e);
            }
          }
          else
          {
            log.Debug(string.Format("No HostingData for this is not a hosting!"));
          }
        }

        return _hd;
      }
    }

    public static string MirageId
    {
      get
      {
        if (string.IsNullOrEmpty(_mirageId))
        {
          //not read yet, now look for DevMode (eg Mirageid=9999999) which will override this LP server's mirage id
          string tmp = SWUtil.getAppConfig("DevMode", string.Empty);
          // DevMode wins over the path lookup. For "Hosting;MirageId=123456;x", the text after
          // mirageid= is "123456;x" and is cut at the first ';', giving "123456".
          if (tmp.ToLower().IndexOf("mirageid=") != -1)
          {
            log.Debug(@"ActivationServer in dev mode...");
            string tmp2 = tmp.Substring(tmp.ToLower().IndexOf("mirageid=") + "mirageid=".Length);
            // If nothing follows mirageid= before ';' or the end, the result is empty. The lookup
            // then repeats on every access.
            _mirageId = tmp2.Substring(0, tmp2.IndexOf(";") != -1 ? tmp2.IndexOf(";") : tmp2.Length);
          }
          else
          {
            log.Debug("read mirage id from system");
            //Mapi bin besteht aus MirageId(6-stelligne Zahl)\Applications\LPWeb\bin, ich will nur den mirageId von dem "Applications\LPWeb\bin" haben

            string app_path = Server.MapPath(@"bin");

            // The match ignores casing, so "LPWeb" and "lpweb" are both found.
            if (app_path.IndexOf(@"lpweb", StringComparison.OrdinalIgnoreCase) != -1)
            {
              // Subtracting 1 drops the separator in front of the lpweb folder. The folder name
              // just before it becomes the id, e.g. D:\sites\123456\lpweb\bin gives 123456.
              app_path = app_path.Substring(0, app_path.IndexOf(@"lpweb", StringComparison.OrdinalIgnoreCase) - 1);
              if (!string.IsNullOrEmpty(app_path))
              {
                _mirageId = app_path.Substring(app_path.LastIndexOf(@"\") + 1);
              }

            }
          }
        }
        return _mirageId;
      }
    }

    /// <summary>
    /// was the license expired recently so serial numbers can be updated
    /// </summary>
    public static bool IsLicenseExpired
    {
      get
      {
        if (ASLicenceInfos != null && ASLicenceInfos.Count > 1)
        {
          // Both types must have a real expiry date at least five days past. For example, Expires
          // on day X counts as expired from midnight at the start of day X+5. A missing or short
          // list counts as expired.
          if ((ASLicenceInfos[0].Expires != DateTime.MinValue && ASLicenceInfos[0].Expires.Date.AddDays(5) < DateTime.Now)
              && (ASLicenceInfos[1].Expires != DateTime.MinValue && ASLicenceInfos[1].Expires.Date.AddDays(5) < DateTime.Now))
          {
            return true;
          }
          return false;
        }
        return true;
      }
    }

    /// <summary>
    /// how frequently new ol_result will be fatched from mirageactivationserver, n=0 NEVER n=10 10Minuten, n>10 will be ignored and predefined value 24h will be taken
    /// </summary>
    public static int CheckForOPLicenceInMinutes
    {
      get
      {
        if (_checkForOPLicenceInMinutes < 0)
        {
          // A missing, empty or non-numeric setting maps to -1 here and falls to the one-day
          // default.
          int tmp2 = SWUtil.strToIntDef(ConfigurationManager.AppSettings["CheckForOPLicenceInMinutes"] ?? string.Empty, -1);
          if (tmp2 < 0)
          {
            // One day is 1440 minutes.
            _checkForOPLicenceInMinutes = (int)TimeSpan.FromDays(1).TotalMinutes;
          }
          else if (tmp2 < 10)
          {
            // Values from 0 to 9 are raised to 10, so "0" gives 10.
            _checkForOPLicenceInMinutes = 10;
          }
          else if (tmp2 > 10080)
          {
            // 10080 minutes is seven days, the upper bound here and in the setter.
            _checkForOPLicenceInMinutes = 10080;
          }
          else
          {
            _checkForOPLicenceInMinutes = tmp2;
          }
        }
        return _checkForOPLicenceInMinutes;
      }
      set
      {
        //set a new value from ExternalActivationService.asmx
        if (value > 10080)
        {
          _checkForOPLicenceInMinutes = 10080;
        }
        else if (value < 10)
        {
          _checkForOPLicenceInMinutes = 10;
        }
        else
        {
          _checkForOPLicenceInMinutes = value;
        }
      }
    }

    private static List<ProjectInfoMessage> _projectInfoMessages = new List<ProjectInfoMessage>();
    /// <summary>
    /// a List of collected projectinfomessages done while initializing a project
    /// </summary>
    public static List<ProjectInfoMessage> ProjectInfoMessages
    {
      get
      {
        return _projectInfoMessages;
      }
      set
      {
        // Replacing the list swaps out the one that addProjectInfoMessage appends to and that
        // RefreshProjects logs.
        _projectInfoMessages = value;
      }
    }

    /// <summary>
    /// Method to import new or changed projectfiles from xml into db 
    /// </summary>
    private static void ImportProjectsIntoDB()
    {
      //Import all valid project files from licprotectorws.config into DB (at this point licprotectorws.config must have been read for sure)...
      try
      {
        log.Debug(string.Format("Importing new or changed projects into database..."));
        // A non-zero result is only logged as a warning. The projects are read from the database
        // afterwards anyway.
        int rc = _activeProjects.readFromXMLtoImport(LicProtectorWSConfig);
        if (rc != 0)
        {
          log.Warn(string.Format("Importing project files failed with: {0}", WebFrontendHelper.GetRequestResultString(rc.ToString(), 0)));
        }
        else
        {
        }
      }
      catch (Exception e)
      {
        log.Error(string.Format("Error importing project configs into database"), e);
      }
    }

    private static void ReadProjectsFromDB()
    {
      //Read from the db
      try
      {
        // Both collections are cleared first so that a reload cannot leave stale projects behind.
        _activeProjects.Clear(); //clean things up before...
        _allProjects.Clear();

        using (MySqlConnection connection = new MySqlConnection(ConnectionString))
        {
          //read project data
          connection.Open();
          ASProjectService projectService = new ASProjectService(connection);
          ASProjectAggregate allProjectRows = projectService.LoadByQuery("SELECT * FROM tblProject;", null);
          foreach (ASProject item in allProjectRows)
          {
            //read a web project from db, if error log it and add an ProjectInfoMessage
            WebProject tmpProject = new WebProject();
            // A project that fails getFromDB is left out of both collections and recorded as a
            // ProjectInfoMessage. Only a result of 0 counts as success.
            int resGetFromDB = tmpProject.getFromDB(item);
            if (resGetFromDB == 0)
            {
              if (tmpProject.Active)
              {
                _activeProjects.Add(tmpProject);
              }
              _allProjects.Add(tmpProject);
            }
            else
            {
              log.Error(string.Format("Error loading project {0} from database", item.Projectname));
              // Because the language code is above 0, the stored text is looked up by code 3094,
              // and the message string given here is not used.
              addProjectInfoMessage(item.Projectname, 3094, string.Format("Project can not be loaded from database"), 4521);
            }
          }
        }
        _activeProjects.logAll("All {0} read projects to be used:");
      }
      catch (Exception e)
      {
        // An exception part-way through leaves the collections holding whatever was added up to
        // that point.
        log.Error(string.Format("Error reading projects from database"), e);
      }
    }

    /// <summary>
    /// Refreshing the live set of projects...
    /// </summary>
    public static void RefreshProjects()
    {
      lock (_projectsLock)
      {
        // New empty instances make both getters below reload. Projects does the import and read,
        // and AllProjects then finds its collection filled, unless no row loaded at all.
        _activeProjects = new WebProjects();
        _allProjects = new WebProjects();
        log.Debug(string.Format("Project have now been refreshed: Of {1} Projects {0} are active.", Projects.Count, AllProjects.Count));
      }
      // This runs outside the lock, so the messages it logs could be cleared by another thread's
      // reload in the meantime.
      if (ProjectInfoMessages.Count > 0)
      {
        log.Error(string.Format("Refreshing the Projects resultet in these {0} errors:", ProjectInfoMessages.Count));
        int n = 0;
        foreach (ProjectInfoMessage pim in ProjectInfoMessages)
        {
          pim.LogMe(++n);
        }
      }
      else
      {
        log.Debug(string.Format("No problems refreshing the Projects."));
      }
    }

    /// <summary>
    /// check if Mac or Winfstransfer is generaly allowed or per hosting locked, calls isMacAllowed() or isWinAllowed()
    /// </summary>
    /// <param name="theType">win or mac</param>
    /// <returns></returns>
    private static bool isTypeAllowed(string theType)
    {
      bool res = false;
      if (ASLicenceInfos != null)
      {
        // The first entry whose Type matches exactly, case included, decides the result. No list
        // or no match yields false.
        foreach (ASLicenceInfo info in ASLicenceInfos)
        {
          if (info.Type == theType)
          {
            res = info.Licensed;
            break;
          }
        }
      }

      return res;
    }

    /// <summary>
    /// check if Macfstransfer is generaly allowed or per hosting locked, calls isTypeAllowed("mac")
    /// </summary>
    public static bool isMacAllowed()
    {
      return isTypeAllowed("mac");
    }

    /// <summary>
    /// check if Winfstransfer is generaly allowed or per hosting locked, calls  isTypeAllowed("win")
    /// </summary>
    public static bool isWinAllowed()
    {
      return isTypeAllowed("win");
    }

    private static string getSerialForisType(string theType)
    {
      string res = string.Empty;
      // Returns empty when there is no list or no entry matches. Otherwise it returns the Serial
      // of the first match as stored.
      if (ASLicenceInfos != null)
      {
        foreach (ASLicenceInfo info in ASLicenceInfos)
        {
          if (info.Type == theType)
          {
            res = info.Serial;
            break;
          }
        }
      }
      return res;
    }

    /// <summary>
    /// get the mac serial
    /// </summary>
    /// <returns></returns>
    public static string getMacSerial()
    {
      return getSerialForisType("mac");
    }

    /// <summary>
    /// get the win serial
    /// </summary>
    /// <returns></returns>
    public static string getWinSerial()
    {
      return getSerialForisType("win");
    }

    private static bool ReadHostingData()
    {
      bool result = true;

      try
      {
        // Nothing is read outside hosting mode or without an HD connection string. The method
        // still returns true and leaves _hd untouched.
        if (IsHosting && !string.IsNullOrEmpty(ConnectionStringHostingData))
        {
          log.Debug(string.Format("Read hosting data for id: {0}", MirageId));
          // The stored HD connection string goes through Decrypt before use.
          using (MySqlConnection hConnection = new MySqlConnection(ConnectionStringHostingData.Decrypt()))
          {
            //read admin data
            string xy2 = "select ActiveUntil, NoOfTransPerRange, HostingType, TimeRange, LockHosting, SFHostingPackageName, MirageHostingId, ActiveFrom, Customername from tblHosting where MirageHostingId = @parMirageId";
            hConnection.Open();
            using (MySqlCommand hCom = new MySqlCommand(xy2, hConnection))
            {
              // MirageId here may resolve through Server.MapPath. An exception from that is caught
              // below and clears _hd.
              hCom.Parameters.AddWithValue("@parMirageId", MirageId);
              using (MySqlDataReader hRdr = hCom.ExecuteReader())
              {
                // Only the first matching row is read. With no row, _hd is not assigned and keeps
                // its previous value, which is null when called from the HostingData getter.
                if (hRdr.Read())
                {
                  _hd = new HostingData();
                  _hd.ActiveUntil = hRdr.IsDBNull(0) ? DateTime.MinValue : hRdr.GetDateTime(0);
                  _hd.NoOfTransPerRange = hRdr.IsDBNull(1) ? 0 : hRdr.GetInt32(1);
                  _hd.HostingType = hRdr.IsDBNull(2) ? string.Empty : hRdr.GetString(2);
                  _hd.TimeRange = hRdr.IsDBNull(3) ? string.Empty : hRdr.GetString(3);
                  // Any non-zero value counts as locked, and NULL counts as unlocked.
                  _hd.LockHosting = hRdr.IsDBNull(4) ? false : hRdr.GetInt32(4) == 0 ? false : true;
                  _hd.HostingPackage = hRdr.IsDBNull(5) ? string.Empty : hRdr.GetString(5);
                  _hd.HostingId = hRdr.IsDBNull(6) ? string.Empty : hRdr.GetString(6);
                  _hd.ActiveFrom = hRdr.IsDBNull(7) ? DateTime.MinValue : hRdr.GetDateTime(7);
                  _hd.Customername = hRdr.IsDBNull(8) ? string.Empty : hRdr.GetString(8);

                  // Missing values get defaults: a fixed ActiveUntil date, 100 transactions per
                  // range, and a time range of "1m".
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
                    _hd.TimeRange = @"1m";
                  }
                  log.Debug(string.Format("Successfully read hosting data for {0}, type is {1}.", _hd.HostingId, _hd.HostingType));
                }
                else
                {
                  log.Warn(string.Format("No hosting data found for {0}!", MirageId));
                }
              }
            }
          }
        }
        else
        {
        }
      }
      catch (Exception e)
      {
        log.Error("ReadHostingData caused an exception:", e);
        result = false;
        // The cache is cleared on any error, even if a record was partly built, so the next
        // HostingData access retries the read.
        _hd = null;
      }
      return result;
    }

    public static void ResetHostingData()
    {
      // Clearing the cache forces the next HostingData access to read and apply the hosting record
      // again, without waiting for the 120 minute expiry.
      _hd = null;
    }

    public static bool IsDemoHostingAndUser(ASUser user)
    {
      try
      {
        // Worked out anew for each user checked.
        return (MirageId == "9999999" || MirageId == "lptest") && user.Username.ToLower().StartsWith("demo");
      }
      catch (Exception e)
      {
        log.Error(@"IsDemoHostingAndUser caused an exception:", e);
        return false;
      }
    }

    #region >> Internal InfoMessage handling <<
    public static void addProjectInfoMessage(string projectname, int code, string message, int languagecode, string param1="", string param2="", string param3="")
    {
      ProjectInfoMessage pim = new ProjectInfoMessage();
      pim.Code = code;
      pim.Projectname = projectname;
      // A positive language code makes the text come from LanguageCollection in english by code
      // with the three params, and message is ignored. Otherwise message is used as given.
      if (languagecode > 0)
      {
        pim.Msg = LanguageCollection.getTextForID("english", code, param1, param2, param3);
      }
      else
      {
        pim.Msg = message;
      }
      ProjectInfoMessages.Add(pim);
    }

    public static InstCodeTypeResult getInstcodeTypeResult(string projectname, int iteration)
    {
      InstCodeTypeResult icr = new InstCodeTypeResult();
      // Reading Projects may trigger the lazy project load first.
      WebProject wp = Projects.findProject(projectname);
      if (wp != null)
      {
        if (wp.InstCodeTypes.Count > 0)
        {
          // The iteration is a zero-based index into InstCodeTypes. For the list [7,3], iteration
          // 1 gives type 3 with no next one, and iteration 2 gives result code 3040.
          if (wp.InstCodeTypes.Count > iteration)
          {
            icr.ResultCode = 0;
            icr.InstcodeType = Convert.ToInt16(wp.InstCodeTypes[iteration]);
            icr.NextICAvaillable = wp.InstCodeTypes.Count > iteration + 1;
          }
          else
          {
            icr.ResultCode = 3040;
            icr.InstcodeType = -1;
            icr.NextICAvaillable = false;
          }
        }
        else
        {
          log.Debug(string.Format("Project {0} has no explicit InstCodeTypes set. 13,5 is used in that case...", wp.Projectname));
          // Without explicit types the sequence is 13 and then 5. Any iteration from 1 up returns
          // 5 with no next one.
          if (iteration == 0)
          {
            icr.ResultCode = 0;
            icr.InstcodeType = 13;
            icr.NextICAvaillable = true;
          }
          else
          {
            icr.ResultCode = 0;
            icr.InstcodeType = 5;
            icr.NextICAvaillable = false;
          }
        }
      }
      else
      {
        icr.ResultCode = 3091; //Unkown Project
        icr.InstcodeType = -1;
        icr.NextICAvaillable = false;
      }
      return icr;
    }

    #endregion >> Internal InfoMessage handling <<
  }

  /// <summary>
  /// Holds one step of the install code type sequence. The defaults of -1, -1 and false are
  /// overwritten by every path of getInstcodeTypeResult.
  /// </summary>
  public class InstCodeTypeResult
  {
    public int ResultCode = -1;
    public int InstcodeType = -1;
    public bool NextICAvaillable = false;

    public InstCodeTypeResult()
    {
    }
  }
}
