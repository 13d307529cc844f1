using System;
using System.Reflection;

using log4net;

namespace SelvaLix.service
{
    /// <summary>
    /// Die Klasse soll als Rückgabe für die Commands
    /// </summary>

    public class LPResult
    {
        /// <summary>
        /// Returncode
        /// </summary>
        private int iReturncode = 0;

        /// <summary>
        /// All string fields start empty, so readers get "" and not null until a setter stores
        /// null, which no setter checks.
        /// </summary>
        private string sErrormessage = "";

        /// <summary>
        /// Liste von verschiedenen Keys
        /// </summary>
        private String sKeys = "";

        /// <summary>
        /// Ticket für Session / symetrische Verschlüsslung
        /// </summary>
        private String sTicket = "";

        /// <summary>
        /// Starts at 2 rather than 0, so a result whose state was never assigned still reports 2 to
        /// callers.
        /// </summary>
        private int iNewWebActivationState = 2;

        /// <summary>
        /// Starts at -1 so that an acknowledgement that was never set can be told apart from any
        /// value that was assigned.
        /// </summary>
        private int iAck = -1;

        /// <summary>
        /// Standartkonstruktor
        /// </summary>
        public LPResult()
        {
        }

        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Ticket für Session / symetrische Verschlüsslung
        /// </summary>
        public String Ticket
        {
            get { return sTicket; }
            set { sTicket = value; }
        }
        public int Ack
        {
            get => iAck;
            set => iAck = value;
        }

        /// <summary>
        /// Liste von verschiedenen Keys
        /// </summary>
        public String Keys
        {
            get { return sKeys; }
            set { sKeys = value; }
        }

        public String Errormessage
        {
            get { return sErrormessage; }
            set { sErrormessage = value; }
        }

        /// <summary>
        /// Returncode
        /// </summary>
        public int Returncode
        {
            get { return iReturncode; }
            set { iReturncode = value; }
        }

        public int NewWebActivationState
        {
            get { return iNewWebActivationState; }
            set { iNewWebActivationState = value; }
        }
    }

    /// <summary>
    /// Die Klasse soll als Rückgabe für die Commands von Secure Level 2  und für ASInit verwendet werden
    /// </summary>
    public class LPAdvResult : LPResult
    {
        private string sNextValidation = "";
        private string sEndValidation = "";
        private string sLicData = "";
        private string sAdditional = "";

        /// <summary>
        /// Standartkonstruktor
        /// </summary>
        public LPAdvResult() : base()
        {
        }

        /// <summary>
        /// details
        /// </summary>
        public string NextValidation
        {
            get { return sNextValidation; }
            set { sNextValidation = value; }
        }

        public string EndValidation
        {
            get { return sEndValidation; }
            set { sEndValidation = value; }
        }

        /// <summary>
        /// Infos %licclasse%#%productcode%#%registernames of licensefeatures seperatet by _ %#% productstate for the different systems%#% datareference /id of the product%#%product name
        /// </summary>
        public string licData
        {
            get { return sLicData; }
            set { sLicData = value; }
        }

        /// <summary>
        /// can handle the performancesate  for secure level 3
        /// </summary>
        public string Additional
        {
            get { return sAdditional; }
            set { sAdditional = value; }
        }

        /// <summary>
        /// Returns this same instance, not a copy, so later changes through either reference affect
        /// one object.
        /// </summary>
        public LPResult ToLPResult()
        {
            return this;
        }
    }

    /// <summary>
    /// Die Klasse soll als Rückgabe für den Command  Licence Init für SelvaLix verwendet werden
    /// </summary>
    public class LPAdvResultInitLic : LPAdvResult
    {
        /// <summary>
        /// Has no initializer, so this stays null until assigned, unlike the inherited strings,
        /// which start empty.
        /// </summary>
        private string sLicfileAsXMLstring;

        public string LicfileAsXMLstring
        {
            get { return sLicfileAsXMLstring; }
            set { sLicfileAsXMLstring = value; }
        }

        /// <summary>
        /// Same instance as this one, still an LPAdvResultInitLic at runtime, so the licence XML
        /// travels along.
        /// </summary>
        public LPAdvResult ToLPAdvResult()
        {
            return this;
        }
    }
}
