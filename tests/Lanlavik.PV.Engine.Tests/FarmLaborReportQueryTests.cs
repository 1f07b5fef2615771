using System.Reflection;
using Lanlavik.PV.Common;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Xunit;

namespace Lanlavik.PV.Engine.Tests;

/// <summary>The SQL of the farm labour reports.</summary>
public class FarmLaborReportQueryTests
{
    [Fact]
    public void A_report_with_no_worker_selected_keeps_the_rows_of_every_worker()
    {
        var filter = new FarmLaborReportFilter { FarmLaborConcept = Concept.FarmLabor, FarmLaborIds = new List<Guid>(), SelectedFarmIds = new List<Guid>() };

        var sql = (string)typeof(FarmLaborReportDalService).GetMethod("GetFarmLaborReportQuery", BindingFlags.NonPublic | BindingFlags.Static)!
            .Invoke(null, new object[] { filter, ";" })!;

        // The worker tables are inner-joined: a filter on a null worker id would leave no action nor maintenance row.
        Assert.DoesNotContain("PV.Third.Id IS NULL", sql);
        Assert.DoesNotContain("T.Id IS NULL", sql);
    }
}
