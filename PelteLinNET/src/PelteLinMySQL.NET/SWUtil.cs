// Written for the missing legacy runtime PelteLinMySQL.NET: string, date, path, config and
// ticket helpers, static so callers can use them as extension methods and with using static.
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using log4net;
using MySql.Data.MySqlClient;

namespace PelteLinMySQL.NET
{
    public static class SWUtil
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly string[] isoFormats =
        {
            "yyyy-MM-dd'T'HH:mm:ss.FFFFFFFK", "yyyy-MM-dd HH:mm:ss.FFFFFFFK", "yyyy-MM-dd'T'HH:mmK", "yyyy-MM-dd"
        };

        // the int passed by isTicketValid to unscrambleTimestamp; the program scrambles with 5
        private const int TICKET_SHIFT = 5;

        public static int strToIntDef(string s, int def)
        {
            int i;
            return int.TryParse((s ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : def;
        }

        public static double strToDoubleDef(string s, double def)
        {
            double d;
            return double.TryParse((s ?? "").Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : def;
        }

        public static bool isStringAnInteger(string s)
        {
            int i;
            return int.TryParse((s ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i);
        }

        public static bool isStrYes(string s)
        {
            switch ((s ?? "").Trim().ToLower())
            {
                case "true": case "t": case "yes": case "y": case "j": case "ja": case "wahr": case "on": case "1":
                    return true;
            }
            return false;
        }

        public static bool isStrNo(string s)
        {
            switch ((s ?? "").Trim().ToLower())
            {
                case "false": case "f": case "no": case "n": case "nein": case "falsch": case "off": case "0":
                    return true;
            }
            return false;
        }

        /// <summary>
        /// AppSettings value or def; with asPath a relative value is taken from the application's
        /// base directory, with '\' read as the directory separator.
        /// </summary>
        public static string getAppConfig(string key, string def, bool asPath = false)
        {
            string val = ConfigurationManager.AppSettings[key];
            if (string.IsNullOrEmpty(val))
            {
                val = def;
            }
            if (asPath && !string.IsNullOrEmpty(val))
            {
                val = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, val.Replace('\\', Path.DirectorySeparatorChar));
            }
            return val;
        }

        /// <summary>
        /// Ends a directory path with the separator, so a file name can be appended.
        /// </summary>
        public static string fitPath(string path)
        {
            if (string.IsNullOrEmpty(path) || path.EndsWith("\\") || path.EndsWith("/"))
            {
                return path ?? "";
            }
            return path + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Text after the first marker, or def when s holds no marker.
        /// </summary>
        public static string getStrFrom(string s, string marker, string def)
        {
            int pos = s == null ? -1 : s.IndexOf(marker, StringComparison.Ordinal);
            return pos < 0 ? def : s.Substring(pos + marker.Length);
        }

        /// <summary>
        /// Text before the first marker, or def when s holds no marker.
        /// </summary>
        public static string getStrUpTo(string s, string marker, string def = "")
        {
            int pos = s == null ? -1 : s.IndexOf(marker, StringComparison.Ordinal);
            return pos < 0 ? def : s.Substring(0, pos);
        }

        /// <summary>
        /// Parses an ISO or invariant date text; a zone suffix gives local time. Unreadable text gives
        /// tick 0.
        /// </summary>
        public static DateTime parseISO(string s)
        {
            DateTime dt;
            return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt) ? dt : new DateTime(0);
        }

        public static bool isISODate(this string s)
        {
            DateTime dt;
            return DateTime.TryParseExact((s ?? "").Trim(), isoFormats, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out dt);
        }

        /// <summary>
        /// Reads yyyy-MM-ddTHH:mm:ss with optional fraction and zone (Z keeps UTC); DateTime.MinValue
        /// when s is no ISO date.
        /// </summary>
        public static DateTime getDateTimeFromISOString(this string s)
        {
            DateTime dt;
            return DateTime.TryParseExact((s ?? "").Trim(), isoFormats, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out dt) ? dt : DateTime.MinValue;
        }

        public static string getDateTimeToISOStr(this DateTime dt)
        {
            return dt.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static int diffInMinutes(DateTime from, DateTime to)
        {
            return (int)(to - from).TotalMinutes;
        }

        public static string readXmlAttribute(this XmlNode node, string name, string def)
        {
            XmlAttribute att = node?.Attributes?[name];
            return att == null ? def : att.Value;
        }

        public static string MD5Hash(this string s)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(s ?? "")))
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        public static string getStringFromReader(this MySqlDataReader rdr, string col, string def)
        {
            object val = rdr[col];
            return val == null || val is DBNull ? def : Convert.ToString(val);
        }

        public static long getLongFromReader(this MySqlDataReader rdr, string col, long def)
        {
            object val = rdr[col];
            return val == null || val is DBNull ? def : Convert.ToInt64(val);
        }

        /// <summary>
        /// true when the file is gone afterwards; a failed delete is logged.
        /// </summary>
        public static bool deleteFileifExists(string file)
        {
            try
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
                return true;
            }
            catch (Exception ex)
            {
                log.Error("deleteFileifExists(" + file + ") failed: " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Each group of 4 hex digits is one UTF-16 character, e.g. "00410042" gives "AB".
        /// </summary>
        public static string Hex4StringToString(string hex)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i + 4 <= hex.Length; i += 4)
            {
                sb.Append((char)Convert.ToInt32(hex.Substring(i, 4), 16));
            }
            return sb.ToString();
        }

        /// <summary>
        /// The timestamp's 14 digits (yyyyMMddHHmmss) each shifted by the key character at that
        /// position plus shift, modulo 10; unscrambleTimestamp reverses it with the same key and shift.
        /// </summary>
        public static string scrambleTimestamp(DateTime dt, string key, int shift)
        {
            return shiftDigits(dt.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture), key, shift);
        }

        /// <summary>
        /// DateTime.MinValue when the ticket does not decode to a timestamp.
        /// </summary>
        public static DateTime unscrambleTimestamp(string ticket, string key, int shift)
        {
            DateTime dt;
            string digits = shiftDigits((ticket ?? "").Trim(), key, -shift, -1);
            return DateTime.TryParseExact(digits, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt) ? dt : DateTime.MinValue;
        }

        /// <summary>
        /// A ticket is valid when its timestamp is at most validMinutes away from now, either way.
        /// </summary>
        public static bool isTicketValid(string ticket, string key, int validMinutes)
        {
            DateTime dt = unscrambleTimestamp(ticket, key, TICKET_SHIFT);
            return dt != DateTime.MinValue && Math.Abs(diffInMinutes(dt, DateTime.Now)) <= validMinutes;
        }

        private static string shiftDigits(string digits, string key, int shift, int sign = 1)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < digits.Length; i++)
            {
                if (!char.IsDigit(digits[i]))
                {
                    return "";
                }
                int k = string.IsNullOrEmpty(key) ? 0 : key[i % key.Length];
                sb.Append((char)('0' + (((digits[i] - '0' + sign * k + shift) % 10) + 10) % 10));
            }
            return sb.ToString();
        }
    }
}
