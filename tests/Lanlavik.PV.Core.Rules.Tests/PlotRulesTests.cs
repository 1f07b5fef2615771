/*
 * Calls the static plot and planted grape rules directly on hand-built values, with no state
 * shared between tests. It covers the nitrogen dose before and after intake, merging manure
 * deposits across plots, the planted grape consistency checks, and the grassed surface
 * computation.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot;
using Xunit;
using PlotEntity = Lanlavik.PV.Common.Parcels.Plot.Plot;

namespace Lanlavik.PV.Core.Rules.Tests;

/// <summary>The plot and planted grape rules (006/Parcels/Plot): fertilizing doses, merged manure deposits, vine checks and grassed surface.</summary>
public class PlotRulesTests
{
    /// <summary>
    /// Unlike in the action tests, the keys are not sorted, so the vine test pins the exact order
    /// in which the rule reports them.
    /// </summary>
    private static string[] Keys(BusinessResult result) => result.AllViolations().Select(v => v.Message).ToArray();

    [Fact]
    public void Nitrogen_doses_take_the_corrected_remains_through_the_use_coefficient_and_never_go_below_zero()
    {
        Assert.Equal(60, PlotRule.CalcCorrectedDoseBeforeIntake(100, 30, 50, 0.5m));
        // 12.5 with no other input comes out as 13, so the result is rounded to a whole number
        // with the half going up.
        Assert.Equal(13, PlotRule.CalcCorrectedDoseBeforeIntake(12.5m, null, null, null));
        // A dose too small for the given remains is held at 0 instead of going negative.
        Assert.Equal(0, PlotRule.CalcCorrectedDoseBeforeIntake(10, 0, 50, null));
        // A null dose gives 0.
        Assert.Equal(0, PlotRule.CalcCorrectedDoseBeforeIntake(null, 30, 50, 0.5m));

        var data = new PlotFertiData { NDoseBeforeIntake = 150, NRealizedOrganicIntakeDose = 40, NRealizedMineralIntakeDose = 60, PlannedRemains = 30 };
        // With no second argument, the result is 150 less the realized 40 and 60, which is 50.
        // Passing 50 lowers it to 30.
        Assert.Equal(30m, PlotRule.CalcPlotDoseAfterIntake(data, 50));
        Assert.Equal(50m, PlotRule.CalcPlotDoseAfterIntake(data, null));
    }

    [Fact]
    public void Merged_main_plots_keep_the_first_deposit_the_last_removal_and_their_effluents_and_other_kinds_merge_nothing()
    {
        // Builds a main plot whose manure deposit has the given dates and effluent.
        PlotEntity Main(DateTime? deposit, DateTime? removal, string effluent) => new() { PlotCrop = new PlotCrop { PVPlotKindId = (int)PVPlotKinds.Main }, ManureDeposit = new ManureDeposit { DepositDate = deposit, RemovalDate = removal, Effluent = effluent } };
        var plots = new[] { Main(new DateTime(2024, 3, 1), new DateTime(2024, 4, 1), "cow"), Main(new DateTime(2024, 2, 1), new DateTime(2024, 5, 1), "horse"), Main(null, null, null) };

        var merged = PlotRule.GetMergeManureDeposit(plots);

        // The merge keeps the earliest deposit and the latest removal, and joins the effluents
        // with a space in plot order. The third plot's null values are skipped.
        Assert.Equal((new DateTime(2024, 2, 1), new DateTime(2024, 5, 1), "cow horse"), (merged.DepositDate, merged.RemovalDate, merged.Effluent));
        // Once one plot is no longer a main plot, the merged deposit has no effluent.
        plots[2].PlotCrop.PVPlotKindId = (int)PVPlotKinds.Secondary;
        Assert.Null(PlotRule.GetMergeManureDeposit(plots).Effluent);
    }

    [Fact]
    public void A_vine_plot_needs_a_plot_and_a_surface_dates_in_order_and_grass_no_wider_than_its_rows()
    {
        // This vine has five faults: snatching before sowing, no plot, no surface, a grassing gap
        // of 250 wider than the 200 row gap, and an overgrafting date before sowing.
        var vine = new PlantedGrape { SowingDate = new DateTime(2020, 5, 1), SnatchingDate = new DateTime(2019, 5, 1), GapBetweenRows = 200, GrassingGapBetweenRows = 250, OvergraftingDate = new DateTime(2019, 1, 1) };

        Assert.Equal(
            new[]
            {
                "Core.Parcels.Plot.Viti.Message.SowingAndSnatchingDateConsistencyError",
                "Core.Parcels.Plot.Viti.Message.PlotRequired",
                "Core.Parcels.Plot.Viti.Message.SurfaceRequired",
                "Core.Parcels.Plot.Message.GrassingGapBetweenRowsError",
                "Core.Parcels.Plot.Message.OvergraftingOrFirstSheetDateError",
            },
            Keys(PlantedGrapeRule.CheckPlantedGrape(vine)));
    }

    [Fact]
    public void The_grassed_surface_counts_the_grassed_rows_of_a_square_plot()
    {
        var vine = new PlantedGrape { Surface = 10000, GapBetweenRows = 250, GrassingGapBetweenRows = 50, GrassingKindId = (int)GrapeGrassingKind.AlternateRowGrassing };
        // Alternate-row grassing gives the same 1000 m² that the next test works out for one
        // grassed row over two.
        Assert.Equal(1000m, PlantedGrapeRule.CalculateGrassingSurface(vine));

        vine.GrassingKindId = (int)GrapeGrassingKind.NaturalGrassing;
        // Natural grassing counts no grassed surface.
        Assert.Equal(0m, PlantedGrapeRule.CalculateGrassingSurface(vine));
    }

    [Fact]
    public void One_grassed_row_over_two_grasses_half_of_the_rows()
    {
        // 40 rows of 2.5 m on a 100 m square, one in two grassed: 20 x 0.5 x 100.
        var vine = new PlantedGrape { Surface = 10000, GapBetweenRows = 250, GrassingGapBetweenRows = 50, GrassingKindId = (int)GrapeGrassingKind.OneGrassingRowOverTwo };
        Assert.Equal(1000m, PlantedGrapeRule.CalculateGrassingSurface(vine));
    }
}
