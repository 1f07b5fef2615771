/*
 * Tests of the client lookup data providers for PAC crops, botanical species and varieties. The
 * server service is replaced by a ServiceFake, registered in the process-wide
 * ServiceProvider.Instance, so the provider calls the fake. Each fake answer fills the
 * BusinessResult out argument and returns a collection. The tests then check how the provider
 * filters, searches and passes on violations.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.ServiceModel;
using Xunit;

namespace Lanlavik.PV.Core.Client.Tests;

public class CropClientTests
{
    [Fact]
    public void PACCropLookup_ACropWithoutSpeciesList_IsListedAndIsTheFallbackOfASearch()
    {
        LookupPACCrop maize = new() { Id = Guid.NewGuid(), Name = "Maize", BotanicalSpeciesIds = new List<int> { 7 }, IsVisible = 1 };
        // Fallow has no species list, unlike maize, whose list is { 7 }.
        LookupPACCrop fallow = new() { Id = Guid.NewGuid(), Name = "Fallow", BotanicalSpeciesIds = null, IsVisible = 1 };
        // Create returns the contract to register and the fake that records answers and counts
        // calls.
        var (contract, fake) = ServiceFake<ILoadListService>.Create();
        fake.Answer(nameof(ILoadListService.LoadPACCrops), args =>
        {
            // Index 1 is the method's out BusinessResult, which the fake fills as the server
            // would.
            args[1] = new BusinessResult();
            return new LookupPACCropCollection { maize, fallow };
        });
        ServiceProvider.Instance.Register(contract);
        var provider = new LookupPACCropDataProvider();
        Guid year = Guid.NewGuid();

        // Species 7 keeps maize. Fallow, which has no list, is kept for every species.
        var forMaizeSpecies = provider.GetEntities(new LookupPACCropFilter { LoadingLevel = LoadingLevel.Normal, HarvestYearId = year, BotanicalSpeciesId = 7 }, out BusinessResult result);
        // Species 5 rules out maize. The search "F" then falls back to fallow, and the provider
        // returns that same object, not a copy.
        var searched = provider.GetEntity(new LookupPACCropFilter { LoadingLevel = LoadingLevel.Adhoc, HarvestYearId = year, BotanicalSpeciesId = 5, FilterValue = "F" });

        Assert.True(result.IsSuccess);
        Assert.Equal(new[] { "Maize", "Fallow" }, forMaizeSpecies.Select(c => c.Name));
        Assert.Same(fallow, searched);
    }

    [Fact]
    public void BotanicalSpeciesLookup_KeepsTheViolationsOfTheFirstLoad_AndSkipsAnIdNotLoaded()
    {
        var (contract, fake) = ServiceFake<ILoadListService>.Create();
        fake.Answer(nameof(ILoadListService.LoadBotanicalSpecies), args =>
        {
            var loadResult = new BusinessResult();
            // The violation added on the server side must reach the caller's result.
            loadResult.Violations.Add(1, BusinessViolationLevel.Violation, "Species partly loaded");
            args[1] = loadResult;
            return new LookupBotanicalSpeciesCollection { new() { Id = 1, Name = "Wheat" } };
        });
        ServiceProvider.Instance.Register(contract);
        var provider = new LookupBotanicalSpeciesDataProvider();

        // Id 99 is asked for but not returned by the fake, so it is skipped rather than reported.
        var found = provider.GetEntities(new LookupBotanicalSpeciesFilter { IdsToLoad = new HashSet<int> { 1, 99 } });

        Assert.True(found.HasViolations());
        Assert.Equal(new[] { "Wheat" }, found.Value.Select(s => s.Name));
    }

    [Fact]
    public void VarietyLookup_ACommunityOnlyQuery_DropsTheFarmVarieties()
    {
        // The provider's constructor reads a WPF-bound right, so its filter step is called alone.
        LookupVariety farmVariety = new() { Id = Guid.NewGuid(), Name = "Farm seed", IsReferential = 0, BotanicalSpecies = new() };
        LookupVariety communityVariety = new() { Id = Guid.NewGuid(), Name = "National seed", IsReferential = 1, BotanicalSpecies = new() };
        // ConvertToPublicResult is private and static, so it is reached by reflection with a null
        // target.
        var convert = typeof(LookupVarietyDataProvider).GetMethod("ConvertToPublicResult", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!;

        // Community keeps only the variety with IsReferential 1.
        var found = (List<LookupVariety>)convert.Invoke(null, new object[] { new LookupVarietyFilter { LoadingLevel = LoadingLevel.Medium, DataKinds = DataKinds.Community }, new[] { farmVariety, communityVariety } })!;

        Assert.Same(communityVariety, Assert.Single(found));
        // The lookups ask DataKinds.All, which keeps both kinds.
        found = (List<LookupVariety>)convert.Invoke(null, new object[] { new LookupVarietyFilter { LoadingLevel = LoadingLevel.Medium, DataKinds = DataKinds.All }, new[] { farmVariety, communityVariety } })!;
        Assert.Equal(2, found.Count);
    }
}
