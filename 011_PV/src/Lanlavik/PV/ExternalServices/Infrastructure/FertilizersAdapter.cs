using System.Text;
using System.Text.Json;
using Lanlavik.PV.ExternalServices.Domain.Fertilizers;
using Lanlavik.PV.ExternalServices.Domain.Fertilizers.Abstractions;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.Extensions;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Lanlavik.PV.Shared.Pagination;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using PV.ExternalServices.Api.DataAccess.ExternalServicesHttpClient;

namespace Lanlavik.PV.ExternalServices.Infrastructure;

 /// <summary>
/// Anti-corruption layer (ACL) adapter for communicating with the external Fertilizers API.
/// This adapter handles all HTTP communication with the fertilizers endpoints including filtering and pagination.
/// </summary>
internal sealed class FertilizersAdapter : IInternalFertilizersAdapter
{
    IExternalServicesHttpClientForInternalCalls _internalHttpClient;

    private readonly ILogger<FertilizersAdapter> _logger;

    private readonly IOptions<AppSettingsResourceUrl> _appSettingsResourceUrl;

    public FertilizersAdapter(IExternalServicesHttpClientForInternalCalls internalHttpClient, IOptions<AppSettingsResourceUrl> appSettingsResourceUrl, ILoggerFactory loggerFactory)
    {
        _internalHttpClient = internalHttpClient;
        _logger = loggerFactory.CreateLogger<FertilizersAdapter>();
        _appSettingsResourceUrl = appSettingsResourceUrl;
    }

    /// <summary>
    /// Retrieves a paginated list of fertilizers based on the provided filters.
    /// </summary>
    /// <param name="filter">Filter and pagination parameters including facility ID, pagination settings, and sorting options</param>
    /// <param name="cancellationToken">Token to cancel the operation</param>
    /// <returns>
    /// A paginated result containing fertilizers that match the specified filters,
    /// or an error result if the operation fails.
    /// </returns>
    public async Task<Result<IPaginationOffset<GetFertilizerResponse>>> GetFertilizersAsync(FertilizersFilters filter, CancellationToken cancellationToken)
    {
        using var httpClient = _internalHttpClient.CreateClient();

        // Filtering for fertilizers goes through a POST on the "/filters" sub-path, with paging
        // and sorting still carried in the query string.
        var url = filter.BuildUrlPaginatedAndSorted(_appSettingsResourceUrl.Value.Fertilizer + "/filters");

      // FromDatetime is only appended when it has text; an empty or blank value leaves the url
      // unchanged, so the parameter is omitted entirely.
      url = string.IsNullOrWhiteSpace(filter.FromDateTime) ? url : QueryHelpers.AddQueryString(url, new Dictionary<string, string>()
      {
         ["FromDatetime"] = filter.FromDateTime
      });

        _logger.LogDebug("Appel POST Fertilizers API avec URL: {Url}", url);
      // The body always asks for every visibility; the attachment levels are sent as enum names,
      // not numbers, through ToString.
      var json = JsonSerializer.Serialize(new
      {
         VisibilityFilter = VisibilityFilter.All,
         filter.FarmGroupIds,
         DomainAttachmentLevel = filter.DomainAttachmentLevel.ToString(),
         FarmGroupAttachmentLevel = filter.FarmGroupAttachmentLevel.ToString()
      });
      // Disposed after the call, together with the client, by the using declarations at the end of
      // the method.
      using var httpContent = new StringContent(json, Encoding.UTF8, "application/json");
      var result = await (await httpClient.PostAsync(url, httpContent, cancellationToken))
         .HandleHttpResponse<PaginationOffset<GetFertilizerResponse>>("GetFertilizers", cancellationToken);

        if (!result.IsSuccess)
        {
            return result.Errors;
        }

        // Explicitly upcast to the expected interface type
        return Result.Success<IPaginationOffset<GetFertilizerResponse>>(result.Value!, result.Warnings);
    }
}
