/*
 * Checks the PAC geometry diagnosis: Diagnostician applies rule codes to plots and islets and
 * collects typed violations, and ViolationBrSerializer writes those violations into a
 * BusinessResult. CheckPlots reaches the Diagnostician's non-public steps through reflection, in
 * the order they need. Validity is first set on the plots, then the plot index is reset over the
 * same list, and only then does DoCheck run the codes. Rule-level tests call PlotRuleCheck and
 * IsletRuleCheck directly, with an IsletIndex reset over the islets to compare.
 */
using System.Reflection;
using Lanlavik.Data;
using Lanlavik.PV.Engine.Diagnosis.PAC;
using Lanlavik.PV.Engine.Diagnosis.PAC.Map;
using NetTopologySuite.Geometries;
using Xunit;
using IcPolygon = Lanlavik.IC.Core.Geometries.Polygon;
using MapPlot = Lanlavik.PV.Engine.Diagnosis.PAC.Map.Plot;

namespace Lanlavik.PV.Engine.Tests;

/// <summary>
/// The PAC geometry diagnosis of plots and islets: the Diagnostician's rules (G16, G18, T21, T22, T117 on plots; G17,
/// T116, T30 on islets) and the violations written to the business result. Its loads are T-SQL (no SQL Server here):
/// the plots it would have loaded are built, checked for validity and indexed as Plots does, then its checking step
/// runs on them.
/// </summary>
public class PACGeometryDiagnosisTests
{
    private static readonly GeometryFactory Factory = new();

    /// <summary>
    /// Envelope takes the x bounds first and then the y bounds, so the arguments are reordered from
    /// (minX, minY, maxX, maxY).
    /// </summary>
    private static IcPolygon Rect(double minX, double minY, double maxX, double maxY) =>
        new((Polygon)Factory.ToGeometry(new Envelope(minX, maxX, minY, maxY)), "EPSG:2154");

    /// <summary>
    /// Coordinates come as x, y pairs, and the last pair must repeat the first to close the ring,
    /// as CreatePolygon requires.
    /// </summary>
    private static IcPolygon Shape(params double[] xy)
    {
        var coordinates = new Coordinate[xy.Length / 2];
        for (int i = 0; i < coordinates.Length; i++)
            coordinates[i] = new Coordinate(xy[2 * i], xy[2 * i + 1]);
        return new IcPolygon(Factory.CreatePolygon(coordinates), "EPSG:2154");
    }

    /// <summary>
    /// Bounding and IsValid are filled from the geometry up front; with no farm given, the farm id
    /// is Guid.Empty.
    /// </summary>
    private static Islet NewIslet(IcPolygon geometry, Guid? farmId = null) =>
        new() { Id = Guid.NewGuid(), FarmId = farmId ?? Guid.Empty, Geometry = geometry, Bounding = geometry.Bounding.Rect, IsValid = geometry.IsValid() };

    /// <summary>
    /// When withCrop is false, PacCropId stays empty, and the plot rules then pass the plot.
    /// </summary>
    private static MapPlot NewPlot(Islet islet, IcPolygon geometry, bool withCrop = true) =>
        new() { Id = Guid.NewGuid(), Islet = islet, PacCropId = withCrop ? Guid.NewGuid() : Guid.Empty, Geometry = geometry };

