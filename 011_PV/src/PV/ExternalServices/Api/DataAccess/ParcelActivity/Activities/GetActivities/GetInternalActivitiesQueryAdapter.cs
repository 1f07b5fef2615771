/*
 * Fetches one page of activities from the parcel-activity service's filters endpoint. Paging, sort
 * and the start date go in the query string. The id sets and status are sent as a JSON POST body.
 * The typed response becomes a Result whose success value is exposed through the pagination
 * interface.
 */
using System.Net.Http;
using System.Net.Http.Json;
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivityShared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Lanlavik.PV.Shared.Pagination;
using MapsterMapper;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Options;
using PV.ExternalServices.Api.DataAccess.ExternalServicesHttpClient;

namespace PV.ExternalServices.Api.DataAccess.ParcelActivity.Activities.GetActivities;

internal sealed class GetInternalActivitiesQueryAdapter(
    IExternalServicesHttpClientForInternalCalls httpClientFactory,
    IOptions<AppSettingsParcelActivityUrl> appSettingsParcelActivityUrlOptions,
    IMapper mapper)
    : IGetInternalActivitiesAdapter
{
    public async Task<Result<IPaginationOffset<GetActivityResponse>>> GetActivitiesAsync(GetInternalActivitiesQuery query, CancellationToken cancellationToken = default)
    {
        using HttpClient httpClient = httpClientFactory.CreateClient();

        // The URL holds only the query-string options. The id and status filters travel in the
        // body built on the next line.
        string url = BuildGetActivitiesUrl(query);
        // Only the members configured in GetInternalActivitiesMapping are filled, so paging and
        // sort are not repeated in the body.
        var getInternalActivitiesValue = mapper.Map<GetInternalActivitiesValue>(query);
        HttpResponseMessage httpResponseMessage = await httpClient.PostAsJsonAsync(url, getInternalActivitiesValue, cancellationToken);
        Result<PaginationOffset<GetActivityResponse>> httpResultPaginationActivities
            = await httpResponseMessage.HandleHttpResponse<PaginationOffset<GetActivityResponse>>("GetInternalActivities", cancellationToken);

        // Match rewraps a success under IPaginationOffset and converts the error list into a
        // Result typed on that interface. The method's return type is the interface, not the
        // concrete PaginationOffset.
        return httpResultPaginationActivities.Match(
            paginationActivities => Result.Success<IPaginationOffset<GetActivityResponse>>(paginationActivities),
            errors => (Result<IPaginationOffset<GetActivityResponse>>)errors);
    }

    private string BuildGetActivitiesUrl(GetInternalActivitiesQuery query)
    {
        string urlActivities = $"{appSettingsParcelActivityUrlOptions.Value.ActivityV2}/filters";

        // A null value keeps its key out of the query string, because AddQueryString skips null
        // entries. For example, a blank Sort and no FromDateTime with Page 2 and Limit 50 give
        // ".../filters?Page=2&Limit=50".
        var queryParametersDictionary = new Dictionary<string, string?>
        {
            [nameof(GetInternalActivitiesQuery.FromDateTime)] = query.FromDateTime?.ToString("o"),
            [nameof(GetInternalActivitiesQuery.Sort)] = string.IsNullOrWhiteSpace(query.Sort) ? null : query.Sort.Trim(),
            [nameof(GetInternalActivitiesQuery.Page)] = query.Page.ToString(),
            [nameof(GetInternalActivitiesQuery.Limit)] = query.Limit.ToString()
        };

#pragma warning disable CS8620 // QueryHelpers.AddQueryString exige IDictionary<string, string> non nullable alors que valeurs optionnelles intentionnelles
        string urlActivitiesFilters = QueryHelpers.AddQueryString(urlActivities, queryParametersDictionary);
#pragma warning restore CS8620

        return urlActivitiesFilters;
    }
}
