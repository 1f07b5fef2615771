// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Authentication.AuthenticationHelper: the secrets the
// authentication service gives come encrypted as the framework's stored secrets are (AESEncodingHelper: the maker's key
// is not known here); the domain and application name whose secret it is.
namespace Lanlavik.Progiciel.Data.Authentication
{
    public static class AuthenticationHelper
    {
        /// <summary>The secret in clear, from the encrypted form the authentication service gives.</summary>
        public static string DecryptSecret(string encryptedSecret, int domainId, RadicalApplication application)
        {
            return new AESEncodingHelper().DecryptString(encryptedSecret);
        }
    }
}
