using System.Text.Json.Nodes;
using Lanlavik.PV.Consent;
using Lanlavik.PV.Consent.Infrastructure;
using Lanlavik.PV.Shared.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Puts a partner, its contract and the domain's consent in place through the Consent API's own routes, as the
/// domain's administrator would (a user holding right 13 at the Right API stand-in, signed in on the domain).
/// </summary>
public static class ConsentApi
{
    /// <summary>A partner with a contract allowing READ on the given concepts, consented by the domain.</summary>
    public static async Task<(Guid PartnerId, Guid ContractId)> CreatePartnerWithContractAsync(
        HttpClient http, IConfiguration configuration, int domainId, Concept[] concepts)
    {
        string consentApi = configuration["Example:ConsentApi"]!;
        await AddReadActionAsync(configuration, domainId);
        string token = await AdministratorTokenAsync(http, configuration, domainId);

        var partners = await ExampleData.Send(http, HttpMethod.Post, $"{consentApi}/api/consent/v1/partners", new JsonObject
        {
            ["name"] = $"Partner {Guid.NewGuid():N}"[..30],
            ["secretEmailAddresses"] = new JsonArray("partner@example.org"),
            ["domainOwnerships"] = new JsonArray(),
        }, token);
        Guid partnerId = Guid.Parse(partners!["result"]![0]!["id"]!.ToString());

        var contract = await ExampleData.Send(http, HttpMethod.Post, $"{consentApi}/api/consent/v3/partners/{partnerId}/partner-contracts", new JsonObject
        {
            ["name"] = "Example contract",
            ["description"] = "Reads of the farm's data",
            ["version"] = 1,
            ["details"] = new JsonArray([.. concepts.Select(c => (JsonNode)new JsonObject
            {
                ["name"] = c.ToString(),
                ["description"] = $"Read {c}",
                ["conceptId"] = ((int)c).ToString(),
                ["conceptActionCodes"] = new JsonArray("READ"),
            })]),
        }, token);
        Guid contractId = Guid.Parse(contract!["id"]!.ToString());

        // The domain's consent to the contract (consent concept Domain, 262).
        await ExampleData.Send(http, HttpMethod.Post, $"{consentApi}/api/consent/v2/consents", new JsonArray(
            new JsonObject { ["contractId"] = contractId, ["conceptId"] = "262", ["conceptInstanceId"] = domainId.ToString() }), token);

        return (partnerId, contractId);
    }

    /// <summary>READ in the domain's referential of actions, which no route of the Consent API adds: written in the
    /// Consent API's database through its own data access.</summary>
    private static async Task AddReadActionAsync(IConfiguration configuration, int domainId)
    {
        await using var provider = new ServiceCollection().AddLogging().AddConsentDataAccess(configuration).BuildServiceProvider();
        using var scope = provider.CreateScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<ConsentDbContext>();
        await dbContext.Database.EnsureCreatedAsync();
        if (!await dbContext.Actions.IgnoreQueryFilters().AnyAsync(a => a.Code == "READ" && a.DomainId == domainId))
        {
            dbContext.Actions.Add(new ActionEntity { Code = "READ", DomainId = domainId, Name = "READ" });
            await dbContext.SaveChangesAsync();
        }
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
