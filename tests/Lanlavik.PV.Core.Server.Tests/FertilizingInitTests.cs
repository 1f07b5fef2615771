/*
 * Tests the fertilization initialization helpers that carry a plot's history forward: the previous
 * and penultimate destruction dates, the description step when the plot is missing, and the
 * weather step's monthly rainfall. The weather test fills the helper's private default-value cache
 * by reflection so that nothing is loaded. It then runs two plots, one after the other, through
 * one InitFertiWeather and one engine. This shows that the second plot's missing local rainfall
 * falls back to the engine's reference values and does not reuse the first plot's values.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Fertilizing.InitFerti;
using Lanlavik.PV.Engine.Fertilizing;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;

/// <summary>
/// The fertilization's initialisation of a plot from the years before: the destruction date of a grassland or fallow
/// crop taken as the previous (or penultimate) destruction date, within the harvest's window and outside the
/// grassland-break formula.
/// </summary>
public class FertilizingInitTests
{
    /// <summary>
    /// A plot whose crop carries only the given destruction date.
    /// </summary>
    private static Plot PlotDestroyedOn(DateTime? destructionDate)
    {
        return new Plot { PlotCrop = new PlotCrop { DestructionDate = destructionDate } };
    }

    /// <summary>
    /// A crop lookup carrying only the fertilization crop code that the date rules match on.
    /// </summary>
    private static LookupCrop Crop(string fertiCropCode)
    {
        return new LookupCrop { FertiCropCode = fertiCropCode };
    }

    [Fact]
    public void A_grassland_destroyed_within_the_harvest_window_gives_its_destruction_date()
    {
        var destructionDate = new DateTime(2023, 10, 15);

        // Harvest 2024, with a destruction in the autumn before it, which falls inside the window.
        DateTime? previous = FertiInitHelperService.GetPreviousDestructionDate(PlotDestroyedOn(destructionDate), 2024, Crop("PTEMP"), "F_X_BILAN");

        Assert.Equal(destructionDate, previous);
    }

    [Fact]
    public void The_previous_destruction_date_keeps_the_window_bounds_and_leaves_out_other_crops_and_the_grassland_break_formula()
    {
        // Harvest 2024: from 1 September 2021 to 31 August 2025, both days included.
        Assert.Equal(new DateTime(2021, 9, 1), FertiInitHelperService.GetPreviousDestructionDate(PlotDestroyedOn(new DateTime(2021, 9, 1)), 2024, Crop("PPERM"), "F_X_BILAN"));
        // A time late on the window's last day still counts, so the end bound is compared by day,
        // not by instant.
        Assert.Equal(new DateTime(2025, 8, 31, 18, 0, 0), FertiInitHelperService.GetPreviousDestructionDate(PlotDestroyedOn(new DateTime(2025, 8, 31, 18, 0, 0)), 2024, Crop("JACH1"), "F_X_BILAN"));
        // The day before the window's first day is left out.
        Assert.Null(FertiInitHelperService.GetPreviousDestructionDate(PlotDestroyedOn(new DateTime(2021, 8, 31)), 2024, Crop("PPERM"), "F_X_BILAN"));
        // The day after the window's last day is left out.
        Assert.Null(FertiInitHelperService.GetPreviousDestructionDate(PlotDestroyedOn(new DateTime(2025, 9, 1)), 2024, Crop("PPERM"), "F_X_BILAN"));

        // A crop code outside those accepted above gives no date.
        Assert.Null(FertiInitHelperService.GetPreviousDestructionDate(PlotDestroyedOn(new DateTime(2023, 10, 15)), 2024, Crop("BLE"), "F_X_BILAN"));
        // The grassland-break formula gives no date even for an accepted crop.
        Assert.Null(FertiInitHelperService.GetPreviousDestructionDate(PlotDestroyedOn(new DateTime(2023, 10, 15)), 2024, Crop("PPERM"), FertiMainFormulaCode.F_X_GBRET_PRAIRIE));
        // A null plot yields null.
        Assert.Null(FertiInitHelperService.GetPreviousDestructionDate(null, 2024, Crop("PPERM"), "F_X_BILAN"));
        // A null crop yields null.
        Assert.Null(FertiInitHelperService.GetPreviousDestructionDate(PlotDestroyedOn(new DateTime(2023, 10, 15)), 2024, null, "F_X_BILAN"));
    }

    [Fact]
    public void The_penultimate_destruction_date_is_the_stored_one_of_last_year_s_ferti_plot_before_the_plot_s_own()
    {
        var penultimatePlot = PlotDestroyedOn(new DateTime(2019, 3, 1));
        var previousFertiPlot = new FertiPlot { FertiPlotDescription = new FertiPlotDescription { PreviousDestructionDate = null } };

        // Last year's ferti plot wins, even when its stored date is empty; no date window applies.
        Assert.Null(FertiInitHelperService.GetPenultimateDestructionDate(previousFertiPlot, penultimatePlot, Crop("PPERM"), "F_X_BILAN"));
        // Without last year's ferti plot, the plot's own date comes back even though it is years
        // before any harvest window.
        Assert.Equal(new DateTime(2019, 3, 1), FertiInitHelperService.GetPenultimateDestructionDate(null, penultimatePlot, Crop("PPERM"), "F_X_BILAN"));
        Assert.Null(FertiInitHelperService.GetPenultimateDestructionDate(null, penultimatePlot, Crop("MAIS"), "F_X_BILAN"));
        Assert.Null(FertiInitHelperService.GetPenultimateDestructionDate(null, penultimatePlot, Crop("PPERM"), FertiMainFormulaCode.F_X_GBRET_PRAIRIE));
    }

    [Fact]
    public void A_ferti_plot_whose_plot_is_missing_is_initialised_for_N_without_its_plot_data()
    {
        var fertiPlot = new FertiPlot { FertiPlotDescription = new FertiPlotDescription { Name = "P1", IsIrrigated = true, FertiPlotNResult = new FertiPlotNResult() } };

        // Only N is initialized, and there is no plot.
        var result = new InitFertiDescription().Execute(fertiPlot, new InitFertiPlotParams { ElementsToInitialize = FertiElements.N, Plot = null });

        Assert.True(result.IsSuccess);
        Assert.Equal("P1", fertiPlot.FertiPlotDescription.Name);
        // The name is kept, while the irrigation flag ends up false because there is no plot to
        // read it from.
        Assert.False(fertiPlot.FertiPlotDescription.IsIrrigated);
    }

    /// <summary>Engine for N whose reference rainfall is 10 mm for every month.</summary>
    private sealed class TenMillimetreRainEngine : FertiEngineBase
    {
        /// <summary>
        /// Only GetReferenceValue does anything. The other overrides are empty, so the weather step
        /// gets nothing from the engine except the 10 mm references.
        /// </summary>
        public override void Calc(Guid fertiPlotId, FertiElements fertiElement, FertiEngineData fertiEngineData, List<string> fertiVariables = null) { }

        public override FertiMethod GetFertiMethod(FertiMainFormulaParameters fertiMainFormulaParameters, Lanlavik.Progiciel.Data.Connect connect = null) => null;

        public override void GetReferenceValue(string fertiVariableCode, FertiEngineData fertiEngineData)
        {
            // Sets the FertiEngineDataOut property whose name is the variable code. For a code
            // that matches no property, GetProperty returns null and the call throws.
            typeof(FertiEngineDataOut).GetProperty(fertiVariableCode).SetValue(fertiEngineData.FertiEngineDataOut, (decimal?)10);
        }

        public override void Initialize(FertiEngineData fertiEngineData, FertiElements fertiElement) { }

        public override void GetFertiVariable(FertiEngineData fertiEngineData, FertiElements fertiElement, List<string> fertiVariables) { }
    }

    /// <summary>
    /// A ferti plot in the given city and harvest year whose N formula is F_X_CAUMSW, with empty
    /// CaO and S results.
    /// </summary>
    private static FertiPlot CaumswPlotIn(string cityId, Guid harvestYearId)
    {
        return new FertiPlot
        {
            FertiPlotDescription = new FertiPlotDescription
            {
                CityId = cityId,
                HarvestYearId = harvestYearId,
                FertiPlotNResult = new FertiPlotNResult { MainFormulaCode = FertiMainFormulaCode.F_X_CAUMSW },
                FertiPlotCaOResult = new FertiPlotCaOResult(),
                FertiPlotSResult = new FertiPlotSResult()
            }
        };
    }

    [Fact]
    public void A_plot_without_local_rainfall_gets_the_global_defaults_even_after_a_plot_of_its_department_that_had_local_rainfall()
    {
        var harvestYearId = Guid.NewGuid();
        string cityWithRainfall = Guid.NewGuid().ToString();
        string cityWithout = Guid.NewGuid().ToString();

        // The helper's cache already holds both cities' default values, as after their first load.
        var helper = new FertiInitHelperService();
        // The private cache is reached by reflection, so renaming the field breaks this test.
        var cache = (List<FertiDefaultValuesItem>)typeof(FertiInitHelperService).GetField("_fertiDefaultValuesCache", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(helper);
        cache.Add(new FertiDefaultValuesItem { CityId = cityWithRainfall, HarvestYearId = harvestYearId, FertiDefaultValues = new FertiDefaultValues { Pluvio = new FertiPlotPluvio { PluvioAugust = 55, PluvioOctober = 80 } } });
        // A null FertiDefaultValues marks the city with no local rainfall.
        cache.Add(new FertiDefaultValuesItem { CityId = cityWithout, HarvestYearId = harvestYearId, FertiDefaultValues = null });

        var engine = new TenMillimetreRainEngine { FertiElement = FertiElements.N, FertiEngineData = new FertiEngineData() };
        // Department is read without being set, so FertiEngineData must create it. Both plots then
        // run with this one department id.
        engine.FertiEngineData.FertiEngineDataIn.Department.Id = Guid.NewGuid();
        var initParams = new InitFertiPlotParams { ElementsToInitialize = FertiElements.N };
        var weather = new InitFertiWeather(helper);

        var first = CaumswPlotIn(cityWithRainfall, harvestYearId);
        // The first plot runs first, so if its 55 mm leaked into the second plot, the asserts
        // below would catch it.
        weather.Execute(first, initParams, engine);
        var second = CaumswPlotIn(cityWithout, harvestYearId);
        weather.Execute(second, initParams, engine);

        Assert.Equal(55m, first.FertiPlotDescription.FertiPlotPluvio.PluvioAugust);
        // The second plot gets the engine's 10 mm, not the first plot's 55.
        Assert.Equal(10m, second.FertiPlotDescription.FertiPlotPluvio.PluvioAugust);
        // July, which neither city sets, also gets the 10 mm reference.
        Assert.Equal(10m, second.FertiPlotDescription.FertiPlotPluvio.PluvioJuly);
        // The source is recorded as the global default, not as the department's value.
        Assert.Equal(PluvioDataSourceKind.GlobalDefaultValue, second.FertiPlotDescription.FertiPlotPluvio.DataSourceKind);
    }
}
