/*
 * Reads specifications from the Resource API in pages. The URL starts from the configured
 * Specification address with /filters appended, the filter object builds the final URL from it,
 * and the same object is sent as the JSON body of a POST. The response goes through
 * HandleHttpResponse, and the page is returned as the interface type with its warnings.
 */
using System.Net.Http.Json;
using Lanlavik.PV.ExternalServices;
using Lanlavik.PV.ExternalServices.Specification;
using Lanlavik.PV.ExternalServices.Specification.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.Extensions;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Lanlavik.PV.Shared.Pagination;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using PV.ExternalServices.Api.DataAccess.ExternalServicesHttpClient;

namespace PV.ExternalServices.Api.DataAccess;

/// <summary>
/// Adapter over the Specifications referential of the Resource API: paging and sort go in the query
/// string, the filter (companies, attachment levels, specification id) in a POST body.
/// </summary>
internal sealed class SpecificationAdapter : IInternalSpecificationAdapter
{
    private readonly IExternalServicesHttpClientForInternalCalls _internalHttpClient;
    private readonly ILogger<SpecificationAdapter> _logger;
    private readonly IOptions<AppSettingsResourceUrl> _appSettingsResourceUrl;

    public SpecificationAdapter(
        IExternalServicesHttpClientForInternalCalls internalHttpClient,
        IOptions<AppSettingsResourceUrl> appSettingsResourceUrl,
        ILoggerFactory loggerFactory)
    {
        _internalHttpClient = internalHttpClient;
        _logger = loggerFactory.CreateLogger<SpecificationAdapter>();
        _appSettingsResourceUrl = appSettingsResourceUrl;
    }

    public async Task<Result<IPaginationOffset<GetSpecificationResponse>>> GetSpecificationsAsync(
        InternalSpecificationsFilters apiFilter,
        CancellationToken cancellationToken)
    {
        using var httpClient = _internalHttpClient.CreateClient();
        // The /filters segment is added to the base address before the filter builds on it.
        var url = apiFilter.BuildUrlPaginatedAndSorted(_appSettingsResourceUrl.Value.Specification + "/filters");
        _logger.LogDebug("Appel POST Specifications API avec URL: {Url}", url);

        // The attachment levels are written as names by their LoadingLevelJsonConverter.
        var response = await httpClient.PostAsJsonAsync(url, apiFilter, cancellationToken);
        // Unlike the motivation list read, No Content gets no special case here, so every status
        // goes to HandleHttpResponse.
        var result = await response.HandleHttpResponse<PaginationOffset<GetSpecificationResponse>>("GetSpecifications", cancellationToken);
        // Errors pass through; on success the concrete page is wrapped again as the interface type
        // the method returns, keeping the warnings.
        if (!result.IsSuccess)
            return result.Errors;
        return Result.Success<IPaginationOffset<GetSpecificationResponse>>(result.Value, result.Warnings);
    }
}
