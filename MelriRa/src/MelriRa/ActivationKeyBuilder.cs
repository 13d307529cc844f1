/*
 * Acts as a factory for the different kinds of activation key. Each Build method fills a fresh
 * ActivationKey with a fixed combination of fields and returns BuildKey's dash-separated result.
 * The combination matters because ActivationKey.KeyType tells the kinds apart only by ModuleID,
 * ExpDate, Extra, Days and Lics. GetKeyType goes the other way: it extracts a key with the given
 * PSK and reports its type, or -1.
 */
using System;
using System.Reflection;
using log4net;

namespace MelriRa
{
	public class ActivationKeyBuilder
	{
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region consts
		/// <summary>
		/// Mapped onto Lics in BuildAdditionalLicsForYesNoModKey, not onto the Demo field.
		/// </summary>
		public const int DEMO_UNCHANGED = 0;		//standard
		public const int DEMO_YES = 1;
		public const int DEMO_NO = -1;				//VollVersion	

        /// <summary>
        /// Stored in Lics by BuildVerificationKey as 0, 1 and 2.
        /// </summary>
        public const int VERIFICATIONKEYACTION_SWITCHOFF = 0;
        public const int VERIFICATIONKEYACTION_SWITCHON = 1;
        public const int VERIFICATIONKEYACTION_FREEZE = 2;
        #endregion consts

        /// <summary>
        /// ExpDate code 103 under the reserved module name makes KeyType report a local run-number
        /// reset. An invalid instcode throws from the Instcode setter.
        /// </summary>
        public string BuildTamperDetectionLocalResetKey(string plainPSK,int iDays, string instcode,bool forceOnlineCheck,bool localReuse)
        {
            string tmpKey = "";
            ActivationKey aKey = new ActivationKey();
            aKey.PSK = plainPSK;
            aKey.ModuleID = "mirage";
            aKey.Instcode = instcode;
            aKey.Lics = 0;
            aKey.AbsolutLics = false;
            aKey.Days = iDays;
            aKey.AbsolutDays = false;
            aKey.ExpDate = aKey.getKeyTypeCode(ActivationKey.KEYTYPE_RESETLOCALRUNNO);
            aKey.Demo = 0;
            aKey.WebActivation = 3;
            aKey.ForceOnlineCheck = forceOnlineCheck;
            aKey.LocalReuse = localReuse;
            aKey.IsSerial = false;
            aKey.Extra = 0;
            tmpKey = aKey.BuildKey();
            return tmpKey;
        }

        /// <summary>
        /// Like the local reset key, but with ExpDate code 104 and Lics 1.
        /// </summary>
        public string BuildTamperDetectionGlobalResetKey(string plainPSK, int iDays, string instcode, bool forceOnlineCheck, bool localReuse)
        {
            string tmpKey = "";
            ActivationKey aKey = new ActivationKey();
            aKey.PSK = plainPSK;
            aKey.ModuleID = "mirage";
            aKey.Instcode = instcode;
            aKey.Lics = 1;
            aKey.AbsolutLics = false;
            aKey.Days = iDays;
            aKey.AbsolutDays = false;
            aKey.ExpDate = aKey.getKeyTypeCode(ActivationKey.KEYTYPE_RESETGLOBALRUNNO);
            aKey.Demo = 0;
            aKey.WebActivation = 3;
            aKey.ForceOnlineCheck = forceOnlineCheck;
            aKey.LocalReuse = localReuse;
            aKey.IsSerial = false;
            aKey.Extra = 0;
            tmpKey = aKey.BuildKey();
            return tmpKey;
        }

        /// <summary>
        /// Uses the same fields as BuildTamperDetectionSwitchOffKey except Days, which is 1 here
        /// and 0 there.
        /// </summary>
        public string BuildTamperDetectionSwitchOnKey(string plainPSK, string instcode, bool forceOnlineCheck, bool localReuse)
        {
            string tmpKey = "";
            ActivationKey aKey = new ActivationKey();
            aKey.PSK = plainPSK;
            aKey.ModuleID = "mirage";
            aKey.Instcode = instcode;
            aKey.Lics = 2;
            aKey.AbsolutLics = false;
            aKey.Days = 1;
            aKey.AbsolutDays = false;
            aKey.ExpDate = aKey.getKeyTypeCode(ActivationKey.KEYTYPE_TAMPERDETECTIONOFF);
            aKey.Demo = 0;
            aKey.WebActivation = 3;
            aKey.ForceOnlineCheck = forceOnlineCheck;
            aKey.LocalReuse = localReuse;
            aKey.IsSerial = false;
            aKey.Extra = 0;
            tmpKey = aKey.BuildKey();
            return tmpKey;
        }

