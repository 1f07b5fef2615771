/*
 * Outgoing-request handler that attaches the current user's access token as a Bearer Authorization
 * header before passing the request down the handler pipeline.
 */
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.ServiceModel.Security;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Lanlavik.PV.Shared.Infrastructure.HttpRequests
{
    internal class TokenAuthHeaderHandler : DelegatingHandler
    {
        private readonly ITokensContextAccessor _tokensContextAccessor;
        private readonly IAuthenticationInfoProvider _authenticationInfoProvider;

        public TokenAuthHeaderHandler(
            ITokensContextAccessor tokensContextAccessor,
            IAuthenticationInfoProvider authenticationInfoProvider)
        {
            _tokensContextAccessor = tokensContextAccessor;
            _authenticationInfoProvider = authenticationInfoProvider;
        }

        protected override Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            // The token is looked up under the tenant scheme that the authentication provider
            // resolves for "PV" and the current service context.
            var accessToken = _tokensContextAccessor.TokensContext
                .ReadAccessToken(_authenticationInfoProvider.GetTenantScheme("PV", ServiceContext.Current));

            // With no token the request goes out unchanged, keeping any Authorization header
            // already on it.
            if (!string.IsNullOrEmpty(accessToken))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            }

            return base.SendAsync(request, cancellationToken);
        }
    }
}
