// Stand-in for the maker's framework enum Lanlavik.Progiciel.Authentication.AuthenticationModes: how the user signed in.
// No member is named by the code.
namespace Lanlavik.Progiciel.Authentication
{
    public enum AuthenticationModes
    {
    }
}
