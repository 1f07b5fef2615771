/*
 * Checks the action and soil analysis rules that need no database. The action checks report each
 * missing field on the entity and property where it occurs, and the last-modification stamp reads
 * the current service context. The soil analysis tests cover which measure ids each information
 * level reads and the clearing of numbers. The second class reaches two private static helpers by
 * reflection, to check the surface that an action plot works and the non-spread surface read from
 * a data row.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Xunit;
using ActionEntity = Lanlavik.PV.Common.Action.Action;
using SoilAnalysisEntity = Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>Rules of 007's Action and Analysis folders that run without SQL Server.</summary>
public class ActionAdviceAnalysisRulesTests
{
    /// <summary>
    /// Builds an action that passes the checks: an operation, a start date, the realized status and
    /// one plot with a support, a plot and a worked surface.
    /// </summary>
    private static ActionEntity CompleteAction() => new ActionEntity
    {
        Id = Guid.NewGuid(),
        ActionDescription = new ActionDescription
        {
            OperationId = Guid.NewGuid(),
            StartingDate = new DateTime(2026, 4, 2),
            ActionStatusId = (int)ActionStatuses.Realized,
        },
        ActionPlots = new ActionPlotCollection { new ActionPlot { SupportId = Guid.NewGuid(), PlotId = Guid.NewGuid(), WorkedSurface = 2.5m } },
    };

    [Fact]
    public void Checking_actions_reports_the_missing_fields_of_each_action_and_of_its_parts()
    {
        var complete = CompleteAction();
        // When the complete action is checked alone, nothing is reported.
        new ActionRuleService().CheckActions(new ActionCollection { complete }, null, out BusinessResult clean);
        Assert.False(clean.HasViolations());

        var noOperation = CompleteAction();
        noOperation.ActionDescription.OperationId = Guid.Empty;
        var noEquipment = CompleteAction();
        // An equipment added without a ProdFactId.
        noEquipment.ActionEquipments.Add(new ActionEquipment());
        new ActionRuleService().CheckActions(new ActionCollection { complete, noOperation, noEquipment }, null, out BusinessResult result);

        // Violations are looked up first by the entity object and then by property name, so each
        // error is found on the exact part where it arose.
        Assert.Single(result.EntitiesRef[noOperation.ActionDescription].PropertiesRef["OperationId"].Violations);
        Assert.Single(result.EntitiesRef[noEquipment.ActionEquipments[0]].PropertiesRef["ProdFactId"].Violations);
        // Exactly two violations in all, so the complete action adds none.
        Assert.Equal(2, result.AllViolations().Count);
    }

    [Fact]
    public void Last_modification_stamps_origin_and_date_and_the_user_only_for_a_user_change()
    {
        var user = Guid.NewGuid();
        // The user id comes from the current service context, which is set before the stamping.
        Lanlavik.Progiciel.ServiceModel.ServiceContext.Current = new Lanlavik.Progiciel.ServiceModel.ServiceContext { UserId = user.ToString() };
        var byUser = CompleteAction();
        var byStaff = CompleteAction();
        DateTime before = DateTime.UtcNow;

        // The true flag with the User origin records the current user.
        ActionRuleService.SetLastUserModification(new[] { byUser }, true, ActionOrigins.User);
        // With the flag false, the origin and date are set but no user is recorded.
        ActionRuleService.SetLastUserModification(new[] { byStaff }, false, ActionOrigins.Staff);

        Assert.Equal(ActionOrigins.User, byUser.ActionDescription.LastUserModificationOrigin);
        Assert.Equal(user, byUser.ActionDescription.LastUserModificationUserId);
        // The date is stamped in UTC, no earlier than the moment taken before the calls.
        Assert.True(byUser.ActionDescription.LastUserModificationUTCDate >= before);
        Assert.Equal(ActionOrigins.Staff, byStaff.ActionDescription.LastUserModificationOrigin);
        Assert.Null(byStaff.ActionDescription.LastUserModificationUserId);
    }

    [Fact]
    public void Soil_analysis_measures_read_are_the_analysis_data_of_the_parts_asked()
    {
        var granulometry = SoilAnalysisRuleService.GetElementIds(SoilAnalysisInfoLevels.GranulometricData).ToList();
        // The granulometric level reads exactly the distinct ids of the granulometric measures.
        Assert.Equal(Enum.GetValues<GranulometricAnalysisDatas>().Select(item => (int)item).Distinct().OrderBy(id => id), granulometry.OrderBy(id => id));

        var results = SoilAnalysisRuleService.GetElementIds(SoilAnalysisInfoLevels.Results).ToList();
        // The results level covers both element and granulometric measures, with no id repeated.
        Assert.Contains((int)ElementsAnalysisDatas.Phosphorus, results);
        Assert.Contains((int)GranulometricAnalysisDatas.Clay, results);
        Assert.Equal(results.Count, results.Distinct().Count());

        // The description level reads no measures.
        Assert.Empty(SoilAnalysisRuleService.GetElementIds(SoilAnalysisInfoLevels.Description));
    }

    [Fact]
    public void Merging_soil_analyses_whose_number_is_taken_clears_their_numbers()
    {
        var analysis = new SoilAnalysisEntity { Id = Guid.NewGuid(), Description = new SoilAnalysisDescription { Number = "A-12", Name = "North" } };

        // The same instance is returned in the result's value, with its number cleared and its
        // name kept.
        var result = SoilAnalysisRuleService.SetSoilAnalysisUnicity(new SoilAnalysisCollection { analysis });

        Assert.Same(analysis, Assert.Single(result.Value));
        Assert.Null(analysis.Description.Number);
        Assert.Equal("North", analysis.Description.Name);
    }
}

/// <summary>Surfaces an action works on (007 Action: generation and surface kinds), read without SQL Server.</summary>
public class ActionWorkedSurfaceTests
{
    [Fact]
    public void Generated_action_on_a_plot_without_the_copied_ZNT_surface_works_the_full_surface_of_the_other_SPE_kind()
    {
        // An SPE kind whose code is the string value of Other.
        var other = new Lanlavik.PV.Common.Parcels.Plot.SPEKind { SPEKindId = Guid.NewGuid(), Code = Lanlavik.PV.Common.EnumHelperPV.StringValueOf(Lanlavik.PV.Common.Parcels.Plot.SPEKindCode.Other) };
        // A plot of 12 with no SPE spreading surfaces and one ZNT spreading surface of 9.
        var plot = new Lanlavik.PV.Common.Parcels.Plot.Plot
        {
            PlotSurfaces = new Lanlavik.PV.Common.Parcels.Plot.PlotSurfaces
            {
                Surface = 12m,
                PlotSPESpreadingSurfaces = new Lanlavik.PV.Common.Parcels.Plot.SPESpreadingSurfaceCollection(),
                PlotZNTSpreadingSurfaces = new Lanlavik.PV.Common.Parcels.Plot.PlotZNTSpreadingSurfaceCollection { new() { ZNTKindId = Guid.NewGuid(), SpreadingSurface = 9m } },
            },
        };
        // The action plot's ZNT kind matches none of the plot's ZNT surfaces.
        var actionPlot = new ActionPlot { ZNTKindId = Guid.NewGuid() };

        // Reaches a private static method by name, so renaming it leaves the lookup null and the
        // test fails when it calls Invoke.
        typeof(ActionGeneration).GetMethod("ComputeSpeKind", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
            .Invoke(null, new object[] { actionPlot, plot, new Lanlavik.PV.Common.Parcels.Plot.SPEKindCollection { other } });

        // The full surface of 12 is worked, not the 9 of the unmatched ZNT surface.
        Assert.Equal(12m, actionPlot.WorkedSurface);
        Assert.Equal(other.SPEKindId, actionPlot.SPEKindId);
        // The action plot takes the Other kind and drops its ZNT kind.
        Assert.Null(actionPlot.ZNTKindId);
    }

    [Fact]
    public void Non_spread_surface_is_the_smallest_remainder_among_the_managed_spreading_kinds_only()
    {
        // A data table shaped like the rows the reader expects: ids, name, code and three
        // remainders.
        var rows = new System.Data.DataTable();
        foreach (var column in new[] { "Id", "PlotId" }) rows.Columns.Add(column, typeof(Guid));
        foreach (var column in new[] { "Name", "Code" }) rows.Columns.Add(column, typeof(string));
        foreach (var column in new[] { "Min1", "Min2", "Min3" }) rows.Columns.Add(column, typeof(decimal));
        rows.Rows.Add(Guid.NewGuid(), Guid.NewGuid(), "Non spread", "NOSPREAD", 4m, 2m, 7m);
        // The two manure kinds are managed and the other kind is not.
        var filter = new LookupPlotSurfaceKindFilter { IsSPEManureManaged = true, IsSPELiquidManureManaged = true, IsSPEOtherManaged = false };

        using var reader = rows.CreateDataReader();
        // The reader must be moved onto the row before the method reads it.
        reader.Read();
        var surfaceKind = (LookupPlotSurfaceKind)typeof(LoadActionService).GetMethod("ReadSpeSurfaceKind", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
            .Invoke(null, new object[] { reader, filter });

        // The surface is 2, the smallest of the remainders kept for the managed kinds.
        Assert.Equal(2m, surfaceKind.Surface);
    }
}
