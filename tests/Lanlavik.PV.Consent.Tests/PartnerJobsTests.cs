/*
 * Drives the partner endpoints through the real HTTP pipeline: listing, reading one partner,
 * update and delete, and the two domain-ownership lookups. Each test gets a fresh caller from the
 * shared fixture and creates its own partners. The list assertions therefore expect to see only
 * that caller's partners. The tests mix v1, v2 and v3 routes, so a write on one version is read
 * back through another.
 */
using System.Net;
using System.Net.Http.Json;

namespace Lanlavik.PV.Consent.Tests;

/// <summary>One test a partner job, through the program on PostgreSQL.</summary>
[Collection(nameof(ConsentApiCollection))]
public class PartnerJobsTests(ConsentApiFixture api)
{
    [Fact]
    public async Task Lists_partners()
    {
        var caller = await api.NewCallerAsync();
        await caller.CreatePartnerAsync("First");
        await caller.CreatePartnerAsync("Second");

        var partners = (await (await caller.Client.GetAsync($"{Api.Root}/v2/partners")).ReadJsonAsync()).AsArray();

        // Exactly two names in creation order are expected, so a new caller starts with no
        // partners. Their codes count up from 1 in the order they were created.
        Assert.Equal(["First", "Second"], partners.Select(p => p!["name"]!.GetValue<string>()));
        Assert.Equal(["1", "2"], partners.Select(p => p!["code"]!.GetValue<string>()));
    }

    [Fact]
    public async Task Gets_one_partner()
    {
        var caller = await api.NewCallerAsync();
        // The second argument of CreatePartnerAsync comes back as the first entry of
        // domainOwnerships. Here that is 77.
        var partnerId = await caller.CreatePartnerAsync("P", 77);

        var partner = await (await caller.Client.GetAsync($"{Api.Root}/v2/partners/{partnerId}")).ReadJsonAsync();

        Assert.Equal("P", partner["name"]!.GetValue<string>());
        Assert.Equal("contact@example.org", partner["secretEmailAddresses"]![0]!.GetValue<string>());
        Assert.Equal(77, partner["domainOwnerships"]![0]!.GetValue<int>());
    }

    [Fact]
    public async Task Creates_updates_and_deletes_a_partner()
    {
        var caller = await api.NewCallerAsync();
        var partnerId = await caller.CreatePartnerAsync("P");

        // The rename goes through v1 and is read back through v2, so both versions must hit the
        // same stored partner.
        var update = await caller.Client.PutAsJsonAsync($"{Api.Root}/v1/partners/{partnerId}", new { id = partnerId, name = "Renamed" });
        Assert.Equal(HttpStatusCode.OK, update.StatusCode);
        Assert.Equal("Renamed", (await (await caller.Client.GetAsync($"{Api.Root}/v2/partners/{partnerId}")).ReadJsonAsync())["name"]!.GetValue<string>());

        Assert.Equal(HttpStatusCode.OK, (await caller.Client.DeleteAsync($"{Api.Root}/v1/partners/{partnerId}")).StatusCode);
        // After the delete, a read of the same id must answer 404 rather than return an empty
        // body.
        Assert.Equal(HttpStatusCode.NotFound, (await caller.Client.GetAsync($"{Api.Root}/v2/partners/{partnerId}")).StatusCode);
    }

    [Fact]
    public async Task Checks_that_a_partner_owns_a_domain()
    {
        var caller = await api.NewCallerAsync();
        // The domain ids are offsets from the caller's DomainId, so they stay apart from other
        // tests' domains; the next test uses 600_000 for the same reason. Ownership is added only
        // for the id at +500_000.
        var partnerId = await caller.CreatePartnerAsync("P", caller.DomainId + 500_000);
        var url = $"{Api.Root}/v2/partner-domain-ownership?partnerId={partnerId}&ownershipDomainId=";

        Assert.True(await caller.Client.GetFromJsonAsync<bool>(url + (caller.DomainId + 500_000)));
        // The next id, +500_001, was never given to the partner, so the check answers false
        // instead of an error.
        Assert.False(await caller.Client.GetFromJsonAsync<bool>(url + (caller.DomainId + 500_001)));
    }

    [Fact]
    public async Task Finds_the_partner_that_owns_a_domain()
    {
        var caller = await api.NewCallerAsync();
        var partnerId = await caller.CreatePartnerAsync("P", caller.DomainId + 600_000);

        // The v3 route looks the owner up from the domain id, the reverse of the query in the
        // previous test.
        var owner = await (await caller.Client.GetAsync($"{Api.Root}/v3/domain/{caller.DomainId + 600_000}/ownership-partner")).ReadJsonAsync();

        Assert.Equal(partnerId, owner["ownershipPartnerId"]!.GetValue<Guid>());
    }
}
