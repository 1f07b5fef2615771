using System.Text.Json.Nodes;
using Lanlavik.PV.Shared.Enums;
using Microsoft.Extensions.Configuration;

/// <summary>
/// Puts a partner, its contract and the contract's consents in place through the Consent API's own routes, as its
/// administrator would (a user holding right 13 at the Right API stand-in, signed in on the domain).
/// </summary>
public static class ConsentApi
{
    /// <summary>
    /// A partner with a contract allowing READ on the given concepts, with a consent on the domain. An expired contract
    /// when expiryDate is in the past; the partner owns the domains of ownedDomains.
    /// </summary>
    public static async Task<(Guid PartnerId, Guid ContractId)> CreatePartnerWithContractAsync(
        HttpClient http, IConfiguration configuration, int domainId, Concept[] concepts,
        DateTime? expiryDate = null, int[]? ownedDomains = null)
    {
        string consentApi = configuration["Example:ConsentApi"]!;
        string token = await AdministratorTokenAsync(http, configuration, domainId);

        var partners = await ExampleData.Send(http, HttpMethod.Post, $"{consentApi}/api/consent/v1/partners", new JsonObject
        {
            ["name"] = $"Partner {Guid.NewGuid():N}"[..30],
            ["domainOwnerships"] = new JsonArray([.. (ownedDomains ?? []).Select(d => JsonValue.Create(d))]),
            ["secretEmailAddresses"] = new JsonArray("partner@example.invalid"),
        }, token);
        Guid partnerId = Guid.Parse(partners!["result"]![0]!["id"]!.ToString());

        var contract = await ExampleData.Send(http, HttpMethod.Post, $"{consentApi}/api/consent/v3/partners/{partnerId}/partner-contracts", new JsonObject
        {
            ["name"] = "Example contract",
            ["description"] = "Reads of the farm's data",
            ["expiryDate"] = expiryDate,
            ["details"] = new JsonArray([.. concepts.Select(c => (JsonNode)new JsonObject
            {
                ["name"] = c.ToString(),
                ["description"] = $"Read {c}",
                ["conceptId"] = ((int)c).ToString(),
                ["conceptActionCodes"] = new JsonArray("READ"),
            })]),
        }, token);
        Guid contractId = Guid.Parse((contract!["value"] ?? contract)["id"]!.ToString());

        // The domain's consent to the contract (consent concept Domain, 262).
        await ExampleData.Send(http, HttpMethod.Post, $"{consentApi}/api/consent/v2/partnercontracts/{contractId}/consents", new JsonArray(
            new JsonObject { ["conceptId"] = "262", ["conceptInstanceId"] = domainId.ToString() }), token);

        return (partnerId, contractId);
    }

    private static async Task<string> AdministratorTokenAsync(HttpClient http, IConfiguration configuration, int domainId)
    {
        Guid administrator = Guid.NewGuid();
        await ExampleData.Send(http, HttpMethod.Put, $"{configuration["Urls:Right:User"]}/{administrator}/rights",
            new JsonArray(new JsonObject { ["rightId"] = "13" }));
        var token = await ExampleData.Send(http, HttpMethod.Post, configuration["Example:TokenIssuer"]!,
            new JsonObject { ["Id"] = administrator.ToString(), ["DomainId"] = domainId.ToString() });
        return token!["access_token"]!.ToString();
    }
}
