/*
 * Calls an internal phyto HTTP service for two adapter interfaces. Each method takes a fresh
 * client from the injected factory, builds a URL from a configured base address and sends a POST.
 * CreateFromReferentialAsync throws when the status code is not a success, and uses an empty
 * result when the body deserializes to null. GetPhytosAsync turns the response into a Result and
 * wraps its paginated value again under the interface type. The two methods use different bases:
 * PhytoV1 and Phyto.
 */
using Lanlavik.PV.ExternalServices.Business.Phytos;
using Lanlavik.PV.ExternalServices.Business.Phytos.Abstractions;
using Lanlavik.PV.ExternalServices.Domain.Phytos;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.Extensions;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Lanlavik.PV.Shared.Pagination;
using Microsoft.AspNetCore.Http.Json;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using PV.ExternalServices.Api.DataAccess.ExternalServicesHttpClient;
using System.Net.Http.Json;

namespace Lanlavik.PV.ExternalServices.Infrastructure.Phytos;

internal sealed class PhytosAdapter : IInternalPhytosAdapter, IPhytoAdapter
{
    private readonly IExternalServicesHttpClientForInternalCalls _externalServicesHttpClientFactory;
    /// <summary>
    /// Base URLs are read through Value inside each call rather than copied into fields at
    /// construction.
    /// </summary>
    private readonly IOptions<AppSettingsResourceUrl> _appSettingsResourceUrl;
    private readonly ILogger<PhytosAdapter> _logger;

    public PhytosAdapter(
        IExternalServicesHttpClientForInternalCalls internalHttpClient,
        IOptions<AppSettingsResourceUrl> appSettingsResourceUrl,
        ILoggerFactory loggerFactory)
    {
        _externalServicesHttpClientFactory = internalHttpClient;
        _appSettingsResourceUrl = appSettingsResourceUrl;
        _logger = loggerFactory.CreateLogger<PhytosAdapter>();
    }

    public async Task<CreateFromReferentialResult> CreateFromReferentialAsync(
        string singleIdCode,
        string name,
        CancellationToken cancellationToken = default)
    {
        using var httpClient = _externalServicesHttpClientFactory.CreateClient();

        // The path is added by plain string concatenation, so the configured PhytoV1 value is used
        // exactly as it is, with no separator handling.
        string url = _appSettingsResourceUrl.Value.PhytoV1 + "/create-from-referential";

        var requestBody = new CreatePhytoFromReferentialRequest
        {
            Name = name,
            SingleIdCode = singleIdCode
        };

        HttpResponseMessage response =
            await httpClient.PostAsJsonAsync(url, requestBody, cancellationToken);

        // Unlike GetPhytosAsync, a failure here reaches the caller as an HttpRequestException
        // rather than as a Result error.
        response.EnsureSuccessStatusCode();

        // A JSON body of literal null gives a default-constructed result, so callers never receive
        // null.
        return await response.Content.ReadFromJsonAsync<CreateFromReferentialResult>(cancellationToken)
               ?? new CreateFromReferentialResult();
    }

    public async Task<Result<IPaginationOffset<GetPhytoResponse>>> GetPhytosAsync(PhytosFilter filter, CancellationToken cancellationToken)
    {
        using HttpClient httpClient = _externalServicesHttpClientFactory.CreateClient();

        // The filter's extension puts paging and sorting into the query string on top of the Phyto
        // base plus "/filters".
        string url = filter.BuildUrlPaginatedAndSorted(_appSettingsResourceUrl.Value.Phyto + "/filters");

        // FromDatetime is added only when the filter value is not blank. QueryHelpers picks '&'
        // when the URL already has '?', so "x/filters?Page=1" with "abc" becomes
        // "x/filters?Page=1&FromDatetime=abc", with the value URL-encoded.
        url = string.IsNullOrWhiteSpace(filter.FromDateTime)
            ? url
            : QueryHelpers.AddQueryString(url, new Dictionary<string, string?>
            {
                ["FromDatetime"] = filter.FromDateTime
            });

        _logger.LogDebug("Appel POST Phytos API avec URL: {Url}", url);

        // The body always asks for both active and inactive phytos, whatever the filter holds. The
        // property name is sent exactly as written, because default serializer options are used.
        string jsonBody = System.Text.Json.JsonSerializer.Serialize(
            new { visibilityFilter = Shared.Enums.VisibilityFilter.ActiveAndInactive });

        using var httpContent = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");

        var response = await httpClient.PostAsync(url, httpContent, cancellationToken);

        Result<PaginationOffset<GetPhytoResponse>> result =
            await response.HandleHttpResponse<PaginationOffset<GetPhytoResponse>>("GetPhytos", cancellationToken);

        if (!result.IsSuccess)
        {
            // Only the errors are passed on, through implicit conversion to the wider result type.
            return result.Errors;
        }

        // The value is wrapped again because Result<PaginationOffset<T>> cannot be used as
        // Result<IPaginationOffset<T>>. Warnings are carried over.
        return Result.Success<IPaginationOffset<GetPhytoResponse>>(result.Value, result.Warnings);
    }
}
