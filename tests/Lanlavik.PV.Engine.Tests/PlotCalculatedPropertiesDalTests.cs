/*
 * Reaches private helpers of DataAccessDalService by reflection and checks their outputs without a
 * database. The helpers cover the N and P export split chosen by export method and residue id, the
 * period clause of the action query for a period kind, and the crop destination of a meadow
 * farming mode code. The last test checks the sort columns that LoadAction records in the filter
 * before its failed connection.
 */
using System.Reflection;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Xunit;

namespace Lanlavik.PV.Engine.Tests;

/// <summary>
/// The plot calculated properties print (DataAccessDalService.CropExport): the N/P/K exports of a crop read from its residue
/// rows, and the period clause of the action query as the filter's period kind asks; the meadow destination the ferti
/// prints give a farming mode (DataAccessDalService.FertiPlotAction); the sort columns the action print selects (DataAccessDalService.Action).
/// </summary>
public class PlotCalculatedPropertiesDalTests
{
    /// <summary>
    /// The helpers return both results through out parameters, so the last two argument slots start
    /// null and are read back from the array after Invoke.
    /// </summary>
    private static (decimal Export, decimal Residue) Exports(string method, CropExport cropExport, int exportMethod, int? residuesId)
    {
        object[] args = { cropExport, exportMethod, residuesId, null, null };
        typeof(DataAccessDalService).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, args);
        return ((decimal)args[3], (decimal)args[4]);
    }

    /// <summary>
    /// Grain and GrainLeaf hold residue quantities, only Grain has N exports and only Residus has P
    /// exports, so each assertion shows which row a method and residue id read.
    /// </summary>
    private static CropExport Crop() => new()
    {
        Residues = new List<Residues>
        {
            new() { CropResidueId = (int)CropResidues.Grain, ResiduesValue = 30m, MainProductNExportValue = 2.5m, ResiduesNExportValue = 0.8m },
            new() { CropResidueId = (int)CropResidues.GrainLeaf, ResiduesValue = 45m },
            new() { CropResidueId = (int)CropResidues.Residus, MainProductPExportValue = 1.1m, ResiduesPExportValue = 0.4m },
        }
    };

    [Fact]
    public void NExportIsTheGrainOrGrainLeafQuantityWithoutTheResidueMethod()
    {
        // With method 0 the export is a residue quantity: id 3 reads the Grain row (30), id 1 the
        // GrainLeaf row (45), and a null id gives 0; the residue part stays 0.
        Assert.Equal((30m, 0m), Exports("GetExportsN", Crop(), 0, 3));
        Assert.Equal((45m, 0m), Exports("GetExportsN", Crop(), 0, 1));
        Assert.Equal((0m, 0m), Exports("GetExportsN", Crop(), 0, null));
    }

    [Fact]
    public void ResidueMethodTakesTheMainProductExportAndTheResidueRowForResidues3()
    {
        // With method 1 the main product export is taken whatever the id, but the residue export
        // only for id 3: 2.5 and 0.8, against 2.5 and 0 for id 1.
        Assert.Equal((2.5m, 0.8m), Exports("GetExportsN", Crop(), 1, 3));
        Assert.Equal((2.5m, 0m), Exports("GetExportsN", Crop(), 1, 1));
        Assert.Equal((1.1m, 0.4m), Exports("GetExportsP", Crop(), 1, 3));
        // P under method 0 yields nothing here, both parts 0, even though the Residus row holds P
        // exports.
        Assert.Equal((0m, 0m), Exports("GetExportsP", Crop(), 0, 3));
    }

    [Fact]
    public void ActionQueryFiltersByDatesForAPeriodAndByHarvestYearForAHarvestPeriod()
    {
        // Only the period kind is set on the filter; the assertions read the SQL text for
        // parameter names, since nothing is executed.
        string Query(PeriodKind kind, Guid harvestYearId) => (string)typeof(DataAccessDalService)
            .GetMethod("GetQueryForActionCategeryWithParam", BindingFlags.NonPublic | BindingFlags.Static)!
            .Invoke(null, new object[] { new PlotCalculatedPropertiesPrintingFilter { PeriodKindId = (int)kind }, harvestYearId })!;

        var period = Query(PeriodKind.Period, Guid.NewGuid());
        Assert.Contains("@StartingDate", period);
        Assert.DoesNotContain("@HarvestYearId", period);

        var harvest = Query(PeriodKind.HarvestYear, Guid.NewGuid());
        Assert.Contains("PV.Action.HarvestYearId = @HarvestYearId", harvest);
        Assert.DoesNotContain("@StartingDate", harvest);

        // An empty harvest year id drops the harvest year clause even when the period kind asks
        // for a harvest year.
        Assert.DoesNotContain("@HarvestYearId", Query(PeriodKind.HarvestYear, Guid.Empty));
    }

    [Fact]
    public void MeadowFarmingModeGivesItsDestinationAndAnUnknownModeNone()
    {
        // The overload is chosen by its single string parameter, and the instance method is
        // invoked on a fresh service.
        int Destination(string code) => (int)typeof(DataAccessDalService)
            .GetMethod("GetCropDestinationId", BindingFlags.NonPublic | BindingFlags.Instance, new[] { typeof(string) })!
            .Invoke(new DataAccessDalService(), new object[] { code })!;

        Assert.Equal((int)CropDestination.PermanentConvertibleGrassland, Destination(MeadowFarmingModeCode.FASTROTATIONGRAZING));
        Assert.Equal((int)CropDestination.Hey, Destination(MeadowFarmingModeCode.HAYREGROWTH));
        Assert.Equal((int)CropDestination.Grazing, Destination(MeadowFarmingModeCode.SLOWROTATIONGRAZING));
        // A code outside the known meadow modes gives 0 rather than an exception.
        Assert.Equal(0, Destination("UNKNOWN"));
    }

    [Fact]
    public void ActionPrintSelectsTheColumnsOfALowerCaseOrAscendingSort()
    {
        // ??= supplies a French context only when none is current, keeping one set earlier in the
        // same process.
        ServiceContext.Current ??= new ServiceContext { Language = System.Globalization.CultureInfo.GetCultureInfo("fr-FR"), Country = "FR" };
        var filter = new ActionPrintingFilter { UsedFields = new List<string>() };

        // No server here: the query cannot run without a connection string, but the sort columns are already in the used fields.
        Assert.Throws<InvalidOperationException>(() => new DataAccessDalService().LoadAction(filter, "order by INTERV_EFFICACITE asc, INTERV_ACTIVIDAD DESC", new Connect(), null));

        // Both columns are recorded in clause order, with the lower-case asc and the upper-case
        // DESC alike, although the load itself threw.
        Assert.Equal(new[] { "INTERV_EFFICACITE", "INTERV_ACTIVIDAD" }, filter.UsedFields);
    }
}
