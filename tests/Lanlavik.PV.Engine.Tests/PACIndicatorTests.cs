/*
 * Sets a PACIndicatorCalc up with an arable surface and two in-memory IAE value sets, runs Execute
 * on an indicator whose read data holds an excluded surface, and checks the computed data. The
 * cultivated surface is the arable surface minus the excluded one. IAE_STA is weighted from the
 * STA values and left null when the IAE coefficient list is empty.
 */
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.PAC;
using Xunit;

namespace Lanlavik.PV.Engine.Tests;

/// <summary>PAC indicators of a farm computed on surfaces and IAE coefficients given beforehand (no database read).</summary>
public class PACIndicatorTests
{
    /// <summary>
    /// Each pair gets its kind id from its position, starting at 1, so the weightings the
    /// calculation applies per kind fall on the first, second and third pair.
    /// </summary>
    private static IaeCoefValue[] Iae(params (decimal value, decimal coefficient)[] items) =>
        items.Select((item, i) => new IaeCoefValue { IaeKindId = i + 1, Value = item.value, Coefficient = item.coefficient }).ToArray();

    [Fact]
    public void Indicator_gives_the_cultivated_arable_surface_and_the_weighted_IAE_surface_on_STA()
    {
        var calc = new PACIndicatorCalc
        {
            ArableSurface = 120m,
            // Ids 2 and 3 are prorated kinds, weighted 10000; id 1 weighs 1. Coefficients come from the farm table.
            QtyCoefIae = Iae((1m, 0.5m), (2m, 0.3m), (3m, 2m)),
            QtyCoefIaeSTA = Iae((4m, 9m), (5m, 9m), (6m, 9m)),
        };
        var indicator = new PACIndicator { ReadData = new PACIndicatorReadData { ExcludedCultivatedArableSurface = 20m } };

        calc.Execute(indicator);

        Assert.Equal(100m, indicator.CalcData.CultivatedArableSurface);
        // Each STA value goes with the coefficient of the same kind id: 4 x 0.5 + 5 x 0.3 x 10000
        // + 6 x 2 x 10000 = 2 + 15000 + 120000 = 135002.
        Assert.Equal(4m * 0.5m + 5m * 0.3m * 10000m + 6m * 2m * 10000m, indicator.CalcData.IAE_STA);
        Assert.True(calc.BR.IsSuccess);
    }

    [Fact]
    public void Without_IAE_coefficients_the_STA_indicator_is_not_computed()
    {
        var calc = new PACIndicatorCalc { ArableSurface = 10m, QtyCoefIae = [], QtyCoefIaeSTA = Iae((4m, 1m)) };
        var indicator = new PACIndicator { ReadData = new PACIndicatorReadData { ExcludedCultivatedArableSurface = 15m } };

        calc.Execute(indicator);

        Assert.Null(indicator.CalcData.IAE_STA);
        // Nothing clamps the difference: 10 - 15 gives -5 rather than 0.
        Assert.Equal(-5m, indicator.CalcData.CultivatedArableSurface);
    }
}
