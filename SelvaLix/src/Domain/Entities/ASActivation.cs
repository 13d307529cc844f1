/*
 * Maps one tblWASActivation row onto a change-tracking entity. The constructor names the table
 * through the inherited _tablename. Each column setter writes its backing field only when the new
 * value differs, then adds the property's own name to the inherited ChangedAttributes. That list
 * therefore names the columns assigned a different value since construction: new ASActivation {
 * Keytype = 0 } records nothing, while Keytype = 3 records "Keytype". Strings compare by value, so
 * going from null to an empty string counts as a change.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// One activation (licence entry) of a project module.
    /// </summary>
    public class ASActivation : Entity
    {
        public ASActivation()
        {
            // Set in the constructor so every instance carries the table name before any property
            // is touched, even one built with an object initializer.
            _tablename = "tblWASActivation";
        }

        private int _idWASActivation;
        /// <summary>
        /// Annotated with DataAnnotations as a non-editable key, yet its setter tracks changes the
        /// same way as every other column.
        /// </summary>
        [Key]
        [Editable(false)]
        public int idWASActivation { get { return _idWASActivation; } set { if (_idWASActivation != value) { _idWASActivation = value; ChangedAttributes.Add("idWASActivation"); } } }

        private string _Projectname;
        public string Projectname { get { return _Projectname; } set { if (_Projectname != value) { _Projectname = value; ChangedAttributes.Add("Projectname"); } } }

        private string _ModuleID;
        public string ModuleID { get { return _ModuleID; } set { if (_ModuleID != value) { _ModuleID = value; ChangedAttributes.Add("ModuleID"); } } }

        private int _Keytype;
        public int Keytype { get { return _Keytype; } set { if (_Keytype != value) { _Keytype = value; ChangedAttributes.Add("Keytype"); } } }

        private string _Entrykey;
        public string Entrykey { get { return _Entrykey; } set { if (_Entrykey != value) { _Entrykey = value; ChangedAttributes.Add("Entrykey"); } } }

        private bool _IsLocked;
        public bool IsLocked { get { return _IsLocked; } set { if (_IsLocked != value) { _IsLocked = value; ChangedAttributes.Add("IsLocked"); } } }

        /// <summary>
        /// Tries, MaxTries, CheckLicenceDays and ExpiresAfterDays compare with lifted operators, so
        /// null to 0 is a change and null to null is not; no range is checked on any of them.
        /// </summary>
        private int? _Tries;
        public int? Tries { get { return _Tries; } set { if (_Tries != value) { _Tries = value; ChangedAttributes.Add("Tries"); } } }

        private int? _MaxTries;
        public int? MaxTries { get { return _MaxTries; } set { if (_MaxTries != value) { _MaxTries = value; ChangedAttributes.Add("MaxTries"); } } }

        private int? _CheckLicenceDays;
        public int? CheckLicenceDays { get { return _CheckLicenceDays; } set { if (_CheckLicenceDays != value) { _CheckLicenceDays = value; ChangedAttributes.Add("CheckLicenceDays"); } } }

        private int? _ExpiresAfterDays;
        public int? ExpiresAfterDays { get { return _ExpiresAfterDays; } set { if (_ExpiresAfterDays != value) { _ExpiresAfterDays = value; ChangedAttributes.Add("ExpiresAfterDays"); } } }

        /// <summary>
        /// Stored as DateTime? but exposed as DateTime, with DateTime.MinValue mapped to null in
        /// both directions: the getter turns null into MinValue, and the setter stores null when
        /// given MinValue. Setting MinValue on a fresh instance compares equal to the null field
        /// and records nothing; setting any other value stores it and records "ExpiresAt".
        /// </summary>
        private DateTime? _ExpiresAt;
        public DateTime ExpiresAt { get { return _ExpiresAt ?? DateTime.MinValue; } set { if ((_ExpiresAt ?? DateTime.MinValue) != value) { _ExpiresAt = value == DateTime.MinValue ? (DateTime?)null : value; ChangedAttributes.Add("ExpiresAt"); } } }

        private string _ExternalGroup;
        public string ExternalGroup { get { return _ExternalGroup; } set { if (_ExternalGroup != value) { _ExternalGroup = value; ChangedAttributes.Add("ExternalGroup"); } } }

        private string _ExternalID;
        public string ExternalID { get { return _ExternalID; } set { if (_ExternalID != value) { _ExternalID = value; ChangedAttributes.Add("ExternalID"); } } }

        private string _Notice;
        public string Notice { get { return _Notice; } set { if (_Notice != value) { _Notice = value; ChangedAttributes.Add("Notice"); } } }

        private string _LicenceInfo;
        public string LicenceInfo { get { return _LicenceInfo; } set { if (_LicenceInfo != value) { _LicenceInfo = value; ChangedAttributes.Add("LicenceInfo"); } } }

        private string _MaxVersion;
        public string MaxVersion { get { return _MaxVersion; } set { if (_MaxVersion != value) { _MaxVersion = value; ChangedAttributes.Add("MaxVersion"); } } }

        private string _Reseller;
        public string Reseller { get { return _Reseller; } set { if (_Reseller != value) { _Reseller = value; ChangedAttributes.Add("Reseller"); } } }

        private string _CPEMail;
        public string CPEMail { get { return _CPEMail; } set { if (_CPEMail != value) { _CPEMail = value; ChangedAttributes.Add("CPEMail"); } } }

        /// <summary>
        /// Typed int rather than bool, so any integer is stored; the setter tracks it like the
        /// other columns.
        /// </summary>
        private int _IsAbused;
        public int IsAbused { get { return _IsAbused; } set { if (_IsAbused != value) { _IsAbused = value; ChangedAttributes.Add("IsAbused"); } } }

        private string _CreatedBy;
        public string CreatedBy { get { return _CreatedBy; } set { if (_CreatedBy != value) { _CreatedBy = value; ChangedAttributes.Add("CreatedBy"); } } }

        private string _DataFromClient;
        public string DataFromClient { get { return _DataFromClient; } set { if (_DataFromClient != value) { _DataFromClient = value; ChangedAttributes.Add("DataFromClient"); } } }
    }
}
