/*
 * Holds the licensing settings of one module and fills them from an XML element. readFromNodeList
 * copies child elements such as ModuleNumber, Value, Days or ForceOnlineCheck into the fields. It
 * either overwrites every field, or in update mode fills only those that are still empty or zero.
 * The constructor and field initializers set the same defaults that readFromNodeList writes when
 * an element is missing, so a fresh object matches one read from an empty element in full mode.
 * The ModuleType setter turns names and letters into numeric codes, and ModuleTypeChar turns those
 * codes back into letters.
 */
using System;
using System.Xml;
using log4net;
using System.Reflection;
using PelteLinMySQL.NET;

namespace SelvaLix.service
{
    public class clModule_VERALTET
    {
        /// <summary>
        /// Shared by all instances; used for the warning about bad Days text, the debug note about
        /// WebActivation and the error when reading fails.
        /// </summary>
        static private ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private int iDays;
        private int iWebActivation;
        private bool bDemoversion;
        private bool bFixedValue;
        private bool bAbsoluteLics;
        private bool bAbsoluteDays;
        private bool bForceOnlineCheck;
        private bool bIsProductId;
        private string sEndOfVerification = "";
        private string sModuleNumber;
        private string sValue;
        private string sValidUntilDay;
        private string sModuleName;
        /// <summary>
        /// Stores a numeric type code as text. The ModuleType setter maps names and letters to "1"
        /// to "7", but keeps any integer string exactly as given.
        /// </summary>
        private string sModuleType;
        private bool bIsSerial;
        private int iLicenceMoveType = 0;
        /// <summary>
        /// -2 is written when no CheckModuleDays element exists, which keeps it apart from the 0
        /// fallback passed to SWUtil.strToIntDef for that element's text.
        /// </summary>
        private int iCheckModuleDays = -2;
        /// <summary>
        /// The constructor does not reset this field, so this initializer alone supplies its
        /// default of 0.
        /// </summary>
        private int iActivationStateAfterCPon = 0;

        /// <summary>
        /// Sets every field to the value readFromNodeList also uses for a missing element;
        /// ModuleType starts empty, so ModuleTypeChar returns an empty string.
        /// </summary>
        public clModule_VERALTET()
        {
            iDays = 0;
            iWebActivation = 0;
            bDemoversion = false;
            bFixedValue = false;
            bAbsoluteLics = false;
            bAbsoluteDays = false;
            bForceOnlineCheck = false;
            bIsProductId = false;
            sModuleNumber = "";
            sValue = "";
            sValidUntilDay = "";
            sModuleName = "";
            sModuleType = "";
            sEndOfVerification = "";
            iLicenceMoveType = 0;
            iCheckModuleDays = -2;
            bIsSerial = false;
        }

        public int Days
        {
            get { return iDays; }
            set { iDays = value; }
        }

        public int WebActivation
        {
            get { return iWebActivation; }
            set { iWebActivation = value; }
        }

        public bool Demoversion
        {
            get { return bDemoversion; }
            set { bDemoversion = value; }
        }

        public bool FixedValue
        {
            get { return bFixedValue; }
            set { bFixedValue = value; }
        }

        public bool AbsoluteLics
        {
            get { return bAbsoluteLics; }
            set { bAbsoluteLics = value; }
        }

        public bool AbsoluteDays
        {
            get { return bAbsoluteDays; }
            set { bAbsoluteDays = value; }
        }

        public bool ForceOnlineCheck
        {
            get { return bForceOnlineCheck; }
            set { bForceOnlineCheck = value; }
        }

        public bool IsProductId
        {
            get { return bIsProductId; }
            set { bIsProductId = value; }
        }

        public string ModuleNumber
        {
            get { return sModuleNumber; }
            set { sModuleNumber = value; }
        }

        public string Value
        {
            get { return sValue; }
            set { sValue = value; }
        }

        public string ValidUntilDay
        {
            get { return sValidUntilDay; }
            set { sValidUntilDay = value; }
        }

