/*
 * Builds activation key strings for several purposes and reads the type back from an existing key.
 * Each Build method creates a fresh ActivationKey, sets the same set of properties and returns the
 * string from its BuildKey. Those properties are PSK, module ID, instcode, licence and day counts
 * with their absolute flags, expiry value, Demo, WebActivation and several flags. The methods
 * differ in which values come from parameters and which are fixed. Where a DateTime parameter is
 * accepted, DateTime.MinValue means no date and gives an expiry value of 0. GetKeyType goes the
 * other way, using ExtractKey.
 */
namespace SelvaLix.service
{
	using System;
	using System.Data.SqlClient;
	using System.Reflection;
	using log4net;
	using logconfig;
	using PelteLin;

    /// <summary>
    /// Holds no instance state: every method builds its own ActivationKey, so one builder can serve
    /// any number of calls.
    /// </summary>
    public class ActivationKeyBuilder
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// BuildAdditionalLicsForYesNoModKey uses the DEMO values unchanged as the licence count,
        /// and BuildUnlockKeyWoCP uses DEMO_YES as its Demo value.
        /// </summary>
        public const int DEMO_UNCHANGED = 0;
        public const int DEMO_YES = 1;
        public const int DEMO_NO = -1;

        /// <summary>
        /// These select the branch in BuildVerificationKey. Any value other than 0 or 2 takes the
        /// switch-on branch.
        /// </summary>
        public const int VERIFICATIONKEYACTION_SWITCHOFF = 0;
        public const int VERIFICATIONKEYACTION_SWITCHON  = 1 ;
        public const int VERIFICATIONKEYACTION_FREEZE    = 2 ;

        /// <summary>
        /// This Key will reset the Tampering and the entrycounter of a specific CP
        /// </summary>
        /// <param name="plainPSK"></param>
        /// <param name="iDays"></param>
        /// <param name="instcode"></param>
        /// <returns></returns>
        public string BuildTamperDetectionLocalResetKey(string plainPSK, int iDays, string instcode, bool forceOnlineCheck, bool localReuse)
        {
            string key = "";
            ActivationKey myKey = new ActivationKey();
            myKey.PSK = plainPSK;
            myKey.ModuleID = "mirage";
            myKey.Instcode = instcode;
            // The local and global reset keys differ only in this licence count (0 here, 1 there)
            // and in the argument to getKeyTypeCode (3 here, 4 there). For the same inputs, all
            // other values match.
            myKey.Lics = 0;
            myKey.AbsolutLics = false;
            myKey.Days = iDays;
            myKey.AbsolutDays = false;
            // In the tamper keys, ExpDate holds the value getKeyTypeCode returns rather than a
            // date number.
            myKey.ExpDate = myKey.getKeyTypeCode(3);
            myKey.Demo = 0;
            myKey.WebActivation = 3;
            myKey.ForceOnlineCheck = forceOnlineCheck;
            myKey.LocalReuse = localReuse;
            myKey.IsSerial = false;
            myKey.Extra = 0;
            // BuildKey is called only after every property is set, and its string is returned as
            // is.
            key = myKey.BuildKey();
            return key;
        }

        /// <summary>
        /// This Key will reset the Tampering and the entrycounter Globally
        /// </summary>
        /// <param name="plainPSK"></param>
        /// <param name="iDays"></param>
        /// <param name="instcode"></param>
        /// <returns></returns>
        public string BuildTamperDetectionGlobalResetKey(string plainPSK, int iDays, string instcode, bool forceOnlineCheck, bool localReuse)
        {
            string key = "";
            ActivationKey myKey = new ActivationKey();
            myKey.PSK = plainPSK;
            myKey.ModuleID = "mirage";
            myKey.Instcode = instcode;
            myKey.Lics = 1;
            myKey.AbsolutLics = false;
            myKey.Days = iDays;
            myKey.AbsolutDays = false;
            // The type code is 4, against 3 in the local reset key; this and the licence count of
            // 1 are what set the two apart.
            myKey.ExpDate = myKey.getKeyTypeCode(4);
            myKey.Demo = 0;
            myKey.WebActivation = 3;
            myKey.ForceOnlineCheck = forceOnlineCheck;
            myKey.LocalReuse = localReuse;
            myKey.IsSerial = false;
            myKey.Extra = 0;
            key = myKey.BuildKey();
            return key;
        }

