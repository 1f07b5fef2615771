/*
 * Checks the fertilizing formula pipeline end to end: each formula is compiled with a Recognizer
 * that maps input codes to engine value codes and types, and the resulting root node is evaluated
 * by an Evaluator bound to a BellatroFertiEngine. An engine that reads plot inputs must first get
 * a FertiEngineData through Initialize, and must be initialized again after that data changes. The
 * last tests check how intake-dose columns are named and that the back-office service reports a
 * parse failure as an error violation instead of throwing.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Engine.Fertilizing;
using Lanlavik.PV.Engine.Fertilizing.BackOffice;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Engine.Parser;
using Xunit;

namespace Lanlavik.PV.Engine.Tests;

/// <summary>Formulas of the fertilizing engine compiled, then evaluated by its Evaluator over the engine's values.</summary>
public class FertiEngineEvaluatorTests
{
    /// <summary>Names the engine's input values: RDT the objective yield, RELIQUAT the estimated remains, CULTURE the crop,
    /// DATE_APPORT the action's starting date, DATE_RECOLTE the harvesting date.</summary>
    private sealed class Recognizer : INodeRecognizer
    {
        /// <summary>
        /// An unknown code sets Code to null and returns false; the tuple keeps the node's current
        /// value type, so only known codes are retyped.
        /// </summary>
        public bool RecognizeVariableNode(VariableNode variableNode)
        {
            (variableNode.Code, variableNode.NodeValueType) = variableNode.LocalCode switch
            {
                "RDT" => ("ObjectiveYield", NodeValueType.Numeric),
                "RELIQUAT" => ("EstimatedRemains", NodeValueType.Numeric),
                "CULTURE" => ("Crop", NodeValueType.Alpha),
                "DATE_APPORT" => ("ActionStartingDate", NodeValueType.Date),
                "DATE_RECOLTE" => ("HarvestingDate", NodeValueType.Date),
                _ => (null, variableNode.NodeValueType),
            };
            return variableNode.Code != null;
        }

        public bool RecognizeTableNode(TableNode tableNode) => false;

        public bool RecognizeCriteriaCode(Criteria criteria) => false;
    }

    /// <summary>
    /// When no engine is given, a new BellatroFertiEngine built with false is used, so constant
    /// formulas need no initialized data.
    /// </summary>
    private static object Evaluate(string formula, BellatroFertiEngine engine = null)
        => new Evaluator(engine ?? new BellatroFertiEngine(false)).EvaluateNode(new Compiler(new Recognizer()).Compile(formula).RootNode);

    [Theory]
    [InlineData("MAX(2 ^ 3; ABS(-10)) - 12 / 4", 7)]
    [InlineData("SI 3 > 2 ET 1 = 1 ALORS 1,5 * 2 SINON 0", 3)]
    [InlineData("12 / 0", 12)] // a zero divisor counts as 1
    public void A_compiled_formula_evaluates_to_its_value(string formula, decimal expected)
    {
        Assert.Equal(expected, Evaluate(formula));
    }

    [Theory]
    [InlineData("BLE", 80, 40, 200)]
    [InlineData("ORGE", 10, 40, 0)] // remains over the need: nothing to bring
    [InlineData("COLZA", 80, 40, 0)] // another crop
    public void A_nitrogen_balance_is_computed_from_the_plot_inputs(string crop, decimal yield, decimal remains, decimal dose)
    {
        var data = new FertiEngineData();
        data.FertiEngineDataIn.PlotDataValue.Id = Guid.NewGuid();
        data.FertiEngineDataIn.Crop.Value = crop;
        data.FertiEngineDataIn.ObjectiveYield.Value = yield;
        data.FertiEngineDataIn.EstimatedRemains.Value = remains;
        var engine = new BellatroFertiEngine(false);
        // The inputs are set on data before Initialize; the date test shows that a value changed
        // later is seen only after another Initialize.
        engine.Initialize(data, FertiElements.N);

        // Traced: BLE gives 80 * 3 - 40 = 200; ORGE gives 10 * 3 - 40 = -10, which MAX lifts to 0;
        // COLZA is not in the list, so the SINON branch gives 0.
        Assert.Equal(dose, Evaluate("SI CULTURE = {BLE;ORGE} ALORS MAX(RDT * 3 - RELIQUAT; 0) SINON 0", engine));
    }

    [Fact]
    public void A_date_less_a_date_that_has_no_value_has_no_value()
    {
        var data = new FertiEngineData();
        data.FertiEngineDataIn.PlotDataValue.Id = Guid.NewGuid();
        data.FertiEngineDataIn.ActionStartingDate.Value = new DateTime(2025, 3, 10, 12, 0, 0);
        var engine = new BellatroFertiEngine(false);
        engine.Initialize(data, FertiElements.N);

        Assert.Null(Evaluate("DATE_APPORT - DATE_RECOLTE", engine)); // no harvesting date

        data.FertiEngineDataIn.HarvestingDate.Value = new DateTime(2025, 3, 8);
        // Initialize again so the engine takes the harvesting date now set on data.
        engine.Initialize(data, FertiElements.N);
        // The difference is in days, fractions included: 10 March at 12:00 less 8 March at 00:00
        // is 2.5.
        Assert.Equal(2.5m, Evaluate("DATE_APPORT - DATE_RECOLTE", engine));
    }

    /// <summary>The intake-dose query names each dose column by element, fertilizer kind and dose kind: four columns an element, the last (calcium) at 23.</summary>
    [Theory]
    [InlineData(FertiElements.N, FertilizerKinds.Mineral, IntakeDoseKinds.Organic, "N1")]
    [InlineData(FertiElements.K, FertilizerKinds.Organic, IntakeDoseKinds.Organic, "Soufre")]
    [InlineData(FertiElements.Ca, FertilizerKinds.Organic, IntakeDoseKinds.Mineral, "SeleniumH2")]
    public void Each_intake_dose_has_its_own_column(FertiElements element, FertilizerKinds fertilizerKind, IntakeDoseKinds doseKind, string column)
    {
        Assert.Equal(column, BellatroFertiEngineService.GetCalcIntakeDoseColumnName(element, fertilizerKind, doseKind));
        // OrgMineral expands to its two selected flags, Mineral first, then Organic.
        Assert.Equal(new[] { FertilizerKinds.Mineral, FertilizerKinds.Organic }, FertilizerKinds.OrgMineral.GetAllSelectedItems(false));
    }

    [Fact]
    public void A_formula_that_does_not_parse_comes_back_as_a_syntax_error()
    {
        var service = new BOFertiService();

        // A trailing operator does not parse, so exactly one violation comes back and it is an
        // error; the completed formula gives no violation at all.
        var violation = Assert.Single(service.CompileFormulaText("(1 + 2) *").Violations);
        Assert.Equal(BusinessViolationLevel.Error, violation.Level);
        Assert.StartsWith("SYNTAXE - Erreur dans la formule Test", violation.Message);
        Assert.Empty(service.CompileFormulaText("(1 + 2) * 3").Violations);
    }
}
