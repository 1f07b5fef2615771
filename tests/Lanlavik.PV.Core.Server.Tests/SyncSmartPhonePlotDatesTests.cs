using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Sync;
using PlotEntity = Lanlavik.PV.Common.Parcels.Plot.Plot;

using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// A plot whose crop changed on the smartphone gets its dates from the crop's usual days and months, put in the plot's
/// harvest year: sowing before harvest, a previous undersown crop a year earlier and destroyed rather than harvested,
/// a secondary crop from the sowing of its main crop.
/// </summary>
public class SyncSmartPhonePlotDatesTests
{
    private static PlotEntity PlotOfKind(PVPlotKinds kind) => new PlotEntity { PlotCrop = new PlotCrop { PVPlotKindId = (int)kind } };

    [Fact]
    public void A_main_crop_sown_after_its_harvest_day_is_sown_the_year_before()
    {
        PlotEntity plot = PlotOfKind(PVPlotKinds.MainPlot);

        SyncSmartPhonePlotMerger.ComputeSowingDate(plot, 2024, new DateTime(2000, 10, 1));
        SyncSmartPhonePlotMerger.ComputeHarvestingDate(plot, 2024, 9, new DateTime(2000, 7, 20));

        Assert.Equal(new DateTime(2023, 10, 1), plot.PlotCrop.SowingDate);
        Assert.Equal(new DateTime(2024, 7, 20), plot.PlotCrop.HarvestingDate);
        Assert.Null(plot.PlotCrop.DestructionDate);
    }

    [Fact]
    public void A_previous_undersown_crop_is_sown_the_year_before_and_destroyed_after_its_sowing()
    {
        PlotEntity sown = PlotOfKind(PVPlotKinds.PreviousUndersownPlot);
        SyncSmartPhonePlotMerger.ComputeSowingDate(sown, 2024, new DateTime(2000, 8, 1));
        SyncSmartPhonePlotMerger.ComputeHarvestingDate(sown, 2024, 7, new DateTime(2000, 3, 15));

        Assert.Equal(new DateTime(2023, 8, 1), sown.PlotCrop.SowingDate);
        Assert.Equal(new DateTime(2024, 3, 15), sown.PlotCrop.DestructionDate);
        Assert.Null(sown.PlotCrop.HarvestingDate);

        // Without a sowing date, the sowing is estimated the months difference before the destruction.
        PlotEntity notSown = PlotOfKind(PVPlotKinds.PreviousUndersownPlot);
        SyncSmartPhonePlotMerger.ComputeHarvestingDate(notSown, 2024, 7, new DateTime(2000, 3, 15));

        Assert.Equal(new DateTime(2024, 3, 15), notSown.PlotCrop.DestructionDate);
        Assert.Equal(new DateTime(2023, 8, 15), notSown.PlotCrop.EstimatedSowingDate);
    }

    [Fact]
    public void A_secondary_crop_is_dated_from_its_main_crop_and_never_sown_before_the_first_of_July()
    {
        PlotEntity plot = PlotOfKind(PVPlotKinds.SecondaryPlot);
        var mainSownInOctober = new PlotCrop { SowingDate = new DateTime(2023, 10, 1) };
        var mainEstimatedInAugust = new PlotCrop { EstimatedSowingDate = new DateTime(2023, 8, 1) };

        SyncSmartPhonePlotMerger.InitializeSecondaryPlotKindDates(plot, mainSownInOctober, 2024, 2, 15);

        Assert.Equal(new DateTime(2023, 7, 17), plot.PlotCrop.EstimatedSowingDate);
        Assert.Equal(new DateTime(2023, 9, 16), plot.PlotCrop.EstimatedHarvestingDate);

        SyncSmartPhonePlotMerger.InitializeSecondaryPlotKindDates(plot, mainEstimatedInAugust, 2024, 2, 15);

        Assert.Equal(new DateTime(2023, 7, 1), plot.PlotCrop.EstimatedSowingDate);
        Assert.Equal(new DateTime(2023, 9, 1), plot.PlotCrop.EstimatedHarvestingDate);
    }
}
