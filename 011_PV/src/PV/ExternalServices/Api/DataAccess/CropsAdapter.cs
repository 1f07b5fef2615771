/*
 * Reads crops from the crops service over HTTP, either as a filtered, paginated list or as a
 * single crop by id. Both calls build the URL from the configured Crop base address and send a GET
 * through a client from the injected internal-call factory. They convert the response with
 * HandleHttpResponse into a Result. An empty id is rejected before any request, and BuildCropsUrl
 * turns the filter into a query string.
 */
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using PV.ExternalServices.Api.DataAccess.ExternalServicesHttpClient;
using System.Net.Http.Json;
using Lanlavik;
using Lanlavik.PV.ExternalServices.Crops.Abstractions;
using Lanlavik.PV.ExternalServices.Crops;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.ExternalServices;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Lanlavik.PV.Shared.Pagination;

namespace PV.ExternalServices.Api.DataAccess;

internal sealed class CropsAdapter : IInternalCropsAdapter
{
    private IExternalServicesHttpClientForInternalCalls _internalHttpClient;
    private readonly ILogger<CropsAdapter> _logger;
    private readonly IOptions<AppSettingsResourceUrl> _appSettingsResourceUrl;

    public CropsAdapter(IExternalServicesHttpClientForInternalCalls internalHttpClient,
        IOptions<AppSettingsResourceUrl> appSettingsResourceUrl,
        ILoggerFactory loggerFactory)
    {
        this._internalHttpClient = internalHttpClient;
        _logger = loggerFactory.CreateLogger<CropsAdapter>();
        _appSettingsResourceUrl = appSettingsResourceUrl;
    }

    /// <summary>
    /// Récupère les crops depuis Crops API via HTTP.
    /// </summary>
    public async Task<Result<IPaginationOffset<GetCropResponse>>> GetCropsAsync(CropsFilters filter, CancellationToken cancellationToken)
    {
        //Creation de url.
        using var httpClient = _internalHttpClient.CreateClient();
        var path = BuildCropsUrl(filter);
        _logger.LogDebug("Appel GET Crops API avec URL: {Url}", path);
        var response = await httpClient.GetAsync(path, cancellationToken);
        var result = await response.HandleHttpResponse<PaginationOffset<GetCropResponse>>("GetCrops", cancellationToken);
        if (!result.IsSuccess)
        {
            return result.Errors;
        }
        // Re-wraps the concrete page as the interface type, keeping the response warnings.
        return Result.Success<IPaginationOffset<GetCropResponse>>(result.Value, result.Warnings);
    }

    /// <summary>
    /// Récupère une seule culture depuis Crops API par identifiant.
    /// </summary>
    public async Task<Result<GetCropResponse>> GetCropAsync(Guid cropId, CancellationToken cancellationToken)
    {
        // An id failing this check produces a validation error and no HTTP call.
        if (cropId.IsNullOrEmpty())
        {
            var error = Error.Validation("BadRequest.GetCrop.InvalidCropId", "Crop ID cannot be empty.");
            return error;
        }

        using var httpClient = _internalHttpClient.CreateClient();
        // The id is appended as a path segment under the Crop base address.
        var path = $"{_appSettingsResourceUrl.Value.Crop}/{cropId}";
        _logger.LogDebug("Appel GET Crops/id API avec URL: {Url}", path);
        var response = await httpClient.GetAsync(path, cancellationToken);
        return await response.HandleHttpResponse<GetCropResponse>("GetCrop", cancellationToken);

    }


    /// <summary>
    /// Construit l'URL pour récupérer les cultures avec paginations
    /// </summary>
    private string BuildCropsUrl(CropsFilters filter)
    {
        // Page and Limit are always sent. Sort is added only when it is not blank, and trimmed, so
        // Page 2, Limit 50 and Sort " name " give ?Page=2&Limit=50&Sort=name.
        var queryParams = new Dictionary<string, string>
        {
            {"Page", filter.Page.ToString()},
            {"Limit", filter.Limit.ToString()}
        };

        if (!string.IsNullOrWhiteSpace(filter.Sort))
            queryParams["Sort"] = filter.Sort.Trim();

        // AddQueryString URL-encodes the values and appends them with '?' or '&' depending on
        // whether the base address already has a query.
        return QueryHelpers.AddQueryString(_appSettingsResourceUrl.Value.Crop, queryParams);
    }
}
