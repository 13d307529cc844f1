using System;
using System.Security.Cryptography;
using System.Text;

namespace SelvaLix.service
{
    /// <summary>
    /// Uses AES with a 128 bit key.
    /// The key is derived from the first 16 bytes of the sha256 hash of the password.
    /// This code is based on http://stackoverflow.com/q/8546849
    /// </summary>
    public class EncryptedStringWin
    {
        private static ICryptoTransform __Get_AES128_Transform(string password, bool AsDecryptor)
        {
            SHA256CryptoServiceProvider pSHA256 = new SHA256CryptoServiceProvider();

            // We need this to normalize the incoming key
            byte[] pHashedKey = pSHA256.ComputeHash(System.Text.Encoding.Unicode.GetBytes(password));

            // The 128 bit key
            byte[] pKey = new byte[16];

            // The IV stays all zero
            byte[] pHashedIV = new byte[16];

            // Copy the first 16 bytes of the hash into the key
            Buffer.BlockCopy(pHashedKey, 0, pKey, 0, 16);

            if (AsDecryptor) return new AesCryptoServiceProvider().CreateDecryptor(pKey, pHashedIV);
            else return new AesCryptoServiceProvider().CreateEncryptor(pKey, pHashedIV);
        }
        /// <summary>
        /// Using AES encryption along with a shared key for encryption and
        /// decryption. Your source key should be stored somewhere and not be
        /// viewable by the client, for example using LicenseProtect.Net.
        /// This method takes the plain string and returns an encrypted string
        /// version
        /// </summary>
        /// <param name="plainSourceStringToEncrypt">The string you want to encrypt</param>
        /// <param name="passPhrase">The key you want to use to do the encryption</param>
        /// <returns>An encrypted string using AES encryption and the provided Key</returns>
        public static string EncryptString(string plainSourceStringToEncrypt, string passPhrase)
        {
            // Make a ByteArray out of the string
            byte[] pBytes = System.Text.Encoding.Unicode.GetBytes(plainSourceStringToEncrypt);

            using (ICryptoTransform pEncryptor = __Get_AES128_Transform(passPhrase, false))
            {
                // Transform the string of bytes 
                byte[] pEncrypted = pEncryptor.TransformFinalBlock(pBytes, 0, pBytes.Length);

                // Return the string
                return Convert.ToBase64String(pEncrypted);
            }
        }

        /// <summary>
        /// Using AES encryption along with a shared key for encryption and
        /// decryption. 
        /// This method takes the base64 string and returns an the plain source text
        /// version
        /// </summary>
        /// <param name="base64StringToDecrypt">The string you want to decrypt</param>
        /// <param name="passphrase">The key you want to use to do the decryption</param>
        /// <returns>an plain source string</returns>
        public static string DecryptString(string base64StringToDecrypt, string passphrase)
        {
            byte[] pBytes = System.Convert.FromBase64String(base64StringToDecrypt);

            using (ICryptoTransform pDecryptor = __Get_AES128_Transform(passphrase, true))
            {
                byte[] pDecrypted = pDecryptor.TransformFinalBlock(pBytes, 0, pBytes.Length);

                return System.Text.Encoding.Unicode.GetString(pDecrypted);
            }
        }
    }
}
