/*
 * Fetches the partner linked to the authenticated user with a GET on the internal API client.
 * HandleHttpResponse turns the response into a Result holding either the deserialized UserPartner
 * or the errors parsed from the body.
 */
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.HttpRequests;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Lanlavik.PV.Shared.Infrastructure.Adapters
{
    /// <summary>
    /// Adapter for access control list (ACL) operations.
    /// Implements data access layer for ACL.
    /// </summary>
    /// <remarks>
    /// This adapter handles interactions with the ACL API.
    /// </remarks>
    public sealed class ACLAdapter(
        IHttpClientFactory httpClientFactory,
        ILoggerFactory logger,
        IOptions<AppSettingsACLUrl> appSettingsACLUrl) : IACLAdapter
    {
        readonly IHttpClientFactory _httpClientFactory = httpClientFactory;
        readonly IOptions<AppSettingsACLUrl> _appSettingsACLUrl = appSettingsACLUrl;
        readonly ILogger<ACLAdapter> _logger = logger.CreateLogger<ACLAdapter>();


        /// <inheritdoc />
        public async Task<Result<UserPartner>> GetPartnerFromAutenticatedUserAsync(CancellationToken cancellationToken)
        {
            using var httpClient = _httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);
            // If AuthenticatedUser is null, the concatenation yields just "/partner". A relative
            // value is resolved against the client's BaseAddress, which is the current request's
            // base URL.
            string partnerUrl = _appSettingsACLUrl.Value.AuthenticatedUser + "/partner";

            // Logs the target URL at debug level before the call, so a wrong configured URL can be
            // traced.
            _logger.LogDebug(
                "Appel API GET authenticatedUser-Partner avec URL: {Url}",
                partnerUrl
            );

            var result = await httpClient.GetAsync(partnerUrl, cancellationToken);

            // The operation name feeds error codes such as
            // "Error.GetAuthenticatedUserPartner.NoContent".
            return await result.HandleHttpResponse<UserPartner>("GetAuthenticatedUserPartner", cancellationToken);
        }
    }
}
