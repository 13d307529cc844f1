/*
 * Encrypts and decrypts strings with a password. The text is taken as UTF-16 bytes,
 * PasswordDeriveBytes with a fixed salt derives a 32-byte key and a 16-byte IV, Rijndael encrypts
 * the bytes, and the result is returned as Base64 text; decryption reverses each step. Both public
 * methods must derive key and IV from the same password and in the same order for a round trip to
 * work.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SelvaLix.Impl
{
    /// <summary>
    /// Cryptography implements some methods used to encrypt and decrypt data, be warned to change the encryption string, if you destroy encryption with encrypted data, all data is gone.
    /// </summary>
    public class Cryptography
    {
        static byte[] EncryptString(byte[] clearText, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearText, 0, clearText.Length);
            // Closing the CryptoStream writes the final padded block; reading ms before this would
            // miss it.
            cs.Close();
            byte[] encryptedData = ms.ToArray();
            return encryptedData;
        }

        /// <summary>
        /// Encrypt a String and take care of all the stuff
        /// </summary>
        /// <returns>encrypted text</returns>
        public static string EncryptString(string clearText, string Password)
        {
            byte[] clearTextBytes = Encoding.Unicode.GetBytes(clearText);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d });
            // The key is drawn first and the IV from the following bytes of the same derivation,
            // so swapping these two calls would break decryption of existing data.
            byte[] encryptedData = EncryptString(clearTextBytes, pdb.GetBytes(32), pdb.GetBytes(16));
            return Convert.ToBase64String(encryptedData);
        }

        static byte[] DecryptString(byte[] cipherData, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(cipherData, 0, cipherData.Length);
            cs.Close();
            byte[] decryptedData = ms.ToArray();
            return decryptedData;
        }

        /// <summary>
        /// Decrypt the Chiffre Text into String again
        /// </summary>
        /// <returns>Clear Text</returns>
        public static string DecryptString(string cipherText, string Password)
        {
            // Null or empty input returns an empty string without decrypting anything.
            if (string.IsNullOrEmpty(cipherText)) return string.Empty;

            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d });
            byte[] decryptedData = DecryptString(cipherBytes, pdb.GetBytes(32), pdb.GetBytes(16));
            return Encoding.Unicode.GetString(decryptedData);
        }
    }
}
