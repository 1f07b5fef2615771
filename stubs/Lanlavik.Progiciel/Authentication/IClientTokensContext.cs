// Stand-in for the maker's framework interface Lanlavik.Progiciel.Authentication.IClientTokensContext: the tokens the
// client got at sign-in, by tenant.
namespace Lanlavik.Progiciel.Authentication
{
    public interface IClientTokensContext
    {
        /// <summary>The access token of the tenant, or null when not signed in to it.</summary>
        string ReadAccessToken(string tenant);
    }
}
