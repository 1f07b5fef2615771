/*
 * Builds the guidance, reference-line and reference-point queries and searches the T-SQL and
 * parameter lists for the joins, filters and parameter names the DALs depend on. It also checks
 * the SQL text for the farm labor load, the company labor lookup and the farm labor team writes,
 * and the farm labor team conversion to and from storage. Private query methods are called by
 * reflection. A second class checks that every filter in LoadService's table has a matching load
 * method on its service and a parameterless constructor.
 */
using Lanlavik.PV.Core.Guidance;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// The guidance query builders (Guidance folder of 007): the T-SQL and parameters the guidance and reference-line DALs run.
/// </summary>
public class ListThirdEquipmentGuidanceTests
{
    [Fact]
    public void GuidanceQueryBuilder_joins_each_geometry_to_its_map_object_for_a_sheet_and_leaves_free_guidances_out()
    {
        var sheetId = Guid.NewGuid();
        var builder = new GuidanceQueryBuilder { SheetId = sheetId };
        builder.Fields.Add("PV.Guidance.Id");
        // Build runs after Fields and SheetId are set, and the From and Where strings are only
        // read after it.
        builder.Build();

        Assert.Contains("INNER JOIN PV.MapObject ON (PV.Guidance.DomainId = PV.MapObject.DomainId AND PV.Guidance.OutLineMapObjectId = PV.MapObject.Id)", builder.FromGuidance);
        Assert.Contains("INNER JOIN PV.Guidance_TrackPoly", builder.FromTrackPoly);
        Assert.Contains("PV.Guidance_TrackPoly.MapObjectId = PV.MapObject.Id", builder.FromTrackPoly);
        Assert.Contains("PV.MapObject.SheetId", builder.Where);
        // Free guidances are excluded with a NOT EXISTS subquery, so the guidance rows are not
        // multiplied by a join.
        Assert.Contains("AND NOT EXISTS (SELECT PV.FreeGuidance.FreeGuideId FROM PV.FreeGuidance WHERE PV.FreeGuidance.FreeGuideId = PV.Guidance.Id)", builder.Where);
        // The sheet id is passed as a parameter value, not written into the text.
        Assert.Contains(builder.Params, p => Equals(p.Value, sheetId));
    }

    [Fact]
    public void GuidanceQueryBuilder_without_sheet_or_map_field_joins_no_map_object()
    {
        // No sheet and only a guidance field, so neither FROM needs the map object join.
        var builder = new GuidanceQueryBuilder();
        builder.Fields.Add("PV.Guidance.Id");
        builder.Build();

        Assert.DoesNotContain("PV.MapObject", builder.FromGuidance);
        Assert.DoesNotContain("PV.MapObject", builder.FromReferenceLine);
        Assert.Contains("INNER JOIN PV.ReferenceLine", builder.FromReferenceLine);
    }

    [Fact]
    public void GuidanceQueryBuilder_filters_farms_and_harvest_years_through_tables_the_query_joins()
    {
        var farmId = Guid.NewGuid();
        var harvestYearIds = new List<Guid> { Guid.NewGuid(), Guid.NewGuid() };
        var builder = new GuidanceQueryBuilder { FarmIds = new List<Guid> { farmId }, HarvestYearIds = harvestYearIds };
        builder.Fields.Add("PV.Guidance.Id");
        builder.Build();

        // Only the free-guidance exclusion may name PV.FreeGuidance, inside its own subquery.
        Assert.DoesNotContain("PV.FreeGuidance.FarmId", builder.Where);
        Assert.DoesNotContain("PV.FreeGuidance.HarvestYearId", builder.Where);
        // The farm filter goes through the joined plot table with a single @FarmId.
        Assert.Contains("PV.Plot.FarmId = @FarmId", builder.Where);
        Assert.Contains(builder.Params, p => p.ParameterName == "@FarmId" && Equals(p.Value, farmId));
        // The harvest years go through a table parameter, read with a subquery.
        Assert.Contains("PV.Plot.HarvestYearId IN (SELECT Id FROM @HarvestYearIds)", builder.Where);
        Assert.Contains(builder.Params, p => p.ParameterName == "@HarvestYearIds");
    }