        /// <summary>
        /// This Key will switch the Tampering ON
        /// </summary>
        /// <param name="plainPSK"></param>
        /// <param name="instcode"></param>
        /// <param name="forceOnlineCheck"></param>
        /// <param name="localReuse"></param>
        /// <returns></returns>
        public string BuildTamperDetectionSwitchOnKey(string plainPSK, string instcode, bool forceOnlineCheck, bool localReuse)
        {
            string key = "";
            ActivationKey myKey = new ActivationKey();
            myKey.PSK = plainPSK;
            myKey.ModuleID = "mirage";
            myKey.Instcode = instcode;
            // The switch-on and switch-off keys both use licence count 2 and take no day count
            // from the caller. They differ in Days (1 here, 0 there) and in the type code (5 here,
            // 6 there).
            myKey.Lics = 2;
            myKey.AbsolutLics = false;
            myKey.Days = 1;
            myKey.AbsolutDays = false;
            myKey.ExpDate = myKey.getKeyTypeCode(5);
            myKey.Demo = 0;
            myKey.WebActivation = 3;
            myKey.ForceOnlineCheck = forceOnlineCheck;
            myKey.LocalReuse = localReuse;
            myKey.IsSerial = false;
            myKey.Extra = 0;
            key = myKey.BuildKey();
            return key;
        }

        /// <summary>
        /// This Key will switch the Tampering OFF
        /// </summary>
        /// <param name="plainPSK"></param>
        /// <param name="instcode"></param>
        /// <param name="forceOnlineCheck"></param>
        /// <param name="localReuse"></param>
        /// <returns></returns>
        public string BuildTamperDetectionSwitchOffKey(string plainPSK, string instcode, bool forceOnlineCheck, bool localReuse)
        {
            string key = "";
            ActivationKey myKey = new ActivationKey();
            myKey.PSK = plainPSK;
            myKey.ModuleID = "mirage";
            myKey.Instcode = instcode;
            myKey.Lics = 2;
            myKey.AbsolutLics = false;
            // Days is 0, against 1 in the switch-on key.
            myKey.Days = 0;
            myKey.AbsolutDays = false;
            myKey.ExpDate = myKey.getKeyTypeCode(6);
            myKey.Demo = 0;
            myKey.WebActivation = 3;
            myKey.ForceOnlineCheck = forceOnlineCheck;
            myKey.LocalReuse = localReuse;
            myKey.IsSerial = false;
            myKey.Extra = 0;
            key = myKey.BuildKey();
            return key;
        }

