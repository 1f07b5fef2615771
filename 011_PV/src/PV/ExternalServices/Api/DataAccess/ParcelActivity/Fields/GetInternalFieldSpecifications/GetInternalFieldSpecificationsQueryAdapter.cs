using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.FieldSpecifications;
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldSpecifications;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Lanlavik.PV.Shared.Pagination;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using PV.ExternalServices.Api.DataAccess.ExternalServicesHttpClient;

namespace PV.ExternalServices.Api.DataAccess.ParcelActivity.Fields.GetInternalFieldSpecifications;

/// <summary>
/// Reads the paginated specifications of one field from the parcel activity service.
/// </summary>
internal sealed class GetInternalFieldSpecificationsQueryAdapter : IGetInternalFieldSpecificationsQueryAdapter
{
    private IExternalServicesHttpClientForInternalCalls _httpClientFactory;
    private readonly ILogger<GetInternalFieldSpecificationsQueryAdapter> _logger;
    private readonly IOptions<AppSettingsParcelActivityUrl> _appSettingsParcelActivityUrl;

    public GetInternalFieldSpecificationsQueryAdapter(
        IExternalServicesHttpClientForInternalCalls httpClientFactory,
        IOptions<AppSettingsParcelActivityUrl> appSettingsParcelActivityUrl,
        ILoggerFactory loggerFactory
    )
    {
        _httpClientFactory = httpClientFactory;
        _logger = loggerFactory.CreateLogger<GetInternalFieldSpecificationsQueryAdapter>();
        _appSettingsParcelActivityUrl = appSettingsParcelActivityUrl;
    }

    /// <summary>
    /// Retrieves field specifications from the ParcelActivity external service by calling
    /// {FieldV2}/{query.FieldId}/specifications with sort, page, and limit query parameters.
    /// Builds the request URL from the configured base URL, issues the HTTP GET, and maps the
    /// response into an IPaginationOffset&lt;GetFieldSpecificationResponse&gt;.
    /// </summary>
    /// <param name="query">
    /// Query containing the target field identifier, pagination settings (page and limit), and the
    /// requested sort expression to forward to the external service.
    /// </param>
    /// <param name="cancellationToken">A token used to cancel the underlying HTTP request and response reading.</param>
    /// <returns>
    /// A result wrapping the fetched collection of field specifications, or the list
    /// of errors produced when the upstream request fails or the response payload cannot be parsed.
    /// </returns>
    public async Task<Result<IPaginationOffset<GetFieldSpecificationResponse>>> HandleAsync(
        GetInternalFieldSpecificationsQuery query,
        CancellationToken cancellationToken
    )
    {
        using var httpClient = _httpClientFactory.CreateClient();

        var requestUri = BuildGetFieldSpecificationsUrl(query);
        _logger.LogDebug("Appel GET FieldSpecifications API avec URL: {Url}", requestUri);
        var httpResponse = await httpClient.GetAsync(requestUri, cancellationToken);
        // The concrete PaginationOffset is needed for deserialization; it is exposed as the
        // interface only after success.
        var outcomeResult = await httpResponse.HandleHttpResponse<PaginationOffset<GetFieldSpecificationResponse>>(
            operationName: "GetInternalFieldSpecifications",
            cancellationToken: cancellationToken
        );
        // On failure only the errors are returned; warnings are kept on the success path alone.
        if (outcomeResult.IsError)
            return outcomeResult.Errors;
        return Result.Success<IPaginationOffset<GetFieldSpecificationResponse>>(outcomeResult.Value, outcomeResult.Warnings);
    }

    /// <summary>
    /// Builds "{FieldV2}/{FieldId}/specifications" followed by Sort, Page and Limit query
    /// parameters.
    /// </summary>
    private string BuildGetFieldSpecificationsUrl(GetInternalFieldSpecificationsQuery query)
    {
        var relativeUri = _appSettingsParcelActivityUrl.Value.FieldV2 + $"/{query.FieldId}/specifications";

        // A null entry is skipped by QueryHelpers.AddQueryString, so a blank Sort is left out
        // instead of sent empty. Page and Limit are always sent.
        Dictionary<string, string?> additionalQueryString = new Dictionary<string, string?>
        {
            [nameof(query.Sort)] = string.IsNullOrWhiteSpace(query.Sort) ? null : query.Sort.Trim(),
            [nameof(query.Page)] = query.Page.ToString(),
            [nameof(query.Limit)] = query.Limit.ToString()
        };

        // AddQueryString URL-encodes the values and appends with "?" or "&" depending on whether
        // the base already has a query.
        return QueryHelpers.AddQueryString(relativeUri, additionalQueryString);
    }
}
