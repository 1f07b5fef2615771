/*
 * Wraps the partner-related HTTP endpoints for the consent API behind IPartnerAdapter, building
 * each request URL from the bound URL settings and sending it through the named internal-API
 * HttpClient. Read calls go to the resource URLs (PartnersV2), while secret and user calls go to
 * the ACL URLs (Partners, PartnersV3). Methods report failure in different ways: GetPartnersAsync
 * throws AdapterCallException, GetPartnerAsync returns nulls for NotFound and otherwise throws on
 * a bad status, and the remaining methods return a failed Result. No state is shared between calls
 * apart from the injected settings and one serializer options object.
 */
using Lanlavik.PV.GeofoliaConsent.Business.IAdapter;
using Lanlavik.PV.GeofoliaConsent.Business.Partners;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Infrastructure.Adapters;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Options;
using PV.GeofoliaConsent.Api.DataAccess;
using System.Net;
using System.Text.Json;

namespace Lanlavik.PV.GeofoliaConsent.Api.DataAccess;

internal sealed class PartnerAdapter : IPartnerAdapter
{
    /// <summary>
    /// These three dependencies are assigned only in the constructor; each call creates and
    /// disposes its own HttpClient from the factory.
    /// </summary>
    private IHttpClientFactory _httpClientFactory;
    private IOptions<AppSettingsResourceUrl> _appSettingsResourceUrl;
    private IOptions<AppSettingsACLUrl> _appSettingsACLUrl;

    /// <summary>
    /// Case-insensitive matching lets camelCase JSON fill PascalCase properties; only
    /// PostPartnerUserAsync deserializes with these options.
    /// </summary>
    private readonly JsonSerializerOptions _jsonSerializerOptions;

