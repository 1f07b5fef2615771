/*
 * Tests client-side lookup providers, caches, view models and managers against scripted service
 * contracts, with no server involved. Each test builds a contract and its fake with ServiceFake,
 * scripts answers per method name, and registers the contract on ServiceProvider.Instance, where
 * the providers resolve it. A handler writes into its args array to fill the call's out arguments;
 * the second argument is the BusinessResult in most loads. The fake counts calls per method, which
 * lets the tests prove that a cache answered a repeated query without a second load.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Action.Cuaderno;
using Lanlavik.PV.Common.Analysis.IrrigationWater;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.Economic.OtherCreditCost;
using Lanlavik.PV.Common.Economic.Supply.TransferInvoice;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.ZNT;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Spotifarm.Biomass;
using Lanlavik.PV.Common.Third.Farm.Cuaderno;
using Lanlavik.PV.Common.Weather;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.Cuaderno;
using Lanlavik.PV.Core.Analysis;
using Lanlavik.PV.Core.Analysis.IrrigationWater;
using Lanlavik.PV.Core.Characteristic;
using Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost;
using Lanlavik.PV.Core.Economic.Supply.TransferInvoice.InputTransferInvoice;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.List.ZNT;
using Lanlavik.PV.Core.Spotifarm.Biomass;
using Lanlavik.PV.Core.Third.Farm.Cuaderno;
using Lanlavik.PV.Core.Third.Farm.InputFarm;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data.PropertyDescription;
using Xunit;

namespace Lanlavik.PV.Core.Client.Tests;

public class ClientGroundworkTests
{
    [Fact]
    public void QueryDataProvider_LoadsOncePerMatchingQuery_AndHidesMeasuresAlreadyGiven()
    {
        var (contract, fake) = ServiceFake<ILoadCuadernoService>.Create();
        // The fake returns all three measures on every call, so any narrowing seen below has to
        // happen on the client.
        fake.Answer(nameof(ILoadCuadernoService.LoadAllPreventiveMeasures), _ => new BusinessResult<List<LookupPreventiveMeasure>>(
            new List<LookupPreventiveMeasure>
            {
                new() { Id = 1, ShortName = "Rotation" },
                new() { Id = 2, ShortName = "Hedges" },
                new() { Id = 3, ShortName = "Cover crop" }
            }));
        ServiceProvider.Instance.Register(contract);
        var provider = new LookupPreventiveMeasureDataProvider();

        // Measure 2 is already affected, so the first query offers 1 and 3. The second query has
        // an empty filter and still gets all three from the same loaded list.
        IEnumerable<LookupPreventiveMeasure> offered = provider.GetEntities(new LookupPreventiveMeasureFilter { AlreadyAffectedIds = new short[] { 2 } }, out BusinessResult result);
        IEnumerable<LookupPreventiveMeasure> all = provider.GetEntities(new LookupPreventiveMeasureFilter(), out _);

        Assert.True(result.IsSuccess);
        Assert.Equal(new short[] { 1, 3 }, offered.Select(m => m.Id));
        Assert.Equal(new short[] { 1, 2, 3 }, all.Select(m => m.Id));
        // Both queries cost a single load, because AlreadyAffectedIds only filters the cached list
        // and does not start a new query.
        Assert.Equal(1, fake.Calls[nameof(ILoadCuadernoService.LoadAllPreventiveMeasures)]);
    }

    [Fact]
    public void ZntKindProvider_FillsItsCacheOnFirstRead_ThenAnswersFromIt()
    {
        var kind = new ZNTKind { Id = Guid.NewGuid() };
        var (contract, fake) = ServiceFake<IInputZNTKindService>.Create();
        fake.Answer(nameof(IInputZNTKindService.LoadZNTKinds), args =>
        {
            // This fills the load's out result with a success; the collection itself goes back as
            // the return value.
            args[1] = new BusinessResult();
            return new ZNTKindCollection { kind };
        });
        ServiceProvider.Instance.Register(contract);
        var provider = new ZntKindDataProvider();

        // The first read of Content triggers the load. Later reads, including the miss on a new
        // Guid, come from the cache, so the count stays at 1.
        Assert.True(provider.Content.ContainsKey(kind.Id));
        Assert.Same(kind, provider.Content[kind.Id]);
        Assert.False(provider.Content.ContainsKey(Guid.NewGuid()));
        Assert.Equal(1, fake.Calls[nameof(IInputZNTKindService.LoadZNTKinds)]);
    }

    [Fact]
    public void BiomassSynthesis_SortsPlotsIntoUpdatedUnchangedAndErrors()
    {
        Guid changedPlot = Guid.NewGuid(), samePlot = Guid.NewGuid(), missingPlot = Guid.NewGuid();
        // Three plots are sent. North has only a stored winter-entry weight of 0.5. South stores
        // 1.2 and 1.4. East stores no weights and gets no remote data.
        var selection = PlotSelection.Create(7, Guid.NewGuid(), new List<(Guid, FertiPlotDescription)>
        {
            (Guid.NewGuid(), new FertiPlotDescription { PlotId = changedPlot, Name = "North", CanolaFreshWeightBegWinter = 0.5m }),
            (Guid.NewGuid(), new FertiPlotDescription { PlotId = samePlot, Name = "South", CanolaFreshWeightBegWinter = 1.2m, CanolaFreshWeightEndWinter = 1.4m }),
            (Guid.NewGuid(), new FertiPlotDescription { PlotId = missingPlot, Name = "East" })
        });
        var changed = new SpotifarmPlotData(changedPlot, "North");
        changed.SetWinterEntryWeight(new BiomassWeight(0.9m, new DateTime(2025, 11, 20)));
        changed.SetWinterExitWeight(new BiomassWeight(1.1m, new DateTime(2026, 2, 15)));
        var same = new SpotifarmPlotData(samePlot, "South");
        same.SetWinterEntryWeight(new BiomassWeight(1.2m, new DateTime(2025, 11, 20)));
        same.SetWinterExitWeight(new BiomassWeight(1.4m, new DateTime(2026, 2, 15)));

        // North's remote weights of 0.9 and 1.1 differ from what is stored, so it is updated for
        // both entry and exit. South's 1.2 and 1.4 match, so it stays unchanged. East is missing
        // from the results, so it becomes an error. PlotsSent counts all three.
        BiomassDataSynthesis synthesis = BiomassDataSynthesis.Create(selection, new[] { changed, same });

        Assert.Equal(3, synthesis.PlotsSent);
        Assert.Equal(changedPlot, Assert.Single(synthesis.PlotsToUpdate).PlotId);
        Assert.Equal(samePlot, Assert.Single(synthesis.UnchangedPlots).PlotId);
        PlotDataResult missing = Assert.Single(synthesis.PlotsWithErrors);
        Assert.Equal(missingPlot, missing.PlotId);
        Assert.Equal(BiomassErrorCode.PlotNotFoundInResult, missing.ErrorCode.Error);
        Assert.Equal(1, synthesis.PlotsUpdatedWinterEntry);
        Assert.Equal(1, synthesis.PlotsUpdatedWinterExit);
    }

    [Fact]
    public void FieldViewSpecification_IsOneWhoseSubscriptionCodeHoldsTheFieldViewSuffix()
    {
        // The null entry and the entry without a subscription code must be skipped without
        // throwing. Only the third code holds the marker the helper looks for.
        var withFieldView = new FieldViewConsentHelper(new List<LookupSpecification>
        {
            null!,
            new() { Name = "No subscription" },
            new() { Name = "FieldView", SubscriptionCode = "COOP-FIELDVIEW-DATA-2025" }
        });
        var without = new FieldViewConsentHelper(new List<LookupSpecification> { new() { SubscriptionCode = "COOP-MAPS" } });

        Assert.True(withFieldView.IsThereAFieldFiewSpecification());
        Assert.False(without.IsThereAFieldFiewSpecification());
        // An empty specification list gives false.
        Assert.False(new FieldViewConsentHelper(new List<LookupSpecification>()).IsThereAFieldFiewSpecification());
    }

    [Fact]
    public void DecimalFormat_WritesOptionalDigitsAndThousandsSeparatorsOfTheInputFormat()
    {
        // The expected strings read as four integer places with one required, two fixed decimals
        // and one optional third decimal. The extra true adds the thousands separator.
        Assert.Equal("###0.00#", UIFormatExtensions.GenerateFormatText(4, 2, 3));
        Assert.Equal("#,##0.00#", UIFormatExtensions.GenerateFormatText(4, 2, 3, true));
        // Zero as the first argument is refused with ArgumentException rather than producing a
        // format string.
        Assert.Throws<ArgumentException>(() => UIFormatExtensions.GenerateFormatText(0, 2, 2));
    }

    [Fact]
    public void GoodPracticeProvider_ReportsTheErrorOfALoadThatGaveNoList()
    {
        // This result carries an error and no value, so the provider has no list to offer.
        var failed = new BusinessResult<List<LookupGoodPractice>>();
        failed.AddError(1, "The good practices cannot be read.");
        var (contract, fake) = ServiceFake<ILoadActionService>.Create();
        fake.Answer(nameof(ILoadActionService.LoadLookupGoodPractices), _ => failed);
        ServiceProvider.Instance.Register(contract);

        new LookupGoodPracticeDataProvider().GetEntities(new LookupGoodPracticeFilter(), out BusinessResult result);

        // The provider's out result must carry the load's failure instead of reporting an empty
        // success.
        Assert.False(result.IsSuccess);
    }

    [Fact]
    public void HarvestMovementProvider_WithNoFarmGiven_ListsTheStockedMovementsOfTheHarvestYear()
    {
        Guid year = Guid.NewGuid(), farm = Guid.NewGuid();
        // Every movement is on the same farm, so only the harvest year separates A from B.
        LookupHarvestMovement Movement(string code, Guid harvestYear) => new() { Id = Guid.NewGuid(), Code = code, HarvestYearId = harvestYear, FarmId = farm, ThirdId = Guid.NewGuid() };
        var (contract, fake) = ServiceFake<IInputHarvestMovementService>.Create();
        fake.Answer(nameof(IInputHarvestMovementService.LoadLookupHarvestMovements),
            _ => new BusinessResult<List<LookupHarvestMovement>>(new List<LookupHarvestMovement> { Movement("A", year), Movement("B", Guid.NewGuid()) }));
        ServiceProvider.Instance.Register(contract);

        // No FarmId is set in the filter, so the movements are selected by harvest year and the
        // Stocked kind alone. Only A matches the year.
        var result = new LookupHarvestMovementDataProvider().GetEntities(new LookupHarvestMovementFilter { HarvestYearId = year, HarvestDestinationKind = HarvestDestinationKind.Stocked });

        Assert.True(result.IsSuccess);
        Assert.Equal(new[] { "A" }, result.Value.Select(m => m.Code));
    }

    [Fact]
    public void WeatherKindProvider_PassesAFailedLoadOnWithItsViolations_AndLoadsAgainOnTheNextRead()
    {
        // The handler captures this flag, so the same fake fails on the first load and succeeds
        // once the flag is cleared.
        bool down = true;
        var (contract, fake) = ServiceFake<ILoadWeatherService>.Create();
        fake.Answer(nameof(ILoadWeatherService.LoadLookupWeatherKinds), _ =>
        {
            var loaded = new BusinessResult<LookupWeatherKindCollection>();
            if (down)
                loaded.AddError(1, "Weather service down");
            else
                loaded.Value = new LookupWeatherKindCollection { new LookupWeatherKind { Id = 1, Name = "Sunny" } };
            return loaded;
        });
        ServiceProvider.Instance.Register(contract);
        var provider = new LookupWeatherKindDataProvider();

        var failed = provider.GetEntities(new LookupWeatherKindFilter());
        down = false;
        // The second read gets the list, which shows the provider kept no result from the failed
        // load and called the service again.
        var kinds = provider.GetEntities(new LookupWeatherKindFilter());

        Assert.False(failed.IsSuccess);
        Assert.Equal(new[] { "Sunny" }, kinds.Value.Select(k => k.Name));
    }

    [Fact]
    public void CharacteristicProvider_GivesEachConceptItsOwnCharacteristics_ForTheSameSpecies()
    {
        var (contract, fake) = ServiceFake<IInputCharacteristicService>.Create();
        // The fake answers with one characteristic whose Concept is copied from the filter. Each
        // result therefore shows which concept the load was made for.
        fake.Answer(nameof(IInputCharacteristicService.Load), args => new BusinessResult<List<Common.Characteristic.Characteristic>>(
            new List<Common.Characteristic.Characteristic> { new() { Id = Guid.NewGuid(), Concept = ((CharacteristicFilter)args[0]!).Concept } }));
        ServiceProvider.Instance.Register(contract);
        var provider = new CharacteristicDataProvider();

        var soil = provider.Load(7301, Concept.SoilCharacteristic).Value;
        // This asks for the same species 7301 under another concept. A cache keyed by species
        // alone would hand back the soil characteristic here, and the assertion would fail.
        var farm = provider.Load(7301, Concept.FarmDescription).Value;

        Assert.Equal(Concept.SoilCharacteristic, Assert.Single(soil).Concept);
        Assert.Equal(Concept.FarmDescription, Assert.Single(farm).Concept);
    }

    [Fact]
    public void IrrigationWaterAnalysisLookup_ListsAnAnalysisMovedToAnotherFarmGroupUnderItsNewGroup()
    {
        Guid north = Guid.NewGuid(), south = Guid.NewGuid();
        IrrigationWaterAnalysis Analysis(Guid farmGroup, string name) =>
            new() { Id = Guid.NewGuid(), Description = { FarmGroupId = farmGroup, Name = name, IsVisible = true } };
        IrrigationWaterAnalysis well = Analysis(north, "Well"), pond = Analysis(south, "Pond");
        var stored = new[] { well, pond }.Select(a => new LookupIrrigationWaterAnalysis(a)).ToList();
        // The provider takes a loader delegate in place of a service. It returns the stored
        // lookups of the filter's farm groups, and stored is never changed afterwards.
        var provider = new LookupIrrigationWaterAnalysisDataProvider(filter =>
            new BusinessResult<List<LookupIrrigationWaterAnalysis>>(stored.Where(a => filter.FarmGroupIds.Contains(a.FarmGroupId)).ToList()));
        // This first load covers both groups and fills the cache with Well under north and Pond
        // under south.
        provider.GetEntities(new LookupIrrigationWaterAnalysisFilter { FarmGroupIds = new List<Guid> { north, south } });

        var moved = Analysis(south, "Well");
        moved.Id = well.Id;
        // The moved analysis keeps Well's id but carries the south group. It goes in the middle
        // list of the change event sent to the provider's notifier instance.
        provider.InstanceFor(AnalysisFooterNotifierDescriptions.IrrigationWaterAnalysisDataChangedNotifierDescription.AsGeneric())
            .Notify(new IrrigationWaterAnalysisDataChangedNotifierEventArgs(new(), new() { moved }, new()));

        // The loader would still place Well under north, so Well showing up in south proves the
        // notification updated the cache in place.
        var inSouth = provider.GetEntities(new LookupIrrigationWaterAnalysisFilter { FarmGroupIds = new List<Guid> { south } });
        var inNorth = provider.GetEntities(new LookupIrrigationWaterAnalysisFilter { FarmGroupIds = new List<Guid> { north } });

        Assert.Equal(new[] { "Pond", "Well" }, inSouth.Value.Select(a => a.Name).OrderBy(n => n));
        Assert.Empty(inNorth.Value);
    }

    [Fact]
    public void TransferInvoiceLine_AQuantityTypedOnOneLineChangesThatLinesTotalOnly()
    {
        var first = new TransferInvoiceItemView { Entity = new TransferInvoiceItem { Quantity = 2, Price = 5 } };
        var second = new TransferInvoiceItemView { Entity = new TransferInvoiceItem { Quantity = 3, Price = 10 } };

        // Setting a value through the static property with the User trigger counts as typing. The
        // line total is then recomputed as 4 × 5 = 20.
        TransferInvoiceItemView.QuantityProperty.SetValue(first, 4m, PropertyChangeTrigger.User);

        Assert.Equal(20m, first.TotalPrice);
        // The second line keeps 3 × 10 = 30, so the change did not spread to other lines.
        Assert.Equal(30m, second.TotalPrice);
    }

    [Fact]
    public void OtherCreditCost_LoadingAnEntryKeepsItsStoredAmountAndOpensNoEdit()
    {
        // Assigning the entity counts as a load, not a user edit. The stored 100 is kept rather
        // than recomputed from the 3 of surface.
        var cost = new OtherCreditCostView { Entity = new OtherCreditCost { TotalAmount = 100m, TotalSurface = 3m } };

        Assert.Equal(100m, cost.TotalAmount);
        Assert.False(cost.IsEditing);
    }

    [Fact]
    public void EquipmentLookup_LoadsOnce_ForQueriesDifferingOnlyInWhatItFiltersOnTheClient()
    {
        var (contract, fake) = ServiceFake<ILoadEquipmentService>.Create();
        fake.Answer(nameof(ILoadEquipmentService.LoadEquipments), args =>
        {
            // This marks the load as successful, and the returned collection is empty.
            args[1] = new BusinessResult();
            return new LookupEquipmentCollection();
        });
        ServiceProvider.Instance.Register(contract);
        var provider = new LookupEquipmentDataProvider();
        Guid year = Guid.NewGuid();

        provider.GetEntities(new LookupEquipmentFilter { HarvestYearId = year }, out BusinessResult result);
        // This filter differs only in CurrentEquipmentId, EquipmentKindKinds and InputKind for the
        // same harvest year. The provider filters on those fields after loading, so the list
        // cached by the first query answers it.
        provider.GetEntities(new LookupEquipmentFilter { HarvestYearId = year, CurrentEquipmentId = Guid.NewGuid(), EquipmentKindKinds = EquipmentKindKinds.Tractor, InputKind = InputKinds.All }, out _);

        Assert.True(result.IsSuccess);
        Assert.Equal(1, fake.Calls[nameof(ILoadEquipmentService.LoadEquipments)]);
    }

    [Fact]
    public void LoadingList_CachesAListQueuedAfterAnotherFromItsOwnReplyEntry()
    {
        var meadow = new LookupFertiGroup { Id = Guid.NewGuid(), Name = "Meadow under 3 years" };
        var tillers = new LookupFertiListData { Id = Guid.NewGuid(), Name = "3 tillers", FertiListDataKind = FertiListDataKind.FertiNitrogenDiagnostic };
        var groupFilter = new LookupFertiGroupFilter { FertiGroupKinds = new List<FertiGroupKind> { FertiGroupKind.PastureAge } };
        var tillerFilter = new LookupFertiListDataFilter { LoadingLevel = LoadingLevel.PreLoading, FertiListDataKinds = new List<FertiListDataKind> { FertiListDataKind.FertiNitrogenDiagnostic } };
        var (fertilizing, fertilizingFake) = ServiceFake<ILoadFertilizingService>.Create();
        fertilizingFake.Answer(nameof(ILoadFertilizingService.LoadFertiGroups), args =>
        {
            args[1] = new BusinessResult();
            // The direct fertilizing loads return empty dictionaries, so the entities checked at
            // the end can only come from the LoadEntities reply.
            return new Dictionary<FertiGroupKind, LookupFertiGroupCollection>();
        });
        fertilizingFake.Answer(nameof(ILoadFertilizingService.LoadFertiListDatas), args =>
        {
            args[1] = new BusinessResult();
            return new Dictionary<FertiListDataKind, LookupFertiListDataCollection>();
        });
        var (loads, loadsFake) = ServiceFake<ILoadService>.Create();
        loadsFake.Answer(nameof(ILoadService.LoadEntities), args =>
        {
            args[1] = new BusinessResult();
            // The reply carries one entry per queued filter. Each entry pairs a filter with the
            // entities that belong to it.
            return new List<LookupLoadingEntity>
            {
                new() { Filter = groupFilter, Entities = new LookupEntityCollection { meadow } },
                new() { Filter = tillerFilter, Entities = new LookupEntityCollection { tillers } }
            };
        });
        ServiceProvider.Instance.Register(fertilizing);
        ServiceProvider.Instance.Register(loads);
        var screen = new ObjectContext();
        // Both providers are taken from the same ObjectContext that the LoadingListManager is
        // built on, so its reply reaches these instances.
        var groups = screen.InstanceFor(LookupFertiGroupDataProvider.ContextDescription);
        var tillerList = screen.InstanceFor(LookupFertiListDataDataProvider.ContextDescription);
        // These direct reads run before anything is queued. Each one caches an empty answer, which
        // the loading list must later replace.
        groups.GetEntities(groupFilter, out _);
        tillerList.GetEntities(tillerFilter, out _);
        var loadingList = new LoadingListManager(screen);
        loadingList.GetEntities(groupFilter);
        // The tiller filter is queued after the group filter. The test checks that it still gets
        // the entities of its own reply entry and not those of the first entry.
        loadingList.GetEntities(tillerFilter);

        // All queued filters go to ILoadService.LoadEntities as one call.
        BusinessResult result = loadingList.LoadEntities();

        Assert.True(result.IsSuccess);
        Assert.Equal(new[] { "Meadow under 3 years" }, groups.GetEntities(groupFilter, out _).Select(g => g.Name));
        Assert.Equal(new[] { "3 tillers" }, tillerList.GetEntities(tillerFilter, out _).Select(t => t.Name));
        // The service was asked for the tiller list only once in all. The read after LoadEntities
        // was answered from the cached reply entry, not by another load.
        Assert.Equal(1, fertilizingFake.Calls[nameof(ILoadFertilizingService.LoadFertiListDatas)]);
    }
}
