/*
 * Asks the parcel-activity service for the ids of deleted activities, optionally bounded by a
 * start time. The ids come back as a read-only set inside a Result.
 */
using System.Net.Http;
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetDeletedActivityIds.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Microsoft.Extensions.Options;

namespace PV.ExternalServices.Api.DataAccess.ParcelActivity.Activities;

internal sealed partial class GetInternalDeletedActivityIdsAdapter(
    PV.ExternalServices.Api.DataAccess.ExternalServicesHttpClient.IExternalServicesHttpClientForInternalCalls internalHttpClient,
    IOptions<AppSettingsParcelActivityUrl> appSettingsParcelActivityUrl)
    : IGetInternalDeletedActivityIdsAdapter
{
    public async Task<Result<IReadOnlySet<Guid>>> GetDeletedActivityIdsAsync(DateTime? fromDateTime = null, CancellationToken cancellationToken = default)
    {
        using HttpClient httpClient = internalHttpClient.CreateClient();

        // fromDateTime, null by default, only shapes the URL. The GET request has no body.
        string url = BuildGetDeletedActivityIdsUrl(fromDateTime);
        HttpResponseMessage httpResponseMessage = await httpClient.GetAsync(url, cancellationToken);
        // The payload is read as a HashSet, so an id repeated in the response appears once in the
        // result.
        var httpResultDeletedActivityIds = await httpResponseMessage.HandleHttpResponse<HashSet<Guid>>(nameof(GetInternalDeletedActivityIdsAdapter), cancellationToken);

        // On success the set is returned typed as IReadOnlySet. Errors are carried over unchanged
        // into the Result of that interface type.
        return httpResultDeletedActivityIds.Match(
            deletedActivityIds => Result.Success<IReadOnlySet<Guid>>(deletedActivityIds),
            errors => (Result<IReadOnlySet<Guid>>)errors);
    }
}
