/*
 * Checks the values the plot-action iteration prints, each read from a table placed in a
 * PlotDataCache. Two calculators run directly on a hand-built table, and two iteration requests
 * are driven through NeedIterationData with a reporting request that wraps the same cache. Every
 * case fixes one rule: a value is produced only when its field name is among the used fields, the
 * action is known and the table is loaded. Otherwise the result is empty or zero.
 */
using System.Data;
using global::PV.Engine.Entities.Printing.IterationParameters;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.IterationRequests.Calculators;
using Lanlavik.PV.Engine.Printing.ReportingRequests.PlotSelection;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Xunit;

namespace Lanlavik.PV.Engine.Printing.Tests;

/// <summary>
/// The per-action values the plot-action iteration prints from its cached tables.
/// </summary>
public class PlotActionCalculatorTests
{
    /// <summary>
    /// Two ids shared by the tests, so that each table mixes rows of the action asked for with rows
    /// of another action that must be left out.
    /// </summary>
    private static readonly Guid Action = Guid.NewGuid();
    private static readonly Guid OtherAction = Guid.NewGuid();

    [Fact]
    public void Contractor_national_ids_are_those_of_the_action_one_a_line_without_blanks()
    {
        var table = new DataTable();
        table.Columns.Add(NationalIdWorkContractorsCalculator.ActionIdColumnName, typeof(Guid));
        table.Columns.Add(NationalIdWorkContractorsCalculator.NationalIdColumnName, typeof(string));
        table.Rows.Add(Action, "11111111100011");
        table.Rows.Add(OtherAction, "22222222200022");
        // A null id and a blank id of the same action stay out of the result. The first assertion
        // prints only the two ids with digits, in row order, each followed by a new line, the last
        // one included.
        table.Rows.Add(Action, DBNull.Value);
        table.Rows.Add(Action, "  ");
        table.Rows.Add(Action, "33333333300033");
        var cache = new PlotDataCache();
        cache.PlotActionDataCache.NationalIdWorkContractorsActionDataTable = table;
        var used = new[] { "PINTERV_LISTE_SIRET_PRESTA_TRAVAUX" };

        Assert.Equal("11111111100011" + Environment.NewLine + "33333333300033" + Environment.NewLine,
            new NationalIdWorkContractorsCalculator(cache, used, Action).Execute());
        // Each of the next three calls removes one condition: the field is not used, the action id
        // is empty, or the cache's table was never set. The result is then the empty string rather
        // than null.
        Assert.Equal(string.Empty, new NationalIdWorkContractorsCalculator(cache, Array.Empty<string>(), Action).Execute());
        Assert.Equal(string.Empty, new NationalIdWorkContractorsCalculator(cache, used, Guid.Empty).Execute());
        Assert.Equal(string.Empty, new NationalIdWorkContractorsCalculator(new PlotDataCache(), used, Action).Execute());
    }

    [Fact]
    public void Seed_treatment_flag_is_read_from_the_actions_row_and_is_0_when_not_asked_or_not_found()
    {
        var table = new DataTable();
        table.Columns.Add(IsSeedTreatmentCalculator.ActionIdColumnName, typeof(Guid));
        // The flag column is named by its field literal, while the id column comes from the
        // calculator's constant.
        table.Columns.Add("PINTERV_EST_INTERV_TRAITEMENT_SEMENCE", typeof(int));
        table.Rows.Add(OtherAction, 0);
        table.Rows.Add(Action, 1);
        var cache = new PlotDataCache();
        cache.PlotActionDataCache.IsSeedTreatmentActionDataTable = table;
        var used = new[] { "PINTERV_EST_INTERV_TRAITEMENT_SEMENCE" };

        Assert.Equal(1, new IsSeedTreatmentCalculator(cache, used, Action).Execute());
        // An action with no row gives 0. So does a calculator whose field is not in the used list,
        // and a fresh cache without the table.
        Assert.Equal(0, new IsSeedTreatmentCalculator(cache, used, Guid.NewGuid()).Execute());
        Assert.Equal(0, new IsSeedTreatmentCalculator(cache, Array.Empty<string>(), Action).Execute());
        Assert.Equal(0, new IsSeedTreatmentCalculator(new PlotDataCache(), used, Action).Execute());
    }

    /// <summary>
    /// Builds the reporting request the iteration requests read from. Its ReportingDataCache wraps
    /// the given cache, and the unit conversion dictionary holds a factor for NoDocument and one
    /// for PlotJournal.
    /// </summary>
    private static PlotListReportingRequest Print(PlotDataCache cache) => new()
    {
        DocumentParameters = new DocumentParametersBase
        {
            UniqueFieldsParameters = new UniqueFieldsParameters
            {
                DicUnitConversionFromDocumentKinds = { [DocumentKinds.NoDocument] = 1m, [DocumentKinds.PlotJournal] = 10000m },
            },
        },
        ReportingDataCache = new ReportingDataCache(cache),
    };

