/*
 * Forwards field reads, deletes and filter requests to a remote parcel-activity service, building
 * each URI from the configured Field or FieldV2 base address. The Call methods pass their URI to
 * the injected request helper and return its result as it comes back. The remaining methods create
 * a named HttpClient for each call, send the request themselves, and turn the response through
 * HandleHttpResponse into a Result that holds either errors or a value with warnings. Query
 * strings are built as dictionaries for QueryHelpers.AddQueryString, and a blank sort becomes null
 * so that the parameter is left out.
 */
using Asp.Versioning;
using Lanlavik.PV.ParcelActivity.Orchestrator.Activities;
using Lanlavik.PV.ParcelActivity.Orchestrator.Fields.Entities;
using Lanlavik.PV.ParcelActivity.Orchestrator.Fields.Entities.Requests;
using Lanlavik.PV.ParcelActivity.Orchestrator.Fields.FieldSpecifications;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Lanlavik.PV.Shared.Pagination;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Options;
using System.Globalization;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lanlavik.PV.ParcelActivity.Orchestrator.Fields;

internal sealed class FieldOrchestrator : IFieldOrchestrator
{
    private readonly IApiRequest _apiRequest;
    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// Used only to build the geometry converter for geometry reads.
    /// </summary>
    private readonly Lanlavik.IC.Projections.TransformationCache _transformationCache;
    private readonly IOptions<JsonOptions> _jsonOptions;

    /// <summary>
    /// Supplies the Field and FieldV2 base URLs, read through Value at every call rather than once
    /// at construction.
    /// </summary>
    private readonly IOptions<AppSettingsParcelActivityUrl> _appSettingsParcelActivityUrlOptions;
    public FieldOrchestrator(IApiRequest apiRequest, IHttpClientFactory httpClientFactory, Lanlavik.IC.Projections.TransformationCache transformationCache, IOptions<JsonOptions> jsonOptions,
        IOptions<AppSettingsParcelActivityUrl> appSettingsParcelActivityUrlOptions)
    {
        _apiRequest = apiRequest;
        _transformationCache = transformationCache;
        _jsonOptions = jsonOptions;
        _httpClientFactory = httpClientFactory;
        _appSettingsParcelActivityUrlOptions = appSettingsParcelActivityUrlOptions;
    }

    public Task<ApiBusinessResult<Guid>> CallDeleteFieldAsync(Guid fieldId)
    {
        // The Guid is written in its default hyphenated form as the last path segment under the
        // Field base.
        var uri = $"{_appSettingsParcelActivityUrlOptions.Value.Field}/{fieldId}";
        return _apiRequest.DeleteAsync(uri);
    }


    public Task<ApiBusinessResult<List<Guid>>> CallGetDeletedItemsAsync(string fromDateTime)
    {
        // fromDateTime is concatenated into the query exactly as the caller passed it, without
        // going through the query dictionary.
        var uri = _appSettingsParcelActivityUrlOptions.Value.Field + $"/deleted-items?fromDateTime={fromDateTime}";
        return _apiRequest.GetAsync<List<Guid>>(uri);
    }

    public Task<ApiBusinessResult<List<ActivityGetDTO>>> CallGetFieldActivitiesAsync(Guid id, string operationKindIds, int status, string fromDateTime, int page, int limit, string sort)
    {
        var uri = $"{_appSettingsParcelActivityUrlOptions.Value.Field}/{id}/activities";

        // Integer values are turned into text, and sort is trimmed: "  name " is sent as "name",
        // while "   " becomes null and AddQueryString omits it.
        var qs = new Dictionary<string, string>
        {
            ["operationKindIds"] = operationKindIds,
            ["status"] = status.ToString(),
            ["fromDateTime"] = fromDateTime,
            ["page"] = page.ToString(),
            ["limit"] = limit.ToString(),
            ["sort"] = string.IsNullOrWhiteSpace(sort) ? null : sort.Trim()
        };

        uri = QueryHelpers.AddQueryString(uri, qs);

        return _apiRequest.GetAsync<List<ActivityGetDTO>>(uri);
    }

    public Task<ApiBusinessResult<FieldGetDTO>> CallGetFieldByIdAsync(Guid id, ProjectionLevel projection)
    {
        // The projection level is sent as its underlying integer value rather than its name.
        var uri = $"{_appSettingsParcelActivityUrlOptions.Value.Field}/{id}?projection={(int)projection}";
        return _apiRequest.GetAsync<FieldGetDTO>(uri);
    }

    public Task<ApiBusinessResult<FieldCropGetDTO>> CallGetFieldCropAsync(Guid id)
    {
        var uri = $"{_appSettingsParcelActivityUrlOptions.Value.Field}/{id}/crops";

        return _apiRequest.GetAsync<FieldCropGetDTO>(uri);
    }

