/*
 * Reads harvested products from an internal HTTP service by GET, either one product by id or a
 * paginated list. The single-item call checks its arguments and returns validation errors before
 * any client is created. The list call builds its own query string instead of using the shared
 * filter extension, then wraps the paginated value under the interface type.
 */
using Lanlavik;
using Lanlavik.PV.ExternalServices;
using Lanlavik.PV.ExternalServices.Harvests;
using Lanlavik.PV.ExternalServices.Harvests.Abstractions;
using Lanlavik.PV.ExternalServices.Harvests.GetHarvestProducts;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Lanlavik.PV.Shared.Pagination;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using PV.ExternalServices.Api.DataAccess.ExternalServicesHttpClient;

namespace PV.ExternalServices.Api.DataAccess;

internal sealed class HarvestProductsAdapter : IInternalHarvestProductsAdapter
{
    private readonly IExternalServicesHttpClientForInternalCalls _externalServicesHttpClientFactory;
    private readonly ILogger<HarvestProductsAdapter> _logger;
    private readonly IOptions<AppSettingsResourceUrl> _appSettingsResourceUrl;

    public HarvestProductsAdapter(IExternalServicesHttpClientForInternalCalls httpClientFactory, IOptions<AppSettingsResourceUrl> appSettingsResourceUrl, ILoggerFactory loggerFactory)
    {
        _externalServicesHttpClientFactory = httpClientFactory;
        _logger = loggerFactory.CreateLogger<HarvestProductsAdapter>();
        _appSettingsResourceUrl = appSettingsResourceUrl;
    }

    public async Task<Result<GetHarvestProductResponse>> GetHarvestProductAsync(Guid harvestProductId, int domainId, CancellationToken cancellationToken)
    {
        if (harvestProductId.IsNullOrEmpty())
        {
            // This returns early, so an invalid id never causes an HTTP request.
            return Error.Validation(code: "BadRequest.GetHarvestProduct.InvalidHarvestProductId", description: "Harvest Product ID cannot be empty.");
        }

        // Zero and negative domain ids are both rejected.
        if (domainId <= 0)
        {
            return Error.Validation(code: "BadRequest.GetHarvestProduct.InvalidDomainId", description: "Domain ID must be greater than zero.");
        }

        using HttpClient httpClient = _externalServicesHttpClientFactory.CreateClient();

        // The id is formatted with the Guid's default hyphenated form and added as a path segment.
        string url = $"{_appSettingsResourceUrl.Value.HarvestedProduct}/{harvestProductId}";
        _logger.LogDebug("Appel GET HarvestedProduct/id API avec URL: {Url}", url);

        HttpResponseMessage httpResponseMessage = await httpClient.GetAsync(url, cancellationToken);
        // The response handler's Result is returned directly, with no re-wrapping, because the
        // types already match.
        return await httpResponseMessage.HandleHttpResponse<GetHarvestProductResponse>("GetHarvestProduct", cancellationToken);
    }

    public async Task<Result<IPaginationOffset<GetHarvestProductResponse>>> GetHarvestProductsAsync(HarvestProductsFilter filter, CancellationToken cancellationToken)
    {
        using HttpClient httpClient = _externalServicesHttpClientFactory.CreateClient();

        // Unlike the other adapters, the list URL comes from a local helper rather than
        // BuildUrlPaginatedAndSorted.
        string url = BuildUrl(filter);
        _logger.LogDebug("Appel GET HarvestedProduct API avec URL: {Url}", url);

        HttpResponseMessage httpResponseMessage = await httpClient.GetAsync(url, cancellationToken);
        Result<PaginationOffset<GetHarvestProductResponse>> result = await httpResponseMessage.HandleHttpResponse<PaginationOffset<GetHarvestProductResponse>>("GetHarvestedProducts", cancellationToken);

        if (!result.IsSuccess)
        {
            return result.Errors;
        }

        return Result.Success<IPaginationOffset<GetHarvestProductResponse>>(result.Value, result.Warnings);
    }

    /// <summary>
    /// Page and Limit are always sent. For example, Page 2, Limit 50 and Sort " name " produce
    /// base?Page=2&amp;Limit=50&amp;Sort=name.
    /// </summary>
    private string BuildUrl(HarvestProductsFilter filter)
    {
        Dictionary<string, string> queryParameters = new()
        {
            ["Page"] = filter.Page.ToString(),
            ["Limit"] = filter.Limit.ToString()
        };

        if (!string.IsNullOrWhiteSpace(filter.Sort))
        {
            // Surrounding whitespace is trimmed, and a blank sort is left out completely rather
            // than sent empty.
            queryParameters["Sort"] = filter.Sort.Trim();
        }

        // AddQueryString URL-encodes every value and picks '?' or '&' depending on whether the
        // base already has a query.
        return QueryHelpers.AddQueryString(_appSettingsResourceUrl.Value.HarvestedProduct, queryParameters);
    }
}