        /// <summary>
        /// This Key will unlock the serialnumber the expirydate or both (depending on which parameter has value(s))
        /// </summary>
        /// <param name="plainPSK"></param>
        /// <param name="isYesNoModule"></param>
        /// <param name="moduleID"></param>
        /// <param name="noOfLics"></param>
        /// <param name="noOfDays"></param>
        /// <param name="expiryDate"></param>
        /// <param name="localReuse"></param>
        /// <returns></returns>
        public string BuildSerialKey(string plainPSK, bool isYesNoModule, string moduleID, int noOfLics, int noOfDays, DateTime expiryDate, bool localReuse)
        {
            string key = "";
            int days;
            bool absoluteDays;
            int expDate = 0;
            // An expiry date takes precedence: noOfDays is then ignored and Days is 0.
            if (expiryDate != DateTime.MinValue)
            {
                days = 0;
                absoluteDays = false;
                // ToOADate gives a day number with the time of day as a fraction. The int cast
                // drops the fraction, so any time on the same calendar day yields the same value.
                expDate = (int)expiryDate.ToOADate();
            }
            else
            {
                days = noOfDays;
                // Days counts as absolute only when it is nonzero. noOfDays 30 gives Days 30 with
                // AbsolutDays true; 0 gives Days 0 with AbsolutDays false; negative values also
                // count as absolute.
                absoluteDays = (noOfDays == 0 ? false : true);
                expDate = 0;
            }
            int lics;
            // A yes/no module always gets licence count 1, and noOfLics is ignored.
            if (isYesNoModule == true)
            {
                lics = 1;
            }
            else
            {
                lics = noOfLics;
            }
            ActivationKey myKey = new ActivationKey();
            myKey.PSK = plainPSK;
            myKey.ModuleID = moduleID;
            // Serial keys carry an empty instcode and WebActivation 1. This is the only builder
            // here that fixes AbsolutLics and IsSerial to true.
            myKey.Instcode = "";
            myKey.Lics = lics;
            myKey.AbsolutLics = true;
            myKey.Days = days;
            myKey.AbsolutDays = absoluteDays;
            myKey.ExpDate = expDate;
            myKey.Demo = 0;
            myKey.WebActivation = 1;
            myKey.ForceOnlineCheck = false;
            myKey.LocalReuse = localReuse;
            myKey.IsSerial = true;
            myKey.Extra = 0;
            key = myKey.BuildKey();
            return key;
        }

        /// <summary>
        /// This Key will unlock extra licences for Demoversion YES/NO Modules
        /// </summary>
        /// <param name="plainPSK"></param>
        /// <param name="moduleID"></param>
        /// <param name="demoType"></param>
        /// <param name="instcode"></param>
        /// <param name="noOfDays"></param>
        /// <param name="expiryDate"></param>
        /// <param name="removeTimeLimitiation"></param>
        /// <param name="forceOnlineCheck"></param>
        /// <returns></returns>
        public string BuildAdditionalLicsForYesNoModKey(string plainPSK,
                                                        string moduleID,
                                                        string instcode,
                                                        int demoType,
                                                        int noOfDays,
                                                        DateTime expiryDate,
                                                        bool removeTimeLimitiation,
                                                        bool forceOnlineCheck)
        {
            string key = "";

            int expDate = 0;
            // Unlike BuildSerialKey, a date does not clear the day count here: noOfDays goes into
            // Days whether or not an expiry date is given.
            if (expiryDate != DateTime.MinValue)
            {
                expDate = (int)expiryDate.ToOADate();
            }
            else
            {
                expDate = 0;
            }
            int lics = 0;
            // Each known DEMO value is kept as it is (0→0, -1→-1, 1→1), so lics equals demoType.
            // An unknown value such as 5 is only logged and lics stays 0, the same as
            // DEMO_UNCHANGED, and a key is still built.
            switch (demoType)
            {
                case DEMO_UNCHANGED:
                    lics = 0;
                    break;

                case DEMO_NO:
                    lics = -1;
                    break;

                case DEMO_YES:
                    lics = 1;
                    break;

                default:
                    log.Warn("Unknown DemoType " + demoType.ToString() + " for creating a key for a YesNo-Module.");
                    break;

            }
            int userlicence;
            // removeTimeLimitiation becomes the Demo value: true gives 1, false gives 0.
            if (removeTimeLimitiation == true)
            {
                userlicence = 1;
            }
            else
            {
                userlicence = 0;
            }
            ActivationKey myKey = new ActivationKey();
            myKey.PSK = plainPSK;
            myKey.ModuleID = moduleID;
            myKey.Instcode = instcode;
            myKey.Lics = lics;
            myKey.AbsolutLics = false;
            myKey.Days = noOfDays;
            myKey.AbsolutDays = false;
            myKey.ExpDate = expDate;
            myKey.Demo = userlicence;
            myKey.WebActivation = 3;
            myKey.ForceOnlineCheck = forceOnlineCheck;
            // LocalReuse is fixed to true for additional-licence keys, whereas the tamper keys let
            // the caller choose.
            myKey.LocalReuse = true;
            myKey.IsSerial = false;
            myKey.Extra = 0;
            key = myKey.BuildKey();
            return key;
        }

