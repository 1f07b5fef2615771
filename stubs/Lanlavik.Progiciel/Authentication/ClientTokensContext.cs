// Stand-in for the maker's framework class Lanlavik.Progiciel.Authentication.ClientTokensContext: keeps in memory the
// access tokens the sign-in got, by tenant.
using System.Collections.Concurrent;

namespace Lanlavik.Progiciel.Authentication
{
    public class ClientTokensContext : IClientTokensContext
    {
        private readonly ConcurrentDictionary<string, string> _accessTokens = new ConcurrentDictionary<string, string>();

        public string ReadAccessToken(string tenant)
        {
            return tenant != null && _accessTokens.TryGetValue(tenant, out string token) ? token : null;
        }

        /// <summary>Keeps the access token the sign-in got for the tenant (null forgets it).</summary>
        public void WriteAccessToken(string tenant, string accessToken)
        {
            if (accessToken == null)
                _accessTokens.TryRemove(tenant, out _);
            else
                _accessTokens[tenant] = accessToken;
        }
    }
}
