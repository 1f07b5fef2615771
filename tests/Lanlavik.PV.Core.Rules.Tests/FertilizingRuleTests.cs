/*
 * Tests FertilizingRule through its static helpers and instance checks. The tests cover date
 * ordering across a group of fertilizing plots, yield and crop-system requirements, meadow
 * farming-mode yields, grouped editing from a template plot, recording of method changes, copying
 * a plot after a cut, and small calculations. Two builders, NewFertiPlot and ConsistentPlot, give
 * each test a fresh plot with a harvest year and an N formula. ConsistentPlot's dates are already
 * in a valid order, so each test changes one date to cause exactly the violations it expects. Keys
 * reduces a BusinessResult to a sorted set of distinct message keys, so the expected arrays are
 * written alphabetically.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.Rights;
using Xunit;
using AdviceEntity = Lanlavik.PV.Common.Advice.Advice;
using ActionEntity = Lanlavik.PV.Common.Action.Action;

namespace Lanlavik.PV.Core.Rules.Tests;

/// <summary>
/// FertilizingRule (006/Fertilizing): the date checks of a group of fertilizing plots, the yield and crop-system checks,
/// the meadow farming modes, the grouped editing of plots, the method changes of plots, the copy of a cut plot, the
/// actions of an advice and the small calculations.
/// </summary>
public class FertilizingRuleTests
{
    /// <summary>
    /// Duplicates are removed and the keys sorted ordinally, so the assertions depend neither on
    /// the order in which rules run nor on how many plots raise the same message.
    /// </summary>
    private static string[] Keys(BusinessResult result) => result.AllViolations().Select(v => v.Message).Distinct().OrderBy(k => k, StringComparer.Ordinal).ToArray();

    private static FertiPlot NewFertiPlot(string formula)
    {
        // Starts from the rule's own empty plot, so sub-objects such as the N result and pluvio
        // data already exist before they are filled in.
        FertiPlot fertiPlot = FertilizingRule.GetEmptyFertiPlot();
        fertiPlot.Id = Guid.NewGuid();
        fertiPlot.FertiPlotDescription.HarvestYearCode = 2024;
        fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode = formula;
        return fertiPlot;
    }

    /// <summary>A beet-like plot (raising date formula): sown in autumn, balance opened in February, raised in March, harvested in July.</summary>
    private static FertiPlot ConsistentPlot()
    {
        // Uses the formula that relies on a raising date, so the raising-date checks below apply.
        FertiPlot fertiPlot = NewFertiPlot(FertiMainFormulaCode.F_X_PCN);
        FertiPlotDescription description = fertiPlot.FertiPlotDescription;
        description.SowingDate = new DateTime(2023, 9, 20);
        description.NBalanceStartingDate = new DateTime(2024, 2, 1);
        description.RaisingDate = new DateTime(2024, 3, 1);
        description.EndingAbsorbDate = new DateTime(2024, 6, 30);
        description.HarvestingDate = new DateTime(2024, 7, 15);
        return fertiPlot;
    }

    [Fact]
    public void A_group_of_plots_with_dates_in_order_passes_every_check()
    {
        // Two identical plots in one group still pass, so the group checks do not treat repeated
        // values as a conflict.
        var plots = new FertiPlotCollection { ConsistentPlot(), ConsistentPlot() };

        Assert.Empty(Keys(new FertilizingRule().CheckFertiPlots(plots)));
    }

    [Fact]
    public void A_harvest_before_the_raising_date_is_refused_with_the_raising_and_haulm_stripping_dates_after_it()
    {
        FertiPlot fertiPlot = ConsistentPlot();
        // The harvest now falls before the raising date, and the haulm stripping after the harvest
        // but still before raising. As a result the raising date is flagged alongside both of
        // them.
        fertiPlot.FertiPlotDescription.HarvestingDate = new DateTime(2024, 2, 10);
        fertiPlot.FertiPlotDescription.HaulmStrippingDate = new DateTime(2024, 2, 20);

        Assert.Equal(
            new[] { "Core.Fertilizing.%Activity%.Message.HarvestingDateErrorMessage", "Core.Fertilizing.%Activity%.Message.HaulmStrippingDateErrorMessage", "Core.Fertilizing.%Activity%.Message.RaisingDateErrorMessage" },
            Keys(new FertilizingRule().CheckFertiPlots(new FertiPlotCollection { fertiPlot })));
    }

    [Fact]
    public void A_missing_balance_start_is_required_and_a_raising_on_the_sowing_day_is_refused()
    {
        FertiPlot fertiPlot = ConsistentPlot();
        // Without a harvest date, no harvest check fires. What remains is the missing balance
        // start and a raising on the sowing day, which shows that raising must fall strictly after
        // sowing.
        fertiPlot.FertiPlotDescription.NBalanceStartingDate = null;
        fertiPlot.FertiPlotDescription.HarvestingDate = null;
        fertiPlot.FertiPlotDescription.SowingDate = fertiPlot.FertiPlotDescription.RaisingDate;

        Assert.Equal(
            new[] { "Core.Fertilizing.Message.NBalanceStartingDateRequiredMessage", "Core.Fertilizing.Message.RaisingDateLowerSowingDateErrorMessage" },
            Keys(new FertilizingRule().CheckFertiPlots(new FertiPlotCollection { fertiPlot })));
    }

    [Fact]
    public void Without_date_checks_a_meadow_with_modes_needs_a_yield_and_its_unit_and_the_LOR_formula_a_crop_system()
    {
        // The old harvest date would fail the date checks, but they are turned off here. Only the
        // field requirements remain: a meadow with a mode needs a yield and a unit, and the LOR
        // formula needs a crop system.
        FertiPlot meadow = NewFertiPlot(FertiMainFormulaCode.F_X_CAUPrairie);
        meadow.FertiPlotDescription.HarvestingDate = new DateTime(2020, 1, 1);
        meadow.FertiPlotDescription.MeadowFarmingModes = new MeadowFarmingModeCollection { new MeadowFarmingMode() };
        FertiPlot lorraine = NewFertiPlot(FertiMainFormulaCode.F_X_LOR);

        Assert.Equal(
            new[] { "Core.Fertilizing.Message.CropSystemIdRequiredMessage", "Core.Fertilizing.Message.ObjectiveYieldRequiredMessage", "Core.Fertilizing.Message.YieldUnitIdRequiredMessage" },
            Keys(new FertilizingRule().CheckFertiPlots(new FertiPlotCollection { meadow, lorraine }, shouldCheckDates: false)));
    }

    [Fact]
    public void Meadow_farming_modes_share_the_objective_yield_and_each_needs_a_use_coefficient_and_a_yield()
    {
        Guid pastured = Guid.NewGuid();
        FertiPlot meadow = NewFertiPlot(FertiMainFormulaCode.F_X_CAUPrairie);
        meadow.FertiPlotDescription.ObjectiveYield = 8m;
        var mown = new MeadowFarmingMode { MeadowFarmingModeAppCoeffUseId = Guid.NewGuid(), MeadowFarmingModeYieldRate = 25m };
        var grazed = new MeadowFarmingMode { MeadowFarmingModeAppCoeffUseId = pastured };
        var other = new MeadowFarmingMode { MeadowFarmingModeAppCoeffUseId = Guid.NewGuid() };
        meadow.FertiPlotDescription.MeadowFarmingModes = new MeadowFarmingModeCollection { mown, grazed, other };

        // The objective is 8 and the unit converts by 1000. A mode with a rate of 25 gets 8 × 25 /
        // 100 = 2. The mode whose use id is in the pastured list takes the whole objective, 8, at
        // rate 100. Any other mode is set to 0 and 0.
        FertilizingRule.UpdateGroupedMeadowFarmingYield(new FertiPlotCollection { meadow }, new LookupUnit { Conversion = 1000m }, new[] { pastured });

        Assert.Equal((2m, 25m), (mown.MeadowFarmingModeYield, mown.MeadowFarmingModeYieldRate));
        Assert.Equal((8m, 100m), (grazed.MeadowFarmingModeYield, grazed.MeadowFarmingModeYieldRate));
        Assert.Equal((0m, 0m), (other.MeadowFarmingModeYield, other.MeadowFarmingModeYieldRate));
        // Positions here start at 1: position 2 is the grazed mode, and position 4 is past the
        // three modes, so it gives null.
        Assert.Same(grazed, FertilizingRule.GetMeadowFarmingMode(meadow.FertiPlotDescription.MeadowFarmingModes, 2));
        Assert.Null(FertilizingRule.GetMeadowFarmingMode(meadow.FertiPlotDescription.MeadowFarmingModes, 4));

        // 2 + 8 + 0 is not the 8 of the objective: each mode's yield is flagged.
        Assert.Equal(3, FertilizingRule.CheckMeadowFarmingModeYields(meadow, 1000m).AllViolations().Count());
        // A bare mode lacks both the use coefficient and the yield input.
        Assert.Equal(
            new[] { "Core.Fertilizing.Message.MeadowFarmingModeAppCoeffUseRequiredMessage", "Core.Fertilizing.Message.MeadowFarmingModeYieldInputErrorMessage" },
            Keys(FertilizingRule.CheckMeadowFarmingMode(new MeadowFarmingMode())));
    }

    [Fact]
    public void A_group_edit_starts_from_the_first_plot_and_sets_only_the_values_entered_on_it()
    {
        FertiPlot first = ConsistentPlot();
        first.FertiPlotDescription.CropId = Guid.NewGuid();
        first.FertiPlotDescription.FertiPlotPluvio.PluvioNovember = 80m;
        FertiPlot second = ConsistentPlot();
        second.FertiPlotDescription.FertiPlotPluvio.PluvioNovember = 60m;
        second.OADDescription = new OADDescription();
        var group = new FertiPlotCollection { first, second };

        // The template takes the first plot's id, crop and year, and always has four residue
        // analysis entries indexed 1 to 4.
        FertiPlot template = FertilizingRule.InitializeGroupedFertiPlot(group);
        Assert.Equal((first.Id, first.FertiPlotDescription.CropId, 2024), (template.Id, template.FertiPlotDescription.CropId, template.FertiPlotDescription.HarvestYearCode));
        Assert.Equal(new int?[] { 1, 2, 3, 4 }, template.FertiPlotDescription.ResiduAnalysisDatas.Select(r => r.Index));

        template.FertiPlotDescription.FertiPlotPluvio.PluvioOctober = 50m;
        template.FertiPlotDescription.IsIrrigated = true;
        template.OADDescription.OADFertilizingId = Guid.NewGuid();
        // The full fertilizing right lets the template's edits spread to every plot. The Read
        // right given for OAD keeps the tool id from being copied.
        FertilizingRule.UpdateGroupedFertiPlots(group, template, RightType.ActivationAndConfiguration, RightType.Read, new List<LookupCrop>(), new List<LookupFertiCrop>(), out List<Guid> cropChanged);

        // Setting a rainfall value also changes the source of every plot's pluvio data to RMT.
        Assert.All(group, fp => Assert.Equal((50m, true, PluvioDataSourceKind.RMT), (fp.FertiPlotDescription.FertiPlotPluvio.PluvioOctober, fp.FertiPlotDescription.IsIrrigated, fp.FertiPlotDescription.FertiPlotPluvio.DataSourceKind)));
        // November was copied from the first plot, not entered on the template, so each plot keeps
        // its own value.
        Assert.Equal(new decimal?[] { 80m, 60m }, group.Select(fp => fp.FertiPlotDescription.FertiPlotPluvio.PluvioNovember));
        // Without the OAD right the tool is not copied.
        Assert.Null(second.OADDescription.OADFertilizingId);
    }

    [Fact]
    public void Only_the_elements_whose_method_changed_are_recorded_on_the_plot_change()
    {
        Plot NewPlot(Guid nMethod)
        {
            var plot = new Plot { Id = Guid.NewGuid() };
            // Every element gets an initialised result first, so HasPlotResult is true and each
            // method id starts out the same on both plots.
            foreach (FertiElements element in FertilizingHelper.GetAllFertiElements())
                FertilizingRule.SetPlotResult(element, plot, FertilizingRule.InitPlotResult(element, plot));
            plot.PlotDescription.PlotNResult.FertiMethodId = nMethod;
            return plot;
        }
        Plot reference = NewPlot(Guid.NewGuid());
        Plot plot = NewPlot(Guid.NewGuid());
        Assert.True(FertilizingRule.HasPlotResult(plot));

        // Only the N method differs from the reference, so the P, K, MG, S and CaO method ids are
        // left null in the change record.
        FertilizingRule.VerifyPlotMethodChanges(plot, reference);
        var changes = new PlotChanges();
        FertilizingRule.UpdatePlotChangeMethods(changes, new[] { plot });

        PlotChange change = changes.Get(plot.Id);
        Assert.Equal(plot.PlotDescription.PlotNResult.FertiMethodId, change.NMethodId);
        Assert.Equal(new Guid?[] { null, null, null, null, null }, new[] { change.PMethodId, change.KMethodId, change.MGMethodId, change.SMethodId, change.CaOMethodId });
    }

    [Fact]
    public void A_cut_plot_gets_a_copy_of_the_fertilizing_plot_with_new_ids_on_the_new_plot()
    {
        FertiPlot source = ConsistentPlot();
        source.OADDescription = new OADDescription { Id = Guid.NewGuid(), OADCode = "FS" };
        source.FertiPlotDescription.FertiPlotNResult.DoseBeforeIntake = 120m;
        var newPlot = new Plot { Id = Guid.NewGuid(), PlotDescription = new PlotDescription { SupportId = Guid.NewGuid() } };

        // The copy gets new ids for itself and its OAD description. It takes the plot id and
        // support id from the new plot, and keeps the source's results and dates.
        FertiPlot copy = FertilizingRule.GenerateFertiPlotFromCuttedPlot(source, newPlot);

        Assert.NotEqual(source.Id, copy.Id);
        Assert.NotEqual(source.OADDescription.Id, copy.OADDescription.Id);
        Assert.Equal((newPlot.Id, newPlot.PlotDescription.SupportId), (copy.FertiPlotDescription.PlotId, copy.FertiPlotDescription.PlotSupportId));
        Assert.Equal((120m, "FS", source.FertiPlotDescription.HarvestingDate), (copy.FertiPlotDescription.FertiPlotNResult.DoseBeforeIntake, copy.OADDescription.OADCode, copy.FertiPlotDescription.HarvestingDate));
        // The description is a new object, so later edits to the copy do not reach the source.
        Assert.NotSame(source.FertiPlotDescription, copy.FertiPlotDescription);
        Assert.Equal(Guid.Empty, source.FertiPlotDescription.PlotId);
    }

    [Fact]
    public void Fertilizing_actions_are_generated_only_on_an_open_advice_and_at_least_one_is_needed()
    {
        // An advice whose IsClosed is 1 is refused even when actions are present. An open advice
        // with an empty collection is refused as having nothing to generate.
        Assert.Equal(new[] { "Core.Fertilizing.InputFertiForm.AdviceClosedMessage" }, Keys(FertilizingRule.CheckGenerateFertilizingActions(new AdviceEntity { IsClosed = 1 }, new ActionCollection { new ActionEntity() })));
        Assert.Equal(new[] { "Core.Fertilizing.InputFertiForm.NoActionGenerated" }, Keys(FertilizingRule.CheckGenerateFertilizingActions(new AdviceEntity(), new ActionCollection())));
        Assert.Empty(Keys(FertilizingRule.CheckGenerateFertilizingActions(new AdviceEntity(), new ActionCollection { new ActionEntity() })));
    }

    [Fact]
    public void Wheat_on_wheat_organic_quantities_and_irrigation_bounds()
    {
        // The result is a short flag, 0 or 1. Only the first pair gives 1; a null previous crop,
        // or swapped codes, gives 0.
        Assert.Equal((short)1, FertilizingRule.IsWheatOnWheat("BTH", "OH"));
        Assert.Equal((short)0, FertilizingRule.IsWheatOnWheat("BTH", null));
        Assert.Equal((short)0, FertilizingRule.IsWheatOnWheat("MAIS", "BTH"));

        Assert.Equal(7.5m, FertilizingRule.ComputeElementQuantityFromOrganicfertilizer(30m, 5m, 10m, 50m));
        // A third argument of 0 gives 0 instead of a division error.
        Assert.Equal(0m, FertilizingRule.ComputeElementQuantityFromOrganicfertilizer(30m, 5m, 0m, 50m));

        // The bounds hold only with the full right; then a value is required, from 0 to the maximum.
        Assert.True(FertilizingRule.CheckIrrigationValue(RightType.Read, -5m, 100m));
        // The maximum itself is accepted, while 100.5 and a null value are refused.
        Assert.True(FertilizingRule.CheckIrrigationValue(RightType.ActivationAndConfiguration, 100m, 100m));
        Assert.False(FertilizingRule.CheckIrrigationValue(RightType.ActivationAndConfiguration, 100.5m, 100m));
        Assert.False(FertilizingRule.CheckIrrigationValue(RightType.ActivationAndConfiguration, null, 100m));
    }
}
