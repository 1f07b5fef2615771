/*
 * Marks supply-entry lines of kind 3 for the current farm, still flagged IsUpdatedStock = 0, as
 * stock-updated after recomputing their stock-before-entry and price. Execute reads those lines
 * through GetInvalidInventories and feeds their supply ids to a MovementLoader covering the
 * managed farms. It then takes each line's movements, sets StockBeforeEntry and keeps, fills or
 * clears Price, and writes every line back through Save. Farm must be assigned before Execute
 * runs, since both the query and the movement lookups read it. SupplyIds is optional.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Economic.Price;
using Lanlavik.PV.Engine.Economic.Utility;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Engine.Economic.Stock
{
    internal class InventoryUpdater
    {
        public Connect Connect { get; set; }

        public BusinessResult BusinessResult { get; set; }

        public Utility.Farm Farm { get; set; }

        /// <summary>
        /// When null, no supply filter is applied; when empty, the IN test against an empty table
        /// matches no row, so Execute finds nothing to do.
        /// </summary>
        public IReadOnlyCollection<Guid> SupplyIds { get; set; }

        public InventoryUpdater(BusinessResult businessResult, Connect connect)
        {
            this.BusinessResult = businessResult;
            this.Connect = connect;
        }

        public void Execute()
        {
            // Only lines with IsUpdatedStock = 0 come back, so a second run after a successful
            // Save finds nothing and returns here without loading movements.
            List<InventoryLine> inventories = this.GetInvalidInventories();
            if (!inventories.Any())
            {
                return;
            }

            MovementLoader loader = new MovementLoader(this.BusinessResult, this.Connect);
            loader.FarmIds = this.Farm.ManagedFarmsIds();
            loader.SupplyIds = new HashSet<Guid>(inventories.Select(item => item.SupplyId));
            loader.Execute();

            foreach (InventoryLine item in inventories)
            {
                Movement movements = loader.Movements.Get(item.SupplyEntryId, item.SupplyId, this.Farm.Id);
                item.StockBeforeEntry = movements.GetBeforeStock(this.Farm.ManagedFarmsIds(item.Date));
                // The gap Quantity - StockBeforeEntry decides the price. With quantity 120 and
                // prior stock 100 the gap is 20, so a missing price is filled from the last price
                // of the movements' harvest year. With quantity 80 and prior stock 100 the gap is
                // -20, so any stored price is cleared. A line that already has a price and a
                // positive gap keeps it.
                if (!item.Price.HasValue && (item.Quantity - item.StockBeforeEntry) > 0)
                {
                    item.Price = movements.GetLastPrice(movements.HarvestYearId);
                }
                else if (item.Price.HasValue && (item.Quantity - item.StockBeforeEntry) <= 0)
                {
                    item.Price = null;
                }
            }

            this.Save(inventories);
        }

        private List<InventoryLine> GetInvalidInventories()
        {
            List<InventoryLine> lines = new List<InventoryLine>();

            bool hasSuppliesFilter = this.SupplyIds != null;

            // {0} fixes the entry kind at 3. {1} adds the supply filter only when SupplyIds is
            // set, so the @SupplyIds table parameter is only bound in that case.
            string query = string.Format(CultureInfo.InvariantCulture,
            @"
SELECT 
    PV.ItemSupplyEntry.StockBeforeEntry as StockBeforeEntry,
    PV.ItemSupplyEntry.Quantity as Quantity,
    PV.ItemSupplyEntry.SupplyId as SupplyId,
    PV.ItemSupplyEntry.Price as Price,
    PV.ItemSupplyEntry.SupplyEntryId as SupplyEntryId,
    PV.SupplyEntry.EntryDate
FROM PV.ItemSupplyEntry
    INNER JOIN PV.SupplyEntry ON PV.ItemSupplyEntry.SupplyEntryId = PV.SupplyEntry.Id AND PV.ItemSupplyEntry.DomainId = PV.SupplyEntry.DomainId
WHERE 
    PV.ItemSupplyEntry.DomainId = @DomainId
    AND PV.ItemSupplyEntry.IsUpdatedStock = 0
    AND PV.SupplyEntry.FarmId = @FarmId
    AND PV.SupplyEntry.SupplyEntryKindId = {0}
    {1}
",
                3,
                hasSuppliesFilter ? "AND PV.ItemSupplyEntry.SupplyId IN (SELECT Id FROM @SupplyIds)" : string.Empty);

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(this.Connect, this.BusinessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@FarmId", this.Farm.Id);
                    if (hasSuppliesFilter)
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", this.SupplyIds));
                    }

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            lines.Add(new InventoryLine
                            {
                                SupplyEntryId = reader.GetValue<Guid>("SupplyEntryId"),
                                Price = reader.GetNullableValue<decimal>("Price"),
                                StockBeforeEntry = reader.GetValue<decimal>("StockBeforeEntry", 0),
                                Quantity = reader.GetValue<decimal>("Quantity", 0),
                                SupplyId = reader.GetValue<Guid>("SupplyId"),
                                Date = reader.GetValue<DateTime>("EntryDate")
                            });
                        }
                    }

                    // The session is completed only while BusinessResult still reports success.
                    if (this.BusinessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return lines;
        }

        private void Save(List<InventoryLine> lines)
        {
            string query = @"UPDATE PV.ItemSupplyEntry 
SET 
    PV.ItemSupplyEntry.StockBeforeEntry = @StockBeforeEntry,
    IsUpdatedStock = @IsUpdatedStock,
    Price = @Price
WHERE PV.ItemSupplyEntry.DomainId = @DomainId
    AND PV.ItemSupplyEntry.SupplyEntryId = @SupplyEntryId
    AND PV.ItemSupplyEntry.SupplyId = @SupplyId;";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(this.Connect, this.BusinessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    foreach (InventoryLine line in lines)
                    {
                        // One command is reused for every line, so parameters are cleared first to
                        // avoid carrying the previous line's values into this update.
                        command.ClearParams();
                        
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        command.SetParam("@StockBeforeEntry", line.StockBeforeEntry);
                        command.SetParam("@Price", line.Price);
                        command.SetParam("@SupplyEntryId", line.SupplyEntryId);
                        command.SetParam("@SupplyId", line.SupplyId);
                        // Setting the flag to 1 drops the row out of the IsUpdatedStock = 0 filter
                        // in GetInvalidInventories.
                        command.SetParam("@IsUpdatedStock", 1);

                        command.ExecuteNonQuery();
                    }
                }

                // Completion is skipped if any update left BusinessResult in failure, so the batch
                // is committed as a whole or not at all by this session.
                if (this.BusinessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }
    }

    /// <summary>
    /// Holds one row read by GetInvalidInventories. Execute mutates it, and Save writes it back
    /// keyed by SupplyEntryId and SupplyId.
    /// </summary>
    internal class InventoryLine
    {
        public decimal? Price { get; set; }

        public decimal StockBeforeEntry { get; set; }

        public decimal Quantity { get; set; }

        public Guid SupplyId { get; set; }

        public Guid SupplyEntryId { get; set; }

        public DateTime Date { get; set; }
    }
}
