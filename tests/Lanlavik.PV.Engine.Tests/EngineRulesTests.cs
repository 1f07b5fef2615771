using Lanlavik.PV.Engine.DataAccess.Economic.Margin.Common;
using Lanlavik.PV.Engine.DataAccess.PAC;
using Xunit;

namespace Lanlavik.PV.Engine.Tests;

/// <summary>Rules of the engine that run on values alone: the PAC exemption and the margin grid layout.</summary>
public class EngineRulesTests
{
    [Theory]
    [InlineData(false, 200000, 100, 160000, 0, true)]   // 80 % of the arable land in the listed crops
    [InlineData(false, 200000, 100, 100000, 80, true)]  // 80 % of the paid land in rice and pasture
    [InlineData(false, 90000, 100, 0, 0, true)]         // small arable surface
    [InlineData(true, 200000, 100, 0, 0, true)]         // fully organic
    [InlineData(false, 200000, 100, 100000, 50, false)]
    [InlineData(true, 0, 0, 0, 0, false)]               // no paid surface: never exempt
    public void PAC_exemption_follows_the_surface_shares(bool organic, int arable, int paid, int someCrops, int ricePasture, bool exempted)
    {
        Assert.Equal(exempted, PACAnnualAndPluriannualCriteriaRule.GetIsExempted(organic, arable, paid, someCrops, ricePasture));
    }

    [Fact]
    public void Margin_grid_pads_groups_so_none_straddles_two_rows()
    {
        var adder = new BlankAdder<string>
        {
            BlankItemParams = new BlankItemParams { ItemsCountPerRow = 4 },
            BlankItemCreator = () => "-",
            In = new List<string> { "a1", "a2", "a3", "b1", "b2", "c1", "c2", "c3", "c3", "c3", "d1" },
        };

        adder.Execute(s => s[0]);

        // a (3) fits; b (2) would overflow: blank; c (5) is wider than a row: fresh row, its tail (1) carries on; d follows it.
        Assert.Equal(new[] { "a1", "a2", "a3", "-", "b1", "b2", "-", "-", "c1", "c2", "c3", "c3", "c3", "d1" }, adder.Out);
    }
}
