/*
 * Maps one row of tblPLicence, the licence file configuration of a project. Its many columns cover
 * identity, keys, web service access, check intervals, verification, signals, permission flags and
 * tamper detection settings. Every property follows one pattern: a private field, a getter that
 * returns it, and a setter that assigns it and adds the property name to ChangedAttributes only
 * when the new value differs. No property validates or converts its input, and none depends on
 * another, so they can be set in any order. The constructor only fixes the table name and records
 * nothing.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// One licence file configuration (project XML) of a project.
    /// </summary>
    public class PLicence : Entity
    {
        public PLicence()
        {
            _tablename = "tblPLicence";
        }

        private int _idPLicence;
        [Key]
        [Editable(false)]
        public int idPLicence { get { return _idPLicence; } set { if (_idPLicence != value) { _idPLicence = value; ChangedAttributes.Add("idPLicence"); } } }

        /// <summary>
        /// Nothing in this class enforces that only one licence of a project has IsMain set.
        /// </summary>
        private int _idxProject;
        public int idxProject { get { return _idxProject; } set { if (_idxProject != value) { _idxProject = value; ChangedAttributes.Add("idxProject"); } } }

        private bool _IsMain;
        public bool IsMain { get { return _IsMain; } set { if (_IsMain != value) { _IsMain = value; ChangedAttributes.Add("IsMain"); } } }

        /// <summary>
        /// SourceFile and ProjectName are free text; the setter compares by content, so assigning
        /// an equal string built elsewhere records nothing.
        /// </summary>
        private string _SourceFile;
        public string SourceFile { get { return _SourceFile; } set { if (_SourceFile != value) { _SourceFile = value; ChangedAttributes.Add("SourceFile"); } } }

        private string _ProjectName;
        public string ProjectName { get { return _ProjectName; } set { if (_ProjectName != value) { _ProjectName = value; ChangedAttributes.Add("ProjectName"); } } }

        /// <summary>
        /// CopyProtection and SecurityLevel are plain ints; any integer is accepted, and 0 is both
        /// the default and a storable value, so an unset column cannot be told apart from an
        /// explicit 0.
        /// </summary>
        private int _CopyProtection;
        public int CopyProtection { get { return _CopyProtection; } set { if (_CopyProtection != value) { _CopyProtection = value; ChangedAttributes.Add("CopyProtection"); } } }

        private int _SecurityLevel;
        public int SecurityLevel { get { return _SecurityLevel; } set { if (_SecurityLevel != value) { _SecurityLevel = value; ChangedAttributes.Add("SecurityLevel"); } } }

        private string _NameLicenceFile;
        public string NameLicenceFile { get { return _NameLicenceFile; } set { if (_NameLicenceFile != value) { _NameLicenceFile = value; ChangedAttributes.Add("NameLicenceFile"); } } }

        /// <summary>
        /// This class never increments NextLicFileKey; it changes only by assignment, and no
        /// overflow is guarded here.
        /// </summary>
        private int _NextLicFileKey;
        public int NextLicFileKey { get { return _NextLicFileKey; } set { if (_NextLicFileKey != value) { _NextLicFileKey = value; ChangedAttributes.Add("NextLicFileKey"); } } }

        /// <summary>
        /// CustomerName and TagValue use ordinal, case-sensitive equality, so a change in letter
        /// case alone is recorded.
        /// </summary>
        private string _CustomerName;
        public string CustomerName { get { return _CustomerName; } set { if (_CustomerName != value) { _CustomerName = value; ChangedAttributes.Add("CustomerName"); } } }

        private string _TagValue;
        public string TagValue { get { return _TagValue; } set { if (_TagValue != value) { _TagValue = value; ChangedAttributes.Add("TagValue"); } } }

        /// <summary>
        /// ReadKey, WriteKey and ProjectSecureKey are held as plain strings and compared by
        /// content; their format is not checked here.
        /// </summary>
        private string _ReadKey;
        public string ReadKey { get { return _ReadKey; } set { if (_ReadKey != value) { _ReadKey = value; ChangedAttributes.Add("ReadKey"); } } }

        private string _WriteKey;
        public string WriteKey { get { return _WriteKey; } set { if (_WriteKey != value) { _WriteKey = value; ChangedAttributes.Add("WriteKey"); } } }

        private string _ProjectSecureKey;
        public string ProjectSecureKey { get { return _ProjectSecureKey; } set { if (_ProjectSecureKey != value) { _ProjectSecureKey = value; ChangedAttributes.Add("ProjectSecureKey"); } } }

        private string _MainModuleID;
        public string MainModuleID { get { return _MainModuleID; } set { if (_MainModuleID != value) { _MainModuleID = value; ChangedAttributes.Add("MainModuleID"); } } }

        private string _Manufacturers;
        public string Manufacturers { get { return _Manufacturers; } set { if (_Manufacturers != value) { _Manufacturers = value; ChangedAttributes.Add("Manufacturers"); } } }

        private string _Reseller;
        public string Reseller { get { return _Reseller; } set { if (_Reseller != value) { _Reseller = value; ChangedAttributes.Add("Reseller"); } } }

        private string _AppVersion;
        public string AppVersion { get { return _AppVersion; } set { if (_AppVersion != value) { _AppVersion = value; ChangedAttributes.Add("AppVersion"); } } }

        /// <summary>
        /// WebServiceURL is not parsed or validated; any string, including null, is accepted.
        /// </summary>
        private string _WebServiceURL;
        public string WebServiceURL { get { return _WebServiceURL; } set { if (_WebServiceURL != value) { _WebServiceURL = value; ChangedAttributes.Add("WebServiceURL"); } } }

        /// <summary>
        /// WebRequestTimeoutInSec, CheckInterval and BackupInterval take any int, including zero or
        /// negative values, with no range check in this class.
        /// </summary>
        private int _WebRequestTimeoutInSec;
        public int WebRequestTimeoutInSec { get { return _WebRequestTimeoutInSec; } set { if (_WebRequestTimeoutInSec != value) { _WebRequestTimeoutInSec = value; ChangedAttributes.Add("WebRequestTimeoutInSec"); } } }

        private int _CheckInterval;
        public int CheckInterval { get { return _CheckInterval; } set { if (_CheckInterval != value) { _CheckInterval = value; ChangedAttributes.Add("CheckInterval"); } } }

        private int _BackupInterval;
        public int BackupInterval { get { return _BackupInterval; } set { if (_BackupInterval != value) { _BackupInterval = value; ChangedAttributes.Add("BackupInterval"); } } }

        /// <summary>
        /// ConcurrentUserLevel is an unchecked int, like the other level and interval columns.
        /// </summary>
        private int _ConcurrentUserLevel;
        public int ConcurrentUserLevel { get { return _ConcurrentUserLevel; } set { if (_ConcurrentUserLevel != value) { _ConcurrentUserLevel = value; ChangedAttributes.Add("ConcurrentUserLevel"); } } }

        /// <summary>
        /// DefaultDiffPct and DiffPct are separate columns; nothing here derives one from the other
        /// or limits them to 0 to 100.
        /// </summary>
        private int _DefaultDiffPct;
        public int DefaultDiffPct { get { return _DefaultDiffPct; } set { if (_DefaultDiffPct != value) { _DefaultDiffPct = value; ChangedAttributes.Add("DefaultDiffPct"); } } }

        private int _DiffPct;
        public int DiffPct { get { return _DiffPct; } set { if (_DiffPct != value) { _DiffPct = value; ChangedAttributes.Add("DiffPct"); } } }

        private int _LicenceVerification;
        public int LicenceVerification { get { return _LicenceVerification; } set { if (_LicenceVerification != value) { _LicenceVerification = value; ChangedAttributes.Add("LicenceVerification"); } } }

        /// <summary>
        /// EndVerification is kept as text, not as a DateTime, so no date parsing or MinValue
        /// mapping happens here.
        /// </summary>
        private string _EndVerification;
        public string EndVerification { get { return _EndVerification; } set { if (_EndVerification != value) { _EndVerification = value; ChangedAttributes.Add("EndVerification"); } } }

        /// <summary>
        /// SignalState is an int and SystemSignals a string; they are stored independently, without
        /// any consistency check.
        /// </summary>
        private int _SignalState;
        public int SignalState { get { return _SignalState; } set { if (_SignalState != value) { _SignalState = value; ChangedAttributes.Add("SignalState"); } } }

        private string _SystemSignals;
        public string SystemSignals { get { return _SystemSignals; } set { if (_SystemSignals != value) { _SystemSignals = value; ChangedAttributes.Add("SystemSignals"); } } }

        /// <summary>
        /// The Allow and Show flags start false on a new instance, so setting one to false records
        /// nothing because the value is unchanged.
        /// </summary>
        private bool _AllowApplySerialKey;
        public bool AllowApplySerialKey { get { return _AllowApplySerialKey; } set { if (_AllowApplySerialKey != value) { _AllowApplySerialKey = value; ChangedAttributes.Add("AllowApplySerialKey"); } } }

        private bool _AllowChangeWASURL;
        public bool AllowChangeWASURL { get { return _AllowChangeWASURL; } set { if (_AllowChangeWASURL != value) { _AllowChangeWASURL = value; ChangedAttributes.Add("AllowChangeWASURL"); } } }

        private bool _AllowSetVal;
        public bool AllowSetVal { get { return _AllowSetVal; } set { if (_AllowSetVal != value) { _AllowSetVal = value; ChangedAttributes.Add("AllowSetVal"); } } }

        private bool _AnonymizedMetrics;
        public bool AnonymizedMetrics { get { return _AnonymizedMetrics; } set { if (_AnonymizedMetrics != value) { _AnonymizedMetrics = value; ChangedAttributes.Add("AnonymizedMetrics"); } } }

        private bool _ShowWAStartPage;
        public bool ShowWAStartPage { get { return _ShowWAStartPage; } set { if (_ShowWAStartPage != value) { _ShowWAStartPage = value; ChangedAttributes.Add("ShowWAStartPage"); } } }

        private bool _ShowWAProgressPage;
        public bool ShowWAProgressPage { get { return _ShowWAProgressPage; } set { if (_ShowWAProgressPage != value) { _ShowWAProgressPage = value; ChangedAttributes.Add("ShowWAProgressPage"); } } }

        private bool _ShowWAResultPage;
        public bool ShowWAResultPage { get { return _ShowWAResultPage; } set { if (_ShowWAResultPage != value) { _ShowWAResultPage = value; ChangedAttributes.Add("ShowWAResultPage"); } } }

        private bool _TamperDetection;
        public bool TamperDetection { get { return _TamperDetection; } set { if (_TamperDetection != value) { _TamperDetection = value; ChangedAttributes.Add("TamperDetection"); } } }

        /// <summary>
        /// TamperDetectionDays, TamperDetectionGraceTimes and TamperDetectionMode are stored even
        /// when TamperDetection is false; the class does not tie them together.
        /// </summary>
        private int _TamperDetectionDays;
        public int TamperDetectionDays { get { return _TamperDetectionDays; } set { if (_TamperDetectionDays != value) { _TamperDetectionDays = value; ChangedAttributes.Add("TamperDetectionDays"); } } }

        private int _TamperDetectionGraceTimes;
        public int TamperDetectionGraceTimes { get { return _TamperDetectionGraceTimes; } set { if (_TamperDetectionGraceTimes != value) { _TamperDetectionGraceTimes = value; ChangedAttributes.Add("TamperDetectionGraceTimes"); } } }

        private int _TamperDetectionMode;
        public int TamperDetectionMode { get { return _TamperDetectionMode; } set { if (_TamperDetectionMode != value) { _TamperDetectionMode = value; ChangedAttributes.Add("TamperDetectionMode"); } } }

        /// <summary>
        /// Like the other flags, this bool starts false and is recorded only when set to true or
        /// toggled later.
        /// </summary>
        private bool _UseAlwaysAllModulesForCPSwOn;
        public bool UseAlwaysAllModulesForCPSwOn { get { return _UseAlwaysAllModulesForCPSwOn; } set { if (_UseAlwaysAllModulesForCPSwOn != value) { _UseAlwaysAllModulesForCPSwOn = value; ChangedAttributes.Add("UseAlwaysAllModulesForCPSwOn"); } } }
    }
}
