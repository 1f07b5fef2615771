/*
 * Covers the tokenizer, the expression parser and the tree visitors used on the SQL expressions of
 * map labels and legends. Text goes through Tokenizer.Tokenize into a token list, and
 * SqlExpressionParser.TryParse turns that list into an AstNode and an alias. AstToString,
 * FindFields, FindVariables and AstTransform then walk the tree. Printing back puts parentheses
 * around binary sub-expressions, which shows the precedence the parser chose.
 */
using Lanlavik.IC.Common.Parsing;
using Lanlavik.PV.Common.SqlParsing;
using Xunit;

namespace Lanlavik.PV.Common.Server.Tests;

// The SQL expressions of map labels and legends: tokenizer, parser and the visitors over the tree.
public class SqlParsingTests
{
    /// <summary>
    /// Tokenizes and then parses in one call; exceptions thrown by the tokenizer are not caught
    /// here.
    /// </summary>
    private static AstNode Parse(string expression, out string alias)
        => SqlExpressionParser.TryParse(Tokenizer.Tokenize(expression), out alias);

    [Fact]
    public void TokenizerReadsKeywordsOperatorsLiteralsAndVariablesWithTheirSpans()
    {
        // The doubled quote inside 'it''s' is one escaped quote. 1.5e2 is read as a number
        // literal, while 3 is read as an integer literal.
        var tokens = Tokenizer.Tokenize("P.Name <> 'it''s' AND P.Surface >= 1.5e2 OR @Kind IN (3)");

        Assert.Equal(
            new[] { SqlTokenTypes.Identifier, SqlTokenTypes.Dot, SqlTokenTypes.Identifier, SqlTokenTypes.NotEqual, SqlTokenTypes.StringLiteral,
                    SqlTokenTypes.And, SqlTokenTypes.Identifier, SqlTokenTypes.Dot, SqlTokenTypes.Identifier, SqlTokenTypes.SuperiorEqual,
                    SqlTokenTypes.NumberLiteral, SqlTokenTypes.Or, SqlTokenTypes.Variable, SqlTokenTypes.In, SqlTokenTypes.LPar,
                    SqlTokenTypes.IntegerLiteral, SqlTokenTypes.RPar },
            tokens.Select(t => (SqlTokenTypes)t.Id));
        // The token value holds the unescaped text.
        Assert.Equal("it's", tokens[4].Value);
        // Pos is the opening quote at character 10. Last, 17, is one past the closing quote at 16.
        Assert.Equal((10, 17), (tokens[4].Pos, tokens[4].Last));
        // 1.5e2 is read as the double 150.
        Assert.Equal(150.0, tokens[10].Value);
        Assert.Equal("@Kind", tokens[12].Value);
        Assert.Equal(3, tokens[15].Value);
    }

    /// <summary>
    /// Each row gives the input, the printed tree and the alias. AS after a whole expression
    /// becomes the alias, while AS inside CAST belongs to the cast. In the second row, * binds
    /// tighter than +, which binds tighter than =.
    /// </summary>
    [Theory]
    [InlineData("PV.Plot.Surface / 10000.0 AS SurfaceHa", "PV.Plot.Surface / 10000.0", "SurfaceHa")]
    [InlineData("P.A + P.B * 2 = P.C", "(P.A + (P.B * 2)) = P.C", "")]
    [InlineData("CAST(P.Surface AS decimal(18, 2)) + -P.X", "CAST (P.Surface AS decimal (18, 2)) + -P.X", "")]
    [InlineData("CASE WHEN P.Kind = 1 THEN 'Main' ELSE NULL END", "CASE WHEN (P.Kind = 1) THEN 'Main' ELSE NULL END", "")]
    [InlineData("ROW_NUMBER() OVER (PARTITION BY P.FarmId ORDER BY P.Name DESC, P.Id)", "ROW_NUMBER() OVER (PARTITION BY P.FarmId ORDER BY P.Name DESC, P.Id)", "")]
    [InlineData("dbo.f(P.A, 'it''s')", "dbo.f(P.A, 'it''s')", "")]
    [InlineData("P.A = 1 AND P.B IN (1, 2)", "(P.A = 1) AND (P.B IN (1, 2))", "")]
    public void ParserBuildsTheTreeThatPrintsBackWithPrecedenceAndAlias(string expression, string printed, string expectedAlias)
    {
        // The printed form also normalises spacing, for example "CAST (", and keeps the quote of
        // 'it''s' doubled.
        AstNode ast = Parse(expression, out string alias);

        Assert.Equal(printed, AstToString.Execute(ast));
        Assert.Equal(expectedAlias, alias);
    }

