/*
 * Tests CompleteRealizedMatcher, which decides whether a planned action corresponds to the single
 * realized action in Realizeds. It compares operations by their kind through the Operations lookup
 * and applies ThirdId as an extra filter. Make builds an action on one plot with a fixed year and
 * farm group, so each case changes only one field. AreAssociable is the looser static test, and it
 * ignores date, plot and operation.
 */
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Core.Action;
using Xunit;
using PVAction = Lanlavik.PV.Common.Action.Action;

namespace Lanlavik.PV.Core.Rules.Tests;

/// <summary>Matching of realized actions with a planned or advised one (006/Action/CompleteRealizedMatcher).</summary>
public class CompleteRealizedMatcherTests
{
    /// <summary>
    /// Year and Group are the defaults every built action receives; Other is a plot that the
    /// realized action never uses.
    /// </summary>
    private static readonly Guid Year = Guid.NewGuid(), Group = Guid.NewGuid(), Plot = Guid.NewGuid(), Other = Guid.NewGuid();
    private static readonly Guid Spraying = Guid.NewGuid(), OtherSpraying = Guid.NewGuid(), Sowing = Guid.NewGuid();

    /// <summary>
    /// Spraying and OtherSpraying are different operations of the same Treatment kind, while Sowing
    /// is another kind, so a match depends on the kind rather than the operation id.
    /// </summary>
    private static readonly Dictionary<Guid, LookupOperation> Operations = new()
    {
        [Spraying] = new LookupOperation { Id = Spraying, OperationKindId = (int)OperationKinds.Treatment },
        [OtherSpraying] = new LookupOperation { Id = OtherSpraying, OperationKindId = (int)OperationKinds.Treatment },
        [Sowing] = new LookupOperation { Id = Sowing, OperationKindId = (int)OperationKinds.Sowing },
    };

    private static PVAction Make(ActionStatuses status, DateTime date, Guid operation, Guid plot, Guid? year = null)
    {
        var action = new PVAction { ActionPlots = new ActionPlotCollection { new ActionPlot { PlotId = plot } } };
        action.ActionDescription.ActionStatusId = (int)status;
        action.ActionDescription.HarvestYearId = year ?? Year;
        action.ActionDescription.FarmGroupId = Group;
        action.ActionDescription.OperationId = operation;
        action.ActionDescription.StartingDate = date;
        return action;
    }

    /// <summary>
    /// The only realized action is a spraying on Plot in the default year; a planned action is
    /// matched against it, with an optional ThirdId on the matcher.
    /// </summary>
    private static bool Match(PVAction planned, Guid? thirdId = null) => new CompleteRealizedMatcher
    {
        Realizeds = new[] { Make(ActionStatuses.Realized, new DateTime(2025, 4, 20), Spraying, Plot) },
        Operations = Operations,
        ThirdId = thirdId,
    }.Match(planned);

    [Fact]
    public void A_plan_matches_a_realized_action_of_the_same_kind_on_a_shared_plot_within_a_fortnight()
    {
        // Exactly 15 days before and 15 days after the realized date both match, and the first
        // does so with a different operation of the same kind.
        Assert.True(Match(Make(ActionStatuses.Planned, new DateTime(2025, 4, 5), OtherSpraying, Plot)));
        Assert.True(Match(Make(ActionStatuses.Planned, new DateTime(2025, 5, 5), Spraying, Plot)));
    }

    [Fact]
    public void Another_date_plot_operation_kind_harvest_year_or_third_does_not_match()
    {
        // Sixteen days before or after falls outside, so the window is 15 days on each side, ends
        // included.
        Assert.False(Match(Make(ActionStatuses.Planned, new DateTime(2025, 4, 4), Spraying, Plot)));
        Assert.False(Match(Make(ActionStatuses.Planned, new DateTime(2025, 5, 6), Spraying, Plot)));
        Assert.False(Match(Make(ActionStatuses.Planned, new DateTime(2025, 4, 20), Spraying, Other)));
        Assert.False(Match(Make(ActionStatuses.Planned, new DateTime(2025, 4, 20), Sowing, Plot)));
        // Another harvest year, or a ThirdId set on the matcher, each refuses a plan that is
        // otherwise identical to the realized action.
        Assert.False(Match(Make(ActionStatuses.Planned, new DateTime(2025, 4, 20), Spraying, Plot, Guid.NewGuid())));
        Assert.False(Match(Make(ActionStatuses.Planned, new DateTime(2025, 4, 20), Spraying, Plot), Guid.NewGuid()));
    }

    [Fact]
    public void AreAssociable_accepts_any_plan_or_advice_of_the_harvest_year_and_farm_group()
    {
        var realized = Make(ActionStatuses.Realized, new DateTime(2025, 4, 20), Spraying, Plot);

        // An advice with another date, operation kind and plot is still associable, while a change
        // of harvest year alone is refused.
        Assert.True(CompleteRealizedMatcher.AreAssociable(realized, Make(ActionStatuses.Advised, new DateTime(2025, 9, 1), Sowing, Other)));
        Assert.False(CompleteRealizedMatcher.AreAssociable(realized, Make(ActionStatuses.Advised, new DateTime(2025, 4, 20), Spraying, Plot, Guid.NewGuid())));
    }
}
