/*
 * Carries the settings row of tblProject as properties that each wrap a private backing field.
 * Every setter runs the same check: when the incoming value differs from the field, it overwrites
 * the field and calls ChangedAttributes.Add with the property's own name. ChangedAttributes
 * therefore names each property that took a new value since the object was built, and assigning an
 * equal value leaves it alone. The constructor sets _tablename before any property can be set, so
 * the table name is in place however the object is filled.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// The stored settings of one project.
    /// </summary>
    public class ASProject : Entity
    {
        public ASProject()
        {
            _tablename = "tblProject";
        }

        private int _idProject;
        /// <summary>
        /// [Key] and [Editable(false)] are the DataAnnotations markers for the primary key and a
        /// read-only member, yet the setter still tracks changes, so assigning an id while filling
        /// the object adds "idProject" unless the id equals the current 0.
        /// </summary>
        [Key]
        [Editable(false)]
        public int idProject { get { return _idProject; } set { if (_idProject != value) { _idProject = value; ChangedAttributes.Add("idProject"); } } }

        private string _Projectname;
        /// <summary>
        /// String != compares by value, so assigning an equal string from another instance records
        /// nothing; null and an empty string differ, so setting "" on a fresh object records
        /// "Projectname".
        /// </summary>
        public string Projectname { get { return _Projectname; } set { if (_Projectname != value) { _Projectname = value; ChangedAttributes.Add("Projectname"); } } }

        private string _Projectdesc;
        public string Projectdesc { get { return _Projectdesc; } set { if (_Projectdesc != value) { _Projectdesc = value; ChangedAttributes.Add("Projectdesc"); } } }

        private bool _Active;
        /// <summary>
        /// Bools start false, so setting Active = false on a fresh object records nothing, while
        /// true followed by false calls Add twice, and no code here ever removes a name.
        /// </summary>
        public bool Active { get { return _Active; } set { if (_Active != value) { _Active = value; ChangedAttributes.Add("Active"); } } }

        private bool _CheckActivationKeys;
        public bool CheckActivationKeys { get { return _CheckActivationKeys; } set { if (_CheckActivationKeys != value) { _CheckActivationKeys = value; ChangedAttributes.Add("CheckActivationKeys"); } } }

        private int _NoOfAllowedKeyOccur;
        /// <summary>
        /// A fresh object holds 0 here, so assigning 0 before any other value leaves
        /// NoOfAllowedKeyOccur out of ChangedAttributes.
        /// </summary>
        public int NoOfAllowedKeyOccur { get { return _NoOfAllowedKeyOccur; } set { if (_NoOfAllowedKeyOccur != value) { _NoOfAllowedKeyOccur = value; ChangedAttributes.Add("NoOfAllowedKeyOccur"); } } }

        private bool _CheckEntries;
        public bool CheckEntries { get { return _CheckEntries; } set { if (_CheckEntries != value) { _CheckEntries = value; ChangedAttributes.Add("CheckEntries"); } } }

        private bool _CheckInits;
        /// <summary>
        /// Each flag is tracked on its own: setting several of them in a row makes one Add call for
        /// each flag whose value actually changed.
        /// </summary>
        public bool CheckInits { get { return _CheckInits; } set { if (_CheckInits != value) { _CheckInits = value; ChangedAttributes.Add("CheckInits"); } } }

        private bool _EntryRequired;
        public bool EntryRequired { get { return _EntryRequired; } set { if (_EntryRequired != value) { _EntryRequired = value; ChangedAttributes.Add("EntryRequired"); } } }

        private bool _InitSystemIDRequired;
        public bool InitSystemIDRequired { get { return _InitSystemIDRequired; } set { if (_InitSystemIDRequired != value) { _InitSystemIDRequired = value; ChangedAttributes.Add("InitSystemIDRequired"); } } }

        private bool _ActivationKeyRequired;
        /// <summary>
        /// Change detection compares with the current field, not with the value first loaded, so
        /// flipping ActivationKeyRequired and flipping it back still leaves its name recorded.
        /// </summary>
        public bool ActivationKeyRequired { get { return _ActivationKeyRequired; } set { if (_ActivationKeyRequired != value) { _ActivationKeyRequired = value; ChangedAttributes.Add("ActivationKeyRequired"); } } }

        private bool _AllowReactivation;
        public bool AllowReactivation { get { return _AllowReactivation; } set { if (_AllowReactivation != value) { _AllowReactivation = value; ChangedAttributes.Add("AllowReactivation"); } } }

        private bool _IgnoreLocalInstCodes;
        public bool IgnoreLocalInstCodes { get { return _IgnoreLocalInstCodes; } set { if (_IgnoreLocalInstCodes != value) { _IgnoreLocalInstCodes = value; ChangedAttributes.Add("IgnoreLocalInstCodes"); } } }

        private int _MinIdenticalInstcodes;
        /// <summary>
        /// No range is enforced on this or any other int setting; negative numbers and int.MaxValue
        /// are stored and recorded like any other value.
        /// </summary>
        public int MinIdenticalInstcodes { get { return _MinIdenticalInstcodes; } set { if (_MinIdenticalInstcodes != value) { _MinIdenticalInstcodes = value; ChangedAttributes.Add("MinIdenticalInstcodes"); } } }

        private int _NoOfAllowedEntryOccur;
        public int NoOfAllowedEntryOccur { get { return _NoOfAllowedEntryOccur; } set { if (_NoOfAllowedEntryOccur != value) { _NoOfAllowedEntryOccur = value; ChangedAttributes.Add("NoOfAllowedEntryOccur"); } } }

        private int _NoOfAllowedInitOccur;
        public int NoOfAllowedInitOccur { get { return _NoOfAllowedInitOccur; } set { if (_NoOfAllowedInitOccur != value) { _NoOfAllowedInitOccur = value; ChangedAttributes.Add("NoOfAllowedInitOccur"); } } }

        private int _CheckLicenceDays;
        /// <summary>
        /// The setter runs no conversion and keeps the raw int as given; for example, assigning 30
        /// and then 30 again records "CheckLicenceDays" only once.
        /// </summary>
        public int CheckLicenceDays { get { return _CheckLicenceDays; } set { if (_CheckLicenceDays != value) { _CheckLicenceDays = value; ChangedAttributes.Add("CheckLicenceDays"); } } }

        private string _ModsThatAreSerials;
        /// <summary>
        /// Kept as one opaque string; this class neither splits nor checks it.
        /// </summary>
        public string ModsThatAreSerials { get { return _ModsThatAreSerials; } set { if (_ModsThatAreSerials != value) { _ModsThatAreSerials = value; ChangedAttributes.Add("ModsThatAreSerials"); } } }

        private bool _StoreKey;
        public bool StoreKey { get { return _StoreKey; } set { if (_StoreKey != value) { _StoreKey = value; ChangedAttributes.Add("StoreKey"); } } }

        private int _NumberOfKeysToDisplay;
        public int NumberOfKeysToDisplay { get { return _NumberOfKeysToDisplay; } set { if (_NumberOfKeysToDisplay != value) { _NumberOfKeysToDisplay = value; ChangedAttributes.Add("NumberOfKeysToDisplay"); } } }

        private int _TicketValidMinutes;
        public int TicketValidMinutes { get { return _TicketValidMinutes; } set { if (_TicketValidMinutes != value) { _TicketValidMinutes = value; ChangedAttributes.Add("TicketValidMinutes"); } } }

        private bool _NewWebActivationForModule;
        public bool NewWebActivationForModule { get { return _NewWebActivationForModule; } set { if (_NewWebActivationForModule != value) { _NewWebActivationForModule = value; ChangedAttributes.Add("NewWebActivationForModule"); } } }

        private bool _MultipleLVS;
        public bool MultipleLVS { get { return _MultipleLVS; } set { if (_MultipleLVS != value) { _MultipleLVS = value; ChangedAttributes.Add("MultipleLVS"); } } }

        private string _LvsDefaultName;
        /// <summary>
        /// Letter case counts: "Abc" replacing "abc" is a change and is recorded, because string !=
        /// compares ordinally.
        /// </summary>
        public string LvsDefaultName { get { return _LvsDefaultName; } set { if (_LvsDefaultName != value) { _LvsDefaultName = value; ChangedAttributes.Add("LvsDefaultName"); } } }

        private bool _LvsOverwriteServerChanges;
        public bool LvsOverwriteServerChanges { get { return _LvsOverwriteServerChanges; } set { if (_LvsOverwriteServerChanges != value) { _LvsOverwriteServerChanges = value; ChangedAttributes.Add("LvsOverwriteServerChanges"); } } }

        private bool _AcceptCallWithoutValidTicket;
        public bool AcceptCallWithoutValidTicket { get { return _AcceptCallWithoutValidTicket; } set { if (_AcceptCallWithoutValidTicket != value) { _AcceptCallWithoutValidTicket = value; ChangedAttributes.Add("AcceptCallWithoutValidTicket"); } } }

        private string _ALGCallAllowedFrom;
        /// <summary>
        /// Held as free text; the property does not split it into entries or check its content.
        /// </summary>
        public string ALGCallAllowedFrom { get { return _ALGCallAllowedFrom; } set { if (_ALGCallAllowedFrom != value) { _ALGCallAllowedFrom = value; ChangedAttributes.Add("ALGCallAllowedFrom"); } } }

        private string _ProjectPassword;
        public string ProjectPassword { get { return _ProjectPassword; } set { if (_ProjectPassword != value) { _ProjectPassword = value; ChangedAttributes.Add("ProjectPassword"); } } }

        private int _CustomerInfoMapping;
        public int CustomerInfoMapping { get { return _CustomerInfoMapping; } set { if (_CustomerInfoMapping != value) { _CustomerInfoMapping = value; ChangedAttributes.Add("CustomerInfoMapping"); } } }

        private int _NoOfErrsToActivateAbuse;
        public int NoOfErrsToActivateAbuse { get { return _NoOfErrsToActivateAbuse; } set { if (_NoOfErrsToActivateAbuse != value) { _NoOfErrsToActivateAbuse = value; ChangedAttributes.Add("NoOfErrsToActivateAbuse"); } } }

        private int _SerialType;
        public int SerialType { get { return _SerialType; } set { if (_SerialType != value) { _SerialType = value; ChangedAttributes.Add("SerialType"); } } }

        private int _SerialLength;
        /// <summary>
        /// Nothing in this class ties SerialLength to SerialDelimEvery or SerialDelimChar; each is
        /// set and tracked independently, in any order.
        /// </summary>
        public int SerialLength { get { return _SerialLength; } set { if (_SerialLength != value) { _SerialLength = value; ChangedAttributes.Add("SerialLength"); } } }

        private string _SerialDelimChar;
        /// <summary>
        /// The type is string rather than char, so it can hold null, an empty string or several
        /// characters, and this class accepts any of them.
        /// </summary>
        public string SerialDelimChar { get { return _SerialDelimChar; } set { if (_SerialDelimChar != value) { _SerialDelimChar = value; ChangedAttributes.Add("SerialDelimChar"); } } }

        private int _SerialDelimEvery;
        public int SerialDelimEvery { get { return _SerialDelimEvery; } set { if (_SerialDelimEvery != value) { _SerialDelimEvery = value; ChangedAttributes.Add("SerialDelimEvery"); } } }

        private string _DefaultLicenceInfo;
        public string DefaultLicenceInfo { get { return _DefaultLicenceInfo; } set { if (_DefaultLicenceInfo != value) { _DefaultLicenceInfo = value; ChangedAttributes.Add("DefaultLicenceInfo"); } } }

        private int _ExpiresAfterDay;
        /// <summary>
        /// 0 is both the default and a value a caller may assign; on a fresh object the two look
        /// the same, because assigning 0 records nothing.
        /// </summary>
        public int ExpiresAfterDay { get { return _ExpiresAfterDay; } set { if (_ExpiresAfterDay != value) { _ExpiresAfterDay = value; ChangedAttributes.Add("ExpiresAfterDay"); } } }

        private string _DefaultMaxVersion;
        /// <summary>
        /// A string, not a numeric type, so values are compared as text: "1.10" and "1.1" count as
        /// different, and a switch between them is recorded.
        /// </summary>
        public string DefaultMaxVersion { get { return _DefaultMaxVersion; } set { if (_DefaultMaxVersion != value) { _DefaultMaxVersion = value; ChangedAttributes.Add("DefaultMaxVersion"); } } }

        private bool _WindowsProject;
        /// <summary>
        /// WindowsProject and MACProject are independent flags; nothing here stops both, or
        /// neither, from being true.
        /// </summary>
        public bool WindowsProject { get { return _WindowsProject; } set { if (_WindowsProject != value) { _WindowsProject = value; ChangedAttributes.Add("WindowsProject"); } } }

        private bool _MACProject;
        public bool MACProject { get { return _MACProject; } set { if (_MACProject != value) { _MACProject = value; ChangedAttributes.Add("MACProject"); } } }

        private bool _SimpleDeactivateMatching;
        public bool SimpleDeactivateMatching { get { return _SimpleDeactivateMatching; } set { if (_SimpleDeactivateMatching != value) { _SimpleDeactivateMatching = value; ChangedAttributes.Add("SimpleDeactivateMatching"); } } }

        private bool _UseHostnameMatching;
        public bool UseHostnameMatching { get { return _UseHostnameMatching; } set { if (_UseHostnameMatching != value) { _UseHostnameMatching = value; ChangedAttributes.Add("UseHostnameMatching"); } } }

        private string _InstCodeTypes;
        /// <summary>
        /// InstCodeTypes and CheckInstCodeTypes are separate strings with separate tracking, so
        /// changing one never marks the other.
        /// </summary>
        public string InstCodeTypes { get { return _InstCodeTypes; } set { if (_InstCodeTypes != value) { _InstCodeTypes = value; ChangedAttributes.Add("InstCodeTypes"); } } }

        private string _CheckInstCodeTypes;
        public string CheckInstCodeTypes { get { return _CheckInstCodeTypes; } set { if (_CheckInstCodeTypes != value) { _CheckInstCodeTypes = value; ChangedAttributes.Add("CheckInstCodeTypes"); } } }

        private bool _VisibleInCP;
        /// <summary>
        /// These three flags each record their own name; setting all three to their current values
        /// leaves ChangedAttributes untouched.
        /// </summary>
        public bool VisibleInCP { get { return _VisibleInCP; } set { if (_VisibleInCP != value) { _VisibleInCP = value; ChangedAttributes.Add("VisibleInCP"); } } }

        private bool _ActivateLicenceInCP;
        public bool ActivateLicenceInCP { get { return _ActivateLicenceInCP; } set { if (_ActivateLicenceInCP != value) { _ActivateLicenceInCP = value; ChangedAttributes.Add("ActivateLicenceInCP"); } } }

        private bool _DeactivateLicenceInCP;
        public bool DeactivateLicenceInCP { get { return _DeactivateLicenceInCP; } set { if (_DeactivateLicenceInCP != value) { _DeactivateLicenceInCP = value; ChangedAttributes.Add("DeactivateLicenceInCP"); } } }

        private int _ProductNameType;
        public int ProductNameType { get { return _ProductNameType; } set { if (_ProductNameType != value) { _ProductNameType = value; ChangedAttributes.Add("ProductNameType"); } } }

        private string _UnlockKeyHelpLink;
        /// <summary>
        /// As with every string here, assigning null over a stored value counts as a change and is
        /// recorded.
        /// </summary>
        public string UnlockKeyHelpLink { get { return _UnlockKeyHelpLink; } set { if (_UnlockKeyHelpLink != value) { _UnlockKeyHelpLink = value; ChangedAttributes.Add("UnlockKeyHelpLink"); } } }
    }
}
