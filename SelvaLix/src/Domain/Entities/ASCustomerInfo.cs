/*
 * Maps one tblCustomerInfo row of customer address and contact data onto a change-tracking entity.
 * Every column setter compares the new value with its backing field and, only on a difference,
 * stores it and adds the property's name to the inherited ChangedAttributes. Strings compare by
 * value, so assigning the same text again records nothing, while null and an empty string count as
 * different.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// Customer address data sent with or entered for activations.
    /// </summary>
    public class ASCustomerInfo : Entity
    {
        public ASCustomerInfo()
        {
            // Placing the table name in the inherited _tablename here means even an instance built
            // with an object initializer has it before its first setter runs.
            _tablename = "tblCustomerInfo";
        }

        private int _idCustomerInfo;
        /// <summary>
        /// Annotated as a non-editable key, but the setter still records a change like any other
        /// column; a new instance holds 0 until assigned.
        /// </summary>
        [Key]
        [Editable(false)]
        public int idCustomerInfo { get { return _idCustomerInfo; } set { if (_idCustomerInfo != value) { _idCustomerInfo = value; ChangedAttributes.Add("idCustomerInfo"); } } }

        /// <summary>
        /// An int with no range check; a new instance holds 0, and assigning 0 there records
        /// nothing.
        /// </summary>
        private int _AddressType;
        public int AddressType { get { return _AddressType; } set { if (_AddressType != value) { _AddressType = value; ChangedAttributes.Add("AddressType"); } } }

        private string _Projectname;
        public string Projectname { get { return _Projectname; } set { if (_Projectname != value) { _Projectname = value; ChangedAttributes.Add("Projectname"); } } }

        /// <summary>
        /// Spelled EntryKey, and that exact spelling is the name the setter adds to
        /// ChangedAttributes.
        /// </summary>
        private string _EntryKey;
        public string EntryKey { get { return _EntryKey; } set { if (_EntryKey != value) { _EntryKey = value; ChangedAttributes.Add("EntryKey"); } } }

        private string _CustomerNumber;
        public string CustomerNumber { get { return _CustomerNumber; } set { if (_CustomerNumber != value) { _CustomerNumber = value; ChangedAttributes.Add("CustomerNumber"); } } }

        private string _CompanyName;
        public string CompanyName { get { return _CompanyName; } set { if (_CompanyName != value) { _CompanyName = value; ChangedAttributes.Add("CompanyName"); } } }

        /// <summary>
        /// Salutation, AcademicTitle and the name fields accept any string or null; this class
        /// requires none of them.
        /// </summary>
        private string _Salutation;
        public string Salutation { get { return _Salutation; } set { if (_Salutation != value) { _Salutation = value; ChangedAttributes.Add("Salutation"); } } }

        private string _AcademicTitle;
        public string AcademicTitle { get { return _AcademicTitle; } set { if (_AcademicTitle != value) { _AcademicTitle = value; ChangedAttributes.Add("AcademicTitle"); } } }

        private string _FirstName;
        public string FirstName { get { return _FirstName; } set { if (_FirstName != value) { _FirstName = value; ChangedAttributes.Add("FirstName"); } } }

        private string _LastName;
        public string LastName { get { return _LastName; } set { if (_LastName != value) { _LastName = value; ChangedAttributes.Add("LastName"); } } }

        private string _JobTitle;
        public string JobTitle { get { return _JobTitle; } set { if (_JobTitle != value) { _JobTitle = value; ChangedAttributes.Add("JobTitle"); } } }

        /// <summary>
        /// Customer1 and Customer2, like StreetAddress1 and StreetAddress2, are separate columns,
        /// each tracked under its own name.
        /// </summary>
        private string _Customer1;
        public string Customer1 { get { return _Customer1; } set { if (_Customer1 != value) { _Customer1 = value; ChangedAttributes.Add("Customer1"); } } }

        private string _Customer2;
        public string Customer2 { get { return _Customer2; } set { if (_Customer2 != value) { _Customer2 = value; ChangedAttributes.Add("Customer2"); } } }

        private string _StreetAddress1;
        public string StreetAddress1 { get { return _StreetAddress1; } set { if (_StreetAddress1 != value) { _StreetAddress1 = value; ChangedAttributes.Add("StreetAddress1"); } } }

        private string _StreetAddress2;
        public string StreetAddress2 { get { return _StreetAddress2; } set { if (_StreetAddress2 != value) { _StreetAddress2 = value; ChangedAttributes.Add("StreetAddress2"); } } }

        /// <summary>
        /// ZIP and the phone columns are strings, so leading zeros, spaces and letters are kept
        /// exactly as assigned.
        /// </summary>
        private string _ZIP;
        public string ZIP { get { return _ZIP; } set { if (_ZIP != value) { _ZIP = value; ChangedAttributes.Add("ZIP"); } } }

        private string _City;
        public string City { get { return _City; } set { if (_City != value) { _City = value; ChangedAttributes.Add("City"); } } }

        private string _State;
        public string State { get { return _State; } set { if (_State != value) { _State = value; ChangedAttributes.Add("State"); } } }

        private string _Country;
        public string Country { get { return _Country; } set { if (_Country != value) { _Country = value; ChangedAttributes.Add("Country"); } } }

        private string _Phone1;
        public string Phone1 { get { return _Phone1; } set { if (_Phone1 != value) { _Phone1 = value; ChangedAttributes.Add("Phone1"); } } }

        private string _Phone2;
        public string Phone2 { get { return _Phone2; } set { if (_Phone2 != value) { _Phone2 = value; ChangedAttributes.Add("Phone2"); } } }

        /// <summary>
        /// Stored as given with no format check; changing only the letter case counts as a change
        /// because the string comparison is ordinal.
        /// </summary>
        private string _eMail;
        public string eMail { get { return _eMail; } set { if (_eMail != value) { _eMail = value; ChangedAttributes.Add("eMail"); } } }

        private string _WebAddress;
        public string WebAddress { get { return _WebAddress; } set { if (_WebAddress != value) { _WebAddress = value; ChangedAttributes.Add("WebAddress"); } } }

        /// <summary>
        /// A free string with no check against any list of languages.
        /// </summary>
        private string _Language;
        public string Language { get { return _Language; } set { if (_Language != value) { _Language = value; ChangedAttributes.Add("Language"); } } }

        /// <summary>
        /// The four newsletter flags start false, so on a new instance only setting one to true
        /// records its name.
        /// </summary>
        private bool _Newsletter1;
        public bool Newsletter1 { get { return _Newsletter1; } set { if (_Newsletter1 != value) { _Newsletter1 = value; ChangedAttributes.Add("Newsletter1"); } } }

        private bool _Newsletter2;
        public bool Newsletter2 { get { return _Newsletter2; } set { if (_Newsletter2 != value) { _Newsletter2 = value; ChangedAttributes.Add("Newsletter2"); } } }

        private bool _Newsletter3;
        public bool Newsletter3 { get { return _Newsletter3; } set { if (_Newsletter3 != value) { _Newsletter3 = value; ChangedAttributes.Add("Newsletter3"); } } }

        private bool _Newsletter4;
        public bool Newsletter4 { get { return _Newsletter4; } set { if (_Newsletter4 != value) { _Newsletter4 = value; ChangedAttributes.Add("Newsletter4"); } } }

        /// <summary>
        /// CreatedBy and ModifiedBy are plain tracked strings; nothing in this class fills them in
        /// automatically.
        /// </summary>
        private string _CreatedBy;
        public string CreatedBy { get { return _CreatedBy; } set { if (_CreatedBy != value) { _CreatedBy = value; ChangedAttributes.Add("CreatedBy"); } } }

        private string _ModifiedBy;
        public string ModifiedBy { get { return _ModifiedBy; } set { if (_ModifiedBy != value) { _ModifiedBy = value; ChangedAttributes.Add("ModifiedBy"); } } }
    }
}
