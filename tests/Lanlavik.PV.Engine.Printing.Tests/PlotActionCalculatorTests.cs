using System.Data;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.IterationRequests.Calculators;
using Xunit;

namespace Lanlavik.PV.Engine.Printing.Tests;

/// <summary>
/// The per-action values the plot-action iteration prints from its cached tables.
/// </summary>
public class PlotActionCalculatorTests
{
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
        table.Rows.Add(Action, DBNull.Value);
        table.Rows.Add(Action, "  ");
        table.Rows.Add(Action, "33333333300033");
        var cache = new PlotDataCache();
        cache.PlotActionDataCache.NationalIdWorkContractorsActionDataTable = table;
        var used = new[] { "PINTERV_LISTE_SIRET_PRESTA_TRAVAUX" };

        Assert.Equal("11111111100011" + Environment.NewLine + "33333333300033" + Environment.NewLine,
            new NationalIdWorkContractorsCalculator(cache, used, Action).Execute());
        Assert.Equal(string.Empty, new NationalIdWorkContractorsCalculator(cache, Array.Empty<string>(), Action).Execute());
        Assert.Equal(string.Empty, new NationalIdWorkContractorsCalculator(cache, used, Guid.Empty).Execute());
        Assert.Equal(string.Empty, new NationalIdWorkContractorsCalculator(new PlotDataCache(), used, Action).Execute());
    }

    [Fact]
    public void Seed_treatment_flag_is_read_from_the_actions_row_and_is_0_when_not_asked_or_not_found()
    {
        var table = new DataTable();
        table.Columns.Add(IsSeedTreatmentCalculator.ActionIdColumnName, typeof(Guid));
        table.Columns.Add("PINTERV_EST_INTERV_TRAITEMENT_SEMENCE", typeof(int));
        table.Rows.Add(OtherAction, 0);
        table.Rows.Add(Action, 1);
        var cache = new PlotDataCache();
        cache.PlotActionDataCache.IsSeedTreatmentActionDataTable = table;
        var used = new[] { "PINTERV_EST_INTERV_TRAITEMENT_SEMENCE" };

        Assert.Equal(1, new IsSeedTreatmentCalculator(cache, used, Action).Execute());
        Assert.Equal(0, new IsSeedTreatmentCalculator(cache, used, Guid.NewGuid()).Execute());
        Assert.Equal(0, new IsSeedTreatmentCalculator(cache, Array.Empty<string>(), Action).Execute());
        Assert.Equal(0, new IsSeedTreatmentCalculator(new PlotDataCache(), used, Action).Execute());
    }
}
