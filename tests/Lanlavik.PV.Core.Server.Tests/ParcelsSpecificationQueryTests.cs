/*
 * Checks the text and parameters that SpecificationQueryBuilder makes when choosing which
 * specifications a farm may use. Each test sets filter properties and fields, calls Build, then
 * reads the Select, From, Where and Params parts. Query begins with Select, so the parts are put
 * together in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Core.Parcels.Plot;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>007 Parcels: the specification query (which specifications a farm may use).</summary>
public class ParcelsSpecificationQueryTests
{
    [Fact]
    public void Specifications_of_the_farms_companies_or_of_no_company_with_the_farm_list_as_parameter()
    {
        var farmId = Guid.NewGuid();
        var builder = new SpecificationQueryBuilder { FarmIds = new List<Guid> { farmId } };
        builder.Fields.Add("PV.Specification.Id");
        builder.Build();

        Assert.StartsWith(builder.Select, builder.Query);
        Assert.Contains("FROM PV.Specification", builder.From);
        // The farm list is passed as one table-valued parameter of the guidlist type.
        // Specifications with no company stay allowed beside those of the farms' companies.
        Assert.Contains("F.FarmId IN (SELECT Id FROM @FarmIds)", builder.Where);
        Assert.Contains("OR PV.Specification.CompanyId IS NULL", builder.Where);
        var farms = Assert.Single(builder.Params, p => p.ParameterName == "@FarmIds");
        Assert.Equal("PV_System.guidlist", farms.TypeName);
    }

    [Fact]
    public void Restriction_fields_join_the_restriction_group_and_its_substances()
    {
        var builder = new SpecificationQueryBuilder();
        builder.Fields.Add("PV.Specification.Id", "PV.RestrictionActiveSubstanceGroup.Id", "PV.RestrictionActiveSubstanceGroup_ActiveSubstance.ActiveSubstanceId");
        // A restriction group field brings a left join of the group, and a substance field brings
        // a further join on the group id. The joins are outer, so specifications without a
        // restriction still appear.
        builder.Build();

        Assert.Contains("LEFT OUTER JOIN PV.RestrictionActiveSubstanceGroup ", builder.From);
        Assert.Contains("PV.RestrictionActiveSubstanceGroup_ActiveSubstance.RestrictionActiveSubstanceGroupId", builder.From);
    }

    [Fact]
    public void No_farm_leaves_only_the_specifications_of_no_company_and_used_ones_name_the_harvest_year_once()
    {
        // An empty farm list drops the farm condition and its parameter, which leaves only the
        // specifications without a company.
        var none = new SpecificationQueryBuilder { FarmIds = new List<Guid>() };
        none.Build();
        Assert.Contains("PV.Specification.CompanyId IS NULL", none.Where);
        Assert.DoesNotContain(none.Params, p => p.ParameterName == "@FarmIds");

        var harvestYearId = Guid.NewGuid();
        // Used-only filtering on farm plots adds its own farm list parameter beside @FarmIds, plus
        // the harvest year and visibility conditions.
        var used = new SpecificationQueryBuilder
        {
            OnlySpecificationUsed = true,
            FilterOnFarmPlot = true,
            FarmIds = new List<Guid> { Guid.NewGuid() },
            HarvestYearId = harvestYearId,
            DisplayOnlyVisibleInList = true
        };
        used.Build();
        Assert.Contains("@FarmIdsOnlySpecificationUsed", used.Where);
        Assert.Contains("P.HarvestYearId = @HarvestYearId", used.Where);
        Assert.Contains("PV.Specification.IsVisible = 1", used.Where);
        Assert.Equal(harvestYearId, Assert.Single(used.Params, p => p.ParameterName == "@HarvestYearId").Value);
        // Each of the three farm and harvest parameters must occur exactly once, because a
        // duplicate name would break this sorted comparison.
        Assert.Equal(new[] { "@FarmIdsOnlySpecificationUsed", "@HarvestYearId", "@FarmIds" }.OrderBy(n => n),
                     used.Params.Select(p => p.ParameterName).Where(n => n.Contains("Farm") || n.Contains("Harvest")).OrderBy(n => n));
    }
}
