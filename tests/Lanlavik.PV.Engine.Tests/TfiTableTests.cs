/*
 * Checks the DataTable helpers that shape treatment TFI records for the table-valued parameter.
 * CreateDataTableWithRows builds and fills the table, merging records that share an action, supply
 * and support into one row. AddRowsToDataTable appends to an existing table that has the fixed
 * column set.
 */
using System.Data;
using Lanlavik.PV.Common.Tfi;
using Lanlavik.PV.Engine.Tfi;
using Xunit;

namespace Lanlavik.PV.Engine.Tests;

/// <summary>
/// The rows of the PV.ActionSupportSupplyTfiTableType table-valued parameter that the TFI adder and filterer send:
/// one row per (action, supply, support), in the domain given, absent values as NULL.
/// </summary>
public class TfiTableTests
{
    [Fact]
    public void Treatments_become_one_row_per_action_supply_support_in_the_given_domain()
    {
        Guid action = Guid.NewGuid(), support = Guid.NewGuid(), supply = Guid.NewGuid();
        // first and repeated share action, support and supply; row 0 carries first's values, so
        // the earlier record is kept and repeated is dropped.
        var first = new ActionSupportSupplyTfi { ActionId = action, SupportId = support, SupplyId = supply, TfiComputedStateId = 3, ComputedValue = 1.5m, SegmentCode = "H", TfiId = "tfi-1" };
        var repeated = new ActionSupportSupplyTfi { ActionId = action, SupportId = support, SupplyId = supply, ComputedValue = 2.0m };
        var other = new ActionSupportSupplyTfi { ActionId = action, SupportId = support, SupplyId = Guid.NewGuid() };

        using DataTable table = ActionSupportSupplyTfiTableHelper.CreateDataTableWithRows(new[] { first, repeated, other }, 42);

        // Three records give two rows: first, and other with its own supply.
        Assert.Equal(2, table.Rows.Count);
        DataRow row = table.Rows[0];
        Assert.Equal(1.5m, row["ComputedValue"]);
        Assert.Equal(3, row["TfiComputedStateId"]);
        Assert.Equal("H", row["SegmentCode"]);
        // The records carry no domain; the argument is written into every row.
        Assert.All(table.Rows.Cast<DataRow>(), r => Assert.Equal(42, r["DomainId"]));
        // Absent optional values go as NULL.
        DataRow second = table.Rows[1];
        // other sets no optional value, so its columns hold DBNull rather than a default such as
        // 0.
        Assert.Equal(DBNull.Value, second["ComputedValue"]);
        Assert.Equal(DBNull.Value, second["DigitalSignature"]);
        Assert.Equal(DBNull.Value, second["ReferentialDose"]);
    }

    [Fact]
    public void Rows_are_appended_in_the_table_type_column_order()
    {
        using DataTable table = ActionSupportSupplyTfiTableHelper.CreateDataTable();
        // Two separate appends both stay, since their action ids differ.
        ActionSupportSupplyTfiTableHelper.AddRowsToDataTable(new[] { new ActionSupportSupplyTfi { ActionId = Guid.NewGuid() } }, 1, table);
        ActionSupportSupplyTfiTableHelper.AddRowsToDataTable(new[] { new ActionSupportSupplyTfi { ActionId = Guid.NewGuid() } }, 1, table);

        Assert.Equal(2, table.Rows.Count);
        // The order must match the table type, because table-valued parameter columns are matched
        // by position.
        Assert.Equal(
            new[] { "ActionId", "SupportId", "SupplyId", "DomainId", "TfiComputedStateId", "ComputedValue", "DigitalSignature", "SegmentCode", "ReferentialDose", "WarningCode", "UnitCode", "TfiId" },
            table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
    }
}
