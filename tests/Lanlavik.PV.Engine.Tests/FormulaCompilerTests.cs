/*
 * Checks the formula compiler on its own: a Recognizer says which variable, table and criteria
 * names exist and what value types they have, and Compile turns the formula text into a typed node
 * tree or throws. The tree tests pin operator precedence and associativity, the SI/ALORS/SINON
 * shape, value lists, tables with criteria, periods and functions. The other tests check the
 * exception kind and position for text that does not parse, and the exceptions for unknown names
 * and mismatched types.
 */
using Lanlavik.Data;
using Lanlavik.PV.Engine.Fertilizing;
using Lanlavik.PV.Engine.Parser;
using Xunit;

namespace Lanlavik.PV.Engine.Tests;

/// <summary>The formula compiler of the fertilizing engine, through the GOLD engine stand-in and its grammar table.</summary>
public class FormulaCompilerTests
{
    /// <summary>Knows numeric variables N_SOL, DOSE and ANNEE, text variable CULTURE, table RDT and criteria SOL, ZONE.</summary>
    private sealed class Recognizer : INodeRecognizer
    {
        /// <summary>
        /// Known numeric names get a prefixed Code, and CULTURE is typed as text with its Code left
        /// unset. Any other name returns false, which Compile reports as an
        /// UnknownVariableException carrying the local code.
        /// </summary>
        public bool RecognizeVariableNode(VariableNode variableNode)
        {
            switch (variableNode.LocalCode)
            {
                case "N_SOL":
                case "DOSE":
                case "ANNEE":
                    variableNode.Code = "CODE_" + variableNode.LocalCode;
                    variableNode.NodeValueType = NodeValueType.Numeric;
                    return true;
                case "CULTURE":
                    variableNode.NodeValueType = NodeValueType.Alpha;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The type is set before the name check, so even a rejected table node is marked numeric;
        /// only RDT is accepted.
        /// </summary>
        public bool RecognizeTableNode(TableNode tableNode)
        {
            tableNode.NodeValueType = NodeValueType.Numeric;
            return tableNode.LocalCode == "RDT";
        }

        /// <summary>
        /// Only SOL and ZONE pass as criteria, so RDT[SOL;PH] fails on PH.
        /// </summary>
        public bool RecognizeCriteriaCode(Criteria criteria) => criteria.CriteriaLocalCode is "SOL" or "ZONE";
    }

    private static Node Compile(string formula) => new Compiler(new Recognizer()).Compile(formula).RootNode;

    [Fact]
    public void Compile_builds_the_typed_tree_of_a_conditional_dose()
    {
        // The trailing // text is a comment, and Compile ignores it.
        var root = Assert.IsType<IfThenElseNode>(Compile("SI N_SOL > 10 ET CULTURE = {BLE;ORGE} ALORS DOSE - N_SOL * 2 SINON 0 // reliquat"));

        Assert.Equal(NodeValueType.Numeric, root.NodeValueType);
        var condition = Assert.IsType<BinaryNode>(root.IfChild);
        Assert.Equal(BinaryOperator.And, condition.Operator);
        var inList = Assert.IsType<BinaryNode>(condition.RightChild);
        // CULTURE = {BLE;ORGE} compiles to a binary node whose right child is the list of the two
        // values.
        Assert.Equal(new[] { "BLE", "ORGE" }, Assert.IsType<ListNode>(inList.RightChild).ValueListNodes.Select(v => v.Value));
        // '*' binds before '-'
        var then = Assert.IsType<BinaryNode>(root.ThenChild);
        Assert.Equal(BinaryOperator.Substract, then.Operator);
        Assert.Equal(BinaryOperator.Mult, Assert.IsType<BinaryNode>(then.RightChild).Operator);
        Assert.Equal(2m, ((ConstantNode)((BinaryNode)then.RightChild).RightChild).Value);
    }

    [Fact]
    public void Compile_reads_functions_tables_periods_and_powers()
    {
        // Parsed as MAX(RDT[SOL;ZONE] ^ (2 ^ 3); ABS(-(1,5))): the first argument becomes the left
        // child and the second the right.
        var max = Assert.IsType<BinaryNode>(Compile("MAX(RDT[SOL;ZONE] ^ 2 ^ 3; ABS(-1,5))"));
        Assert.Equal(BinaryOperator.Max, max.Operator);
        var power = Assert.IsType<BinaryNode>(max.LeftChild);
        Assert.Equal(BinaryOperator.Power, power.Operator);
        Assert.Equal(new[] { "SOL", "ZONE" }, Assert.IsType<TableNode>(power.LeftChild).Criterias.Select(c => c.CriteriaLocalCode));
        Assert.IsType<BinaryNode>(power.RightChild); // 2 ^ 3: right associative
        Assert.Equal(1.5m, ((ConstantNode)((UnaryNode)((UnaryNode)max.RightChild).Child).Child).Value); // ABS(-(1,5))

        // A period {day/month/year} keeps the day and month as numbers and the year as a variable
        // node.
        var period = Assert.IsType<PeriodNode>(((BinaryNode)Compile("{15/2/ANNEE} + 10")).LeftChild);
        Assert.Equal((15, 2, "ANNEE"), (period.Day, period.Month, period.Year.LocalCode));
    }

    [Theory]
    [InlineData("N_SOL +", BusinessErrorKindsPV.Parser.Syntax, 1, 8)]
    [InlineData("N_SOL\n  # 2", BusinessErrorKindsPV.Parser.Lexical, 2, 3)]
    [InlineData("1 /* open", BusinessErrorKindsPV.Parser.Comment, 1, 3)]
    [InlineData("SI N_SOL > 1 ALORS 2", BusinessErrorKindsPV.Parser.MissingIfChild, 1, 1)]
    [InlineData("{31/4/ANNEE}", BusinessErrorKindsPV.Parser.Lexical, 1, 1)]
    public void Compile_rejects_a_formula_that_does_not_parse_at_its_position(string formula, int errorKind, int line, int column)
    {
        var e = Assert.Throws<ParseException>(() => Compile(formula));
        Assert.Equal((errorKind, line, column), (e.ErrorKind, e.Line, e.Column));
    }

    [Fact]
    public void Compile_rejects_unknown_names_and_mismatched_types()
    {
        Assert.Equal("AZOTE", Assert.Throws<UnknownVariableException>(() => Compile("N_SOL + AZOTE")).Code);
        Assert.Equal("PH", Assert.Throws<UnknownVariableException>(() => Compile("RDT[SOL;PH]")).Code);
        // A number with a boolean, a numeric condition, and a number branch against a boolean
        // branch each throw MatchTypeException.
        Assert.Throws<MatchTypeException>(() => Compile("N_SOL + VRAI"));
        Assert.Throws<MatchTypeException>(() => Compile("SI N_SOL ALORS 1 SINON 2"));
        Assert.Throws<MatchTypeException>(() => Compile("SI N_SOL > 1 ALORS 1 SINON FAUX"));
    }
}
