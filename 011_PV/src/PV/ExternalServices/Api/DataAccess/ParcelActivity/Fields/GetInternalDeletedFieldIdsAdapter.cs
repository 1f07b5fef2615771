using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetDeletedFieldIds.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Options;
using PV.ExternalServices.Api.DataAccess.ExternalServicesHttpClient;

namespace PV.ExternalServices.Api.DataAccess.ParcelActivity.Fields;

/// <summary>
/// Reads the ids of fields removed upstream, optionally since a given moment.
/// </summary>
internal sealed class GetInternalDeletedFieldIdsAdapter : IGetInternalDeletedFieldIdsAdapter
{
    private IExternalServicesHttpClientForInternalCalls _internalHttpClient;
    private IOptions<AppSettingsParcelActivityUrl> _appSettingsParcelActivityUrl;

    public GetInternalDeletedFieldIdsAdapter(
        IExternalServicesHttpClientForInternalCalls internalHttpClient,
        IOptions<AppSettingsParcelActivityUrl> appSettingsParcelActivityUrl
    )
    {
        _internalHttpClient = internalHttpClient;
        _appSettingsParcelActivityUrl = appSettingsParcelActivityUrl;
    }

    /// <summary>
    /// Retrieves the identifiers of all deleted fields from the external parcel activity service.
    /// Builds the request URL from configuration (treating a date-only fromDateTime as the
    /// start of the day), issues a GET call, and returns the response as a set of identifiers.
    /// Any HTTP or deserialization error is returned as a failed Result.
    /// </summary>
    /// <param name="fromDateTime">Optional lower bound used to retrieve deleted fields since a given date.</param>
    /// <param name="cancellationToken">Token to cancel the underlying HTTP request.</param>
    /// <returns>
    /// A result containing the read-only set of deleted field identifiers on success,
    /// or the list of errors encountered when the upstream request or payload parsing fails.
    /// </returns>
    public async Task<Result<IReadOnlySet<Guid>>> GetDeletedFieldIdsAsync(DateTime? fromDateTime = null, CancellationToken cancellationToken = default)
    {
        using HttpClient httpClient = _internalHttpClient.CreateClient();
        // Stays null when no lower bound is given, which leaves the fromDateTime parameter empty
        // in the URL.
        DateTime? parsed = null;
        if (fromDateTime is not null)
        {
            DateTime date = fromDateTime.Value.Kind == DateTimeKind.Local ? fromDateTime.Value.ToUniversalTime() : fromDateTime.Value;
            // A value at exactly midnight is normalized to its date part; any other time of day is
            // sent unchanged.
            parsed = date.TimeOfDay == TimeSpan.Zero ? date.Date : date;
        }
        string fieldV2Url = _appSettingsParcelActivityUrl.Value.FieldV2;
        // The format writes a literal Z; a local DateTime is converted to UTC above before it is
        // sent. With no bound the URL ends in "fromDateTime=". The value is not URL-encoded.
        string removedUrl = string.Format(fieldV2Url + "/removed?fromDateTime={0}", parsed?.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
        var resultResponse = await httpClient.GetAsync(removedUrl, cancellationToken);
        // Deserializing into a HashSet drops any duplicate ids returned by the service.
        var result = await resultResponse.HandleHttpResponse<HashSet<Guid>>(nameof(GetDeletedFieldIdsAsync), cancellationToken);
        if (result.IsError)
            return result.Errors;
        return Result.Success<IReadOnlySet<Guid>>(result.Value);
    }
}