        /// <summary>
        /// This Key will unlock extra licences for Demoversion
        /// </summary>
        /// <param name="plainPSK"></param>
        /// <param name="moduleID"></param>
        /// <param name="instcode"></param>
        /// <param name="noOfLics"></param>
        /// <param name="noOfDays"></param>
        /// <param name="expiryDate"></param>
        /// <param name="removeTimeLimitiation"></param>
        /// <param name="forceOnlineCheck"></param>
        /// <returns></returns>
        public string BuildAdditionalLicsKey(string plainPSK,
                                             string moduleID,
                                             string instcode,
                                             int noOfLics,
                                             int noOfDays,
                                             DateTime expiryDate,
                                             bool removeTimeLimitiation,
                                             bool forceOnlineCheck)
        {
            string key = "";

            int expDate = 0;
            if (expiryDate != DateTime.MinValue)
            {
                expDate = (int)expiryDate.ToOADate();
            }
            else
            {
                expDate = 0;
            }
            int userlicence;
            if (removeTimeLimitiation == true)
            {
                userlicence = 1;
            }
            else
            {
                userlicence = 0;
            }
            ActivationKey myKey = new ActivationKey();
            myKey.PSK = plainPSK;
            myKey.ModuleID = moduleID;
            myKey.Instcode = instcode;
            // Differs from the yes/no variant only here: noOfLics goes straight into Lics with no
            // mapping or range check, so negative counts reach BuildKey unchanged.
            myKey.Lics = noOfLics;
            myKey.AbsolutLics = false;
            myKey.Days = noOfDays;
            myKey.AbsolutDays = false;
            myKey.ExpDate = expDate;
            myKey.Demo = userlicence;
            myKey.WebActivation = 3;
            myKey.ForceOnlineCheck = forceOnlineCheck;
            myKey.LocalReuse = true;
            myKey.IsSerial = false;
            myKey.Extra = 0;
            key = myKey.BuildKey();
            return key;
        }

        /// <summary>
        /// This Key will switch the Copyprotection for a specific Instcode ON or OFF
        /// </summary>
        /// <param name="plainPSK"></param>
        /// <param name="instCodeType"></param>
        /// <param name="instCode"></param>
        /// <returns></returns>
        public string BuildCopyProtectionKey(string plainPSK, int instCodeType, string instCode)
        {
            string key = "";
            ActivationKey myKey = new ActivationKey();
            myKey.PSK = plainPSK;
            myKey.ModuleID = "mirage";
            myKey.Instcode = instCode;
            // The instcode type travels in the licence-count field.
            myKey.Lics = instCodeType;
            myKey.AbsolutLics = false;
            myKey.Days = 0;
            myKey.AbsolutDays = false;
            // A fixed expiry value of 101 is used here instead of a date or a getKeyTypeCode
            // result.
            myKey.ExpDate = 101;
            myKey.Demo = 0;
            myKey.WebActivation = 3;
            myKey.ForceOnlineCheck = false;
            // The caller has no choice here: ForceOnlineCheck and LocalReuse are both false.
            myKey.LocalReuse = false;
            myKey.IsSerial = false;
            myKey.Extra = 0;
            key = myKey.BuildKey();
            return key;
        }