        /// <summary>
        /// ExpDate code 106 under the reserved module name, with Days 0 and Lics 2.
        /// </summary>
        public string BuildTamperDetectionSwitchOffKey(string plainPSK, string instcode,bool forceOnlineCheck,bool localReuse)
        {
            string tmpKey = "";
            ActivationKey aKey = new ActivationKey();
            aKey.PSK = plainPSK;
            aKey.ModuleID = "mirage";
            aKey.Instcode = instcode;
            aKey.Lics = 2;
            aKey.AbsolutLics = false;
            aKey.Days = 0;
            aKey.AbsolutDays = false;
            aKey.ExpDate = aKey.getKeyTypeCode(ActivationKey.KEYTYPE_TAMPERDETECTIONOFF);
            aKey.Demo = 0;
            aKey.WebActivation = 3;
            aKey.ForceOnlineCheck = forceOnlineCheck;
            aKey.LocalReuse = localReuse;
            aKey.IsSerial = false;
            aKey.Extra = 0;
            tmpKey = aKey.BuildKey();
            return tmpKey;
        }

        /// <summary>
        /// An expiry date other than DateTime.MinValue wins over noOfDays: it is stored in ExpDate
        /// as a whole OLE Automation day number, with relative Days 0. Without a date, noOfDays is
        /// stored as an absolute day count. Lics is always absolute and is forced to 1 for yes/no
        /// modules. The empty Instcode makes BuildKey fill in its fixed substitute.
        /// </summary>
        public string BuildSerialKey(string plainPSK, bool isYesNoModule, string moduleID, int noOfLics, int noOfDays, DateTime expiryDate,bool localReuse)
        {
            string key = "";
            int days;
            bool absDays;
            Int32 ed = 0;

            if (expiryDate != DateTime.MinValue)
            {
				days = 0;
				absDays = false;
				ed = (int)expiryDate.ToOADate();
			}
			else
			{
				days = noOfDays;
				absDays = true;
				ed = 0;
            }

            int lics = noOfLics;
            if (isYesNoModule) lics = 1;
            ActivationKey aKey = new ActivationKey();
            aKey.PSK = plainPSK;
            aKey.ModuleID = moduleID;
            aKey.Instcode = "";
            aKey.Lics = lics;
            aKey.AbsolutLics = true;
            aKey.Days = days;
            aKey.AbsolutDays = absDays;
            aKey.ExpDate = ed;
            aKey.Demo = 0;
            aKey.WebActivation = 1;
            aKey.ForceOnlineCheck = false;
            aKey.LocalReuse = localReuse;
            aKey.IsSerial = true;
            aKey.Extra = 0;
            key = aKey.BuildKey();
            return key;
        }

        /// <summary>
        /// demoType controls Lics rather than Demo: unchanged gives 0, no gives -1, yes gives 1,
        /// and an unknown value is logged and leaves 0. removeTimeLimitiation goes into the Demo
        /// field as 1 or 0.
        /// </summary>
        public string BuildAdditionalLicsForYesNoModKey(string plainPSK, string moduleID, string instcode, int demoType, int noOfDays, DateTime expiryDate, bool removeTimeLimitiation, bool forceOnlineCheck)
        {
            string key = "";
            int ed = 0;
            if (expiryDate != DateTime.MinValue)
            {
                ed = (int)expiryDate.ToOADate();
            }
            else { ed = 0; }
            int lics = 0;
            int rm;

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
                    log.Warn("Unknown DemoType " + demoType + " for creating a key for a YesNo-Module.");
                    break;

            }

            if (removeTimeLimitiation)
            {
                rm = 1;
            }
            else
            {
                rm = 0;
            }

            ActivationKey aKey = new ActivationKey();
            aKey.PSK = plainPSK;
            aKey.ModuleID = moduleID;
            aKey.Instcode = instcode;
            aKey.Lics = lics;
            aKey.AbsolutLics = false;
            aKey.Days = noOfDays;
            aKey.AbsolutDays = false;
            aKey.ExpDate = ed;
            aKey.Demo = rm;
            aKey.WebActivation = 3;
            aKey.ForceOnlineCheck = forceOnlineCheck;
            aKey.LocalReuse = true;
            aKey.IsSerial = false;
            aKey.Extra = 0;
            key = aKey.BuildKey();
            return key;
        }

        /// <summary>
        /// Lics and Days are relative counts; removeTimeLimitiation is stored in the Demo field as
        /// 1 or 0, and an expiry date becomes an OLE Automation day number.
        /// </summary>
        public string BuildAdditionalLicsKey(string plainPSK, string moduleID, string instcode, int noOfLics, int noOfDays, DateTime expiryDate,bool removeTimeLimitiation,bool forceOnlineCheck)
        {
			string key = "";
			int ed = 0;
			if (expiryDate != DateTime.MinValue)
			{
				ed = (int)expiryDate.ToOADate();
			}
			else { ed = 0; }
            int rm;

            if (removeTimeLimitiation)
            {
                rm = 1;
            }
            else
            {
                rm = 0;
            }
			ActivationKey aKey = new ActivationKey();
			aKey.PSK = plainPSK;
			aKey.ModuleID = moduleID;
			aKey.Instcode = instcode;
			aKey.Lics = noOfLics;
			aKey.AbsolutLics = false;
			aKey.Days = noOfDays;
			aKey.AbsolutDays = false;
			aKey.ExpDate = ed;
			aKey.Demo = rm;
			aKey.WebActivation = 3;
			aKey.ForceOnlineCheck = forceOnlineCheck;
			aKey.LocalReuse = true;
			aKey.IsSerial = false;
			aKey.Extra = 0;
			key = aKey.BuildKey();
			return key;

        }

