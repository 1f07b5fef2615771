using System.Collections;
using System.Reflection;
using Lanlavik.Data;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.PV.Engine.Diagnosis.Phyto;
using Lanlavik.PV.Engine.Diagnosis.Phyto.ZtComputing;
using Lanlavik.PV.Engine.Diagnosis.ZntDiagnosis;
using NetTopologySuite.Geometries;
using Xunit;
using IcPolygon = Lanlavik.IC.Core.Geometries.Polygon;

namespace Lanlavik.PV.Engine.Tests;

/// <summary>
/// The buffer-zone (ZNT) diagnosis: the treatable area of a plot computed from its outline and the excluded areas of
/// the zones its products ask for, and the warnings written from the findings. The computer's loads are T-SQL (no
/// SQL Server here): the plots it would have loaded are put in its cache and its computing step is run on them.
/// </summary>
public class BufferZoneDiagnosisTests
{
    private static readonly Guid Aqua = Guid.NewGuid();
    private static readonly Guid Resident = Guid.NewGuid();
    private static readonly Guid OtherKind = Guid.NewGuid();

    private static IcPolygon Rect(double minX, double minY, double maxX, double maxY) =>
        new((NetTopologySuite.Geometries.Polygon)new GeometryFactory().ToGeometry(new Envelope(minX, maxX, minY, maxY)), "EPSG:2154");

