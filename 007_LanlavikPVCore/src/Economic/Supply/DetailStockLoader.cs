/*
 * Builds the detailed list of stock movements for one supply, farm and harvest year, and stores it
 * in the StockPriceSupply held by the shared BusinessResult. Execute first looks up the supply and
 * the farm. It then runs five loaders, each in its own data access session, reading supply
 * entries, field actions, equipment maintenance, transfer invoices and harvest invoice lines.
 * Every loader filters on the current domain. All loaders except maintenance also filter on
 * farm.ManagedFarmsIds(); maintenance filters by farm group and weights each quantity by the
 * equipment's share in the managed farms. The merged rows are sorted by date and kind, then framed
 * by a beginning stock line and an ending stock line.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Engine.Economic.Equipments;
using Lanlavik.PV.Engine.Economic.Utility;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// Callers must set BusinessResult and Connect before calling Execute. Every loader and session
    /// created here shares both, so the outcome of one query, including any error it records, is
    /// visible to the next.
    /// </summary>
    public class DetailStockLoader
    {
        /// <summary>
        /// Execute replaces Value with the stock it is given. The IsSuccess state of this result
        /// decides whether each loader completes its data access session.
        /// </summary>
        public BusinessResult<StockPriceSupply> BusinessResult { get; set; }
        public Connect Connect { get; set; }

        /// <summary>
        /// Fills stock.ItemStockPriceSupplies in place, because Value is set to that same object.
        /// If the supply or the farm cannot be found, it returns early and leaves an empty
        /// collection, not null.
        /// </summary>
        public void Execute(StockPriceSupply stock)
        {
            List<ItemStockPriceSupply> list = new List<ItemStockPriceSupply>();
            BusinessResult.Value = stock;
            BusinessResult.Value.ItemStockPriceSupplies = new ItemStockPriceSupplyCollection();

            // GetSupplies takes a list, so the single SupplyId is wrapped in one and then picked
            // back out with Get. If the supply is not found, supply is null.
            var supply = new SupplyLoader(BusinessResult, Connect).GetSupplies(new List<Guid> { stock.SupplyId }).Get(stock.SupplyId);
            // The farm provides the managed farm ids and the farm group that the loaders below use
            // as filters.
            var farm = new FarmLoader(BusinessResult, Connect).GetFarm(stock.FarmId);

            if (supply == null || farm == null)
            {
                return;
            }

            // The loaders run in a fixed order, but the order of their output does not matter
            // because the next step re-sorts everything.
            list.AddRange(LoadSupplyEntry(farm, stock.HarvestYearId, supply));
            list.AddRange(LoadAction(farm, stock.HarvestYearId, stock.SupplyId));
            list.AddRange(LoadMaintenance(farm, stock.HarvestYearId, stock.SupplyId));
            list.AddRange(LoadTransferInvoice(farm, stock.HarvestYearId, supply));
            list.AddRange(LoadPicking(farm, stock.HarvestYearId, stock.SupplyId));
            // Sorts by DateItem, then by the rank ItemKindOrder gives each kind. Movements dated
            // the same day therefore follow the kind ranking, for example an entry and an action
            // on one day are ordered by the ranks of Input and Action.
            list = list.OrderBy(item => item.DateItem).ThenBy(item => ItemKindOrder.GetOrder(item.ItemKind)).ToList();

            // The opening line is inserted after sorting so that it stays at index 0 even though
            // it has no date. It carries no price.
            list.Insert(0, new ItemStockPriceSupply()
            {
                ItemKind = ItemKind.BeginingStock,
                Quantity = stock.EndingStockPrevious,
            });
            // The closing line is appended after sorting so that the ending stock is always the
            // last line.
            list.Add(new ItemStockPriceSupply()
            {
                ItemKind = ItemKind.EndingStock,
                Quantity = stock.EndingStock,
            });
            // The result holds the beginning stock, then the dated movements, then the ending
            // stock, all appended to the collection created at the start of Execute.
            BusinessResult.Value.ItemStockPriceSupplies.AddRange(list);
        }

        /// <summary>
        /// Chargement des interventions pour une fourniture en exploitation courante
        /// </summary>
        /// <param name="farm">Exploitation courant</param>
        /// <param name="harvestYearId">Campagne sélectionnée</param>
        /// <param name="supplyId">Id de la fourniture</param>
        /// <returns>La collection d'élément pour le détail du stock</returns>
        private ItemStockPriceSupplyCollection LoadAction(Farm farm, Guid harvestYearId, Guid supplyId)
        {
            ItemStockPriceSupplyCollection col = new ItemStockPriceSupplyCollection();
            // Returns one row per action. GROUP BY sums the supply quantities and worked surfaces
            // over every support of the action on plots of the managed farms. For example, two
            // plots receiving 3 and 2 units on one action give a single row with Quantity 5.
            string sql = @"
SELECT 
    PV.ActionSupport_Supply.SupplyId as SupplyId,
    PV.Action.HarvestYearId as HarvestYearId,
    PV.Action.EndingDate as EndingDate,
    SUM(PV.ActionSupport_Supply.Quantity) as Quantity,
    PV.Action.Id as ItemId, 
    SUM(PV.ActionSupport.WorkedSurface) as WorkedSurface
FROM PV.ActionSupport
INNER JOIN PV.Plot ON PV.Plot.SupportId = PV.ActionSupport.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId
INNER JOIN PV.Action ON PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId
INNER JOIN PV.ActionSupport_Supply on PV.ActionSupport_Supply.ActionId = PV.Action.Id AND PV.ActionSupport_Supply.DomainId = PV.Action.DomainId
AND PV.ActionSupport_Supply.SupportId = PV.Plot.SupportId AND PV.Plot.DomainId = PV.ActionSupport_Supply.DomainId
WHERE
    PV.ActionSupport.DomainId = @DomainId
    AND PV.ActionSupport_Supply.SupplyId = @SupplyId
    AND PV.Action.ActionStatusId = @ActionStatusId
    AND PV.Plot.FarmId IN (SELECT Id FROM @FarmIds) 
    AND PV.Action.HarvestYearId = @HarvestYearId
GROUP BY PV.Action.Id, PV.ActionSupport_Supply.SupplyId, PV.Action.HarvestYearId, PV.Action.EndingDate
";
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BusinessResult))
            {
                using (var sqlCommand = dataAccessSession.CreateSqlCommand(sql))
                {
                    sqlCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // The managed farm ids are sent as a table-valued parameter, which the IN
                    // (SELECT Id FROM @FarmIds) clause reads.
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farm.ManagedFarmsIds()));
                    sqlCommand.SetParam("@SupplyId", supplyId);
                    sqlCommand.SetParam("@HarvestYearId", harvestYearId);
                    sqlCommand.SetParam("@ActionStatusId", 1);

                    using (var sqlReader = sqlCommand.ExecuteReader())
                    {
                        while (sqlReader.Read())
                        {
                            ItemStockPriceSupply item = new ItemStockPriceSupply();
                            item.DateItem = sqlReader.GetValue<DateTime>("EndingDate");
                            item.ItemId = sqlReader.GetValue<Guid>("ItemId");
                            item.ItemKind = ItemKind.Action;
                            // A NULL sum is read as zero. SUM returns NULL when all of the summed
                            // quantities are NULL.
                            item.Quantity = sqlReader.GetValue<Decimal>("Quantity", Decimal.Zero);
                            item.WorkedSurface = SqlQueryService.GetDecimalFromDataReader(sqlReader, "WorkedSurface");
                            col.Add(item);
                        }
                    }
                }

                // IsSuccess reflects the shared BusinessResult. An error recorded earlier by
                // another loader therefore also keeps this session from completing.
                if (BusinessResult.IsSuccess)
                {// Uniquement Si aucune erreur durant la requête on autorise la persistance
                    dataAccessSession.Complete();
                }
            }
            return col;
        }

        /// <summary>
        /// Chargement des entrées d'une fourniture pour une exploitation courante
        /// </summary>
        /// <param name="farm">Exploitation courant</param>
        /// <param name="harvestYearId">Campagne sélectionnée</param>
        /// <param name="supply">La fourniture</param>
        /// <returns>La collection d'élément pour le détail du stock</returns>
        private ItemStockPriceSupplyCollection LoadSupplyEntry(Farm farm, Guid harvestYearId, Engine.Economic.Utility.Supply supply)
        {
            ItemStockPriceSupplyCollection col = new ItemStockPriceSupplyCollection();
            // Returns one row per entry line of the supply, for the managed farms and the year.
            // Each row holds the entry kind, the purchased quantity, the unit price, the discount
            // and the stock before the entry.
            string sqlItem = @"SELECT 
    PV.SupplyEntry.Id as ItemId,
    PV.SupplyEntry.EntryDate,
    PV.SupplyEntry.SupplyEntryKindId,
    PV.ItemSupplyEntry.Quantity,
    PV.ItemSupplyEntry.SupplyEntryId,
    PV.ItemSupplyEntry.PurchaseUnit,
    PV.ItemSupplyEntry.DiscountAmount,
    PV.ItemSupplyEntry.Price,
    PV.ItemSupplyEntry.StockBeforeEntry,
    PV.ItemSupplyEntry.PurchaseUnit,
    PV.SupplyEntry.SupplyEntryKindId
FROM PV.ItemSupplyEntry
INNER JOIN PV.SupplyEntry ON (PV.SupplyEntry.Id = PV.ItemSupplyEntry.SupplyEntryId AND PV.SupplyEntry.DomainId = PV.ItemSupplyEntry.DomainId)
  WHERE PV.ItemSupplyEntry.DomainId = @DomainId
	    AND PV.SupplyEntry.FarmId IN (SELECT Id FROM @FarmIds)
	    AND PV.ItemSupplyEntry.SupplyId = @SupplyId
	    AND PV.SupplyEntry.HarvestYearId = @HarvestYearId;";
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BusinessResult))
            {
                using (var sqlCommand = dataAccessSession.CreateSqlCommand(sqlItem))
                {
                    sqlCommand.ClearParams();
                    sqlCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    sqlCommand.SetParam("@HarvestYearId", harvestYearId);
                    sqlCommand.SetParam("@SupplyId", supply.Id);
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farm.ManagedFarmsIds()));

                    using (var result = sqlCommand.ExecuteReader())
                    {
                        while (result.Read())
                        {
                            var item = new ItemStockPriceSupply();
                            item.DateItem = result.GetValue<DateTime>("EntryDate");
                            // ItemId takes the parent entry id, so several lines of the same entry
                            // produce rows that share one ItemId.
                            item.ItemId = result.GetValue<Guid>("SupplyEntryId");
                            bool isPurchaseUnitSupply = result.GetValue<short>("PurchaseUnit", (short)-1) != 0;

                            // Stock takes become adjustments and waste-only entries become losses.
                            // Every other entry kind is treated as an input.
                            var supplyEntryKindId = (SupplyEntryKind)result.GetValue<int>("SupplyEntryKindId");
                            if (supplyEntryKindId == SupplyEntryKind.StockTake)
                            {
                                item.ItemKind = ItemKind.Adjustment;
                            }
                            else if (supplyEntryKindId == SupplyEntryKind.WasteOnly)
                            {
                                item.ItemKind = ItemKind.Loss;
                            }
                            else
                            {
                                item.ItemKind = ItemKind.Input;
                            }

                            // StockBeforeEntry, Quantity and DiscountAmount fall back to zero when
                            // NULL. A missing discount therefore skips the net price calculation
                            // below.
                            decimal stockBeforeEntry = result.GetValue<decimal>("StockBeforeEntry", Decimal.Zero);
                            decimal quantity = result.GetValue<decimal>("Quantity", Decimal.Zero);
                            decimal discountAmount = result.GetValue<decimal>("DiscountAmount", Decimal.Zero);
                            // Price stays nullable. When it is NULL, the discount formula below
                            // also yields null through lifted decimal operators. Example: price
                            // 10, quantity 5 and discount 5 give (10 × 5 − 5) / 5 = 9 as the net
                            // unit price. The zero-quantity check also prevents dividing by zero.
                            decimal? priceItem = result.GetNullableValue<decimal>("Price");

                            // Le qté de l'article ne peut pas être nulle ni le montant de la remise à 0
                            if (discountAmount != Decimal.Zero && quantity != Decimal.Zero)
                            {
                                // Pour les entrees en stock et les ajustements, il faut calculer le prix unit-ht à partir du prix avant remise. La valeur du prix annuel devant correspondre à celle de la balance comptable
                                priceItem = (((priceItem * quantity) - discountAmount) / quantity);
                            }

                            // Conversion to the supply's stock unit happens after the discount
                            // step, so the net price is what gets converted. Here both quantity
                            // and price are converted, unlike transfer invoices, where only the
                            // quantity is.
                            if (isPurchaseUnitSupply)
                            {
                                // On ve,rifie si l'unité de stock est différente de l'unité d'achat, si c'est le cas on les met à jour
                                quantity = supply.ConvertPurchaseQuantity(quantity);
                                if (priceItem.HasValue) priceItem = supply.ConvertPurchasePrice(priceItem.Value);
                            }

                            // For a stock take, the stored quantity is the counted stock, so the
                            // movement is the difference. A count of 120 with 100 in stock before
                            // gives +20; a count of 80 gives −20.
                            if (supplyEntryKindId == SupplyEntryKind.StockTake)
                            {
                                item.Quantity = quantity - stockBeforeEntry;
                            }
                            else
                            {
                                item.Quantity = quantity;
                            }

                            item.Price = priceItem;
                            col.Add(item);
                        }
                    }

                    // As in the other loaders, the session is completed only while the shared
                    // result still reports success.
                    if (BusinessResult.IsSuccess)
                    {// Uniquement Si aucune erreur durant la requête on autorise la persistance
                        dataAccessSession.Complete();
                    }
                }
            }

            return col;
        }

        private ItemStockPriceSupplyCollection LoadMaintenance(Farm farm, Guid harvestYearId, Guid supplyId)
        {
            ItemStockPriceSupplyCollection col = new ItemStockPriceSupplyCollection();
            // Returns every completed maintenance, in the year, of equipment in the farm's group
            // that used this supply. The restriction to managed farms is applied afterwards in
            // code, through the equipment repartition.
            string sql = @"
SELECT 
    PV.EquipmentMaintenanceSupply.OtherSupplyId as SupplyId,
    PV.EquipmentMaintenance.HarvestYearId as HarvestYearId,
    PV.EquipmentMaintenance.StartingDate as Date,
    PV.EquipmentMaintenanceSupply.Quantity,
    PV.EquipmentMaintenance.Id as ItemId,
    PV.Equipment.FarmGroupId,
    PV.Equipment.Id as EquipmentId
FROM
	PV.EquipmentMaintenanceSupply
	INNER JOIN PV.EquipmentMaintenance ON PV.EquipmentMaintenance.Id = PV.EquipmentMaintenanceSupply.EquipmentMaintenanceId AND PV.EquipmentMaintenance.DomainId = PV.EquipmentMaintenanceSupply.DomainId
    INNER JOIN PV.Equipment ON PV.Equipment.Id = PV.EquipmentMaintenance.EquipmentId AND PV.Equipment.DomainId = @DomainId
WHERE
    PV.EquipmentMaintenanceSupply.DomainId = @DomainId
    AND PV.EquipmentMaintenanceSupply.OtherSupplyId = @SupplyId
    AND PV.EquipmentMaintenance.EquipmentMaintenanceStatusId = @StatusId
    AND PV.EquipmentMaintenance.HarvestYearId = @HarvestYearId
    AND PV.Equipment.FarmGroupId = @FarmGroupId;
";
            // Repartitions for the farm group and year are loaded once, before the query and
            // outside its session, and then looked up for each row.
            var equipmentRepartitionService = new EquipmentRepartitionLoader(BusinessResult, Connect);
            var equipmentRepartitions = equipmentRepartitionService.Load(farm.FarmGroupId, new List<Guid> { harvestYearId }, null);

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BusinessResult))
            {
                using (var sqlCommand = dataAccessSession.CreateSqlCommand(sql))
                {
                    sqlCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    sqlCommand.SetParam("@FarmGroupId", farm.FarmGroupId);
                    sqlCommand.SetParam("@SupplyId", supplyId);
                    sqlCommand.SetParam("@HarvestYearId", harvestYearId);
                    // The status id is the string value of Status.Complete parsed as an integer. A
                    // non-numeric value would throw FormatException.
                    sqlCommand.SetParam("@StatusId", int.Parse(EnumHelperPV.StringValueOf(Status.Complete), CultureInfo.CurrentCulture));

                    using (var sqlReader = sqlCommand.ExecuteReader())
                    {
                        while (sqlReader.Read())
                        {
                            Guid equipmentId = sqlReader.GetValue<Guid>("EquipmentId");
                            // Sums this equipment's share across all managed farms for the year.
                            // Example: shares of 0.25 and 0.5 give 0.75, so a maintenance that
                            // used 10 units counts as 7.5.
                            decimal surfaceRatio = decimal.Zero;
                            foreach (Guid farmId in farm.ManagedFarmsIds())
                            {
                                 surfaceRatio += equipmentRepartitions.Get(farmId, equipmentId, harvestYearId).Value;
                            }

                            // Si l'on est bien dans l'une des exploitations sélectionnées, on ajoute la valeur
                            if (surfaceRatio != decimal.Zero)
                            {
                                ItemStockPriceSupply item = new ItemStockPriceSupply();
                                item.DateItem = sqlReader.GetValue<DateTime>("Date");
                                item.ItemId = sqlReader.GetValue<Guid>("ItemId");
                                item.ItemKind = ItemKind.Maintenance;
                                // The quantity is weighted by the summed ratio. Maintenance rows
                                // set no price.
                                item.Quantity = sqlReader.GetValue<Decimal>("Quantity", Decimal.Zero) * surfaceRatio;
                                col.Add(item);
                            }
                        }
                    }
                }

                if (BusinessResult.IsSuccess)
                {// Uniquement Si aucune erreur durant la requête on autorise la persistance
                    dataAccessSession.Complete();
                }
            }
            return col;
        }

        /// <summary>
        /// Chargement des factures de transfert pour une exploitation courante
        /// </summary>
        /// <param name="farm">Exploitation courante</param>
        /// <param name="harvestYearId">Campagne sélectionnée</param>
        /// <param name="supply">La fourniture</param>
        /// <returns>La collection d'élément pour le détail du stock</returns>
        private ItemStockPriceSupplyCollection LoadTransferInvoice(Farm farm, Guid harvestYearId, Engine.Economic.Utility.Supply supply)
        {
            ItemStockPriceSupplyCollection col = new ItemStockPriceSupplyCollection();
            // The first branch tags transfers leaving a managed farm with 9. The second tags
            // transfers arriving at one with 8. UNION ALL keeps every row of both branches.
            string sqlItem = @"
SELECT TI.InvoiceDate
	, TI.Id
	, 9 AS ItemKind
	, TII.Price
	, TII.Quantity
	, CAST(CASE
            WHEN U_Purchase.UnitKindCode IS NOT NULL and U_Purchase.UnitKindCode = U_Invoice.UnitKindCode
                THEN 1
            ELSE 0
            END AS bit) as IsPurchaseUnit,
			U_Purchase.UnitKindCode,
			U_Supply.UnitKindCode
FROM PV.TransferInvoice TI
INNER JOIN PV.TransferInvoiceItem TII ON (TI.Id = TII.TransferInvoiceId AND TI.DomainId = TII.DomainId)
INNER JOIN PV.Supply S ON S.Id = TII.SupplyId AND S.DomainId = TII.DomainId
INNER JOIN PV.Unit U_Supply ON U_Supply.DomainId IN (@DomainId, @LanlavikDomainId) AND U_Supply.Id = S.UnitId
INNER JOIN PV.Unit U_Invoice ON U_Invoice.DomainId IN (@DomainId, @LanlavikDomainId) AND U_Invoice.Id = TII.UnitId
LEFT OUTER JOIN PV.Unit U_Purchase ON U_Purchase.DomainId IN (@DomainId, @LanlavikDomainId) AND U_Purchase.Id = S.PurchaseUnitId
WHERE TI.DomainId = @DomainId
AND TI.HarvestYearId = @HarvestYearId
AND TI.SourceFarmId IN (SELECT Id FROM @FarmIds)
AND TII.SupplyId = @SupplyId
UNION ALL
SELECT TI.InvoiceDate
	, TI.Id
	, 8 AS ItemKind
	, TII.Price
	, TII.Quantity	
	, CAST(CASE
            WHEN U_Purchase.UnitKindCode IS NOT NULL and U_Purchase.UnitKindCode = U_Invoice.UnitKindCode
                THEN 1
            ELSE 0
            END AS bit) as IsPurchaseUnit,
			U_Purchase.UnitKindCode,
			U_Supply.UnitKindCode
FROM PV.TransferInvoice TI
INNER JOIN PV.TransferInvoiceItem TII ON (TI.Id = TII.TransferInvoiceId AND TI.DomainId = TII.DomainId)
INNER JOIN PV.Supply S ON S.Id = TII.SupplyId AND S.DomainId = TII.DomainId
INNER JOIN PV.Unit U_Supply ON U_Supply.Id = S.UnitId
INNER JOIN PV.Unit U_Invoice ON U_Invoice.Id = TII.UnitId
LEFT OUTER JOIN PV.Unit U_Purchase ON U_Purchase.Id = S.PurchaseUnitId
WHERE TI.DomainId = @DomainId
AND TI.HarvestYearId = @HarvestYearId
AND TI.DestinationFarmId IN (SELECT Id FROM @FarmIds)
AND TII.SupplyId = @SupplyId;
";
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BusinessResult))
            {
                using (var sqlCommand = dataAccessSession.CreateSqlCommand(sqlItem))
                {
                    sqlCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // In the first branch, units are matched in either the current domain or the
                    // domain returned by GetLanlavikDomainId.
                    sqlCommand.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                    sqlCommand.SetParam("@HarvestYearId", harvestYearId);
                    sqlCommand.SetParam("@SupplyId", supply.Id);
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farm.ManagedFarmsIds()));

                    using (var result = sqlCommand.ExecuteReader())
                    {
                        while (result.Read())
                        {
                            var item = new ItemStockPriceSupply();
                            item.DateItem = result.GetValue<DateTime>("InvoiceDate");
                            item.ItemId = result.GetValue<Guid>("Id");
                            var itemKindFromDatabase = result.GetValue<int>("ItemKind");
                            // Any value other than 9 maps to TransferInvoiceToFarm. A transfer
                            // between two managed farms matches both branches, so it yields one
                            // row of each kind.
                            item.ItemKind = itemKindFromDatabase == 9
                                ? ItemKind.TransferInvoiceFromFarm
                                : ItemKind.TransferInvoiceToFarm;
                            // IsPurchaseUnit is true only when the supply has a purchase unit
                            // whose kind code equals that of the invoice line's unit. Otherwise
                            // the quantity is kept as read.
                            var isPurchaseUnit = result.GetValue<bool>("IsPurchaseUnit");
                            item.Quantity = result.GetValue<Decimal>("Quantity", Decimal.Zero);

                            // Si il s'agit de l'unité d'achat, il faut convertir la quantité (on ne convertit pas le prix car il est déjà disponible dans l'unité de stockage)
                            if (isPurchaseUnit)
                            {
                                // on converti la quantité dans l'unité de stock de la fourniture
                                item.Quantity = supply.ConvertPurchaseQuantity(item.Quantity);
                            }

                            item.Price = result.GetNullableValue<decimal>("Price");
                            col.Add(item);
                        }
                    }
                }

                if (BusinessResult.IsSuccess)
                {// Uniquement Si aucune erreur durant la requête on autorise la persistance
                    dataAccessSession.Complete();
                }
            }

            return col;
        }

        /// <summary>
        /// Chargement de chantier livraison pour les exploitations et fourniture demandé
        /// </summary>
        /// <param name="farm">Exploitation courante</param>
        /// <param name="harvestYearId">Campagne sélectionnée</param>
        /// <param name="supplyId">Id de la fourniture</param>
        /// <returns>La collection d'élément pour le détail du stock</returns>
        private List<ItemStockPriceSupply> LoadPicking(Farm farm, Guid harvestYearId, Guid supplyId)
        {
            List<ItemStockPriceSupply> col = new List<ItemStockPriceSupply>();
            // Reads harvest invoice destination lines that deliver this supply to a managed farm.
            // The quantity comes from the destination line and the price from the invoice line.
            // The ORDER BY has no lasting effect because Execute re-sorts the merged list.
            string sql = @"
SELECT 
    HI.Id,
    HI.Date,
    HILD.Quantity,
    HIL.Price
FROM PV.HarvestInvoice HI
    INNER JOIN PV.HarvestInvoiceLine HIL ON HI.DomainId = HIL.DomainId AND HI.Id = HIL.HarvestInvoiceId
        INNER JOIN PV.HarvestInvoiceLineDestination HILD ON HILD.DomainId = HIL.DomainId AND HILD.HarvestInvoiceLineId = HIL.Id
WHERE HILD.DomainId = @DomainId
    AND HI.HarvestYearId = @HarvestYearId
    AND HILD.FarmId IN (SELECT Id FROM @FarmIds)
    AND HILD.SupplyId = @SupplyId
ORDER BY HI.Id, HILD.SupplyId";

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BusinessResult))
            {
                using (var sqlCommand = dataAccessSession.CreateSqlCommand(sql))
                {
                    // Here the parameters, including the domain id, are built with SqlQueryService
                    // helpers rather than SetParam.
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId));
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farm.ManagedFarmsIds()));

                    using (var result = sqlCommand.ExecuteReader())
                    {
                        while (result.Read())
                        {
                            ItemStockPriceSupply item = new ItemStockPriceSupply();
                            item.DateItem = result.GetValue<DateTime>("Date");
                            item.ItemId = result.GetValue<Guid>("Id");
                            // Each destination line becomes its own row, so an invoice delivering
                            // to two managed farms gives two rows with the same ItemId.
                            item.ItemKind = ItemKind.ChargOfPicking;
                            item.Quantity = result.GetValue<Decimal>("Quantity", Decimal.Zero);
                            item.Price = result.GetNullableValue<decimal>("Price");
                            col.Add(item);
                        }
                    }

                    if (BusinessResult.IsSuccess)
                    {// Uniquement Si aucune erreur durant la requête on autorise la persistance
                        dataAccessSession.Complete();
                    }
                }
            }

            return col;
        }
    }
}
