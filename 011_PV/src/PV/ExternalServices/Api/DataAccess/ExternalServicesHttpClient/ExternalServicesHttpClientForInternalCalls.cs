/*
 * Hands out HttpClient instances built from the named internal-API configuration. Each one carries
 * a caller-domain header set to the constant "external-services".
 */
using Lanlavik.PV.Shared;

namespace PV.ExternalServices.Api.DataAccess.ExternalServicesHttpClient;

internal class ExternalServicesHttpClientForInternalCalls : IExternalServicesHttpClientForInternalCalls
{
    private readonly IHttpClientFactory _httpClientFactory;
    private const string DomainSourceHeaderValue = "external-services";

    public ExternalServicesHttpClientForInternalCalls(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    public HttpClient CreateClient()
    {
        var httpClient = _httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);
        // The header goes on DefaultRequestHeaders, so every request sent through this client
        // instance carries it.
        httpClient.DefaultRequestHeaders.Add(HttpRequestConstants.CallerDomainHeaderName, DomainSourceHeaderValue);

        return httpClient;
    }
}
