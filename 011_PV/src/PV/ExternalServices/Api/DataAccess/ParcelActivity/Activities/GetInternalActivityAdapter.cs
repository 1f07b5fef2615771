/*
 * Reads a single activity by id with a GET to the ActivityV2 base URL followed by the id. It
 * returns the parsed response or its errors as a Result.
 */
using System.Net.Http;
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivity.Abstractions;
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivityShared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Microsoft.Extensions.Options;
using PV.ExternalServices.Api.DataAccess.ExternalServicesHttpClient;

namespace PV.ExternalServices.Api.DataAccess.ParcelActivity.Activities;

internal sealed class GetInternalActivityAdapter(
    IExternalServicesHttpClientForInternalCalls httpClientFactory,
    IOptions<AppSettingsParcelActivityUrl> appSettingsParcelActivityUrlOptions)
    : IGetInternalActivityAdapter
{
    public async Task<Result<GetActivityResponse>> GetActivityByIdAsync(Guid activityId, CancellationToken cancellationToken = default)
    {
        using HttpClient httpClient = httpClientFactory.CreateClient();

        // The Guid is written in its default hyphenated form, which holds only hex digits and
        // hyphens, so the path segment needs no encoding.
        string url = BuildGetActivityUrl(activityId);
        HttpResponseMessage httpResponse = await httpClient.GetAsync(url, cancellationToken);

        // The response is handed as is to the shared handler, which returns the Result directly,
        // with no rewrapping as in the list and deleted-id adapters.
        return await httpResponse.HandleHttpResponse<GetActivityResponse>("GetInternalActivity", cancellationToken);
    }

    private string BuildGetActivityUrl(Guid activityId)
    {
        string baseActivityUrl = appSettingsParcelActivityUrlOptions.Value.ActivityV2;

        return $"{baseActivityUrl}/{activityId}";
    }
}
