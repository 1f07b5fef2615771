using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Third.Company;
using Lanlavik.PV.Core.Third;
using Xunit;
using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// A foreign key violation on a third's city is set on the city of its postal address, or on the result when no third is given.
/// </summary>
public class ThirdSqlDataExceptionHandlerTests
{
    [Fact]
    public void City_foreign_key_goes_to_the_postal_address_of_the_third_or_to_the_result()
    {
        var handler = new SqlDataExceptionHandlerThird<Company>();
        var violation = new SqlBusinessViolation { ConstraintName = DatabaseConstraint.Third.FK_Third_City_CityId };
        var company = new Company();

        var onThird = new BusinessResult();
        handler.ForeignKeyAnalysis(violation, company, onThird);
        var address = onThird.EntitiesRef[company].PropertiesRef["ThirdDescription"].EntityChildRef[company.ThirdDescription]
            .PropertiesRef["PostalAddress"].EntityChildRef[company.ThirdDescription.PostalAddress];
        Assert.Equal(BusinessErrorKindsPV.SQL.FKViolation, Assert.Single(address.PropertiesRef["CityId"].Violations).ErrorKind);
        Assert.Empty(onThird.Violations);

        var withoutThird = new BusinessResult();
        handler.ForeignKeyAnalysis(violation, null, withoutThird);
        Assert.Equal(BusinessErrorKindsPV.SQL.FKViolation, Assert.Single(withoutThird.Violations).ErrorKind);
    }
}
