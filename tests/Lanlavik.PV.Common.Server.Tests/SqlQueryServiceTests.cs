/*
 * Calls the static SqlQueryService helpers that write list values, table parameters, the domain
 * parameter and a row limit into a query. Each helper is called on its own with literal input, and
 * the resulting text or SqlParameter is compared.
 */
using System.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Loader;
using Lanlavik.Progiciel.ServiceModel;
using Microsoft.Data.SqlClient;
using Microsoft.Data.SqlClient.Server;
using Xunit;

namespace Lanlavik.PV.Common.Server.Tests;

// The SQL text and parameters SqlQueryService builds for the data access of every part.
public class SqlQueryServiceTests
{
    [Fact]
    public void AStringListIsWrittenIntoTheQueryQuotedAndEscaped()
    {
        // The string list is written into the query as literals, not as parameters. Each value is
        // quoted with its quote doubled, and the values are joined by a comma with no space.
        string query = SqlQueryService.CreateStringArrayParameter("SELECT 1 FROM PV.Farm WHERE Code IN (@Codes)", "@Codes", new[] { "O'Neil", "A1" });

        Assert.Equal("SELECT 1 FROM PV.Farm WHERE Code IN ('O''Neil','A1')", query);
    }

    [Fact]
    public void AGuidListIsATableParameterSentOnceAnIdAndNullWhenEmpty()
    {
        var id = Guid.NewGuid();

        // The repeated id is sent once. The parameter has the structured type PV_System.guidlist,
        // with one GUID column read by GetGuid(0).
        SqlParameter ids = SqlQueryService.CreateGuidTableParameter("@Ids", new[] { id, id });
        SqlParameter none = SqlQueryService.CreateGuidTableParameter("@None", Array.Empty<Guid>());

        Assert.Equal((SqlDbType.Structured, "PV_System.guidlist"), (ids.SqlDbType, ids.TypeName));
        Assert.Equal(new[] { id }, ((IEnumerable<SqlDataRecord>)ids.Value).Select(r => r.GetGuid(0)).ToArray());
        // An empty list gives a null value rather than an empty table.
        Assert.Null(none.Value);
    }

    [Fact]
    public void TheDomainParameterTakesTheDomainOfTheCaller()
    {
        ServiceContext.Current = new ServiceContext { DomainId = 42 };

        SqlParameter domain = SqlQueryService.CreateDomainIdParameter();

        // The name is fixed, and the value comes from ServiceContext.Current, set just above.
        Assert.Equal(("@DomainId", 42), (domain.ParameterName, (int)domain.Value));
    }

    [Theory]
    [InlineData("@SELECT DISTINCT a FROM t", LoadingType.TopBySortByBlock, "@SELECT DISTINCT TOP 50 a FROM t")]
    [InlineData("@SELECT a FROM t", LoadingType.TopBySortByBlock, "@SELECT TOP 50 a FROM t")]
    [InlineData("@SELECT a FROM t", LoadingType.WholeBlock, "@SELECT a FROM t")]
    public void ALoadByBlockIsLimitedToTheThresholdAWholeLoadIsNot(string query, LoadingType loadingType, string expected)
    {
        // Only TopBySortByBlock inserts TOP 50, placed after DISTINCT when DISTINCT is present.
        // WholeBlock returns the query unchanged.
        Assert.Equal(expected, SqlQueryService.ManageThreshold(query, 50, new FilterBase { LoadingType = loadingType }));
    }
}
