/*
 * Checks through the HTTP API that a contract updated under its own name is stored on both the v3
 * and v2 routes, while taking the name of a sibling contract is refused with code 0002. The v3
 * route returns the contract bare and the v2 route wraps it in a result property, so the two reads
 * differ.
 */
using System.Net;
using System.Net.Http.Json;

namespace Lanlavik.PV.Consent.Tests;

/// <summary>The name check of a contract update: the contract itself is no duplicate.</summary>
[Collection(nameof(ConsentApiCollection))]
public class ContractUpdateNameTests(ConsentApiFixture api)
{
    /// <summary>
    /// Builds the body of every update: version 2 and one Parcel detail with READ. Only the name
    /// and the description change between requests.
    /// </summary>
    private static object Update(string name, string description) => new
    {
        name, description, version = 2,
        details = new[] { new { name = "N", description = "D", conceptId = "Parcel", conceptActionCodes = new[] { "READ" } } },
    };

    [Fact]
    public async Task An_update_keeping_the_contract_name_is_stored_and_another_contract_name_is_refused()
    {
        var caller = await api.NewCallerAsync();
        var partnerId = await caller.CreatePartnerAsync("P");
        var contractId = await caller.CreateContractAsync(partnerId, "C");
        // This second contract of the same partner owns the name that the last update tries to
        // take.
        await caller.CreateContractAsync(partnerId, "Other");

        var keepsV3 = await caller.Client.PutAsJsonAsync($"{Api.Root}/v3/partner-contracts/{contractId}", Update("C", "New description"));
        // This runs after the v3 update has stored the name C, so the older route also has to
        // accept the contract's own current name.
        var keepsV2 = await caller.Client.PutAsJsonAsync($"{Api.Root}/v2/partnerContracts/{contractId}", Update("C", "Newer description"));
        var takesOther = await caller.Client.PutAsJsonAsync($"{Api.Root}/v3/partner-contracts/{contractId}", Update("Other", "D"));

        Assert.Equal(HttpStatusCode.OK, keepsV3.StatusCode);
        Assert.Equal("New description", (await keepsV3.ReadJsonAsync())["description"]!.GetValue<string>());
        Assert.Equal(HttpStatusCode.OK, keepsV2.StatusCode);
        Assert.Equal("Newer description", (await keepsV2.ReadJsonAsync())["result"]!["description"]!.GetValue<string>());
        Assert.Equal(HttpStatusCode.UnprocessableEntity, takesOther.StatusCode);
        // This is the same code that a duplicate name gets on create in RulesTests.
        Assert.Equal("0002", (await takesOther.ReadJsonAsync()).Codes());
    }
}
