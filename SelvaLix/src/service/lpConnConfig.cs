using log4net;
using System;
using System.Collections;
using System.Reflection;

namespace SelvaLix.service
{
    // collection with indexor for easy access to config of a product id
    //
    public class lpConnConfig : CollectionBase
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public lpConnProduct this[int index]
        {
            get { return List[index] as lpConnProduct; }

            set { List[index] = value; }
        }

        public void Add(lpConnProduct obj)
        {
            List.Add(obj);
        }

    }


    // connection product
    //
    public class lpConnProduct
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private string sProductID;              // product ID from Licence Server
        private string sProductName;            // Name of the Product
        private string sProjectFilename;        // File in VirtualTable "WApp" to process (project)
        private bool bLicenceFile;              // create a licencefile
        private bool bActivationKey;            // create activation key
        private bool bLicenceFileID;            // create licencefile id
        /// <summary>
        /// Only 0, 1 and 2 have a stated meaning; other values are not rejected here.
        /// </summary>
        private int iCopyProtection;            // 0-offline protection, 1-forced online prot, 2-tamper dete;
        private bool bUseManufacturerFromOrder; // use manufacturer from XML
        private bool bCreateCopyProtectionKey;  // create copyprotection key
        private bool bCreateCopyUnprotectionKey;// create copyunprotection key
        private bool bCreateTamperDetectionSwitchOffKey; // create key to switch tdetection off
        private bool bCreateTamperDetectionSwitchOffKeyForceOnline; // create key to switch tdetection off
        private bool bCreateTamperDetectionSwitchOffKeyLocalReuse; // create key to switch tdetection off
        private bool bCreateTamperDetectionSwitchOnKey; // create key to switch tdetection on
        private bool bCreateTamperDetectionSwitchOnKeyForceOnline; // create key to switch tdetection on
        private bool bCreateTamperDetectionSwitchOnKeyLocalReuse; // create key to switch tdetection on
        private bool bCreateLocalRunNumberResetKey;         // create Key to reset local runnumber
        private bool bCreateLocalRunNumberResetKeyForceOnline; // create Key to reset local runnumber
        private bool bCreateLocalRunNumberResetKeyLocalReuse; // create Key to reset local runnumber
        private bool bCreateGlobalRunNumberResetKey;         // create Key to reset global runnumber
        private bool bCreateGlobalRunNumberResetKeyForceOnline; // create Key to reset global runnumber
        private bool bCreateGlobalRunNumberResetKeyLocalReuse; // create Key to reset global runnumber
        private int iNumberOfDaysForLocalReset;   // offline reset time in days
        private int iKeyOutputStyle;            // key output style id
        private string sWebServiceURL;          // default webservice URL
        /// <summary>
        /// These three are ints, although the comments describe them as flags with a false value.
        /// </summary>
        private int iShowWAStartPage;           // if=false, do not show WebActivation start page
        private int iShowWAProgressPage;        // if=false, do not show WebActivation progress page
        private int iShowWAResultPage;          // if=false, do not show WebActivation result page
        private int iKeyTextLanguage;           // languag of key texts
        private int iSecurityLevel;             // security level for encodation
        private int iTamperDetectionMode;       // switch mode of tamper detection
        private int iTamperDetectionDays;       // count of days stored for td
        private int iTamperDetectionGraceTimes; // count of grace times stored for td
        private int iLicenceVerification;       // flag verif on/off
        /// <summary>
        /// Used together with iLicenceVerification. DateTime.MinValue is the default when it is
        /// never set.
        /// </summary>
        private DateTime dtEndVerification;     // end of forced verif time
        private int iAllowChangeWASURL;         // change of WAS-URL allowed
        private int iAllowSetVal;               // Set Values allowed
        private int iTamperDetection;           // Flag if tamper detection is allowed
        private string sTagValue;               // Tag value
        private int iConcurrentUserLevel;       // Concurrent User Level
        /// <summary>
        /// The unit of this interval is not set here.
        /// </summary>
        private int iCheckInterval;             // concurrent user interval
        private int iDiffPct;                   // concurrent user percentage difference

        public string ProductID { get => sProductID; set => sProductID = value; }
        public string ProductName { get => sProductName; set => sProductName = value; }
        public string ProjectFilename { get => sProjectFilename; set => sProjectFilename = value; }
        public bool LicenceFile { get => bLicenceFile; set => bLicenceFile = value; }
        public bool ActivationKey { get => bActivationKey; set => bActivationKey = value; }
        public bool LicenceFileID { get => bLicenceFileID; set => bLicenceFileID = value; }
        public int CopyProtection { get => iCopyProtection; set => iCopyProtection = value; }
        public bool UseManufacturerFromOrder { get => bUseManufacturerFromOrder; set => bUseManufacturerFromOrder = value; }
        public bool CreateCopyProtectionKey { get => bCreateCopyProtectionKey; set => bCreateCopyProtectionKey = value; }
        public bool CreateCopyUnprotectionKey { get => bCreateCopyUnprotectionKey; set => bCreateCopyUnprotectionKey = value; }
        public bool CreateTamperDetectionSwitchOffKey { get => bCreateTamperDetectionSwitchOffKey; set => bCreateTamperDetectionSwitchOffKey = value; }
        public bool CreateTamperDetectionSwitchOffKeyForceOnline { get => bCreateTamperDetectionSwitchOffKeyForceOnline; set => bCreateTamperDetectionSwitchOffKeyForceOnline = value; }
        public bool CreateTamperDetectionSwitchOffKeyLocalReuse { get => bCreateTamperDetectionSwitchOffKeyLocalReuse; set => bCreateTamperDetectionSwitchOffKeyLocalReuse = value; }
        public bool CreateTamperDetectionSwitchOnKey { get => bCreateTamperDetectionSwitchOnKey; set => bCreateTamperDetectionSwitchOnKey = value; }
        public bool CreateTamperDetectionSwitchOnKeyForceOnline { get => bCreateTamperDetectionSwitchOnKeyForceOnline; set => bCreateTamperDetectionSwitchOnKeyForceOnline = value; }
        public bool CreateTamperDetectionSwitchOnKeyLocalReuse { get => bCreateTamperDetectionSwitchOnKeyLocalReuse; set => bCreateTamperDetectionSwitchOnKeyLocalReuse = value; }
        public bool CreateLocalRunNumberResetKey { get => bCreateLocalRunNumberResetKey; set => bCreateLocalRunNumberResetKey = value; }
        public bool CreateLocalRunNumberResetKeyForceOnline { get => bCreateLocalRunNumberResetKeyForceOnline; set => bCreateLocalRunNumberResetKeyForceOnline = value; }
        public bool CreateLocalRunNumberResetKeyLocalReuse { get => bCreateLocalRunNumberResetKeyLocalReuse; set => bCreateLocalRunNumberResetKeyLocalReuse = value; }
        public bool CreateGlobalRunNumberResetKey { get => bCreateGlobalRunNumberResetKey; set => bCreateGlobalRunNumberResetKey = value; }
        public bool CreateGlobalRunNumberResetKeyForceOnline { get => bCreateGlobalRunNumberResetKeyForceOnline; set => bCreateGlobalRunNumberResetKeyForceOnline = value; }
        public bool CreateGlobalRunNumberResetKeyLocalReuse { get => bCreateGlobalRunNumberResetKeyLocalReuse; set => bCreateGlobalRunNumberResetKeyLocalReuse = value; }
        public int NumberOfDaysForLocalReset { get => iNumberOfDaysForLocalReset; set => iNumberOfDaysForLocalReset = value; }
        public int KeyOutputStyle { get => iKeyOutputStyle; set => iKeyOutputStyle = value; }
        public string WebServiceURL { get => sWebServiceURL; set => sWebServiceURL = value; }
        public int ShowWAStartPage { get => iShowWAStartPage; set => iShowWAStartPage = value; }
        public int ShowWAProgressPage { get => iShowWAProgressPage; set => iShowWAProgressPage = value; }
        public int ShowWAResultPage { get => iShowWAResultPage; set => iShowWAResultPage = value; }
        public int KeyTextLanguage { get => iKeyTextLanguage; set => iKeyTextLanguage = value; }
        public int SecurityLevel { get => iSecurityLevel; set => iSecurityLevel = value; }
        public int TamperDetectionMode { get => iTamperDetectionMode; set => iTamperDetectionMode = value; }
        public int TamperDetectionDays { get => iTamperDetectionDays; set => iTamperDetectionDays = value; }
        public int TamperDetectionGraceTimes { get => iTamperDetectionGraceTimes; set => iTamperDetectionGraceTimes = value; }
        public int LicenceVerification { get => iLicenceVerification; set => iLicenceVerification = value; }
        public DateTime EndVerification { get => dtEndVerification; set => dtEndVerification = value; }
        public int AllowChangeWASURL { get => iAllowChangeWASURL; set => iAllowChangeWASURL = value; }
        public int AllowSetVal { get => iAllowSetVal; set => iAllowSetVal = value; }
        public int TamperDetection { get => iTamperDetection; set => iTamperDetection = value; }
        public string TagValue { get => sTagValue; set => sTagValue = value; }
        public int ConcurrentUserLevel { get => iConcurrentUserLevel; set => iConcurrentUserLevel = value; }
        public int CheckInterval { get => iCheckInterval; set => iCheckInterval = value; }
        public int DiffPct { get => iDiffPct; set => iDiffPct = value; }
    }
}
