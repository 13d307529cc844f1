// Written for the missing legacy runtime PelteLin.NET: the reversible encoding of "Coded" columns.
using System;
using System.Text;

namespace PelteLin.NET
{
    public static class SWsecurity
    {
        /// <summary>
        /// UTF-8 bytes mixed with a position-dependent mask, as Base64; unscramble reverses it.
        /// </summary>
        public static string scramble(string s)
        {
            return Convert.ToBase64String(mask(Encoding.UTF8.GetBytes(s ?? "")));
        }

        public static string unscramble(string s)
        {
            return Encoding.UTF8.GetString(mask(Convert.FromBase64String(s ?? "")));
        }

        private static byte[] mask(byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] ^= (byte)(0x5A + 7 * i);
            }
            return bytes;
        }
    }
}
