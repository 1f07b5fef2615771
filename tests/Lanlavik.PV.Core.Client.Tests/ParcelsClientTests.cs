/*
 * Tests of client lookup providers for parcels: interplanting covers, plots and specifications.
 * Also tested are the PP right calculators and the ZNT spreading surface view. Some providers
 * reach a ServiceFake registered in ServiceProvider.Instance. LookupPlotDataProvider instead takes
 * a load delegate, which records each filter. The tests count loads to check caching per harvest
 * year and farm. They also check that hidden items, search order and failures are computed on the
 * client.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.PACList;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Parcels.Plot.Specification;
using Lanlavik.PV.Core.List.PACList;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Parcels.Plot.Shared;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data.PropertyDescription;
using Xunit;

namespace Lanlavik.PV.Core.Client.Tests;

public class ParcelsClientTests
{
    [Fact]
    public void InterplantingCoverProvider_LoadsOncePerHarvestYear()
    {
        Guid year2024 = Guid.NewGuid(), year2025 = Guid.NewGuid();
        var (contract, fake) = ServiceFake<ILoadPACListService>.Create();
        fake.Answer(nameof(ILoadPACListService.LoadInterplantingCover), args =>
        {
            var filter = (LookupInterplantingCoverFilter)args[0]!;
            // The fake answers with id 24 for the first year and 25 for any other, so each result
            // shows which year was loaded.
            short id = (short)(filter.HarvestYearId == year2024 ? 24 : 25);
            return new BusinessResult<List<LookupInterplantingCover>>(new List<LookupInterplantingCover> { new() { Id = id, Name = "Clover" } });
        });
        ServiceProvider.Instance.Register(contract);
        var provider = new LookupInterplantingCoverDataProvider();

        var first = provider.GetEntities(new LookupInterplantingCoverFilter { HarvestYearId = year2024 }, out BusinessResult result);
        var other = provider.GetEntities(new LookupInterplantingCoverFilter { HarvestYearId = year2025 }, out _);
        var again = provider.GetEntities(new LookupInterplantingCoverFilter { HarvestYearId = year2024 }, out _);

        Assert.True(result.IsSuccess);
        Assert.Equal(new short[] { 24 }, first.Select(c => c.Id));
        Assert.Equal(new short[] { 25 }, other.Select(c => c.Id));
        Assert.Equal(new short[] { 24 }, again.Select(c => c.Id));
        // Three reads, two calls. The second read of 2024 is served without a new load.
        Assert.Equal(2, fake.Calls[nameof(ILoadPACListService.LoadInterplantingCover)]);
    }
    [Fact]
    public void PlotLookup_LoadsEachHarvestYearAndFarmOnce_HidesTheAffectedPlotsButTheCurrentOne()
    {
        Guid year = Guid.NewGuid(), farm = Guid.NewGuid();
        LookupPlot Plot(string name) => new() { PlotId = Guid.NewGuid(), Name = name, FarmId = farm, HarvestYearId = year };
        LookupPlot wood = Plot("Bois"), alder = Plot("Aulne"), oak = Plot("Chene");
        var loads = new List<LookupPlotFilter>();
        // The delegate stands in for the server load and records each filter it gets.
        var provider = new LookupPlotDataProvider(filter =>
        {
            loads.Add(filter);
            return new BusinessResult<List<LookupPlot>>(new List<LookupPlot> { wood, alder, oak });
        });

        // Wood and alder are affected. Alder is the current plot, so only wood is hidden.
        var inInput = provider.GetEntities(new LookupPlotFilter
        {
            FarmIds = new List<Guid> { farm },
            HarvestYearIds = new List<Guid> { year },
            AffectedIds = new List<Guid> { wood.PlotId, alder.PlotId },
            CurrentPlotId = alder.PlotId
        });
        var all = provider.GetEntities(new LookupPlotFilter { FarmIds = new List<Guid> { farm }, HarvestYearIds = new List<Guid> { year } });

        Assert.True(inInput.IsSuccess);
        Assert.Equal(new[] { "Aulne", "Chene" }, inInput.Value.Select(p => p.Name));
        // The load returned Bois, Aulne, Chene in that order, and the result is sorted by name.
        Assert.Equal(new[] { "Aulne", "Bois", "Chene" }, all.Value.Select(p => p.Name));
        // Both reads share one load, because farm and year are the same and the affected ids only
        // filter afterwards.
        Assert.Equal(new[] { farm }, Assert.Single(loads).FarmIds);
    }

    [Fact]
    public void PlotLookup_Search_KeepsTheNamesHoldingTheTextAccentsIgnored_ThoseStartingWithItFirst()
    {
        LookupPlot Plot(string name) => new() { PlotId = Guid.NewGuid(), Name = name };
        // Stays null unless the provider calls the delegate.
        string loadedSearch = null;
        var provider = new LookupPlotDataProvider(filter =>
        {
            loadedSearch = filter.FilterValue;
            return new BusinessResult<List<LookupPlot>>(new List<LookupPlot> { Plot("Grand Bois"), Plot("Prairie"), Plot("Bosquet"), Plot("Aubôis") });
        });

        var found = provider.GetEntities(new LookupPlotFilter { FilterValue = "bo" });

        // The search is passed to the load in upper case.
        Assert.Equal("BO", loadedSearch);
        // "bo" keeps Bosquet first because it starts with the text. Aubôis matches with the accent
        // ignored, and Grand Bois matches in the middle. Prairie does not match and is dropped.
        Assert.Equal(new[] { "Bosquet", "Aubôis", "Grand Bois" }, found.Value.Select(p => p.Name));
    }

    [Fact]
    public void SpecificationLookup_SharesOneLoadForTheSameFarmsAndYear_HidesTheAffectedOnes()
    {
        Guid farm = Guid.NewGuid(), year = Guid.NewGuid(), organic = Guid.NewGuid(), label = Guid.NewGuid();
        var (contract, fake) = ServiceFake<ILoadSpecificationService>.Create();
        fake.Answer(nameof(ILoadSpecificationService.LoadSpecifications), args =>
        {
            // Index 2 carries the default settings, and the farm list must reach the server.
            var settings = (DefaultFilterSettings)args[2]!;
            Assert.Equal(new[] { farm }, settings.FarmIds);
            return new BusinessResult<List<LookupSpecification>>(new List<LookupSpecification>
            {
                new() { Id = organic, Name = "Organic", IsVisible = true },
                new() { Id = label, Name = "Label Rouge", IsVisible = true }
            });
        });
        ServiceProvider.Instance.Register(contract);
        var provider = new LookupSpecificationDataProvider();
        LookupSpecificationFilter Filter(params Guid[] affected) =>
            new() { FarmIds = new List<Guid> { farm }, HarvestYearId = year, AffectedIds = affected.ToList() };

        var withoutOrganic = provider.GetEntities(Filter(organic), out BusinessResult result);
        var withoutLabel = provider.GetEntities(Filter(label), out _);

        Assert.True(result.IsSuccess);
        Assert.Equal(new[] { "Label Rouge" }, withoutOrganic.Select(s => s.Name));
        Assert.Equal(new[] { "Organic" }, withoutLabel.Select(s => s.Name));
        // Two filters that differ only in AffectedIds make one call. Hiding the affected ids
        // happens after the shared load.
        Assert.Equal(1, fake.Calls[nameof(ILoadSpecificationService.LoadSpecifications)]);
    }

    [Fact]
    public void PlotLookup_AFailedLoadOfAHarvestYearAndFarmReportsItsViolations_AndTheNextReadLoadsAgain()
    {
        Guid year = Guid.NewGuid(), farm = Guid.NewGuid();
        int loads = 0;
        var provider = new LookupPlotDataProvider(filter =>
        {
            var loaded = new BusinessResult<List<LookupPlot>>();
            // The first load reports an error and the second one succeeds.
            if (++loads == 1)
                loaded.AddError(1, "The plots cannot be read.");
            else
                loaded.Value = new List<LookupPlot> { new() { PlotId = Guid.NewGuid(), Name = "Bois", FarmId = farm, HarvestYearId = year } };
            return loaded;
        });
        LookupPlotFilter FarmYear() => new() { FarmIds = new List<Guid> { farm }, HarvestYearIds = new List<Guid> { year } };

        var failed = provider.GetEntities(FarmYear());
        var found = provider.GetEntities(FarmYear());

        Assert.False(failed.IsSuccess);
        Assert.True(found.IsSuccess);
        Assert.Equal(new[] { "Bois" }, found.Value.Select(p => p.Name));
        // The failed result is not cached, so the second read loads again.
        Assert.Equal(2, loads);
    }

    /// <summary>
    /// A fixed IPlotViewDataProvider. The city code is the one the test name calls a PP department,
    /// and the surface category is the one given.
    /// </summary>
    private sealed class PlotInAPPDepartment(AgriculturalSurfaceCategory category) : IPlotViewDataProvider
    {
        public City GetIsletCity() => new() { RegionLevel2Code = "35" };

        public AgriculturalSurfaceCategory? GetAgriculturalSurfaceCategory() => category;

        public bool? GetPPConversion() => null;
    }

    [Fact]
    public void PPRights_InAPPDepartment_TheSurfaceCategoryOpensEitherTheConversionOrThePlowing()
    {
        // DT must open the conversion and make the plowing read-only. SPR must do the reverse.
        var grassland = new PlotInAPPDepartment(AgriculturalSurfaceCategory.DT);
        var cultivated = new PlotInAPPDepartment(AgriculturalSurfaceCategory.SPR);

        Assert.Equal(RightType.Full, PPConversionRightTypeCalculator.CalculateRightTypeForPlotView(grassland));
        Assert.Equal(RightType.ReadOnly, PPPlowingRightTypeCalculator.CalculateRightTypeForPlotView(grassland));
        Assert.Equal(RightType.ReadOnly, PPConversionRightTypeCalculator.CalculateRightTypeForPlotView(cultivated));
        Assert.Equal(RightType.Full, PPPlowingRightTypeCalculator.CalculateRightTypeForPlotView(cultivated));
    }

    [Fact]
    public void ZntConvertedSpreadingSurface_EditedByTheUserInOneView_MarksOnlyThatViewAsManuallyModified()
    {
        // Two views, each with its own entity, to check that the flag does not leak from one to
        // the other.
        var edited = new PlotZNTSpreadingSurfaceView { Entity = new PlotZNTSpreadingSurface() };
        var other = new PlotZNTSpreadingSurfaceView { Entity = new PlotZNTSpreadingSurface() };

        // The UserModification trigger marks the change as made by the user, which sets
        // IsManualModification on this view only.
        PlotZNTSpreadingSurfaceView.ConvertedSpreadingSurfaceProperty.SetValue(edited, 12.5m, PropertyChangeTrigger.UserModification);

        Assert.True(edited.IsManualModification);
        Assert.False(other.IsManualModification);
    }
}
