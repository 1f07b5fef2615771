/*
 * Looks up a partner's contracts through the internal consent API. An API error is thrown as
 * AdapterCallException carrying the first error's type, and a successful response with no value
 * comes back as an empty list.
 */
using Lanlavik.PV.GeofoliaConsent.Contracts;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Microsoft.Extensions.Options;

namespace PV.GeofoliaConsent.Api.DataAccess;

internal sealed class ContractAdapter : IContractAdapter
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IOptions<AppSettingsResourceUrl> _appSettingsResourceUrl;

    public ContractAdapter(IHttpClientFactory httpClientFactory, IOptions<AppSettingsResourceUrl> appSettingsResourceUrl)
    {
        _httpClientFactory = httpClientFactory;
        _appSettingsResourceUrl = appSettingsResourceUrl;
    }

    public async Task<List<Contract>> GetContractsAsync(Guid partnerId, CancellationToken cancellationToken)
    {
        using var httpClient = _httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);

        var uri = "api/consent/v3/partners/{partnerId}/partner-contracts";
        // The partner id is substituted into the route by plain text replacement.
        uri = uri.Replace("{partnerId}", partnerId.ToString());
        
        var result = await (await httpClient.GetAsync(uri, cancellationToken))
                        .HandleHttpResponse<List<Contract>>("GetContract", cancellationToken);

        if (result.IsError)
        {
            throw new AdapterCallException("Error calling API for partner", result.Errors[0].ErrorType.ToString());
        }

        // A null value from a successful response becomes an empty list.
        return result.Value ?? [];
    }
}
