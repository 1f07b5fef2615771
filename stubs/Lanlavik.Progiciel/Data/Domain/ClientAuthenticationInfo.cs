// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Domain.ClientAuthenticationInfo: who signs in, to
// which client and domain, and whether the refresh token is used.
namespace Lanlavik.Progiciel.Data.Domain
{
    public class ClientAuthenticationInfo
    {
        public string ClientId { get; set; }

        public int DomainId { get; set; }

        public bool UseRefreshToken { get; set; }

        /// <summary>The access token held, when signing in again with it.</summary>
        public string AccessToken { get; set; }
    }
}
