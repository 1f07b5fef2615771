// Stand-in for the maker's framework interface Lanlavik.Progiciel.Authentication.IAuthentication: signs the client in.
using Lanlavik.Progiciel.Data.Domain;

namespace Lanlavik.Progiciel.Authentication
{
    public interface IAuthentication
    {
        /// <summary>Signs in with the information given; the access token got is kept in the tokens context.</summary>
        void Authenticate(ClientAuthenticationInfo authenticationInfo);
    }
}
