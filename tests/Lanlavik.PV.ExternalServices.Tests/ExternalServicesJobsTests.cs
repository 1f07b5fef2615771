/*
 * Declares the xUnit collection that shares one ExternalServicesFixture across test classes, and
 * checks that a third party reads the crops, farms, units and varieties of a consented domain. The
 * test seeds one record of each kind at the Resource API through the fixture's PUT calls. It then
 * reads the records back through the query handlers, and through the sender for varieties, all in
 * one scope carrying the partner's token. It asserts that each seeded id is returned. Ok fails the
 * test with the code and message of every error when a result is an error, and otherwise returns
 * the value.
 */
using System.Text.Json.Nodes;
using Lanlavik.PV.ExternalServices.Business.Varieties.GetVarieties;
using Lanlavik.PV.ExternalServices.Crops.GetCrop;
using Lanlavik.PV.ExternalServices.Crops.GetCrops;
using Lanlavik.PV.ExternalServices.Farms.GetFarms;
using Lanlavik.PV.ExternalServices.Units.GetUnits;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.Senders;

namespace Lanlavik.PV.ExternalServices.Tests;

/// <summary>
/// Classes marked Collection(nameof(ExternalServicesCollection)) share one fixture instance, so its
/// servers and Consent database are built once per run, and tests of the collection do not run in
/// parallel with each other.
/// </summary>
[CollectionDefinition(nameof(ExternalServicesCollection))]
public sealed class ExternalServicesCollection : ICollectionFixture<ExternalServicesFixture>;

/// <summary>A partner's reads through the registered services, for its contract.</summary>
[Collection(nameof(ExternalServicesCollection))]
public sealed class ExternalServicesJobsTests(ExternalServicesFixture fixture)
{
    [Fact]
    public async Task A_third_party_reads_the_crops_farms_units_and_varieties_of_a_consented_domain()
    {
        // The contract holds the concept of each list read below.
        var (domainId, partnerId, contractId) = await fixture.PartnerWithContractAsync(owner: false, Concept.Crops, Concept.FARMS, Concept.Unit, Concept.Variety);
        var partner = await fixture.PartnerUserAsync(partnerId, "THIRD-PARTY", domainId);
        Guid crop = Guid.NewGuid(), farm = Guid.NewGuid(), unit = Guid.NewGuid(), variety = Guid.NewGuid();
        // Each seed is a PUT of a JSON array to the URL in configuration; SendAsync asserts a
        // success status, so a failed seed stops the test here.
        await fixture.SendAsync(HttpMethod.Put, fixture.Configuration["Urls:Resource:Crop"]!, new JsonArray(
            new JsonObject { ["id"] = crop, ["name"] = "Colza", ["aspectId"] = Guid.NewGuid(), ["botanicalSpeciesId"] = 2 }));
        await fixture.SendAsync(HttpMethod.Put, fixture.Configuration["Urls:Resource:Farm"]!, new JsonArray(
            new JsonObject { ["id"] = farm, ["code"] = "EARL-01" }));
        // Of the four seeds, only the unit carries the domain id.
        await fixture.SendAsync(HttpMethod.Put, fixture.Configuration["Urls:Resource:Unit"]!, new JsonArray(
            new JsonObject { ["id"] = unit, ["name"] = "Quintal par hectare", ["symbol"] = "q/ha", ["unitFamily"] = "Yield", ["referenceUnitRatio"] = 100, ["domainId"] = domainId }));
        await fixture.SendAsync(HttpMethod.Put, fixture.Configuration["Urls:Resource:Variety"]!, new JsonArray(
            new JsonObject { ["id"] = variety, ["name"] = "Apache", ["code"] = "APACHE" }));

        // One scope spans every read below, so all the handlers see the same token.
        using var scope = fixture.CallScope(partner.Token);
        var services = scope.ServiceProvider;
        string contract = contractId.ToString();
        // A limit of 1000 lets a single page hold the seeded record.
        var crops = await services.GetRequiredService<IGetCropsQueryHandler>().Handle(
            new GetCropsQuery { AuthenticatedUserId = partner.UserId, DomainId = domainId, ContractCode = contract, Limit = 1000 }, default);
        var farms = await services.GetRequiredService<IGetFarmsQueryHandler>().Handle(
            new GetFarmsQuery { AuthenticatedUserId = partner.UserId, DomainId = domainId, ContractCode = contract, Limit = 1000 }, default);
        var units = await services.GetRequiredService<IGetUnitsQueryHandler>().Handle(
            new GetUnitsQuery { AuthenticatedUserId = partner.UserId, DomainId = domainId, ContractCode = contract, Limit = 1000 }, default);
        // A query sent through the sender to its registered handler.
        var varieties = await services.GetRequiredService<ISender>().SendAsync(
            new GetVarietiesQuery { AuthenticatedUserId = partner.UserId, DomainId = domainId, ContractCode = contract, Limit = 1000 });

        // One crop, under the concept of the list.
        var oneCrop = await services.GetRequiredService<IGetCropQueryHandler>().Handle(
            new GetCropQuery { AuthenticatedUserId = partner.UserId, DomainId = domainId, ContractCode = contract, CropId = crop }, default);

        // Contains only checks that the seeded id is among the results, not that it is the only
        // one.
        Assert.Contains(Ok(crops).Results, c => c.Id == crop);
        Assert.Equal(crop, Ok(oneCrop).Id);
        Assert.Contains(Ok(farms).Results, f => f.Id == farm);
        Assert.Contains(Ok(units).Results, u => u.Id == unit);
        Assert.Contains(Ok(varieties).Results, v => v.Id == variety);
    }

    /// <summary>
    /// Unwraps a result for the asserts, failing first if it is an error.
    /// </summary>
    private static T Ok<T>(Lanlavik.PV.Shared.ErrorHandler.Result<T> result)
    {
        // The message is built only for an error; on success, null is passed as the message.
        Assert.False(result.IsError, result.IsError ? string.Join("; ", result.Errors.Select(e => $"{e.Code} {e.Message}")) : null);
        return result.Value;
    }
}
