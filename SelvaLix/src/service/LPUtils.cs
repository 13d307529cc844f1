// Written for the data layer: the LPUtils members that SelvaLix's Domain calls. The service layer
// adds its own members to this class later.
// Service layer part (below the Domain members): the protocol helpers the service classes call.
// The parameter/result encoding of the LP client protocol is this program's own: a keyed
// keystream with an integrity check, so each decode* reverses its code* and refuses a wrong key.
using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using MySql.Data.MySqlClient;

namespace SelvaLix.service
{
    public static class LPUtils
    {
        /// <summary>
        /// No instcode type is marked as local anywhere in the program, so none is treated as local.
        /// </summary>
        public static bool isInstcodeTypeLocal(int instcodeType)
        {
            return false;
        }

        public static DateTime? getCreatedFromTable(string table, string idColumn, int id)
        {
            return getDateFromTable(table, "Created", idColumn, id);
        }

        public static DateTime? getModifiedFromTable(string table, string idColumn, int id)
        {
            return getDateFromTable(table, "Modified", idColumn, id);
        }

        // Table and column names come from the entities; only the id is a value.
        private static DateTime? getDateFromTable(string table, string column, string idColumn, int id)
        {
            using (MySqlConnection conn = new MySqlConnection(ConfigurationManager.ConnectionStrings["AS3"].ConnectionString))
            using (MySqlCommand cmd = new MySqlCommand(string.Format("select {0} from {1} where {2} = @id", column, table, idColumn), conn))
            {
                cmd.Parameters.AddWithValue("@id", id);
                conn.Open();
                object o = cmd.ExecuteScalar();
                return (o == null || o is DBNull) ? (DateTime?)null : Convert.ToDateTime(o);
            }
        }
        #region XML nodes

        /// <summary>
        /// Inner text of the child element, or the default when the child is missing.
        /// </summary>
        public static string getStringFromNode(XmlNode node, string name, string defaultValue)
        {
            XmlNode child = node == null ? null : node.SelectSingleNode(name);
            return child == null ? defaultValue : child.InnerText;
        }

        public static int getIntFromNode(XmlNode node, string name, int defaultValue)
        {
            int i;
            return int.TryParse(getStringFromNode(node, name, "").Trim(), out i) ? i : defaultValue;
        }

        /// <summary>
        /// yes/true/1 and no/false/0 (any case); anything else gives the default.
        /// </summary>
        public static bool getBoolFromNode(XmlNode node, string name, bool defaultValue)
        {
            switch (getStringFromNode(node, name, "").Trim().ToLower())
            {
                case "yes":
                case "true":
                case "1":
                    return true;
                case "no":
                case "false":
                case "0":
                    return false;
                default:
                    return defaultValue;
            }
        }

        public static XmlElement addSimpleXMLElement(string name, string value, XmlNode parent, XmlDocument doc)
        {
            XmlElement e = doc.CreateElement(name);
            e.InnerText = value ?? "";
            parent.AppendChild(e);
            return e;
        }

        #endregion

        #region values

        /// <summary>
        /// Dates at or before 1900-01-01 (DateTime.MinValue included) count as not set.
        /// </summary>
        public static bool isDateNotSet(DateTime dt)
        {
            return dt <= new DateTime(1900, 1, 1);
        }

        /// <summary>
        /// True when a maximum version is set and the current version is higher, comparing the
        /// dot-separated parts as numbers ("5.10" is higher than "5.9"). An empty maximum or an
        /// empty current version is never outdated.
        /// </summary>
        public static bool IsVersionOutdated(string maxVersion, string currentVersion)
        {
            if (string.IsNullOrEmpty(maxVersion) || string.IsNullOrEmpty(currentVersion))
            {
                return false;
            }
            string[] max = maxVersion.Trim().Split('.');
            string[] cur = currentVersion.Trim().Split('.');
            for (int i = 0; i < Math.Max(max.Length, cur.Length); i++)
            {
                long m = i < max.Length ? versionPart(max[i]) : 0;
                long c = i < cur.Length ? versionPart(cur[i]) : 0;
                if (c != m)
                {
                    return c > m;
                }
            }
            return false;
        }

        // The leading digits of a version part ("3b" gives 3, "" gives 0).
        private static long versionPart(string part)
        {
            int n = 0;
            while (n < part.Length && n < 18 && char.IsDigit(part[n]))
            {
                n++;
            }
            return n == 0 ? 0 : long.Parse(part.Substring(0, n));
        }

        private const string alphanumeric = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>
        /// Random letters and digits, between minLength and maxLength characters long.
        /// </summary>
        public static string getRandomString(int minLength, int maxLength)
        {
            int length = minLength + randomInt(Math.Max(0, maxLength - minLength) + 1);
            return randomChars(alphanumeric, length);
        }

        /// <summary>
        /// A serial for projects that make their own keys: type 1 digits, type 2 capital letters,
        /// any other type capitals and digits; delimChar after every delimEvery characters.
        /// </summary>
        public static string generateCustomKey(int serialType, int serialLength, string delimChar, int delimEvery)
        {
            string chars = serialType == 1 ? "0123456789" : serialType == 2 ? "ABCDEFGHIJKLMNOPQRSTUVWXYZ" : "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            string raw = randomChars(chars, Math.Max(1, serialLength));
            if (string.IsNullOrEmpty(delimChar) || delimEvery <= 0)
            {
                return raw;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < raw.Length; i++)
            {
                if (i > 0 && i % delimEvery == 0)
                {
                    sb.Append(delimChar);
                }
                sb.Append(raw[i]);
            }
            return sb.ToString();
        }

