// Stand-in for the maker's framework enum Lanlavik.Progiciel.Authentication.AuthenticationModes: how the user signed in.
// The partners' screens name two: the Windows account's and the single sign-on.
namespace Lanlavik.Progiciel.Authentication
{
    public enum AuthenticationModes
    {
        /// <summary>Signed in with the Windows user's account.</summary>
        WindowsUserAuthentication = 1,
        /// <summary>Signed in through the single sign-on: the passwords are not managed by the product.</summary>
        Sso = 2
    }
}
