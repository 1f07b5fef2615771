using System;
using System.Collections.Generic;
using System.Net.Http.Json;
using PV.ExternalServices.Api.DataAccess.ExternalServicesHttpClient;
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldShared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Lanlavik.PV.Shared.Pagination;
using MapsterMapper;
using Microsoft.AspNetCore.WebUtilities;
using PV.ExternalServices.Api.DataAccess.ParcelActivity.Fields.GetInternalFields.Values;
using Microsoft.Extensions.Options;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace PV.ExternalServices.Api.DataAccess.ParcelActivity.Fields.GetInternalFields;

/// <summary>
/// Lists fields in pages: paging, sort and date go in the query string, while the filters go in a
/// POSTed JSON body.
/// </summary>
internal sealed class GetInternalFieldsQueryAdapter : IGetInternalFieldsQueryAdapter
{
    private IExternalServicesHttpClientForInternalCalls _httpClientFactory;
    private IOptions<AppSettingsParcelActivityUrl> _appSettingsParcelActivityUrlOptions;
    private IMapper _mapper;

    public GetInternalFieldsQueryAdapter(
        IExternalServicesHttpClientForInternalCalls httpClientFactory,
        IOptions<AppSettingsParcelActivityUrl> appSettingsParcelActivityUrlOptions,
        IMapper mapper
    )
    {
        _httpClientFactory = httpClientFactory;
        _appSettingsParcelActivityUrlOptions = appSettingsParcelActivityUrlOptions;
        _mapper = mapper;
    }

    /// <summary>
    /// Retrieves a paginated collection of fields from the external parcel activity service.
    /// Maps the GetInternalFieldsQuery onto a GetInternalFieldsValue payload, builds a
    /// filter URL from the configured base URL (pagination, sort, and optional modified-since
    /// constraint), and posts the JSON body. HTTP and deserialization failures are surfaced
    /// via HandleHttpResponse.
    /// </summary>
    /// <param name="query">The query carrying filters, sort, pagination (page/limit), harvest year id, and optional modified-since date.</param>
    /// <param name="cancellationToken">Token to cancel the underlying HTTP request.</param>
    /// <returns>
    /// A result containing the paginated fields on success, or the list of errors encountered
    /// when the upstream call or payload parsing fails.
    /// </returns>
    public async Task<Result<IPaginationOffset<GetFieldResponse>>> HandleAsync(GetInternalFieldsQuery query, CancellationToken cancellationToken = default)
    {
        using var httpClient = _httpClientFactory.CreateClient();
        var requestUri = BuildGetFieldsUrl(query);
        // Mapping relies on GetInternalFieldsQueryMapping being registered with the mapper's
        // configuration.
        var getInternalFieldsValue = _mapper.Map<GetInternalFieldsValue>(query);
        // POST is used so that possibly long id lists travel in the body instead of the URL.
        var httpResponse = await httpClient.PostAsJsonAsync(requestUri, getInternalFieldsValue, cancellationToken);
        var result = await httpResponse.HandleHttpResponse<PaginationOffset<GetFieldResponse>>(operationName: "GetInternalFields", cancellationToken: cancellationToken);
        if (result.IsError)
            return result.Errors;
        return Result.Success<IPaginationOffset<GetFieldResponse>>(result.Value, result.Warnings);
    }

    /// <summary>
    /// Builds "{FieldV2}/filters" with FromDateTime, Sort, Page and Limit parameters; null entries
    /// are omitted.
    /// </summary>
    private string BuildGetFieldsUrl(GetInternalFieldsQuery query)
    {
        string fieldV2Service = _appSettingsParcelActivityUrlOptions.Value.FieldV2;
        string filterUrl = fieldV2Service + "/filters";
        // FromDateTime is converted to UTC and formatted with the invariant culture, so the
        // literal Z is accurate here; e.g. a local 10:00 at UTC+2 is sent as 08:00:00Z.
        Dictionary<string, string?> additionalQueryString = new Dictionary<string, string?>
        {
            [nameof(query.FromDateTime)] = query.FromDateTime?.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
            [nameof(query.Sort)] = string.IsNullOrWhiteSpace(query.Sort) ? null : query.Sort.Trim(),
            [nameof(query.Page)] = query.Page.ToString(),
            [nameof(query.Limit)] = query.Limit.ToString()
        };
        return QueryHelpers.AddQueryString(filterUrl, additionalQueryString);
    }
}
