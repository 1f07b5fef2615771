using System.Globalization;
using System.Security.Cryptography;

namespace Lanlavik.PV.Common.UserDirectory
{
    /// <summary>Helpers of the user directory.</summary>
    public static class UserDirectoryHelper
    {
        /// <summary>
        /// The default login of a user: "firstname.name", lower case with the spaces removed; the name alone when
        /// there is no first name.
        /// </summary>
        public static string GenerateUserLogin(string firstName, string name)
        {
            string login = name.Replace(" ", string.Empty).ToLower(CultureInfo.CurrentCulture);
            if (string.IsNullOrEmpty(firstName))
            {
                return login;
            }

            return firstName.Replace(" ", string.Empty).ToLower(CultureInfo.CurrentCulture) + "." + login;
        }

        /// <summary>
        /// A new password of that length, drawn at random from letters and digits.
        /// </summary>
        public static string GenerateUserPassword(int length)
        {
            return RandomNumberGenerator.GetString("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789", length);
        }
    }
}
