/*
 * Checks the parcel rules: required fields and format bounds of cadastral plots, imported variable
 * values, grouped updates, islet code checks, islet merges, and when an imported plot counts as
 * empty. Violations are compared in the order the rules add them, so the expected arrays also fix
 * the order of the checks.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot;
using Xunit;
using CadastralPlotEntity = Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot;
using IsletEntity = Lanlavik.PV.Common.Parcels.Islet.Islet;
using PlotEntity = Lanlavik.PV.Common.Parcels.Plot.Plot;

namespace Lanlavik.PV.Core.Rules.Tests;

/// <summary>The cadastral plot and islet rules (006/Parcels): checks, merges and imported values.</summary>
public class ParcelsRulesTests
{
    /// <summary>
    /// Not sorted: the expected arrays pin the order in which rules report.
    /// </summary>
    private static string[] Keys(BusinessResult result) => result.AllViolations().Select(v => v.Message).ToArray();

    [Fact]
    public void A_cadastral_plot_needs_surface_locality_farm_and_city_and_keeps_its_numbers_in_bounds()
    {
        // Order 1000000 and Eligible ABCD break their bounds, while Enclosure 99999 raises
        // nothing.
        var plot = new CadastralPlotEntity { PVCadastralPlotKind = PVCadastralPlotKind.CadastralPlotStandard, Order = 1000000, Enclosure = 99999, Eligible = "ABCD" };

        // Required fields come first, then the length bounds.
        Assert.Equal(
            new[]
            {
                "Core.Parcels.CadastralPlot.Message.CadastralPlotSurfaceRequired",
                "Core.Parcels.CadastralPlot.Message.CadastralPlotLocalityRequired",
                "Core.Parcels.CadastralPlot.Message.CadastralPlotFarmRequired",
                "Core.Parcels.CadastralPlot.Message.CadastralPlotCityRequired",
                "Core.Parcels.CadastralPlot.Message.CadastralPlotOrderLength",
                "Core.Parcels.CadastralPlot.Message.CadastralPlotEligibleLength",
            },
            Keys(CadastralPlotRule.CheckCadastralPlot(plot)));

        // A trace is not held to the format bounds.
        plot.PVCadastralPlotKind = PVCadastralPlotKind.Trace;
        plot.Surface = 1; plot.Locality = "Les Vignes"; plot.FarmId = Guid.NewGuid(); plot.CityId = Guid.NewGuid().ToString();
        Assert.Empty(Keys(CadastralPlotRule.CheckCadastralPlot(plot)));
    }

    [Fact]
    public void Imported_variables_are_cut_to_their_lengths_and_a_bad_enclosure_is_ignored()
    {
        var plot = new CadastralPlotEntity { Enclosure = 7 };

        // Names and values are parallel arrays, matched by position.
        CadastralPlotRule.SetVariables(plot,
            new[] { "VAR_CADASTRALPLOT_LOCALITY", "VAR_CADASTRALPLOT_SECTION", "VAR_CADASTRALPLOT_ENCLOSURE", "VAR_CADASTRALPLOT_ZONE" },
            new[] { new string('L', 40), "ABCDEFGH", "x12", null });

        // 40 characters are cut to 30 for the locality, and ABCDEFGH to ABCDEF for the section.
        Assert.Equal(new string('L', 30), plot.Locality);
        Assert.Equal("ABCDEF", plot.Section);
        // x12 does not parse as a number, so the enclosure keeps its previous value 7.
        Assert.Equal(7, plot.Enclosure);
        // A null value leaves Zone null.
        Assert.Null(plot.Zone);
    }

    [Fact]
    public void Grouped_cadastral_plots_take_only_the_filled_fields_of_the_reference()
    {
        var year = Guid.NewGuid();
        var plots = new[] { new CadastralPlotEntity { Comment = "own", Usage = "TA" } };

        // Only filled reference fields are copied: StartingHarvestYearId and Usage overwrite,
        // while its null EndingHarvestYearId and Comment leave the plot as it was.
        CadastralPlotRule.UpdateGroupedCadastralPlots(plots, new CadastralPlotEntity { StartingHarvestYearId = year, Usage = "PP" });

        Assert.Equal(year, plots[0].StartingHarvestYearId);
        Assert.Null(plots[0].EndingHarvestYearId);
        Assert.Equal("own", plots[0].Comment);
        Assert.Equal("PP", plots[0].Usage);
    }

    [Fact]
    public void An_islet_code_is_required_positive_and_traces_get_their_own_message()
    {
        var rule = new IsletRule();
        var result = new BusinessResult();
        // A trace with code 0 gets TraceCodeRequired, and a main islet with -3 gets
        // IsletCodeMustBePositive; all calls share one result.
        rule.CheckRequiredFields(new IsletEntity { Code = 0, PVIsletKind = PVIsletKinds.Trace, FarmId = Guid.NewGuid(), CityId = "c" }, false, result);
        rule.CheckRequiredFields(new IsletEntity { Code = -3, PVIsletKind = PVIsletKinds.Main, FarmId = Guid.NewGuid(), CityId = "c" }, false, result);
        // With the flag true this islet reports its code as required despite code 4, then its
        // missing farm and city.
        rule.CheckRequiredFields(new IsletEntity { Code = 4 }, true, result);

        Assert.Equal(
            new[]
            {
                "Core.Parcels.Islet.Message.TraceCodeRequired",
                "Core.Parcels.Islet.Message.IsletCodeMustBePositive",
                "Core.Parcels.Islet.Message.IsletCodeRequired",
                "Core.Parcels.Islet.Message.IsletFarmRequired",
                "Core.Parcels.Islet.Message.IsletCityRequired",
            },
            Keys(result));
        // A blank islet needs a code, and its unified code is the empty string.
        Assert.True(IsletRule.NeedCode(new IsletEntity()));
        Assert.Equal(string.Empty, IsletRule.GetUnifiedCode(new IsletEntity(), false));
    }

    [Fact]
    public void Merged_islets_take_the_largest_one_sum_their_surfaces_and_are_refused_across_farms_or_kinds()
    {
        var farm = Guid.NewGuid();
        var small = new IsletEntity { FarmId = farm, Code = 1, Name = "small", PlanSurface = 1, Surface = 1.5m, Comment = "a", IsModifiedToExportOnTelepac = true, PACMotivationId = 3, PVIsletKind = PVIsletKinds.Main };
        var large = new IsletEntity { FarmId = farm, Code = 2, Name = "large", PlanSurface = 5, Surface = 4m, Comment = "b", PACMotivationId = 3, PACReferenceIsletNumber = "R9", PVIsletKind = PVIsletKinds.Main };
        var merged = new IsletEntity();

        // The islet with the larger PlanSurface (5 over 1) gives code, name and reference;
        // surfaces add up, 1.5 + 4 = 5.5; each comment is followed by a newline; the export flag
        // is true because small has it.
        IsletRule.InitFromMerge(new List<IsletEntity> { small, large }, merged, Guid.Empty);

        Assert.Equal((2, "large", 5.5m, "a\nb\n", true, 3, "R9"),
            (merged.Code.Value, merged.Name, merged.Surface, merged.Comment, merged.IsModifiedToExportOnTelepac.Value, merged.PACMotivationId.Value, merged.PACReferenceIsletNumber));

        var result = new BusinessResult();
        // The second islet differs in farm, is a trace and has a map object, giving three distinct
        // keys in this order.
        IsletRule.CheckIsletsToMerge(new[] { small, new IsletEntity { FarmId = Guid.NewGuid(), PVIsletKind = PVIsletKinds.Trace, MapObjectId = Guid.NewGuid() } }, false, result);
        Assert.Equal(
            new[] { "Core.Parcels.Islet.Message.MergeIsletsBoxModeError", "Core.Parcels.Islet.Message.MergeIsletsFarmError", "Core.Parcels.Islet.Message.MergeIsletTraceError" },
            Keys(result));
    }

    [Fact]
    public void An_import_plot_counts_as_empty_whatever_its_ids_and_history_but_not_once_a_field_is_filled()
    {
        // Ids, history and MapEditer do not make a plot non-empty, and the check leaves
        // PlotHistory in place.
        var plot = new PlotEntity { Id = Guid.NewGuid(), PlotHistory = new PlotHistory { PreviousPlotId = Guid.NewGuid() }, MapEditer = true };

        Assert.True(PlotHelper.IsPlotEmptyImport(plot));
        Assert.NotNull(plot.PlotHistory);

        // A surface counts as a filled field, so the plot is no longer empty.
        plot.PlotSurfaces = new PlotSurfaces { Surface = 2.5m };
        Assert.False(PlotHelper.IsPlotEmptyImport(plot));
    }
}
