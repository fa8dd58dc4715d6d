/*
 * Encrypts the account credentials that UserInfo.EnText stores and DeText reads back: AES with a
 * key made from the SHA-256 of the user's client key, a fresh IV in front of the cipher text, all
 * in Base64. A null text stays null.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace BrivaNex.Utility
{
    public static class CryptTool
    {
        public static string EncryptString(string text, string key)
        {
            if (text == null)
            {
                return null;
            }
            using (Aes aes = NewAes(key))
            {
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(text);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        public static string DecryptString(string text, string key)
        {
            if (text == null)
            {
                return null;
            }
            byte[] data = Convert.FromBase64String(text);
            using (Aes aes = NewAes(key))
            {
                aes.IV = data.Take(16).ToArray();
                byte[] plain = aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16);
                return Encoding.UTF8.GetString(plain);
            }
        }

        private static Aes NewAes(string key)
        {
            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? ""));
            }
            return aes;
        }
    }
}
