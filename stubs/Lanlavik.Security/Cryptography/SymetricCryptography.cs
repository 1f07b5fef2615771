// Stand-in for the maker's framework class Lanlavik.Security.Cryptography.SymetricCryptography: symmetric (AES) decryption of a text with a key its caller names.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Lanlavik.Security.Cryptography
{
    public static class SymetricCryptography
    {
        /// <summary>The clear text of an encrypted one: base 64 of the 16-byte IV followed by the AES-CBC (PKCS7) cipher text,
        /// under the 256-bit key that is the SHA-256 of the caller's key text (UTF-8).</summary>
        public static string DecryptString(string encryptedText, string key)
        {
            ArgumentNullException.ThrowIfNull(encryptedText);
            ArgumentNullException.ThrowIfNull(key);
            byte[] data = Convert.FromBase64String(encryptedText);
            if (data.Length < 16)
                throw new CryptographicException("The encrypted text is too short.");
            using Aes aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            byte[] clear = aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16), PaddingMode.PKCS7);
            return Encoding.UTF8.GetString(clear);
        }
    }
}
