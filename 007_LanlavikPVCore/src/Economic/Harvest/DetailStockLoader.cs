/*
 * Builds a dated stock ledger for one harvest of one farm and harvest year, from harvest invoices
 * and from validated harvest actions read from the database. Execute first clears the item list,
 * then fills it with invoice items and then action items, each loader opening its own data session
 * on Connect and reporting through BusinessResult. The merged items are sorted and framed with
 * opening and closing stock rows. Each row then receives the running stock quantity, and the
 * finished stock object is handed back through BusinessResult.Value.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.Progiciel.Data;
using Lanlavik.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Lanlavik.PV.Core.Economic.Harvest
{
    public class DetailStockLoader
    {
        /// <summary>
        /// Receives the finished stock and is passed to each data session, whose success flag
        /// decides whether that session is completed; it must be set before Execute.
        /// </summary>
        public BusinessResult<StockPriceHarvest> BusinessResult { get; set; }
        public Connect Connect { get; set; }

        /// <summary>
        /// The stock object must already carry HarvestId, HarvestYearId, FarmId, BeginStock and
        /// EndingStock, since the queries and the framing rows read them.
        /// </summary>
        public void Execute(StockPriceHarvest stock)
        {
            // Starting from a new list means a repeated call does not pile up items from an
            // earlier run.
            stock.Items = new List<ItemStockPriceHarvest>();
            LoadHarvestInvoice(stock);
            LoadAction(stock);
            // LINQ OrderBy is stable, so items with the same date and the same kind rank keep load
            // order, invoices before actions.
            stock.Items = stock.Items.OrderBy(item => item.DateItem).ThenBy(item => ItemKindOrder.GetOrder(item.ItemKind)).ToList();

            // Etape 4
            stock.Items.Insert(0, new ItemStockPriceHarvest() { ItemKind = ItemKind.BeginStock, Quantity = stock.BeginStock});
            // Inserting after the sort keeps the opening row first and the closing row last
            // whatever their dates.
            stock.Items.Add(new ItemStockPriceHarvest() { ItemKind = ItemKind.EndingStock, Quantity = stock.EndingStock });

            // Etape 5
            decimal quantityStock = stock.BeginStock;
            // The running total starts at BeginStock and the opening row is not matched by any
            // case, so that row shows BeginStock and is not counted twice. Example: begin 100, a
            // sale of 30 and then an input of 10 give rows of 100, 70 and 80, and the closing row
            // repeats 80.
            foreach (var item in stock.Items)
            {
                // Kinds not listed here, including HarvestMovement_Output and the framing rows,
                // leave the running quantity unchanged but still get the current value.
                switch(item.ItemKind)
                {
                    case ItemKind.HarvestInvoice_Sale:
                    case ItemKind.HarvestMovement_Withdrawal:
                    case ItemKind.HarvestMovement_Loss:
                        quantityStock -= item.Quantity;
                        break;

                    case ItemKind.HarvestMovement_Input:
                        quantityStock += item.Quantity;
                        break;
                }
                item.Stock = quantityStock;
            }

            BusinessResult.Value = stock;
        }

        /// <summary>
        /// Reads validated actions of the current domain for this harvest, farm and year and adds
        /// one item per action and movement kind.
        /// </summary>
        private void LoadAction(StockPriceHarvest stock)
        {
            // Kind is 0 when the movement has no ThirdId and 1 otherwise. Because the grouping
            // also includes SupportId and WorkedSurface, one action can return several rows of the
            // same kind, one per support.
            string sqlQuery = @"
SELECT 
    PV.ActionSupport_Harvest.HarvestId as HarvestId,
    PV.Action.HarvestYearId as HarvestYearId,
    PV.Action.EndingDate as EndingDate,
    SUM(PV.ActionSupport_HarvestMovement.Quantity) as Quantity,
    PV.Action.Id as ItemId, 
    PV.ActionSupport.WorkedSurface,
    CASE WHEN PV.ActionSupport_HarvestMovement.ThirdId IS NULL THEN 0 ELSE 1 END AS Kind
FROM PV.ActionSupport
INNER JOIN PV.Plot ON PV.Plot.SupportId = PV.ActionSupport.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId
INNER JOIN PV.Action ON PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId
INNER JOIN PV.ActionSupport_Harvest on PV.ActionSupport_Harvest.ActionId = PV.Action.Id AND PV.ActionSupport_Harvest.DomainId = PV.Action.DomainId
AND PV.ActionSupport_Harvest.SupportId = PV.Plot.SupportId AND PV.Plot.DomainId = PV.ActionSupport_Harvest.DomainId
INNER JOIN  PV.ActionSupport_HarvestMovement
    ON  PV.ActionSupport_HarvestMovement.ActionId = PV.ActionSupport_Harvest.ActionId
    AND PV.ActionSupport_HarvestMovement.DomainId = PV.ActionSupport_Harvest.DomainId
    AND PV.ActionSupport_HarvestMovement.SupportId = PV.ActionSupport_Harvest.SupportId
    AND PV.ActionSupport_HarvestMovement.HarvestId = PV.ActionSupport_Harvest.HarvestId
WHERE
    PV.ActionSupport.DomainId = @DomainId
    AND PV.ActionSupport_Harvest.HarvestId = @HarvestId
    AND PV.Action.ActionStatusId = @ActionStatusId
    AND PV.Plot.FarmId = @FarmId
    AND PV.Action.HarvestYearId = @HarvestYearId
GROUP BY PV.Action.Id,
PV.ActionSupport_Harvest.HarvestId, 
PV.Action.HarvestYearId, 
PV.Action.EndingDate, 
CASE WHEN PV.ActionSupport_HarvestMovement.ThirdId IS NULL THEN 0 ELSE 1 END,
PV.ActionSupport.SupportId, 
PV.ActionSupport.WorkedSurface
";
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(this.Connect, this.BusinessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(sqlQuery))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@HarvestId", stock.HarvestId);
                    command.SetParam("@HarvestYearId", stock.HarvestYearId);
                    command.SetParam("@FarmId", stock.FarmId);
                    command.SetParam("@ActionStatusId", (int) ActionStatus.Validated);


                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // The two maps are keyed by action id so that rows of the same action and
                        // kind are merged into a single item.
                        Dictionary<Guid, ItemStockPriceHarvest> itemsInput = new Dictionary<Guid, ItemStockPriceHarvest>();
                        Dictionary<Guid, ItemStockPriceHarvest> itemsOutput = new Dictionary<Guid, ItemStockPriceHarvest>();
                        
                        while (reader.Read())
                        {
                            // Kind 1 becomes HarvestMovement_Output and any other value becomes
                            // HarvestMovement_Input.
                            ItemKind itemKind = reader.GetValue<int>("Kind") == 1 ? ItemKind.HarvestMovement_Output : ItemKind.HarvestMovement_Input;

                            Dictionary<Guid, ItemStockPriceHarvest> items = itemKind == ItemKind.HarvestMovement_Input ? itemsOutput : itemsInput;
                            Guid itemId = reader.GetValue<Guid>("ItemId");

                            ItemStockPriceHarvest item;
                            items.TryGetValue(itemId, out item);
                            // The first row of an action creates the item and adds it to the list
                            // right away, so later rows update that same object in place.
                            if (item == null)
                            {
                                item = new ItemStockPriceHarvest();
                                item.DateItem = reader.GetValue<DateTime>("EndingDate");
                                item.ItemId = itemId;
                                item.ItemKind = itemKind;
                                item.WorkedSurface = 0;

                                items[itemId] = item;
                                stock.Items.Add(item);
                            }

                            // Values are summed across the action's rows. Example: two supports
                            // with surfaces 2.5 and 1.5 and quantities 10 and 6 give one item with
                            // surface 4.0 and quantity 16.
                            item.WorkedSurface = item.WorkedSurface + reader.GetValue<decimal>("WorkedSurface", 0.0m);
                            item.Quantity = item.Quantity + reader.GetValue<decimal>("Quantity", 0.0m);
                            
                        }
                    }
                }

                // The session is completed only when no error was recorded in BusinessResult
                // during the read.
                if (this.BusinessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Adds one item per invoice that has lines linked to movements of this harvest, with the
        /// summed quantity, the code and a unit price.
        /// </summary>
        private void LoadHarvestInvoice(StockPriceHarvest stock)
        {
            string sqlQuery = @"SELECT 
    PV.HarvestInvoice.Id as ItemId,
    PV.HarvestInvoice.Date,
    PV.HarvestInvoice.HarvestInvoiceKindId,
    SUM(PV.HarvestInvoiceLine.Quantity) as SumQuantity,
    PV.ActionSupport_HarvestMovement.HarvestId,
    SUM(PV.HarvestInvoiceLine.Quantity * PV.HarvestInvoiceLine.Price) as Amount,
    AVG(PV.HarvestInvoiceLine.Price) as AvgPrice,
    PV.HarvestInvoice.Code as Code
FROM PV.ActionSupport_HarvestMovement
INNER JOIN PV.HarvestInvoiceLine ON 
    PV.HarvestInvoiceLine.HarvestMovementId = PV.ActionSupport_HarvestMovement.Id
    AND PV.HarvestInvoiceLine.DomainId = PV.ActionSupport_HarvestMovement.DomainId
INNER JOIN PV.HarvestInvoice ON 
    PV.HarvestInvoice.Id = PV.HarvestInvoiceLine.HarvestInvoiceId 
    AND PV.HarvestInvoice.DomainId = PV.HarvestInvoiceLine.DomainId
WHERE PV.HarvestInvoice.DomainId = @DomainId
    AND PV.HarvestInvoice.FarmId = @FarmId
    AND PV.ActionSupport_HarvestMovement.HarvestId = @HarvestId
    AND PV.HarvestInvoice.HarvestYearId = @HarvestYearId
GROUP BY PV.HarvestInvoice.Id,
PV.HarvestInvoice.Date,
PV.HarvestInvoice.HarvestInvoiceKindId,
PV.ActionSupport_HarvestMovement.HarvestId,
PV.harvestInvoice.Code
;";
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(this.Connect, this.BusinessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(sqlQuery))
                {
                    command.ClearParams();
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@HarvestYearId", stock.HarvestYearId);
                    command.SetParam("@HarvestId", stock.HarvestId);
                    command.SetParam("@FarmId", stock.FarmId);

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ItemStockPriceHarvest item = new ItemStockPriceHarvest();
                            item.DateItem = reader.GetValue<DateTime>("Date");
                            item.ItemId = reader.GetValue<Guid>("ItemId");
                            HarvestInvoiceKind harvestInvoiceKind = (HarvestInvoiceKind)reader.GetValue<int>("HarvestInvoiceKindId");
                            // The invoice kind decides which ledger kind the item gets, and so
                            // whether the running stock goes down for it.
                            item.ItemKind = HarvestInvoiceHelper.ToItemKind(harvestInvoiceKind);
                            item.Quantity = reader.GetValue<decimal>("SumQuantity", 0.0m);
                            item.Code = reader.GetStringValue("Code");
                            decimal amount = reader.GetValue<decimal>("Amount", 0.0m);
                            // A nonzero quantity gives a quantity-weighted price. Example: lines
                            // of 10 at 2 and 30 at 4 give an amount of 140 over 40, so 3.5. With a
                            // zero total quantity the plain average of the line prices is used,
                            // which avoids dividing by zero.
                            if(item.Quantity != 0.0m)
                            {
                                item.Price = amount / item.Quantity;
                            }
                            else
                            {
                                item.Price = reader.GetValue<decimal>("AvgPrice", 0.0m);
                            }

                            stock.Items.Add(item);

                        }
                    }

                    // As in LoadAction, the session is completed only if BusinessResult still
                    // reports success.
                    if (this.BusinessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
        }
    }
}
