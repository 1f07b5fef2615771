// Stand-in for the maker's framework class Lanlavik.Progiciel.Authentication.IProvidersHelper: descriptions of the
// sign-in objects; the tokens context is one for the whole application.
using Lanlavik.ComponentModel;

namespace Lanlavik.Progiciel.Authentication
{
    public static class IProvidersHelper
    {
        public static readonly ObjectDescription<IClientTokensContext> IClientTokensContextDescription =
            new ObjectDescription<IClientTokensContext>(ObjectScope.Application, () => new ClientTokensContext());

        public static readonly ObjectDescription<IAuthentication> IAuthenticationDescription =
            new ObjectDescription<IAuthentication>(ObjectScope.Application, () => new TokenAuthentication());
    }
}