    [Fact]
    public void ReferenceLineQueryBuilder_pages_on_the_last_id_and_filters_farm_groups_by_plot_or_guidance()
    {
        var lastId = Guid.NewGuid();
        // MinId pages past the last id read. A map object field is requested, so the map object
        // join appears.
        var builder = new ReferenceLineQueryBuilder { MinId = lastId, FarmGroupIds = new List<Guid> { Guid.NewGuid() } };
        builder.Fields.Add("PV.ReferenceLine.Id", "PV.MapObject.Id");
        builder.Build();

        Assert.Contains("INNER JOIN PV.MapObject", builder.From);
        Assert.Contains("@MinId", builder.Where);
        Assert.Contains(builder.Params, p => p.ParameterName == "@MinId" && Equals(p.Value, lastId));
        // A reference line passes the farm-group filter through either its plot or its guidance.
        Assert.Contains("PV.ReferenceLine.PlotId IN (", builder.Where);
        Assert.Contains("PV.ReferenceLine.GuidanceId IN (", builder.Where);
        Assert.Contains(builder.Params, p => p.ParameterName == "@FarmGroupIds");
    }

    [Fact]
    public void ReferenceLineQueryBuilder_with_an_empty_farm_group_list_filters_no_farm_group()
    {
        // An empty farm group list is treated as no filter, not as a filter that matches nothing.
        var builder = new ReferenceLineQueryBuilder { FarmGroupIds = new List<Guid>() };
        builder.Fields.Add("PV.ReferenceLine.Id");
        builder.Build();

        Assert.DoesNotContain("@FarmGroupIds", builder.Where);
        Assert.DoesNotContain("PV.MapObject", builder.From);
    }

    [Fact]
    public void ReferencePointQueryBuilder_names_the_reference_point_columns_in_its_join_and_paging()
    {
        var lastMapObjectId = Guid.NewGuid();
        // Reference points page on the map object id, using @MinMapObjectId.
        var builder = new ReferencePointQueryBuilder { MinMapObjectId = lastMapObjectId, MapObjectIds = new List<Guid> { Guid.NewGuid() } };
        builder.Fields.Add("PV.ReferencePoint.Id", "PV.MapObject.Id");
        builder.Build();

        Assert.Contains("INNER JOIN PV.MapObject", builder.From);
        Assert.Contains("PV.ReferencePoint.MapObjectId = PV.MapObject.Id", builder.From);
        Assert.Contains("PV.ReferencePoint.MapObjectId", builder.Where);
        Assert.Contains(builder.Params, p => p.ParameterName == "@MinMapObjectId" && Equals(p.Value, lastMapObjectId));
    }

