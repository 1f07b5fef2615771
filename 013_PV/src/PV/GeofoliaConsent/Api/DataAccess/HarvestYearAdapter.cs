/*
 * Fetches the list of harvest years from the internal resources API with one GET request. It turns
 * the response into a Result that carries either the list or the errors.
 */
using Lanlavik.PV.GeofoliaConsent;
using Lanlavik.PV.GeofoliaConsent.Business.IAdapter;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Microsoft.Extensions.Options;

namespace PV.GeofoliaConsent.Api.DataAccess;

internal sealed class HarvestYearAdapter : IHarvestYearAdapter
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IOptions<AppSettingsResourceUrl> _appSettingsResourceUrl;

    public HarvestYearAdapter(IHttpClientFactory httpClientFactory, IOptions<AppSettingsResourceUrl> appSettingsResourceUrl)
    {
        _httpClientFactory = httpClientFactory;
        _appSettingsResourceUrl = appSettingsResourceUrl;
    }

    public async Task<Result<List<HarvestYear>>> GetHarvestYearsAsync(CancellationToken cancellationToken)
    {
        using var httpClient = _httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);
        // This relative path is resolved against the base address of the named client, not against
        // the resource URL settings.
        var url = $"api/resources/v2/harvest-years";
        var response = await httpClient.GetAsync(url, cancellationToken);
        var result = await response.HandleHttpResponse<List<HarvestYear>>(nameof(HarvestYear), cancellationToken);
        // There is no try/catch here, so network exceptions and cancellation reach the caller.
        return result.IsError ? result.Errors : result.Value;
    }
}
