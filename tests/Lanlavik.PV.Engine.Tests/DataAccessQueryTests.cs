/*
 * Checks SQL text built by the print data access. One test runs a real load through SqlOf, whose
 * capture collects the commands matching a marker; the other calls private static query builders
 * by reflection and searches their text.
 */
using System.Reflection;
using Lanlavik.PV.Common;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.DataAccess.Equipment;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Tests;
using Microsoft.Data.SqlClient;
using Xunit;

namespace Lanlavik.PV.Engine.Tests;

/// <summary>The SQL the print data access builds, read as SqlClient reports each command before it finds the connection closed.</summary>
public class DataAccessQueryTests
{
    [Fact]
    public void The_total_supply_of_an_export_is_still_grouped_by_supply()
    {
        // The ??= keeps any context already set, so this fr-FR one is only a fallback.
        ServiceContext.Current ??= new ServiceContext { Language = System.Globalization.CultureInfo.GetCultureInfo("fr-FR"), Country = "FR" };
        var filter = new ActionTotalSupplyFilter { ActionId = Guid.NewGuid(), HarvestYearId = Guid.NewGuid(), AllExportFields = true, UsedFields = new List<string>() };

        var sql = SqlOf("PV.ActionSupport_Supply", () => new DataAccessDalService().LoadActionTotalSupply(filter, string.Empty, new Connect(), null));

        // The comma after PV.Supply.Name means the regex also requires further grouping columns
        // after it.
        Assert.Matches(@"GROUP BY\s+PV\.Supply\.Name,", sql);
    }

    [Fact]
    public void The_equipment_costs_list_and_price_every_kind_for_kind_0_as_their_maintenances_do()
    {
        // Kind 0 loads the maintenances of every kind; the equipment rows and the supplies they are keyed on must follow.
        string Query(string builder, params object[] args) => (string)typeof(EquipmentMaintenanceDAL)
            .GetMethod(builder, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, args)!;

        // Reflection passes arguments by position: this builder takes the bool first, the next
        // takes the PeriodKind first.
        Assert.Contains("(@EquipmentKindId = 0 OR E.EquipmentKindId = @EquipmentKindId)", Query("BuildQueryForLoadEquipmentInfo", true, PeriodKind.HarvestYear));
        Assert.Contains("(@EquipmentKindId = 0 OR E.EquipmentKindId = @EquipmentKindId)", Query("BuildQueryForGetSupplyIds", PeriodKind.HarvestYear, true));
    }

    private static string SqlOf(string marker, Action run)
    {
        var commands = new List<SqlCommand>();
        using (SqlCommandCapture.Subscribe(marker, commands))
        {
            // The load is expected to fail, and any exception type passes.
            Assert.ThrowsAny<Exception>(run);
        }
        // Fails unless exactly one captured command matched the marker.
        return Assert.Single(commands).CommandText;
    }
}
