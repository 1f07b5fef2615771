/*
 * Tests several small rules: effluent stock defaults and checks, irrigation water analysis dates
 * and cloning, phyto use defaults and dose and drift checks, and the assistance threshold, login
 * and percentage helpers. Most calls return a BusinessResult that is read as message keys; the
 * effluent check instead writes into a result passed in. Here the keys are sorted, so these tests
 * do not depend on the order in which the rules report.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Analysis.IrrigationWater;
using Lanlavik.PV.Common.Assistance;
using Lanlavik.PV.Common.List.ZNT;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Core.Analysis.IrrigationWater;
using Lanlavik.PV.Core.Assistance;
using Lanlavik.PV.Core.Fertilizing.EffluentStock;
using Lanlavik.PV.Core.Supply.Phyto;
using Xunit;
using EffluentStockEntity = Lanlavik.PV.Common.Fertilizing.EffluentStock.EffluentStock;
using PhytoEntity = Lanlavik.PV.Common.Supply.Phyto.Phyto;

namespace Lanlavik.PV.Core.Rules.Tests;

/// <summary>Rules of effluent stocks (006/Fertilizing), analyses (006/Analysis), phyto uses (006/Supply/Phyto) and assistance actions (006/Assistance).</summary>
public class FertilizingAnalysisAndPhytoRulesTests
{
    /// <summary>
    /// Sorts the keys ordinally, so the expected arrays below are written in alphabetical order.
    /// </summary>
    private static string[] Keys(BusinessResult result) => result.AllViolations().Select(v => v.Message).OrderBy(k => k, StringComparer.Ordinal).ToArray();

    [Fact]
    public void A_new_effluent_stock_of_a_farm_needs_its_fertilizer_and_warns_of_production_with_nothing_imported()
    {
        var farmId = Guid.NewGuid();
        var stock = new EffluentStockEntity();
        // The surface is taken from the last argument, while treatment and ending stock start at
        // zero.
        EffluentStockRule.InitializeDefaultValues(stock, Guid.NewGuid(), farmId, 12.5m);
        Assert.Equal((farmId, 12.5m, 0m, 0m), (stock.FarmId, stock.Surface, stock.Treatment, stock.EndingStock));

        var result = new BusinessResult();
        new EffluentStockRule().CheckEffluentStock(stock, result);
        // A fresh stock lacks only its fertilizer.
        Assert.Equal(new[] { "Core.Fertilizing.EffluentStock.Message.FertilizerIdRequiredError" }, Keys(result));

        stock.FertilizerId = Guid.NewGuid();
        // A treatment of 101 is refused as out of range, and an estimated production of 30 with
        // nothing imported gives a warning.
        stock.Treatment = 101;
        stock.EstimatedProduction = 30;
        var inconsistent = new BusinessResult();
        new EffluentStockRule().CheckEffluentStock(stock, inconsistent);
        Assert.Equal(new[] { "Core.Fertilizing.EffluentStock.Message.EstimatedProductionWarning", "Core.Fertilizing.EffluentStock.Message.TreatmentRangeError" }, Keys(inconsistent));
    }

    [Fact]
    public void An_irrigation_water_analysis_collected_after_it_was_analysed_is_refused_and_its_clone_is_a_new_analysis()
    {
        var analysis = new IrrigationWaterAnalysis { Id = Guid.NewGuid() };
        analysis.Description.Number = "A-12";
        analysis.Description.AnalysisDate = new DateTime(2024, 3, 1);
        // A collect date one day after the analysis date is refused.
        analysis.Description.CollectDate = new DateTime(2024, 3, 2);
        analysis.Elements.Phosphorus = 4m;

        Assert.Equal(new[] { "Core.Analysis.IrrigationWater.Message.CollecteDateLater" }, Keys(IrrigationWaterAnalysisRule.CheckDateConsistency(analysis)));

        // The clone gets a new Id and an empty Number, the original keeps its own, and element
        // values are copied.
        var clone = IrrigationWaterAnalysisRule.Clone(analysis);
        Assert.NotEqual(analysis.Id, clone.Id);
        Assert.Equal(string.Empty, clone.Description.Number);
        Assert.Equal("A-12", analysis.Description.Number);
        Assert.Equal(4m, clone.Elements.Phosphorus);
    }

    [Fact]
    public void A_phyto_use_starts_on_a_crop_support_and_its_doses_and_drift_class_are_checked()
    {
        var phyto = new PhytoEntity { Id = Guid.NewGuid() };
        // The result wraps the new use in Value; it starts on crop support and target kind, with a
        // zero dose and DVP kind 0.
        var use = PhytoRule.InitializePhytoUse(new PhytoUse(), phyto, Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid()).Value;
        Assert.Equal((phyto.Id, PhytoUseSupportKinds.LookupPhytoUseSupportCrop, PhytoUseTargetKinds.Target, 0.0m, 0), (use.PhytoId, use.PhytoUseSupportKind, use.PhytoUseTargetKind, use.ApprovedDose, use.DVPKindId));

        use.ApprovedDose = 1.5m;
        use.MinimalDose = 2m;
        // A minimal dose above the approved dose is flagged.
        Assert.Equal(new[] { "Core.Supply.Phyto.Message.PhytoUseMinimalDoseConsistency" }, Keys(PhytoRule.CheckPhytoUseMinimalDose(use)));

        var zntId = Guid.NewGuid();
        // One ZNT at 5 m, and two DVP kinds at 20 m and 5 m.
        var znts = new Dictionary<Guid, ZNTKind> { [zntId] = new ZNTKind { Id = zntId, Distance = 5m } };
        var dvps = new Dictionary<int, LookupDvpKind> { [1] = new LookupDvpKind { Id = 1, Distance = 20m }, [2] = new LookupDvpKind { Id = 2, Distance = 5m } };
        // With DVP kind 0 nothing is flagged. DVP 1 without any ZNT is flagged, and so is 20 m
        // against a 5 m ZNT, while a 5 m DVP against that ZNT passes.
        Assert.Empty(Keys(PhytoRule.CheckZntAquaDvpConsistency(use, znts, dvps)));
        use.DVPKindId = 1;
        Assert.Equal(new[] { "Core.Supply.Phyto.Message.PhytoUseZntAquaDvpConsistency" }, Keys(PhytoRule.CheckZntAquaDvpConsistency(use, znts, dvps)));
        use.ZNTAquaKindId = zntId;
        Assert.Equal(new[] { "Core.Supply.Phyto.Message.PhytoUseZntAquaDvpConsistency" }, Keys(PhytoRule.CheckZntAquaDvpConsistency(use, znts, dvps)));
        use.DVPKindId = 2;
        Assert.Empty(Keys(PhytoRule.CheckZntAquaDvpConsistency(use, znts, dvps)));
    }

    [Fact]
    public void Action_thresholds_may_not_fall_under_the_licence_and_a_rise_only_warns()
    {
        // New counts of 5 under the current 10 are errors; plot count and total size are asserted.
        var lower = new UpdateActionThreshold { Password = "p", ReadablePassword = "p", NewDomainPlotCount = 5, NewDomainProdFactCount = 5, NewDomainTotalSize = 5, LanlavikPlotCount = 10, LanlavikProdFactCount = 10, LanlavikTotalSize = 10 };
        var errors = AssistanceActionRule.CheckActionThresholdData(lower);
        Assert.Contains("Core.Assistance.Message.DomainPlotCountConcistency", Keys(errors));
        Assert.Contains("Core.Assistance.Message.DomainTotalSizeConcistency", Keys(errors));

        // Only the plot count rises, from 10 to 20, with the rest equal, which gives exactly one
        // violation, at Warning level.
        var higher = new UpdateActionThreshold { Password = "p", ReadablePassword = "p", NewDomainPlotCount = 20, NewDomainProdFactCount = 10, NewDomainTotalSize = 10, LanlavikPlotCount = 10, LanlavikProdFactCount = 10, LanlavikTotalSize = 10 };
        var warned = AssistanceActionRule.CheckActionThresholdData(higher);
        Assert.Equal(new[] { BusinessViolationLevel.Warning }, warned.AllViolations().Select(v => v.Level).ToArray());

        // The login joins first and last names with a dot, drops spaces and lowers case; with no
        // last name it is empty.
        Assert.Equal("annemarie.dupont", AssistanceActionRule.GetLogin(new RenameUser { NewUserFirstName = "Anne Marie", NewUserLastName = "Du Pont" }));
        Assert.Equal(string.Empty, AssistanceActionRule.GetLogin(new RenameUser { NewUserFirstName = "Anne" }));
        // The result is signed: a rise gives a positive whole number and a fall a negative one.
        Assert.Equal(50, AssistanceActionRule.GetPercentageIncrease(new UpdateThreshold { NewDomainThreshold = 150, LanlavikThreshold = 100 }));
        Assert.Equal(-50, AssistanceActionRule.GetPercentageIncrease(new UpdateThreshold { NewDomainThreshold = 100, LanlavikThreshold = 150 }));
        // A current threshold of 0 has no percentage to give: 0, as for a missing value.
        Assert.Equal(0, AssistanceActionRule.GetPercentageIncrease(new UpdateThreshold { NewDomainThreshold = 150, LanlavikThreshold = 0 }));
    }
}