    /// <summary>Puts a plot, as Execute loads it, in the computer's cache.</summary>
    private static void LoadPlot(Computer computer, Guid plotId, IcPolygon outline, Guid[] computedKinds, params (Guid kind, IcPolygon area)[] excluded)
    {
        Type plotType = typeof(Computer).GetNestedType("Plot", BindingFlags.NonPublic)!;
        Type zntType = typeof(Computer).GetNestedType("Znt", BindingFlags.NonPublic)!;
        object plot = Activator.CreateInstance(plotType, true)!;
        plotType.GetProperty("Id")!.SetValue(plot, plotId);
        plotType.GetProperty("Geometry")!.SetValue(plot, outline);
        foreach (Guid kind in computedKinds)
            ((HashSet<Guid>)plotType.GetProperty("ComputedZntKindIds")!.GetValue(plot)!).Add(kind);
        var areas = (IList)plotType.GetProperty("ExcludedAreas")!.GetValue(plot)!;
        foreach (var (kind, area) in excluded)
        {
            object znt = Activator.CreateInstance(zntType, true)!;
            zntType.GetProperty("ZntKindId")!.SetValue(znt, kind);
            zntType.GetProperty("Geometry")!.SetValue(znt, area);
            areas.Add(znt);
        }
        var plots = (IDictionary)typeof(Computer).GetField("_plots", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(computer)!;
        plots.Add(plotId, plot);
    }

    private static void ComputeZt(Computer computer, params PlotZt[] plots) =>
        typeof(Computer).GetMethod("ComputeZt", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(computer, new object[] { plots.ToList() });

    [Fact]
    public void Treatable_area_is_the_plot_less_the_union_of_its_requested_buffer_zones()
    {
        var computer = new Computer();
        Guid plotId = Guid.NewGuid();
        // A 100 x 100 plot; a 10 m water strip on its west side, a 10 m residents' strip on its north side (they
        // overlap on 10 x 10), a zone of a kind the products do not ask for, and a water strip half outside the plot.
        LoadPlot(computer, plotId, Rect(0, 0, 100, 100), new[] { Aqua, Resident, OtherKind },
            (Aqua, Rect(0, 0, 10, 100)), (Resident, Rect(0, 90, 100, 100)), (OtherKind, Rect(50, 0, 60, 100)), (Aqua, Rect(95, -20, 105, 20)));
        var plotZt = new PlotZt(plotId, Aqua, Resident);

        ComputeZt(computer, plotZt);

        Assert.Equal(10000 - 1000 - 900 - 5 * 20, plotZt.Zt, 6);
    }

    [Fact]
    public void Treatable_area_is_unknown_for_a_plot_not_loaded_or_with_a_zone_kind_not_computed()
    {
        var computer = new Computer();
        Guid plotId = Guid.NewGuid();
        LoadPlot(computer, plotId, Rect(0, 0, 100, 100), new[] { Aqua }, (Aqua, Rect(0, 0, 10, 100)));
        var residentNotComputed = new PlotZt(plotId, Aqua, Resident);
        var notLoaded = new PlotZt(Guid.NewGuid(), Aqua, Resident);

        ComputeZt(computer, residentNotComputed, notLoaded);

        Assert.Equal(-1.0, residentNotComputed.Zt);
        Assert.Equal(-1.0, notLoaded.Zt);
    }

    [Fact]
    public void Buffer_zone_findings_without_the_map_become_warnings_on_the_worked_surface_of_the_action_plot()
    {
        Guid actionId = Guid.NewGuid(), plotId = Guid.NewGuid();
        // Between the two bounds: which zone applies is unknown, the warning has no figures.
        var possible = new DiagnosisErrorTarget(actionId, plotId);
        // Both zones: surfaces from 5 to 7.
        var both = new DiagnosisErrorTarget(actionId, plotId);
        both.AddExtraData("SupplyNames", new List<string> { "Fungicide B", "Fungicide A" });
        both.AddExtraData("SurfaceMin", 5m);
        both.AddExtraData("SurfaceMax", 7m);
        both.AddExtraData("ZntNameAqua", "20 m");
        both.AddExtraData("ZntNameResident", "5 m");
        both.AddExtraData("SurfaceUnitSymbol", "ha");
        both.AddExtraData("DvpMax", (int?)null);
        // One zone (the water one) with its name.
        var aquaOnly = new DiagnosisErrorTarget(actionId, plotId);
        aquaOnly.AddExtraData("SupplyNames", new List<string> { "Herbicide C" });
        aquaOnly.AddExtraData("SurfaceMax", 8m);
        aquaOnly.AddExtraData("ZntKind", ZntKinKind.AquaNonMap);
        aquaOnly.AddExtraData("ZntName", "50 m");
        aquaOnly.AddExtraData("SurfaceUnitSymbol", "ha");
        aquaOnly.AddExtraData("DvpMax", (int?)5);
        var br = new BusinessResult();

        ZntDiagnosisService.AddZntNonMapActionsWarningInBr(new List<DiagnosisErrorTarget> { possible, both, aquaOnly }, null, br);

        var warnings = br.AllWarnings().ToList();
        Assert.Equal(3, warnings.Count);
        Assert.All(warnings, item => Assert.Equal(BusinessErrorKindsPV.PhytoDiagnosis.ZNT, item.ErrorKind));
        Assert.Equal("Engine.Diagnosis.Phyto.Message.ActionDiagnosisZNTPossibleWarning", warnings[0].Message);
        Assert.Equal("Engine.Diagnosis.Phyto.Message.ActionDiagnosisZNTAllKindManyPhytosWarning", warnings[1].Message);
        Assert.Equal(new object[] { "Fungicide B, Fungicide A", "(ZNT 5 m, ZNT 20 m)", "5", "7", "ha" }, warnings[1].MessageArgs);
        Assert.Equal("Engine.Diagnosis.Phyto.Message.ActionDiagnosisZNTOneKindWarning", warnings[2].Message);
        // AquaNonMap gives no zone label (only Aqua and Resident have one).
        Assert.Equal(new object[] { "", "Herbicide C", " (ZNT 50 m; Engine.Diagnosis.Phyto.Message.DvpValue)", "8", "ha" }, warnings[2].MessageArgs);
    }
}

/// <summary>The minimal-dose warnings of the phyto diagnosis, written from the doses the diagnosis found.</summary>
public class MinimalDoseDiagnosisTests
{
    private static RefDoseInfo Dose(decimal used, decimal reference) => new()
    {
        ActionId = Guid.NewGuid(), PhytoId = Guid.NewGuid(), PlotId = Guid.NewGuid(), PhytoName = "Fungicide A",
        UsedDose = used, RefDose = reference, DrenchVolumeByHa = 150m, UnitSymbol = "L/ha", SupplyUnitSymbol = "L"
    };

    [Fact]
    public void A_dose_below_the_minimal_dose_is_shown_with_four_decimals_less_at_most_two_trailing_zeros()
    {
        var br = new BusinessResult();

        PhytoDiagnosisBusinessResultGeneratorFactory.Create(DiagnosisContext.Input, br).CreateActionDiagnosisMinimalDoseBusinessResult(Dose(0.5m, 1.25m));

        var warning = Assert.Single(br.AllWarnings());
        Assert.Equal(BusinessErrorKindsPV.PhytoDiagnosis.MinimalDose, warning.ErrorKind);
        Assert.Equal("Engine.Diagnosis.Phyto.Message.ActionDiagnosisMinimalDoseWarning", warning.Message);
        Assert.Equal(new object[] { "0.50", "L/ha", "1.25", "L/ha", "L" }, warning.MessageArgs);
    }

    [Fact]
    public void Zero_doses_tell_once_the_drench_volume_is_missing_and_give_no_dose_warning()
    {
        var br = new BusinessResult();
        var generator = PhytoDiagnosisBusinessResultGeneratorFactory.Create(DiagnosisContext.Input, br);

        generator.CreateActionDiagnosisMinimalDoseBusinessResult(Dose(0m, 0m));
        generator.CreateActionDiagnosisMinimalDoseBusinessResult(Dose(0m, 0m));

        var warning = Assert.Single(br.AllWarnings());
        Assert.Equal("Engine.Diagnosis.Phyto.Message.DrenchVolumeMissing", warning.Message);
    }
}
