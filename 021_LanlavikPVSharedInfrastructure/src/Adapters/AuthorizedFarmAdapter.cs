/*
 * Fetches lists of authorized farms from an internal API through a named client from
 * IHttpClientFactory, building URLs from the User base in the options. The per-user call lets HTTP
 * and JSON failures escape unchanged. The call without a user checks the status itself and wraps
 * timeouts, HTTP errors and bad JSON in AdapterCallException. Both return an empty sequence when
 * the body deserializes to null.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;

namespace Lanlavik.PV.Shared.Infrastructure.Adapters
{
    /// <summary>
    /// Adapter for AuthorizedFarm API calls
    /// </summary>
    public class AuthorizedFarmAdapter : IAuthorizedFarmAdapter
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IOptions<AppSettingsRightUrl> _appSettingsRightUrl;

        public AuthorizedFarmAdapter(
            IHttpClientFactory httpClientFactory,
            IOptions<AppSettingsRightUrl> appSettingsRightUrl)
        {
            _httpClientFactory = httpClientFactory;
            _appSettingsRightUrl = appSettingsRightUrl;
        }

        /// <inheritdoc/>
        public async Task<IEnumerable<AuthorizedFarm>> GetAuthorizedFarmsByUserIdAsync(Guid userId, CancellationToken cancellationToken = default)
        {
            // The named client carries whatever base address, headers or handlers were registered
            // under that name, and disposing it leaves the factory's pooled handler alive.
            using var httpClient = _httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);

            var url = $"{_appSettingsRightUrl.Value.User}/{userId}/authorized-farms";

            // GetFromJsonAsync throws HttpRequestException on a non-success status and
            // JsonException on a malformed body, and neither is caught here.
            var result = await httpClient.GetFromJsonAsync<IEnumerable<AuthorizedFarm>>(url, cancellationToken);

            return result ?? Array.Empty<AuthorizedFarm>();
        }

        /// <inheritdoc/>
        /// <exception cref="AdapterCallException"> when something happended when calling API. </exception>
        public async Task<IEnumerable<AuthorizedFarm>> GetAuthorizedFarmsAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                using var httpClient = _httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);
                var url = _appSettingsRightUrl.Value.User + "/authorized-farms";

                var response = await httpClient.GetAsync(url, cancellationToken);

                // Checking the status before reading keeps an error body from being parsed as
                // farms; the status name, such as NotFound, goes into the exception.
                if (!response.IsSuccessStatusCode)
                {
                    throw new AdapterCallException(
                        "AuthorizedFarm API error",
                        response.StatusCode.ToString());
                }

                var result = await response.Content
                    .ReadFromJsonAsync<IEnumerable<AuthorizedFarm>>(cancellationToken);

                return result ?? Array.Empty<AuthorizedFarm>();
            }
            catch (TaskCanceledException ex)
            {
                // A cancellation requested through cancellationToken usually also surfaces as
                // TaskCanceledException, so it gets this same timeout message.
                throw new AdapterCallException(
                    "Timeout calling AuthorizedFarm API",
                    ex);
            }
            catch (HttpRequestException ex)
            {
                throw new AdapterCallException(
                    "HTTP error calling AuthorizedFarm API",
                    ex);
            }
            catch (JsonException ex)
            {
                throw new AdapterCallException(
                    "Invalid JSON from AuthorizedFarm API",
                    ex);
            }
        }
    }
}
