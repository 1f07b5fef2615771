/*
 * Requests a filtered, paged list of other supplies by POSTing criteria as JSON to the
 * OtherSupplyV2 URL plus "/filters". Paging and sorting go into the query string, along with an
 * optional FromDatetime parameter. The body carries an optional single supply id, deduplicated
 * farm group ids, both attachment levels as text, and visibility. The response passes through the
 * shared handler. Errors are returned as-is, and a successful page is cast to its interface with
 * warnings kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Lanlavik.PV.ExternalServices;
using Lanlavik.PV.ExternalServices.OtherSupplies;
using Lanlavik.PV.ExternalServices.OtherSupplies.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.Extensions;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Lanlavik.PV.Shared.Pagination;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using PV.ExternalServices.Api.DataAccess.ExternalServicesHttpClient;

namespace PV.ExternalServices.Api.DataAccess;

internal sealed class OtherSuppliesAdapter : IInternalOtherSuppliesAdapter
{
    private readonly IExternalServicesHttpClientForInternalCalls _externalHttpClient;
    private readonly ILogger<OtherSuppliesAdapter> _logger;
    private readonly IOptions<AppSettingsResourceUrl> _appSettingsResourceUrl;
    
    public OtherSuppliesAdapter(
        IExternalServicesHttpClientForInternalCalls externalHttpClient,
        IOptions<AppSettingsResourceUrl> appSettingsResourceUrl,
        ILoggerFactory loggerFactory)
    {
        _externalHttpClient = externalHttpClient;
        _logger = loggerFactory.CreateLogger<OtherSuppliesAdapter>();
        _appSettingsResourceUrl = appSettingsResourceUrl;
    }
    
    public async Task<Result<IPaginationOffset<GetOtherSupplyResponse>>> GetOtherSuppliesAsync(
        OtherSuppliesFilters filter,
        CancellationToken cancellationToken)
    {
        // The client comes from the internal-calls factory and is disposed when the method ends.
        using var httpClient = _externalHttpClient.CreateClient();

        var urlDeBase = _appSettingsResourceUrl.Value.OtherSupplyV2 + "/filters";

        var url = filter.BuildUrlPaginatedAndSorted(urlDeBase);
        // The date is added only when it is not null, empty or whitespace. AddQueryString appends
        // with "?" or "&" as needed and URL-encodes the value, so with an existing "?page=1" the
        // URL gets "&FromDatetime=...".
        if (!string.IsNullOrWhiteSpace(filter.FromDateTime))
        {
            url = QueryHelpers.AddQueryString(url, new Dictionary<string, string>
            {
                ["FromDatetime"] = filter.FromDateTime
            });
        } 
        
        // A single requested id becomes a one-element list. With no id the list is null and is
        // sent as null in the body.
        List<Guid>? sendOtherSupplyIds = filter.OtherSupplyId.HasValue
            ? [filter.OtherSupplyId.Value]
            : null;

        // ToHashSet drops duplicates, so [a, a, b] is sent as [a, b]. A null filter list becomes
        // an empty set, so the body always has an array here.
        var sendFarmGroupIds = filter.FarmGroupIds != null
            ? filter.FarmGroupIds.ToHashSet()
            : new HashSet<Guid>();
        
        _logger.LogDebug("Appel POST OtherSupplies API avec URL: {Url}", url);

        // Both attachment levels are converted with ToString, so they travel as text rather than
        // as whatever their own JSON form would be.
        var requestBody = new
        {
            OtherSupplyIds = sendOtherSupplyIds,
            FarmGroupIds = sendFarmGroupIds,
            DomainAttachmentLevel = filter.DomainAttachmentLevel.ToString(),
            FarmGroupAttachmentLevel = filter.FarmGroupAttachmentLevel.ToString(),
            Visibility = filter.Visibility,
        };
        
        // PostAsJsonAsync without options uses the web serializer defaults, so the properties go
        // out camel-cased, e.g. otherSupplyIds and farmGroupIds.
        var response = await httpClient.PostAsJsonAsync(url, requestBody,cancellationToken);
        
        var result = await response.HandleHttpResponse<PaginationOffset<GetOtherSupplyResponse>>("GetOtherSupplies", cancellationToken);
        
        if (!result.IsSuccess)
        {
            return result.Errors;
        }
        
        // The concrete page is cast up to its interface, and the handler's warnings are kept in
        // the returned Result.
        return Result.Success(
            (IPaginationOffset<GetOtherSupplyResponse>)result.Value,
            result.Warnings);
    }
}
