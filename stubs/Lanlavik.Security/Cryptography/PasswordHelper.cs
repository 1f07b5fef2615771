// Stand-in for the maker's framework class Lanlavik.Security.Cryptography.PasswordHelper: crypts passwords and compares crypted ones.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Lanlavik.Security.Cryptography
{
    public static class PasswordHelper
    {
        /// <summary>The crypted (stored) form of a clear password: SHA-256, base 64.</summary>
        public static string CryptPassword(string clearPassword)
        {
            return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(clearPassword ?? string.Empty)));
        }

        /// <summary>The stored form of a password as held by a user (already crypted): kept as it is, trimmed.</summary>
        public static string EncodePassword(string storedPassword)
        {
            return storedPassword?.Trim();
        }

        public static bool CheckPassword(string cryptedPassword, string storedPassword)
        {
            return string.Equals(cryptedPassword, storedPassword, StringComparison.Ordinal);
        }
    }
}
