/*
 * Covers the refusals that the consent and contract jobs enforce, and how each one is answered.
 * Business-rule refusals come back as 422 with a code read through Codes(), validator refusals as
 * 400, missing resources as 404, and rights problems as 403 or 401. Each test starts from a fresh
 * caller, and some use the ContractWithConsentsAsync helper for a contract that already holds
 * consents. The last test also checks that a refused request leaves the stored consents as they
 * were.
 */
using System.Net;
using System.Net.Http.Json;

namespace Lanlavik.PV.Consent.Tests;

/// <summary>The rules the jobs rest on: refusals and their answers.</summary>
[Collection(nameof(ConsentApiCollection))]
public class RulesTests(ConsentApiFixture api)
{
    [Fact]
    public async Task A_contract_name_is_unique_for_a_partner()
    {
        var caller = await api.NewCallerAsync();
        var partnerId = await caller.CreatePartnerAsync("P");
        await caller.CreateContractAsync(partnerId, "C");

        // This posts a second contract named C for the same partner, with a body that is otherwise
        // valid. The refusal can therefore only come from the name rule.
        var response = await caller.Client.PostAsJsonAsync($"{Api.Root}/v3/partners/{partnerId}/partner-contracts", new
        {
            name = "C", description = "D", version = 1,
            details = new[] { new { name = "N", description = "D", conceptId = "Parcel", conceptActionCodes = new[] { "READ" } } },
        });

        Assert.Equal(HttpStatusCode.UnprocessableEntity, response.StatusCode);
        Assert.Equal("0002", (await response.ReadJsonAsync()).Codes());
    }

    [Fact]
    public async Task Consents_to_an_unknown_contract_are_refused()
    {
        var caller = await api.NewCallerAsync();
        var unknown = Guid.NewGuid();

        var add = await caller.Client.PostAsJsonAsync($"{Api.Root}/v2/consents",
            new[] { new { contractId = unknown, conceptId = "Parcel", conceptInstanceId = "a" } });
        // Both calls name the same unknown contract, but they refuse it differently. The bulk add
        // answers 422 with code 0003, while the replace route, which carries the contract in its
        // path, answers 404.
        var replace = await caller.Client.PostAsJsonAsync($"{Api.Root}/v2/partnercontracts/{unknown}/consents",
            new[] { new { conceptId = "Parcel", conceptInstanceId = "a" } });

        Assert.Equal(HttpStatusCode.UnprocessableEntity, add.StatusCode);
        Assert.Equal("0003", (await add.ReadJsonAsync()).Codes());
        Assert.Equal(HttpStatusCode.NotFound, replace.StatusCode);
    }

    [Fact]
    public async Task A_consent_given_twice_is_refused()
    {
        var caller = await api.NewCallerAsync();
        var contractId = await caller.ContractWithConsentsAsync();

        // Instance "a" already holds consent on this contract (see the assertion at the end of the
        // file), so giving it again is a duplicate and is refused with 0002.
        var response = await caller.Client.PostAsJsonAsync($"{Api.Root}/v2/consents",
            new[] { new { contractId, conceptId = "Parcel", conceptInstanceId = "a" } });

        Assert.Equal(HttpStatusCode.UnprocessableEntity, response.StatusCode);
        Assert.Equal("0002", (await response.ReadJsonAsync()).Codes());
    }

    [Fact]
    public async Task An_expired_contract_is_not_valid()
    {
        var caller = await api.NewCallerAsync();
        var partnerId = await caller.CreatePartnerAsync("P");
        // The expiry is two days in the past, so the validity check reports the contract invalid
        // and names Contract_Expired_Date as its first reason.
        var contractId = await caller.CreateContractAsync(partnerId, "C", expiryDate: DateTime.UtcNow.AddDays(-2));

        var validity = await (await caller.Client.GetAsync($"{Api.Root}/v3/partner-contracts/{contractId}/validity?partnerId={partnerId}")).ReadJsonAsync();

        Assert.False(validity["isValid"]!.GetValue<bool>());
        Assert.Equal("Contract_Expired_Date", validity["invalidityReasons"]![0]!["code"]!.GetValue<string>());
    }

    [Fact]
    public async Task Contract_and_partner_changes_need_right_13()
    {
        var owner = await api.NewCallerAsync();
        var partnerId = await owner.CreatePartnerAsync("P");
        var contractId = await owner.CreateContractAsync(partnerId, "C");
        // This caller is authenticated but lacks right 13. It therefore gets 403 on a partner
        // create and on a contract delete, even though the contract exists.
        var noRight = await api.NewCallerAsync(withRight13: false);

        var create = await noRight.Client.PostAsJsonAsync($"{Api.Root}/v1/partners", new { name = "Q" });
        var delete = await noRight.Client.DeleteAsync($"{Api.Root}/v3/partner-contracts/{contractId}");
        // A client made straight from the factory sends no credentials, so even a plain read
        // answers 401 rather than 403.
        var anonymous = await api.Factory.CreateClient().GetAsync($"{Api.Root}/v2/partners");

        Assert.Equal(HttpStatusCode.Forbidden, create.StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, delete.StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
    }

    [Fact]
    public async Task Validators_refuse_empty_required_fields()
    {
        var caller = await api.NewCallerAsync();
        var contractId = await caller.ContractWithConsentsAsync();

        // An empty Guid counts as a missing contract id, and the validator reports the field name
        // ContractId as its code.
        var get = await caller.Client.GetAsync($"{Api.Root}/v3/consents?contractId={Guid.Empty}&consentConceptId=Parcel");
        // An empty conceptId in the query string is enough for a 400, even with an empty body.
        var put = await caller.Client.PutAsJsonAsync($"{Api.Root}/v3/consents?contractId={contractId}&conceptId=&conceptInstanceId=a", new { });
        var replace = await caller.Client.PostAsJsonAsync($"{Api.Root}/v2/partnercontracts/{contractId}/consents",
            new[] { new { conceptId = "", conceptInstanceId = "a" } });

        Assert.Equal(HttpStatusCode.BadRequest, get.StatusCode);
        Assert.Equal("ContractId", (await get.ReadJsonAsync()).Codes());
        Assert.Equal(HttpStatusCode.BadRequest, put.StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, replace.StatusCode);
        // The refused replace must leave the contract's consents untouched, so the original
        // instances a and b are still listed.
        Assert.Equal(["a", "b"], await caller.ConsentedAsync(contractId));
    }
}