    /// <summary>What Plots does once its plots are loaded: validity on snapped copies, the index, then the codes.</summary>
    private static Diagnostician CheckPlots(IEnumerable<string> codes, List<MapPlot> plots, Diagnostician diagnostician = null)
    {
        diagnostician ??= new Diagnostician();
        // CheckIsValid is static and gets the plots and the 0.001 value used for the snapped
        // copies.
        typeof(Diagnostician).GetMethod("CheckIsValid", BindingFlags.NonPublic | BindingFlags.Static, [typeof(IEnumerable<MapPlot>), typeof(double)])!
            .Invoke(null, [plots, 0.001]);
        ((PlotIndex)typeof(Diagnostician).GetField("_plotIndex", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(diagnostician)!).Reset(plots);
        // Invoke wraps any exception in a TargetInvocationException; rethrowing the inner one lets
        // a test assert the real type, such as the NotImplementedException raised for an unknown
        // code.
        try
        {
            typeof(Diagnostician).GetMethod("DoCheck", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(diagnostician, [codes, plots]);
        }
        catch (TargetInvocationException e)
        {
            throw e.InnerException!;
        }
        return diagnostician;
    }

    /// <summary>
    /// Keeps only the violation messages attached to the plot entity with this id.
    /// </summary>
    private static string[] Messages(BusinessResult br, Guid plotId) =>
        br.EntitiesRef.Where(e => ((Lanlavik.PV.Common.Parcels.Plot.Plot)e.Entity).Id == plotId).SelectMany(e => e.Violations).Select(v => v.Message).ToArray();

    [Fact]
    public void Plot_geometry_diagnosis_finds_overlapping_outside_partly_outside_and_invalid_plots_and_writes_them_as_errors()
    {
        Islet islet = NewIslet(Rect(0, 0, 100, 100));
        MapPlot left = NewPlot(islet, Rect(0, 0, 50, 100));
        // Left spans x 0..50 and middle spans x 40..90, so they overlap on 40..50; partlyOutside
        // has 10 x 50 beyond the islet edge at 100.
        MapPlot middle = NewPlot(islet, Rect(40, 0, 90, 100));
        MapPlot partlyOutside = NewPlot(islet, Rect(90, 0, 110, 50));
        MapPlot outside = NewPlot(islet, Rect(200, 0, 210, 10));
        // The edges (20,20)-(30,30) and (30,20)-(20,30) cross at (25,25), which makes the polygon
        // invalid.
        MapPlot bowTie = NewPlot(islet, Shape(20, 20, 30, 30, 30, 20, 20, 30, 20, 20));
        var plots = new List<MapPlot> { left, middle, partlyOutside, outside, bowTie };

        Diagnostician diagnostician = CheckPlots(["G16", "G18", "T21", "T22", "T117"], plots);

        // Assert.Equal compares sequences, so the order of the violations is also checked.
        Assert.Equal(
            [(bowTie.Id, typeof(PlotRobustnessViolation)), (outside.Id, typeof(OutsidePlotViolation)), (partlyOutside.Id, typeof(PartiallyOutsidePlotViolation)),
             (left.Id, typeof(PlotOverlapViolation)), (middle.Id, typeof(PlotOverlapViolation))],
            diagnostician.Violations.Cast<PlotViolation>().Select(v => (v.PlotId, v.GetType())));

        var br = new BusinessResult();
        ViolationBrSerializer.Write(diagnostician.Violations, br);

        // An error violation makes the result unsuccessful, and every violation carries the plot
        // geometry error kind.
        Assert.False(br.IsSuccess);
        Assert.All(br.AllViolations(), v => Assert.Equal(BusinessErrorKindsPV.PACDiagnosis.PlotGeometryError, v.ErrorKind));
        Assert.Equal(["Engine.Diagnosis.Pac.Message.FieldRobustnessViolation"], Messages(br, bowTie.Id));
        Assert.Equal(["Engine.Diagnosis.Pac.Message.OutsideFieldViolation"], Messages(br, outside.Id));
        Assert.Equal(["Engine.Diagnosis.Pac.Message.PartiallyOutsideFieldViolation"], Messages(br, partlyOutside.Id));
        Assert.Equal(["Engine.Diagnosis.Pac.Message.FieldOverlapViolation"], Messages(br, left.Id));
    }

    [Fact]
    public void Plot_rules_pass_what_they_cannot_judge_and_T22_tolerates_less_than_25_outside()
    {
        Islet islet = NewIslet(Rect(0, 0, 100, 100));
        Islet invalidIslet = NewIslet(Shape(0, 0, 10, 10, 10, 0, 0, 10, 0, 0));
        MapPlot noCrop = NewPlot(islet, Rect(200, 0, 210, 10), withCrop: false);
        // A plot with no islet is passed by the rules, as is a plot with no crop.
        MapPlot noIslet = NewPlot(null!, Rect(200, 0, 210, 10));
        MapPlot slightlyOutside = NewPlot(islet, Rect(80, 0, 102, 10));
        MapPlot onInvalidIslet = NewPlot(invalidIslet, Rect(200, 0, 210, 10));

        Diagnostician diagnostician = CheckPlots(["G18", "T21", "T22"], [noCrop, noIslet, slightlyOutside, onInvalidIslet]);

        // 2 x 10 outside passes T22; only the plot on an invalid islet is reported (G18), not as outside it.
        Assert.Equal([(onInvalidIslet.Id, typeof(PlotIsletRobustnessViolation))],
            diagnostician.Violations.Cast<PlotViolation>().Select(v => (v.PlotId, v.GetType())));
        // 3 x 10 = 30 lies outside the islet, over the limit, so T22 fails. IsValid is set by hand
        // because T22 is called directly, without the validity step.
        MapPlot justOver = NewPlot(islet, Rect(80, 0, 103, 10));
        justOver.IsValid = true;
        Assert.False(PlotRuleCheck.T22(justOver));
    }

    [Fact]
    public void An_unknown_code_stops_the_plot_diagnosis_after_the_codes_before_it()
    {
        Islet islet = NewIslet(Rect(0, 0, 100, 100));
        MapPlot outside = NewPlot(islet, Rect(200, 0, 210, 10));
        var diagnostician = new Diagnostician();

        // The violation T21 added stays in the diagnostician passed in after X99 throws.
        Assert.Throws<NotImplementedException>(() => CheckPlots(["T21", "X99"], [outside], diagnostician));
        Assert.IsType<OutsidePlotViolation>(Assert.Single(diagnostician.Violations));
    }

    [Fact]
    public void Islet_rules_T116_compares_islets_of_one_farm_and_T30_wants_plots_covering_all_but_50()
    {
        Guid farm = Guid.NewGuid();
        Islet islet = NewIslet(Rect(0, 0, 100, 10), farm);
        Islet overlappingSameFarm = NewIslet(Rect(90, 0, 150, 10), farm);
        Islet overlappingOtherFarm = NewIslet(Rect(-50, 0, 10, 10), Guid.NewGuid());
        var index = new IsletIndex();

        // T116 holds here because the only overlapping islet belongs to another farm.
        index.Reset([islet, overlappingOtherFarm]);
        Assert.True(IsletRuleCheck.T116(islet, index));
        // An islet of the same farm overlapping on x 90..100 makes T116 fail.
        index.Reset([islet, overlappingSameFarm, overlappingOtherFarm]);
        Assert.False(IsletRuleCheck.T116(islet, index));

        // Islet of 1000: plots of 950 cover it, plots of 940 do not.
        Assert.True(IsletRuleCheck.T30(islet, [NewPlot(islet, Rect(0, 0, 50, 10)), NewPlot(islet, Rect(50, 0, 95, 10))]));
        Assert.False(IsletRuleCheck.T30(islet, [NewPlot(islet, Rect(0, 0, 94, 10))]));
    }

    [Fact]
    public void An_uncompleted_islet_is_flagged_on_the_islet_and_on_its_surface()
    {
        Guid isletId = Guid.NewGuid();
        var br = new BusinessResult();

        // Both violations target the same islet id, so they land on a single entity reference.
        ViolationBrSerializer.Write([new IsletUncompletedViolation(isletId), new IsletOverlapViolation(isletId)], br);

        var isletRef = Assert.Single(br.EntitiesRef);
        Assert.Equal(isletId, ((Lanlavik.PV.Common.Parcels.Islet.Islet)isletRef.Entity).Id);
        Assert.Equal(["Engine.Diagnosis.Pac.Message.IsletUncompletedViolation", "Engine.Diagnosis.Pac.Message.IsletOverlapViolation"],
            isletRef.Violations.Select(v => v.Message));
        // Only the uncompleted violation is also attached to the Surface property; the overlap
        // violation stays on the islet alone.
        Assert.Equal(["Engine.Diagnosis.Pac.Message.IsletUncompletedViolation"], isletRef.PropertiesRef["Surface"].Violations.Select(v => v.Message));
        Assert.All(br.AllViolations(), v => Assert.Equal(BusinessErrorKindsPV.PACDiagnosis.IsletGeometryError, v.ErrorKind));
    }
}
