/*
 * Sends three fire-and-forget style calls to the ACL partner endpoints through the named
 * internal-API HttpClient. Each call returns only whether the status code was 2xx, never reads the
 * response body and does not throw on an error status. Every URL is built from AppSettingsACLUrl,
 * even though the constructor parameter is named after the resource-URL settings.
 */
using Lanlavik.PV.GeofoliaConsent.Business.IAdapter;
using IACLAdapter = Lanlavik.PV.GeofoliaConsent.Business.IAdapter.IACLAdapter;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Infrastructure.Adapters;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Options;
using System.Text;
using System.Text.Json;

namespace PV.GeofoliaConsent.Api.DataAccess;

internal class ACLAdapter(
        IHttpClientFactory httpClientFactory,
        IOptions<AppSettingsACLUrl> appSettingsResourceUrl
        ) : IACLAdapter
{
    private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;
    private readonly IOptions<AppSettingsACLUrl> _appSettingsResourceUrl = appSettingsResourceUrl;

    public async Task<bool> GeneratePartnerSecret(Guid partnerId, CancellationToken cancellationToken)
    {
        using HttpClient httpClient = _httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);

        // A null setting becomes an empty base, so the request goes to
        // /{partnerId}/client-settings.
        var url = $"{_appSettingsResourceUrl.Value.Partners ?? ""}";
        var result = await httpClient.PostAsync($"{url}/{partnerId}/client-settings", null, cancellationToken);

        return result.IsSuccessStatusCode;
    }

    public async Task<bool> RegenerateUser(Guid partnerId, CancellationToken cancellationToken)
    {
        using HttpClient httpClient = _httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);

        var url = $"{_appSettingsResourceUrl.Value.PartnerUsers ?? ""}";

        // The anonymous object serializes to {"dataconsumptionmodecode":"<new guid>"}, because
        // System.Text.Json keeps the declared property name when no naming policy is set; a fresh
        // Guid is generated on every call.
        var bodyObject = new
        {
            dataconsumptionmodecode = Guid.NewGuid()
        };

        var josonString = JsonSerializer.Serialize(bodyObject);
        // The using declaration disposes the content when the method returns, after the PUT has
        // completed.
        using var content = new StringContent(josonString, Encoding.UTF8, "application/json");

        var result = await httpClient.PutAsync($"{url}/{partnerId}", content, cancellationToken);

        return result.IsSuccessStatusCode;
    }

    public async Task<bool> SendPartnerInformation(Guid partnerId, DataConsumptionModes dataConsumptionModes, CancellationToken cancellationToken)
    {
        using HttpClient httpClient = _httpClientFactory.CreateClient(HttpRequestConstants.InternalApiHttpClientName);

        var url = $"{_appSettingsResourceUrl.Value.PartnersV3 ?? ""}";
        // The query key is lower-case here, giving
        // {PartnersV3}/{partnerId}/send-information?dataconsumptionmodecode=<code>.
        var urlWithQuery = QueryHelpers.AddQueryString($"{url}/{partnerId}/send-information",
            "dataconsumptionmodecode", dataConsumptionModes.ToCustomString());

        var result = await httpClient.PostAsync(urlWithQuery, null, cancellationToken);

        return result.IsSuccessStatusCode;
    }
}
