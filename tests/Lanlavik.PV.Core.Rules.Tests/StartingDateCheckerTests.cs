/*
 * Checks the rule that an action may start no later than 30 days after the earliest harvest of its
 * plots. A helper wires an in-memory crop list, with wheat as annual and vine as perennial, into
 * the checker, runs Execute and reads Result. Perennial plots are left out of the earliest
 * harvest, and advised actions take the fertilizing plan's harvest date.
 */
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Action;
using Xunit;

namespace Lanlavik.PV.Core.Rules.Tests;

/// <summary>The starting date check of an action (006/Action): an action may start at most 30 days after the plots' earliest harvest.</summary>
public class StartingDateCheckerTests
{
    /// <summary>
    /// An in-memory crop provider that returns the crops whose id is among those asked for.
    /// </summary>
    private sealed class Crops : ICropProvider
    {
        public List<LookupCrop> All { get; } = new();

        public IEnumerable<LookupCrop> GetCrops(IEnumerable<Guid> cropIds) => All.Where(c => cropIds.Contains(c.Id));
    }

    /// <summary>
    /// Crop ids shared by every test, so the plots and the provider refer to the same crops.
    /// </summary>
    private static readonly Guid Wheat = Guid.NewGuid(), Vine = Guid.NewGuid();

    private static bool Check(ActionStatuses status, DateTime start, params LookupPlot[] plots)
    {
        var crops = new Crops();
        crops.All.Add(new LookupCrop { Id = Wheat });
        crops.All.Add(new LookupCrop { Id = Vine, IsPerennial = 1 });
        var checker = new StartingDateChecker { ActionStatus = status, StartingDate = start, Plots = plots, CropProvider = crops };
        // Result holds the outcome only after Execute has run.
        checker.Execute();
        return checker.Result;
    }

    [Fact]
    public void An_action_may_start_up_to_30_days_after_the_earliest_harvest_of_its_annual_plots()
    {
        // One plot has an actual harvest date and the other only an estimated one; the vine plot's
        // much earlier date would become the earliest if perennial plots counted.
        var early = new LookupPlot { CropId = Wheat, HarvestingDate = new DateTime(2025, 7, 1) };
        var late = new LookupPlot { CropId = Wheat, EstimatedHarvestDate = new DateTime(2025, 9, 1) };
        var vine = new LookupPlot { CropId = Vine, HarvestingDate = new DateTime(2025, 1, 1) };

        // The earliest harvest is 1 July, so 31 July, even at 18:00, still passes while 1 August
        // fails; the vine's January date is ignored.
        Assert.True(Check(ActionStatuses.Realized, new DateTime(2025, 7, 31, 18, 0, 0), early, late, vine));
        Assert.False(Check(ActionStatuses.Realized, new DateTime(2025, 8, 1), early, late, vine));
    }

    [Fact]
    public void Advised_actions_use_the_fertilizing_plan_date_and_perennial_only_plots_pass()
    {
        var plot = new LookupPlot { CropId = Wheat, HarvestingDate = new DateTime(2025, 7, 1) };
        // The fertilizing plan's harvest date, 1 September, differs from the plot's harvest date
        // of 1 July.
        plot.FertiDescription.HarvestingDate = new DateTime(2025, 9, 1);

        // An advised action counts from 1 September, so 20 September passes; a realized action
        // counts from 1 July and fails.
        Assert.True(Check(ActionStatuses.Advised, new DateTime(2025, 9, 20), plot));
        Assert.False(Check(ActionStatuses.Realized, new DateTime(2025, 9, 20), plot));
        // A plot list made only of perennial plots passes whatever the starting date.
        Assert.True(Check(ActionStatuses.Realized, new DateTime(2030, 1, 1), new LookupPlot { CropId = Vine, HarvestingDate = new DateTime(2025, 1, 1) }));
    }

    [Fact]
    public void Plots_and_a_crop_provider_are_required()
    {
        // Without plots, Execute throws.
        Assert.Throws<InvalidOperationException>(() => new StartingDateChecker { CropProvider = new Crops() }.Execute());
        // Without a crop provider, Execute throws, even when the plot list is empty.
        Assert.Throws<InvalidOperationException>(() => new StartingDateChecker { Plots = Array.Empty<LookupPlot>() }.Execute());
    }
}