    [Fact]
    public void Guidance_reference_line_and_free_guidance_loads_without_a_year_or_farm_declare_every_parameter_their_WHERE_names()
    {
        // An empty harvest year and an empty farm list: even then, each load must declare every
        // parameter its WHERE names.
        var noYearNoFarm = new Common.Settings.DefaultFilterSettings { HarvestYearId = Guid.Empty, FarmIds = new List<Guid>() };
        var guidanceFilter = new Common.Guidance.GuidanceFilter { DefaultFilterSettings = noYearNoFarm, MapFilter = new Common.BusinessFilter.MapFilter() };
        // The reference-line load gets one farm but no harvest year.
        var referenceLineFilter = new Common.Guidance.ReferenceLineFilter
        {
            DefaultFilterSettings = new Common.Settings.DefaultFilterSettings { HarvestYearId = Guid.Empty, FarmIds = new List<Guid> { Guid.NewGuid() } },
            MapFilter = new Common.BusinessFilter.MapFilter()
        };
        // The free guidance case uses null farm ids and an empty farm group list at the Advanced
        // level.
        var freeGuidanceFilter = new Common.Guidance.GuidanceFilter
        {
            DefaultFilterSettings = new Common.Settings.DefaultFilterSettings { HarvestYearId = Guid.Empty, FarmIds = null, FarmGroupIds = new List<Guid>() },
            MapFilter = new Common.BusinessFilter.MapFilter()
        };
        var referenceLines = new ReferenceLineDalService();
        var freeGuidances = new FreeGuidanceDalService();

        // This WHERE builder is private and static, so it is invoked by reflection with a null
        // target.
        AssertDeclared(
            (string)typeof(GuidanceDalService).GetMethod("GetWhereQueryForLoadingGuidanceQuery", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .Invoke(null, new object[] { Common.LoadingLevel.Filter, guidanceFilter }),
            GuidanceDalService.GetParametersForLoadingGuidanceQuery(guidanceFilter, Common.LoadingLevel.Filter, null));
        AssertDeclared(
            referenceLines.GetWhereQueryForLoading(Common.LoadingLevel.Filter, referenceLineFilter),
            referenceLines.GetParametersForLoadingQuery(referenceLineFilter, Common.LoadingLevel.Filter, null));
        // This one is a private instance method, so it is invoked on the service instance.
        AssertDeclared(
            (string)typeof(FreeGuidanceDalService).GetMethod("GetWhereQueryForLoadingFreeGuidanceQuery", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(freeGuidances, new object[] { Common.LoadingLevel.Advanced, freeGuidanceFilter }),
            freeGuidances.GetParametersForLoadingFreeGuidanceQuery(freeGuidanceFilter, Common.LoadingLevel.Advanced, null));
    }

    private static void AssertDeclared(string where, List<Microsoft.Data.SqlClient.SqlParameter> parameters)
    {
        // Collects every @name in the WHERE text, except @WHERE, which is not checked against the
        // parameters.
        var named = System.Text.RegularExpressions.Regex.Matches(where, @"@\w+").Select(match => match.Value).Where(name => name != "@WHERE");
        // Each collected name must match a declared parameter name exactly. A name that appears
        // more than once is checked each time.
        Assert.All(named, name => Assert.Contains(parameters, parameter => parameter.ParameterName == name));
    }

    [Fact]
    public void LoadFarmLaborUtility_query_of_the_sync_info_levels_keeps_its_FROM_marker_apart_from_the_id_column()
    {
        var filter = new Common.Third.FarmLabor.FarmLaborFilter
        {
            LoadingLevel = Common.LoadingLevel.Single,
            FarmLaborInfoLevels = Common.Third.FarmLabor.FarmLaborInfoLevels.Definition | Common.Third.FarmLabor.FarmLaborInfoLevels.Infos | Common.Third.FarmLabor.FarmLaborInfoLevels.Address
        };

        // With these info levels combined, the query must keep a space between the FarmLaborId
        // alias and the @FROM marker.
        Assert.Contains("as FarmLaborId @FROM PV.FarmLabor", Third.FarmLabor.LoadFarmLaborUtility.GetQuery(filter));
    }

    [Fact]
    public void CompanyLabor_lookup_query_keeps_the_selected_labors_inside_the_domain_and_users_only_conditions()
    {
        var filter = new Common.Third.CompanyLabor.LookupCompanyLaborFilter
        {
            CompanyIds = new List<Guid> { Guid.NewGuid() },
            SelectedKeys = new HashSet<Guid> { Guid.NewGuid() },
            UsersOnly = true
        };

        // CompanyLaborQuery is private and static, so it is invoked by reflection.
        string query = (string)typeof(Third.LoadThirdService).GetMethod("CompanyLaborQuery", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
            .Invoke(null, new object[] { filter });

        // The selected keys are OR'd with the company filter inside one pair of parentheses, so
        // the AND conditions around them still apply to the selected labors.
        Assert.Contains("AND (PV.CompanyLabor.CompanyId IN (SELECT Id from @CompanyIds)  OR PV.CompanyLabor.CompanyLaborId IN (SELECT Id FROM @SelectedKeys))", query);
    }

    [Fact]
    public void FarmLaborTeamQueryBuilder_writes_sync_changes_under_one_change_tracking_context_and_application_changes_without()
    {
        // One delete built with WithContext and one built without it.
        string syncDelete = PV.BasicConcept.FarmLaborTeam.FarmLaborTeamQueryBuilder.Create().WithContext(Guid.NewGuid(), 3).DeleteQuery();
        string plainDelete = PV.BasicConcept.FarmLaborTeam.FarmLaborTeamQueryBuilder.Create().DeleteQuery();

        // The compositions go before the teams they reference, each statement under the context, declared once.
        Assert.True(syncDelete.IndexOf("WHERE FarmLaborTeamId IN", StringComparison.Ordinal) < syncDelete.IndexOf("WHERE Id IN", StringComparison.Ordinal));
        // The originator variable is declared once, and each of the two deletes runs under it.
        Assert.Equal(1, CountOf(syncDelete, "DECLARE @originator_id"));
        Assert.Equal(2, CountOf(syncDelete, "WITH CHANGE_TRACKING_CONTEXT (@originator_id)"));
        Assert.Contains("@FarmLaborTeamIds", syncDelete);
        // Without WithContext, no context parameter appears.
        Assert.DoesNotContain("@ContextId", plainDelete);
        Assert.Contains("@ContextId", PV.BasicConcept.FarmLaborTeam.FarmLaborTeamQueryBuilder.Create().WithContext(Guid.NewGuid(), 3).InsertQuery());
    }

    [Fact]
    public void FarmLaborTeamRuleService_keeps_each_composition_s_farm_labors_through_the_storage_model()
    {
        var farmLaborId = Guid.NewGuid();
        var harvestYearId = Guid.NewGuid();
        // One team with one composition for a harvest year, holding one farm labor.
        var team = new Common.Third.FarmLaborTeam.FarmLaborTeam
        {
            Id = Guid.NewGuid(), Name = "Team", Comment = "Morning", IsVisible = true, FarmGroupId = Guid.NewGuid(),
            Compositions = { new Common.Third.FarmLaborTeam.FarmLaborTeamComposition { HarvestYearId = harvestYearId, FarmLabors = new() { new() { Id = farmLaborId } } } },
        };

        // Converts the team to the storage model, and then the stored model back.
        var stored = Third.FarmLaborTeam.FarmLaborTeamRuleService.Convert(new Common.Third.FarmLaborTeam.FarmLaborTeamCollection { team });
        var back = Third.FarmLaborTeam.FarmLaborTeamRuleService.Convert(stored).Single();

        // In storage, a composition keeps its farm labors as their ids in ThirdIds.
        Assert.Equal(new[] { farmLaborId }, stored.Single().Compositions.Single().ThirdIds);
        Assert.Equal("Morning", back.Comment);
        Assert.Equal(harvestYearId, back.Compositions.Single().HarvestYearId);
        Assert.Equal(farmLaborId, back.Compositions.Single().FarmLabors.Single().Id);
        // A null collection converts to an empty result.
        Assert.Empty(Third.FarmLaborTeam.FarmLaborTeamRuleService.Convert((Common.Third.FarmLaborTeam.FarmLaborTeamCollection)null));
    }

    private static int CountOf(string text, string part)
    {
        int count = 0;
        // Each search starts again after the end of the last match, so matches never overlap:
        // "aaaa" holds "aa" twice.
        for (int index = text.IndexOf(part, StringComparison.Ordinal); index >= 0; index = text.IndexOf(part, index + part.Length, StringComparison.Ordinal)) count++;
        return count;
    }
}

/// <summary>The loading lists' batch load (LoadService): each filter is loaded by the service that loads its lookup.</summary>
public class LoadingListsTests
{
    [Fact]
    public void Each_loading_list_filter_the_list_service_does_not_load_reaches_a_load_of_its_lookup_service()
    {
        // LoadServices pairs each filter type with the service type that loads it.
        foreach ((Type filterType, Type serviceType) in LoadService.LoadServices)
        {
            Assert.Contains(serviceType.GetMethods(), method =>
            {
                var parameters = method.GetParameters();
                // A method qualifies when the filter is its first parameter and every other
                // parameter is an out BusinessResult. Out parameters have by-ref types, so
                // GetElementType gives the BusinessResult type itself.
                return parameters.Length > 0 && parameters[0].ParameterType == filterType
                    && parameters.Skip(1).All(parameter => parameter.IsOut && parameter.ParameterType.GetElementType() == typeof(Lanlavik.Data.BusinessResult));
            });
            // The service must be constructible without arguments.
            Assert.NotNull(serviceType.GetConstructor(Type.EmptyTypes));
        }
    }
}
