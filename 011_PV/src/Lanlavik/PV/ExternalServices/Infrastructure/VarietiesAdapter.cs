using Lanlavik.PV.ExternalServices.Business.Varieties;
using Lanlavik.PV.ExternalServices.Business.Varieties.Abstractions;
using Lanlavik.PV.ExternalServices.Business.Varieties.GetVarieties;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.Extensions;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Lanlavik.PV.Shared.Pagination;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using PV.ExternalServices.Api.DataAccess.ExternalServicesHttpClient;

namespace Lanlavik.PV.ExternalServices.Infrastructure;

 /// <summary>
/// Anti-corruption layer (ACL) adapter for communicating with the external Varieties API.
/// This adapter handles all HTTP communication with the varieties endpoints including filtering and pagination.
/// </summary>
internal sealed class VarietiesAdapter : IInternalVarietiesAdapter
{
    IExternalServicesHttpClientForInternalCalls _internalHttpClient;
    private readonly ILogger<VarietiesAdapter> _logger;
    private readonly IOptions<AppSettingsResourceUrl> _appSettingsResourceUrl;
    public VarietiesAdapter(IExternalServicesHttpClientForInternalCalls internalHttpClient, IOptions<AppSettingsResourceUrl> appSettingsResourceUrl, ILoggerFactory loggerFactory)
    {
        _internalHttpClient = internalHttpClient;
        _logger = loggerFactory.CreateLogger<VarietiesAdapter>();
        _appSettingsResourceUrl = appSettingsResourceUrl;
    }

    /// <summary>
    /// Retrieves a paginated list of varieties based on the provided filters.
    /// </summary>
    /// <param name="filter">Filter and pagination parameters including facility ID, pagination settings, and sorting options</param>
    /// <param name="cancellationToken">Token to cancel the operation</param>
    /// <returns>
    /// A paginated result containing varieties that match the specified filters,
    /// or an error result if the operation fails.
    /// </returns>
    public async Task<Result<IPaginationOffset<Variety>>> GetVarietiesAsync(VarietiesFilters filter, CancellationToken cancellationToken)
    {
        using var httpClient = _internalHttpClient.CreateClient();

        // The configured Variety base address gets the paging, sorting and filter query string
        // from the filter, so a trailing path must not be added here.
        var url = filter.BuildUrlPaginatedAndSorted(_appSettingsResourceUrl.Value.Variety);
        _logger.LogDebug("Appel GET Varieties API avec URL: {Url}", url);

        var httpResponse = await httpClient.GetAsync(url, cancellationToken);
        // The operation name labels errors and logs produced while reading the response; failures
        // come back as errors instead of being thrown.
        var result = await httpResponse.HandleHttpResponse<PaginationOffset<Variety>>("GetVarieties", cancellationToken);
        if (!result.IsSuccess)
        {
            return result.Errors;
        }

        // Rewrapped so the concrete page type is returned as the interface type, and warnings from
        // the response are kept rather than dropped.
        return Result.Success<IPaginationOffset<Variety>>(result.Value!, result.Warnings);
    }

    public async Task<Result<Variety>> GetVarietyAsync(Guid id, CancellationToken cancellationToken)
    {
        // An empty id is rejected before any HTTP call, so a request to the bare collection
        // address is never made by this method.
        if (id.IsNullOrEmpty())
        {
            return Error.Validation(
               "BadRequest.GetVariety.InvalidVarietyId",
               "Variety ID cannot be empty.");
        }

        using var httpClient = _internalHttpClient.CreateClient();

        // For example a base of ".../varieties" and an id yields ".../varieties/{id}" with the id
        // in its default hyphenated form.
        var url = $"{_appSettingsResourceUrl.Value.Variety}/{id}";
        _logger.LogDebug("Appel GET Varieties/id API avec URL: {Url}", url);

        var httpResponse = await httpClient.GetAsync(url, cancellationToken);

        var response = await httpResponse.HandleHttpResponse<Variety>("GetVariety", cancellationToken);
        return response;
    }
}
