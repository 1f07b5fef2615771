/*
 * Checks the SQL that XmlDalService.GetSelectQuery writes to read nodes from an XML column. With
 * one XML condition, it puts a predicate into the XQuery path given to query(). With several
 * conditions, it uses CROSS APPLY over nodes() and compares each node's value() in the WHERE
 * clause. The domain condition is written before the main query conditions.
 */
using Lanlavik.PV.Common;
using Xunit;

namespace Lanlavik.PV.Common.Server.Tests;

// The select query XmlDalService builds over an XML column.
public class XmlDalServiceTests
{
    /// <summary>
    /// Holds the parameters shared by these cases; each case adds its own conditions to the empty
    /// collection.
    /// </summary>
    private static GetQueryParameters Parameters() => new()
    {
        TableName = "PV.SyncDeviceHistory",
        ColumnName = "XmlFileIn",
        NodePath = "/Root/Plot",
        XmlConditions = new XmlConditionCollection(),
        MainQueryConditions = new List<string> { "PV.SyncDeviceHistory.Id = @Id" },
    };

    [Fact]
    public void OneConditionFiltersTheNodePathWithItsValueEscaped()
    {
        var parameters = Parameters();
        // The value sits inside a T-SQL string, so its quote is doubled within the XQuery literal.
        parameters.XmlConditions.Add(new XmlCondition { ColumnName = "Name", Value = "O'Neil" });

        string query = XmlDalService.GetSelectQuery(parameters).Value;

        Assert.StartsWith("SELECT XmlFileIn.query('/Root/Plot[@Name=\"O''Neil\"]') as Data ", query);
        Assert.EndsWith("WHERE PV.SyncDeviceHistory.DomainId = @DomainId AND PV.SyncDeviceHistory.Id = @Id ;", query);
    }

    [Fact]
    public void OneConditionFiltersTheNodePathWithTheOperatorOfTheCondition()
    {
        var parameters = Parameters();
        // The operator is written as >= between the attribute and the quoted value.
        parameters.XmlConditions.Add(new XmlCondition { ColumnName = "Rank", RelationalOperator = RelationalOperator.GreaterThanOrEqual, Value = "2" });

        string query = XmlDalService.GetSelectQuery(parameters).Value;

        Assert.StartsWith("SELECT XmlFileIn.query('/Root/Plot[@Rank>=\"2\"]') as Data ", query);
    }

    [Fact]
    public void SeveralConditionsCompareTheNodeValuesWithTheOperatorsOfTheConditions()
    {
        var parameters = Parameters();
        // A column name that already starts with @ keeps a single @, and a name without one gets
        // it, as the @Rank[1] path shows. NodeType is the SQL type handed to value().
        parameters.XmlConditions.Add(new XmlCondition { ColumnName = "@Code", NodeType = "varchar(10)", RelationalOperator = RelationalOperator.NotEqualTo, Value = "A" });
        parameters.XmlConditions.Add(new XmlCondition { ColumnName = "Rank", NodeType = "int", RelationalOperator = RelationalOperator.GreaterThanOrEqual, Value = "2" });

        string query = XmlDalService.GetSelectQuery(parameters).Value;

        Assert.Contains("CROSS APPLY XmlFileIn.nodes('/Root/Plot') MyTable(MyColumn)", query);
        // NotEqualTo is written as !=, and the value stays a quoted string even when the node type
        // is int.
        Assert.Contains("AND MyTable.MyColumn.value('@Code[1]', 'varchar(10)') != 'A'", query);
        Assert.Contains("AND MyTable.MyColumn.value('@Rank[1]', 'int') >= '2'", query);
    }
}
