/*
 * Each test creates a new caller, works in that caller's own domain and builds a contract through
 * the Api helpers. It then calls one consent endpoint and checks the stored consents through the
 * listing endpoint. Most tests start from ContractWithConsentsAsync, whose contract holds Parcel
 * consents a and b, so each expected list is that pair after the change.
 */
using System.Net;
using System.Net.Http.Json;

namespace Lanlavik.PV.Consent.Tests;

/// <summary>One test a consent job, through the program on PostgreSQL.</summary>
[Collection(nameof(ConsentApiCollection))]
public class ConsentJobsTests(ConsentApiFixture api)
{
    [Fact]
    public async Task Reads_a_page_of_a_contract_consents_for_one_concept()
    {
        var caller = await api.NewCallerAsync();
        var contractId = await caller.ContractWithConsentsAsync();
        // These add a third Parcel consent and one Farm consent, so the Parcel listing has three
        // entries and must leave Farm out.
        await caller.AddConsentsAsync(contractId, "Parcel", "c");
        await caller.AddConsentsAsync(contractId, "Farm", "f");

        // With two per page, page 1 holds a and b, and page 2 holds only c. The total still counts
        // all three Parcel consents.
        var page = await (await caller.Client.GetAsync(
            $"{Api.Root}/v3/consents?contractId={contractId}&consentConceptId=Parcel&page=2&limit=2")).ReadJsonAsync();

        Assert.Equal(3, page["total"]!.GetValue<int>());
        Assert.Equal("c", Assert.Single(page["results"]!.AsArray())!["conceptInstanceId"]!.GetValue<string>());
    }

    [Fact]
    public async Task Tells_which_instances_are_consented()
    {
        var caller = await api.NewCallerAsync();
        var contractId = await caller.ContractWithConsentsAsync();

        // Asks about a, which has a consent, and z, which has none.
        var response = await caller.Client.PostAsJsonAsync($"{Api.Root}/v3/get-consented",
            new { contractIds = new[] { contractId }, conceptId = "Parcel", conceptInstanceIds = new[] { "a", "z" } });

        // Only a status for a comes back, so the instance without a consent is left out rather
        // than reported as false.
        var status = Assert.Single((await response.ReadJsonAsync()).AsArray())!;
        Assert.Equal("a", status["conceptInstanceId"]!.GetValue<string>());
        Assert.True(status["isConsented"]!.GetValue<bool>());
    }

    [Fact]
    public async Task Adds_consents()
    {
        var caller = await api.NewCallerAsync();
        var contractId = await caller.ContractWithConsentsAsync();

        Assert.Equal(["a", "b"], await caller.ConsentedAsync(contractId));
    }

    [Fact]
    public async Task Replaces_a_contract_consents()
    {
        var caller = await api.NewCallerAsync();
        var contractId = await caller.ContractWithConsentsAsync();

        // The body replaces the whole set: a is dropped, b is kept and c is added.
        var response = await caller.Client.PostAsJsonAsync($"{Api.Root}/v2/partnercontracts/{contractId}/consents",
            new[] { new { conceptId = "Parcel", conceptInstanceId = "b" }, new { conceptId = "Parcel", conceptInstanceId = "c" } });

        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        Assert.Equal(["b", "c"], await caller.ConsentedAsync(contractId));
    }

    [Fact]
    public async Task Adds_and_withdraws_in_one_call()
    {
        var caller = await api.NewCallerAsync();
        var contractId = await caller.ContractWithConsentsAsync();

        // Adding c and deleting a in one request leaves b and c.
        var response = await caller.Client.PostAsJsonAsync($"{Api.Root}/v2/partnercontracts/{contractId}/save-consents", new
        {
            toAdd = new[] { new { conceptId = "Parcel", conceptInstanceId = "c" } },
            toDelete = new[] { new { conceptId = "Parcel", conceptInstanceId = "a" } },
        });

        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        Assert.Equal(["b", "c"], await caller.ConsentedAsync(contractId));
    }

    [Fact]
    public async Task Changes_a_consent_validity_window()
    {
        var caller = await api.NewCallerAsync();
        var contractId = await caller.ContractWithConsentsAsync();

        // The query string picks the consent by contract, concept and instance, and the body holds
        // the new validity window.
        var response = await caller.Client.PutAsJsonAsync(
            $"{Api.Root}/v3/consents?contractId={contractId}&conceptId=Parcel&conceptInstanceId=a",
            new { startingDate = "2030-01-01T00:00:00Z", expiryDate = "2031-01-01T00:00:00Z" });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var page = await (await caller.Client.GetAsync($"{Api.Root}/v3/consents?contractId={contractId}&consentConceptId=Parcel")).ReadJsonAsync();
        // The date is converted to UTC before comparing, so the check does not depend on the kind
        // or offset the returned date is parsed with.
        Assert.Equal(new DateTime(2031, 1, 1, 0, 0, 0, DateTimeKind.Utc), page["results"]![0]!["expiryDate"]!.GetValue<DateTime>().ToUniversalTime());
    }

    [Fact]
    public async Task Withdraws_one_consent()
    {
        var caller = await api.NewCallerAsync();
        var contractId = await caller.ContractWithConsentsAsync();

        // Deleting a leaves only b, and success is reported as 204 NoContent.
        var response = await caller.Client.DeleteAsync($"{Api.Root}/v3/consents?contractId={contractId}&conceptId=Parcel&conceptInstanceId=a");

        Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
        Assert.Equal(["b"], await caller.ConsentedAsync(contractId));
    }

    [Fact]
    public async Task Withdraws_a_batch_of_consents()
    {
        var caller = await api.NewCallerAsync();
        // This contract has none of the usual a and b consents; its two instance ids are Guid
        // strings.
        var contractId = await caller.CreateContractAsync(await caller.CreatePartnerAsync("P"), "C");
        var (first, second) = (Guid.NewGuid(), Guid.NewGuid());
        await caller.AddConsentsAsync(contractId, "Parcel", first.ToString(), second.ToString());

        // The Guid is serialized as its string form, which matches the instance id stored from
        // ToString. Only the first of the two consents is withdrawn.
        var response = await caller.Client.PostAsJsonAsync($"{Api.Root}/v3/delete-batch-consents",
            new { contractId, conceptId = "Parcel", conceptInstanceIds = new[] { first } });

        Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
        Assert.Equal([second.ToString()], await caller.ConsentedAsync(contractId));
    }

    [Fact]
    public async Task Withdraws_all_consents_of_a_contract()
    {
        var caller = await api.NewCallerAsync();
        var contractId = await caller.ContractWithConsentsAsync();

        // Withdraws every consent of the contract, so the listing afterwards is empty.
        var response = await caller.Client.DeleteAsync($"{Api.Root}/v2/partnercontracts/{contractId}/consents");

        Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
        Assert.Empty(await caller.ConsentedAsync(contractId));
    }
}
