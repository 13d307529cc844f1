using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace SelvaLix.service
{
    /// <summary>
    /// This code is based on http://stackoverflow.com/a/2131697
    /// </summary>
    public class EncryptedStringMac
    {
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
            // We are now going to create an instance of the 
            // Aes object.
            using (AesCryptoServiceProvider myAes = GetProvider(Encoding.Default.GetBytes(passPhrase)))
            {
                // Create a encryptor to perform the stream transform.
                var encodedSourceString = Encoding.UTF8.GetBytes(plainSourceStringToEncrypt);

                var encryptor = myAes.CreateEncryptor();

                // Create a memory stream so it can be returned to
                // the calling method
                var msEncrypt = new MemoryStream();

                var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write);

                // Write all data to the stream.
                csEncrypt.Write(encodedSourceString, 0, encodedSourceString.Length);
                csEncrypt.FlushFinalBlock();

                // Return the encrypted Stream as a byte array.
                byte[] retStr = msEncrypt.ToArray();
                return Convert.ToBase64String(retStr);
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
            // We are now going to create an instance of the 
            // Aes object.
            using (AesCryptoServiceProvider myAes = GetProvider(Encoding.Default.GetBytes(passphrase)))
            {
                // Create a decryptor to perform the stream transform.
                var encodedSourceBytes = Convert.FromBase64String(base64StringToDecrypt);
                var decryptor = myAes.CreateDecryptor();

                var msDecrypt = new MemoryStream(encodedSourceBytes, 0, encodedSourceBytes.Length);
                var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read);

                return (new StreamReader(csDecrypt)).ReadToEnd();
            }
        }
        private static AesCryptoServiceProvider GetProvider(byte[] key)
        {
            AesCryptoServiceProvider result = new AesCryptoServiceProvider();

            result.BlockSize = 128;
            result.KeySize = 128;
            result.Mode = CipherMode.CBC;
            result.Padding = PaddingMode.PKCS7;

            result.GenerateIV();
            result.IV = new byte[16];

            var rfc2898 = GetKey(key, result);
            result.Key = rfc2898;

            return result;
        }
        private static byte[] GetKey(byte[] suggestedKey, SymmetricAlgorithm p)
        {
            byte[] result = suggestedKey;
            List<byte> resultA = new List<byte>();
            for (int i = 0; i < p.LegalKeySizes[0].MinSize; i += 8)
            {
                resultA.Add(result[(i / 8) % result.Length]);
            }
            result = resultA.ToArray();
            return result;
        }
    }
}
