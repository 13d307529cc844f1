/*
 * Holds one company's settings record: name, logo, hosting package and validity window, terms
 * acceptance, timezone, password expiry, two-factor flag and audit names. Every property setter
 * compares the new value with the stored one and, only when they differ, stores it and adds the
 * property's name to the inherited ChangedAttributes collection. The constructor sets the
 * inherited _tablename, so a fresh instance already knows its table before any property is
 * assigned.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

using log4net;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// Persistence state (ChangedAttributes, _tablename) lives in the Entity base class; this class
    /// only fills it.
    /// </summary>
    public class CompanyInformation : Entity
    {
        #region private class properties
        private int _idCompanyInformation;
        private string _CompanyName;
        private string _Logo;
        private int _HostingPackage;
        private bool _GTCAccepted;
        private string _GTCAcceptedBy;
        private string _HostingID;
        /// <summary>
        /// The two hosting dates are stored as nullable so that an unset date can be kept as null
        /// internally while the public properties stay non-nullable.
        /// </summary>
        private DateTime? _HostingValidFrom;
        private DateTime? _HostingValidTo;
        private string _Timezone;
        private int _PasswordExpiryPeriod;
        private bool _TwoFactorAuth;
        private string _CreatedBy;
        private string _ModifiedBy;
        private string _CPLicResult;
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region public properties
        /// <summary>
        /// Key marks this as the record's identifier, and Editable(false) flags it as not
        /// user-editable, but the setter itself still accepts and tracks any new value.
        /// </summary>
        [Key]
        [Editable(false)]
        public int idCompanyInformation
        {
            get { return _idCompanyInformation; }
            set
            {
                // Assigning the value it already holds records nothing, so reloading identical
                // data leaves the change list untouched.
                if (_idCompanyInformation != value)
                {
                    _idCompanyInformation = value;
                    ChangedAttributes.Add("idCompanyInformation");
                }
            }
        }
        /// <summary>
        /// StringLength only declares a maximum of 250; the setter stores longer strings without
        /// checking.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(250)]
        public string CompanyName
        {
            get { return _CompanyName; }
            set
            {
                // String != compares contents, so null and an empty string count as different and
                // switching between them records a change.
                if (_CompanyName != value)
                {
                    _CompanyName = value;
                    ChangedAttributes.Add("CompanyName");
                }
            }
        }
        [DataType(DataType.Text)]
        [StringLength(250)]
        public string Logo
        {
            get { return _Logo; }
            set
            {
                if (_Logo != value)
                {
                    _Logo = value;
                    ChangedAttributes.Add("Logo");
                }
            }
        }
        /// <summary>
        /// Plain int with no range check, so zero or negative packages are stored and tracked like
        /// any other value.
        /// </summary>
        public int HostingPackage
        {
            get { return _HostingPackage; }
            set
            {
                if (_HostingPackage != value)
                {
                    _HostingPackage = value;
                    ChangedAttributes.Add("HostingPackage");
                }
            }
        }
        public bool GTCAccepted
        {
            get { return _GTCAccepted; }
            set
            {
                if (_GTCAccepted != value)
                {
                    _GTCAccepted = value;
                    ChangedAttributes.Add("GTCAccepted");
                }
            }
        }
        [DataType(DataType.Text)]
        [StringLength(40)]
        public string GTCAcceptedBy
        {
            get { return _GTCAcceptedBy; }
            set
            {
                if (_GTCAcceptedBy != value)
                {
                    _GTCAcceptedBy = value;
                    ChangedAttributes.Add("GTCAcceptedBy");
                }
            }
        }
        [DataType(DataType.Text)]
        [StringLength(20)]
        public string HostingID
        {
            get { return _HostingID; }
            set
            {
                if (_HostingID != value)
                {
                    _HostingID = value;
                    ChangedAttributes.Add("HostingID");
                }
            }
        }
        [DataType(DataType.DateTime)]
        public DateTime HostingValidFrom
        {
            // A null stored date reads back as DateTime.MinValue, so callers never see null.
            get { return _HostingValidFrom ?? DateTime.MinValue; }
            set
            {
                // The comparison uses the same MinValue substitution as the getter, so assigning
                // MinValue to an unset date is treated as no change.
                if ((_HostingValidFrom ?? DateTime.MinValue) != value)
                {
                    // MinValue is written back as null; any other value is kept, so stored null
                    // and MinValue always mean the same unset date.
                    _HostingValidFrom = (value == DateTime.MinValue) ? (DateTime?)null : value;
                    ChangedAttributes.Add("HostingValidFrom");
                }
            }
        }
        /// <summary>
        /// Same null-to-MinValue mapping as HostingValidFrom; nothing here checks that this date
        /// falls after the start date.
        /// </summary>
        [DataType(DataType.DateTime)]
        public DateTime HostingValidTo
        {
            get { return _HostingValidTo ?? DateTime.MinValue; }
            set
            {
                if ((_HostingValidTo ?? DateTime.MinValue) != value)
                {
                    _HostingValidTo = (value == DateTime.MinValue) ? (DateTime?)null : value;
                    ChangedAttributes.Add("HostingValidTo");
                }
            }
        }
        [DataType(DataType.Text)]
        [StringLength(250)]
        public string Timezone
        {
            get { return _Timezone; }
            set
            {
                if (_Timezone != value)
                {
                    _Timezone = value;
                    ChangedAttributes.Add("Timezone");
                }
            }
        }
        /// <summary>
        /// No unit or range is enforced here; zero is stored as an ordinary value.
        /// </summary>
        public int PasswordExpiryPeriod
        {
            get { return _PasswordExpiryPeriod; }
            set
            {
                if (_PasswordExpiryPeriod != value)
                {
                    _PasswordExpiryPeriod = value;
                    ChangedAttributes.Add("PasswordExpiryPeriod");
                }
            }
        }
        public bool TwoFactorAuth
        {
            get { return _TwoFactorAuth; }
            set
            {
                if (_TwoFactorAuth != value)
                {
                    _TwoFactorAuth = value;
                    ChangedAttributes.Add("TwoFactorAuth");
                }
            }
        }
        /// <summary>
        /// Unlike the other text properties, this one declares no StringLength limit.
        /// </summary>
        [DataType(DataType.Text)]
        public string CPLicResult
        {
            get { return _CPLicResult; }
            set
            {
                if (_CPLicResult != value)
                {
                    _CPLicResult = value;
                    ChangedAttributes.Add("CPLicResult");
                }
            }
        }
        [DataType(DataType.Text)]
        [StringLength(40)]
        public string CreatedBy
        {
            get { return _CreatedBy; }
            set
            {
                if (_CreatedBy != value)
                {
                    _CreatedBy = value;
                    ChangedAttributes.Add("CreatedBy");
                }
            }
        }
        [DataType(DataType.Text)]
        [StringLength(40)]
        public string ModifiedBy
        {
            get { return _ModifiedBy; }
            set
            {
                if (_ModifiedBy != value)
                {
                    _ModifiedBy = value;
                    ChangedAttributes.Add("ModifiedBy");
                }
            }
        }
        #endregion
        #region constructor

        /// <summary>
        /// Each property setter relies on ChangedAttributes being ready when it runs, which the
        /// base class must provide before this body executes.
        /// </summary>
        public CompanyInformation()
        {
            // Fixes the table name for every instance; the name is not taken from the class name.
            _tablename = "tblCompanyInformation";
        }
        #endregion
    }
}
