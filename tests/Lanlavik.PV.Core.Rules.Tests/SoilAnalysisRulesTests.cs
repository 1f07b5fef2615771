/*
 * Checks the soil analysis rule: an analysis is initialised from defaults, then checked against
 * units and value ranges given as inputs. A valid analysis passes; a blank name and an
 * out-of-range clay value produce the name, range and granulometry errors.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Xunit;
using SoilAnalysisEntity = Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis;

namespace Lanlavik.PV.Core.Rules.Tests;

/// <summary>Rules of soil analyses (006/Analysis/SoilAnalysis).</summary>
public class SoilAnalysisRulesTests
{
    [Fact]
    public void A_soil_analysis_started_from_defaults_passes_and_an_unnamed_one_over_its_ranges_is_refused()
    {
        // A percent unit whose conversion factor to the reference unit is 10000.
        var percent = new LookupUnit { Id = Guid.NewGuid(), Symbol = "%", Conversion = 10000m };
        var datas = new AnalysisDataCollection();
        // Gives every granulometric, element and micronutrient measure a range of 0 to 1 000 000
        // reference units, so only the clay value can go out of range.
        foreach (Type kind in new[] { typeof(GranulometricAnalysisDatas), typeof(ElementsAnalysisDatas), typeof(MicronutrientsAnalysisDatas) })
            datas.AddRange(Enum.GetValues(kind).Cast<Enum>().Select(e => new AnalysisData { Id = Convert.ToInt32(e), Name = e.ToString(), MinValue = 0m, MaxValue = 1000000m }));
        var rule = new SoilAnalysisRule();
        var analysis = new SoilAnalysisEntity();
        // The clay unit is set to percent at initialisation, so the clay value is converted
        // through that unit.
        rule.InitializeDefaultValues(analysis, new SoilAnalysisInitialization { FarmGroupId = Guid.NewGuid(), AnalysisDate = new DateTime(2024, 3, 1), ClayUnitId = percent.Id });
        analysis.Description.Name = "North field";
        // 50 % converts to 500 000, which lies within the range.
        analysis.Granulometry.Clay = 50m;

        var result = new BusinessResult();
        rule.CheckSoilAnalysis(analysis, new[] { percent }, datas, FarmGroupResourceKind.Farm, result);
        Assert.Empty(result.AllViolations());

        // 150 % is 1 500 000 in the reference unit: over the clay range and over the granulometric total.
        analysis.Description.Name = "  ";
        analysis.Granulometry.Clay = 150m;
        result = new BusinessResult();
        rule.CheckSoilAnalysis(analysis, new[] { percent }, datas, FarmGroupResourceKind.Farm, result);
        // The same key can be reported more than once and the order is not fixed, so the keys are
        // deduplicated and sorted ordinally before comparison.
        Assert.Equal(
            new[] { "Core.Analysis.SoilAnalysis.Message.GranulometryConsistencyError", "Core.Analysis.SoilAnalysis.Message.SoilAnalysisNameRequired", "Core.Analysis.SoilAnalysis.Message.ValueUnitConsistencyError" },
            result.AllViolations().Select(v => v.Message).Distinct().OrderBy(k => k, StringComparer.Ordinal).ToArray());
    }
}
