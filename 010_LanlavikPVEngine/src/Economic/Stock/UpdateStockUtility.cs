/*
 * Produces T-SQL scalar expressions that evaluate to a bit, 1 when a supply shows any activity for
 * a farm and 0 otherwise. Each argument is pasted into the SQL text as is, so it must already be a
 * valid SQL expression, such as a parameter name or a column of the enclosing query. Each WHEN
 * probes one source with SELECT MAX(1). That returns NULL when no row matches, so ISNULL(..., 0) =
 * 1 holds only if at least one row exists. The CASE stops at the first source that matches. The
 * whole expression is parenthesised and cast to bit so it can sit in a SELECT list or condition.
 */
using System;

namespace Lanlavik.PV.Engine.Economic.Stock
{
    public static class UpdateStockUtility
    {
        /// <summary>
        /// Activity is scoped by harvest year and checked in this order. First, a StockSupply row
        /// with any nonzero ending stock, consumption, invoice or inventory gap. Next, a transfer
        /// invoice line where the farm is source or destination. Then a harvest invoice line sent
        /// to the farm. Then a supply entry line. Last, a non-null SupplyPrice.
        /// </summary>
        public static string GetQueryIsSupplyUsed(string domainId, string supplyId, string harvestYearId, string farmId)
        {
            // Entry kinds 1 and 2 count when Quantity is nonzero, while kind 3 counts only when
            // Quantity differs from StockBeforeEntry. For example, quantity 50 against prior stock
            // 50 gives 0 and is ignored. StockBeforeEntry is the value InventoryUpdater recomputes
            // for kind-3 lines.
            return FormattableString.Invariant( $@"(CAST((CASE
                            WHEN (ISNULL((SELECT MAX(1)
	                                    FROM PV.StockSupply
	                                    WHERE PV.StockSupply.DomainId = {domainId}
		                                AND PV.StockSupply.FarmId = {farmId}
		                                AND PV.StockSupply.HarvestYearId = {harvestYearId}
		                                AND PV.StockSupply.SupplyId = {supplyId}
                                            AND ( PV.StockSupply.EndingStock <> 0 OR  PV.StockSupply.TotalConsumption <> 0 OR  PV.StockSupply.TotalInvoice <> 0 OR  PV.StockSupply.GapInventory <> 0 )
	                                ),0)) = 1 THEN 1
                            
                            WHEN (ISNULL((SELECT MAX(1)
	                                    FROM PV.TransferInvoiceItem
                                        INNER JOIN PV.TransferInvoice ON PV.TransferInvoice.Id = PV.TransferInvoiceItem.TransferInvoiceId AND PV.TransferInvoiceItem.DomainId = PV.TransferInvoice.DomainId
	                                    WHERE PV.TransferInvoiceItem.DomainId = {domainId}
		                                AND (PV.TransferInvoice.SourceFarmId = {farmId} OR PV.TransferInvoice.DestinationFarmId = {farmId})
		                                AND PV.TransferInvoiceItem.SupplyId = {supplyId}
		                                AND PV.TransferInvoice.HarvestYearId = {harvestYearId}
	                                ),0)) = 1 THEN 1

                            WHEN (ISNULL((SELECT MAX(1)
	                                    FROM PV.HarvestInvoice HI
                                            INNER JOIN PV.HarvestInvoiceLine HIL ON HI.DomainId = HIL.DomainId AND HI.Id = HIL.HarvestInvoiceId
                                                INNER JOIN PV.HarvestInvoiceLineDestination HILD ON HILD.DomainId = HIL.DomainId AND HILD.HarvestInvoiceLineId = HIL.Id
	                                    WHERE HI.DomainId = {domainId}
		                                AND HILD.FarmId = {farmId}
		                                AND HILD.SupplyId = {supplyId}
		                                AND HI.HarvestYearId = {harvestYearId}
	                                ),0)) = 1 THEN 1

	                        WHEN (ISNULL((Select MAX(1)
	                                FROM PV.ItemSupplyEntry
	                                    INNER JOIN PV.SupplyEntry ON PV.SupplyEntry.Id = PV.ItemSupplyEntry.SupplyEntryId AND PV.SupplyEntry.DomainId = PV.ItemSupplyEntry.DomainId
	                                WHERE PV.ItemSupplyEntry.DomainId = {domainId}
                                     AND ((PV.SupplyEntry.SupplyEntryKindId IN (1,2) AND PV.ItemSupplyEntry.Quantity <> 0)
                                         OR
                                         (PV.SupplyEntry.SupplyEntryKindId = 3 AND  (PV.ItemSupplyEntry.Quantity - PV.ItemSupplyEntry.StockBeforeEntry <> 0)))
	                                AND PV.SupplyEntry.FarmId = {farmId}
	                                AND PV.ItemSupplyEntry.SupplyId = {supplyId}
	                                AND PV.SupplyEntry.HarvestYearId = {harvestYearId} ), 0)) = 1 THEN 1

                             WHEN (ISNULL((SELECT MAX(1)
	                                    FROM PV.SupplyPrice 
	                                    WHERE PV.SupplyPrice.DomainId = {domainId} 
                                            AND PV.SupplyPrice.SupplyId = {supplyId}
		                                AND PV.SupplyPrice.FarmId = {farmId} 
		                                AND PV.SupplyPrice.HarvestYearId = {harvestYearId}
                                               AND PV.SupplyPrice.Price IS NOT NULL
	                                ),0)) = 1 THEN 1

                             Else 0
	                         END) as bit ))");
        }

        /// <summary>
        /// Unlike GetQueryIsSupplyUsed, this checks a date window rather than a harvest year.
        /// Transfer invoice dates, harvest invoice dates and supply entry dates must lie between
        /// beginDate and endDate inclusive. There is no SupplyPrice check.
        /// </summary>
        public static string GetQueryIsSupplyUsedByDate(string domainId, string supplyId, string farmId, string beginDate, string endDate, string computeStockTmpTable)
        {
            // The first check reads the table named by computeStockTmpTable, so that table must
            // exist in the same SQL session when the expression runs. It matches rows for the
            // supply with any nonzero consumption, invoice, stock gap or ending stock.
            return FormattableString.Invariant( $@"(CAST((CASE
	                        WHEN (ISNULL((Select MAX(1)
                                           FROM {computeStockTmpTable}
                                           
                                            WHERE  {computeStockTmpTable}.SupplyId = {supplyId}
                                            AND	(#ComputeStock.EndingConsumption <> 0 OR
                                                  #ComputeStock.EndingInvoice <> 0 OR
                                                  #ComputeStock.GapStock <> 0 OR
                                                  #ComputeStock.EndingStock <> 0) ), 0)) = 1 THEN 1

                            WHEN (ISNULL((SELECT MAX(1)
	                                    FROM PV.TransferInvoiceItem
                                        INNER JOIN PV.TransferInvoice ON PV.TransferInvoice.Id = PV.TransferInvoiceItem.TransferInvoiceId AND PV.TransferInvoiceItem.DomainId = PV.TransferInvoice.DomainId
	                                    WHERE PV.TransferInvoiceItem.DomainId = {domainId}
		                                AND (PV.TransferInvoice.SourceFarmId = {farmId} OR PV.TransferInvoice.DestinationFarmId = {farmId})
		                                AND PV.TransferInvoiceItem.SupplyId = {supplyId}
		                                AND PV.TransferInvoice.InvoiceDate >= {beginDate}
                                            AND PV.TransferInvoice.InvoiceDate <= {endDate}
	                                ),0)) = 1 THEN 1
     
                            WHEN (ISNULL((SELECT MAX(1)
	                                    FROM PV.HarvestInvoice HI
                                            INNER JOIN PV.HarvestInvoiceLine HIL ON HI.DomainId = HIL.DomainId AND HI.Id = HIL.HarvestInvoiceId
                                                INNER JOIN PV.HarvestInvoiceLineDestination HILD ON HILD.DomainId = HIL.DomainId AND HILD.HarvestInvoiceLineId = HIL.Id
	                                    WHERE HI.DomainId = {domainId}
		                                AND HILD.FarmId = {farmId}
		                                AND HILD.SupplyId = {supplyId}
		                                AND HI.Date >= {beginDate}
                                            AND HI.Date <= {endDate}
	                                ),0)) = 1 THEN 1

	                        WHEN (ISNULL((Select MAX(1)
                                          FROM PV.ItemSupplyEntry
                                            INNER JOIN PV.SupplyEntry ON PV.SupplyEntry.Id = PV.ItemSupplyEntry.SupplyEntryId
	  	                                            AND PV.SupplyEntry.DomainId = PV.ItemSupplyEntry.DomainId
                                          WHERE PV.ItemSupplyEntry.DomainId = {domainId}
                                           AND ((PV.SupplyEntry.SupplyEntryKindId IN (1,2) AND PV.ItemSupplyEntry.Quantity <> 0)
                                               OR
                                               (PV.SupplyEntry.SupplyEntryKindId = 3 AND  (PV.ItemSupplyEntry.Quantity - PV.ItemSupplyEntry.StockBeforeEntry <> 0)))
                                            AND PV.SupplyEntry.FarmId = {farmId}
                                            AND PV.ItemSupplyEntry.SupplyId = {supplyId}
                                            AND PV.SupplyEntry.EntryDate >= {beginDate}
                                            AND PV.SupplyEntry.EntryDate <= {endDate}), 0)) = 1 THEN 1

                            Else 0
	                                END) as bit ))");
        }
    }
}
