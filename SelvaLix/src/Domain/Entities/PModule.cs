/*
 * Maps one row of tblPModule, a module entry of a licence configuration linked by idxPLicence. It
 * holds the module's identity, value, day and licence counts, validity, activation, verification
 * and copy protection settings. Each property stores into a private field, and its setter adds the
 * property name to ChangedAttributes only when the assigned value differs, so repeated equal
 * assignments leave the record of changes untouched. No setter validates, converts or links
 * values, and a fresh instance starts with zeros, false and nulls.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// One module of a licence.
    /// </summary>
    public class PModule : Entity
    {
        public PModule()
        {
            _tablename = "tblPModule";
        }

        private int _idPModule;
        [Key]
        [Editable(false)]
        public int idPModule { get { return _idPModule; } set { if (_idPModule != value) { _idPModule = value; ChangedAttributes.Add("idPModule"); } } }

        /// <summary>
        /// idxPLicence is the only link to PLicence and is not checked here. PKeyGenConf holds the
        /// same pair of idxPLicence and ModuleID, with nothing in these classes keeping the two in
        /// step.
        /// </summary>
        private int _idxPLicence;
        public int idxPLicence { get { return _idxPLicence; } set { if (_idxPLicence != value) { _idxPLicence = value; ChangedAttributes.Add("idxPLicence"); } } }

        private string _ModuleID;
        public string ModuleID { get { return _ModuleID; } set { if (_ModuleID != value) { _ModuleID = value; ChangedAttributes.Add("ModuleID"); } } }

        private string _ModuleName;
        public string ModuleName { get { return _ModuleName; } set { if (_ModuleName != value) { _ModuleName = value; ChangedAttributes.Add("ModuleName"); } } }

        private int _ModuleType;
        public int ModuleType { get { return _ModuleType; } set { if (_ModuleType != value) { _ModuleType = value; ChangedAttributes.Add("ModuleType"); } } }

        private string _Value;
        /// <summary>
        /// Value is a string rather than a number, so numeric content is compared as text: "10" and
        /// "010" differ, and assigning one over the other records a change.
        /// </summary>
        public string Value { get { return _Value; } set { if (_Value != value) { _Value = value; ChangedAttributes.Add("Value"); } } }

        /// <summary>
        /// Days, AbsoluteDays and AbsoluteLics accept any int, including zero or negative values;
        /// no range check is made.
        /// </summary>
        private int _Days;
        public int Days { get { return _Days; } set { if (_Days != value) { _Days = value; ChangedAttributes.Add("Days"); } } }

        private int _AbsoluteDays;
        public int AbsoluteDays { get { return _AbsoluteDays; } set { if (_AbsoluteDays != value) { _AbsoluteDays = value; ChangedAttributes.Add("AbsoluteDays"); } } }

        private int _AbsoluteLics;
        public int AbsoluteLics { get { return _AbsoluteLics; } set { if (_AbsoluteLics != value) { _AbsoluteLics = value; ChangedAttributes.Add("AbsoluteLics"); } } }

        /// <summary>
        /// ValidUntilDay is held as text and never parsed into a date by this class.
        /// </summary>
        private string _ValidUntilDay;
        public string ValidUntilDay { get { return _ValidUntilDay; } set { if (_ValidUntilDay != value) { _ValidUntilDay = value; ChangedAttributes.Add("ValidUntilDay"); } } }

        /// <summary>
        /// Demoversion is a bool, while WebActivation, ForceOnlineCheck, IsSerial and LocalReuse
        /// below are ints, so they can hold values other than 0 and 1.
        /// </summary>
        private bool _Demoversion;
        public bool Demoversion { get { return _Demoversion; } set { if (_Demoversion != value) { _Demoversion = value; ChangedAttributes.Add("Demoversion"); } } }

        private int _WebActivation;
        public int WebActivation { get { return _WebActivation; } set { if (_WebActivation != value) { _WebActivation = value; ChangedAttributes.Add("WebActivation"); } } }

        private int _ForceOnlineCheck;
        public int ForceOnlineCheck { get { return _ForceOnlineCheck; } set { if (_ForceOnlineCheck != value) { _ForceOnlineCheck = value; ChangedAttributes.Add("ForceOnlineCheck"); } } }

        private int _IsSerial;
        public int IsSerial { get { return _IsSerial; } set { if (_IsSerial != value) { _IsSerial = value; ChangedAttributes.Add("IsSerial"); } } }

        private int _LocalReuse;
        public int LocalReuse { get { return _LocalReuse; } set { if (_LocalReuse != value) { _LocalReuse = value; ChangedAttributes.Add("LocalReuse"); } } }

        /// <summary>
        /// LoadAsDefault and AllowDeactivate start false, so assigning false on a fresh instance
        /// records nothing.
        /// </summary>
        private bool _LoadAsDefault;
        public bool LoadAsDefault { get { return _LoadAsDefault; } set { if (_LoadAsDefault != value) { _LoadAsDefault = value; ChangedAttributes.Add("LoadAsDefault"); } } }

        private bool _AllowDeactivate;
        public bool AllowDeactivate { get { return _AllowDeactivate; } set { if (_AllowDeactivate != value) { _AllowDeactivate = value; ChangedAttributes.Add("AllowDeactivate"); } } }

        /// <summary>
        /// ActivationStateAfterCPon, EasyGoWorkflow and SubGraceDays are independent ints with no
        /// range or cross-field check.
        /// </summary>
        private int _ActivationStateAfterCPon;
        public int ActivationStateAfterCPon { get { return _ActivationStateAfterCPon; } set { if (_ActivationStateAfterCPon != value) { _ActivationStateAfterCPon = value; ChangedAttributes.Add("ActivationStateAfterCPon"); } } }

        private int _EasyGoWorkflow;
        public int EasyGoWorkflow { get { return _EasyGoWorkflow; } set { if (_EasyGoWorkflow != value) { _EasyGoWorkflow = value; ChangedAttributes.Add("EasyGoWorkflow"); } } }

        private int _SubGraceDays;
        public int SubGraceDays { get { return _SubGraceDays; } set { if (_SubGraceDays != value) { _SubGraceDays = value; ChangedAttributes.Add("SubGraceDays"); } } }

        private int _ModuleVerification;
        public int ModuleVerification { get { return _ModuleVerification; } set { if (_ModuleVerification != value) { _ModuleVerification = value; ChangedAttributes.Add("ModuleVerification"); } } }

        /// <summary>
        /// EndModuleVerification is text, like PLicence.EndVerification; no date mapping applies.
        /// </summary>
        private string _EndModuleVerification;
        public string EndModuleVerification { get { return _EndModuleVerification; } set { if (_EndModuleVerification != value) { _EndModuleVerification = value; ChangedAttributes.Add("EndModuleVerification"); } } }

        private string _TagValueModule;
        public string TagValueModule { get { return _TagValueModule; } set { if (_TagValueModule != value) { _TagValueModule = value; ChangedAttributes.Add("TagValueModule"); } } }

        /// <summary>
        /// The two copy protection keys are separate strings, stored and compared by content;
        /// nothing here checks that they differ or have a given format.
        /// </summary>
        private string _CopyProtectionSwitchOnKey;
        public string CopyProtectionSwitchOnKey { get { return _CopyProtectionSwitchOnKey; } set { if (_CopyProtectionSwitchOnKey != value) { _CopyProtectionSwitchOnKey = value; ChangedAttributes.Add("CopyProtectionSwitchOnKey"); } } }

        private string _CopyProtectionSwitchOffKey;
        public string CopyProtectionSwitchOffKey { get { return _CopyProtectionSwitchOffKey; } set { if (_CopyProtectionSwitchOffKey != value) { _CopyProtectionSwitchOffKey = value; ChangedAttributes.Add("CopyProtectionSwitchOffKey"); } } }
    }
}
