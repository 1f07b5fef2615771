/*
 * Passes SqlBusinessViolation objects with chosen constraint names to the supply and SIE handlers,
 * and checks where each handler records a foreign key violation, if anywhere. Each call gets its
 * own BusinessResult, so a known name fails only that result while an unknown one leaves its
 * result successful.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Core.Map.SIE;
using Lanlavik.PV.Core.Supply;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// A foreign key violation SQL Server reports on saving a supply becomes a business violation.
/// </summary>
public class SqlDataExceptionHandlerTests
{
    [Fact]
    public void ForeignKeyAnalysis_reports_the_supply_constraints_it_knows_and_ignores_the_others()
    {
        var handler = new SqlDataExceptionHandlerSupply();

        var known = new BusinessResult();
        handler.ForeignKeyAnalysis(new SqlBusinessViolation { ConstraintName = "FK_Supply_Unit_UnitId" }, null, known);
        var other = new BusinessResult();
        handler.ForeignKeyAnalysis(new SqlBusinessViolation { ConstraintName = "FK_Plot_Crop_CropId" }, null, other);

        // AllViolations gathers every level, so this holds whether the handler put the error on
        // the result or on an entity below it.
        var violation = Assert.Single(known.AllViolations());
        Assert.Equal(BusinessErrorKindsPV.SQL.FKViolation, violation.ErrorKind);
        Assert.False(known.IsSuccess);
        Assert.True(other.IsSuccess);
    }

    [Fact]
    public void ForeignKeyAnalysis_of_a_sie_puts_the_islet_error_on_the_islet_of_the_entity_given_or_else_on_the_result()
    {
        // The SIE handler needs the entity to place the error: given one, it goes on that entity's
        // IsletId property and the result's own list stays empty; without one, it lands on the
        // result.
        var handler = new SqlDataExceptionHandlerSie();
        var sie = new Lanlavik.PV.Common.Map.SIE.SIE();
        var violation = new SqlBusinessViolation { ConstraintName = "FK_Sie_Islet_IsletId" };

        var withEntity = new BusinessResult();
        handler.ForeignKeyAnalysis(violation, sie, withEntity);
        var withoutEntity = new BusinessResult();
        handler.ForeignKeyAnalysis(violation, null, withoutEntity);

        Assert.Single(withEntity.EntitiesRef[sie].PropertiesRef["IsletId"].Violations);
        Assert.Empty(withEntity.Violations);
        Assert.Equal(BusinessErrorKindsPV.SQL.FKViolation, Assert.Single(withoutEntity.Violations).ErrorKind);
    }
}
