using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace Lanlavik.PV.GeofoliaConsent.Tests;

/// <summary>One test a job of the GeofoliaConsent API, through the program with its downstream services on 127.0.0.1.</summary>
public class GeofoliaConsentJobsTests(Programs programs) : IClassFixture<Programs>
{
    /// <summary>
    /// xUnit builds a new instance for each test while Programs is shared by the class, so these
    /// ids are fresh per test. The random domain puts each test's consents in its own list of the
    /// boundary.
    /// </summary>
    readonly Guid _partner = Guid.NewGuid(), _contract = Guid.NewGuid(), _farm1 = Guid.NewGuid(), _farm2 = Guid.NewGuid(), _user = Guid.NewGuid();
    readonly int _domain = Random.Shared.Next(1, 1_000_000);

    async Task<string> Setup(bool consentAdmin = false)
    {
        programs.Consent.Partners[_partner] = ("Partner", [_contract]);
        // The token carries this domain, and the boundary files the program's consent calls under
        // that domain, which is what Of(_domain) reads back.
        return await programs.SignIn(_domain, _user, [_farm1, _farm2], consentAdmin);
    }

    async Task<JsonElement> Send(HttpMethod method, string url, string token, object? body = null, HttpStatusCode expected = HttpStatusCode.OK)
    {
        var response = await programs.Api.SendAsync(programs.Request(method, url, token, body));
        var text = await response.Content.ReadAsStringAsync();
        Assert.True(expected == response.StatusCode, $"{response.StatusCode}: {text}");
        // An empty body, as with a 204, gives a default JsonElement instead of a parse error.
        return text.Length == 0 ? default : JsonDocument.Parse(text).RootElement;
    }

    /// <summary>
    /// Writes consents straight into the boundary under this test's contract, each starting now, as
    /// if they had been saved earlier.
    /// </summary>
    void Consented(string concept, params Guid[] ids) =>
        programs.Consent.Of(_domain).AddRange(ids.Select(id => new ConsentApiBoundary.Stored(_contract, concept, id.ToString(), DateTime.UtcNow)));

    [Fact]
    public async Task Contracts_of_the_partners_tell_whether_a_farm_of_the_user_consents()
    {
        var token = await Setup();
        // A consent on either one of the user's farms is enough for the contract to come back
        // consented.
        Consented("12", _farm2);

        var contracts = await Send(HttpMethod.Get, "contracts", token);

        var contract = contracts.EnumerateArray().Single(c => c.GetProperty("contractId").GetGuid() == _contract);
        Assert.Equal(_partner, contract.GetProperty("partnerId").GetGuid());
        Assert.True(contract.GetProperty("consented").GetBoolean());
    }

    [Fact]
    public async Task Farms_are_the_authorized_farms_with_their_consent_flags()
    {
        var token = await Setup();
        Consented("12", _farm1);

        var farms = await Send(HttpMethod.Get, $"farms?contractId={_contract}", token);

        // The sort key puts farm 1 (false) before farm 2 (true), which fixes the order whatever
        // order the program returns.
        Assert.Equal([(_farm1, true), (_farm2, false)],
            farms.EnumerateArray().Select(f => (f.GetProperty("id").GetGuid(), f.GetProperty("isConsented").GetBoolean())).OrderBy(f => f.Item1 == _farm2));
    }

    [Fact]
    public async Task Fields_are_paged_from_ParcelActivity_with_their_consent_flags_a_field_without_crop_included()
    {
        var token = await Setup();
        var year = Guid.NewGuid();
        var withCrop = new ConsentApiBoundary.FieldRow(Guid.NewGuid(), "A", year, _farm1, "Farm 1", Guid.NewGuid(), "Wheat", 2.5m);
        var withoutCrop = withCrop with { Id = Guid.NewGuid(), Name = "B", CropId = null, CropName = null };
        lock (programs.Consent.Fields) programs.Consent.Fields.AddRange([withCrop, withoutCrop]);
        Consented("6", withoutCrop.Id);

        var page = await Send(HttpMethod.Post, "fields?page=1&limit=10", token, new { contractId = _contract, harvestYearId = year, farmIds = new[] { _farm1 } });

        Assert.Equal(2, page.GetProperty("total").GetInt32());
        // The boundary sorts by farm name, then field name, so A comes before B; only B, the field
        // without crop, was seeded as consented.
        Assert.Equal([("A", false), ("B", true)],
            page.GetProperty("results").EnumerateArray().Select(f => (f.GetProperty("name").GetString(), f.GetProperty("isConsented").GetBoolean())));
    }

    [Fact]
    public async Task Saved_consents_reach_the_Consent_API()
    {
        var token = await Setup();
        Consented("12", _farm2);

        var saved = await Send(HttpMethod.Post, "save-consents", token, new
        {
            contractId = _contract,
            harvestYearId = Guid.NewGuid(),
            farmTree = new { action = 1, farmNodes = new[] { new { id = _farm2, action = 2 } } },
            fieldTree = new { action = 0 }
        });

        Assert.True(saved.GetBoolean());
        // Afterwards the domain's list holds a "12" consent for farm 1 and a "262" one whose
        // instance is the domain id, and the seeded farm 2 consent is gone.
        Assert.Equal([("12", _farm1.ToString()), ("262", _domain.ToString())],
            programs.Consent.Of(_domain).Select(c => (c.ConceptId, c.ConceptInstanceId)).Order());
    }

    [Fact]
    public async Task An_administrator_withdraws_every_consent_of_the_contract()
    {
        var token = await Setup(consentAdmin: true);
        Consented("262", Guid.NewGuid());
        Consented("12", Guid.NewGuid());

        // The two seeded consents share the contract under different concepts, and both must be
        // removed.
        await Send(HttpMethod.Delete, $"contracts/{_contract}/consents", token, expected: HttpStatusCode.NoContent);

        Assert.Empty(programs.Consent.Of(_domain));
    }

    [Fact]
    public async Task Technical_information_makes_a_secret_links_the_third_party_and_sends_it()
    {
        var token = await Setup();

        await Send(HttpMethod.Post, $"partners/{_partner}/technical-information?DataConsumptionModeCode=THIRD-PARTY", token, expected: HttpStatusCode.NoContent);

        var secret = await programs.StandIns.GetFromJsonAsync<JsonElement>($"http://127.0.0.1:{programs.StandInsBase + 2}/api/acl/v2/partners/{_partner}/client-settings");
        Assert.NotEqual(JsonValueKind.Null, secret.GetProperty("lastSendingDate").ValueKind);
    }

    [Fact]
    public async Task Regenerating_the_technical_information_makes_a_new_secret_and_sends_it()
    {
        var token = await Setup();

        await Send(HttpMethod.Post, $"partners/{_partner}/technical-information/regenerate?RegenerateSecret=true&RegenerateUser=false&SendInformation=true&DataConsumptionModeCode=OWNER", token, expected: HttpStatusCode.NoContent);

        var secret = await programs.StandIns.GetFromJsonAsync<JsonElement>($"http://127.0.0.1:{programs.StandInsBase + 2}/api/acl/v2/partners/{_partner}/client-settings");
        // Regenerating the secret must set lastGenerationDate, and SendInformation=true must set
        // lastSendingDate as well.
        Assert.NotEqual(JsonValueKind.Null, secret.GetProperty("lastGenerationDate").ValueKind);
        Assert.NotEqual(JsonValueKind.Null, secret.GetProperty("lastSendingDate").ValueKind);
    }
}
