/*
 * Forwards activity reads and writes to the parcel activity API. The V1 methods build absolute
 * URLs from the current request's scheme, host and path base plus a configured route segment, send
 * them through IApiRequest and return ApiBusinessResult values. Post and put first reject an
 * activity that has no fields. The V2 methods use the named internal HttpClient with the
 * configured ActivityV2 path and turn the response into a Result through HandleHttpResponse.
 * BaseUrl and the deleted-items link both read HttpContext, so those paths only work while a
 * request is being handled.
 */
using System.Globalization;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Configuration;
using Lanlavik.Data;
using Lanlavik.PV.ParcelActivity.Orchestrator.Activities.Requests;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ParcelActivity.Orchestrator.Activities;

internal class ActivityOrchestrator : IActivityOrchestrator
{
    private readonly IConfiguration _configuration;
    private readonly IApiRequest _apiRequest;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly LinkGenerator _linkGenerator;
    /// <summary>
    /// Rebuilt on each read from the current request, so calls go back to the same host and path
    /// base the caller used; HttpContext is dereferenced without a null check.
    /// </summary>
    public string BaseUrl => $"{_httpContextAccessor.HttpContext.Request.Scheme}://{_httpContextAccessor.HttpContext.Request.Host}{_httpContextAccessor.HttpContext.Request.PathBase}";

    public ActivityOrchestrator(IConfiguration configuration, IApiRequest apiRequest, IHttpContextAccessor httpContextAccessor, IHttpClientFactory httpClientFactory, LinkGenerator linkGenerator)
    {
        _configuration = configuration;
        _apiRequest = apiRequest;
        _httpContextAccessor = httpContextAccessor;
        _httpClientFactory = httpClientFactory;
        _linkGenerator = linkGenerator;
    }

    public virtual Task<ApiBusinessResult<List<ActivityGetDTO>>> GetActivities(int harvestYear, string fieldIds, string farmNationalCodes, string operationKindIds, int status, string fromDateTime, int page, int limit, string sort)
    {
        // String filters go through EscapeQueryValue, so commas, spaces or ampersands in the ID
        // lists can't split the query, while numeric values are inserted as they are. A null
        // fieldIds still sends fieldIds= with an empty value rather than dropping the parameter.
        var url = $"{BaseUrl}/{_configuration["Urls:ParcelActivity:Activity"]}?harvestYear={harvestYear}&fieldIds={EscapeQueryValue(fieldIds)}&farmNationalCodes={EscapeQueryValue(farmNationalCodes)}&operationKindIds={EscapeQueryValue(operationKindIds)}&status={status}&fromDateTime={EscapeQueryValue(fromDateTime)}&page={page}&limit={limit}&sort={EscapeQueryValue(sort)}";
        return _apiRequest.GetAsync<List<ActivityGetDTO>>(url);
    }

    /// <summary>
    /// Null becomes an empty string before escaping; for example "a b&amp;c" becomes "a%20b%26c".
    /// </summary>
    private static string EscapeQueryValue(string? value)
        => Uri.EscapeDataString(value ?? string.Empty);

    public virtual async Task<ApiBusinessResult<ActivityGetDTO>> PostActivity(ActivityPostDTO activityDto)
    {
        var resultApiBr = new ApiBusinessResult<ActivityGetDTO>();

        // Runs before any downstream call, so an activity without fields never reaches the API;
        // the code ACTIVITY_NO_FIELD lets callers tell this failure apart.
        if (activityDto.Fields.IsNullOrEmpty())
        {
            resultApiBr.AddBadRequest("The activity must have at least one field.", "ACTIVITY_NO_FIELD");
            return resultApiBr;
        }

        var activitiesPostResult = await CallPostActivities(activityDto);
        // IsSuccess is read after Merge, so a downstream failure returns before Result is set.
        resultApiBr.Merge(activitiesPostResult);
        if (!resultApiBr.IsSuccess)
        {
            return resultApiBr;
        }

        resultApiBr.Result = activitiesPostResult.Result;

        return resultApiBr;
    }

    /// <summary>
    /// Posts to the same configured Activity path that PutActivity uses; only the HTTP verb tells
    /// them apart.
    /// </summary>
    public Task<ApiBusinessResult<ActivityGetDTO>> CallPostActivities(ActivityPostDTO activityDto)
    {
        var url = $"{BaseUrl}/{_configuration["Urls:ParcelActivity:Activity"]}";
        return _apiRequest.PostAsync<ActivityGetDTO>(url, activityDto);
    }

