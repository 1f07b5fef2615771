/*
 * Exercises two helpers that need no database. The operation price foreign key handler is checked
 * the same way as the other handlers. FertiPlotFertiListDataTable builds the DataTable passed as a
 * table-valued parameter; the test checks its column order and each value a single Insert writes.
 */
using System;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Economic.Operation;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Core.Economic.Operation;
using Lanlavik.PV.Core.Fertilizing;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// The rules the supply, economic and fertilizing services rest on without a database: the foreign key
/// violations of an operation price, the table-valued parameter of the ferti plot list data.
/// </summary>
public class SupplyEconomicFertilizingTests
{
    [Fact]
    public void An_operation_price_farm_group_violation_goes_on_the_price_or_on_the_result_and_other_keys_add_nothing()
    {
        var handler = new SqlDataExceptionHandlerOperationPrice();
        // The constraint name comes from the shared constraint constants, so renaming the constant
        // there carries over into the test.
        var farmGroupKey = new SqlBusinessViolation { ConstraintName = Common.DatabaseConstraint.OperationPrice.FK_OperationPrice_FarmGroup_FarmGroupId };

        var onEntity = new BusinessResult();
        handler.ForeignKeyAnalysis(farmGroupKey, new OperationPrice { Id = Guid.NewGuid() }, onEntity);
        var onResult = new BusinessResult();
        handler.ForeignKeyAnalysis(farmGroupKey, null, onResult);
        var other = new BusinessResult();
        handler.ForeignKeyAnalysis(new SqlBusinessViolation { ConstraintName = "FK_OperationPrice_Operation_OperationId" }, null, other);

        // AllViolations finds the one error while Violations is empty, so when a price is given
        // the error is kept below the result level.
        Assert.Equal(BusinessErrorKindsPV.SQL.FKViolation, Assert.Single(onEntity.AllViolations()).ErrorKind);
        Assert.Empty(onEntity.Violations);
        Assert.Equal(BusinessErrorKindsPV.SQL.FKViolation, Assert.Single(onResult.Violations).ErrorKind);
        Assert.True(other.IsSuccess);
    }

    [Fact]
    public void A_ferti_plot_list_data_row_carries_the_kind_as_its_number_and_the_domain()
    {
        using var table = FertiPlotFertiListDataTable.Create();
        Guid fertiPlotId = Guid.NewGuid(), listDataId = Guid.NewGuid();

        // Insert takes the domain first. The kind is stored as its int value, so Waterlogging goes
        // in as (int)FertiListDataKind.Waterlogging rather than as the enum.
        FertiPlotFertiListDataTable.Insert(table, 7, fertiPlotId, FertiListDataKind.Waterlogging, listDataId);

        var row = table.Rows.Cast<System.Data.DataRow>().Single();
        // The names are compared in order because SQL Server matches the columns of a table-valued
        // parameter by position.
        Assert.Equal(new[] { "FertiPlotId", "FertiListDataKindId", "FertiListDataId", "DomainId" }, table.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
        Assert.Equal(fertiPlotId, row["FertiPlotId"]);
        Assert.Equal((int)FertiListDataKind.Waterlogging, row["FertiListDataKindId"]);
        Assert.Equal(listDataId, row["FertiListDataId"]);
        Assert.Equal(7, row["DomainId"]);
    }
}
