/*
 * String extension methods that encrypt and decrypt text with parts of the constant KEY. Encrypt
 * and Decrypt pass the whole KEY to Cryptography. The EncryptString/DecryptString pair without a
 * pass phrase cuts the pass phrase, salt and init vector out of KEY at fixed offsets. The pair
 * with a pass phrase takes the caller's phrase and cuts salt and vector at other offsets. Both
 * pairs call SWsecurity with SHA1, 2 iterations and a 256 key size. Each Decrypt mirrors its
 * Encrypt's values, so they must be changed together.
 */
using SelvaLix.Impl;

namespace SelvaLix.Extensions
{
    public static class StringExtension
    {
        /// <summary>
        /// Source of every key part in this class. The largest substring below ends at 97+9 = 106,
        /// so KEY must stay at least 106 characters long.
        /// </summary>
        private const string KEY = "PLACEHOLDER-KEY-0123456789-PLACEHOLDER-KEY-0123456789-PLACEHOLDER-KEY-0123456789-PLACEHOLDER-KEY-0123456789-PLACEHOLDER-KEY-0123456789";

        #region First Encryption using first method.
        /// <summary>
        /// Encrypts the string.
        /// </summary>
        /// <param name="val">The value.</param>
        public static string Encrypt(this string val)
        {
            return Cryptography.EncryptString(val, KEY);
        }
        /// <summary>
        /// Decrypts the string.
        /// </summary>
        /// <param name="val">The value.</param>
        public static string Decrypt(this string val)
        {
            return Cryptography.DecryptString(val, KEY);
        }
        #endregion

        #region Method without first part of password as parameter
        /// <summary>
        /// Encrypts the string.
        /// </summary>
        /// <param name="plainText">The plain text.</param>
        public static string EncryptString(this string plainText)
        {
            string cipherText = string.Empty;
            // p1 is the 18 characters from index 56, used here as the pass phrase.
            string p1 = KEY.Substring(56, 18);
            string salt = KEY.Substring(97, 9);
            string hashAlgorithm = "SHA1";
            int iterations = 2;
            string initVector = KEY.Substring(11, 16);
            int keySize = 256;
            // The same p1, salt, vector, hash name, iteration count and key size appear in
            // DecryptString(this string); a value encrypted here decrypts only with them.
            cipherText = PelteLinMySQL.NET.SWsecurity.Encrypt(plainText, p1, salt, hashAlgorithm, iterations, initVector, keySize);
            return cipherText;
        }

        /// <summary>
        /// Decrypts the string.
        /// </summary>
        /// <param name="cipherText">The cipher text.</param>
        public static string DecryptString(this string cipherText)
        {
            string plainText = string.Empty;
            string p1 = KEY.Substring(56, 18);
            string salt = KEY.Substring(97, 9);
            string hashAlgorithm = "SHA1";
            int iterations = 2;
            string initVector = KEY.Substring(11, 16);
            int keySize = 256;
            plainText = PelteLinMySQL.NET.SWsecurity.Decrypt(cipherText, p1, salt, hashAlgorithm, iterations, initVector, keySize);
            return plainText;
        }
        #endregion

        #region Method with first part of password as parameter
        /// <summary>
        /// Encrypts the string.
        /// </summary>
        /// <param name="plainText">The plain text.</param>
        /// <param name="passPhrase">The pass phrase.</param>
        public static string EncryptString(this string plainText, string passPhrase)
        {
            string cipherText = string.Empty;
            // Salt and vector come from offsets 25 and 74, which differ from the overload without
            // a pass phrase.
            string salt = KEY.Substring(25, 11);
            string hashAlgorithm = "SHA1";
            int iterations = 2;
            string initVector = KEY.Substring(74, 16);
            int keySize = 256;
            cipherText = PelteLinMySQL.NET.SWsecurity.Encrypt(plainText, passPhrase, salt, hashAlgorithm, iterations, initVector, keySize);
            return cipherText;
        }

        /// <summary>
        /// Decrypts the string.
        /// </summary>
        /// <param name="cipherText">The cipher text.</param>
        /// <param name="passPhrase">The pass phrase.</param>
        public static string DecryptString(this string cipherText, string passPhrase)
        {
            string plainText = string.Empty;
            string salt = KEY.Substring(25, 11);
            string hashAlgorithm = "SHA1";
            int iterations = 2;
            string initVector = KEY.Substring(74, 16);
            int keySize = 256;
            // Must use the same salt, vector and settings as EncryptString(this string, string).
            plainText = PelteLinMySQL.NET.SWsecurity.Decrypt(cipherText, passPhrase, salt, hashAlgorithm, iterations, initVector, keySize);
            return plainText;
        }
        #endregion
    }
}
