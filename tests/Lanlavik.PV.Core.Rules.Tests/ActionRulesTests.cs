/*
 * Tests the action rules and the action helper on actions built by ActionOn. ActionOn gives every
 * test the same start: a 90-minute, 600 l action with one supply whose per-plot quantities follow
 * the given plots. The tests split actions into copies by plot groups, remove a plot and check how
 * quantities are spread again, run the required-field, time and filter-date checks, cut oversized
 * actions against plot and size thresholds, convert fertilizer doses and ratios, and round
 * dispatched quantities and weighted persistences. Each test builds fresh actions, because
 * DeleteActionSupports changes the action it is given.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Action.Support;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Core.Action;
using Xunit;
using PVAction = Lanlavik.PV.Common.Action.Action;

namespace Lanlavik.PV.Core.Rules.Tests;

/// <summary>
/// The action rules (006/Action/ActionRule, ActionHelper): an action split over groups of plots, plots removed from
/// actions, the required fields, times and filter dates, the size thresholds and the fertilizer doses.
/// </summary>
public class ActionRulesTests
{
    /// <summary>
    /// Plot ids shared by the tests. They are random on each run, so the tests only compare them
    /// with each other.
    /// </summary>
    private static readonly Guid P1 = Guid.NewGuid(), P2 = Guid.NewGuid(), P3 = Guid.NewGuid();

    /// <summary>
    /// Gathers every violation's message key and sorts it ordinally, so the expected keys can be
    /// listed alphabetically whatever order the rule reports them in.
    /// </summary>
    private static string[] Keys(BusinessResult result) => result.AllViolations().Select(v => v.Message).OrderBy(k => k, StringComparer.Ordinal).ToArray();

    /// <summary>An action of 90 minutes and 600 l of drench on the plots, with one supply of the given quantity per plot.</summary>
    private static PVAction ActionOn(ActionStatuses status, params (Guid PlotId, decimal Surface, decimal Quantity)[] plots)
    {
        // ActionWeather is set so that the split test can show the copies drop it.
        // ActionDescription is read below without being set, so PVAction must provide one by
        // itself.
        var action = new PVAction { Id = Guid.NewGuid(), ActionPlots = new ActionPlotCollection(), ActionWeather = new ActionWeather() };
        action.ActionDescription.ActionStatusId = (int)status;
        action.ActionDescription.OperationId = Guid.NewGuid();
        action.ActionDescription.StartingDate = new DateTime(2025, 3, 10);
        action.ActionDescription.Duration = 90;
        action.ActionDescription.DrenchVolume = 600m;
        // The action has one supply. Each plot gets its own support id, which ties its ActionPlot
        // to its ActionSupportSupply quantity, so plot order and supply-entry order stay the same.
        var supply = new ActionSupply { ActionId = action.Id, ProdFactId = Guid.NewGuid() };
        foreach (var (plotId, surface, quantity) in plots)
        {
            var supportId = Guid.NewGuid();
            action.ActionPlots.Add(new ActionPlot { ActionId = action.Id, PlotId = plotId, SupportId = supportId, WorkedSurface = surface });
            supply.ActionSupportProdFacts.Add(new ActionSupportSupply { SupportId = supportId, ProdFactId = supply.ProdFactId, Quantity = quantity, Persistence = 14 });
        }
        action.ActionSupplies.Add(supply);
        return action;
    }

    /// <summary>
    /// Reads the first supply's per-support quantities in plot order.
    /// </summary>
    private static decimal[] Quantities(PVAction action) => action.ActionSupplies[0].ActionSupportProdFacts.Select(s => s.Quantity).ToArray();

    [Fact]
    public void An_advised_action_split_by_plot_groups_gives_planned_copies_sharing_its_duration_and_drench_by_surface()
    {
        var advised = ActionOn(ActionStatuses.Advised, (P1, 1m, 10m), (P2, 2m, 20m), (P3, 3m, 30m));

        // There are six hectares in all. P1's 1 ha gets 90 × 1/6 = 15 minutes and 600 × 1/6 = 100
        // l. P2 and P3 together hold 5 ha and get 75 minutes and 500 l.
        var copies = ActionHelper.SplitAction(advised, new[] { new List<Guid> { P1 }, new List<Guid> { P2, P3 } }, ActionStatuses.Planned);

        Assert.Equal(2, copies.Count);
        Assert.Equal(new[] { P1 }, copies[0].ActionPlots.Select(p => p.PlotId));
        Assert.Equal(new[] { P2, P3 }, copies[1].ActionPlots.Select(p => p.PlotId));
        Assert.Equal(new[] { 10m }, Quantities(copies[0]));
        Assert.Equal(new[] { 20m, 30m }, Quantities(copies[1]));
        Assert.Equal<(int?, decimal?)>((15, 100m), (copies[0].ActionDescription.Duration, copies[0].ActionDescription.DrenchVolume));
        Assert.Equal<(int?, decimal?)>((75, 500m), (copies[1].ActionDescription.Duration, copies[1].ActionDescription.DrenchVolume));
        // Each copy is a new action with its own id, and its plots point to that id. Weather and
        // supply persistences are not carried over.
        Assert.All(copies, copy =>
        {
            Assert.Equal((int)ActionStatuses.Planned, copy.ActionDescription.ActionStatusId);
            Assert.NotEqual(advised.Id, copy.Id);
            Assert.All(copy.ActionPlots, p => Assert.Equal(copy.Id, p.ActionId));
            Assert.Null(copy.ActionWeather);
            Assert.All(copy.ActionSupplies[0].ActionSupportProdFacts, s => Assert.Null(s.Persistence));
        });
        // The source action is left whole.
        Assert.Equal(3, advised.ActionPlots.Count);
        // The source still has a persistence of 14. This shows the copies cleared persistence on
        // their own entries and not on entries they share with the source.
        Assert.Equal(14, advised.ActionSupplies[0].ActionSupportProdFacts[0].Persistence);
    }

    [Fact]
    public void Only_an_advised_action_takes_the_new_status_and_a_single_plot_keeps_the_whole_duration()
    {
        var realized = ActionOn(ActionStatuses.Realized, (P1, 1m, 10m), (P2, 3m, 30m));
        // P2 holds 3 of the 4 ha: 90 × 3/4 = 67.5, which the test expects as 68. The copy stays
        // Realized, because only an Advised source takes the new status.
        var copies = ActionHelper.SplitAction(realized, new[] { new List<Guid> { P2 } }, ActionStatuses.Planned);
        Assert.Equal((int)ActionStatuses.Realized, copies[0].ActionDescription.ActionStatusId);
        Assert.Equal(68, copies[0].ActionDescription.Duration);

        // A one-plot action keeps its whole 90 minutes, even for a plot id it does not hold.
        Assert.Equal(90, ActionHelper.CalculateActionDuration(ActionOn(ActionStatuses.Realized, (P1, 1m, 10m)), new[] { Guid.NewGuid() }));
        // When the second argument is zero, the intake dose is 0.
        Assert.Equal(0m, ActionHelper.CalculateSupplyIntakeDose(50m, 0m));
    }

    [Fact]
    public void Removing_a_plot_spreads_a_uniform_quantity_again_unless_its_yield_is_kept_or_it_differs_by_plot()
    {
        static decimal[] RemoveFirstPlot(PVAction action, DeleteKinds kind, short yieldKept)
        {
            // Deletes the first plot's support from a one-action collection. The action is changed
            // in place, so its plot count goes from three to two. IsSupplyYieldKept is a short,
            // used here as 0 or 1.
            new ActionRule().DeleteActionSupports(new ActionCollection { action }, new List<Guid> { action.ActionPlots[0].SupportId }, kind, new ActionDomainSettings { IsSupplyYieldKept = yieldKept });
            Assert.Equal(2, action.ActionPlots.Count);
            return Quantities(action);
        }

        // 10 per ha on 1, 2 and 3 ha: the 60 are spread on the 5 ha left.
        Assert.Equal(new[] { 24m, 36m }, RemoveFirstPlot(ActionOn(ActionStatuses.Realized, (P1, 1m, 10m), (P2, 2m, 20m), (P3, 3m, 30m)), DeleteKinds.DetailedPropagation, 0));
        // When the supply yield is kept (1), the remaining quantities stay at 20 and 30.
        Assert.Equal(new[] { 20m, 30m }, RemoveFirstPlot(ActionOn(ActionStatuses.Realized, (P1, 1m, 10m), (P2, 2m, 20m), (P3, 3m, 30m)), DeleteKinds.DetailedPropagation, 1));
        // Deleting by support id does not spread the quantities again either, even when the yield
        // is not kept.
        Assert.Equal(new[] { 20m, 30m }, RemoveFirstPlot(ActionOn(ActionStatuses.Realized, (P1, 1m, 10m), (P2, 2m, 20m), (P3, 3m, 30m)), DeleteKinds.SupportId, 0));
        // Entered plot by plot (20 per ha on P2): the quantities left stay as they are.
        Assert.Equal(new[] { 40m, 30m }, RemoveFirstPlot(ActionOn(ActionStatuses.Realized, (P1, 1m, 10m), (P2, 2m, 40m), (P3, 3m, 30m)), DeleteKinds.DetailedPropagation, 0));
    }

    [Fact]
    public void An_action_needs_an_operation_dates_a_status_and_plots_with_a_surface_and_ends_after_it_starts()
    {
        // This action has one plot with no support id and no worked surface, and no status,
        // operation or starting date. Its ending date is DateTime.MinValue, which the rule treats
        // as missing, because EndingDateRequired is reported.
        var empty = new PVAction { ActionPlots = new ActionPlotCollection { new ActionPlot { PlotId = P1 } } };
        empty.ActionDescription.SupportKindId = (int)SupportKinds.Individual;
        empty.ActionDescription.EndingDate = DateTime.MinValue;
        var result = new BusinessResult();
        new ActionRule().CheckAction(empty, isEndingDateRequiredField: true, result);
        Assert.Equal(
            new[]
            {
                "Core.Action.Message.ActionPlotRequiredWorkedSurface",
                "Core.Action.Message.ActionStatusIdRequired",
                "Core.Action.Message.EndingDateRequired",
                "Core.Action.Message.OperationIdRequired",
                "Core.Action.Message.StartingDateRequired",
                "Core.Action.Message.SupportIdRequired",
            },
            Keys(result));

        var noDate = ActionOn(ActionStatuses.Planned, (P1, 1m, 10m));
        noDate.ActionDescription.StartingDate = null;
        result = new BusinessResult();
        // Here there is no starting date and the ending date is not required. The rule then
        // reports only the general DateRequired key, not StartingDateRequired.
        new ActionRule().CheckAction(noDate, isEndingDateRequiredField: false, result);
        Assert.Equal(new[] { "Core.Action.Message.DateRequired" }, Keys(result));

        var endsBefore = ActionOn(ActionStatuses.Planned, (P1, 1m, 10m));
        // This ending date is the day before the starting date.
        endsBefore.ActionDescription.EndingDate = new DateTime(2025, 3, 9);
        result = new BusinessResult();
        new ActionRule().CheckAction(endsBefore, isEndingDateRequiredField: true, result);
        Assert.Equal(new[] { "Core.Action.Message.ErrorEndingDate" }, Keys(result));
    }

    [Fact]
    public void Times_are_minutes_of_a_day_and_on_one_day_the_start_comes_first_as_filter_dates_do()
    {
        // Sets the start and finish times, in minutes from midnight, on a one-plot action, along
        // with the given ending date. It returns the keys from the static time check.
        static string[] Times(int? start, int? finish, DateTime ending)
        {
            var action = ActionOn(ActionStatuses.Realized, (P1, 1m, 10m));
            action.ActionDescription.StartTime = start;
            action.ActionDescription.FinishTime = finish;
            action.ActionDescription.EndingDate = ending;
            var result = new BusinessResult();
            ActionRule.CheckActionTimes(action, result);
            return Keys(result);
        }

        var sameDay = new DateTime(2025, 3, 10);
        // Both 1440 and -1 fall outside a day's 0 to 1439 minutes. Only one ActionTimeError comes
        // back, not one for each bad time.
        Assert.Equal(new[] { "Core.Action.Message.ActionTimeError" }, Times(1440, -1, sameDay));
        // A finish of 1440 is enough on its own to be rejected.
        Assert.Equal(new[] { "Core.Action.Message.ActionTimeError" }, Times(600, 1440, sameDay));
        // Finishing an hour before the start on the same day raises both ordering messages, one
        // for each side.
        Assert.Equal(
            new[] { "Core.Action.Message.ActionFinishTimeGreatherThanStartTimeError", "Core.Action.Message.ActionStartTimeGreatherThanFinishTimeError" },
            Times(600, 540, sameDay));
        // The same times are accepted when the action ends the next day.
        Assert.Empty(Times(600, 540, sameDay.AddDays(1)));
        // The day's bounds, 0 and 1439, are both valid.
        Assert.Empty(Times(0, 1439, sameDay));

        var filter = new BusinessResult();
        // An ending filter date one day before the starting one is reported with the same message
        // twice.
        new ActionRule().CheckActionFilterSettings(new ActionFilterSettings { StartingFilterDate = sameDay, EndingFilterDate = sameDay.AddDays(-1) }, filter);
        Assert.Equal(2, filter.AllViolations().Count(v => v.Message == "Core.Action.Message.ActionFilterDatesError"));
    }

    [Fact]
    public void An_action_beyond_the_thresholds_is_cut_by_plots_then_by_size_and_one_too_big_still_is_reported()
    {
        // Five 1 ha plots with a quantity of 1 each, all on one supply.
        static PVAction FivePlots() => ActionOn(ActionStatuses.Realized, (P1, 1m, 1m), (P2, 1m, 1m), (P3, 1m, 1m), (Guid.NewGuid(), 1m, 1m), (Guid.NewGuid(), 1m, 1m));

        // 2 plots at most: chunks of 2, 2 and 1 plots, each of size plots x (1 + 1 supply) within 4.
        var cut = ActionRule.RespectThreshold(new List<PVAction> { FivePlots() }, 2, 4, out var errors);
        Assert.Equal(new[] { 2, 2, 1 }, cut.Select(a => a.ActionPlots.Count));
        Assert.Empty(errors);
        // Each chunk keeps its supply entries matched to its own plots by support id, in the same
        // order.
        Assert.All(cut, a => Assert.Equal(a.ActionPlots.Select(p => p.SupportId), a.ActionSupplies[0].ActionSupportProdFacts.Select(s => s.SupportId)));

        // A size of 3 at most: the chunks of 2 plots are cut again by 2 / (1 + 1 supply).
        Assert.Equal(new[] { 1, 1, 1, 1, 1 }, ActionRule.RespectThreshold(new List<PVAction> { FivePlots() }, 2, 3, out errors).Select(a => a.ActionPlots.Count));

        // A size of 1 at most cannot be met: the chunks are dropped and their ids returned.
        Assert.Empty(ActionRule.RespectThreshold(new List<PVAction> { FivePlots() }, 2, 1, out errors));
        Assert.Equal(5, errors.Count);

        // A plot budget that divides down to 0 cannot cut the chunks again: they are dropped and their ids returned too.
        Assert.Empty(ActionRule.RespectThreshold(new List<PVAction> { FivePlots() }, 1, 1, out errors));
        Assert.Equal(5, errors.Count);

        // Five plots, each counting 1 plus 1 supply, give a total size of 10. A threshold of 9
        // fails and 10 passes, so the size bound is inclusive.
        Assert.False(ActionRule.CheckSize(FivePlots(), new ActionDomainSettings { PlotCountThreshold = 5, ProdFactorCountThreshold = 1, TotalSizeThreshold = 9 }));
        Assert.True(ActionRule.CheckSize(FivePlots(), new ActionDomainSettings { PlotCountThreshold = 5, ProdFactorCountThreshold = 1, TotalSizeThreshold = 10 }));
    }

    [Fact]
    public void Chunks_cut_by_plots_each_get_their_own_share_of_the_drench_volume_and_duration()
    {
        var action = ActionOn(ActionStatuses.Realized, (P1, 1m, 1m), (P2, 1m, 1m), (P3, 1m, 1m), (Guid.NewGuid(), 1m, 1m), (Guid.NewGuid(), 1m, 1m));

        // 600 l and 90 minutes over 5 ha: chunks of 2, 2 and 1 ha get 2/5, 2/5 and 1/5 of each.
        var cut = ActionRule.RespectThreshold(new List<PVAction> { action }, 2, 4, out _);

        // The volume shares add back to 600 l and the duration shares to 90 minutes, so the cut
        // loses nothing.
        Assert.Equal(new[] { 240m, 240m, 120m }, cut.Select(a => a.ActionDescription.DrenchVolume));
        Assert.Equal(new int?[] { 36, 36, 18 }, cut.Select(a => a.ActionDescription.Duration));
    }

    [Fact]
    public void A_fertilizer_dose_is_ratio_times_content_per_hectare_and_the_ratio_is_read_back_from_it()
    {
        // SupplyCategories is declared in both 002 and 006 under one name: its Fertilizer (4) is reached through the property's type.
        static T FertilizerCategory<T>(T _) where T : struct, Enum => (T)Enum.ToObject(typeof(T), 4);
        // Builds a fertilizer lookup of the given kind whose only element content is N, placed in
        // the Fertilizer category.
        static LookupSupply Fertilizer(SupplyKinds kind, decimal n)
        {
            var supply = new LookupSupply
            {
                SupplyKindId = (int)kind,
                FertilizerComponentDataSet = new FertilizerComponentDataSet { Description = new FertilizerComponentDataSetDescription { N = n } },
            };
            supply.SupplyCategory = FertilizerCategory(supply.SupplyCategory);
            return supply;
        }
        // A conversion of 1 on both units keeps the units from scaling the doses.
        var unit = new LookupUnit { Conversion = 1m };
        var rule = new ActionRule();
        var mineral = Fertilizer(SupplyKinds.MineralFertilizer, 27m);

        // A ratio of 2 and an N content of 27 give 5400, a hundred times their product, for a
        // mineral fertilizer. GetActionRatio turns 5400 back into 2.
        Assert.Equal(5400m, rule.GetActionIntakeDose(FertiElements.N, 2m, null, null, null, mineral, unit, unit));
        Assert.Equal(2m, rule.GetActionRatio(FertiElements.N, 5400m, null, null, null, mineral, unit, unit));
        // Manure contents are per thousand.
        Assert.Equal(540m, rule.GetActionIntakeDose(FertiElements.N, 2m, null, null, null, Fertilizer(SupplyKinds.LiquidManure, 27m), unit, unit));
        // No content, a zero coefficient or no element: no dose.
        Assert.Null(rule.GetActionIntakeDose(FertiElements.N, 2m, null, null, null, Fertilizer(SupplyKinds.MineralFertilizer, 0m), unit, unit));
        // A zero in the third argument gives no dose at all, rather than a dose of zero.
        Assert.Null(rule.GetActionIntakeDose(FertiElements.N, 2m, 0m, null, null, mineral, unit, unit));
        Assert.Null(rule.GetActionIntakeDose(FertiElements.None, 2m, null, null, null, mineral, unit, unit));
        // Before winter: N only, before 15 January of the harvest year.
        Assert.Null(rule.GetActionIntakeDoseBeforeWinter(FertiElements.P, 2m, 0.5m, mineral, unit, unit));
        // The last hour of the day before the cutoff still counts as before winter. The cutoff day
        // itself, from midnight on, does not.
        Assert.True(ActionRule.ActionIsBeforeWinter(new DateTime(2025, 1, 14, 23, 0, 0), 2025));
        Assert.False(ActionRule.ActionIsBeforeWinter(new DateTime(2025, 1, 15), 2025));
    }

    [Fact]
    public void Quantities_are_spread_by_surface_with_the_rounding_left_on_the_largest_and_persistences_weighted_by_surface()
    {
        // 10 spread over three equal hectares gives 3.33 each at two decimals. The 0.01 left over
        // by rounding goes to the last entry, which becomes 3.34.
        Assert.Equal(new[] { 3.33m, 3.33m, 3.34m }, ActionRule.DispatchQuantity(10m, 3m, new[] { 1m, 1m, 1m }, 2));
        // With 1 and 2 ha, the first gets 3.33 and the larger one takes the remainder, 6.67, so
        // the total stays exactly 10.
        Assert.Equal(new[] { 3.33m, 6.67m }, ActionRule.DispatchQuantity(10m, 3m, new[] { 1m, 2m }, 2));

        Guid a = Guid.NewGuid(), b = Guid.NewGuid();
        var persistences = new[] { Tuple.Create(a, 10), Tuple.Create(b, 20) };
        // The persistences are weighted by surface: (10 × 2 + 20 × 3) / 5 = 16.
        Assert.Equal(16m, ActionRule.ComputeGlobalPersistence(persistences, new[] { Tuple.Create(a, 2m), Tuple.Create(b, 3m) }));
        // With no surfaces, the persistences are averaged plainly: (10 + 20) / 2 = 15.
        Assert.Equal(15m, ActionRule.ComputeGlobalPersistence(persistences, Array.Empty<Tuple<Guid, decimal>>()));
        // A zero persistence gives null, not 0.
        Assert.Null(ActionRule.ComputeGlobalPersistence(new[] { Tuple.Create(a, 0) }, new[] { Tuple.Create(a, 2m) }));
    }
}