    [Fact]
    public void Cadastral_orders_of_the_action_on_its_plot_are_all_printed_with_following_orders_as_ranges()
    {
        var support = Guid.NewGuid();
        var table = new DataTable();
        table.Columns.Add("ACTION_ID", typeof(Guid));
        table.Columns.Add("SUPPORT_ID", typeof(Guid));
        table.Columns.Add("CADASTRAL_ORDER", typeof(int));
        // Orders 1 to 3 and 7 to 8 follow each other and collapse into ranges, while 5 stands
        // alone.
        foreach (var order in new[] { 1, 2, 3, 5, 7, 8 })
        {
            table.Rows.Add(Action, support, order);
        }
        // Order 4 belongs to another action on the same support. Were it counted, it would join 3
        // and 5 and the text would read 1-5, 7-8.
        table.Rows.Add(OtherAction, support, 4);
        var cache = new PlotDataCache();
        cache.PlotActionDataCache.PlotActionCadastralPlotOrdersDataTable = table;
        var request = new PlotActionCalculatedPropertiesIterationRequest
        {
            ReportingRequest = Print(cache),
            IterationParameters = new PlotActionCalculatedPropertiesIterationParameters(),
            UsedFields = new List<string> { "PINTERV_ORDRE_CADASTRALES_PAR_PARCELLE" },
        };
        // Sets the cycle from the action and the support that the table rows use. The middle id is
        // a fresh value found in no table.
        request.InitCycleFromActionId(Action, Guid.NewGuid(), support);
        var e = new NeedIterationDataEventArgs(new Iteration(PlotActionCalculatedPropertiesIterationRequest.StaticName));

        request.NeedIterationData(this, e);

        // NeedIterationData fills DataSource with a reader, and Read must succeed before the used
        // field can be indexed on its row.
        Assert.True(e.DataSource.Read());
        Assert.Equal("1-3, 5, 7-8", e.DataSource["PINTERV_ORDRE_CADASTRALES_PAR_PARCELLE"]);
    }

    [Fact]
    public void Density_of_a_solid_fertiliser_with_no_weight_per_unit_is_0_and_its_row_is_still_printed()
    {
        var supply = Guid.NewGuid();
        var table = new DataTable();
        table.Columns.Add("ACTION_ID", typeof(Guid));
        table.Columns.Add("SUPPLY_ID", typeof(Guid));
        table.Columns.Add("UnitKindCode", typeof(string));
        table.Columns.Add("Conversion", typeof(decimal));
        table.Columns.Add("Pmg", typeof(decimal));
        table.Columns.Add("WorkedSurface", typeof(decimal));
        table.Columns.Add("Quantity", typeof(decimal));
        table.Columns.Add("SupplyKindId", typeof(int));
        table.Columns.Add("Supply_Cat", typeof(int));
        table.Columns.Add("DoseSeedNumber", typeof(int));
        table.Columns.Add("SYMBOL", typeof(string));
        table.Columns.Add("COEFF_CONVERSION", typeof(decimal));
        // One row of a solid fertiliser: empty unit kind, conversion 0, Pmg 2, worked surface
        // 10000, quantity 200, and a null symbol and conversion coefficient. With these values the
        // density is 0 and the row is still read, so the missing factor yields 0 rather than a
        // skipped row.
        table.Rows.Add(Action, supply, string.Empty, 0m, 2m, 10000m, 200m, 1, (int)SupplyCategories.FertiProductSolid, 0, DBNull.Value, DBNull.Value);
        var cache = new PlotDataCache();
        cache.PlotActionSupportSupplyDataCache.PlotActionSupportSupplyDensityDataTable = table;
        var request = new PlotActionSupportSupplyCalculatedPropertiesIterationRequest
        {
            ReportingRequest = Print(cache),
            IterationParameters = new PlotActionSupportSupplyCalculatedPropertiesIterationParameters(),
            UsedFields = new List<string> { "PARC_APPRO_DENSITE" },
            SupportId = Guid.NewGuid(),
            ActionId = Action,
            SupplyId = supply,
        };
        var e = new NeedIterationDataEventArgs(new Iteration(PlotActionSupportSupplyCalculatedPropertiesIterationRequest.StaticName));

        request.NeedIterationData(this, e);

        Assert.True(e.DataSource.Read());
        Assert.Equal(0m, e.DataSource["PARC_APPRO_DENSITE"]);
    }
}
