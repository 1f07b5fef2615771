/*
 * Checks the parcels lookups against a fake load service registered on the shared
 * ServiceProvider.Instance before each provider is built. The fake's call counts show that two
 * queries share one load. The crop and kind providers must filter by year, and the islet provider
 * loads through the delegate it is given. The last two tests drive the plot surface and planted
 * grape views directly, with no service at all.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.ServiceModel;
using Xunit;

namespace Lanlavik.PV.Core.Client.Tests;

/// <summary>The plot and islet screens' lookups, on lists the parcels load service answers.</summary>
public class ParcelsLookupClientTests
{
    /// <summary>
    /// For harvest year 2022 Ditch starts in 2023 and is left out, while Grove ends in 2022 and
    /// stays. Fallow is the excluded id. Pond, with CanBeMixed 0, appears only when
    /// DisplayUnmixableSIECrop is set. The names keep the service's order, Hedge before Grove,
    /// rather than an alphabetical one.
    /// </summary>
    [Fact]
    public void SIECropLookup_ListsTheCropsValidThatYear_LeavingOutTheChosenOneAndTheUnmixableOnes()
    {
        LookupSIECrop Crop(string name, int from, int? to, short canBeMixed = 1) =>
            new() { Id = Guid.NewGuid(), Name = name, StartingYear = from, EndingYear = to, CanBeMixed = canBeMixed };
        LookupSIECrop hedge = Crop("Hedge", 2015, null), grove = Crop("Grove", 2018, 2022), ditch = Crop("Ditch", 2023, null),
            pond = Crop("Pond", 2010, null, canBeMixed: 0), chosen = Crop("Fallow", 2010, null);
        var (contract, fake) = ServiceFake<ILoadParcelsService>.Create();
        fake.Answer(nameof(ILoadParcelsService.LoadSIECrops),
            _ => new BusinessResult<LookupSIECropCollection>(new LookupSIECropCollection { hedge, grove, ditch, pond, chosen }));
        ServiceProvider.Instance.Register(contract);
        var provider = new LookupSIECropDataProvider();

        var mixable = provider.GetEntities(new LookupSIECropFilter { HarvestYear = 2022, ExcludedSIECropId = chosen.Id }, out BusinessResult result);
        var all = provider.GetEntities(new LookupSIECropFilter { HarvestYear = 2022, ExcludedSIECropId = chosen.Id, DisplayUnmixableSIECrop = true }, out _);

        Assert.True(result.IsSuccess);
        Assert.Equal(new[] { "Hedge", "Grove" }, mixable.Select(c => c.Name));
        Assert.Equal(new[] { "Hedge", "Grove", "Pond" }, all.Select(c => c.Name));
        // There were two queries but only one load, so the second GetEntities call is served from
        // the crops the first one loaded.
        Assert.Equal(1, fake.Calls[nameof(ILoadParcelsService.LoadSIECrops)]);
    }

    [Fact]
    public void SIEKindLookup_From2023_ListsOnlyTheKindsStillInForce()
    {
        LookupSIEKind Kind(int id, string shortName) => new() { Id = id, Name = shortName, ShortName = shortName };
        var (contract, fake) = ServiceFake<ILoadParcelsService>.Create();
        fake.Answer(nameof(ILoadParcelsService.LoadSIEKinds),
            _ => new BusinessResult<List<LookupSIEKind>>(new List<LookupSIEKind> { Kind(14, "Tree"), Kind(3, "Pond"), Kind(7, "Hedge") }));
        ServiceProvider.Instance.Register(contract);
        var provider = new LookupSIEKindDataProvider();

        var before = provider.GetEntities(new LookupSIEKindFilter { YearId = 2022 });
        var from2023 = provider.GetEntities(new LookupSIEKindFilter { YearId = 2023 });

        // In 2022 the kinds come sorted by short name. From 2023 the kind with id 3 (Pond) is no
        // longer listed, and both years are served by a single LoadSIEKinds call.
        Assert.Equal(new[] { "Hedge", "Pond", "Tree" }, before.Value.Select(k => k.ShortName));
        Assert.Equal(new[] { "Hedge", "Tree" }, from2023.Value.Select(k => k.ShortName));
        Assert.Equal(1, fake.Calls[nameof(ILoadParcelsService.LoadSIEKinds)]);
    }
    [Fact]
    public void IsletLookup_LoadsEachHarvestYearAndFarmOnce_AndFindsTheIsletsByTheStartOfTheirCode()
    {
        Guid year = Guid.NewGuid(), north = Guid.NewGuid(), south = Guid.NewGuid();
        LookupIslet Islet(Guid farm, int code) => new() { Id = Guid.NewGuid(), FarmId = farm, HarvestYearId = year, Code = code, Name = "Islet " + code };
        var islets = new List<LookupIslet> { Islet(north, 12), Islet(north, 1), Islet(north, 2), Islet(south, 10) };
        var loads = new List<LookupIsletFilter>();
        // The loader records every filter it receives and answers with the islets of that harvest
        // year that belong to the requested farms, so the recorded filters show exactly what the
        // provider asked for.
        var provider = new LookupIsletDataProvider(false, filter =>
        {
            loads.Add(filter);
            return new BusinessResult<List<LookupIslet>>(islets.Where(i => i.HarvestYearId == filter.HarvestYearId && filter.FarmIds.Contains(i.FarmId)).ToList());
        });

        // The filter "1" matches codes by their start, so it takes north's 1 and 12 but not 2.
        // South's 10 is not among this query's farms.
        var northOnes = provider.GetEntities(new LookupIsletQuery { HarvestYearId = year, FarmIds = new List<Guid> { north }, FilterValue = "1" });
        var both = provider.GetEntities(new LookupIsletQuery { HarvestYearId = year, FarmIds = new List<Guid> { north, south } });

        Assert.True(northOnes.IsSuccess);
        Assert.Equal(new int?[] { 1, 12 }, northOnes.Value.Select(i => i.Code));
        // The codes come back sorted by value: 1, 2, 10, 12.
        Assert.Equal(new int?[] { 1, 2, 10, 12 }, both.Value.Select(i => i.Code));
        // The second query covers both farms, yet only south was fetched for it, because north was
        // already loaded for that year by the first query.
        Assert.Equal(new[] { new[] { north }, new[] { south } }, loads.Select(l => l.FarmIds.ToArray()));
    }

    [Fact]
    public void PlotSurfaces_WithNoPlotSurfaceUnit_StoreTheEnteredSurfaceAsItIs()
    {
        // No plot surface unit is set on the entity, so the entered surface is returned unchanged
        // and a null surface gives 0.
        var surfaces = new Lanlavik.PV.Core.Parcels.Plot.InputPlot.PlotSurfacesView { Entity = new PlotSurfaces() };

        Assert.Equal(2.5m, surfaces.GetDomainSurface(2.5m));
        Assert.Equal(0m, surfaces.GetDomainSurface(null));
    }

    [Fact]
    public void PlantedGrape_DrawnWithNoSurface_ClearsItsPlanSurfaceInsteadOfThrowing()
    {
        var grape = new Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape.PlantedGrapeView { Entity = new PlantedGrape { Surface = 3m, PlanSurface = 3m } };

        // Both Surface and PlanSurface held 3. A null surface drawn with UpdateAlways must clear
        // PlanSurface rather than throw.
        grape.SetSurface(null, Lanlavik.PV.Core.Map.UIMapForm.UpdateInputMode.UpdateAlways);

        Assert.Null(grape.PlanSurface);
    }
}
