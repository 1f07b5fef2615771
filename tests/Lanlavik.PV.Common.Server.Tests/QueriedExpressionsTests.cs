/*
 * Adds column expressions to a QueriedExpressionCollection and checks three things: their text,
 * their split into expression and alias, the tables they use, and that a bad expression is
 * refused.
 */
using Lanlavik.PV.Common;
using Xunit;

namespace Lanlavik.PV.Common.Server.Tests;

// The columns a map query selects: each expression is parsed, its tables gathered, its alias kept.
public class QueriedExpressionsTests
{
    [Fact]
    public void ExpressionsAreCheckedAndTheirTablesAndAliasesKept()
    {
        var expressions = new QueriedExpressionCollection();

        // Add takes several expressions at once and keeps them in the given order.
        expressions.Add("CAST(PV.Plot.Surface AS decimal(18, 2)) AS Surface", "PV.Farm.Name");

        Assert.Equal(new[] { "CAST(PV.Plot.Surface AS decimal(18, 2)) AS Surface", "PV.Farm.Name" }, expressions.Select(e => e.ToString()));
        // The text after AS becomes the alias, and the part before it is the expression.
        Assert.Equal(("CAST(PV.Plot.Surface AS decimal(18, 2))", "Surface"), (expressions.First().Expression, expressions.First().Alias));
        // PV.Plot is found inside the CAST and PV.Farm from the bare column. PV.Action is used by
        // neither, so it is reported as unused.
        Assert.True(expressions.IsTableUsed("PV.Plot"));
        Assert.True(expressions.IsTableUsed("PV.Farm"));
        Assert.False(expressions.IsTableUsed("PV.Action"));
    }

    [Fact]
    public void AnExpressionThatDoesNotParseIsRefusedAndNothingAdded()
    {
        var expressions = new QueriedExpressionCollection();

        // The CAST is missing its type, so Add throws ArgumentException with "Parse failed : "
        // followed by the expression.
        var error = Assert.Throws<ArgumentException>(() => expressions.Add("CAST(PV.Plot.Surface AS ) AS Surface"));

        Assert.StartsWith("Parse failed : CAST(PV.Plot.Surface AS ) AS Surface", error.Message);
        // The refused Add leaves the collection empty.
        Assert.Equal(0, expressions.Count);
    }
}