    public Task<ApiBusinessResult<List<FieldDecisionToolWebDto>>> CallGetFieldDecisionToolAsync(Guid id)
    {
        var uri = $"{_appSettingsParcelActivityUrlOptions.Value.Field}/{id}/ppp-decision-tools";

        return _apiRequest.GetAsync<List<FieldDecisionToolWebDto>>(uri);
    }

    public Task<ApiBusinessResult<FieldGeometryWebDto>> CallGetFieldGeometriesAsync(Guid id)
    {
        var uri = $"{_appSettingsParcelActivityUrlOptions.Value.Field}/{id}/geometries";

        // Copying the shared serializer options adds the GeoJSON converter for this request only
        // and leaves the application-wide instance unchanged.
        var jsonSerializerOptions = new JsonSerializerOptions(_jsonOptions.Value.JsonSerializerOptions);
        jsonSerializerOptions.Converters.Add(new GeometryBaseJsonConverter(_transformationCache, jsonFormat: GeometryBaseJsonFormats.GeoJson));

        // The copied options are passed with the call, so geometry values in the response are read
        // through the converter.
        return _apiRequest.GetAsync<FieldGeometryWebDto>(uri, jsonSerializerOptions);
    }

    public Task<ApiBusinessResult<List<FieldPlantedGrapeGetDTO>>> CallGetFieldPlantedGrapesAsync(Guid id, int page, int limit, string sort)
    {
        var uri = $"{_appSettingsParcelActivityUrlOptions.Value.Field}/{id}/planted-grapes";

        // Only paging and sort are sent; the field id travels in the path.
        var qs = new Dictionary<string, string>
        {
            ["page"] = page.ToString(),
            ["limit"] = limit.ToString(),
            ["sort"] = string.IsNullOrWhiteSpace(sort) ? null : sort.Trim()
        };

        uri = QueryHelpers.AddQueryString(uri, qs);

        return _apiRequest.GetAsync<List<FieldPlantedGrapeGetDTO>>(uri);
    }


    public Task<ApiBusinessResult<List<FieldGetDTO>>> CallGetFieldsBySiretAndYearAsync(int harvestYear, string farmNationalCode, string fromDateTime, int page, int limit, string sort, ProjectionLevel projection)
    {
        // If Field is not configured, the empty fallback leaves a URI that is only the query
        // string.
        var uri = _appSettingsParcelActivityUrlOptions.Value.Field ?? "";
        // harvestYear and farmNationalCode are the selection criteria; paging, sort and projection
        // shape the returned list.
        var qs = new Dictionary<string, string>
        {
            ["harvestYear"] = harvestYear.ToString(),
            ["farmNationalCode"] = farmNationalCode,
            ["fromDateTime"] = fromDateTime,
            ["page"] = page.ToString(),
            ["limit"] = limit.ToString(),
            ["sort"] = string.IsNullOrWhiteSpace(sort) ? null : sort.Trim(),
            ["projection"] = ((int)projection).ToString()
        };

        uri = QueryHelpers.AddQueryString(uri, qs);

        return _apiRequest.GetAsync<List<FieldGetDTO>>(uri);
    }

    public Task<ApiBusinessResult<List<FieldSpecificationWebDTO>>> CallGetFieldSpecificationsAsync(Guid id, int page, int limit, string sort)
    {
        var uri = $"{_appSettingsParcelActivityUrlOptions.Value.Field}/{id}/specifications";

        var qs = new Dictionary<string, string>
        {
            ["page"] = page.ToString(),
            ["limit"] = limit.ToString(),
            ["sort"] = string.IsNullOrWhiteSpace(sort) ? null : sort.Trim()
        };

        uri = QueryHelpers.AddQueryString(uri, qs);

        return _apiRequest.GetAsync<List<FieldSpecificationWebDTO>>(uri);
    }