        public string ModuleName
        {
            get { return sModuleName; }
            set { sModuleName = value; }
        }

        public bool IsSerial
        {
            get { return bIsSerial; }
            set { bIsSerial = value; }
        }

        /// <summary>
        /// Maps the stored code back to one letter, using the same letters the ModuleType setter
        /// accepts as aliases. For example, setting "counter" stores "3", and this returns "c".
        /// Codes outside "1" to "7", such as "8" or "01", and the empty default give an empty
        /// string.
        /// </summary>
        public string ModuleTypeChar
        {
            get
            {
                string sTypeChar = "";
                switch (sModuleType)
                {
                    case "1":
                        sTypeChar = "u";
                        break;
                    case "2":
                        sTypeChar = "s";
                        break;
                    case "3":
                        sTypeChar = "c";
                        break;
                    case "4":
                        sTypeChar = "y";
                        break;
                    case "5":
                        sTypeChar = "i";
                        break;
                    case "6":
                        sTypeChar = "r";
                        break;
                    case "7":
                        sTypeChar = "a";
                        break;
                }

                return sTypeChar;
            }
        }

        public string ModuleType
        {
            get { return sModuleType; }
            set
            {
                // Any text that Convert.ToInt32 accepts as a base-10 integer is stored unchanged
                // and without a range check, e.g. "42". A null value parses as 0 without throwing,
                // so null is stored and ModuleTypeChar returns an empty string. Other text throws
                // and falls through to the name lookup below.
                try
                {
                    int iType = Convert.ToInt32(value, 10);
                    sModuleType = value;
                }
                catch (Exception)
                {
                    // Names and one-letter aliases are compared in lower case, so "USER" and "u"
                    // both become "1"; text that matches none of them leaves the previous type in
                    // place.
                    if (value.ToLower() == "user" || value.ToLower() == "u")
                    {
                        sModuleType = "1";
                    }
                    else if (value.ToLower() == "computer" || value.ToLower() == "s")
                    {
                        sModuleType = "2";
                    }
                    else if (value.ToLower() == "counter" || value.ToLower() == "c")
                    {
                        sModuleType = "3";
                    }
                    else if (value.ToLower() == "yesno" || value.ToLower() == "y")
                    {
                        sModuleType = "4";
                    }
                    else if (value.ToLower() == "item" || value.ToLower() == "i")
                    {
                        sModuleType = "5";
                    }
                    else if (value.ToLower() == "concurrent" || value.ToLower() == "r")
                    {
                        sModuleType = "6";
                    }
                    else if (value.ToLower() == "usage" || value.ToLower() == "a")
                    {
                        sModuleType = "7";
                    }
                }
            }
        }

        public string EndOfVerification
        {
            get { return sEndOfVerification; }
            set { sEndOfVerification = value; }
        }

        public int LicenceMoveType
        {
            get { return iLicenceMoveType; }
            set { iLicenceMoveType = value; }
        }

        public int CheckModuleDays
        {
            get { return iCheckModuleDays; }
            set { iCheckModuleDays = value; }
        }

        public int ActivationStateAfterCPon
        {
            get { return iActivationStateAfterCPon; }
            set { iActivationStateAfterCPon = value; }
        }

