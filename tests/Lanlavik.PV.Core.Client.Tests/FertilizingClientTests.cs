/*
 * Tests FertilizingManager and the fertilizing lookups and views against faked services registered
 * on ServiceProvider.Instance. In the manager tests, LoadFarmIds on the third service turns the
 * changed supplies or the advices into farm ids. GetFertiDataToUpdate on the long-running service
 * then gets the parameters for those farms, and CalcAndSave runs on each plot set it returns.
 * Handlers capture the parameters they receive, so the assertions can check what was asked. The
 * two remaining tests cover a delivery-note spreading line and the fodder kind lookup.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using AdviceEntity = Lanlavik.PV.Common.Advice.Advice;
using AdviceCollection = Lanlavik.PV.Common.Advice.AdviceCollection;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Fertilizing.FertilizerDelivery;
using Lanlavik.PV.Common.Fertilizing.Fodder;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Fertilizing.FertilizerDelivery.InputFertilizerDeliveryNote;
using Lanlavik.PV.Core.Third;
using Lanlavik.ServiceModel;
using Xunit;

namespace Lanlavik.PV.Core.Client.Tests;

public class FertilizingClientTests
{
    [Fact]
    public void UpdateFertiData_ComputesAndSavesThePlansOfEachFarmTheChangedSupplyTouches_OneFarmAtATime()
    {
        Guid supplyId = Guid.NewGuid(), farm1 = Guid.NewGuid(), farm2 = Guid.NewGuid();
        LoadFarmIdsParams? farmsQuery = null;
        var farmsAsked = new List<Guid>();
        var (third, thirdFake) = ServiceFake<ILoadThirdService>.Create();
        thirdFake.Answer(nameof(ILoadThirdService.LoadFarmIds), args =>
        {
            // The captured query shows which supplies the farms were looked up from.
            farmsQuery = (LoadFarmIdsParams)args[0]!;
            return new BusinessResult<List<Guid>>(new List<Guid> { farm1, farm2 });
        });
        var (fertiLong, fertiLongFake) = ServiceFake<IFertiLongService>.Create();
        fertiLongFake.Answer(nameof(IFertiLongService.GetFertiDataToUpdate), args =>
        {
            var parameters = (UpdateFertiDataParams)args[0]!;
            Assert.True(parameters.IsCalcFertiPlotsEnable);
            // Assert.Single makes each call carry exactly one farm, so the farms are processed one
            // at a time in the order LoadFarmIds returned them.
            farmsAsked.Add(Assert.Single(parameters.FarmIds));
            // Each farm comes back with one plot flagged for calculation with saving, and that
            // plot is what CalcAndSave receives.
            return new BusinessResult<UpdateFertiDataResult>(new UpdateFertiDataResult { CalcWithSavingFertiPlots = new FertiPlotCollection { new FertiPlot() } });
        });
        var (ferti, fertiFake) = ServiceFake<IFertiService>.Create();
        fertiFake.Answer(nameof(IFertiService.CalcAndSave), args =>
        {
            // This fills CalcAndSave's third argument, its out result, and hands the plots back
            // unchanged as they are saved.
            args[2] = new BusinessResult();
            return (FertiPlotCollection)args[0]!;
        });
        ServiceProvider.Instance.Register(third);
        ServiceProvider.Instance.Register(fertiLong);
        ServiceProvider.Instance.Register(ferti);
        var result = new BusinessResult();

        // The true here is expected to arrive in the parameters as IsCalcFertiPlotsEnable; the
        // next test passes false and sees false.
        FertilizingManager.UpdateFertiData(new UpdateFertiDataParams { FertilizerIds = new List<Guid> { supplyId }, IsSyncContext = false }, true, result);

        Assert.True(result.IsSuccess);
        Assert.Equal(new[] { supplyId }, farmsQuery!.SupplyIds);
        Assert.Equal(new[] { farm1, farm2 }, farmsAsked);
        // Two farms with one plot set each give two calculate-and-save calls.
        Assert.Equal(2, fertiFake.Calls[nameof(IFertiService.CalcAndSave)]);
    }

    [Fact]
    public void UpdateFertiDataFromAdvices_AsksTheFertilizingServiceForTheAdvicesFarmsAndTheirHarvestYears()
    {
        Guid farm = Guid.NewGuid(), year1 = Guid.NewGuid(), year2 = Guid.NewGuid();
        // Year1 appears twice for the same farm, so the manager has to drop duplicate years while
        // keeping the order they first appeared in.
        var advices = new AdviceCollection
        {
            new AdviceEntity { FarmId = farm, HarvestYearId = year1 },
            new AdviceEntity { FarmId = farm, HarvestYearId = year2 },
            new AdviceEntity { FarmId = farm, HarvestYearId = year1 }
        };
        LoadFarmIdsParams? farmsQuery = null;
        UpdateFertiDataParams? asked = null;
        var (third, thirdFake) = ServiceFake<ILoadThirdService>.Create();
        thirdFake.Answer(nameof(ILoadThirdService.LoadFarmIds), args =>
        {
            farmsQuery = (LoadFarmIdsParams)args[0]!;
            return new BusinessResult<List<Guid>>(new List<Guid> { farm });
        });
        var (fertiLong, fertiLongFake) = ServiceFake<IFertiLongService>.Create();
        fertiLongFake.Answer(nameof(IFertiLongService.GetFertiDataToUpdate), args =>
        {
            asked = (UpdateFertiDataParams)args[0]!;
            return new BusinessResult<UpdateFertiDataResult>(new UpdateFertiDataResult());
        });
        ServiceProvider.Instance.Register(third);
        ServiceProvider.Instance.Register(fertiLong);

        BusinessResult result = FertilizingManager.UpdateFertiDataFromAdvices(advices, false);

        Assert.True(result.IsSuccess);
        Assert.Equal(new[] { farm }, farmsQuery!.FarmIds);
        // The three advices reduce to the years [year1, year2]. The same list is linked to the
        // farm in FarmIdsHarvestYearIdsLinks.
        Assert.Equal(new[] { year1, year2 }, asked!.HarvestYearIds);
        Assert.Equal(new[] { year1, year2 }, asked.FarmIdsHarvestYearIdsLinks[farm]);
        // The advices collection is passed on as the same instance, not copied.
        Assert.Same(advices, asked.Advices);
        Assert.False(asked.IsCalcFertiPlotsEnable);
    }

    [Fact]
    public void ClearingTheSurfaceKindOfASpreadingLine_LeavesTheOtherLinesKindAlone()
    {
        Guid speKindId = Guid.NewGuid();
        var other = new FertilizerDeliveryNoteSpreadingView { Entity = new FertilizerDeliveryNoteSpreading { SPEKindId = speKindId } };
        var line = new FertilizerDeliveryNoteSpreadingView { Entity = new FertilizerDeliveryNoteSpreading { SPEKindId = Guid.NewGuid() } };
        // The line starts with a surface kind key set directly in its view values, so setting it
        // to null below is a real change.
        line.ViewValues[nameof(FertilizerDeliveryNoteSpreadingView.SurfaceKindKey)] = EntityKey.Create(new LookupPlotSurfaceKind { Id = Guid.NewGuid(), PlotId = Guid.NewGuid() });

        // Clearing the key resets this line's SPEKindId to Guid.Empty, while the other line keeps
        // its own id.
        line.SurfaceKindKey = null;

        Assert.Equal(Guid.Empty, line.SPEKindId);
        Assert.Equal(speKindId, other.SPEKindId);
    }

    [Fact]
    public void FodderKindLookup_WithNoKindAffectedElsewhere_ListsEveryKind()
    {
        var kinds = new LookupFodderKindCollection
        {
            new LookupFodderKind { Id = Guid.NewGuid(), Name = "Maize silage" },
            new LookupFodderKind { Id = Guid.NewGuid(), Name = "Hay" }
        };
        var (load, loadFake) = ServiceFake<ILoadFertilizingService>.Create();
        loadFake.Answer(nameof(ILoadFertilizingService.LoadFodderKinds), args =>
        {
            args[1] = new BusinessResult();
            return kinds;
        });
        ServiceProvider.Instance.Register(load);

        // An empty filter affects no kind elsewhere, so both loaded kinds are listed in load
        // order.
        var listed = new LookupFodderKindDataProvider().GetEntities(new LookupFodderKindFilter(), out BusinessResult result);

        Assert.True(result.IsSuccess);
        Assert.Equal(new[] { "Maize silage", "Hay" }, listed.Select(kind => kind.Name));
    }
}