        /// <summary>
        /// This Key will unlock the COPYPROTECTION-SWITCH
        /// </summary>
        /// <param name="plainPSK"></param>
        /// <param name="moduleID"></param>
        /// <param name="forceOnlineCheck"></param>
        /// <returns></returns>
        public string BuildUnlockKeyWoCP(string plainPSK,
                                         string moduleID,
                                         bool forceOnlineCheck)
        {
            string key = "";
            ActivationKey myKey = new ActivationKey();
            myKey.PSK = plainPSK;
            myKey.ModuleID = moduleID;
            // No instcode, licence count, day count or expiry is set. The key is defined by the
            // module ID, Demo set to DEMO_YES, WebActivation 2 and LocalReuse true.
            myKey.Instcode = "";
            myKey.Lics = 0;
            myKey.AbsolutLics = false;
            myKey.Days = 0;
            myKey.AbsolutDays = false;
            myKey.ExpDate = 0;
            myKey.Demo = DEMO_YES;
            myKey.WebActivation = 2;
            myKey.ForceOnlineCheck = forceOnlineCheck;
            myKey.LocalReuse = true;
            myKey.IsSerial = false;
            myKey.Extra = 0;

            key = myKey.BuildKey();
            return key;

        }

        /// <summary>
        /// This Key will switch the Switchmodule on/off or unlock it with an expiry date.
        /// </summary>
        /// <param name="plainPSK"></param>
        /// <param name="moduleID"></param>
        /// <param name="verificationAction"></param>
        /// <param name="endDate"></param>
        /// <param name="forceOnlineCheck"></param>
        /// <returns></returns>
        public string BuildVerificationKey(string plainPSK, string moduleID, string instcode, int verificationAction, DateTime endDate, bool forceOnlineCheck)
        {
            string key = "";

            string myModuleID;
            int verificationModuleDayLimit;
            // A null or empty moduleID falls back to the fixed module ID of the tamper keys with
            // day value 7; any given ID gets 8. Days always takes one of these two values and
            // never a caller value.
            if (string.IsNullOrEmpty(moduleID) == true)
            {
                myModuleID = "mirage";
                verificationModuleDayLimit = 7;
            }
            else
            {
                myModuleID = moduleID;
                verificationModuleDayLimit = 8;
            }

            int lics;
            bool absoluteDays = false;
            int expDate = 0;

            // Only the switch-on branch reads endDate; for switch-off and freeze, an end date is
            // ignored and ExpDate stays 0. For example, action 1 with an end date sets AbsolutDays
            // true and ExpDate to that day's whole OA number, and action 7 is treated the same as
            // 1.
            switch (verificationAction)
            {
                case VERIFICATIONKEYACTION_SWITCHOFF:
                    lics = 0;
                    break;
                case VERIFICATIONKEYACTION_FREEZE:
                    lics = 2;
                    break;
                default: // VERIFICATIONKEYACTION_SWITCHON
                    lics = 1;
                    if (endDate != DateTime.MinValue)
                    {
                        absoluteDays = true;
                        expDate = (int)endDate.ToOADate();
                    }
                    else
                    {
                        absoluteDays = false;
                        expDate = 0;
                    }
                    break;
            }

            ActivationKey myKey = new ActivationKey();
            myKey.PSK = plainPSK;
            myKey.ModuleID = myModuleID;
            myKey.Instcode = instcode;
            myKey.Lics = lics;
            myKey.AbsolutLics = false;
            myKey.Days = verificationModuleDayLimit;
            myKey.AbsolutDays = absoluteDays;
            myKey.ExpDate = expDate;
            myKey.Demo = 0;
            myKey.WebActivation = 3;
            myKey.ForceOnlineCheck = forceOnlineCheck;
            myKey.LocalReuse = true;
            myKey.IsSerial = false;
            // Extra is 1 only in this builder; every other builder here sets it to 0.
            myKey.Extra = 1;

            key = myKey.BuildKey();
            return key;

        }