    public PartnerAdapter(
        IHttpClientFactory httpClientFactory,
        IOptions<AppSettingsResourceUrl> appSettingsResourceUrl,
        IOptions<AppSettingsACLUrl> appSettingsACLUrl
    )
    {
        _httpClientFactory = httpClientFactory;
        _appSettingsResourceUrl = appSettingsResourceUrl;
        _appSettingsACLUrl = appSettingsACLUrl;

        _jsonSerializerOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        };
    }

    public async Task<List<Partner>> GetPartnersAsync(CancellationToken cancellationToken)
    {
        // Only HttpRequestException is wrapped here, which includes the one
        // EnsureSuccessStatusCode throws for a non-2xx status; the AdapterCallException raised
        // inside the try and any cancellation exception pass through unchanged.
        try
        {
            using HttpClient httpClient = _httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);
            var url = $"{_appSettingsResourceUrl.Value.PartnersV2 ?? ""}";
            var response = await httpClient.GetAsync(url, cancellationToken);
            response.EnsureSuccessStatusCode();

            var result = await response.HandleHttpResponse<List<Partner>>("GetPartner", cancellationToken);
            if (result.IsError)
            {
                // Only the first error's type is passed on, as text, even when the response
                // carried several errors.
                throw new AdapterCallException("Erreur lors de l'appel à l'API des partenaires.", result.Errors[0].ErrorType.ToString());
            }

            // A successful response with no value comes back as an empty list, so callers never
            // receive null.
            return result.Value ?? new List<Partner>();

        }
        catch (HttpRequestException ex)
        {
            throw new AdapterCallException("Erreur lors de l'appel à l'API des partenaires", ex);
        }

    }
    public async Task<(PartnerAllDatasWebDto, List<Warning>)> GetPartnerAsync(Guid id, CancellationToken cancellationToken)
    {
        using HttpClient httpClient = _httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);
        
        var url = $"{_appSettingsResourceUrl.Value.PartnersV2}/{id}";
        var response = await httpClient.GetAsync(url, cancellationToken);

        var result = await response.HandleHttpResponse<PartnerAllDatasWebDto>("GetPartner", cancellationToken);

        // A NotFound error ends the call with (null, null), so callers must check the tuple. Any
        // other non-2xx status makes EnsureSuccessStatusCode throw, while a failure that arrived
        // with a 2xx status falls through and returns result.Value and its warnings.
        if (!result.IsSuccess)
        {
            if (result.Errors.Any(error => error.ErrorType == ErrorType.NotFound))
                return (null, null);

            response.EnsureSuccessStatusCode(); 
        }

        return (result.Value, result.Warnings);
    }

    public async Task<Result<PartnerSecretDto>> GetPartnerSecretAsync(Guid partnerId, CancellationToken cancellationToken)
    {
        using HttpClient httpClient = _httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);

        var url = $"{_appSettingsACLUrl.Value.Partners}/{partnerId}/client-settings";

        // The inner await sends the GET and the outer await reads the response, so a non-2xx
        // status becomes a failed result here instead of an exception.
        var secret = await (await httpClient
            .GetAsync(url, cancellationToken))
            .HandleHttpResponse<PartnerSecretDto>("GetSecretPartner", cancellationToken);

        if (!secret.IsSuccess)
        {
            return secret.Errors;
        }
        
        return Result.Success(secret.Value, secret.Warnings);
    }

    public async Task<Result> PostPartnerSecretAsync(Guid partnerId, CancellationToken cancellationToken)
    {
        using HttpClient httpClient = _httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);

        // Same endpoint as GetPartnerSecretAsync, called with POST and an empty body.
        var url = $"{_appSettingsACLUrl.Value.Partners}/{partnerId}/client-settings";

        var postResult = await httpClient
            .PostAsync(url, null, cancellationToken);

        // A 204 response has no body to parse, so success is returned at once; any other status,
        // including 200, is read as a PartnerSecretDto result.
        if (postResult.IsSuccessStatusCode && postResult.StatusCode == HttpStatusCode.NoContent)
        {
            return Result.Success();
        }

        var secret = await postResult
            .HandleHttpResponse<PartnerSecretDto>("PostSecretPartner", cancellationToken);

        if (!secret.IsSuccess)
        {
            return secret.Errors;
        }

        return Result.Success(secret.Value, secret.Warnings);
    }

    public async Task<Result<PartnerUser>> PostPartnerUserAsync(Guid partnerId, Guid? userId, DataConsumptionModes dataConsumptionMode, CancellationToken cancellationToken)
    {
        using HttpClient httpClient = _httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);

        HttpResponseMessage response;

        var url = $"{_appSettingsACLUrl.Value.PartnersV3}/{partnerId}/user";

        var parameters = new Dictionary<string, string>
        {
            ["DataConsumptionModeCode"] = dataConsumptionMode.ToCustomString()
        };

        // userId is added to the query only when GuidHelper.IsNullOrEmpty reports false; otherwise
        // only the mode code is sent.
        if (!GuidHelper.IsNullOrEmpty(userId))
        {
            parameters.Add("userId", userId.ToString());
        }

        // AddQueryString URL-encodes each value and appends it with ? or &, giving for example
        // {PartnersV3}/{partnerId}/user?DataConsumptionModeCode=<code>&userId=<guid>.
        url = QueryHelpers.AddQueryString(url, parameters);

        response = await httpClient
            .PostAsync(url, null, cancellationToken);

        // The body is read once before the status check, so both the error branch and the success
        // branch parse the same string.
        var content = await response.Content.ReadAsStringAsync(cancellationToken);
        if (!response.IsSuccessStatusCode)
        {
            Shared.ResultAPIV3 apiResult = null;
            // A body that is not valid JSON is ignored, leaving apiResult null so the error code
            // and message fall back to "Unknown".
            try
            {
                apiResult = JsonSerializer.Deserialize<Shared.ResultAPIV3>(content, _jsonSerializerOptions);
            }
            catch (JsonException)
            {
            }
            var firstError = apiResult?.Errors?.FirstOrDefault();
            // Every non-2xx status, whatever its value, is reported as Error.NotFound carrying the
            // first API error's code and message.
            return Result.Failure<PartnerUser>(Error.NotFound(firstError?.Code ?? "Unknown", firstError?.Message ?? "Unknown error"));
        }

        // Deserialize returns null when the body is the JSON literal null, which the next check
        // turns into a DeserializationError failure; invalid JSON on a 2xx response throws
        // JsonException, which is not caught here.
        var result = JsonSerializer.Deserialize<PartnerUser>(content, _jsonSerializerOptions);

        if (result is null)
        {
            return Result.Failure<PartnerUser>(Error.Failure("DeserializationError", "Failed to deserialize PartnerUser from response."));
        }

        return Result.Success(result);
    }

    public async Task<Result> PostSendInformation(Guid partnerId, DataConsumptionModes dataConsumptionModeCode, CancellationToken cancellationToken)
    {
        using HttpClient httpClient = _httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);

        var url = $"{_appSettingsACLUrl.Value.PartnersV3}/{partnerId}/send-information";

        var parameters = new Dictionary<string, string>
        {
            ["DataConsumptionModeCode"] = dataConsumptionModeCode.ToCustomString()
        };

        url = QueryHelpers.AddQueryString(url, parameters);

        var response = await httpClient
            .PostAsync(url, null, cancellationToken);

        // The response body is never read; any non-2xx status maps to the same generic failure.
        if (!response.IsSuccessStatusCode)
        {
            return Result.Failure(Error.Failure("Error.Failure", "A failure has occured."));
        }

        return Result.Success();
    }
}
