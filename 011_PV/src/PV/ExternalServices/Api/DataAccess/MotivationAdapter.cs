/*
 * Reads motivations from the Resource API over HTTP, either the whole list from the configured
 * Motivation address or one motivation with its id appended as a path segment. Each call creates
 * and disposes its own client and logs the URL at debug level. A No Content answer to the list
 * read returns an empty list before HandleHttpResponse sees the response, and an empty id is
 * refused before any request.
 */
using System.Net;
using Lanlavik;
using Lanlavik.PV.ExternalServices;
using Lanlavik.PV.ExternalServices.Motivation;
using Lanlavik.PV.ExternalServices.Motivation.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using PV.ExternalServices.Api.DataAccess.ExternalServicesHttpClient;

namespace PV.ExternalServices.Api.DataAccess;

/// <summary>
/// Adapter over the Motivations referential of the Resource API: the whole list and one motivation
/// by id.
/// </summary>
internal sealed class MotivationAdapter : IInternalMotivationAdapter
{
    private readonly IExternalServicesHttpClientForInternalCalls _internalHttpClient;
    private readonly ILogger<MotivationAdapter> _logger;
    private readonly IOptions<AppSettingsResourceUrl> _appSettingsResourceUrl;

    public MotivationAdapter(
        IExternalServicesHttpClientForInternalCalls internalHttpClient,
        IOptions<AppSettingsResourceUrl> appSettingsResourceUrl,
        ILoggerFactory loggerFactory)
    {
        _internalHttpClient = internalHttpClient;
        _logger = loggerFactory.CreateLogger<MotivationAdapter>();
        _appSettingsResourceUrl = appSettingsResourceUrl;
    }

    public async Task<Result<List<GetMotivationResponse>>> GetMotivationsAsync(CancellationToken cancellationToken)
    {
        using var httpClient = _internalHttpClient.CreateClient();
        // The list read uses the configured address as it is, with no paging or filter.
        var url = _appSettingsResourceUrl.Value.Motivation;
        _logger.LogDebug("Appel GET Motivations API avec URL: {Url}", url);

        var response = await httpClient.GetAsync(url, cancellationToken);
        // No content is an empty list, as for the operations.
        if (response.StatusCode == HttpStatusCode.NoContent)
            return Result.Success(new List<GetMotivationResponse>());

        // This line is reached for any status other than No Content, whether success or failure.
        var result = await response.HandleHttpResponse<List<GetMotivationResponse>>("GetMotivations", cancellationToken);
        // Errors pass through unchanged. On success the value is marked non-null with the
        // null-forgiving operator and returned with its warnings.
        if (!result.IsSuccess)
            return result.Errors;
        return Result.Success(result.Value!, result.Warnings);
    }

    public async Task<Result<GetMotivationResponse>> GetMotivationAsync(Guid motivationId, CancellationToken cancellationToken)
    {
        // An empty id fails as a validation error without any request being sent.
        if (GuidHelper.IsNullOrEmpty(motivationId))
            return Error.Validation("BadRequest.GetMotivation.InvalidMotivationId", "Motivation ID cannot be empty.");

        using var httpClient = _internalHttpClient.CreateClient();
        var url = $"{_appSettingsResourceUrl.Value.Motivation}/{motivationId}";
        _logger.LogDebug("Appel GET Motivations/id API avec URL: {Url}", url);

        var response = await httpClient.GetAsync(url, cancellationToken);
        // The single read returns HandleHttpResponse's result as it is, so it has no special case
        // for No Content.
        return await response.HandleHttpResponse<GetMotivationResponse>("GetMotivation", cancellationToken);
    }
}
