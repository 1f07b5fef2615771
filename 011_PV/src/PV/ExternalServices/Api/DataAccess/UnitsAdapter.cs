using System;
using System.Threading;
using System.Threading.Tasks;
using Lanlavik;
using Lanlavik.PV.ExternalServices;
using Lanlavik.PV.ExternalServices.Units;
using Lanlavik.PV.ExternalServices.Units.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.Extensions;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Lanlavik.PV.Shared.Pagination;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using PV.ExternalServices.Api.DataAccess.ExternalServicesHttpClient;

namespace PV.ExternalServices.Api.DataAccess;

/// <summary>
/// Adapter over the Units web service; each call creates its own HTTP client from the internal-call
/// factory and disposes it when the method returns.
/// </summary>
internal sealed class UnitsAdapter : IInternalUnitsAdapter
{
    private IExternalServicesHttpClientForInternalCalls _internalHttpClient;
    private readonly ILogger<UnitsAdapter> _logger;
    private readonly IOptions<AppSettingsResourceUrl> _appSettingsResourceUrl;

    public UnitsAdapter(
        IExternalServicesHttpClientForInternalCalls internalHttpClient,
        IOptions<AppSettingsResourceUrl> appSettingsResourceUrl,
        ILoggerFactory loggerFactory
    )
    {
        _internalHttpClient = internalHttpClient;
        _logger = loggerFactory.CreateLogger<UnitsAdapter>();
        _appSettingsResourceUrl = appSettingsResourceUrl;
    }

    /// <summary>
    /// Retrieves a filtered, sorted, and paginated collection of units from the external Units service.
    /// Builds the request URL from the supplied filter and AppSettingsResourceUrl.Unit, issues a GET
    /// request, and maps the response into an IPaginationOffset&lt;GetUnitResponse&gt;. Errors from the
    /// HTTP call or deserialization are forwarded as a failed Result.
    /// </summary>
    /// <param name="filter">The filtering, sorting, and pagination parameters to apply.</param>
    /// <param name="cancellationToken">A token for cooperatively cancelling the async operation.</param>
    /// <returns>
    /// A result wrapping a paginated set of units on success, or the errors reported otherwise.
    /// </returns>
    public async Task<Result<IPaginationOffset<GetUnitResponse>>> GetUnitsAsync(
        UnitsFilters filter,
        CancellationToken cancellationToken
    )
    {
        using var httpClient = _internalHttpClient.CreateClient();

        // Filter values for paging and sorting are turned into query-string parameters appended to
        // the configured Unit base URL.
        var requestUri = filter.BuildUrlPaginatedAndSorted(_appSettingsResourceUrl.Value.Unit);
        _logger.LogDebug("Appel GET Units API avec URL: {Url}", requestUri);

        var httpResponse = await httpClient.GetAsync(requestUri, cancellationToken);
        // Status and body handling is delegated here, so non-success responses come back as errors
        // rather than exceptions from this method.
        var result = await httpResponse.HandleHttpResponse<PaginationOffset<GetUnitResponse>>(
            operationName: "GetUnits",
            cancellationToken: cancellationToken
        );
        // Only the errors are forwarded on failure; on success the concrete pagination type is
        // re-wrapped as the interface and warnings are kept.
        if (!result.IsSuccess)
            return result.Errors;
        return Result.Success<IPaginationOffset<GetUnitResponse>>(result.Value, result.Warnings);
    }

    /// <summary>
    /// Fetches one unit by id; an empty id is rejected before any HTTP call is made.
    /// </summary>
    public async Task<Result<GetUnitResponse>> GetUnitAsync(Guid unitId, CancellationToken cancellationToken)
    {
        if (GuidHelper.IsNullOrEmpty(unitId))
            return Error.Validation("BadRequest.GetUnit.InvalidUnitId", "Unit ID cannot be empty.");
        using var httpClient = _internalHttpClient.CreateClient();
        // The id is appended as a path segment, e.g. base "/units" and id gives "/units/{id}".
        var requestUri = $"{_appSettingsResourceUrl.Value.Unit}/{unitId}";

        _logger.LogDebug("Appel GET Units/id API avec URL: {Url}", requestUri);

        var httpResponse = await httpClient.GetAsync(requestUri, cancellationToken);

        return await httpResponse.HandleHttpResponse<GetUnitResponse>(
            operationName: "GetUnit",
            cancellationToken: cancellationToken
        );
    }
}
