/*
 * Fetches a paginated farm-labor list from an internal HTTP service with a POST. Paging and
 * sorting are placed in the URL by the filter's extension, and the body carries the farm group and
 * labor ids. The response becomes a Result, which is wrapped again under the pagination interface
 * type on success and reduced to its errors on failure.
 */
using Lanlavik.PV.ExternalServices;
using Lanlavik.PV.ExternalServices.FarmLabors;
using Lanlavik.PV.ExternalServices.FarmLabors.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.Extensions;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Lanlavik.PV.Shared.Pagination;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using PV.ExternalServices.Api.DataAccess.ExternalServicesHttpClient;

namespace PV.ExternalServices.Api.DataAccess;

internal class FarmLaborsAdapter : IInternalFarmLaborsAdapter
{
    private readonly IExternalServicesHttpClientForInternalCalls _externalServicesHttpClientFactory;
    private readonly ILogger<FarmLaborsAdapter> _logger;
    private readonly IOptions<AppSettingsResourceUrl> _appSettingsResourceUrl;

    public FarmLaborsAdapter(IExternalServicesHttpClientForInternalCalls internalHttpClient, IOptions<AppSettingsResourceUrl> appSettingsResourceUrl, ILoggerFactory loggerFactory)
    {
        _externalServicesHttpClientFactory = internalHttpClient;
        _logger = loggerFactory.CreateLogger<FarmLaborsAdapter>();
        _appSettingsResourceUrl = appSettingsResourceUrl;
    }

    public async Task<Result<IPaginationOffset<GetFarmLaborResponse>>> GetFarmLaborsAsync(FarmLaborsFilters filter, CancellationToken cancellationToken)
    {
        using HttpClient httpClient = _externalServicesHttpClientFactory.CreateClient();

        // The base comes from the FarmLabor setting, with "/filters" appended before the paging
        // and sorting query is added.
        string url = filter.BuildUrlPaginatedAndSorted(_appSettingsResourceUrl.Value.FarmLabor + "/filters");
        _logger.LogDebug("Appel POST FarmLabors API avec URL: {Url}", url);

        // Default serializer options are used, so the lowercase property names written here are
        // the names sent. No visibility filter is included.
        string jsonBody = System.Text.Json.JsonSerializer.Serialize(new
        {
            farmGroupIds = filter.FarmGroupIds,
            ids = filter.Ids
        });

        using var httpContent = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");

        var response = await httpClient.PostAsync(url, httpContent, cancellationToken);

        Result<PaginationOffset<GetFarmLaborResponse>> paginationOffsetResult = await response.HandleHttpResponse<PaginationOffset<GetFarmLaborResponse>>("GetFarmLabors", cancellationToken);
        if (!paginationOffsetResult.IsSuccess)
        {
            // Errors are forwarded alone, and warnings are discarded on this path.
            return paginationOffsetResult.Errors;
        }

        // The value is wrapped again because the concrete generic Result type cannot be used in
        // place of the interface-typed one.
        return Result.Success<IPaginationOffset<GetFarmLaborResponse>>(paginationOffsetResult.Value, paginationOffsetResult.Warnings);
    }
}
