using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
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

        var violation = Assert.Single(known.AllViolations());
        Assert.Equal(BusinessErrorKindsPV.SQL.FKViolation, violation.ErrorKind);
        Assert.False(known.IsSuccess);
        Assert.True(other.IsSuccess);
    }
}
