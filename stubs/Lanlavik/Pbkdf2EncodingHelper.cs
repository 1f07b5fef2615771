// Stand-in for the maker's framework class Lanlavik.Pbkdf2EncodingHelper: a password kept as a PBKDF2 hash
// (HMAC-SHA256, 100,000 rounds, 16-byte salt), as base64 of salt + hash; the maker's format is not known here.
using System;
using System.Security.Cryptography;

namespace Lanlavik
{
    public static class Pbkdf2EncodingHelper
    {
        private const int SaltSize = 16;
        private const int HashSize = 32;
        private const int Iterations = 100000;

        /// <summary>The hash of the password, with a new salt.</summary>
        public static string HashPassword(string password)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(password ?? string.Empty, salt, Iterations, HashAlgorithmName.SHA256, HashSize);
            byte[] data = new byte[SaltSize + HashSize];
            salt.CopyTo(data, 0);
            hash.CopyTo(data, SaltSize);
            return Convert.ToBase64String(data);
        }

        /// <summary>Whether the password gives the hash (from HashPassword); false for no hash or one of another form.</summary>
        public static bool VerifyHashedPassword(string password, string hashedPassword)
        {
            if (string.IsNullOrEmpty(hashedPassword))
                return false;

            byte[] data;
            try
            {
                data = Convert.FromBase64String(hashedPassword);
            }
            catch (FormatException)
            {
                return false;
            }
            if (data.Length != SaltSize + HashSize)
                return false;

            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(password ?? string.Empty, data.AsSpan(0, SaltSize), Iterations, HashAlgorithmName.SHA256, HashSize);
            return CryptographicOperations.FixedTimeEquals(hash, data.AsSpan(SaltSize));
        }
    }
}