    [Fact]
    public void VisitorsFindTheFieldsVariablesAndReplaceNodes()
    {
        // The subquery declares its own aliases A and I, so PV.Plot is the only outer table found.
        // @Ids is a table variable and comes through the second callback of FindVariables.
        AstNode ast = Parse("PV.Plot.Surface * @Ratio + (SELECT COUNT(*) FROM PV.Action A INNER JOIN @Ids I ON I.Id = A.Id WHERE A.DomainId = @DomainId)", out _);
        var tables = new List<string>();
        var variables = new List<string>();

        FindFields.Execute(ast, f => tables.Add(f.GetTableName()));
        FindVariables.Execute(ast, v => variables.Add(v.Name), t => variables.Add("table " + t.Name));
        // Each node is replaced after its children have been visited. ast is passed by ref so that
        // a replaced root would be written back. Here @Ratio becomes the literal 2.
        AstTransform.DepthFirstPostOrder(ref ast, n => n is LocalVariable { Name: "@Ratio" } ? new LiteralInteger(2) : n);

        Assert.Equal(new[] { "PV.Plot" }, tables);
        // Variables are reported in the order they appear in the text.
        Assert.Equal(new[] { "@Ratio", "table @Ids", "@DomainId" }, variables);
        Assert.StartsWith("(PV.Plot.Surface * 2) + (SELECT COUNT(*) FROM PV.Action A INNER JOIN @Ids I", AstToString.Execute(ast));
    }

    [Fact]
    public void AnOuterFieldUsedOnlyInAJoinConditionOfASubqueryIsFound()
    {
        // PV.Plot.FarmId appears only in the ON clause of a join inside the subquery, and it is
        // still reported as an outer field.
        AstNode ast = Parse("(SELECT COUNT(*) FROM PV.Action A INNER JOIN PV.Farm F ON F.Id = A.FarmId AND F.Id = PV.Plot.FarmId)", out _);
        var tables = new List<string>();

        FindFields.Execute(ast, f => tables.Add(f.GetTableName()));

        Assert.Equal(new[] { "PV.Plot" }, tables);
    }

    [Fact]
    public void ExpressionsSeparatedByCommasAreReadOneAfterTheOther()
    {
        var tokens = Tokenizer.Tokenize("P.A, P.B AS Second");
        int pos = 0;

        // The ref overload starts at pos and leaves it on the token that ended the expression,
        // here the comma.
        AstNode first = SqlExpressionParser.TryParse(tokens, ref pos, out string firstAlias);
        // The comma is stepped over by hand before the next expression is read.
        pos++;
        AstNode second = SqlExpressionParser.TryParse(tokens, ref pos, out string secondAlias);

        Assert.Equal(("P.A", ""), (AstToString.Execute(first), firstAlias));
        Assert.Equal(("P.B", "Second"), (AstToString.Execute(second), secondAlias));
        // After the last expression, pos equals the token count.
        Assert.Equal(tokens.Count, pos);
    }

    [Theory]
    [InlineData("CAST(P.Surface AS )")]
    [InlineData("P . Surface")]
    [InlineData("SELECT P.A")]
    public void AnExpressionThatDoesNotParseGivesNoTree(string expression)
    {
        // A parse failure gives a null tree and an empty alias, not an exception.
        Assert.Null(Parse(expression, out string alias));
        Assert.Equal(string.Empty, alias);
    }

    [Theory]
    [InlineData("P.Name # 1")]
    [InlineData("'not closed")]
    public void TextTheTokenizerCannotReadIsRejected(string expression)
    {
        // The tokenizer throws on text it cannot read, such as an unknown character or an unclosed
        // string, where the parser would return null.
        Assert.Throws<InvalidOperationException>(() => Tokenizer.Tokenize(expression));
    }
}