        public static string convertToBase64(string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value ?? ""));
        }

        /// <summary>
        /// A new unique id for a request (GUID without dashes).
        /// </summary>
        public static string GetNewID()
        {
            return Guid.NewGuid().ToString("N").ToUpper();
        }

        private static int randomInt(int maxExclusive)
        {
            byte[] b = new byte[4];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(b);
            }
            return (int)(BitConverter.ToUInt32(b, 0) % (uint)Math.Max(1, maxExclusive));
        }

        private static string randomChars(string chars, int length)
        {
            byte[] b = new byte[length * 4];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(b);
            }
            StringBuilder sb = new StringBuilder(length);
            for (int i = 0; i < length; i++)
            {
                sb.Append(chars[(int)(BitConverter.ToUInt32(b, i * 4) % (uint)chars.Length)]);
            }
            return sb.ToString();
        }

        #endregion

        #region client parameter encoding

        // Keys for the platform codecs, derived from the project password, the RPW of the call
        // or the ticket time. An empty password gives an empty key, which callers treat as "no
        // security info".
        public static string getMacPw2(string rpw) { return derivePw("mac2", rpw); }
        public static string getMacPw3(string projectPw) { return derivePw("mac3", projectPw); }
        public static string getMacPw8(string projectPw, DateTime ticketUtc) { return derivePw("mac8", projectPw, ticketUtc); }
        public static string getWinPw3(string rpw) { return derivePw("win3", rpw); }
        public static string getWinPw4(string projectPw) { return derivePw("win4", projectPw); }
        public static string getWinPw8(string projectPw, DateTime ticketUtc) { return derivePw("win8", projectPw, ticketUtc); }

        /// <summary>
        /// A fixed permutation of the characters: those at even positions, then those at odd
        /// positions, reversed ("abcdef" gives "fdbeca").
        /// </summary>
        public static string permutPw5(string pw)
        {
            if (string.IsNullOrEmpty(pw))
            {
                return "";
            }
            StringBuilder sb = new StringBuilder(pw.Length);
            for (int i = 0; i < pw.Length; i += 2) sb.Append(pw[i]);
            for (int i = 1; i < pw.Length; i += 2) sb.Append(pw[i]);
            char[] c = sb.ToString().ToCharArray();
            Array.Reverse(c);
            return new string(c);
        }

        public static string codeStringForMac(string value, string pw) { return codeString("mac", value, pw); }
        public static string codeStringForWin(string value, string pw) { return codeString("win", value, pw); }

        /// <summary>
        /// The text coded by codeStringForMac with the same key, or "" when the text is not such
        /// a code or the key is wrong.
        /// </summary>
        public static string decodeStringForMac(string coded, string pw) { return decodeString("mac", coded, pw); }
        public static string decodeStringForWin(string coded, string pw) { return decodeString("win", coded, pw); }

        private static string derivePw(string kind, string pw, DateTime? ticketUtc = null)
        {
            if (string.IsNullOrEmpty(pw))
            {
                return "";
            }
            string input = kind + "|" + pw + (ticketUtc.HasValue ? "|" + ticketUtc.Value.ToString("yyyyMMddHHmmss") : "");
            using (SHA256 sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(input))).Substring(0, 32);
            }
        }

        // Layout (Base64): 8 random bytes, the UTF-8 text XORed with an HMAC-SHA256 keystream of
        // key/salt/counter, then the first 8 bytes of an HMAC over salt and coded text.
        private static string codeString(string platform, string value, string pw)
        {
            byte[] salt = new byte[8];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }
            byte[] data = Encoding.UTF8.GetBytes(value ?? "");
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(platform + "|" + (pw ?? ""))))
            {
                applyKeystream(hmac, salt, data);
                byte[] mac = macOf(hmac, salt, data);
                byte[] all = new byte[salt.Length + data.Length + 8];
                Buffer.BlockCopy(salt, 0, all, 0, 8);
                Buffer.BlockCopy(data, 0, all, 8, data.Length);
                Buffer.BlockCopy(mac, 0, all, 8 + data.Length, 8);
                return Convert.ToBase64String(all);
            }
        }

        private static string decodeString(string platform, string coded, string pw)
        {
            byte[] all;
            try
            {
                all = Convert.FromBase64String(coded ?? "");
            }
            catch (FormatException)
            {
                return "";
            }
            if (all.Length < 16)
            {
                return "";
            }
            byte[] salt = new byte[8];
            byte[] data = new byte[all.Length - 16];
            Buffer.BlockCopy(all, 0, salt, 0, 8);
            Buffer.BlockCopy(all, 8, data, 0, data.Length);
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(platform + "|" + (pw ?? ""))))
            {
                byte[] mac = macOf(hmac, salt, data);
                for (int i = 0; i < 8; i++)
                {
                    if (mac[i] != all[all.Length - 8 + i])
                    {
                        return "";
                    }
                }
                applyKeystream(hmac, salt, data);
            }
            return Encoding.UTF8.GetString(data);
        }

        private static void applyKeystream(HMACSHA256 hmac, byte[] salt, byte[] data)
        {
            byte[] block = null;
            byte[] input = new byte[salt.Length + 4];
            Buffer.BlockCopy(salt, 0, input, 0, salt.Length);
            for (int i = 0; i < data.Length; i++)
            {
                if (i % 32 == 0)
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(i / 32), 0, input, salt.Length, 4);
                    block = hmac.ComputeHash(input);
                }
                data[i] ^= block[i % 32];
            }
        }

        private static byte[] macOf(HMACSHA256 hmac, byte[] salt, byte[] data)
        {
            byte[] input = new byte[salt.Length + data.Length + 1];
            input[0] = 0xFF;
            Buffer.BlockCopy(salt, 0, input, 1, salt.Length);
            Buffer.BlockCopy(data, 0, input, 1 + salt.Length, data.Length);
            return hmac.ComputeHash(input);
        }

        #endregion
    }
}
