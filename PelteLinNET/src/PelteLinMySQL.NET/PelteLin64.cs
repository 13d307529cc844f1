// Written for the missing legacy runtime PelteLinMySQL.NET: Base64 transport encoding of strings,
// optionally masked with a key.
using System;
using System.Text;

namespace PelteLinMySQL.NET
{
    public static class PelteLin64
    {
        /// <summary>
        /// UTF-8 bytes XORed with the key's bytes in turn (unchanged for an empty key), as Base64.
        /// </summary>
        public static string encryptBase64(string s, string key)
        {
            return Convert.ToBase64String(xorKey(Encoding.UTF8.GetBytes(s), key));
        }

        public static string decryptBase64(string s, string key)
        {
            return Encoding.UTF8.GetString(xorKey(Convert.FromBase64String(s), key));
        }

        public static string decode64(string s)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(s));
        }

        private static byte[] xorKey(byte[] bytes, string key)
        {
            byte[] k = Encoding.UTF8.GetBytes(key ?? "");
            for (int i = 0; k.Length > 0 && i < bytes.Length; i++)
            {
                bytes[i] ^= k[i % k.Length];
            }
            return bytes;
        }
    }
}