		/// <summary>
		/// ExpDate code 101 under the reserved module name marks copy protection; instCodeType goes
		/// into Lics, and 0 makes KeyType report copy-unprotect instead.
		/// </summary>
		public string BuildCopyProtectionKey(string plainPSK, int instCodeType, string instCode)
		{
			string key = "";
			ActivationKey aKey = new ActivationKey();
			aKey.PSK = plainPSK;
			aKey.ModuleID = "mirage";
			aKey.Instcode = instCode;
			aKey.Lics = instCodeType;
			aKey.AbsolutLics = false;
			aKey.Days = 0;
			aKey.AbsolutDays = false;
			aKey.ExpDate = 101;
			aKey.Demo = 0;
			aKey.WebActivation = 3;
			aKey.ForceOnlineCheck = false;
			aKey.LocalReuse = false;
			aKey.IsSerial = false;
			aKey.Extra = 0;
			key = aKey.BuildKey();
			return key;

		}

        /// <summary>
        /// Demo 1 with WebActivation 2 and ExpDate 0, so KeyType reports a standard key; the empty
        /// Instcode is replaced by BuildKey.
        /// </summary>
        public string BuildUnlockKeyWoCP(string plainPSK, string moduleID, bool forceOnlineCheck)
		{
			string key = "";

			ActivationKey aKey = new ActivationKey();
			aKey.PSK = plainPSK;
            aKey.ModuleID = moduleID;
			aKey.Instcode = "";
			aKey.Lics = 0;
			aKey.AbsolutLics = false;
			aKey.Days = 0;
			aKey.AbsolutDays = false;
			aKey.ExpDate = 0;
			aKey.Demo = 1;
			aKey.WebActivation = 2;
			aKey.ForceOnlineCheck = forceOnlineCheck;
			aKey.LocalReuse = true;
			aKey.IsSerial = false;
			aKey.Extra = 0;
			key = aKey.BuildKey();
			return key;

		}

        /// <summary>
        /// Days carries the key-type constant (7 without a module, 8 with one) and Extra is 1,
        /// which is exactly what get_KeyType checks. The action is stored in Lics. Any action other
        /// than switch-off or freeze is treated as switch-on, and only that branch uses endDate,
        /// setting AbsolutDays when a date is given.
        /// </summary>
        public string BuildVerificationKey(string plainPSK, string moduleID, string instcode, int verificationAction, DateTime endDate, bool forceOnlineCheck)
        {
            string key = "";

            string mdlID;
            int days;
            if (String.IsNullOrEmpty(moduleID))
            {
                mdlID = "mirage";
                days = ActivationKey.KEYTYPE_LICENCEVERIFICATION;
            }
            else
            {
                mdlID = moduleID;
                days = ActivationKey.KEYTYPE_MODULEVERIFICATION;
            }

            int lics;
            bool bAbs = false;
            int ed = 0;
            switch (verificationAction)
            {
                case VERIFICATIONKEYACTION_SWITCHOFF:
                    lics = 0;
                    break;

                case VERIFICATIONKEYACTION_FREEZE:
                    lics = 2;
                    break;

                default: //VERIFICATIONKEYACTION_SWITCHON
                    lics = 1;
                    if (endDate != DateTime.MinValue)
                    {
                        bAbs = true;
                        ed = (int)endDate.ToOADate();
                    }
                    else
                    {
                        bAbs = false;
                        ed = 0;
                    }
                    break;

            }
            ActivationKey aKey = new ActivationKey();
            aKey.PSK = plainPSK;
            aKey.ModuleID = mdlID;
            aKey.Instcode = instcode;
            aKey.Lics = lics;
            aKey.AbsolutLics = false;
            aKey.Days = days;
            aKey.AbsolutDays = bAbs;
            aKey.ExpDate = ed;
            aKey.Demo = 0;
            aKey.WebActivation = 3;
            aKey.ForceOnlineCheck = forceOnlineCheck;
            aKey.LocalReuse = true;
            aKey.IsSerial = false;
            aKey.Extra = 1;
            key = aKey.BuildKey();
            return key;
        }

		/// <summary>
		/// Returns -1 when ExtractKey reports a wrong length or a checksum mismatch; otherwise
		/// returns the KeyType of the decoded fields.
		/// </summary>
		public int GetKeyType(string key, string plainPSK)
		{
			int keyType = -1;
			ActivationKey aKey = new ActivationKey();
			int rc = aKey.ExtractKey(key, plainPSK);
			if (rc == 0)
			{
				keyType = aKey.KeyType;
			}
			return keyType;
		}

	}
}
