/*
 * Fetches one filtered, paginated page of external thirds from another service over HTTP. The
 * public method builds the address from the configured base URL plus "/filters", lets the filter
 * extend it, posts a body copied from the filter with the app's JSON serializer options, and turns
 * the HTTP response into a Result that keeps warnings on success and carries errors on failure.
 */
using Lanlavik.PV.ExternalServices;
using PV.ExternalServices.Api.DataAccess.ExternalServicesHttpClient;
using Lanlavik.PV.ExternalServices.ExternalThirds;
using Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThirdsShared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.Extensions;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Lanlavik.PV.Shared.Pagination;
using Lanlavik.PV.Shared.Requests;
using Microsoft.AspNetCore.Http.Json;
using Microsoft.Extensions.Options;
using System.Net.Http.Json;
using System.Text.Json;

namespace PV.ExternalServices.Api.DataAccess;

internal sealed class ExternalThirdsAdapter(
    IExternalServicesHttpClientForInternalCalls httpClientFactory,
    IOptions<JsonOptions> jsonOptions,
    IOptions<AppSettingsResourceUrl> appSettingsResourceUrl) : IInternalExternalThirdsAdapter
{
    public async Task<Result<IPaginationOffset<GetExternalThirdResponse>>> GetExternalThirdsAsync(
        GetInternalExternalThirdsFilter filter, CancellationToken cancellationToken = default)
    {
        using HttpClient httpClient = httpClientFactory.CreateClient();

        string url = $"{appSettingsResourceUrl.Value.ExternalThird}/filters";

        // The address the filter returns, not the bare url, is the one that gets posted.
        var uro = filter.BuildUrlPaginatedAndSorted(url);

        var body = GetInternalExternalThirdsRequestBody.Create(filter);

        // The response is read as the concrete PaginationOffset under the operation name
        // "GetInternalExternalThirds", then Match rewraps it so the method returns the interface
        // type.
        return (await (await httpClient.PostAsJsonAsync(uro, body, jsonOptions.Value.SerializerOptions, cancellationToken))
                .HandleHttpResponse<PaginationOffset<GetExternalThirdResponse>>("GetInternalExternalThirds",
                    cancellationToken))
            .Match(
                (paginationOffset, warnings) => Result.Success<IPaginationOffset<GetExternalThirdResponse>>(
                        paginationOffset, warnings),
                errors =>
                {
                    // Relies on an implicit conversion from the error collection to a failed
                    // Result.
                    Result<IPaginationOffset<GetExternalThirdResponse>> result = errors;
                    return result;
                });
    }

    /// <summary>
    /// Setters are private init, so only Create can fill a body.
    /// </summary>
    private sealed record GetInternalExternalThirdsRequestBody : IVisibilityRequest, ICompanyAttachmentLevel,
        IFarmGroupAttachmentLevel
    {
        public IReadOnlyCollection<Guid> Ids { get; private init; } = Array.Empty<Guid>();

        public VisibilityFilter Visibility { get; private init; }

        public LoadingLevel CompanyAttachmentLevel { get; private init; }

        public IReadOnlyList<Guid> CompanyIds { get; private init; } = Array.Empty<Guid>();

        public LoadingLevel FarmGroupAttachmentLevel { get; private init; }

        public IReadOnlyList<Guid> FarmGroupIds { get; private init; } = Array.Empty<Guid>();

        /// <summary>
        /// Each spread builds a new collection from the filter's one, so the body does not share
        /// the filter's lists.
        /// </summary>
        public static GetInternalExternalThirdsRequestBody Create(GetInternalExternalThirdsFilter filter) =>
            new()
            {
                Ids = [.. filter.Ids],
                Visibility = filter.Visibility,
                CompanyAttachmentLevel = filter.CompanyAttachmentLevel,
                CompanyIds = [.. filter.CompanyIds],
                FarmGroupAttachmentLevel = filter.FarmGroupAttachmentLevel,
                FarmGroupIds = [.. filter.FarmGroupIds],
            };
    };
}
