/*
 * Extension methods on a Caller that send the partner, contract and consent data the tests build
 * on, and read answers back as JSON nodes. Each creation asserts its success status before
 * parsing, so a failed setup stops the test at the request that failed. ContractWithConsentsAsync
 * chains partner, contract and consents in that order, because each request needs the id returned
 * by the one before.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Lanlavik.PV.Consent.Tests;

/// <summary>The requests the tests build their data with, each checked for success.</summary>
public static class Api
{
    /// <summary>
    /// This is the base path; each request adds its own version segment, v1, v2 or v3.
    /// </summary>
    public const string Root = "api/consent";

    /// <summary>
    /// Parses the whole body into a node. The null-forgiving operator assumes the body is not the
    /// JSON literal null.
    /// </summary>
    public static async Task<JsonNode> ReadJsonAsync(this HttpResponseMessage response)
        => JsonNode.Parse(await response.Content.ReadAsStringAsync())!;

    public static async Task<Guid> CreatePartnerAsync(this Caller caller, string name, params int[] ownedDomains)
    {
        // The partner owns the domains passed in; when none are passed, the ownership list is
        // empty.
        var response = await caller.Client.PostAsJsonAsync($"{Root}/v1/partners",
            new { name, secretEmailAddresses = new[] { "contact@example.org" }, domainOwnerships = ownedDomains });
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        // The partner answer wraps its data in a result array, and the id is read from the first
        // element.
        return (await response.ReadJsonAsync())["result"]![0]!["id"]!.GetValue<Guid>();
    }

    public static async Task<Guid> CreateContractAsync(this Caller caller, Guid partnerId, string name,
        DateTime? expiryDate = null, string conceptId = "Parcel", params string[] actionCodes)
    {
        // With no action codes, the single detail allows READ only. The concept defaults to
        // Parcel, and a null expiry is sent as null.
        var response = await caller.Client.PostAsJsonAsync($"{Root}/v3/partners/{partnerId}/partner-contracts", new
        {
            name,
            description = "Contract " + name,
            version = 1,
            expiryDate,
            details = new[] { new { name = "Detail", description = "Detail of " + name, conceptId, conceptActionCodes = actionCodes.Length == 0 ? ["READ"] : actionCodes } },
        });
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        // Unlike a partner, the contract id sits at the top level of the answer.
        return (await response.ReadJsonAsync())["id"]!.GetValue<Guid>();
    }

    public static async Task AddConsentsAsync(this Caller caller, Guid contractId, string conceptId, params string[] instanceIds)
    {
        // One request posts a consent for each instance id, all with the same contract and
        // concept.
        var response = await caller.Client.PostAsJsonAsync($"{Root}/v2/consents",
            instanceIds.Select(id => new { contractId, conceptId, conceptInstanceId = id }));
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
    }

    /// <summary>The consented instance ids of a contract for a concept, in order.</summary>
    public static async Task<string[]> ConsentedAsync(this Caller caller, Guid contractId, string conceptId = "Parcel")
    {
        var response = await caller.Client.GetAsync($"{Root}/v3/consents?contractId={contractId}&consentConceptId={conceptId}");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // Returns the instance ids in the order the server lists them.
        return (await response.ReadJsonAsync())["results"]!.AsArray().Select(c => c!["conceptInstanceId"]!.GetValue<string>()).ToArray();
    }

    /// <summary>A contract with consents to instances a and b of the concept Parcel.</summary>
    public static async Task<Guid> ContractWithConsentsAsync(this Caller caller)
    {
        // Partner and contract names include the domain id, so each caller gets distinct names.
        var contractId = await caller.CreateContractAsync(await caller.CreatePartnerAsync("P" + caller.DomainId), "C" + caller.DomainId);
        await caller.AddConsentsAsync(contractId, "Parcel", "a", "b");
        return contractId;
    }

    /// <summary>
    /// Joins the code of each entry in the problem's errors array with commas, so a whole list can
    /// be compared in one assert.
    /// </summary>
    public static string Codes(this JsonNode problem)
        => string.Join(",", problem["errors"]!.AsArray().Select(e => e!["code"]!.GetValue<string>()));
}
