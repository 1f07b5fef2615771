/*
 * Rewrites the PV.StockSupply rows of one farm for one harvest year. It collects the supplies used
 * that year by the farms ManagedFarmsIds returns, loads their movements, deletes the farm's
 * existing rows and inserts one row per supply, all in a single session. Farm and HarvestYearId
 * must be set before Execute. Each stage returns early once the shared BusinessResult reports
 * failure, and the session is completed only if it still reports success after the inserts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Economic.Utility;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Engine.Economic.Stock
{
    /// <summary>
    /// Recomputes the stored supply stock of a farm (with the farms it buys for) for one harvest year (PV.StockSupply):
    /// per supply used that year, the stock before the year's first movement, the consumption, the purchases, the
    /// inventory gaps and the stock after the year's last movement.
    /// </summary>
    public class StockUpdater : IDisposable
    {
        private readonly BusinessResult _businessResult;
        private readonly Connect _connect;

        public StockUpdater(BusinessResult businessResult, Connect connect)
        {
            _businessResult = businessResult;
            _connect = connect;
        }

        /// <summary>
        /// Must be set before Execute: its Id keys the deleted and inserted rows, and its managed
        /// farms widen both the supply set and the stock figures.
        /// </summary>
        public Farm Farm { get; set; }

        public Guid HarvestYearId { get; set; }

        public void Execute()
        {
            var farmIds = Farm.ManagedFarmsIds();
            // The per-farm supply lists are merged into one set, so a supply used by several farms
            // still gets a single row.
            var supplyIds = new HashSet<Guid>(EconomicDalService.GetHarvestYearSupplyIdsUsed(HarvestYearId, farmIds, _connect, _businessResult).Values.SelectMany(item => item));
            if (!_businessResult.IsSuccess)
            {
                return;
            }

            // Movements are loaded for all managed farms and the whole supply set, over all dates;
            // the year is filtered per supply below.
            var loader = new MovementLoader(_businessResult, _connect) { FarmIds = farmIds, SupplyIds = supplyIds };
            loader.Execute();
            if (!_businessResult.IsSuccess)
            {
                return;
            }

            const string deleteSql = @"
DELETE FROM PV.StockSupply
WHERE PV.StockSupply.DomainId = @DomainId AND PV.StockSupply.FarmId = @FarmId AND PV.StockSupply.HarvestYearId = @HarvestYearId
;";
            const string insertSql = @"
INSERT INTO PV.StockSupply (Id, DomainId, FarmId, HarvestYearId, SupplyId, PreviousStock, TotalConsumption, TotalInvoice, GapInventory, EndingStock)
VALUES (NEWID(), @DomainId, @FarmId, @HarvestYearId, @SupplyId, @PreviousStock, @TotalConsumption, @TotalInvoice, @GapInventory, @EndingStock)
;";
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
            {
                // The delete runs first, so a supply no longer used this year loses its old row
                // instead of keeping stale figures.
                using (var command = session.CreateSqlCommand(deleteSql))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", Farm.Id));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", HarvestYearId));
                    command.ExecuteNonQuery();
                }

                using (var command = session.CreateSqlCommand(insertSql))
                {
                    // One command is reused for every supply; ClearParams drops the previous
                    // supply's parameters before the new ones are added.
                    foreach (var supplyId in supplyIds)
                    {
                        var supplyMovements = loader.Movements.Get(supplyId);
                        // A supply in the set with no loaded movements gets an empty list, so its
                        // row is written with zero in every figure.
                        var yearMovements = supplyMovements == null
                            ? new List<Movement>()
                            : supplyMovements.Interval(DateTime.MinValue, DateTime.MaxValue).Where(item => item.HarvestYearId == HarvestYearId).ToList();
                        command.ClearParams();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", Farm.Id));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", HarvestYearId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId));
                        // The first item's before-stock is the opening figure and the last item's
                        // after-stock the closing one; with three movements, items 0 and 2 give
                        // the stocks and the middle one only adds to the sums.
                        command.SetParam("@PreviousStock", yearMovements.Count == 0 ? 0m : yearMovements[0].GetBeforeStock(farmIds));
                        // Consumption, invoices and inventory gaps are plain sums over the year's
                        // movements, and an empty list sums to 0.
                        command.SetParam("@TotalConsumption", yearMovements.Sum(item => item.GetConsumption()));
                        command.SetParam("@TotalInvoice", yearMovements.Sum(item => item.GetInvoice()));
                        command.SetParam("@GapInventory", yearMovements.Sum(item => item.GetGapStock()));
                        command.SetParam("@EndingStock", yearMovements.Count == 0 ? 0m : yearMovements[yearMovements.Count - 1].GetAfterStock(farmIds));
                        command.ExecuteNonQuery();
                    }
                }

                // Success is read once, after the delete and every insert, so a failure at any
                // point leaves the session uncompleted.
                if (_businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>Each execution opens and closes its own session: nothing is held between executions.</summary>
        public void Dispose()
        {
        }
    }
}
