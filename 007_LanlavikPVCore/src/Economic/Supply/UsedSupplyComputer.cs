/*
 * Finds which supplies in a given set a farm actually uses in one harvest year, by checking stock
 * totals first and then movement records. Before calling UsedSupplyIds, the caller sets
 * HarvestYearId, Connect, Supplies and BusinessResult. Supplies provides each supply's unit
 * conversion ratio, and BusinessResult collects data-access violations from both queries. Only
 * supplies not already found in stock are sent to the second query. That query covers supply
 * entries, transfer invoices and harvest invoice destinations.
 */
namespace Lanlavik.PV.Core.Economic.Supply
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Lanlavik.Data;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Economic.Supply;
    using Lanlavik.PV.Engine.Economic.Utility;
    using Progiciel.Data;

    public class UsedSupplyComputer
    {
        public Guid HarvestYearId { get; set; }

        public Connect Connect { get; set; }

        public Supplies Supplies { get; set; }

        public BusinessResult BusinessResult { get; set; }

        public HashSet<Guid> UsedSupplyIds(Guid farmId, HashSet<Guid> supplyIds)
        {
            var usedSupplyIds = UsedInStocks(farmId, supplyIds);
            // Example: for supplyIds {A, B, C}, if stock marks A, only {B, C} go to the entry
            // query; if that finds C, the returned set is {A, C}. UnionWith adds to the stock set,
            // which is the one returned.
            usedSupplyIds.UnionWith(UsedInEntry(farmId, supplyIds.Except(usedSupplyIds)));

            return usedSupplyIds;
        }

        private HashSet<Guid> UsedInStocks(Guid farmId, HashSet<Guid> supplyIds)
        {
            var usedSupplyIds = new HashSet<Guid>();

            // The SQL keeps only rows with a non-zero total, but the C# loop below tests ending
            // stock again after unit conversion and rounding.
            var sql = @"
SELECT StockSupply.SupplyId, StockSupply.EndingStock, StockSupply.TotalConsumption, StockSupply.TotalInvoice, StockSupply.GapInventory
FROM PV.StockSupply AS StockSupply
WHERE  StockSupply.DomainId = @DomainId
    AND StockSupply.FarmId = @FarmId
    AND StockSupply.SupplyId IN (SELECT Id FROM @SupplyIds)
    AND StockSupply.HarvestYearId =  @HarvestYearId
    AND (StockSupply.EndingStock <> 0 OR StockSupply.TotalConsumption <> 0 OR StockSupply.TotalInvoice <> 0 OR StockSupply.GapInventory <> 0)
;";
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BusinessResult))
            {
                using (var command = dataAccessSession.CreateSqlCommand(sql))
                {
                    command.ClearParams();
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@FarmId", farmId);
                    command.SetParam("@HarvestYearId", HarvestYearId);
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", supplyIds));

                    using (var dataAccessReaderResult = command.ExecuteReader())
                    {
                        while (dataAccessReaderResult.Read())
                        {
                            var supplyId = dataAccessReaderResult.GetValue<Guid>("SupplyId");
                            // Every SupplyId returned by the query must resolve in Supplies to a
                            // supply with a unit, because its conversion ratio is read without a
                            // null check.
                            var ratio = Supplies.Get(supplyId).Unit.Conversion;
                            var endingStock = dataAccessReaderResult.GetNullableValue<decimal>("EndingStock");
                            var totalConsumption = dataAccessReaderResult.GetNullableValue<decimal>("TotalConsumption");
                            var totalInvoice = dataAccessReaderResult.GetNullableValue<decimal>("TotalInvoice");
                            var gapInventory = dataAccessReaderResult.GetNullableValue<decimal>("GapInventory");

                            // Ending stock counts only if it is still non-zero after dividing by
                            // the ratio and rounding to two decimals. With ratio 1, 0.004 and
                            // 0.005 round to 0.00 (decimal.Round rounds half to even), so they are
                            // ignored, while 0.015 rounds to 0.02 and counts. A ratio of 0 skips
                            // the ending-stock test, which avoids division by zero.
                            if ((totalConsumption.HasValue && totalConsumption.Value != 0)
                                || (totalInvoice.HasValue && totalInvoice.Value != 0)
                                || (gapInventory.HasValue && gapInventory.Value != 0)
                                || (endingStock.HasValue && ratio != 0 && decimal.Round(endingStock.Value / ratio, 2) != 0))
                            {
                                usedSupplyIds.Add(supplyId);
                            }
                        }
                    }
                }

                // The session is completed only when no violation was recorded, so failed reads
                // are not confirmed.
                if (BusinessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return usedSupplyIds;
        }

        private HashSet<Guid> UsedInEntry(Guid farmId, IEnumerable<Guid> supplyIds)
        {
            // UNION removes duplicate ids across the three sources. Supply entries count only for
            // TransferOut or DirectOut kinds with non-zero quantity, or for StockSetOff entries
            // whose quantity differs from the stock before the entry. Transfer invoice lines count
            // whenever the farm is the source or the destination, whatever the quantity. Harvest
            // invoice destinations count for the farm. The entry kind values are written into the
            // SQL as integers through FormattableString.Invariant, while the domain, farm, year
            // and supply ids are passed as parameters.
            return new HashSet<Guid>(SqlQueryService.ExecuteReader<Guid>(FormattableString.Invariant($@"
SELECT ItemSupplyEntry.SupplyId
FROM PV.ItemSupplyEntry AS ItemSupplyEntry
    INNER JOIN PV.SupplyEntry AS SupplyEntry ON (SupplyEntry.DomainId = ItemSupplyEntry.DomainId AND SupplyEntry.Id = ItemSupplyEntry.SupplyEntryId)
WHERE SupplyEntry.DomainId = @DomainId
    AND SupplyEntry.FarmId = @FarmId
    AND SupplyEntry.HarvestYearId = @HarvestYearId
    AND ItemSupplyEntry.SupplyId IN (SELECT Id FROM @SupplyIds)
    AND ((SupplyEntry.SupplyEntryKindId IN ({(int)SupplyEntryKind.TransferOut}, {(int)SupplyEntryKind.DirectOut}) AND ItemSupplyEntry.Quantity <> 0)
        OR (SupplyEntry.SupplyEntryKindId = {(int)SupplyEntryKind.StockSetOff} AND  (ItemSupplyEntry.Quantity - ItemSupplyEntry.StockBeforeEntry <> 0)))

UNION

SELECT TII.SupplyId
FROM PV.TransferInvoice TI
    INNER JOIN PV.TransferInvoiceItem TII ON TI.DomainId = TII.DomainId AND TI.Id = TII.TransferInvoiceId
WHERE TI.DomainId = @DomainId
    AND (TI.SourceFarmId = @FarmId OR TI.DestinationFarmId = @FarmId)
    AND TI.HarvestYearId = @HarvestYearId
    AND TII.SupplyId IN (SELECT Id FROM @SupplyIds)

UNION

SELECT HILD.SupplyId
FROM PV.HarvestInvoice HI
    INNER JOIN PV.HarvestInvoiceLine HIL ON HI.DomainId = HIL.DomainId AND HI.Id = HIL.HarvestInvoiceId
        INNER JOIN PV.HarvestInvoiceLineDestination HILD ON HILD.DomainId = HIL.DomainId AND HILD.HarvestInvoiceLineId = HIL.Id
WHERE HILD.DomainId = @DomainId
    AND HILD.FarmId = @FarmId
    AND HI.HarvestYearId = @HarvestYearId
    AND HILD.SupplyId IN (SELECT Id FROM @SupplyIds)
;"),
                            "SupplyId", Connect, BusinessResult, SqlQueryService.CreateDomainIdParameter(), SqlQueryService.CreateGuidParameter("@FarmId", farmId), SqlQueryService.CreateGuidParameter("@HarvestYearId", HarvestYearId),
                            SqlQueryService.CreateGuidTableParameter("@SupplyIds", supplyIds)));
        }
    }
}