    public async Task<Result<IPaginationOffset<GetFieldFiltersResponse>>> PostFieldsFilterAsync(
        GetFieldFiltersRequest request,
        CancellationToken cancellationToken = default)
    {
        // The client comes from the factory under the internal API name and is disposed when the
        // method returns.
        using var httpClient = _httpClientFactory
            .CreateClient(HttpRequestConstants.InternalApiHttpClientName);

        var uri = _appSettingsParcelActivityUrlOptions.Value.FieldV2 + "/filters";
        var query = new Dictionary<string, string>
        {
            ["fromDateTime"] = request.FromDateTime?.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
            ["sort"] = string.IsNullOrWhiteSpace(request.Sort) ? null : request.Sort.Trim(),
            ["page"] = request.Page.ToString(),
            ["limit"] = request.Limit.ToString()
        };
        uri = QueryHelpers.AddQueryString(uri, query);
        // Only BusinessRequest is posted as the JSON body; paging, sort and the date go in the
        // query string.
        var response = await httpClient.PostAsJsonAsync(uri, request.BusinessRequest, cancellationToken);

        var strict = await response.HandleHttpResponse<PaginationOffset<GetFieldFiltersResponse>>("GetInternalFields", cancellationToken);

        // The error list converts implicitly into a failed Result, so callers never see a partial
        // value.
        if (strict.IsError)
            return strict.Errors;

        // The concrete pagination object is returned through its interface, keeping the warnings
        // from the response handling.
        return Result.Success(strict.Value as IPaginationOffset<GetFieldFiltersResponse>, strict.Warnings);
    }

    [HttpPost("crops")]
    public async Task<Result<List<CropReadModel>>> PostFieldCropsFilterAsync(
        GetCropsFiltersRequest request,
        CancellationToken cancellationToken = default)
    {
        using var httpClient = _httpClientFactory
            .CreateClient(HttpRequestConstants.InternalApiHttpClientName);

        // Unlike the fields filter, this endpoint takes the whole request object as the body and
        // adds no query parameters.
        var uri = _appSettingsParcelActivityUrlOptions.Value.FieldV2 + "/crops";

        var response = await httpClient.PostAsJsonAsync(uri, request, cancellationToken);

        var strict = await response.HandleHttpResponse<List<CropReadModel>>("GetInternalFieldsCrops", cancellationToken);

        if (strict.IsError)
            return strict.Errors;

        // A success passes the list and its warnings straight through.
        return Result.Success(strict.Value, strict.Warnings);
    }

    public async Task<Result<IEnumerable<FieldDecisionToolWebDto>>> GetFieldDecisionToolsAsync(Guid fieldId, CancellationToken cancellationToken = default)
    {
        using var httpClient = _httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);
        var uri = $"{_appSettingsParcelActivityUrlOptions.Value.FieldV2}/{fieldId}/ppp-decision-tools";

        var response = await httpClient.GetAsync(uri, cancellationToken);

        // A 204 response returns an empty list before HandleHttpResponse runs, so a response with
        // no body is never deserialized.
        if (response.StatusCode.Equals(System.Net.HttpStatusCode.NoContent))
            return new List<FieldDecisionToolWebDto>();

        // The service wraps the tools in a Results property, so the body is read into the private
        // wrapper record.
        var strict = await response.HandleHttpResponse<GetInternalFieldDecisionToolResponse>("GetInternalFieldDecisionTools", cancellationToken);

        if (strict.IsError)
            return strict.Errors;
        // A null Results collection becomes an empty collection, so a successful call never
        // returns null.
        return Result.Success(strict.Value.Results ?? [], strict.Warnings);


    }
    /// <summary>
    /// Uses FieldV2 with a GET request, placing only sort and paging in the query, unlike the older
    /// Field-based specifications call above.
    /// </summary>
    public async Task<Result<IPaginationOffset<GetFieldSpecificationsResponse>>> CallGetFieldSpecificationsAsyncV2(
        Guid fieldId, GetFieldSpecificationsRequest request,
        CancellationToken cancellationToken = default)
    {
        using var httpClient = _httpClientFactory
            .CreateClient(HttpRequestConstants.InternalApiHttpClientName);

        var uri = $"{_appSettingsParcelActivityUrlOptions.Value.FieldV2}/{fieldId}/specifications";
        var query = new Dictionary<string, string>
        {
            ["sort"] = string.IsNullOrWhiteSpace(request.Sort) ? null : request.Sort.Trim(),
            ["page"] = request.Page.ToString(),
            ["limit"] = request.Limit.ToString()
        };
        uri = QueryHelpers.AddQueryString(uri, query);
        // No JSON body is sent; the field id goes in the path and paging in the query.
        var response = await httpClient.GetAsync(uri, cancellationToken);

        var strict = await response.HandleHttpResponse<PaginationOffset<GetFieldSpecificationsResponse>>("GetInternalFieldSpecifications", cancellationToken);

        if (strict.IsError)
            return strict.Errors;

        // As with the filters call, the concrete pagination type is returned through its interface
        // together with the warnings.
        return Result.Success(strict.Value as IPaginationOffset<GetFieldSpecificationsResponse>, strict.Warnings);
    }

    /// <summary>
    /// Shape of the V2 decision-tools response body, used only by GetFieldDecisionToolsAsync to
    /// unwrap the list.
    /// </summary>
    private sealed record GetInternalFieldDecisionToolResponse(IEnumerable<FieldDecisionToolWebDto> Results);
}
