// Written for the missing legacy runtime PelteLinMySQL.NET: symmetric encryption of the
// program's own values (AES-CBC, key derived from pass phrase and salt).
using System;
using System.Security.Cryptography;
using System.Text;

namespace PelteLinMySQL.NET
{
    public static class SWsecurity
    {
        /// <summary>
        /// AES with a keySize-bit key derived by PBKDF2 (hashAlgorithm, iterations) from passPhrase
        /// and salt; initVector gives the 16 IV bytes. Returns Base64; Decrypt with the same
        /// arguments reverses it.
        /// </summary>
        public static string Encrypt(string plainText, string passPhrase, string salt, string hashAlgorithm, int iterations, string initVector, int keySize)
        {
            using (ICryptoTransform enc = createAes(passPhrase, salt, hashAlgorithm, iterations, initVector, keySize, true))
            {
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                return Convert.ToBase64String(enc.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        public static string Decrypt(string cipherText, string passPhrase, string salt, string hashAlgorithm, int iterations, string initVector, int keySize)
        {
            using (ICryptoTransform dec = createAes(passPhrase, salt, hashAlgorithm, iterations, initVector, keySize, false))
            {
                byte[] cipher = Convert.FromBase64String(cipherText);
                return Encoding.UTF8.GetString(dec.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        private static ICryptoTransform createAes(string passPhrase, string salt, string hashAlgorithm, int iterations, string initVector, int keySize, bool encrypt)
        {
            using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(passPhrase, Encoding.ASCII.GetBytes(salt), iterations, new HashAlgorithmName(hashAlgorithm)))
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                byte[] key = kdf.GetBytes(keySize / 8);
                byte[] iv = Encoding.ASCII.GetBytes(initVector);
                return encrypt ? aes.CreateEncryptor(key, iv) : aes.CreateDecryptor(key, iv);
            }
        }
    }
}
