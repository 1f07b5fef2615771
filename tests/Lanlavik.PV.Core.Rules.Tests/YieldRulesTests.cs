/*
 * Checks how the average yield is taken from a plot's yield history. With five values, the lowest
 * and highest are dropped and also returned; with fewer, a plain mean is taken.
 */
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot;
using Xunit;

namespace Lanlavik.PV.Core.Rules.Tests;

/// <summary>The plot yield rules (006/Parcels/Plot): the average yield of a plot's history.</summary>
public class YieldRulesTests
{
    [Fact]
    public void A_complete_history_drops_the_lowest_and_highest_of_the_five_recent_years()
    {
        // The five recent years hold 40 to 80; year minus six holds 500 but is left out, since the
        // recent years are complete.
        var history = new PlotYieldHistory { YieldMinusOne = 40, YieldMinusTwo = 50, YieldMinusThree = 60, YieldMinusFour = 70, YieldMinusFive = 80, YieldMinusSix = 500 };

        decimal? average = YieldHelper.ComputeAverageYield(history, out decimal? min, out decimal? max);

        // Dropping 40 and 80 leaves (50 + 60 + 70) / 3 = 60.
        Assert.Equal(60m, average);
        Assert.Equal(40m, min);
        Assert.Equal(80m, max);
        Assert.True(YieldRule.IsYieldHistoryEnough(history));
        Assert.False(YieldRule.IsYieldMinusSixUsedForCalcul(history));
    }

    [Fact]
    public void Year_minus_six_stands_in_for_one_missing_recent_year()
    {
        // Year minus five is missing, so year minus six (100) takes its place.
        var history = new PlotYieldHistory { YieldMinusOne = 40, YieldMinusTwo = 50, YieldMinusThree = 60, YieldMinusFour = 70, YieldMinusSix = 100 };

        decimal? average = YieldHelper.ComputeAverageYield(history, out decimal? min, out decimal? max);

        // From 40, 50, 60, 70 and 100, dropping 40 and 100 leaves a mean of 60.
        Assert.Equal(60m, average);
        Assert.Equal((40m, 100m), (min.Value, max.Value));
        Assert.True(YieldRule.IsYieldMinusSixUsedForCalcul(history));
    }

    [Fact]
    public void A_short_history_gives_a_plain_mean_and_an_empty_one_none()
    {
        // Two values give their plain mean, 60, with no minimum or maximum, and the history is
        // judged not enough.
        var history = new PlotYieldHistory { YieldMinusTwo = 50, YieldMinusFive = 70 };

        Assert.Equal(60m, YieldHelper.ComputeAverageYield(history, out decimal? min, out decimal? max));
        Assert.Null(min);
        Assert.Null(max);
        Assert.False(YieldRule.IsYieldHistoryEnough(history));
        // An empty history gives no average.
        Assert.Null(YieldHelper.ComputeAverageYield(new PlotYieldHistory(), out _, out _));
    }
}
