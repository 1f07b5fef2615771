// Stand-in for the maker's framework class Lanlavik.AESEncodingHelper: stored secrets (transport and account passwords)
// are kept AES-encrypted, as base64 of IV + cipher text. The key is taken from the setting LANLAVIK_AES_KEY
// (environment); the maker's key is not known here.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Lanlavik
{
    public class AESEncodingHelper
    {
        private static byte[] Key => SHA256.HashData(Encoding.UTF8.GetBytes(Environment.GetEnvironmentVariable("LANLAVIK_AES_KEY") ?? string.Empty));

        public string EncryptToString(string value)
        {
            return Convert.ToBase64String(Encrypt(value));
        }

        /// <summary>The value encrypted: IV + cipher text (EncryptToString gives it in base64).</summary>
        public byte[] Encrypt(string value)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                aes.GenerateIV();
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(value ?? string.Empty), aes.IV);
                byte[] data = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(data, 0);
                cipher.CopyTo(data, aes.IV.Length);
                return data;
            }
        }

        /// <summary>Decrypts a value from EncryptToString; null or empty gives it back as it is.</summary>
        public string DecryptString(string encrypted)
        {
            if (string.IsNullOrEmpty(encrypted))
                return encrypted;

            byte[] data = Convert.FromBase64String(encrypted);
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
            }
        }
    }
}
