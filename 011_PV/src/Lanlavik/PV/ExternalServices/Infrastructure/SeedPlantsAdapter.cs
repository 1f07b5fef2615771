using System.Text;
using System.Text.Json;
using Lanlavik.PV.ExternalServices.Domain.SeedPlants;
using Lanlavik.PV.ExternalServices.Domain.SeedPlants.Abstractions;
using Lanlavik.PV.ExternalServices.SeedPlants;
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
/// Anti-corruption layer (ACL) adapter for communicating with the external SeedPlants API.
/// This adapter handles all HTTP communication with the seed plants endpoints including filtering and pagination.
/// </summary>
internal sealed class SeedPlantsAdapter : IInternalSeedPlantsAdapter
{
    IExternalServicesHttpClientForInternalCalls _internalHttpClient;

    private readonly ILogger<SeedPlantsAdapter> _logger;

    private readonly IOptions<AppSettingsResourceUrl> _appSettingsResourceUrl;

    public SeedPlantsAdapter(IExternalServicesHttpClientForInternalCalls internalHttpClient, IOptions<AppSettingsResourceUrl> appSettingsResourceUrl, ILoggerFactory loggerFactory)
    {
        _internalHttpClient = internalHttpClient;
        _logger = loggerFactory.CreateLogger<SeedPlantsAdapter>();
        _appSettingsResourceUrl = appSettingsResourceUrl;
    }

    /// <summary>
    /// Retrieves a paginated list of seed plants based on the provided filters.
    /// </summary>
    /// <param name="filter">Filter and pagination parameters including facility ID, pagination settings, and sorting options</param>
    /// <param name="cancellationToken">Token to cancel the operation</param>
    /// <returns>
    /// A paginated result containing seed plants that match the specified filters,
    /// or an error result if the operation fails.
    /// </returns>
    public async Task<Result<IPaginationOffset<GetSeedPlantResponse>>> GetSeedPlantsAsync(SeedPlantsFilters filter, CancellationToken cancellationToken)
    {
        using var httpClient = _internalHttpClient.CreateClient();

        // Seed plants use the same POST to the "/filters" sub-path as fertilizers, with paging and
        // sorting in the query string.
        var url = filter.BuildUrlPaginatedAndSorted(_appSettingsResourceUrl.Value.SeedPlant + "/filters");

      // Blank or empty FromDateTime adds nothing; otherwise it is sent as the FromDatetime query
      // parameter.
      url = string.IsNullOrWhiteSpace(filter.FromDateTime) ? url : QueryHelpers.AddQueryString(url, new Dictionary<string, string>()
      {
         ["FromDatetime"] = filter.FromDateTime
      });

      _logger.LogDebug("Appel POST SeedPlants API avec URL: {Url}", url);
      // Same body shape as the fertilizer request: all visibilities, the farm group ids, and both
      // attachment levels as enum names.
      var json = JsonSerializer.Serialize(new
      {
         VisibilityFilter = VisibilityFilter.All,
         filter.FarmGroupIds,
         DomainAttachmentLevel = filter.DomainAttachmentLevel.ToString(),
         FarmGroupAttachmentLevel = filter.FarmGroupAttachmentLevel.ToString()
      });
      using var httpContent = new StringContent(json, Encoding.UTF8, "application/json");

      var result = await (await httpClient.PostAsync(url, httpContent, cancellationToken))
         .HandleHttpResponse<PaginationOffset<GetSeedPlantResponse>>("GetSeedPlants", cancellationToken);

        if (!result.IsSuccess)
        {
            return result.Errors;
        }

        // Explicitly upcast to the expected interface type
        return Result.Success<IPaginationOffset<GetSeedPlantResponse>>(result.Value!, result.Warnings);
    }
}