    public virtual async Task<ApiBusinessResult<ActivityGetDTO>> PutActivity(ActivityPostDTO activityDto)
    {
        var apiBr = new ApiBusinessResult<ActivityGetDTO>();
        if (activityDto.Fields.IsNullOrEmpty())
        {
            apiBr.AddBadRequest("The activity must have at least one field.", "ACTIVITY_NO_FIELD");
            return apiBr;
        }
        var res = await CallPutActivities(activityDto);
        apiBr.Merge(res);
        // Same flow as PostActivity written as a positive check: Result is copied only on success.
        if (apiBr.IsSuccess)
        {
            apiBr.Result = res.Result;
        }

        return apiBr;
    }

    private Task<ApiBusinessResult<ActivityGetDTO>> CallPutActivities(ActivityPostDTO activityDto)
    {
        var url = $"{BaseUrl}/{_configuration["Urls:ParcelActivity:Activity"]}";
        return _apiRequest.PutAsync<ActivityGetDTO>(url, activityDto);
    }

    public virtual async Task<ApiBusinessResult<Guid>> DeleteActivity(Guid activityId)
    {
        var activitiesDeleteResult = await CallDeleteActivities(activityId);

        // The id is filled in only on success, so callers get back the id they deleted; on failure
        // the downstream result is returned without it.
        if (activitiesDeleteResult.IsSuccess)
        {
            activitiesDeleteResult.Result = activityId;
        }

        return activitiesDeleteResult;
    }

    private Task<ApiBusinessResult<Guid>> CallDeleteActivities(Guid activityId)
    {
        var url = $"{BaseUrl}/{_configuration["Urls:ParcelActivity:Activity"]}/{activityId}";
        return _apiRequest.DeleteAsync(url);
    }

    public Task<ApiBusinessResult<List<Guid>>> GetDeletedItemsActivitiesAsync(string? fromDateTime = null)
    {
        var url = GenerateDeletedItemsActivitiesUrl(fromDateTime);
        return _apiRequest.GetAsync<List<Guid>>(url);
    }

    /// <summary>
    /// Resolves the named route DeletedItemsActivityInternal to an absolute URI for the current
    /// request, passing fromDateTime as a route value. An unresolved route becomes an
    /// InvalidOperationException instead of a null URL.
    /// </summary>
    internal string GenerateDeletedItemsActivitiesUrl(string? fromDateTime = null)
        => _linkGenerator.GetUriByName(_httpContextAccessor.HttpContext, "DeletedItemsActivityInternal", new { fromDateTime })
           ?? throw new InvalidOperationException("Unable to generate the URL because the route or DeletedItemsActivityInternal was not found.");

    public async Task<Result<ActivityGetDTOV2>> GetActivityV2Async(Guid id, CancellationToken cancellationToken = default)
    {
        using var httpClient = _httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);

        // No BaseUrl prefix here: the URL is the configured ActivityV2 value plus the id, sent
        // through the named internal client.
        var url = $"{_configuration["Urls:ParcelActivity:ActivityV2"]}/{id}";

        // Parcel API call
        var response = await httpClient.GetAsync(url, cancellationToken);
        return await response.HandleHttpResponse<ActivityGetDTOV2>("GetInternalActivity", cancellationToken);
    }

    public async Task<Result<IPaginationOffset<ActivityGetDTOV2>>> PostActivitiesFilterAsync(GetActivitiesRequest request, CancellationToken cancellationToken = default)
    {
        using var httpClient = _httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);

        var baseUrl = _configuration["Urls:ParcelActivity:ActivityV2"] + "/filters";
        // AddQueryString leaves out null entries, so a missing FromDateTime or a blank Sort adds
        // no parameter. Sort is trimmed, e.g. " name " becomes "name". FromDateTime uses the
        // round-trip "o" format with invariant culture, so its text does not depend on server
        // culture.
        var queryParams = new Dictionary<string, string?>
        {
            ["FromDateTime"] = request.FromDateTime?.ToString("o", CultureInfo.InvariantCulture),
            ["Sort"] = string.IsNullOrWhiteSpace(request.Sort) ? null : request.Sort.Trim(),
            ["Page"] = request.Page.ToString(),
            ["Limit"] = request.Limit.ToString()
        };
        var url = QueryHelpers.AddQueryString(baseUrl, queryParams);

        // Parcel API call
        var response = await httpClient.PostAsJsonAsync(url, request.BusinessRequest, cancellationToken);
        var result = await response.HandleHttpResponse<PaginationOffset<ActivityGetDTOV2>>("GetInternalActivities", cancellationToken);
        // The response is read as the concrete PaginationOffset, then rewrapped as the interface
        // type with its warnings kept; on error only the errors are returned.
        if (result.IsError)
        {
            return result.Errors;
        }

        return Result.Success<IPaginationOffset<ActivityGetDTOV2>>(result.Value, result.Warnings);
    }
}
