/*
 * Fetches the list of harvest years with one GET to the configured HarvestYear address, through a
 * client from the injected internal-call factory. A 204 No Content reply is mapped to an empty
 * list. Every other response goes through HandleHttpResponse into a Result.
 */
using System.Net;
using Lanlavik.PV.ExternalServices;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Microsoft.Extensions.Options;
using PV.ExternalServices.Api.DataAccess.ExternalServicesHttpClient;

namespace PV.ExternalServices.Api.DataAccess;

internal class HarvestYearAdapter : IHarvestYearAdapter
{
    private IExternalServicesHttpClientForInternalCalls _internalHttpClient;
    private readonly IOptions<AppSettingsResourceUrl> _appSettingsResourceUrl;
    public HarvestYearAdapter(
        IExternalServicesHttpClientForInternalCalls internalHttpClient,
        IOptions<AppSettingsResourceUrl> appSettingsResourceUrl
        )
    {
        this._internalHttpClient = internalHttpClient;
        _appSettingsResourceUrl = appSettingsResourceUrl;
    }
    public async Task<Result<List<HarvestYear>>> GetHarvestYearsAsync(CancellationToken cancellationToken)
    {
        using var httpClient = _internalHttpClient.CreateClient();
        // A missing setting becomes an empty path rather than null.
        var path = _appSettingsResourceUrl.Value.HarvestYear ?? "";

        var response = await httpClient.GetAsync(path, cancellationToken);

        // A 204 reply is answered here with an empty list, so callers get no error and
        // HandleHttpResponse never sees the empty body.
        if (response.StatusCode == HttpStatusCode.NoContent)
            return Result.Success<List<HarvestYear>>(new List<HarvestYear>());

        return await response.HandleHttpResponse<List<HarvestYear>>("GetHarvestYears", cancellationToken);
    }
}
