// Written for the missing legacy runtime PelteLin.NET: the SWUtil members PelteLin.NET callers use;
// each one is PelteLinMySQL.NET.SWUtil's.
using System;
using Util = PelteLinMySQL.NET.SWUtil;

namespace PelteLin.NET
{
    /// <summary>
    /// Every member forwards its arguments unchanged to the same-named method on the Util alias and
    /// returns that result, so behaviour and exceptions all come from that class.
    /// </summary>
    public static class SWUtil
    {
        public static string fitPath(string path) => Util.fitPath(path);

        public static string getStrFrom(string s, string marker, string def) => Util.getStrFrom(s, marker, def);

        /// <summary>
        /// Unlike getStrFrom, def is optional here and defaults to an empty string, which this
        /// wrapper always passes on explicitly.
        /// </summary>
        public static string getStrUpTo(string s, string marker, string def = "") => Util.getStrUpTo(s, marker, def);

        public static DateTime parseISO(string s) => Util.parseISO(s);

        public static int diffInMinutes(DateTime from, DateTime to) => Util.diffInMinutes(from, to);

        public static bool deleteFileifExists(string file) => Util.deleteFileifExists(file);

        public static string scrambleTimestamp(DateTime dt, string key, int shift) => Util.scrambleTimestamp(dt, key, shift);

        /// <summary>
        /// Takes the same key and shift parameters as scrambleTimestamp above; neither wrapper
        /// checks them before forwarding.
        /// </summary>
        public static DateTime unscrambleTimestamp(string ticket, string key, int shift) => Util.unscrambleTimestamp(ticket, key, shift);
    }
}