        /// <summary>
        /// Copies child elements of item into this module and returns 0, or 3002 when an exception
        /// escapes the per-field handlers, e.g. a null item when some field still has to be read.
        /// Fields assigned before such a failure keep their new values. With justUpdateEmpty false,
        /// every field below is overwritten, with a default when its element is absent. With it
        /// true, only empty strings and zero numbers are refilled, and the yes/no fields and
        /// ActivationStateAfterCPon are left untouched.
        /// </summary>
        public int readFromNodeList(XmlNode item, bool justUpdateEmpty)
        {
            int iReturn = 0;
            try
            {
                // The ModuleNumber element is preferred and ModuleID is read only when it is
                // absent; with neither element the number becomes empty.
                if (!justUpdateEmpty || String.IsNullOrEmpty(this.ModuleNumber))
                {
                    if (item.SelectSingleNode("ModuleNumber") != null)
                    {
                        this.ModuleNumber = item.SelectSingleNode("ModuleNumber").InnerText;
                    }
                    else if (item.SelectSingleNode("ModuleID") != null)
                    {
                        this.ModuleNumber = item.SelectSingleNode("ModuleID").InnerText;
                    }
                    else
                    {
                        this.ModuleNumber = "";
                    }
                }
                else
                {
                    // hat schon einen wert.
                }

                if (!justUpdateEmpty)
                {
                    if (item.SelectSingleNode("Demoversion") != null)
                    {
                        // SWUtil.isStrYes turns the element text into the flag, and a missing
                        // element gives false; this block and the other yes/no fields run only
                        // when justUpdateEmpty is false.
                        this.Demoversion = SWUtil.isStrYes(item.SelectSingleNode("Demoversion").InnerText);
                    }
                    else
                    {
                        this.Demoversion = false;
                    }
                }
                else
                {
                    // hat schon einen wert.
                }

                if (!justUpdateEmpty || String.IsNullOrEmpty(this.Value))
                {
                    if (item.SelectSingleNode("Value") != null)
                    {
                        this.Value = item.SelectSingleNode("Value").InnerText;
                    }
                    else
                    {
                        this.Value = "";
                    }
                }
                else
                {
                    // hat schon einen wert.
                }

                if (!justUpdateEmpty)
                {
                    if (item.SelectSingleNode("FixedValue") != null)
                    {
                        this.FixedValue = SWUtil.isStrYes(item.SelectSingleNode("FixedValue").InnerText);
                    }
                    else
                    {
                        this.FixedValue = false;
                    }
                }
                else
                {
                    // hat schon einen wert.
                }

                if (!justUpdateEmpty)
                {
                    if (item.SelectSingleNode("AbsoluteLics") != null)
                    {
                        this.AbsoluteLics = SWUtil.isStrYes(item.SelectSingleNode("AbsoluteLics").InnerText);
                    }
                    else
                    {
                        this.AbsoluteLics = false;
                    }
                }
                else
                {
                    // hat schon einen wert.
                }

                // In update mode a Days value of 0 counts as empty, so an explicit 0 read earlier
                // can be replaced by a later element.
                if (!justUpdateEmpty || this.Days == 0)
                {
                    if (item.SelectSingleNode("Days") != null)
                    {
                        if (item.SelectSingleNode("Days").InnerText != "")
                        {
                            // Non-numeric or out-of-range text, e.g. "ten" or "99999999999", makes
                            // Convert.ToInt32 throw; the catch logs a warning and uses 0 instead
                            // of failing the whole read.
                            try
                            {
                                this.Days = Convert.ToInt32(item.SelectSingleNode("Days").InnerText, 10);
                            }
                            catch (Exception)
                            {
                                log.Warn("Days is no number. Using 0...");
                                this.Days = 0;
                            }
                        }
                        else
                        {
                            this.Days = 0;
                        }
                    }
                    else
                    {
                        this.Days = 0;
                    }
                }
                else
                {
                    // hat schon einen wert.
                }

                if (!justUpdateEmpty)
                {
                    if (item.SelectSingleNode("AbsoluteDays") != null)
                    {
                        this.AbsoluteDays = SWUtil.isStrYes(item.SelectSingleNode("AbsoluteDays").InnerText);
                    }
                    else
                    {
                        this.AbsoluteDays = false;
                    }
                }
                else
                {
                    // hat schon einen wert.
                }

                // ValidUntilDay is copied as raw text without any date parsing, so whatever format
                // the file uses is kept.
                if (!justUpdateEmpty || String.IsNullOrEmpty(this.ValidUntilDay))
                {
                    if (item.SelectSingleNode("ValidUntilDay") != null)
                    {
                        this.ValidUntilDay = item.SelectSingleNode("ValidUntilDay").InnerText;
                    }
                    else
                    {
                        this.ValidUntilDay = "";
                    }
                }
                else
                {
                    // hat schon einen wert.
                }

                // Unlike the other fields, a missing WebActivation element leaves the current
                // value as it is instead of resetting it to 0.
                if (!justUpdateEmpty || this.WebActivation == 0)
                {
                    if (item.SelectSingleNode("WebActivation") != null)//activate over webservice
                    {
                        try
                        {
                            this.WebActivation = Convert.ToInt32(item.SelectSingleNode("WebActivation").InnerText, 10);
                        }
                        catch (Exception)
                        {
                            // Unparsable WebActivation text becomes 0 and is only noted at debug
                            // level, not reported as an error code.
                            this.WebActivation = 0;
                            log.Debug("(unused) WebActivation info ignored...");
                        }
                    }
                    // else bleibt einfach aus.
                }
                else
                {
                    // hat schon einen wert.
                }

                if (!justUpdateEmpty)
                {
                    if (item.SelectSingleNode("ForceOnlineCheck") != null)
                    {
                        this.ForceOnlineCheck = SWUtil.isStrYes(item.SelectSingleNode("ForceOnlineCheck").InnerText);
                    }
                    else
                    {
                        this.ForceOnlineCheck = false;
                    }
                }
                else
                {
                    // hat schon einen wert.
                }

                if (!justUpdateEmpty || String.IsNullOrEmpty(this.Value))
                {
                    if (item.SelectSingleNode("EndOfVerification") != null)
                    {
                        this.EndOfVerification = item.SelectSingleNode("EndOfVerification").InnerText;
                    }
                    else
                    {
                        this.EndOfVerification = "";
                    }
                }
                else
                {
                    // hat schon einen wert.
                }

                if (!justUpdateEmpty || this.WebActivation == 0)
                {
                    if (item.SelectSingleNode("LicenceMoveType") != null)
                    {
                        // SWUtil.strToIntDef receives 0 as its fallback for the element text, and
                        // a missing element also gives 0.
                        this.LicenceMoveType = SWUtil.strToIntDef(item.SelectSingleNode("LicenceMoveType").InnerText, 0);
                    }
                    else
                    {
                        this.LicenceMoveType = 0;
                    }
                }
                else
                {
                    // hat schon einen wert.
                }

                if (!justUpdateEmpty || this.WebActivation == 0)
                {
                    if (item.SelectSingleNode("CheckModuleDays") != null)
                    {
                        // A present CheckModuleDays element yields its number with 0 as fallback,
                        // while a missing one restores -2, so -2 marks the absence of the element.
                        this.CheckModuleDays = SWUtil.strToIntDef(item.SelectSingleNode("CheckModuleDays").InnerText, 0);
                    }
                    else
                    {
                        this.CheckModuleDays = -2;
                    }
                }
                else
                {
                    // hat schon einen wert.
                }

                if (!justUpdateEmpty)
                {
                    if (item.SelectSingleNode("ActivationStateAfterCPon") != null)
                    {
                        try
                        {
                            // Uses Convert.ToInt32 without a base, which parses with the current
                            // culture; any parse failure gives 0, the same as a missing element.
                            this.ActivationStateAfterCPon = Convert.ToInt32(item.SelectSingleNode("ActivationStateAfterCPon").InnerText);
                        }
                        catch (Exception)
                        {
                            this.ActivationStateAfterCPon = 0;
                        }
                    }
                    else
                    {
                        this.ActivationStateAfterCPon = 0;
                    }
                }
                else
                {
                    // hat schon einen wert.
                }
            }
            catch (Exception e)
            {
                // Only exceptions that no per-field handler catches reach here; the error is
                // logged and reported to the caller as 3002.
                log.Error("clModule_VERALTET.readFromNodeList in config failed", e);
                iReturn = 3002;
            }
            return iReturn;
        }
    }
}
