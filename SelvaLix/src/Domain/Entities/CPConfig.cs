/*
 * Holds the customer portal settings row of tblCPConfig; each setter stores a new value and adds
 * the property name to ChangedAttributes only when it differs from the current one.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// The customer portal settings (one row).
    /// </summary>
    public class CPConfig : Entity
    {
        public CPConfig()
        {
            _tablename = "tblCPConfig";
        }

        private int _idCPConfig;
        [Key]
        [Editable(false)]
        public int idCPConfig { get { return _idCPConfig; } set { if (_idCPConfig != value) { _idCPConfig = value; ChangedAttributes.Add("idCPConfig"); } } }

        private bool _EnableCP;
        /// <summary>
        /// EnableCP and the two Allow flags are separate bools that start false; nothing here makes
        /// the Allow flags depend on EnableCP.
        /// </summary>
        public bool EnableCP { get { return _EnableCP; } set { if (_EnableCP != value) { _EnableCP = value; ChangedAttributes.Add("EnableCP"); } } }

        private bool _AllowAddKeysInCP;
        public bool AllowAddKeysInCP { get { return _AllowAddKeysInCP; } set { if (_AllowAddKeysInCP != value) { _AllowAddKeysInCP = value; ChangedAttributes.Add("AllowAddKeysInCP"); } } }

        private bool _AllowLinkEMailFeature;
        public bool AllowLinkEMailFeature { get { return _AllowLinkEMailFeature; } set { if (_AllowLinkEMailFeature != value) { _AllowLinkEMailFeature = value; ChangedAttributes.Add("AllowLinkEMailFeature"); } } }

        private string _ContactUs;
        /// <summary>
        /// ContactUs, OpenTicket and OnlineHelp are plain strings with no format check; "" and null
        /// differ, so clearing one to an empty string records a change.
        /// </summary>
        public string ContactUs { get { return _ContactUs; } set { if (_ContactUs != value) { _ContactUs = value; ChangedAttributes.Add("ContactUs"); } } }

        private string _OpenTicket;
        public string OpenTicket { get { return _OpenTicket; } set { if (_OpenTicket != value) { _OpenTicket = value; ChangedAttributes.Add("OpenTicket"); } } }

        private string _OnlineHelp;
        public string OnlineHelp { get { return _OnlineHelp; } set { if (_OnlineHelp != value) { _OnlineHelp = value; ChangedAttributes.Add("OnlineHelp"); } } }

        private string _CustomerPortalLogoEmail;
        public string CustomerPortalLogoEmail { get { return _CustomerPortalLogoEmail; } set { if (_CustomerPortalLogoEmail != value) { _CustomerPortalLogoEmail = value; ChangedAttributes.Add("CustomerPortalLogoEmail"); } } }

        private int _LogoSizeInPixel;
        /// <summary>
        /// LogoSizeInPixel and PasswordExpiryPeriod have no range checks, so 0 (the default) and
        /// negative numbers are stored as given.
        /// </summary>
        public int LogoSizeInPixel { get { return _LogoSizeInPixel; } set { if (_LogoSizeInPixel != value) { _LogoSizeInPixel = value; ChangedAttributes.Add("LogoSizeInPixel"); } } }

        private int _PasswordExpiryPeriod;
        public int PasswordExpiryPeriod { get { return _PasswordExpiryPeriod; } set { if (_PasswordExpiryPeriod != value) { _PasswordExpiryPeriod = value; ChangedAttributes.Add("PasswordExpiryPeriod"); } } }

        private DateTime? _LastChangesOfLangFiles;
        /// <summary>
        /// Unlike the DateTime properties of ASRequest, this one exposes DateTime? directly, so
        /// null can be read and assigned; the lifted != records a switch between null and a date,
        /// and between two different dates.
        /// </summary>
        public DateTime? LastChangesOfLangFiles { get { return _LastChangesOfLangFiles; } set { if (_LastChangesOfLangFiles != value) { _LastChangesOfLangFiles = value; ChangedAttributes.Add("LastChangesOfLangFiles"); } } }
    }
}
