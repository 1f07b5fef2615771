/*
 * Reads cities from the Resource API over HTTP and returns them as Result values. Each call
 * creates its own client, builds the URL from the configured City address, logs it at debug level,
 * sends a GET and passes the response to HandleHttpResponse with an operation name. The
 * single-city read rejects an empty id before any request is sent.
 */
using Lanlavik;
using Lanlavik.PV.ExternalServices;
using Lanlavik.PV.ExternalServices.Cities;
using Lanlavik.PV.ExternalServices.Cities.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.Extensions;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Lanlavik.PV.Shared.Pagination;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using PV.ExternalServices.Api.DataAccess.ExternalServicesHttpClient;

namespace PV.ExternalServices.Api.DataAccess;

/// <summary>
/// Adapter over the Cities referential of the Resource API: a paged list and one city by id.
/// </summary>
internal sealed class CitiesAdapter : IInternalCitiesAdapter
{
    private readonly IExternalServicesHttpClientForInternalCalls _internalHttpClient;
    private readonly ILogger<CitiesAdapter> _logger;
    private readonly IOptions<AppSettingsResourceUrl> _appSettingsResourceUrl;

    public CitiesAdapter(
        IExternalServicesHttpClientForInternalCalls internalHttpClient,
        IOptions<AppSettingsResourceUrl> appSettingsResourceUrl,
        ILoggerFactory loggerFactory)
    {
        _internalHttpClient = internalHttpClient;
        _logger = loggerFactory.CreateLogger<CitiesAdapter>();
        _appSettingsResourceUrl = appSettingsResourceUrl;
    }

    public async Task<Result<IPaginationOffset<GetCityResponse>>> GetCitiesAsync(CitiesFilters filter, CancellationToken cancellationToken)
    {
        // A new client is created per call and disposed when the method ends, through the using
        // declaration.
        using var httpClient = _internalHttpClient.CreateClient();
        // The filter builds the request URL, starting from the configured City address.
        var requestUri = filter.BuildUrlPaginatedAndSorted(_appSettingsResourceUrl.Value.City);
        _logger.LogDebug("Appel GET Cities API avec URL: {Url}", requestUri);

        var httpResponse = await httpClient.GetAsync(requestUri, cancellationToken);
        var result = await httpResponse.HandleHttpResponse<PaginationOffset<GetCityResponse>>("GetCities", cancellationToken);
        // Errors are forwarded unchanged. On success the page is wrapped again, because a Result
        // of the concrete PaginationOffset is a different type from the Result of
        // IPaginationOffset that this method returns, and the warnings are carried over.
        if (!result.IsSuccess)
            return result.Errors;
        return Result.Success<IPaginationOffset<GetCityResponse>>(result.Value, result.Warnings);
    }

    public async Task<Result<GetCityResponse>> GetCityAsync(Guid cityId, CancellationToken cancellationToken)
    {
        // An empty id fails as a validation error, so no request is made for it.
        if (GuidHelper.IsNullOrEmpty(cityId))
            return Error.Validation("BadRequest.GetCity.InvalidCityId", "City ID cannot be empty.");

        using var httpClient = _internalHttpClient.CreateClient();
        // The id becomes the last path segment after the City address.
        var requestUri = $"{_appSettingsResourceUrl.Value.City}/{cityId}";
        _logger.LogDebug("Appel GET Cities/id API avec URL: {Url}", requestUri);

        var httpResponse = await httpClient.GetAsync(requestUri, cancellationToken);
        return await httpResponse.HandleHttpResponse<GetCityResponse>("GetCity", cancellationToken);
    }
}
