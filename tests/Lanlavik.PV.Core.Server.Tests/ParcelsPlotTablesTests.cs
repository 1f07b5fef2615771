/*
 * Checks two plot helpers without a database. The first is the DataTable filler for plot to
 * cadastral plot links, checked on the row it writes. The second is the query builder for active
 * substance restriction groups, checked on the From, Where and Params parts it builds. The builder
 * only joins and filters what its fields and filter ask for.
 */
using System;
using System.Data;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Core.Parcels.Plot;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>007 Parcels: the plot tables sent in one batch and the active-substance restriction query.</summary>
public class ParcelsPlotTablesTests
{
    [Fact]
    public void Cadastral_link_row_stores_missing_values_as_database_nulls()
    {
        DataTable table = PlotCadastralPlotDataTable.Create();
        var plotId = Guid.NewGuid();
        var cadastralPlotId = Guid.NewGuid();

        // The arguments are domain 7, the plot, the cadastral plot, worked area 1.5 and two
        // missing values. The missing values must be stored as DBNull so that the nullable columns
        // accept them.
        PlotCadastralPlotDataTable.Insert(table, 7, plotId, cadastralPlotId, 1.5m, null, null);

        DataRow row = Assert.Single(table.Rows.Cast<DataRow>());
        Assert.Equal(plotId, row["PlotId"]);
        Assert.Equal(cadastralPlotId, row["CadastralPlotId"]);
        Assert.Equal(7, row["DomainId"]);
        Assert.Equal(1.5m, row["WorkedArea"]);
        Assert.Equal(DBNull.Value, row["DGCCropBeginDate"]);
        Assert.Equal(DBNull.Value, row["IdentificadorCultivo"]);
    }

    [Fact]
    public void Restriction_query_joins_the_substances_only_when_a_field_names_them_and_filters_one_specification()
    {
        // With only the group id field, the substance link table must not be joined.
        var groupsOnly = new ActiveSubstanceRestrictionQueryBuilder();
        groupsOnly.Fields.Set(new[] { "PV.RestrictionActiveSubstanceGroup.Id" });
        groupsOnly.Build();
        Assert.DoesNotContain("RestrictionActiveSubstanceGroup_ActiveSubstance", groupsOnly.From);

        var specificationId = Guid.NewGuid();
        var withSubstances = new ActiveSubstanceRestrictionQueryBuilder();
        withSubstances.Fields.Set(new[] { "PV.RestrictionActiveSubstanceGroup.Id", "PV.RestrictionActiveSubstanceGroup_ActiveSubstance.ActiveSubstanceId" });
        // The PerSpecification level adds a SpecificationId condition, and its value travels as a
        // parameter, not inside the text.
        ActiveSubstanceRestrictionQueryBuilder.SetFilter(withSubstances, new ActiveSubstanceRestrictionFilter { LoadingLevel = LoadingLevel.PerSpecification, SpecificationId = specificationId });
        withSubstances.Build();

        Assert.Contains("LEFT OUTER JOIN PV.RestrictionActiveSubstanceGroup_ActiveSubstance", withSubstances.From);
        Assert.Contains("SpecificationId", withSubstances.Where);
        Assert.Contains(withSubstances.Params, p => specificationId.Equals(p.Value));
    }
}
