/*
 * Hands out internal-API HTTP clients tagged with a domain identifier header.
 */
using Lanlavik.PV.Shared.Infrastructure.HttpRequests;
using Lanlavik.PV.Shared.Requests;
using System.Net.Http;

namespace Lanlavik.PV.Shared.Infrastructure.Adapters
{
    public class InternalHttpClient : IInternalHttpClient
    {
        private readonly IHttpClientFactory _httpClientFactory;

        private const string DomainIdHeaderName = "domainId";

        public InternalHttpClient(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        public HttpClient CreateHttpClient(int domainId)
        {
            HttpClient httpClient = _httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);
            // Each call gets a new client from the factory, so the header never accumulates across
            // calls; domainId 42 is sent as "domainId: 42" on every request made with this client.
            httpClient.DefaultRequestHeaders.Add(DomainIdHeaderName, domainId.ToString());

            return httpClient;
        }
    }
}
