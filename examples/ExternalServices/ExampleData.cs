using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Configuration;

/// <summary>The partner of the example: its technical user, the user's bearer token and its contract.</summary>
public sealed record ExamplePartner(Guid PartnerId, Guid UserId, string Token, Guid ContractId);

/// <summary>Puts in place, through the services' own routes, what the example's queries read.</summary>
public static class ExampleData
{
    public static async Task<ExamplePartner> PutInPlaceAsync(HttpClient http, IConfiguration configuration, int domainId)
    {
        // A third-party partner and its contract at the Consent API: consents on the domain for crops, farms and units.
        (Guid partnerId, Guid contractId) = await ConsentApi.CreatePartnerWithContractAsync(http, configuration, domainId,
            [Lanlavik.PV.Shared.Enums.Concept.Crops, Lanlavik.PV.Shared.Enums.Concept.FARMS, Lanlavik.PV.Shared.Enums.Concept.Unit]);

        // The partner's technical user at the ACL, and that user's token.
        var link = await Send(http, HttpMethod.Post,
            $"{configuration["Urls:ACL:PartnersV3"]}/{partnerId}/user?DataConsumptionModeCode=THIRD-PARTY", null);
        Guid userId = Guid.Parse(link!["userId"]!.ToString());
        var token = await Send(http, HttpMethod.Post, configuration["Example:TokenIssuer"]!,
            new JsonObject { ["Id"] = userId.ToString(), ["DomainId"] = domainId.ToString() });

        // Referential and farm items at the Resource API.
        await Put(http, configuration["Urls:Resource:Crop"]!,
            new JsonObject { ["id"] = Item(1), ["name"] = "Blé tendre d'hiver", ["aspectId"] = Guid.NewGuid(), ["botanicalSpeciesId"] = 1 },
            new JsonObject { ["id"] = Item(2), ["name"] = "Colza", ["aspectId"] = Guid.NewGuid(), ["botanicalSpeciesId"] = 2 });
        await Put(http, configuration["Urls:Resource:Farm"]!,
            new JsonObject { ["id"] = Item(3), ["code"] = "EARL-01", ["socialReason"] = "EARL des Tilleuls", ["nationalCode"] = "12345678900011" });
        await Put(http, configuration["Urls:Resource:Unit"]!,
            new JsonObject { ["id"] = Item(4), ["name"] = "Quintal par hectare", ["symbol"] = "q/ha", ["unitFamily"] = "Yield", ["referenceUnitRatio"] = 100, ["domainId"] = domainId },
            new JsonObject { ["id"] = Item(5), ["name"] = "Kilogramme par hectare", ["symbol"] = "kg/ha", ["unitFamily"] = "Yield", ["referenceUnitRatio"] = 1, ["domainId"] = domainId });

        return new ExamplePartner(partnerId, userId, token!["access_token"]!.ToString(), contractId);
    }

    // Fixed ids: a second run replaces the items instead of adding to them.
    private static Guid Item(int n) => new($"00000000-0000-0000-0000-{n:D12}");

    private static async Task Put(HttpClient http, string url, params JsonObject[] items) =>
        await Send(http, HttpMethod.Put, url, new JsonArray(items));

    internal static async Task<JsonNode?> Send(HttpClient http, HttpMethod method, string url, JsonNode? body, string? token = null)
    {
        using var request = new HttpRequestMessage(method, url);
        if (body is not null)
            request.Content = JsonContent.Create(body);
        if (token is not null)
            request.Headers.Authorization = new("Bearer", token);
        using var response = await http.SendAsync(request);
        string text = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException($"{method} {url}: {(int)response.StatusCode} {text}");
        return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
    }
}
