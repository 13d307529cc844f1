/*
 * Encrypts a string into Base64 and decrypts it back, both directions building their AES transform
 * from the same passphrase so that the two calls undo each other. The passphrase and the text are
 * both turned into bytes with UTF-16 little-endian (Encoding.Unicode), so only the same
 * passphrase, given as the same string, decrypts what it encrypted.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace LpWeb
{
    /// <summary>
    /// Encrypts and decrypts strings with AES (128 bit key derived by SHA256 from a passphrase)
    /// </summary>
    public class EncryptedStringWin {
        /// <summary>
        /// Erstellt den 16 Byte AES Transform zum passenden Password
        /// </summary>
        /// <returns></returns>
        static ICryptoTransform __Get_AES128_Transform(string password, bool AsDecryptor)
        {
            // The key is the first 16 of the 32 SHA-256 bytes of the UTF-16 passphrase, so every
            // passphrase yields a 128-bit AES key.
            SHA256CryptoServiceProvider sha = new SHA256CryptoServiceProvider();
            byte[] Key_SHA256 = sha.ComputeHash(Encoding.Unicode.GetBytes(password));
            byte[] workkey = new byte[16];
            byte[] workIV = new byte[16];
            Buffer.BlockCopy(Key_SHA256, 0, workkey, 0, 16);
            if (AsDecryptor)
                return new AesCryptoServiceProvider().CreateDecryptor(workkey, workIV);
            else
                return new AesCryptoServiceProvider().CreateEncryptor(workkey, workIV);
        }
 
        /// <summary>
        /// Encrypts the given plain text string.
        /// A Base64 string of the encrypted data is returned.
        /// </summary>
        public static string EncryptString(string plainSourceStringToEncrypt, string passPhrase)
        {
            byte[] toEncrypt = Encoding.Unicode.GetBytes(plainSourceStringToEncrypt);
                using (ICryptoTransform xform = __Get_AES128_Transform(passPhrase, false))
                {
                    // TransformFinalBlock pads the data to whole 16-byte blocks, e.g. 5 characters
                    // give 10 bytes, padded to 16, which Base64 turns into 24 characters.
                    byte[] fromEncrypt = xform.TransformFinalBlock(toEncrypt, 0, toEncrypt.Length);
                    return Convert.ToBase64String(fromEncrypt);
                }
     
        }
        /// <summary>
        /// Decrypts the Base64 string.
        /// </summary>
        /// <returns>the cleartext string</returns>
        public static string DecryptString(string base64StringToDecrypt,  string passphrase)
        {
       
            byte[] toDecrypt = Convert.FromBase64String(base64StringToDecrypt);
                using (ICryptoTransform xform = __Get_AES128_Transform(passphrase, true))
                {
                    // A wrong passphrase or altered data usually fails the padding check and
                    // throws a CryptographicException instead of returning text.
                    byte[] fromDecrypt = xform.TransformFinalBlock(toDecrypt, 0, toDecrypt.Length);
                    return Encoding.Unicode.GetString(fromDecrypt);
                }

        }
    }
}
