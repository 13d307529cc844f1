/*
 * Holds one row of tblWASRequest with per-property change tracking through ChangedAttributes. Most
 * properties follow the plain pattern: compare with the backing field and record the name when
 * they differ. The three DateTime columns instead keep a nullable field behind a non-nullable
 * property and use DateTime.MinValue to mean null in both directions. UsedInstcodeType is exposed
 * as int? directly, and Created is an untracked auto-property marked Database(IgnoreProperty =
 * true).
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Attributes;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// One request from a client or the web service.
    /// </summary>
    public class ASRequest : Entity
    {
        public ASRequest()
        {
            _tablename = "tblWASRequest";
        }

        private int _idWASRequest;
        /// <summary>
        /// The id is recorded when assigned, like the other columns; it starts at 0 on a fresh
        /// object, and assigning 0 then records nothing.
        /// </summary>
        [Key]
        [Editable(false)]
        public int idWASRequest { get { return _idWASRequest; } set { if (_idWASRequest != value) { _idWASRequest = value; ChangedAttributes.Add("idWASRequest"); } } }

        private int _Requesttype;
        public int Requesttype { get { return _Requesttype; } set { if (_Requesttype != value) { _Requesttype = value; ChangedAttributes.Add("Requesttype"); } } }

        /// <summary>
        /// A null in this field reads back as DateTime.MinValue, so callers never see a null time.
        /// </summary>
        private DateTime? _RequestTime;
        /// <summary>
        /// Worked cases: on a fresh object, setting DateTime.MinValue compares MinValue with
        /// MinValue, records nothing and leaves null; setting a real time stores it and records
        /// "RequestTime"; setting MinValue afterwards stores null again and records the name once
        /// more. The field can therefore never hold DateTime.MinValue itself.
        /// </summary>
        public DateTime RequestTime { get { return _RequestTime ?? DateTime.MinValue; } set { if ((_RequestTime ?? DateTime.MinValue) != value) { _RequestTime = value == DateTime.MinValue ? (DateTime?)null : value; ChangedAttributes.Add("RequestTime"); } } }

        private string _Projectname;
        public string Projectname { get { return _Projectname; } set { if (_Projectname != value) { _Projectname = value; ChangedAttributes.Add("Projectname"); } } }

        private string _ModuleID;
        public string ModuleID { get { return _ModuleID; } set { if (_ModuleID != value) { _ModuleID = value; ChangedAttributes.Add("ModuleID"); } } }

        private string _TheKey;
        /// <summary>
        /// Held as a plain string like every other text column; the comparison is ordinal, so a
        /// change only in letter case is recorded.
        /// </summary>
        public string TheKey { get { return _TheKey; } set { if (_TheKey != value) { _TheKey = value; ChangedAttributes.Add("TheKey"); } } }

        private string _Code;
        public string Code { get { return _Code; } set { if (_Code != value) { _Code = value; ChangedAttributes.Add("Code"); } } }

        private string _SystemID;
        public string SystemID { get { return _SystemID; } set { if (_SystemID != value) { _SystemID = value; ChangedAttributes.Add("SystemID"); } } }

        private string _IPAddress;
        public string IPAddress { get { return _IPAddress; } set { if (_IPAddress != value) { _IPAddress = value; ChangedAttributes.Add("IPAddress"); } } }

        private string _Hostname;
        public string Hostname { get { return _Hostname; } set { if (_Hostname != value) { _Hostname = value; ChangedAttributes.Add("Hostname"); } } }

        private int _Hosttype;
        public int Hosttype { get { return _Hosttype; } set { if (_Hosttype != value) { _Hosttype = value; ChangedAttributes.Add("Hosttype"); } } }

        private string _Domain;
        public string Domain { get { return _Domain; } set { if (_Domain != value) { _Domain = value; ChangedAttributes.Add("Domain"); } } }

        private string _Username;
        public string Username { get { return _Username; } set { if (_Username != value) { _Username = value; ChangedAttributes.Add("Username"); } } }

        private string _OS;
        public string OS { get { return _OS; } set { if (_OS != value) { _OS = value; ChangedAttributes.Add("OS"); } } }

        private string _Customername;
        public string Customername { get { return _Customername; } set { if (_Customername != value) { _Customername = value; ChangedAttributes.Add("Customername"); } } }

        private string _OEMname;
        public string OEMname { get { return _OEMname; } set { if (_OEMname != value) { _OEMname = value; ChangedAttributes.Add("OEMname"); } } }

        private string _Reseller;
        public string Reseller { get { return _Reseller; } set { if (_Reseller != value) { _Reseller = value; ChangedAttributes.Add("Reseller"); } } }

        private string _eMail;
        public string eMail { get { return _eMail; } set { if (_eMail != value) { _eMail = value; ChangedAttributes.Add("eMail"); } } }

        private string _LPVersion;
        public string LPVersion { get { return _LPVersion; } set { if (_LPVersion != value) { _LPVersion = value; ChangedAttributes.Add("LPVersion"); } } }

        private string _AppVersion;
        public string AppVersion { get { return _AppVersion; } set { if (_AppVersion != value) { _AppVersion = value; ChangedAttributes.Add("AppVersion"); } } }

        private int _FileVersion;
        /// <summary>
        /// Unlike LPVersion and AppVersion, which are strings, FileVersion is an int, so it
        /// compares numerically and starts at 0.
        /// </summary>
        public int FileVersion { get { return _FileVersion; } set { if (_FileVersion != value) { _FileVersion = value; ChangedAttributes.Add("FileVersion"); } } }

        private string _CallerType;
        public string CallerType { get { return _CallerType; } set { if (_CallerType != value) { _CallerType = value; ChangedAttributes.Add("CallerType"); } } }

        private int _RunNo;
        public int RunNo { get { return _RunNo; } set { if (_RunNo != value) { _RunNo = value; ChangedAttributes.Add("RunNo"); } } }

        private string _Additional;
        public string Additional { get { return _Additional; } set { if (_Additional != value) { _Additional = value; ChangedAttributes.Add("Additional"); } } }

        private string _LicenceID;
        public string LicenceID { get { return _LicenceID; } set { if (_LicenceID != value) { _LicenceID = value; ChangedAttributes.Add("LicenceID"); } } }

        private string _LVSName;
        public string LVSName { get { return _LVSName; } set { if (_LVSName != value) { _LVSName = value; ChangedAttributes.Add("LVSName"); } } }

        private int _Result;
        /// <summary>
        /// Result is an int that defaults to 0; this class does not define which numbers mean what
        /// and only stores and tracks them.
        /// </summary>
        public int Result { get { return _Result; } set { if (_Result != value) { _Result = value; ChangedAttributes.Add("Result"); } } }

        /// <summary>
        /// The lifted != on int? treats null and 0 as different, so switching a fresh null to 0
        /// records "UsedInstcodeType", while null to null records nothing.
        /// </summary>
        private int? _UsedInstcodeType;
        public int? UsedInstcodeType { get { return _UsedInstcodeType; } set { if (_UsedInstcodeType != value) { _UsedInstcodeType = value; ChangedAttributes.Add("UsedInstcodeType"); } } }

        private bool _IsReactivation;
        /// <summary>
        /// IsReactivation, Downloaded and Uploaded are independent flags, each starting false and
        /// each tracked alone.
        /// </summary>
        public bool IsReactivation { get { return _IsReactivation; } set { if (_IsReactivation != value) { _IsReactivation = value; ChangedAttributes.Add("IsReactivation"); } } }

        private bool _Downloaded;
        public bool Downloaded { get { return _Downloaded; } set { if (_Downloaded != value) { _Downloaded = value; ChangedAttributes.Add("Downloaded"); } } }

        private bool _Uploaded;
        public bool Uploaded { get { return _Uploaded; } set { if (_Uploaded != value) { _Uploaded = value; ChangedAttributes.Add("Uploaded"); } } }

        private DateTime? _NextCheckLicence;
        /// <summary>
        /// Uses the same MinValue-for-null mapping as RequestTime: reading an unset
        /// NextCheckLicence yields DateTime.MinValue, and writing MinValue clears the field to
        /// null.
        /// </summary>
        public DateTime NextCheckLicence { get { return _NextCheckLicence ?? DateTime.MinValue; } set { if ((_NextCheckLicence ?? DateTime.MinValue) != value) { _NextCheckLicence = value == DateTime.MinValue ? (DateTime?)null : value; ChangedAttributes.Add("NextCheckLicence"); } } }

        private DateTime? _Deactivated;
        /// <summary>
        /// Deactivated uses the mapping too, so assigning DateTime.MinValue is how a caller stores
        /// null here, since the property type cannot carry null itself.
        /// </summary>
        public DateTime Deactivated { get { return _Deactivated ?? DateTime.MinValue; } set { if ((_Deactivated ?? DateTime.MinValue) != value) { _Deactivated = value == DateTime.MinValue ? (DateTime?)null : value; ChangedAttributes.Add("Deactivated"); } } }

        private string _DeactivatedBy;
        /// <summary>
        /// DeactivatedBy is tracked separately from Deactivated; setting one never marks the other.
        /// </summary>
        public string DeactivatedBy { get { return _DeactivatedBy; } set { if (_DeactivatedBy != value) { _DeactivatedBy = value; ChangedAttributes.Add("DeactivatedBy"); } } }

        /// <summary>
        /// Created has no backing field and never reaches ChangedAttributes; a new object returns
        /// DateTime.MinValue until something assigns it.
        /// </summary>
        [Database(IgnoreProperty = true)]
        public DateTime Created { get; set; }
    }
}
