/*
 * Integration tests of the consent API's partner contract endpoints, sent over HTTP to the program
 * running on PostgreSQL through ConsentApiFixture. Each test gets its own caller and creates the
 * partners and contracts it needs through the caller's helpers. It then sends a request and reads
 * the status code and the JSON body. Create, update, delete, list and the two validity checks are
 * each tested once.
 */
using System.Net;
using System.Net.Http.Json;

namespace Lanlavik.PV.Consent.Tests;

/// <summary>One test a contract job, through the program on PostgreSQL.</summary>
[Collection(nameof(ConsentApiCollection))]
public class ContractJobsTests(ConsentApiFixture api)
{
    [Fact]
    public async Task Creates_a_contract()
    {
        // A new caller per test, so the test does not depend on data left by another.
        var caller = await api.NewCallerAsync();
        var partnerId = await caller.CreatePartnerAsync("P");

        // The anonymous object is sent as JSON with the property names as written here, camelCase.
        // Each detail names a concept and its action codes.
        var response = await caller.Client.PostAsJsonAsync($"{Api.Root}/v3/partners/{partnerId}/partner-contracts", new
        {
            name = "C", description = "D", version = 1,
            details = new[] { new { name = "N", description = "D", conceptId = "Parcel", conceptActionCodes = new[] { "READ", "WRITE" } } },
        });

        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        var contract = await response.ReadJsonAsync();
        Assert.Equal("C", contract["name"]!.GetValue<string>());
        // The request sends no creationDate, so a value here was set when the contract was
        // created.
        Assert.NotNull(contract["creationDate"]);
        // Both action codes sent, READ and WRITE, come back on the first detail.
        Assert.Equal(2, contract["details"]![0]!["conceptActionCodes"]!.AsArray().Count);
    }

    [Fact]
    public async Task Creates_a_contract_without_a_version()
    {
        var caller = await api.NewCallerAsync();
        var partnerId = await caller.CreatePartnerAsync("P");

        // The body has no version property.
        var response = await caller.Client.PostAsJsonAsync($"{Api.Root}/v3/partners/{partnerId}/partner-contracts", new
        {
            name = "C", description = "D",
            details = new[] { new { name = "N", description = "D", conceptId = "Parcel", conceptActionCodes = new[] { "READ" } } },
        });

        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        // A missing version is stored and returned as 0.
        Assert.Equal(0, (await response.ReadJsonAsync())["version"]!.GetValue<int>());
    }

    [Fact]
    public async Task Updates_a_contract()
    {
        var caller = await api.NewCallerAsync();
        var contractId = await caller.CreateContractAsync(await caller.CreatePartnerAsync("P"), "C");

        // The contract made by CreateContractAsync already has a detail. The PUT sends a single
        // Farm detail, with version 2.
        var response = await caller.Client.PutAsJsonAsync($"{Api.Root}/v3/partner-contracts/{contractId}", new
        {
            name = "Renamed", description = "D", version = 2,
            details = new[] { new { name = "N", description = "D", conceptId = "Farm", conceptActionCodes = new[] { "WRITE" } } },
        });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var contract = await response.ReadJsonAsync();
        Assert.Equal("Renamed", contract["name"]!.GetValue<string>());
        // Assert.Single shows that the PUT replaces the details instead of adding to them.
        Assert.Equal("Farm", Assert.Single(contract["details"]!.AsArray())!["conceptId"]!.GetValue<string>());
    }

    [Fact]
    public async Task Deletes_a_contract_with_its_consents()
    {
        var caller = await api.NewCallerAsync();
        // ContractWithConsentsAsync returns a contract that already has consents attached, so the
        // delete has to remove them as well.
        var contractId = await caller.ContractWithConsentsAsync();

        var response = await caller.Client.DeleteAsync($"{Api.Root}/v3/partner-contracts/{contractId}");

        Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
        // For an existing contract, the validity check with an unknown partner answers with
        // isValid false (see the validity test). A 404 here shows the contract itself is gone.
        Assert.Equal(HttpStatusCode.NotFound, (await caller.Client.GetAsync($"{Api.Root}/v3/partner-contracts/{contractId}/validity?partnerId={Guid.NewGuid()}")).StatusCode);
        // No consents remain for the deleted contract.
        Assert.Empty(await caller.ConsentedAsync(contractId));
    }

    [Fact]
    public async Task Lists_a_partner_contracts()
    {
        var caller = await api.NewCallerAsync();
        var partnerId = await caller.CreatePartnerAsync("P");
        await caller.CreateContractAsync(partnerId, "First");
        await caller.CreateContractAsync(partnerId, "Second");

        var contracts = (await (await caller.Client.GetAsync($"{Api.Root}/v3/partners/{partnerId}/partner-contracts")).ReadJsonAsync()).AsArray();

        // The contracts come back in the order they were created.
        Assert.Equal(["First", "Second"], contracts.Select(c => c!["name"]!.GetValue<string>()));
        // The test expects CreateContractAsync to give a contract a first detail whose first
        // action code is READ.
        Assert.Equal("READ", contracts[0]!["details"]![0]!["conceptActionCodes"]![0]!.GetValue<string>());
    }

    [Fact]
    public async Task Checks_a_contract_validity_for_a_partner()
    {
        var caller = await api.NewCallerAsync();
        var partnerId = await caller.CreatePartnerAsync("P");
        var contractId = await caller.CreateContractAsync(partnerId, "C");

        var own = await (await caller.Client.GetAsync($"{Api.Root}/v3/partner-contracts/{contractId}/validity?partnerId={partnerId}")).ReadJsonAsync();
        var other = await (await caller.Client.GetAsync($"{Api.Root}/v3/partner-contracts/{contractId}/validity?partnerId={Guid.NewGuid()}")).ReadJsonAsync();

        Assert.True(own["isValid"]!.GetValue<bool>());
        Assert.False(other["isValid"]!.GetValue<bool>());
        // The reason code for the other partner is PartnerContract_Not_Found, even though the
        // contract exists. It is not found for that partner.
        Assert.Equal("PartnerContract_Not_Found", other["invalidityReasons"]![0]!["code"]!.GetValue<string>());
    }

    [Fact]
    public async Task Checks_a_contract_allows_an_action_on_a_concept()
    {
        var caller = await api.NewCallerAsync();
        var contractId = await caller.CreateContractAsync(await caller.CreatePartnerAsync("P"), "C", conceptId: "Parcel", actionCodes: "READ");
        // The URL ends with "actionCode=", and each check appends the code to it.
        var url = $"{Api.Root}/v3/partner-contracts/{contractId}/concept-action-validity?conceptId=Parcel&actionCode=";

        // The body is a plain JSON boolean, so GetFromJsonAsync<bool> reads the answer directly.
        Assert.True(await caller.Client.GetFromJsonAsync<bool>(url + "READ"));
        Assert.False(await caller.Client.GetFromJsonAsync<bool>(url + "WRITE"));
    }
}
