/*
 * Builds and parses 30-character activation keys written in a base-62 alphabet (0-9, a-z, A-Z).
 * BuildKey turns the public fields into fixed-width base-62 groups and interleaves them in a fixed
 * order with a random filler. It then wraps the result in a two-digit MD5-derived checksum, shifts
 * every character by a key stream derived from PSK, and splits it into dash-separated blocks of
 * five. ExtractKey reverses these steps on the same instance and checks the checksum before it
 * writes the decoded values back into the fields, so PSK must match the one used to build. KeyType
 * then classifies the decoded fields.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using log4net;
using System.Reflection;

namespace MelriRa
{
	/// <summary>
	/// One instance holds both the input for BuildKey and the output of ExtractKey in the same
	/// fields, so PSK has to be set before either call.
	/// </summary>
	public class ActivationKey
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#region constants
		/// <summary>
		/// Results of KeyType; 7 and 8 are also written into Days by verification keys, which is
		/// how get_KeyType recognises them.
		/// </summary>
		public const int KEYTYPE_STANDARD = 0;
		public const int KEYTYPE_COPYPROTECT = 1;
		public const int KEYTYPE_COPYUNPROTECT = 2;
		public const int KEYTYPE_RESETLOCALRUNNO = 3;
		public const int KEYTYPE_RESETGLOBALRUNNO = 4;
		public const int KEYTYPE_TAMPERDETECTIONON = 5;
		public const int KEYTYPE_TAMPERDETECTIONOFF = 6;
		public const int KEYTYPE_LICENCEVERIFICATION = 7;
		public const int KEYTYPE_MODULEVERIFICATION = 8;
        /// <summary>
        /// Inserted by KeyBlock; ExtractKey drops it again through Fit09azAZ because '-' is outside
        /// the base-62 alphabet.
        /// </summary>
        public const string KEYBLOCKSEPARATOR = "-";
        public const string PROBLEMATIC_CHARS_IN_KEY = "oO0lI";

		#endregion constants

		#region public properties
		/// <summary>
		/// Plain pre-shared key; CodedPSK derives the encoding key stream from it, so the same
		/// value is needed to build and to extract a key.
		/// </summary>
		public string PSK = "What a beautiful morning";
		/// <summary>
		/// Recomputed from the decoded fields on every read; a copy-protection key carrying zero in
		/// Lics is reported as copy-unprotect instead.
		/// </summary>
		public int KeyType
		{
			get
			{
				int rc = this.get_KeyType(ModuleID, ExpDate, Extra, Days);
                if ((rc == KEYTYPE_COPYPROTECT) && (Lics == 0))
                    rc = KEYTYPE_COPYUNPROTECT;
				return rc;
			}
		}
		private string fModuleID = "";
		public string ModuleID
		{
			get { return fModuleID; }
			// Keeps only base-62 characters, at most six, and upper-cases them; e.g. " ab-c1234 "
			// becomes "ABC123", with warnings logged for '-' and '4'.
			set
			{
				string m = value.Trim();
				string sOut = "";
				for (int i = 0; i < m.Length; i++)
				{
					if (GetNrOf09azAZ(m[i]) < 0)
					{
						log.Warn("Ignoring invalid character " + m[i] + " at setting ModuleID for Key.");
					}
					else
					{
						if (sOut.Length < 6)
							sOut = sOut + m[i];
						else
							log.Warn("Ignoring character " + m[i] + " at setting ModuleID for Key. Only 6 characters are allowed!");
					}
				}
				fModuleID = sOut.ToUpper();
			}
		}
		private string fInstcode = "";
		public string Instcode
		{
			get
			{
				return fInstcode;
			}
			// Accepts an empty value or exactly eight characters after trimming and upper-casing,
			// and each character must belong to the base-62 alphabet, otherwise it throws. An
			// empty value is kept here and replaced later by BuildKey.
			set
			{
				string s = value.Trim().ToUpper();
				if ((!String.IsNullOrEmpty(s)) && (s.Length != 8))
				{
					throw new Exception("Instcode to set has to contain 8 hex characters");
				}
				else
				{
					for (int i = 0; i < s.Length; i++)
					{
						if (GetNrOf09azAZ(s[i]) < 0)
						{
							throw new Exception("Instcode to set contains invalid non-hex character '" + s[i] + "'");
						}
					}
				}
				fInstcode = s;
			}
		}
        private int fLics = 0;
        public int Lics
        {
            get { return fLics; }
            // Out-of-range values are clamped with a warning rather than rejected;
            // ExtractKeyData23 writes fLics directly by ref and so bypasses this clamp.
            set
            {
                if (value < -23327)
                {
                    fLics = -23327;
                    log.Warn(value + " underruns the minimum value of -23327. Using the minimum value...");
                }
                else
                {
                    if (value > 23328)
                    {
                        fLics = 23328;
                        log.Warn(value + " exceeds the maximum value of 23328. Using the maximum value...");
                    }
                    else
                    {
                        fLics = value;
                    }
                }
            }
        }
		public bool AbsolutLics = false;
        private int fDays = 0;
		public int Days
        {
            get { return fDays; }
            // Same clamping as Lics; verification keys store a key-type constant here instead of a
            // day count.
            set
            {
                if (value < -23327)
                {
                    fDays = -23327;
                    log.Warn(value + " underruns the minimum value of -23327. Using the minimum value...");
                }
                else
                {
                    if (value > 23328)
                    {
                        fDays = 23328;
                        log.Warn(value + " exceeds the maximum value of 23328. Using the maximum value...");
                    }
                    else
                    {
                        fDays = value;
                    }
                }
            }
        }
		public bool AbsolutDays = false;
		/// <summary>
		/// Encoded as a raw number in three base-62 digits; for the reserved module name the values
		/// 101 and 103 to 106 select special key types in get_KeyType.
		/// </summary>
		public int ExpDate = 0;
        private int fDemo = 0;
		public int Demo
		{
			get { return fDemo; }
			// Only 0 to 2 are accepted; the value occupies status bits 0 and 1.
			set
			{
				if ((value < 0) || (value > 2))
					throw new Exception("Invalid Demo value " + value + " for building a key");
				fDemo = value;
			}
		}
        /// <summary>
        /// Filled from status bits 5 and 6 on extraction; BuildKey always encodes 0 there.
        /// </summary>
        private int xKeytype = 0;
        private int fWebActivation = 0;
		public bool ForceOnlineCheck = false;
		public bool LocalReuse = false;
		public bool IsSerial = false;
		public int WebActivation
		{
			get { return fWebActivation; }
			// Only 0 to 3 are accepted; the value occupies status bits 2 and 3.
			set
			{
				if ((value < 0) || (value > 3))
					throw new Exception("Invalid WebActivation value " + value + " for building a key");
				fWebActivation = value;
			}
		}

        public bool ok = false;

        private int fExtra = 0;
        public int Extra
        {
            get
            {
                return fExtra;
            }
            // Masked to two bits (e.g. 5 becomes 1) to fit status bits 9 and 10; get_KeyType
            // treats 1 as a verification key.
            set
            {
                fExtra = value & 0x3;
            }
        }

        public bool AllowAlternativeTries = true;

        public string TheKey = "";

        public string CodedPSK
        {
            // Turns each PSK character into its hex code, then XORs the hex-digit pairs with a
            // fixed repeating key through CodeDecode. The resulting hex string is the key stream
            // for Encode09azAZ and Decode09azAZ, and it is recomputed on every read.
            get
            {
                string m_codedPSK = StringToHex2String(PSK);
                m_codedPSK = this.CodeDecode(m_codedPSK, "B3F5AA23");
                return m_codedPSK;
            }
        }

		#endregion public properties

		#region public methods

		/// <summary>
		/// Stores the inputs, strips every non-base-62 character (dashes included) and decodes only
		/// when exactly 30 remain. Returns -3 for a wrong length, -2 for a checksum mismatch and 0
		/// otherwise, and ok mirrors success. On failure the decoded fields keep their previous
		/// values.
		/// </summary>
		public int ExtractKey(string sKey,string sPlainPSK)
		{
			this.TheKey = sKey;
			this.PSK = sPlainPSK;
			int rc = 0;

			string sToCheck = this.Fit09azAZ(sKey);
            if (sToCheck.Length == 30)
            {
                rc = this.ExtractKeyData23(sToCheck);
            }
            else
            {
                rc = -3;
            }

			ok = rc >= 0;
			return rc;
		}

        /// <summary>
        /// Undoes Encode09azAZ, then compares the outer two characters (last followed by first)
        /// with a checksum recomputed over the inner 28. Only on a match are the fields refilled,
        /// by reading each value from the index where BuildKey placed it. Indexes 3, 13, 19 and 25
        /// hold the random filler and are ignored.
        /// </summary>
        public int ExtractKeyData23(string tmpKey)
        {
            int rc = 0;
            string tmpDec = this.Decode09azAZ(tmpKey, this.CodedPSK);
            string sChecksum, sRealChecksum, sName;
            sChecksum = tmpDec[tmpDec.Length - 1].ToString() + tmpDec[0].ToString();
            tmpDec = tmpDec.Substring(1, tmpDec.Length - 2);
            sRealChecksum = this.GetChecksumEx(tmpDec);
            if (sChecksum != sRealChecksum) rc = -2;
            if (rc >= 0)
            {
                string[] words = { 
			                    tmpDec[18].ToString(),
								tmpDec[6].ToString(),
								tmpDec[2].ToString(),
								tmpDec[9].ToString(),
								tmpDec[27].ToString(),
								tmpDec[22].ToString(),

			                };
                sName = String.Concat(words);
                // FitModuleID removes the zero padding added by GetModuleIDEx, and the setter
                // upper-cases, so a module built as "abc" comes back as "ABC".
                this.ModuleID = this.FitModuleID(sName.ToString());

                string[] words1 = { tmpDec[23].ToString(),
                                    tmpDec[10].ToString(),
                                    tmpDec[12].ToString(),
                                    tmpDec[20].ToString(),
                                    tmpDec[15].ToString(),
                                    tmpDec[17].ToString()
			                };
                // Six base-62 digits become two four-digit hex halves; the Instcode setter throws
                // if the result is not eight characters long.
                this.Instcode = this.ReturnInstcodeEx(String.Concat(words1)); 

                string[] words2 = { tmpDec[21].ToString(),
									tmpDec[1].ToString(),
									tmpDec[11].ToString()
			                };
                // Writes straight into the backing fields by ref, so the Lics and Days clamps are
                // not applied to decoded values.
                this.ReturnAddValueEx(String.Concat(words2), ref this.fLics, ref this.AbsolutLics);

                string[] words3 = { tmpDec[26].ToString(),
									tmpDec[8].ToString(),
									tmpDec[7].ToString()
			                };
                this.ReturnAddValueEx(String.Concat(words3), ref this.fDays, ref this.AbsolutDays);

                string[] words4 = { tmpDec[5].ToString(),
									tmpDec[16].ToString()
			                };
                this.ReturnStatusEx(String.Concat(words4), ref this.fDemo, ref this.fWebActivation, ref this.xKeytype, ref this.ForceOnlineCheck, ref this.LocalReuse, ref this.IsSerial, ref this.fExtra);

                string[] words5 = { tmpDec[24].ToString(),
									tmpDec[14].ToString(),
									tmpDec[4].ToString()
			                };
                this.ExpDate = this.ReturnMaxDateEx(String.Concat(words5)); 
            }
            return rc;
        }

		/// <summary>
		/// Fixed widths are used for each part: module 6, installation code 6, Lics, Days and
		/// ExpDate 3 each, status 2 and random 5, giving 28 characters. The Substring list below
		/// scatters these into an order that ExtractKeyData23 reverses by index, so both lists must
		/// change together. Because of the random part, two calls with equal fields give different
		/// keys. An empty Instcode is replaced on this instance.
		/// </summary>
		public string BuildKey()
		{
			string key = "";
            string ai = GetModuleIDEx(ModuleID);
            if (String.IsNullOrEmpty(Instcode))
                Instcode = GetEmptyInstCode();
            string bi = GetInstcodeEx(Instcode);
			string al = GetAddValueEx(Lics, AbsolutLics);
			string as_ = GetAddValueEx(Days, AbsolutDays);
			string bs = GetMaxDateEx(ExpDate);
			// The key-type bits are always 0; KeyType is derived later from ModuleID, ExpDate,
			// Extra, Days and Lics instead.
			string ástatus = GetStatusEx(Demo, WebActivation, 0,ForceOnlineCheck,LocalReuse,IsSerial, Extra);
			// The bound stays below 62^5, so the number always fits five digits.
			string ar = GetRandomEx(916132830);

			string completeKey =
				ar.Substring(2, 1)
				+ al.Substring(1, 1)
				+ ai.Substring(2, 1)
				+ ar.Substring(1, 1)
				+ bs.Substring(2, 1)
				+ ástatus.Substring(0, 1)
				+ ai.Substring(1, 1)
				+ as_.Substring(2, 1)
				+ as_.Substring(1, 1)
				+ ai.Substring(3, 1)
				+ bi.Substring(1, 1)
				+ al.Substring(2, 1)
				+ bi.Substring(2, 1)
				+ ar.Substring(3, 1)
				+ bs.Substring(1, 1)
				+ bi.Substring(4, 1)
				+ ástatus.Substring(1, 1)
				+ bi.Substring(5, 1)
				+ ai.Substring(0, 1)
				+ ar.Substring(4, 1)
				+ bi.Substring(3, 1)
				+ al.Substring(0, 1)
				+ ai.Substring(5, 1)
				+ bi.Substring(0, 1)
				+ bs.Substring(0, 1)
				+ ar.Substring(0, 1)
				+ as_.Substring(0, 1)
				+ ai.Substring(4, 1);

			// The checksum's low-order digit goes in front and the high-order digit at the end,
			// giving 30 characters; ExtractKeyData23 reads them back as last followed by first.
			string crc = GetChecksumEx(completeKey);
			completeKey = crc.Substring(1, 1) + completeKey + crc.Substring(0, 1);
			key = Encode09azAZ(completeKey, CodedPSK);
			// Thirty characters become six blocks of five joined by five dashes.
			key = KeyBlock(key, 5);
			return key;
		}
        
		#endregion public methods

		#region non public methods

		/// <summary>
		/// Extra 1 with Days 7 or 8 marks a verification key, giving licence verification for the
		/// reserved module name and module verification for any other module. Without Extra 1, only
		/// the reserved module name (compared case-insensitively) lets ExpDate codes 101 and 103 to
		/// 106 select special types. Everything else is standard.
		/// </summary>
		private int get_KeyType(string sModule, int dtDate, int iExtra, int iAddDays)
		{
			int rc = KEYTYPE_STANDARD;
			if (iExtra == 1)
			{
				if (iAddDays == 7 || iAddDays == 8)
				{
					if (sModule.ToLower() == "mirage")
					{
						rc = KEYTYPE_LICENCEVERIFICATION;
					}
					else
					{
						rc = KEYTYPE_MODULEVERIFICATION;
					}
				}
			}
			else if (sModule.ToLower() == "mirage")
			{
				if (dtDate == 101) rc = KEYTYPE_COPYPROTECT;
				if (dtDate == 103) rc = KEYTYPE_RESETLOCALRUNNO;
				if (dtDate == 104) rc = KEYTYPE_RESETGLOBALRUNNO;
				if (dtDate == 105) rc = KEYTYPE_TAMPERDETECTIONON;
				if (dtDate == 106) rc = KEYTYPE_TAMPERDETECTIONOFF;
			}
			return rc;
		}

		/// <summary>
		/// Inverse of the ExpDate branch of get_KeyType; any other type, including the verification
		/// types, yields 0.
		/// </summary>
		public int getKeyTypeCode(int keyType)
		{
			int iRes = 0;
			switch (keyType)
			{
				case (int)(KEYTYPE_COPYPROTECT): 	//ModuleID = mirage
					iRes = 101;
					break;
				case (int)(KEYTYPE_RESETLOCALRUNNO): 	//ModuleID = mirage
					iRes = 103;
					break;
				case (int)(KEYTYPE_RESETGLOBALRUNNO): 	//ModuleID = mirage
					iRes = 104;
					break;
				case (int)(KEYTYPE_TAMPERDETECTIONON):	//ModuleID = mirage
					iRes = 105;
					break;
				case (int)(KEYTYPE_TAMPERDETECTIONOFF):	//ModuleID = mirage
					iRes = 106;
					break;

				default:
					iRes = 0;
					break;
			}
			return iRes;
		}

		/// <summary>
		/// Removes leading '0' characters only, e.g. "000ABC" gives "ABC"; an all-zero or empty
		/// input returns an empty string.
		/// </summary>
		public string FitModuleID(string sModul)
		{
			string sModuleID = "";
			for (int i = 0; i < sModul.Length; i++)
			{
				if (sModul[i] != '0')
				{
					sModuleID = sModul.Substring(i, sModul.Length - i);
					break;
				}
			}
			return sModuleID;
		}

        /// <summary>
        /// Each three-digit half is read as a base-62 number and written as four uppercase hex
        /// digits, e.g. "010" gives 62, which becomes "003E".
        /// </summary>
        private string ReturnInstcodeEx(string sIn)
        {
            string sOut = "";
            this.FitForCodeDecode(sIn, 6);
            int i0 = Get09azAZAsInt(sIn.Substring(0, 3));
            sOut = IntToHex(i0, 4);
            i0 = Get09azAZAsInt(sIn.Substring(3, 3));
            sOut = sOut + IntToHex(i0, 4);
            return sOut;
        }

		/// <summary>
		/// Keeps the rightmost iLen characters or left-pads with '0', e.g. ("ABC", 5) gives
		/// "00ABC".
		/// </summary>
		private string FitForCodeDecode(string sInput, int iLen)
		{
			string sOut = sInput;
			if (sOut.Length > iLen)
			{
				sOut = sOut.Substring(sOut.Length - iLen, iLen);
			}
			if (sOut.Length < iLen)
			{
				sOut = this.FillString(sOut, '0', iLen, true);
			}
			return sOut;
		}

		/// <summary>
		/// Pads with c up to maxLen, at the front or the back; strings already that long are
		/// returned unchanged.
		/// </summary>
		private string FillString(string s,char c,int maxLen,bool atFront)
		{
			StringBuilder sb = new StringBuilder(maxLen);
			sb.Append(s);
			for (int i = s.Length; i < maxLen; i++)
			{
				if (atFront)
					sb.Insert(0, c);
				else
					sb.Append(c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Inverse of GetAddValueEx: 65536 and above sets the absolute flag, then 32768 and above
		/// means a negative value. E.g. 32773 gives a relative -5. Always returns true.
		/// </summary>
		public bool ReturnAddValueEx(string sIn, ref int val, ref bool isAbsolute)
		{
			bool ok = true;
			bool bAbs = false;
			int i = Get09azAZAsInt(sIn);
			if (i >= 65536)
			{
				bAbs = true;
				i = i - 65536;
			}
			else
			{
				bAbs = false;
			}
			if (i >= 32768)
			{
				i = -(i - 32768);
			}
			val = i;
			isAbsolute = bAbs;
			return ok;
		}

		/// <summary>
		/// Unpacks the bit layout written by GetStatusEx.
		/// </summary>
		private bool ReturnStatusEx(string sIn, ref int iDemo, ref int iWebActivation, ref int iKeytype, ref bool bForceOnlineCheck, ref bool bLocalReuse, ref bool bIsSerial, ref int iExtra)
		{
			bool ok = true;
			int i = Get09azAZAsInt(sIn);
			iDemo = (i & 0x3);				/* bit 0 and 1 */
			iWebActivation = (i & 0xC) / (1 << 2); /* bit 2 and 3 */
			bForceOnlineCheck = ((i & 0x10) == 0x10); /* bit 4 */
			iKeytype = (i & 0x60) / (1 << 5);		/* bit 5 and 6 */
			bLocalReuse = ((i & 0x80) == 0x80); /* bit 7 */
			bIsSerial = ((i & 0x100) == 0x100); /* bit 8 */
			iExtra = (i & 0x600) / (1 << 9);		/* bit 9 and 10 */
			return ok;
		}

		private int ReturnMaxDateEx(string sIn)
		{
			return this.Get09azAZAsInt(sIn);
		}

        /// <summary>
        /// Throws on characters outside the base-62 alphabet and left-pads with '0' to six
        /// characters, e.g. "AB" becomes "0000AB".
        /// </summary>
        private string GetModuleIDEx(string sModule)
        {
            string sModuleID = sModule.Trim();
            for (int i = 0; i < sModule.Length; i++)
            {
                if (GetNrOf09azAZ(sModule[i]) < 0)
                {
                    throw new Exception("Module " + sModule + " contains an invalid character");
                }
            }
            if (sModuleID.Length < 6)
            {
                sModuleID = ("000000").Substring(0, 6-sModuleID.Length) + sModuleID;
                if (sModuleID.Length > 6)
                {
                    throw new Exception("Module " + sModule + " is too long (max 6 chars)");
                }
            }
            return sModuleID;
        }
		private string GetEmptyInstCode()
		{
			return CodeDecode("00000000", "B3F5AA23");
		}

		/// <summary>
		/// XORs data with the key two hex digits at a time, repeating the key often enough to cover
		/// data; e.g. "0F" with "F0" gives "FF". A trailing odd digit is dropped, and any exception
		/// is swallowed, returning what was built so far.
		/// </summary>
		private string CodeDecode(string data, string PSK)
		{
			string sub = "";
			try
			{
				string sCode = "";
				string sData = data;
				int i = (sData.Length / PSK.Length) + 1;
				for (int j = 1; j <= i; j++)
				{
					sCode = sCode + PSK;
				}
				for (int j = 0; j <= sData.Length / 2 - 1; j++)
				{
					int x = this.HexToInt(sData.Substring(j * 2, 2));
					int y = this.HexToInt(sCode.Substring(j * 2, 2));
					i = x ^ y;
					sub = sub + this.IntToHex(i, 2);
				}
			}
			catch (Exception)
			{
			}
			return sub;
		}

        /// <summary>
        /// Splits the normalised eight hex digits into two 16-bit halves and writes each as three
        /// base-62 digits; 65535 fits, since three digits reach 238327.
        /// </summary>
        private string GetInstcodeEx(string sInstcode)
        {
            string sIn = this.FitForCodeDecode(sInstcode, 8);

            int i0 = this.HexToInt(sIn.Substring(0, 4));
            string sOut = GetIntAs09azAZ(i0, 3);
            i0 = this.HexToInt(sIn.Substring(4, 4));
            sOut += GetIntAs09azAZ(i0, 3);
            sOut = this.FitForCodeDecode(sOut,6);
                return sOut;
        }

        /// <summary>
        /// Caps the magnitude at 32767, adds 32768 for negative values and 65536 for absolute ones;
        /// e.g. -5 absolute gives 5 + 32768 + 65536 = 98309, still within three base-62 digits.
        /// </summary>
        private string GetAddValueEx(int iVal, bool bIsAbsolute)
        {
            int iTmp = Math.Abs(iVal);
            if (iTmp > 32767)
                iTmp = 32767;
            if (iVal < 0)
            {
                iTmp = iTmp + 32768;
            }
            if (bIsAbsolute)
            {
                iTmp = iTmp + 65536;
            }
            return this.GetIntAs09azAZ(iTmp, 3);
        }

		private string GetMaxDateEx(int dtDate)
		{
			return this.GetIntAs09azAZ(dtDate, 3);
		}

		/// <summary>
		/// Packs Demo into bits 0-1, WebActivation 2-3, ForceOnlineCheck 4, key type 5-6,
		/// LocalReuse 7, IsSerial 8 and Extra 9-10. E.g. Demo 1, WebActivation 3 and LocalReuse
		/// give 1 + 12 + 128 = 141 = 2*62 + 17, written as "2h".
		/// </summary>
		private string GetStatusEx(int iDemo, int iWebActivation, int iKeytype, bool bForceOnlineCheck, bool bLocalReuse, bool bIsSerial, int iExtra)
		{
			if (iDemo > 3 || iDemo < 0)
				throw new Exception("Demovalue (" + iDemo + ") is out of range.");
			if (iWebActivation > 3 || iWebActivation < 0)
				throw new Exception("WebActivation (" + iWebActivation + ") is out of range.");
			if (iKeytype > 3 || iKeytype < 0)
				throw new Exception("Keytype (" + iKeytype + ") is out of range.");
			int iTmp = iDemo;
			iTmp = iTmp + iWebActivation * 4;
			if (bForceOnlineCheck)
			{
				iTmp = iTmp + 16;
			}
			iTmp = iTmp + iKeytype * 32;
			if (bLocalReuse)
			{
				iTmp = iTmp + 128;
			}
			if (bIsSerial)
			{
				iTmp = iTmp + 256;
			}
			iTmp = iTmp + iExtra * (1 << 9);
			return this.GetIntAs09azAZ(iTmp, 2);
		}

		/// <summary>
		/// Creates a new Random on every call and returns five base-62 digits of a value below
		/// seed.
		/// </summary>
		private string GetRandomEx(int seed)
		{
			Random rndNr = new Random();
			int i = rndNr.Next(seed);
			return this.GetIntAs09azAZ(i, 5);
		}

        /// <summary>
        /// Computes MD5 of the text in the system default encoding, XORs bytes 0-7 into the low
        /// byte and bytes 4-11 into the high byte. Only two base-62 digits are kept, which is the
        /// value modulo 3844.
        /// </summary>
        private string GetChecksumEx(string text)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            Byte[] buffer = Encoding.Default.GetBytes(text);
            Byte[] hashByte = md5.ComputeHash(buffer);
            Byte bCalc = 0;
            bCalc = (Byte)(hashByte[0] ^ hashByte[1] ^ hashByte[2] ^ hashByte[3] ^ hashByte[4] ^ hashByte[5] ^ hashByte[6] ^ hashByte[7]);
            int i = bCalc;
            bCalc = (Byte)(hashByte[4] ^ hashByte[5] ^ hashByte[6] ^ hashByte[7] ^ hashByte[8] ^ hashByte[9] ^ hashByte[10] ^ hashByte[11]);
            i = i + 256 * bCalc;
            return this.GetIntAs09azAZ(i, 2);
        }

		/// <summary>
		/// Drops every character outside the base-62 alphabet, keeping the rest in order.
		/// </summary>
		private string Fit09azAZ(string sCode)
		{
			string sOut = "";
			for (int i = 0; i < sCode.Length; i++)
			{
				if (this.GetNrOf09azAZ(sCode[i]) >= 0)
				{
					sOut = sOut + sCode[i];
				}
			}
			return sOut;
		}

        /// <summary>
        /// '0'-'9' map to 0-9, 'a'-'z' to 10-35 and 'A'-'Z' to 36-61; anything else, including
        /// non-ASCII, gives -1.
        /// </summary>
        private int GetNrOf09azAZ(char c)
        {
            int value = -1;
            int ic = c;
            if ((ic >= 48) && (ic <= 57))
            {
                value = ic - 48;
            }
            else if ((ic >= 65) && (ic <= 90))
            {
                value = ic - 65 + 36;
            }
            else if ((ic >= 97) && (ic <= 122))
            {
                value = ic - 97 + 10;
            }
            return value;
        }

		/// <summary>
		/// Inverse of GetNrOf09azAZ: 'W' plus 10 is 'a' and 0x1D plus 36 is 'A'; digits outside
		/// 0-61 become '0'.
		/// </summary>
		private char Get09azAZChar(int digit)
		{
			char c = '0';
			if ((digit >= 0) && (digit <= 9))
			{
				c = (char)((int)'0' + digit);
			}
			else if ((digit >= 10) && (digit <= 35))
			{
				c = (char)((int)'W' + digit);
			}
			else if ((digit >= 36) && (digit <= 61))
			{
				c = (char)((int)'\x1D' + digit);
			}
			return c;
		}

		/// <summary>
		/// Subtracts the key digits, wrapping by 62, while walking the key backwards from the same
		/// start as Encode09azAZ so the two stay aligned. The start is length - (5 mod length) - 1,
		/// because % binds before -. E.g. a 20-character key starts at index 14 and wraps from 0 to
		/// 19.
		/// </summary>
		private string Decode09azAZ(string sEncoded, string sCode)
		{
			string sOut = "";
			sCode = this.Fit09azAZ(sCode);
			int pointer = sCode.Length - 5 % sCode.Length - 1;
			for (int i = 0; i < sEncoded.Length; i++)
			{
				int value = this.GetNrOf09azAZ(sEncoded[i]) - this.GetNrOf09azAZ(sCode[pointer]);
				if (value < 0)
					value = 62 + value;
				sOut = sOut + this.Get09azAZChar(value);
				pointer--;
				if (pointer < 0)
					pointer = sCode.Length + pointer;
			}
			return sOut;
		}

		/// <summary>
		/// Adds one key digit per character modulo 62, using the same backward key walk that
		/// Decode09azAZ undoes.
		/// </summary>
		private string Encode09azAZ(string toEncode, string code)
		{
			string se = "";
			code = this.Fit09azAZ(code);
			int pointer = code.Length - 5 % code.Length - 1;
			for (int i = 0; i < toEncode.Length; i++)
			{
				int value = this.GetNrOf09azAZ(toEncode[i]) + this.GetNrOf09azAZ(code[pointer]);
				value = value % 62;
				se = se + this.Get09azAZChar(value);
				pointer--;
				if (pointer < 0)
					pointer = code.Length + pointer;
			}
			return se;
		}

		/// <summary>
		/// Reads big-endian base 62 from at most the last five characters, e.g. "1A" gives 1*62 +
		/// 36 = 98.
		/// </summary>
		private int Get09azAZAsInt(string s09azAZ)
		{
			int iStrVal = 0;
			int iFaktor = 1;
			int i = s09azAZ.Length - 5;
			if (i < 0)
				i = 0;
			for (int j = s09azAZ.Length - 1; j >= i; j--)
			{
				int i09azAZ = this.GetNrOf09azAZ(s09azAZ[j]);
				iStrVal = iStrVal + i09azAZ * iFaktor;
				iFaktor = iFaktor * 62;
			}
			return iStrVal;
		}

		/// <summary>
		/// Uppercase hex left-padded with '0' to len; longer values are not truncated.
		/// </summary>
		private string IntToHex(int i, int len)
		{
			return this.FillString(i.ToString("X"), '0', len,true);
		}

        /// <summary>
        /// Skips non-hex characters without advancing the place value, e.g. "1-F" gives 31.
        /// </summary>
        private int HexToInt(string sHex)
        {
            int i = 0;
            int fak = 1;
            
            for (int j = sHex.Length - 1; j >= 0; j--)
            {
                int ch = sHex[j];
                int d = -1;
                if ((ch >= 48) && (ch <= 57))
                {
                    d = ch - 48;
                }
                else if ((ch >= 65) && (ch <= 70))
                {
                    d = ch - 65 + 10;
                }
                else if ((ch >= 97) && (ch <= 102))
                {
                    d = ch - 97 + 10;
                }
                if (d >= 0)
                {
                    i = i + d * fak;
                    fak = fak * 16;
                }
            }
            return i;
        }

		/// <summary>
		/// Counts digits with floating-point division and emits them high to low, then keeps the
		/// rightmost len digits or left-pads with '0'. E.g. (62, 3) gives "10" padded to "010", and
		/// (3844, 2) gives "100" trimmed to "00".
		/// </summary>
		private string GetIntAs09azAZ(int value, int len)
		{
			int digits = 0;
			double db0;
			do
			{
				double i = Math.Pow(62, digits);
				db0 = value / i;
				digits++;
			} while (db0 >= 62);
			string res = "";
			for (int i = digits - 1; i >= 0; i--)
			{
				double d62pow = Math.Pow(62, i);
				int tmp = (int)((double)value / d62pow);
				res = res + this.Get09azAZChar(tmp);
				value = (int)(value - (d62pow * tmp));
			}
			if (res.Length > len)
			{
				res = res.Substring(res.Length - len, len);
			}
			if (res.Length < len)
			{
				res = (this.FillString("", '0', len,true)).Substring(0,len - res.Length) + res;
			}
			return res;
		}

        /// <summary>
        /// Groups the base-62 characters into blocks of noChars and puts a separator after each
        /// full block except the last.
        /// </summary>
        private string KeyBlock(string key, int noChars)
        {
            string sOut = "";
            string sKey = Fit09azAZ(key);
            for (int i = 0; i < sKey.Length; i++)
            {
                sOut += sKey[i];
                if (((i + 1) % noChars) == 0)
                { if (i < sKey.Length - 1) { sOut += KEYBLOCKSEPARATOR; } }
            }
            return sOut;
        }

        /// <summary>
        /// Appends each character's code as unpadded uppercase hex, e.g. 'A' gives "41"; codes
        /// below 0x10 give a single digit.
        /// </summary>
        public string StringToHex2String(string plain)
        {
            string s = "";
            for (int i = 0; i < plain.Length; i++)
            {
                char c = plain[i];
                s += Convert.ToInt32(c).ToString("X");
            }
            return s;
        }

		#endregion non public methods
	}
}
