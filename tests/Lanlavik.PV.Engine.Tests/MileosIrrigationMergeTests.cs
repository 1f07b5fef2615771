using Lanlavik.PV.Engine.Mileos;
using Lanlavik.PV.Engine.Mileos.Entities;
using Xunit;

namespace Lanlavik.PV.Engine.Tests;

/// <summary>
/// The irrigations the Mileos loader sends for a plot: those of one day that overlap become one, over both spans, with
/// the dose weighted by the worked surfaces (rounded up to 4 decimals) and the surfaces added; those that only touch stay apart.
/// </summary>
public class MileosIrrigationMergeTests
{
    private static readonly DateTime Day = new(2025, 6, 3);

    private static MileosIrrigation Irrigation(int beginHour, int endHour, double dose, decimal surface)
        => new() { BeginAt = Day.AddHours(beginHour), EndAt = Day.AddHours(endHour), WaterDose = dose, WorkedSurface = surface, DoseUnit = "mm" };

    [Fact]
    public void Overlapping_irrigations_become_one_with_a_surface_weighted_dose()
    {
        var merged = MileosLoader.MergeOverlappingIrrigations(new List<MileosIrrigation>
        {
            Irrigation(8, 12, 10, 2m),
            Irrigation(10, 14, 20, 3m),
            Irrigation(13, 15, 7, 1m) // overlaps the merged 8h-14h span: (16 x 5 + 7 x 1) / 6 = 14.5
        });

        MileosIrrigation only = Assert.Single(merged);
        Assert.Equal(Day.AddHours(8), only.BeginAt);
        Assert.Equal(Day.AddHours(15), only.EndAt);
        Assert.Equal(14.5, only.WaterDose);
        Assert.Equal(6m, only.WorkedSurface);
    }

    [Fact]
    public void A_weighted_dose_is_rounded_up_and_touching_irrigations_stay_apart()
    {
        var merged = MileosLoader.MergeOverlappingIrrigations(new List<MileosIrrigation>
        {
            Irrigation(6, 9, 10, 1m),
            Irrigation(7, 8, 11, 2m), // (10 + 22) / 3 = 10.6666... rounded up
            Irrigation(9, 11, 30, 1m) // begins when the first ends: no overlap
        });

        Assert.Equal(2, merged.Count);
        Assert.Equal(10.6667, merged[0].WaterDose);
        Assert.Equal((Day.AddHours(6), Day.AddHours(9)), (merged[0].BeginAt, merged[0].EndAt));
        Assert.Equal(30, merged[1].WaterDose);
        Assert.Equal(1m, merged[1].WorkedSurface);
    }
}
