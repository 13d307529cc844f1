/*
 * Builds and reads 30-character activation keys that carry a module ID, an Instcode, licence and
 * day counts, an expiry date or special-purpose code, and a set of status flags. BuildKey turns
 * each field into fixed-width base-62 text over the alphabet 0-9, a-z, A-Z and interleaves the
 * pieces with random filler in a fixed order. It then wraps the result in a two-character
 * MD5-derived checksum, shifts every character by a key stream taken from CodedPSK, and splits the
 * output into dash-separated blocks. ExtractKey reverses these steps with the same PSK and fills
 * the public properties back in. The description methods then turn the decoded values into English
 * text or into localized label/value pairs. PSK must be set before BuildKey, because CodedPSK
 * derives the key stream from it on every read.
 */
using SelvaLix.Impl;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SelvaLix.service
{
    public class ActivationKey
    {
        /// <summary>
        /// Key to activate Standard
        /// </summary>
        public const int KEYTYPE_STANDARD = 0;
        /// <summary>
        /// Key to lock by protecting
        /// </summary>
        public const int KEYTYPE_COPYPROTECT = 1;
        /// <summary>
        /// Key to remove copy protection
        /// </summary>
        public const int KEYTYPE_COPYUNPROTECT = 2;
        /// <summary>
        /// Key to reset local run number.
        /// </summary>
        public const int KEYTYPE_RESETLOCALRUNNO = 3;
        /// <summary>
        /// Key to reset global run number.
        /// </summary>
        public const int KEYTYPE_RESETGLOBALRUNNO = 4;
        /// <summary>
        /// Key to activate Tamper Detection
        /// </summary>
        public const int KEYTYPE_TAMPERDETECTIONON = 5;
        /// <summary>
        /// Key to deactivate Tamper Detection
        /// </summary>
        public const int KEYTYPE_TAMPERDETECTIONOFF = 6;
        /// <summary>
        /// Key to set verification of licence
        /// </summary>
        public const int KEYTYPE_LICENCEVERIFICATION = 7;
        /// <summary>
        /// Key to set verification of a module
        /// </summary>
        public const int KEYTYPE_MODULEVERIFICATION = 8;

        // states of licence or module verification are defined as follows:
        public const int VERIFICATIONKEYACTION_SWITCHOFF = 0;
        /// <summary>
        /// For licence and module verification keys, these states are carried in Lics rather than a
        /// licence count; both description methods map 0, 1 and 2 to text and show any other value
        /// as "????".
        /// </summary>
        public const int VERIFICATIONKEYACTION_SWITCHON = 1;
        public const int VERIFICATIONKEYACTION_FREEZE = 2;

        /// <summary>
        /// Symbol to visually block key string
        /// </summary>
        public const string KEYBLOCKSEPARATOR = "-";

        /// <summary>
        /// Characters in keystring that could be interpreted in failing way.
        /// </summary>
        public const string PROBLEMATIC_CHARS_IN_KEY = "oO0lI";

        /// <summary>
        /// Module type code of a Yes/No module
        /// </summary>
        private const int MODULETYPE_YESNO = 4;

        /// <summary>
        /// The logger is shared by all instances and takes the declaring type's name, so the
        /// setters' clamping and skipped-character warnings appear under this class.
        /// </summary>
        private static log4net.ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// One cryptographic generator is shared by every instance; GetRandomNumber locks on it so
        /// concurrent callers draw from it one at a time.
        /// </summary>
        private static readonly System.Security.Cryptography.RandomNumberGenerator getrandom = System.Security.Cryptography.RandomNumberGenerator.Create();

        /// <summary>
        /// Returns the keytype for this key as one of the defined constants
        /// </summary>
        public int KeyType
        {
            // Copy protection and unprotection share the encoded code 101 in ExpDate, and the
            // direction is decided afterwards by Lics: zero Lics turns KEYTYPE_COPYPROTECT into
            // KEYTYPE_COPYUNPROTECT.
            get
            {
                int ret = get_KeyType(ModuleID, ExpDate, Extra, Days);
                if (ret == KEYTYPE_COPYPROTECT && Lics == 0) ret = KEYTYPE_COPYUNPROTECT;
                return ret;
            }
        } // Property KeyType

        /// <summary>
        /// Returns the pre shared key in coded form.
        /// </summary>
        public string CodedPSK
        {
            // PSK is written as hex, one character per hex group, and then XOR-ed byte by byte
            // with the repeating constant; for example PSK "AB" gives "4142", and XOR with "B3F5"
            // gives "F2B7". The result is the code string that Encode09azAZ and Decode09azAZ walk
            // through.
            get
            {
                string sHex = StringToHex2String(PSK);
                sHex = CodeDecode(sHex, "B3F5AA23");
                return sHex;
            }
        } // Property CodedPSK

        // ModuleID
        private string fModuleID = "";

            /// <summary>
            /// Returns the modulestring.
            /// Automatically upsizes to upper case and does not allow
            /// invalid characters
            /// </summary>
            public string ModuleID
            {
                get
                {
                    return fModuleID;
                }
                set
                {
                    // Trims the value, drops every character outside 0-9, a-z, A-Z, keeps the
                    // first six valid ones and uppercases them; " ab-c1234 " becomes "ABC123" and
                    // logs warnings for '-' and '4'. A null value throws at Trim.
                    string tmp = value.Trim();
                    string newModuleID = "";
                    for (int i = 0; i < tmp.Length; i++)
                    {
                        if (GetNrOf09azAZ(tmp[i]) < 0)
                        {
                            log.Warn("Ignoring invalid character " + tmp[i].ToString() + " at setting ModuleID for Key.");
                        }
                        else
                        {
                            if (newModuleID.Length < 6)
                            {
                                newModuleID += tmp[i].ToString();
                            }
                            else
                            {
                                log.Warn("Ignoring character " + tmp[i].ToString() + " at setting ModuleID for Key. Only 6 characters are allowed!");
                            }
                        }
                    }
                    fModuleID = newModuleID.ToUpper();
                }
            }

        // Instcode
        private string fInstcode = "";
            /// <summary>
            /// Returns the Instcode.
            /// Automatically upsizes to upper case and does not allow
            /// invalid characters. Only a 8 character Instcode is allowed.
            /// One single empty string as Instcode is allowed as welll
            /// </summary>
            public string Instcode
            {
                get
                {
                    return fInstcode;
                }
                set
                {
                    // Only an empty value or exactly eight characters is accepted, after trimming
                    // and uppercasing; the loop accepts any of the 62 letters and digits, and
                    // anything else throws before the field changes.
                    string tmp = value.Trim().ToUpper();
                    if ((String.IsNullOrEmpty(tmp)) || (tmp.Length == 8))
                    {
                        for (int i = 0; i < tmp.Length; i++)
                        {
                            if (GetNrOf09azAZ(tmp[i]) < 0)
                            {
                                throw new Exception("Instcode to set contains invalid non-hex character '" + tmp[i].ToString() + "'");
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("Instcode to set has to contain 8 hex characters");
                    }
                    fInstcode = tmp;
                }
            }

        // Lics
        private int fLics = 0;
            /// <summary>
            /// Returns or sets theno of lics.
            /// -1..1 for Yes/No module or 0..999 for normal modules are intended.
            /// Values are limited to the range -23327..23328.
            /// </summary>
            public int Lics
            {
                get
                {
                    return fLics;
                }
                set
                {
                    // Out-of-range values are clamped and logged, not rejected, so 30000 is stored
                    // as 23328; this keeps the magnitude well under the 32767 that GetAddValueEx
                    // can encode.
                    if (value < -23327)
                    {
                        fLics = -23327;
                        log.Warn(value.ToString() + " underruns the minimum value of -23327. Using the minimum value...");
                    }
                    else if (value > 23328)
                    {
                        fLics = 23328;
                        log.Warn(value.ToString() + " exceeds the maximum value of 23328. Using the maximum value...");
                    }
                    else
                    {
                        fLics = value;
                    }
                }
            }

        /// <summary>
        /// If Lics value is Absolut
        /// </summary>
        public bool AbsolutLics = false;

        // Days
        private int fDays = 0;
            /// <summary>
            /// Returns or sets number of days to extend,
            /// -999..999 are intended.
            /// Values are limited to the range -23327..23328.
            /// </summary>
            public int Days
            {
                get
                {
                    return fDays;
                }
                set
                {
                    // Clamped the same way as Lics. For verification keys this field carries the
                    // key type (7 or 8) instead of a day count, which get_KeyType reads.
                    if (value < -23327)
                    {
                        fDays = -23327;
                        log.Warn(value.ToString() + " underruns the minimum value of -23327. Using the minimum value...");
                    }
                    else if (value > 23328)
                    {
                        fDays = 23328;
                        log.Warn(value.ToString() + " exceeds the maximum value of 23328. Using the maximum value...");
                    }
                    else
                    {
                        fDays = value;
                    }
                }
            }

        /// <summary>
        /// If Days valu is Absolut
        /// </summary>
        public bool AbsolutDays = false;
        /// <summary>
        /// New expiry date for this module.
        /// Date as OADate (see Help topics about OADate)
        /// Can address dates within period 12/30/1899..31.12.9999
        /// Use DateTime.FromOADate to get the date.
        /// </summary>
        public int ExpDate = 0;

        /// <summary>
        /// Backing field for Demo; ExtractKeyData23 writes the decoded two status bits into it by
        /// ref, so the decoded value does not pass through the 0..2 check in the setter.
        /// </summary>
        private int fDemo = 0;
            /// <summary>
            /// Demo value
            /// 0 = unchanged
            /// 1 = no Demo
            /// 2 = unlimited Demo usage
            /// </summary>
            public int Demo
            {
                get
                {
                    return fDemo;
                }
                set
                {
                    // The range 0..2 is enforced when the value is set. GetStatusEx would accept
                    // up to 3, because it has two bits for the value.
                    if (value < 0 || value > 2)
                    {
                        throw new Exception("Invalid Demo value " + value.ToString() + " for building a key");
                    }
                    fDemo = value;
                }
            }

        /// <summary>
        /// Backing field for WebActivation, filled directly from status bits 2 and 3 during
        /// extraction.
        /// </summary>
        private int fWebActivation = 0;
            /// <summary>
            /// Web Activation value
            /// 0 = no need for activation
            /// 1 = Web activation required
            /// 2 = Web Activation done, no further activation need
            /// 3 = Do not change Web Activation Status, just reset it to normal
            /// </summary>
            public int WebActivation
            {
                get
                {
                    return fWebActivation;
                }
                set
                {
                    // Any value 0..3 fits the two status bits that GetStatusEx reserves; other
                    // values throw here before a key can be built.
                    if (value < 0 || value > 3)
                    {
                        throw new Exception("Invalid WebActivation value " + value.ToString() + " for building a key");
                    }
                    fWebActivation = value;
                }
            }

        /// <summary>
        /// Value to enforce an online check to be done
        /// </summary>
        public bool ForceOnlineCheck = false;

        /// <summary>
        /// Value to set if key code has no use limit on same system
        /// </summary>
        public bool LocalReuse = false;

        /// <summary>
        /// Value that marks a key as only executable on system with Instcode
        /// </summary>
        public bool IsSerial = false;

        /// <summary>
        /// Value to allow alternative tries
        /// </summary>
        public bool AllowAlternativeTries = true;

        /// <summary>
        /// Receives status bits 5 and 6 on extraction; BuildKey always writes 0 into these bits,
        /// and the key type is worked out from ModuleID, ExpDate, Extra and Days instead.
        /// </summary>
        private int xKeytype = 0;
        /// <summary>
        /// Backing field for Extra, written by ref from status bits 9 and 10 during extraction.
        /// </summary>
        private int fExtra = 0;
        /// <summary>
        /// Extra Flags in key
        /// </summary>
        public int Extra
        {
            get
            {
                return fExtra;
            }
            set
            {
                // Only the low two bits are kept because the status word has two bits for this
                // value; setting 5 stores 1. A value of 1 is what get_KeyType treats as a
                // verification key.
                fExtra = (value & 3);
            }
        }

        /// <summary>
        /// value to show if extraction/build was successful
        /// </summary>
        public bool ok = false;

        /// <summary>
        /// Returns a random number between 0 and seed (exclusive)
        /// </summary>
        /// <param name="seed"></param>
        /// <returns></returns>
        public static int GetRandomNumber(int seed)
        {
            // Negative bounds throw, and a bound of zero returns 0 without touching the generator,
            // so no modulo by zero happens below.
            if (seed < 0)
            {
                throw new ArgumentOutOfRangeException("seed");
            }
            if (seed == 0)
            {
                return 0;
            }
            // Rejection sampling: limit is the largest multiple of seed that fits in a uint, and
            // draws at or above it are discarded so every remainder is equally likely. For seed
            // 10, uint.MaxValue % 10 is 5, so limit is 4294967290 and the six values from there up
            // are redrawn.
            lock (getrandom)
            {
                byte[] buffer = new byte[4];
                uint limit = uint.MaxValue - (uint.MaxValue % (uint)seed);
                uint rnd;
                do
                {
                    getrandom.GetBytes(buffer);
                    rnd = BitConverter.ToUInt32(buffer, 0);
                } while (rnd >= limit);
                return (int)(rnd % (uint)seed);
            }
        }


        /// <summary>
        /// value to save the key string given to extract
        /// </summary>
        public string TheKey = "";
        /// <summary>
        /// Extract a key into an activationkey object
        /// </summary>
        /// <param name="sKey"></param>
        /// <param name="sPlainPSK">The shared secret key for extraction purpose.</param>
        /// <returns>Returns 0 if successful
        ///        -2 if the checksum does not match
        /// 		 -3 if invalid key size</returns>
        public int ExtractKey(string sKey, string sPlainPSK)
		{
			// The raw input, dashes included, is kept for the description methods, and the PSK
			// given here replaces the current one, so CodedPSK and any later BuildKey use it too.
			TheKey = sKey;
            PSK = sPlainPSK;

            int iRet = 0;
			// Dashes, spaces and any other non-alphanumeric characters are stripped first; exactly
			// 30 characters must remain, which is the 28 data characters plus the two checksum
			// characters that BuildKey produces.
			string tmpKey = Fit09azAZ(sKey);
			if(tmpKey.Length == 30)
			{
				iRet = ExtractKeyData23(tmpKey);
			}
			else
			{
				iRet = -3;
			}

			// ok records whether extraction succeeded, and both description methods return an
			// empty result while it is false.
			if(iRet >= 0)
			{
				ok = true;
			}
			else
			{
				ok = false;
			}
			return iRet;
		} // Function ExtractKey


		/// <summary>
		/// Extracts the data of a cleaned 30 character key.
		/// Returns 0 if successful, -2 if the checksum does not match.
		/// </summary>
		/// <param name="tmpKey"></param>
		/// <returns></returns>
		public int ExtractKeyData23(string tmpKey)
		{
			int iRet = 0;

            // The shift cipher is undone with the same key stream that Encode09azAZ used; a wrong
            // PSK still gives 30 characters, but the checksum below will almost surely not match.
            string o = Decode09azAZ(tmpKey, CodedPSK);

			// BuildKey puts checksum character 1 first and checksum character 0 last, so
			// last+first restores the checksum in its original order before the outer two
			// characters are cut away.
			string chk1 = o[o.Length - 1].ToString() + o[0].ToString();
			o = o.Substring(1, o.Length - 2);

			// The checksum is recomputed over the 28 inner characters, which include the random
			// filler, and on a mismatch no field is changed and -2 is returned.
			string chk2 = GetChecksumEx(o);
			if(chk1 != chk2)
			{
				iRet = -2;
			}
			if(iRet >= 0)
			{
				// The six module characters sit at positions 18, 6, 2, 9, 27 and 22, mirroring the
				// order in BuildKey. FitModuleID strips the left-padding zeros that GetModuleIDEx
				// added, so a ModuleID that itself starts with '0' comes back without those zeros.
				ModuleID = FitModuleID(o[18].ToString() + o[6].ToString() + o[2].ToString() + o[9].ToString() + o[27].ToString() + o[22].ToString());

				// Positions 23, 10, 12, 20, 15 and 17 hold the two three-character halves of the
				// Instcode. For keys built by BuildKey each half is at most 0xFFFF and comes back
				// as four hex digits; a larger decoded value gives more digits, and the Instcode
				// setter then throws.
				Instcode = ReturnInstcodeEx(o[23].ToString() + o[10].ToString() + o[12].ToString() + 
											o[20].ToString() + o[15].ToString() + o[17].ToString());

				// Lics and Days are written by ref into their backing fields together with their
				// absolute flags, so the setters' clamping is not applied to decoded values.
				ReturnAddValueEx(o[21].ToString() + o[1].ToString() + o[11].ToString(), ref fLics, ref AbsolutLics);

				ReturnAddValueEx(o[26].ToString() + o[8].ToString() + o[7].ToString(), ref fDays, ref AbsolutDays);

				// Positions 5 and 16 hold the two-character status word that is unpacked into all
				// the flags. Positions 0, 3, 13, 19 and 25 carry only random filler and are never
				// read back.
				ReturnStatusEx(o[5].ToString() + o[16].ToString(), ref fDemo, ref fWebActivation, ref xKeytype,
					ref ForceOnlineCheck, ref LocalReuse, ref IsSerial, ref fExtra);

                // The three date characters come back as a plain integer: either an OADate day
                // number or one of the special codes 101 to 106 used by get_KeyType.
                ExpDate = ReturnMaxDateEx(o[24].ToString() + o[14].ToString() + o[4].ToString());
			}
			return iRet;
		}


		/// <summary>
		/// Builds the key string from the current values.
		/// </summary>
		/// <returns></returns>
		public string BuildKey()
		{
			string key = "";
			// Each field becomes fixed-width base-62 text: module 6, Instcode 6, Lics 3, Days 3,
			// date 3, status 2 and random 5 characters, 28 in total.
			string sModule = GetModuleIDEx(ModuleID);
			// An empty Instcode is replaced on the object itself, so after BuildKey the Instcode
			// property holds the placeholder from GetEmptyInstCode instead of an empty string.
			if(String.IsNullOrEmpty(Instcode))
			{
				Instcode = GetEmptyInstCode();
			}
			string sInstcode = GetInstcodeEx(Instcode);
			string sLics = GetAddValueEx(Lics, AbsolutLics);
            string sDays = GetAddValueEx(Days, AbsolutDays);
            string sDate = GetMaxDateEx(ExpDate);
			// The keytype bits are always 0 here; the special key kinds are expressed through
			// ModuleID, ExpDate, Extra and Days.
			string sStatus = GetStatusEx(Demo, WebActivation, 0,
				ForceOnlineCheck, LocalReuse, IsSerial, Extra);

			// The bound 916132830 keeps the random number within five base-62 digits, because 62^5
			// is 916132832. Each new key therefore differs even when all fields are the same,
			// which also changes the checksum.
			string sRandom = GetRandomEx(916132830);

			// The 28 characters are interleaved in a fixed order that ExtractKeyData23 reads back
			// by index. For example, module character 0 goes to position 18 and the first random
			// character to position 0, so both methods must be changed together.
			string toEncode = sRandom.Substring(2, 1) + sLics.Substring(1, 1) + sModule.Substring(2, 1) + sRandom.Substring(1, 1) + sDate.Substring(2, 1) + sStatus.Substring(0, 1) 
				+ sModule.Substring(1, 1) + sDays.Substring(2, 1) + sDays.Substring(1, 1) + sModule.Substring(3, 1)

				+ sInstcode.Substring(1, 1) + sLics.Substring(2, 1) + sInstcode.Substring(2, 1)

				+ sRandom.Substring(3, 1) + sDate.Substring(1, 1) + sInstcode.Substring(4, 1) + sStatus.Substring(1, 1) + sInstcode.Substring(5, 1)

				+ sModule.Substring(0, 1) + sRandom.Substring(4, 1) + sInstcode.Substring(3, 1) 

				+ sLics.Substring(0, 1) + sModule.Substring(5, 1) + sInstcode.Substring(0, 1)

				+ sDate.Substring(0, 1) + sRandom.Substring(0, 1) + sDays.Substring(0, 1) + sModule.Substring(4, 1);

			// The checksum covers the interleaved plain text, before encoding; its two characters
			// are placed at the outer ends so that the decoder can strip them without knowing the
			// layout inside.
			string sChk = GetChecksumEx(toEncode);
			toEncode = sChk.Substring(1, 1) + toEncode + sChk.Substring(0, 1);

            // The 30 characters are shifted with the PSK key stream and then grouped as five
            // blocks of five, separated by four dashes, which ExtractKey strips again.
            key = Encode09azAZ(toEncode, CodedPSK);
			key = KeyBlock(key, 5);
			return key;
		}


        /// <summary>
        /// Get list of strings to describe what the key is for
        /// </summary>
        /// <returns></returns>
        public List<string> getKeyDescription()
        {
            List<string> li = new List<string>();

			// Nothing is described until an ExtractKey call has succeeded; otherwise the list
			// stays empty.
			if(ok)
			{
                string sInstcode = string.Empty;
                // The placeholder that BuildKey inserts for an empty Instcode is XOR of zeros with
                // this constant, so it equals the constant itself and is reported as universal
                // just like an empty Instcode.
                if (string.IsNullOrEmpty(Instcode) || Instcode == "B3F5AA23")
                {
                    sInstcode = "This is an Universal key - applyable on all systems";
                }
                else
                {
                    sInstcode = string.Format("This key in applyable only on system with Instcode {0}", Instcode);
                }
                string sLocalReuse = string.Empty;
                if (LocalReuse)
                {
                    sLocalReuse = "This key can be unlimited used on the same system.";
                }
                else
                {
                    sLocalReuse = "This key can only be used once on the same system.";
                }

                string sVerStat = string.Empty;
                // Lics is compared against the verification states for every key kind, but
                // sVerStat is only used by the verification branch below.
                if (Lics == VERIFICATIONKEYACTION_SWITCHOFF)
                {
                    sVerStat = "Off";
                }
                else if (Lics == VERIFICATIONKEYACTION_SWITCHON)
                {
                    sVerStat = "Ongoing Verification";
                }
                else if (Lics == VERIFICATIONKEYACTION_FREEZE)
                {
                    sVerStat = "License locked";
                }
                else 
                {
                    sVerStat = "????";
                }

                string sForceOnlineCheck = string.Empty;
                if (ForceOnlineCheck)
                {
                    sForceOnlineCheck = "This key has to checked online!";
                }
                else
                {
                    sForceOnlineCheck = "(No online check required.)";
                }


                // The KeyType property already splits copy-protect by Lics, but the branch checks
                // Lics again to choose the text, so both labels are handled in one case.
                switch (KeyType)
                {
                    case KEYTYPE_COPYPROTECT:
                    case KEYTYPE_COPYUNPROTECT:
                        if (Lics > 0)
                        {
                            li.Add(string.Format("Activation Key {0} is to switch on Copy protection type {1} on system with Instcode {2}.", TheKey, Lics, Instcode));
                        }
                        else
                        {
                            li.Add(string.Format("Activation Key {0} is to switch off Copy protection on system with Instcode {1}.", TheKey, Instcode));
                        }
                        break;
                    case KEYTYPE_RESETLOCALRUNNO:
                        li.Add(string.Format("Activation Key {0} is for Tamper Detection to reset the local Run Number.", TheKey));
                        li.Add(sLocalReuse);
                        li.Add(sForceOnlineCheck);
                        li.Add(sInstcode);
                        break;
                    case KEYTYPE_RESETGLOBALRUNNO:
                        li.Add(string.Format("Activation Key {0} is for Tamper Detection to reset the global Run Number within {1} days.", TheKey, Days));
                        li.Add(sLocalReuse);
                        li.Add(sForceOnlineCheck);
                        li.Add(sInstcode);
                        break;
                    case KEYTYPE_TAMPERDETECTIONON:
                        li.Add(string.Format("Activation Key {0} is for activating Tamper Detection.", TheKey));
                        li.Add(sLocalReuse);
                        li.Add(sForceOnlineCheck);
                        li.Add(sInstcode);
                        break;
                    case KEYTYPE_TAMPERDETECTIONOFF:
                        li.Add(string.Format("Activation Key {0} is for deactivating Tamper Detection.", TheKey));
                        li.Add(sLocalReuse);
                        li.Add(sForceOnlineCheck);
                        li.Add(sInstcode);
                        break;

                    case KEYTYPE_LICENCEVERIFICATION:
                    case KEYTYPE_MODULEVERIFICATION:
                        // Both verification kinds share one case; ModuleID is shown only for
                        // module verification, because licence verification keys always carry the
                        // module "mirage".
                        if (KeyType == KEYTYPE_MODULEVERIFICATION)
                        {
                            li.Add(string.Format("Activation Key {0} is to set Verification of Module {1} to State {2}.", TheKey, ModuleID, sVerStat));
                        }
                        else
                        {
                            li.Add(string.Format("Activation Key {0} is to set Verification of Licence to State {1}.", TheKey, sVerStat));
                        }

                        // For verification keys the absolute flag of Days marks that ExpDate holds
                        // the end of verification; ExpDate 0 means that date is not changed.
                        if (AbsolutDays)
                        {
                            if (ExpDate > 0)
                            {
                                li.Add(string.Format("End of Verification is set to {0}.", DateTime.FromOADate(Convert.ToDouble(ExpDate))));
                            }
                            else
                            {
                                li.Add(string.Format("End of Verification stays unchanged."));
                            }
                        }
                        li.Add(sLocalReuse);
                        li.Add(sForceOnlineCheck);
                        li.Add(sInstcode);
                        break;
                    default:
                         string stmpLics = string.Empty;
                         // Zero Lics is shown as "none" only when it is relative; an absolute zero
                         // is a real setting and is printed as "0 (absolute)".
                         if (Lics == 0 && !AbsolutLics)
                        {
                            stmpLics = "none";
                        }
                        else
                        {
                            stmpLics = string.Format("{0}{1}", Lics, AbsolutLics ? " (absolute)" : string.Empty);
                        }
                        // The same Lics value is also read as a yes/no module setting, -1, 0 or 1,
                        // because this method does not know the module type; any other value is
                        // shown with "???" prefixed.
                        string stmpYesNoModul = string.Format("??? {0}", Lics);
                        if (Lics == -1) stmpYesNoModul = "no";
                        if (Lics == 0) stmpYesNoModul = "unchanged";
                        if (Lics == 1) stmpYesNoModul = "yes";

                        string stmpDate = string.Empty;
                        // ExpDate is an OADate day count, so 1 is 31 Dec 1899 and 0 means no new
                        // expiry date.
                        if (ExpDate > 0)
                        {
                            stmpDate = string.Format("{0}", DateTime.FromOADate(Convert.ToDouble(ExpDate)));
                        }
                        else
                        {
                            stmpDate = "unchanged";
                        }

                        string sDays = string.Empty;
                        if (Days == 0 && !AbsolutDays)
                        {
                            sDays = "none";
                        }
                        else
                        {
                            sDays = string.Format("{0}{1}", Days, AbsolutDays ? " (absolute)" : string.Empty);
                        }

                        string sActivation = string.Empty;
                        switch (WebActivation)
                        {
                            case 0: sActivation = "none"; break;
                            case 1: sActivation = "required"; break;
                            case 2: sActivation = "done"; break;
                            case 3: sActivation = "Unchanged"; break;
                        }

                        li.Add(string.Format("Activation Key {0} is {2}for Module {1}.", TheKey, ModuleID, IsSerial ? "a Serial " : string.Empty));
                        li.Add(string.Format("Licences {0} or {1} for Yes/no Module.", stmpLics, stmpYesNoModul));

                        li.Add(sLocalReuse);
                        li.Add(sForceOnlineCheck);

                        if (Demo == 0)
                        {
                            li.Add("Demoversion stays unchanged");
                        }
                        else if (Demo == 1)
                        {
                            li.Add("Demoversion is set to NO (Removes time limitation)");
                        }
                        else // (Demo == 2)
                        {
                            li.Add("Demoversion is set to YES (Removes time limitation)");
                        }

                        li.Add(string.Format("New expiry date: {0}.", stmpDate));
                        li.Add(string.Format("No of Days: {0}.", sDays));
                        li.Add(string.Format("Activation: {0}.", sActivation));
                        li.Add(sInstcode);

                        break;
                }
			}
			return li;
        }


        /// <summary>
        /// Get list of strings to describe what the key is for - for use in applications
        /// </summary>
        /// <returns></returns>
        public Dictionary <string, string > getKeyDescriptionForGUI(ProjectXML pxml, string language)
        {
            Dictionary <string,string >  li = new Dictionary <string,string > ();

			// Returns label/value pairs with localized labels. Dictionary.Add throws if two label
			// IDs resolve to the same text in the chosen language.
			if(ok)
			{
                string sInstcode = string.Empty;
                // Same universal-key test as getKeyDescription: an empty Instcode or the
                // placeholder from GetEmptyInstCode.
                if (string.IsNullOrEmpty(Instcode) || Instcode == "B3F5AA23")
                {
                    sInstcode = LanguageCollection.getTextForID(language, 4052);
                }
                else
                {
                    sInstcode = LanguageCollection.getTextForID(language, 4053, Instcode);
                }
                string sLocalReuse = string.Empty;
                if (LocalReuse)
                {
                    sLocalReuse = LanguageCollection.getTextForID(language, 4054);
                }
                else
                {
                    sLocalReuse = LanguageCollection.getTextForID(language, 4055);
                }

                string sForceOnlineCheck = string.Empty;
                if (ForceOnlineCheck)
                {
                    sForceOnlineCheck = LanguageCollection.getTextForID(language, 4054);
                }
                else
                {
                    sForceOnlineCheck = LanguageCollection.getTextForID(language, 4055);
                }

                // The raw key type is used here, so copy unprotection arrives as
                // KEYTYPE_COPYPROTECT and is told apart by Lics inside the shared case.
                int keyType = get_KeyType(ModuleID, ExpDate, Extra, Days);
                switch (keyType)
                {
                    case KEYTYPE_COPYPROTECT:
                    case KEYTYPE_COPYUNPROTECT:
                        li.Clear();
                        li.Add(LanguageCollection.getTextForID(language, 4056), TheKey);
                        if (Lics > 0)
                        {
                            // For copy protection, Lics carries the protection type; the localized
                            // text gets it as its argument, and the key is the formatted label
                            // while the value is the Instcode text.
                            li.Add(string.Format(LanguageCollection.getTextForID(language, 4057, Lics.ToString()), new object[] { }), LanguageCollection.getTextForID(language, 4053, Instcode));
                        }
                        else
                        {
                            li.Add(string.Format(LanguageCollection.getTextForID(language, 4058), new object[] { }), LanguageCollection.getTextForID(language, 4053, Instcode));
                        }
                        break;
                    case KEYTYPE_RESETLOCALRUNNO:
                        li.Clear();
                        li.Add(LanguageCollection.getTextForID(language, 4056), TheKey);
                        li.Add(LanguageCollection.getTextForID(language, 4059), LanguageCollection.getTextForID(language, 4060));
                        li.Add(LanguageCollection.getTextForID(language, 4061), sLocalReuse);
                        li.Add(LanguageCollection.getTextForID(language, 4062), sForceOnlineCheck);
                        li.Add(LanguageCollection.getTextForID(language, 4063), sInstcode);
                        break;
                    case KEYTYPE_RESETGLOBALRUNNO:
                        li.Clear();
                        li.Add(LanguageCollection.getTextForID(language, 4056), TheKey);
                        li.Add(LanguageCollection.getTextForID(language, 4059), LanguageCollection.getTextForID(language, 4064));
                        li.Add(LanguageCollection.getTextForID(language, 4065), Days.ToString());
                        li.Add(LanguageCollection.getTextForID(language, 4061), sLocalReuse);
                        li.Add(LanguageCollection.getTextForID(language, 4062), sForceOnlineCheck);
                        li.Add(LanguageCollection.getTextForID(language, 4063), sInstcode);
                        break;
                    case KEYTYPE_TAMPERDETECTIONON:
                        li.Clear();
                        li.Add(LanguageCollection.getTextForID(language, 4056), TheKey);
                        li.Add(LanguageCollection.getTextForID(language, 4059), LanguageCollection.getTextForID(language, 4066));
                        li.Add(LanguageCollection.getTextForID(language, 4061), sLocalReuse);
                        li.Add(LanguageCollection.getTextForID(language, 4062), sForceOnlineCheck);
                        li.Add(LanguageCollection.getTextForID(language, 4063), sInstcode);
                        break;
                    case KEYTYPE_TAMPERDETECTIONOFF:
                        li.Clear();
                        li.Add(LanguageCollection.getTextForID(language, 4056), TheKey);
                        li.Add(LanguageCollection.getTextForID(language, 4059), LanguageCollection.getTextForID(language, 4067));
                        li.Add(LanguageCollection.getTextForID(language, 4061), sLocalReuse);
                        li.Add(LanguageCollection.getTextForID(language, 4062), sForceOnlineCheck);
                        li.Add(LanguageCollection.getTextForID(language, 4063), sInstcode);
                        break;

                    case KEYTYPE_LICENCEVERIFICATION:
                    case KEYTYPE_MODULEVERIFICATION:
                        li.Clear();
                        li.Add(LanguageCollection.getTextForID(language, 4056), TheKey);
                        if (keyType == KEYTYPE_MODULEVERIFICATION)
                        {
                            li.Add(LanguageCollection.getTextForID(language, 4068), string.Format("{0} - {1}", ModuleID, pxml.getModuleNameByID(ModuleID)));
                        }

                        string sVerStat = string.Empty;
                        if (Lics == VERIFICATIONKEYACTION_SWITCHOFF)
                        {
                            sVerStat = LanguageCollection.getTextForID(language, 4069);
                        }
                        else if (Lics == VERIFICATIONKEYACTION_SWITCHON)
                        {
                            sVerStat = LanguageCollection.getTextForID(language, 4070);
                        }
                        else if (Lics == VERIFICATIONKEYACTION_FREEZE)
                        {
                            sVerStat = LanguageCollection.getTextForID(language, 4071);
                        }
                        else
                        {
                            sVerStat = "????";
                        }
                        li.Add(LanguageCollection.getTextForID(language, 4072), sVerStat);

                        string sDate = string.Empty;
                        if (AbsolutDays)
                        {
                            if (ExpDate > 0)
                            {
                                DateTime dt = DateTime.FromOADate(Convert.ToDouble(ExpDate));
                                sDate = dt.ToString("yyyy-MM-dd");
                            }
                            else
                            {
                                sDate = LanguageCollection.getTextForID(language, 4073);
                            }
                            li.Add(LanguageCollection.getTextForID(language, 4074), sDate);
                        }

                        li.Add(LanguageCollection.getTextForID(language, 4061), sLocalReuse);
                        li.Add(LanguageCollection.getTextForID(language, 4062), sForceOnlineCheck);
                        li.Add(LanguageCollection.getTextForID(language, 4063), sInstcode);
                        break;
                    default:
                        // The module type from the project XML decides whether Lics is shown as a
                        // count or as a yes/no value, which getKeyDescription cannot do.
                        int moduleType = pxml.getModuletypeForID(ModuleID);

                        string sLics = string.Empty;
                        // For counted modules, a relative zero is shown with its own "none" text
                        // and absolute values are wrapped in the absolute-value text; the yes/no
                        // branch maps -1, 0 and 1 and marks anything else with "???".
                        if (moduleType != MODULETYPE_YESNO)
                        {
                            sLics = "";
                            if (Lics == 0 && !AbsolutLics)
                            {
                                sLics = LanguageCollection.getTextForID(language, 4075);
                            }
                            else
                            {
                                sLics = Lics.ToString();
                                if (AbsolutLics)
                                {
                                    sLics = LanguageCollection.getTextForID(language, 4076, sLics.ToString());
                                }
                            }
                        }
                        else
                        {
                            sLics = "";
                            switch (Lics)
                            {
                                case -1: sLics = LanguageCollection.getTextForID(language, 4077); break;
                                case 0: sLics = LanguageCollection.getTextForID(language, 4078); break;
                                case 1: sLics = LanguageCollection.getTextForID(language, 4079); break;
                                default: sLics = string.Format("??? ({0})", Lics); break;
                            }
                        }

                        string sDemo = string.Empty;
                        if (Demo == 0)
                        {
                            sDemo = LanguageCollection.getTextForID(language, 4080);
                        }
                        else if (Demo == 1)
                        {
                            sDemo = LanguageCollection.getTextForID(language, 4081);
                        }
                        else // (Demo == 2)
                        {
                            sDemo = LanguageCollection.getTextForID(language, 4082);
                        }


                        if (ExpDate > 0)
                        {
                            DateTime dt = DateTime.FromOADate(Convert.ToDouble(ExpDate));
                            sDate = dt.ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            sDate = LanguageCollection.getTextForID(language, 4083);
                        }

                        string sDays = string.Empty;
                        if (Days == 0 && !AbsolutDays)
                        {
                            sDays = LanguageCollection.getTextForID(language, 4084);
                        }
                        else
                        {
                            sDays = Days.ToString();
                            if (AbsolutDays)
                            {
                                sDays = LanguageCollection.getTextForID(language, 4085, sDays.ToString());
                            }
                        }

                        string sActivation = string.Empty;
                        switch (WebActivation)
                        {
                            case 0: sActivation = LanguageCollection.getTextForID(language, 4086); break;
                            case 1: sActivation = LanguageCollection.getTextForID(language, 4087); break;
                            case 2: sActivation = LanguageCollection.getTextForID(language, 4088); break;
                            case 3: sActivation = LanguageCollection.getTextForID(language, 4089); break;
                            default: sActivation = ""; break;
                        }

                        // The dictionary is cleared and refilled in display order, with the key
                        // first and the Instcode last, matching the other cases.
                        li.Clear();
                        li.Add(LanguageCollection.getTextForID(language, 4056), TheKey);
                        if (IsSerial)
                        {
                            li.Add(LanguageCollection.getTextForID(language, 4090), LanguageCollection.getTextForID(language, 4091));
                        }
                        li.Add(LanguageCollection.getTextForID(language, 4068), string.Format("{0} - {1}", ModuleID, pxml.getModuleNameByID(ModuleID)));
                        if (moduleType != MODULETYPE_YESNO)
                        {
                            li.Add(LanguageCollection.getTextForID(language, 4092), sLics);
                        }
                        else
                        {
                            li.Add(LanguageCollection.getTextForID(language, 4093), sLics);
                        }

                        li.Add(LanguageCollection.getTextForID(language, 4061), sLocalReuse);
                        li.Add(LanguageCollection.getTextForID(language, 4062), sForceOnlineCheck);

                        li.Add(LanguageCollection.getTextForID(language, 4094), sDemo);
                        li.Add(LanguageCollection.getTextForID(language, 4095), sDate);
                        li.Add(LanguageCollection.getTextForID(language, 4096), sDays);
                        li.Add(LanguageCollection.getTextForID(language, 4097), sActivation);
                        li.Add(LanguageCollection.getTextForID(language, 4063), sInstcode);

                        break;
                }
			}
			return li;
        }





        /// <summary>
        /// Returns the keytype as integer value
        /// </summary>
        /// <param name="sModule">Modulestring to be put into key</param>
        /// <param name="dtDate">Expiry date to put into key</param>
        /// <param name="iExtra">Identifier is key is for special purpose only</param>
        /// <param name="iAddDays">Additional days for verification</param>
        /// <returns></returns>
        private int get_KeyType(string sModule, int dtDate, int iExtra, int iAddDays)
        {
            // Standard is the result unless one of the special patterns matches, so an ordinary
            // module key with any date is standard.
            int iRet = KEYTYPE_STANDARD;
            // Extra 1 together with Days 7 or 8 marks a verification key; the module "mirage",
            // compared without regard to case, selects licence verification and any other module
            // selects module verification.
            if (iExtra == 1)
            {
                // for verification
                if (iAddDays == KEYTYPE_LICENCEVERIFICATION || iAddDays == KEYTYPE_MODULEVERIFICATION)
                {
                    if (sModule.ToLower() == "mirage")
                    {
                        iRet = KEYTYPE_LICENCEVERIFICATION;
                    }
                    else
                    {
                        iRet = KEYTYPE_MODULEVERIFICATION;
                    }
                }
            }
            else
            {
                // Without Extra 1, only the module "mirage" with ExpDate 101 or 103 to 106 is
                // special; 102 and every other date leave the key standard.
                if (sModule.ToLower() == "mirage")
                {
                    if (dtDate == 101) iRet = KEYTYPE_COPYPROTECT;
                    if (dtDate == 103) iRet = KEYTYPE_RESETLOCALRUNNO;
                    if (dtDate == 104) iRet = KEYTYPE_RESETGLOBALRUNNO;
                    if (dtDate == 105) iRet = KEYTYPE_TAMPERDETECTIONON;
                    if (dtDate == 106) iRet = KEYTYPE_TAMPERDETECTIONOFF;
                }
            }
            return iRet;
        }


        /// <summary>
        /// Tuns a keytype into its code
        /// </summary>
        /// <param name="keyType"></param>
        /// <returns></returns>
        public int getKeyTypeCode(int keyType)
        {
            // This is the inverse of the date codes that get_KeyType reads: put the returned value
            // into ExpDate with ModuleID "mirage" to build that kind of key. Types without a code,
            // including standard and copy unprotect, give 0.
            int iRet = 0;
            switch (keyType)
            {
                case KEYTYPE_COPYPROTECT:	iRet = 101; break;
                case KEYTYPE_RESETLOCALRUNNO:	iRet = 103;	break;
                case KEYTYPE_RESETGLOBALRUNNO:	iRet = 104; break;
                case KEYTYPE_TAMPERDETECTIONON:	iRet = 105;	break;
                case KEYTYPE_TAMPERDETECTIONOFF:	iRet = 106;	break;
                default: iRet = 0; break;
            }
            return iRet;
        } // Function getKeyTypeCode


        /// <summary>
        /// Fits modulename to have at most 6 characters by removing leading 0
        /// </summary>
        /// <param name="sModul"></param>
        /// <returns></returns>
        public string FitModuleID(string sModul)
        {
            string retModuleID = "";
            // Everything from the first non-'0' character is returned, so "000AB1" becomes "AB1";
            // an all-zero or empty input gives an empty string.
            for (int i = 0; i < sModul.Length; i++)
            {
                if (sModul[i] != '0')
                {
                    retModuleID = sModul.Substring(i, sModul.Length - i);
                    break;
                }
            }
            return retModuleID;
        }


        /// <summary>
        /// Decodes an encoded Instcode. See Function GetInstcodeEx for encoding
        /// </summary>
        /// <param name="sIn"></param>
        /// <returns></returns>
        private string ReturnInstcodeEx(string sIn)
        {
            string tmpInstcode = "";
            string sInCoded = FitForCodeDecode(sIn, 6);

            // Each three-character base-62 half is turned back into hex of at least four digits;
            // for example "1K3" is 3 + 46*62 + 1*3844 = 6699, which becomes "1A2B".
            int num = Get09azAZAsInt(sIn.Substring(0, 3));
            tmpInstcode = IntToHex(num, 4);
            num = Get09azAZAsInt(sIn.Substring(3, 3));
            tmpInstcode += IntToHex(num, 4);
            return tmpInstcode;
        }

        /// <summary>
        /// Normalizes a string to exactly iLen characters by keeping the rightmost iLen or by
        /// left-padding with '0'; for example "ABC" with length 6 becomes "000ABC".
        /// </summary>
        private string FitForCodeDecode(string sInput, int iLen)
        {
            string tmpS = sInput;
            if (tmpS.Length > iLen)
            {
                tmpS = tmpS.Substring(tmpS.Length - iLen, iLen);
            }
            if (tmpS.Length < iLen)
            {
                tmpS = FillString(tmpS, '0', iLen, true);
            }
            return tmpS;
        }

        /// <summary>
        /// Pads s with c to maxLen characters, either in front or at the end; a string that is
        /// already maxLen or longer is returned unchanged.
        /// </summary>
        private string FillString(string s, char c, int maxLen, bool atFront)
        {
            System.Text.StringBuilder tmp = new System.Text.StringBuilder(maxLen);
            tmp.Append(s);
            for(int x = s.Length; x < maxLen; x++)
            {
                if(atFront)
                {
                    tmp.Insert(0, c);
                }
                else
                {
                    tmp.Append(c);
                }
            }
            return tmp.ToString();
        }

        /// <summary>
        /// Decodes an encoded addvalue (lics, days). See function GetAddValueEx for encoding
        /// </summary>
        /// <param name="sIn"></param>
        /// <returns></returns>
        public bool ReturnAddValueEx(string sIn, ref int val, ref bool isAbsolute)
        {
            bool bRet = true;
            bool bIsAbsolute = false;
            // The three characters encode a value with two flags added on top: 65536 marks an
            // absolute value and 32768 a negative one. Example: "pzD" is 39 + 35*62 + 25*3844 =
            // 98309, which gives absolute true, then 32773, then -5.
            int num = Get09azAZAsInt(sIn);
            // Test if number is absolut value
            if(num >= 65536)
            {
                bIsAbsolute = true;
                num = num - 65536;
            }
            else
            {
                bIsAbsolute = false;
            }
            // Test if number is negative
            if(num >= 32768)
            {
                // 32768 itself decodes to 0, so a negative zero comes back as plain 0.
                num = -(num - 32768);
            }
            val = num;
            isAbsolute = bIsAbsolute;
            return bRet;
        }

        /// <summary>
        /// Decodes an encoded statussing (DemoValue, WebActivation, Keytype, stuff). See GetStatusEx for encoding
        /// </summary>
        /// <param name="sIn"></param>
        /// <param name="iDemo"></param>
        /// <param name="iWebActivation"></param>
        /// <param name="iKeytype"></param>
        /// <param name="bForceOnlineCheck"></param>
        /// <param name="bLocalReuse"></param>
        /// <param name="bIsSerial"></param>
        /// <param name="iExtra"></param>
        /// <returns></returns>
        private bool ReturnStatusEx(string sIn, ref int iDemo, ref int iWebActivation,
            ref int iKeytype, ref bool bForceOnlineCheck, ref bool bLocalReuse,
            ref bool bIsSerial, ref int iExtra)
        {
            bool bRet = true;
            // Bits are unpacked in the same layout that GetStatusEx packs them; for example 537
            // gives Demo 1, WebActivation 2, ForceOnlineCheck true and Extra 1.
            int num = Get09azAZAsInt(sIn);
            iDemo = (num & 0x03);
            iWebActivation = (num & 12) / 4;
            bForceOnlineCheck = ((num & 16) == 16);
            iKeytype = (num & 96) / 32;
            bLocalReuse = ((num & 128) == 128);
            bIsSerial = ((num & 256) == 256);
            iExtra = (num & 1536) / 512;
            return bRet;
        }

        /// <summary>
        /// The date needs no unpacking: the three base-62 characters are the day number or special
        /// code as written by GetMaxDateEx.
        /// </summary>
        private int ReturnMaxDateEx(string sIn)
        {
            return Get09azAZAsInt(sIn);
        }

        /// <summary>
        /// Encodes a string ModuleID into its coded value
        /// </summary>
        /// <param name="sModule"></param>
        /// <returns></returns>
        private string GetModuleIDEx(string sModule)
        {
            // Left-pads the module ID with zeros to six characters, so "AB" becomes "0000AB"; the
            // ModuleID setter already limits it to six valid characters, and the loop throws for
            // anything else.
            string sModuleID = sModule.Trim();
            for(int i = 0; i < sModule.Length; i++)
            {
                if(GetNrOf09azAZ(sModule[i]) < 0)
                {
                    throw new Exception("Module " +  sModule + " contains an invalid character");
                }
            }
            if(sModuleID.Length < 6)
            {
                sModuleID = "000000".Substring(0, 6 - sModuleID.Length) + sModuleID;
                if(sModuleID.Length > 6)
                {
                    throw new Exception("Module " +  sModule + " is too long (max 6 chars)");
                }
            }
            return sModuleID;
        }

        /// <summary>
        /// XOR of an all-zero input with the constant returns the constant's own bytes, so this
        /// placeholder equals the value that the description methods treat as a universal Instcode.
        /// </summary>
        private string GetEmptyInstCode()
        {
            return CodeDecode("00000000", "B3F5AA23");
        }

        /// <summary>
        /// XORs two hex strings byte by byte, repeating PSK until it is at least as long as data,
        /// and returns uppercase hex of the same byte count. An odd trailing digit in data is not
        /// processed, and if an exception is thrown the hex built so far is returned.
        /// </summary>
        private string CodeDecode(string data, string PSK)
        {
            string DCodedDataHexValue = "";
            try
            {
                string sPSKHexValue = "";
                string DecodedHex = data;
                // One more repetition than the integer ratio guarantees the repeated key covers
                // data even when its length is not a multiple of PSK's length.
                int loops = ((DecodedHex.Length / PSK.Length) + 1);
                for(int i = 1; i<= loops; i++)
                {
                    sPSKHexValue = (sPSKHexValue + PSK);
                }

                for(int x = 0; x <= ((DecodedHex.Length / 2) - 1); x++)
                {
                    int val1 = HexToInt(DecodedHex.Substring((x * 2), 2));
                    int val2 = HexToInt(sPSKHexValue.Substring((x * 2), 2));

                    // Because XOR is its own inverse, the same method both codes and decodes with
                    // the same PSK.
                    int j = (val1 ^ val2);
                    DCodedDataHexValue += IntToHex(j, 2);
                }
            }
            catch(Exception)
            {
            }
            return DCodedDataHexValue;
        }

        /// <summary>
        /// Splits the eight-hex-digit Instcode into two 16-bit halves, each at most 65535, and
        /// writes each as three base-62 characters, which can hold up to 238327; for example
        /// "1A2B3C4D" starts with "1K3".
        /// </summary>
        private string GetInstcodeEx(string sInstcode)
        {
            string tmpInstcode = FitForCodeDecode(sInstcode, 8);
            int num = HexToInt(tmpInstcode.Substring(0, 4));
            string sOut = GetIntAs09azAZ(num, 3);
            num = HexToInt(tmpInstcode.Substring(4, 4));
            sOut += GetIntAs09azAZ(num, 3);
            sOut = FitForCodeDecode(sOut, 6);
            return sOut;
        }

        /// <summary>
        /// Encodes an add value (days, lics) into its coded value
        /// </summary>
        /// <param name="iVal"></param>
        /// <param name="bIsAbsolute"></param>
        /// <returns></returns>
        private string GetAddValueEx(int iVal, bool bIsAbsolute)
        {
            // The magnitude is capped at 32767 so that it never reaches the 32768 sign flag; a
            // negative value adds that flag.
            int num = Math.Abs(iVal);
            if(num > 32767)
            {
                num = 32767;
            }
            if(iVal < 0)
            {
                num += 32768;
            }
            // The absolute flag adds 65536, so the largest code is 32767 + 32768 + 65536 = 131071,
            // which still fits in three base-62 digits.
            if(bIsAbsolute)
            {
                num += 0x10000;
            }
            // Example: -5 absolute gives 5 + 32768 + 65536 = 98309, written as "pzD".
            return GetIntAs09azAZ(num, 3);
        }

        /// <summary>
        /// The day number or special code is written as three base-62 digits; 101 becomes "01D".
        /// Values from 238328 up lose their leading digits in GetIntAs09azAZ.
        /// </summary>
        private string GetMaxDateEx(int dtDate)
        {
            return GetIntAs09azAZ(dtDate, 3);
        }

        /// <summary>
        /// Encodes the status string consisting of DemoValue, Keytype and stuff
        /// </summary>
        /// <param name="iDemo"></param>
        /// <param name="iWebActivation"></param>
        /// <param name="iKeytype"></param>
        /// <param name="bForceOnlineCheck"></param>
        /// <param name="bLocalReuse"></param>
        /// <param name="bIsSerial"></param>
        /// <param name="iExtra"></param>
        /// <returns></returns>
        private string GetStatusEx(int iDemo, int iWebActivation, int iKeytype,
            bool bForceOnlineCheck, bool bLocalReuse, bool bIsSerial, int iExtra)
        {
            // Demo, WebActivation and key type each occupy two bits, so values above 3 would spill
            // into the neighbouring fields and are rejected; Extra is already limited to two bits
            // by its setter.
            if(iDemo > 3 || iDemo < 0)
            {
                throw new Exception("Demovalue (" + iDemo.ToString() + ") is out of range.");
            }
            if(iWebActivation > 3 || iWebActivation < 0)
            {
                throw new Exception("WebActivation (" + iWebActivation.ToString() + ") is out of range.");
            }
            if(iKeytype > 3 || iKeytype < 0)
            {
                throw new Exception("Keytype (" + iKeytype.ToString() + ") is out of range.");
            }

            int num = iDemo;						// Bits 0, 1 - Demo Value 0..3
            num += 4 * iWebActivation;              // Bits 2,3  - Web Activation 0..3
            if(bForceOnlineCheck)
            {
                num += 16;                          // Bit 4  - ForceOnlineCheck on, off
            }
            num += 32 * iKeytype;                   // Bits 5,6  - Keytype
            if(bLocalReuse)
            {
                num += 128;                         // Bit 7  - reuse on same system on, off
            }
            if(bIsSerial)
            {
                num += 256;                          // Bit 8  - identifies serial number keys
            }
            num += 512 * iExtra;                    // Bits 9,10 - Extra bits 0..3

            // The largest packed value is 2047, well under 62^2 = 3844, so two characters always
            // hold the status word; Demo 1, WebActivation 2, online check on and Extra 1 give 537,
            // which is "8F".
            return GetIntAs09azAZ(num, 2);
        }

        /// <summary>
        /// Draws a value below the bound and writes it as exactly five base-62 characters,
        /// left-padded with '0'.
        /// </summary>
        private string GetRandomEx(int seed)
        {
            int num = GetRandomNumber(seed);
            return GetIntAs09azAZ(num, 5);
        }

        /// <summary>
        /// Reduces an MD5 hash of the text to two base-62 characters that BuildKey and
        /// ExtractKeyData23 compare.
        /// </summary>
        private string GetChecksumEx(string text)
        {
            System.Security.Cryptography.MD5 md = new System.Security.Cryptography.MD5CryptoServiceProvider();
            // The text consists only of ASCII letters and digits, so the default encoding gives
            // the same bytes on any ASCII-compatible code page.
            byte[] bytes = System.Text.Encoding.Default.GetBytes(text);
            byte[] hex = md.ComputeHash(bytes);

            // The low byte is the XOR of hash bytes 0 to 7, and the high byte is the XOR of bytes
            // 4 to 11; the overlap of bytes 4 to 7 is as written and must match on both sides.
            byte chk1 = (byte)(hex[0] ^ hex[1] ^ hex[2] ^ hex[3] ^ hex[4] ^ hex[5] ^ hex[6] ^ hex[7]);
            int num11 = chk1;
            chk1 = (byte)(hex[4] ^ hex[5] ^ hex[6] ^ hex[7] ^ hex[8] ^ hex[9] ^ hex[10] ^ hex[11]);
            num11 += (0x100 * chk1);
            // The 16-bit value can reach 65535, but only two base-62 digits are kept, so the
            // checksum is the value modulo 3844.
            return GetIntAs09azAZ(num11, 2);
        }

        /// <summary>
        /// Cleans input string of all invalid characters
        /// </summary>
        /// <param name="sCode"></param>
        /// <returns></returns>
        private string Fit09azAZ(string sCode)
        {
            // Keeps only characters for which GetNrOf09azAZ returns a value, which removes dashes,
            // spaces and punctuation while keeping both letter cases.
            string retS = "";
            for(int i = 0; i < sCode.Length; i++)
            {
                if(GetNrOf09azAZ(sCode[i]) >= 0)
                {
                    retS += sCode[i].ToString();
                }
            }
            return retS;
        }

        /// <summary>
        /// Returns number (0...61) of a character '0'...'9', 'a'...'z', 'A',..., 'Z'
        /// If no hit found, returns -1
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        private int GetNrOf09azAZ(char c)
        {
            // Digits map to 0-9, lowercase letters to 10-35 and uppercase letters to 36-61 (0x24
            // is 36), so 'a' and 'A' are different digits; any other character gives -1.
            int val = -1;
            int num = c;
            if((num >= 0x30) && (num <= 0x39))
            {
                val = num - 0x30;
            }
            else if((num >= 0x61) && (num <= 0x7a))
            {
                val = ((num - 0x61) + 10);
            }
            else if((num >= 0x41) && (num <= 90))
            {
                val = ((num - 0x41) + 0x24);
            }
            return val;
        }

        /// <summary>
        /// Maps number 0...61 to '0'...'9', 'a'...'z', 'A'...'Z'
        /// returns '0' if invalid digit
        /// </summary>
        /// <param name="digit"></param>
        /// <returns></returns>
        private char Get09azAZChar(int digit)
        {
            // This is the inverse of GetNrOf09azAZ, so 42 gives 'G'; out-of-range values turn into
            // '0' instead of throwing.
            char val = '0';
            if (digit >= 0 && digit <= 9)
            {
                val = (char)('0' + digit);
            }
            else if (digit >= 10 && digit <= 35)
            {
                val = (char)((int)'a' + digit - 10);
            }
            else if (digit >= 36 && digit <= 61)
            {
                val = (char)((int)'A' + digit - 36);
            }
            return val;
        }

        /// <summary>
        /// Decodes a string from '0'...'9', 'a'...'z', 'A'...'Z'  to 0..61 using the given key
        /// </summary>
        /// <param name="sEncoded"></param>
        /// <param name="sCode"></param>
        /// <returns></returns>
        private string Decode09azAZ(string sEncoded, string sCode)
        {
            string sDecoded = "";
            sCode = Fit09azAZ(sCode);
            // The key stream starts at index length - (5 mod length) - 1 and moves leftwards,
            // wrapping to the end; for a 16-character code it reads indexes 10, 9 down to 0, then
            // 15. It must start at the same place as Encode09azAZ.
            int codeIdx = sCode.Length - (5 % sCode.Length) - 1;					// start after
            for(int i = 0; i < sEncoded.Length; i++)
            {
                // Subtraction modulo 62 undoes the encoding: 'G' (42) minus 'F' (41) gives 1,
                // which is '1'; if the result is negative, 62 is added, so 'y' (34) minus 'Z' (61)
                // gives 35, which is 'z'.
                int decVal = GetNrOf09azAZ(sEncoded[i]) - GetNrOf09azAZ(sCode[codeIdx]);
                if(decVal < 0)
                {
                    decVal = 62 + decVal;
                }
                sDecoded += Get09azAZChar(decVal).ToString();
                codeIdx--;
                if(codeIdx < 0)
                {
                    codeIdx = (sCode.Length + codeIdx);
                }
            }
            return sDecoded;
        }

        /// <summary>
        /// Encodes a string ('0'...'9', 'a'...'z', 'A'...'Z') using the given key
        /// </summary>
        /// <param name="toEncode"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        private string Encode09azAZ(string toEncode, string code)
        {
            string encoded = "";
            code = Fit09azAZ(code);
            // Same starting index and leftward walk as Decode09azAZ, so both produce the identical
            // key stream for the same code.
            int codeIdx = code.Length - (5 % code.Length) - 1;					// start after
            for(int i = 0; i < toEncode.Length; i++)
            {
                // Each character is shifted by the code character's value modulo 62: '1' (1) plus
                // 'F' (41) gives 'G', and 'z' (35) plus 'Z' (61) gives 96 mod 62 = 34, which is
                // 'y'.
                int encVal = GetNrOf09azAZ(toEncode[i]) + GetNrOf09azAZ(code[codeIdx]);
                encVal = encVal % 62;
                encoded += Get09azAZChar(encVal).ToString();
                codeIdx--;
                if(codeIdx < 0)
                {
                    codeIdx = (code.Length + codeIdx);
                }
            }
            return encoded;
        }

        /// <summary>
        /// Converts a '0'..'9', 'a'..'z', 'A'..'Z' string into an int
        /// Taking only 5 digits from the right into account - which is up to 916132831
        /// </summary>
        /// <param name="s09azAZ"></param>
        /// <returns></returns>
        private int Get09azAZAsInt(string s09azAZ)
        {
            int retVal = 0;
            int power62 = 1;
            // Only the rightmost five characters are read, least significant first, so longer
            // input ignores its leading characters and the result stays below 62^5.
            int maxLen = s09azAZ.Length - 5;
            if(maxLen < 0) maxLen = 0;
            for(int i = s09azAZ.Length - 1; i >= maxLen; i--)
            {
                int valueInArray = GetNrOf09azAZ(s09azAZ[i]);
                retVal += (valueInArray * power62);
                power62 = (power62 * 62);
            }
            return retVal;
        }

        /// <summary>
        /// Uppercase hex left-padded to at least len digits; longer numbers are not truncated, so
        /// 0x3A2F7 with len 4 gives five digits.
        /// </summary>
        private string IntToHex(int i, int len)
        {
            string retS = i.ToString("X");
            return FillString(retS, '0', len, true);
        }

        private int HexToInt(string sHex)
        {
            int iRet = 0;
            int pot = 1;
            for(int ch = sHex.Length - 1; ch >= 0; ch--)
            {
                int ascii = sHex[ch];
                int val = -1;
                if(ascii >= 0x30 && ascii <= 0x39)
                {
                    val = ascii - 0x30;
                }
                else if(ascii >= 0x41 && ascii <= 0x46)
                {
                    val = ascii - 0x41 + 10;
                }
                else if(ascii >= 0x61 && ascii <= 0x66)
                {
                    val = ascii - 0x61 + 10;
                }

                // Characters that are not hex digits are skipped without raising the place value,
                // so "1-F" reads as 0x1F; both letter cases are accepted.
                if(val >= 0)
                {
                    iRet += (val * pot);
                    pot *= 16;
                }
            }
            return iRet;
        }

        private string GetIntAs09azAZ(int value, int len)
        {
            // The first loop counts the digits that the value needs, for example 1 for 0 to 61 and
            // 2 for 62 to 3843; zero still produces the single digit "0".
            int pot = 0;
            int toTest;
            do
            {
                int value62 = (int) Math.Pow(62, pot);
                toTest = value / value62;
                pot++;
            }while(toTest >= 62);

            string sRetVal = "";
            for(int i = pot - 1; i >= 0; i--)
            {
                int iPot = (int) Math.Pow(62, i);
                int iRem = value / iPot;
                sRetVal += (Get09azAZChar(iRem).ToString());
                value = value - (iPot * iRem);
            }
            // The result is forced to exactly len characters: extra high-order digits are dropped,
            // which is the value modulo 62^len, and short results are left-padded with '0'.
            if(sRetVal.Length > len)
            {
                sRetVal = sRetVal.Substring(sRetVal.Length - len, len);
            }
            if(sRetVal.Length < len)
            {
                sRetVal = FillString("", '0', len, true).Substring(0, len - sRetVal.Length) + sRetVal;
            }
            return sRetVal;
        }


        /// <summary>
        /// Cleans the key and inserts a dash after every noChars characters, except after the last
        /// one; 30 characters with blocks of 5 give 35 characters with four dashes.
        /// </summary>
        private string KeyBlock(string key, int noChars)
        {
            string sTmp = "";
            string tmpKey = Fit09azAZ(key);
            for(int i = 0; i < tmpKey.Length; i++)
            {
                sTmp = sTmp + tmpKey[i].ToString();
                // The condition i < Length - 1 stops a dash from being added after the final
                // block.
                if((i + 1) % noChars == 0 && i < tmpKey.Length - 1)
                {
                    sTmp = sTmp + "-";
                }
            }
            return sTmp;
        }

        /// <summary>
        /// Converts a string into a HEX2 string - each character as 2 hex digits
        /// </summary>
        /// <param name="plain"></param>
        /// <returns></returns>
        public string StringToHex2String(string plain)
        {
            string retStr = "";
            for(int i = 0; i < plain.Length; i ++)
            {
                char inHex = plain[i];
                // Each character is written as uppercase hex without padding, so printable ASCII
                // gives exactly two digits ('A' becomes "41"), while codes below 0x10 give one
                // digit and codes above 0xFF give more.
                retStr = retStr + Convert.ToInt32(inHex).ToString("X");
            }
            return retStr;
        }

        /// <summary>
        /// The pre shared key.
        /// </summary>
        public string PSK = "YOUR_PRE_SHARED_KEY";



    } // Class ActivationKey
}