        /// <summary>
        /// This Key will Activate a Tenant with a CP in Online-Activation-Tool
        /// </summary>
        /// <param name="plainPSK"></param>
        /// <param name="moduleID"></param>
        /// <param name="demo"></param>
        /// <param name="instcode"></param>
        /// <param name="noOfLics"></param>
        /// <param name="absoluteLics"></param>
        /// <param name="noOfDays"></param>
        /// <param name="absoluteDays"></param>
        /// <param name="webActivation"></param>
        /// <returns></returns>
        public string BuildAdditionalModuleKeyForOnlineActivation(string plainPSK,
                                                                  string moduleID,
                                                                  int demo,
                                                                  string instcode,
                                                                  int noOfLics,
                                                                  bool absoluteLics,
                                                                  int noOfDays,
                                                                  bool absoluteDays,
                                                                  int webActivation)
        {
            string key = "";
            int userlicence;
            // Demo is the caller's value plus one, so -1 becomes 0, 0 becomes 1 and 1 becomes 2.
            // In an unchecked context, int.MaxValue would wrap to int.MinValue.
            userlicence = demo + 1;
            ActivationKey myKey = new ActivationKey();
            myKey.PSK = plainPSK;
            myKey.ModuleID = moduleID;
            myKey.Instcode = instcode;
            myKey.Lics = noOfLics;
            myKey.AbsolutLics = absoluteLics;
            myKey.Days = noOfDays;
            myKey.AbsolutDays = absoluteDays;
            // There is no expiry parameter, so ExpDate is always 0. Limits come only from noOfLics
            // and noOfDays with their absolute flags.
            myKey.ExpDate = 0;
            myKey.Demo = userlicence;
            myKey.WebActivation = webActivation;
            myKey.ForceOnlineCheck = false;
            myKey.LocalReuse = false;
            myKey.IsSerial = false;
            myKey.Extra = 0;
            key = myKey.BuildKey();
            return key;

        }

        #region Internal
        /// <summary>
        /// Passes the caller's values through almost unchanged. demoversion goes to Demo,
        /// activationState to WebActivation, onlineValidationRequired to ForceOnlineCheck,
        /// unlimitedInstallations to LocalReuse and isSerialnumber to IsSerial, while Extra is
        /// fixed at 0. Being internal, it can be called only from within the same assembly.
        /// </summary>
        internal string BuildStdActivationKey(string plainPSK,
                                             string moduleID,
                                             bool isYesNoModule,
                                             int noOfLics,
                                             bool absoluteLics,
                                             int noOfDays,
                                             bool absoluteDays,
                                             DateTime expiryDate,
                                             bool onlineValidationRequired,
                                             string instcode,
                                             int demoversion,
                                             int activationState,
                                             bool unlimitedInstallations,
                                             bool isSerialnumber)
        {
            string key = "";
            int expDate = 0;
            // Same date rule as the public builders: DateTime.MinValue gives 0, and any other date
            // gives its whole-day OA number.
            if (expiryDate != DateTime.MinValue)
            {
                expDate = (int)expiryDate.ToOADate();
            }
            else
            {
                expDate = 0;
            }

            ActivationKey myKey = new ActivationKey();
            myKey.PSK = plainPSK;
            myKey.ModuleID = moduleID;
            myKey.Instcode = instcode;
            myKey.Lics = noOfLics;
            myKey.AbsolutLics = absoluteLics;
            myKey.Days = noOfDays;
            myKey.AbsolutDays = absoluteDays;
            myKey.ExpDate = expDate;
            myKey.Demo = demoversion;
            myKey.WebActivation = activationState;
            myKey.ForceOnlineCheck = onlineValidationRequired;
            myKey.LocalReuse = unlimitedInstallations;
            myKey.IsSerial = isSerialnumber;
            myKey.Extra = 0;
            key = myKey.BuildKey();
            return key;

        }
#endregion Internal

        /// <summary>
        /// Returns the keytype of given key.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="plainPSK"></param>
        /// <returns>KEYTYPE_XXX (-1 means ERROR/INVALID)</returns>
        public int GetKeyType(String key, String plainPSK)
        {
            // -1 is returned unless ExtractKey returns 0, and only then is KeyType read from the
            // key. Every nonzero ExtractKey result maps to the same -1, so callers cannot tell the
            // failure causes apart.
            int keyType = -1;

            ActivationKey myKey = new ActivationKey();
            if (myKey.ExtractKey(key, plainPSK) == 0)
            {
                keyType = myKey.KeyType;
            }

            return keyType;
        }
    }
}
