/*
 * Reads farms from the farms service over HTTP. A list is fetched by POSTing a set of farm ids to
 * a paginated, sorted filters endpoint, while a single farm and its contact details are fetched by
 * GET with the id in the path. Each call takes a client from the injected internal-call factory,
 * builds the path from the configured Farm base address and converts the response with
 * HandleHttpResponse into a Result. Empty ids are rejected with validation errors before any
 * request. An explicitly empty id list returns an empty page without calling the service.
 */
using Lanlavik;
using Lanlavik.PV.ExternalServices;
using Lanlavik.PV.ExternalServices.Farms;
using Lanlavik.PV.ExternalServices.Farms.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.Extensions;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Lanlavik.PV.Shared.Pagination;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using PV.ExternalServices.Api.DataAccess.ExternalServicesHttpClient;
using System.Net.Http.Json;
using System.Text.Json;

namespace PV.ExternalServices.Api.DataAccess;

internal sealed class FarmsAdapter : IInternalFarmsAdapter
{
    private IExternalServicesHttpClientForInternalCalls _internalHttpClient;
    private readonly ILogger<FarmsAdapter> _logger;
    private readonly IOptions<AppSettingsResourceUrl> _appSettingsResourceUrl;
    public FarmsAdapter(
        IExternalServicesHttpClientForInternalCalls internalHttpClient,
        IOptions<AppSettingsResourceUrl> appSettingsResourceUrl,
        ILoggerFactory loggerFactory)
    {
        this._internalHttpClient = internalHttpClient;
        _logger = loggerFactory.CreateLogger<FarmsAdapter>();
        _appSettingsResourceUrl = appSettingsResourceUrl;
    }

    /// <summary>
    /// Récupère les exploitations depuis Farms API via HTTP.
    /// </summary>
    public async Task<Result<IPaginationOffset<GetFarmResponse>>> GetFarmsAsync(FarmsFilters filter, CancellationToken cancellationToken)
    {
        //Creation du url.
        using var httpClient = _internalHttpClient.CreateClient();
        var path = _appSettingsResourceUrl.Value.Farm + "/filters";
        // Paging and sorting from the filter are added to the query string, while the ids travel
        // in the body.
        path = filter.BuildUrlPaginatedAndSorted(path);

        // A non-empty-but-zero list means no farm can match, so an empty page with the requested
        // Limit and Page is returned without calling the service. A null list is still posted.
        if (filter.FarmIds is not null && !filter.FarmIds.Any())
        {
           return Result.Success<IPaginationOffset<GetFarmResponse>>(PaginationOffset<GetFarmResponse>.CreateEmptyResults(filter.Limit, filter.Page), null);
        }

        _logger.LogDebug("Appel POST Farms API avec URL: {Url}", path);
        // Produces {"ids":[...]}, or {"ids":null} when FarmIds is null, using the anonymous type's
        // property name as written.
        var jsonBody = JsonSerializer.Serialize(new { ids = filter.FarmIds });
        using var httpContent = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");
        var response = await httpClient.PostAsync(path, httpContent, cancellationToken);
        var result = await response.HandleHttpResponse<PaginationOffset<GetFarmResponse>>("GetFarms", cancellationToken);
        if (!result.IsSuccess)
        {
            return result.Errors;
        }
        // Re-wraps the concrete page as the interface type, keeping the response warnings.
        return Result.Success<IPaginationOffset<GetFarmResponse>>(result.Value, result.Warnings);
    }

    /// <summary>
    /// Récupère une seule exploitation depuis Farms API par identifiant.
    /// </summary>
    public async Task<Result<GetFarmResponse>> GetFarmAsync(Guid farmId, CancellationToken cancellationToken)
    {
        // An id failing this check produces a validation error and no HTTP call.
        if (farmId.IsNullOrEmpty())
        {
            var error = Error.Validation("BadRequest.GetFarm.InvalidFarmId", "Farm ID cannot be empty.");
            return error;
        }

        using var httpClient = _internalHttpClient.CreateClient();
        var path = $"{_appSettingsResourceUrl.Value.Farm}/{farmId}";
        _logger.LogDebug("Appel GET Farms/id API avec URL: {Url}", path);
        var response = await httpClient.GetAsync(path, cancellationToken);
        return await response.HandleHttpResponse<GetFarmResponse>("GetFarm", cancellationToken);
    }

    /// <summary>
    /// Récupère les coordonnées d'une exploitation depuis Farms API par identifiant.
    /// </summary>
    public async Task<Result<GetFarmContactDetailsResponse>> GetFarmContactDetailsAsync(Guid farmId, CancellationToken cancellationToken)
    {
        if (farmId.IsNullOrEmpty())
        {
            var error = Error.Validation("BadRequest.GetFarmContactDetails.InvalidFarmId", "Farm ID cannot be empty.");
            return error;
        }

        using var httpClient = _internalHttpClient.CreateClient();
        // Contact details live under a sub-resource of the same farm path.
        var path = $"{_appSettingsResourceUrl.Value.Farm}/{farmId}/contact-details";
        _logger.LogDebug("Appel GET Farms/id/contact-details API avec URL: {Url}", path);
        var response = await httpClient.GetAsync(path, cancellationToken);
        return await response.HandleHttpResponse<GetFarmContactDetailsResponse>("GetFarmContactDetails", cancellationToken);
    }
}
