/*
 * Collects stock movements for a set of supplies and farms from five database sources into one
 * Movements collection: supply entries, actions with status 1, started equipment maintenance,
 * transfer invoices and harvest invoice destination lines. Callers set FarmIds, SupplyIds and the
 * optional filters, then call Execute. Execute loads the farm and supply lookups that every reader
 * and both name helpers use, then runs each loader in turn. Each loader opens its own data access
 * session and completes it only while the shared BusinessResult still reports success. Every query
 * is limited to the current domain and to the requested ids, which are passed as table-valued
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Engine.Economic.Equipments;
using Lanlavik.PV.Engine.Economic.Utility;
using Lanlavik.Progiciel.Data;
using System.Text;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.Economic.Stock
{
    public class MovementLoader
    {
        /// <summary>
        /// Shared with every loader and session created here; once it stops reporting success,
        /// later sessions are not completed and the maintenance split is skipped.
        /// </summary>
        private BusinessResult _businessResult;
        private Connect _connect;

        /// <summary>
        /// Both lookups stay null until Execute runs, so GetSupplyName, GetSupplyUnitName and every
        /// reader depend on Execute having been called first.
        /// </summary>
        private Supplies _supplies;
        private Utility.Farms _farms;

        public HashSet<Guid> SupplyIds { get; set; }
        public List<Guid> FarmIds { get; set; }
        /// <summary>
        /// Replaced by a new collection on every Execute call, so movements from a previous run are
        /// not kept.
        /// </summary>
        public Movements Movements { get; private set; }
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// Read only by the supply entry query; a null or empty list adds no exclusion clause.
        /// </summary>
        public List<Guid> ExcludedSupplyEntryIds { get; internal set; }
        /// <summary>
        /// Decides whether the EndDate filter on actions uses the action StartingDate or
        /// EndingDate; the movement date is EndingDate either way.
        /// </summary>
        public bool IsActionStartingDateUsed { get; set; }

        /// <summary>
        /// Only stores the dependencies; no data is read until Execute.
        /// </summary>
        public MovementLoader(BusinessResult businessResult, Connect connect)
        {
            _connect = connect;

            _businessResult = businessResult;
        }

        public void Execute()
        {
            // Farms and supplies are loaded before any movement, because each reader resolves Farm
            // and Supply objects from these lookups and the maintenance query maps FarmIds to farm
            // groups.
            FarmLoader farmLoader = new FarmLoader(_businessResult, _connect);
            _farms = farmLoader.GetFarms(FarmIds);

            SupplyLoader supplyLoader = new SupplyLoader(_businessResult, _connect);
            _supplies = supplyLoader.GetSupplies(SupplyIds.ToList());

            Movements = new Movements();

            // The order of these calls sets the order in which movements are added to each
            // supply's group.
            LoadMovementFromSupplyEntry();
            LoadMovementFromAction();
            LoadMovementFromMaintenance();
            LoadMovementFromTransferInvoice();
            LoadFromPickingInvoice();

        }

        /// <summary>
        /// Returns an empty string when the id is not among the supplies loaded by Execute.
        /// </summary>
        public string GetSupplyName(Guid supplyId)
        {
            var _supply = _supplies.Get(supplyId);
            if (_supply != null) return _supply.Name;
            return String.Empty;
        }

        /// <summary>
        /// Returns the unit symbol of the loaded supply, or an empty string when the id was not
        /// loaded.
        /// </summary>
        public string GetSupplyUnitName(Guid supplyId)
        {
            var _supply = _supplies.Get(supplyId);
            if (_supply != null) return _supply.Unit.Symbol;
            return String.Empty;
        }

        /// <summary>
        /// Joins each item line to its supply entry header on both id and domain, keeps the
        /// requested farms and supplies, and returns rows ordered by entry date; each row becomes
        /// one movement through ReadSupplyEntry.
        /// </summary>
        private void LoadMovementFromSupplyEntry()
        {
            string selectMovementEntries = @"SELECT 
    PV.SupplyEntry.Id as SupplyEntryId,
    PV.SupplyEntry.HarvestYearId as HarvestYearId,
    PV.ItemSupplyEntry.Quantity as Quantity,
    PV.ItemSupplyEntry.Price as Price,
    PV.ItemSupplyEntry.DiscountAmount as DiscountAmount,
    PV.SupplyEntry.EntryDate as EntryDate,
    PV.ItemSupplyEntry.SupplyId as SupplyId,
    PV.SupplyEntry.HarvestYearId as HarvestYearId,
    PV.SupplyEntry.SupplyEntryKindId as SupplyEntryKindId,
    PV.ItemSupplyEntry.PurchaseUnit as PurchaseUnit,
    PV.SupplyEntry.FarmId
FROM PV.ItemSupplyEntry
    inner join PV.SupplyEntry
on PV.SupplyEntry.Id = PV.ItemSupplyEntry.SupplyEntryId AND PV.SupplyEntry.DomainId = PV.ItemSupplyEntry.DomainId
WHERE PV.SupplyEntry.DomainId = @DomainId
    AND PV.SupplyEntry.FarmId IN (SELECT Id FROM @FarmIds) ";
            // The clause and its @EndDate parameter are added under the same test, so the SQL text
            // and the parameter list stay paired.
            if (EndDate != null)
            {
                selectMovementEntries += " AND PV.SupplyEntry.EntryDate <= @EndDate ";
            }
            // Any() keeps an empty list from adding a NOT IN clause or an empty table parameter.
            if (ExcludedSupplyEntryIds != null && ExcludedSupplyEntryIds.Any())
            {
                selectMovementEntries += " AND PV.SupplyEntry.Id NOT IN (Select Id FROM @ExcludedSupplyEntryIds) ";
            }

            // The supply filter and ORDER BY come last so that the optional clauses above stay
            // inside the WHERE part.
            selectMovementEntries += @" AND PV.ItemSupplyEntry.SupplyId IN (Select Id FROM @SupplyIds)
ORDER BY PV.SupplyEntry.EntryDate
     ; ";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(selectMovementEntries))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", FarmIds));

                    if (EndDate != null)
                    {
                        cmd.SetParam("@EndDate", EndDate);
                    }

                    if (ExcludedSupplyEntryIds != null && ExcludedSupplyEntryIds.Any())
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ExcludedSupplyEntryIds", ExcludedSupplyEntryIds));
                    }
                    
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", SupplyIds));

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ReadSupplyEntry(reader);
                        }
                    }
                }

                // Completion depends on the shared result, so a failure recorded by the command
                // leaves the session uncompleted.
                if (_businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

        }

        /// <summary>
        /// Turns one supply entry line into a movement: the entry kind picks the item kind, any
        /// discount lowers the unit price, and lines in the purchase unit are converted to the
        /// stock unit.
        /// </summary>
        private void ReadSupplyEntry(DataAccessReaderResult reader)
        {

            SupplyEntryKind supplyEntryKind = (SupplyEntryKind)reader.GetValue<int>("SupplyEntryKindId");

            // Purchase maps to a receipt and Production to a production movement; every other
            // entry kind becomes a solde movement.
            ItemKind itemKind = ItemKind.NewSoldeMovement;
            if (supplyEntryKind == SupplyEntryKind.Purchase)
            {
                itemKind = ItemKind.NewReceiptMovement;
            }
            else if (supplyEntryKind == SupplyEntryKind.Production)
            {
                itemKind = ItemKind.NewProductionMovement;
            }

            decimal quantity = reader.GetValue<decimal>("Quantity", decimal.Zero);

            Guid supplyId = reader.GetValue<Guid>("SupplyId");
            Guid supplyEntryId = reader.GetValue<Guid>("SupplyEntryId");
            Guid harvestYearId = reader.GetValue<Guid>("HarvestYearId");
            var farmId = reader.GetValue<Guid>("FarmId");
            var farm = _farms.Get(farmId);
            DateTime date = reader.GetValue<DateTime>("EntryDate");

            // The fallback value -1 is non-zero, so a line whose flag cannot be read counts as
            // being in the purchase unit.
            bool purchaseUnit = reader.GetValue<Int16>("PurchaseUnit", -1) != 0;

            decimal? discountAmount = reader.GetNullableValue<decimal>("DiscountAmount");
            decimal? unitCostPrice = reader.GetNullableValue<decimal>("Price");
            // The discount is spread over the line. For example, price 10, quantity 4 and discount
            // 8 give (40 - 8) / 4 = 8 per unit. A zero discount leaves the price as stored.
            if (discountAmount.HasValue && unitCostPrice != null && discountAmount != 0)
            {

                unitCostPrice = ((unitCostPrice * quantity) - discountAmount) / quantity;

            }

            // En fonction du décalage entre l'unité d'achat et l'unité de base du stock, la quantité est ajustée.
            Utility.Supply supply = _supplies.Get(supplyId);
            // The discount is applied before this conversion, so the discounted price is still per
            // purchase unit when it is converted.
            if (purchaseUnit)
            {
                // Conversion vers l'unité de stock d'une quantité d'achat
                quantity = supply.ConvertPurchaseQuantity(quantity);
                // Conversion vers l'unité de stock d'un prix exprimé en unité d'achat
                if (unitCostPrice.HasValue)
                {
                    unitCostPrice = supply.ConvertPurchasePrice(unitCostPrice.Value);
                }
            }

            // The Id is the supply entry id, so several lines of the same entry produce movements
            // that share an Id.
            Movement movement = new Movement()
            {
                Id = supplyEntryId,
                HarvestYearId = harvestYearId,
                Date = date,
                Quantity = quantity,
                Supply = supply,
                ItemKind = itemKind,
                Price = unitCostPrice,
                Farm = farm
            };

            Movements.Add(movement);
        }


        /// <summary>
        /// Sums the supply quantity per action, harvest year, supply, ending date and farm. An
        /// action spread over several supports on plots of the same farm therefore yields one spent
        /// movement, dated at the action EndingDate and with no price.
        /// </summary>
        private void LoadMovementFromAction()
        {
            string selectMovementAction = @"SELECT 
    PV.Action.Id as ActionId,
    PV.Action.HarvestYearId as HarvestYearId,
    PV.ActionSupport_Supply.SupplyId as SupplyId,
    PV.Action.EndingDate as EndingDate,
    SUM(PV.ActionSupport_Supply.Quantity) as Quantity,
    PV.Plot.FarmId
FROM
    PV.ActionSupport_Supply
INNER JOIN PV.Action ON PV.Action.Id = PV.ActionSupport_Supply.ActionId
     AND PV.Action.DomainId = PV.ActionSupport_Supply.DomainId
INNER JOIN PV.Support ON PV.Support.Id = PV.ActionSupport_Supply.SupportId 
    AND PV.Support.DomainId = PV.ActionSupport_Supply.DomainId
INNER JOIN PV.Plot ON PV.Plot.SupportId = PV.Support.Id 
    AND PV.Plot.DomainId = PV.Support.DomainId
WHERE
    PV.ActionSupport_Supply.DomainId = @DomainId
    AND PV.ActionSupport_Supply.SupplyId IN (SELECT Id FROM @SupplyIds)
    AND PV.Action.ActionStatusId = 1
 ";

            // CONVERT(DATE, ...) drops the time of day from the action date before comparing, so
            // an action at any hour on the EndDate day still passes when EndDate falls at
            // midnight.
            if (EndDate != null)
            {
                if (IsActionStartingDateUsed)
                {
                    selectMovementAction += " AND CONVERT(DATE,PV.Action.StartingDate) <= @EndDate ";
                }
                else
                {
                    selectMovementAction += " AND CONVERT(DATE,PV.Action.EndingDate) <= @EndDate ";
                }
            }

            // The farm comes from the plot linked to the support, and the GROUP BY matches the
            // non-aggregated columns of the SELECT.
            selectMovementAction += @"
    AND PV.Plot.FarmId IN (SELECT Id FROM @FarmIds) 
GROUP BY PV.Action.Id, PV.Action.HarvestYearId, PV.ActionSupport_Supply.SupplyId, PV.Action.EndingDate, PV.Plot.FarmId
;";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(selectMovementAction))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", FarmIds));

                    if (EndDate != null)
                    {
                        cmd.SetParam("@EndDate", EndDate);
                    }

                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", SupplyIds));

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The date is always EndingDate, even when IsActionStartingDateUsed
                            // chose StartingDate for the filter.
                            Movement movement = new Movement();
                            movement.Id = reader.GetValue<Guid>("ActionId");
                            movement.Supply = _supplies.Get(reader.GetValue<Guid>("SupplyId"));
                            movement.HarvestYearId = reader.GetValue<Guid>("HarvestYearId");
                            movement.ItemKind = ItemKind.NewSpentMovement;
                            movement.Quantity = reader.GetValue<decimal>("Quantity", decimal.Zero);
                            movement.Date = reader.GetValue<DateTime>("EndingDate");
                            movement.Farm = _farms.Get(reader.GetValue<Guid>("FarmId"));
                            Movements.Add(movement);
                        }
                    }
                }

                if (_businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }


        /// <summary>
        /// Holds one maintenance supply line together with its equipment and farm group until
        /// SplitEquipmentMovement shares it out between farms.
        /// </summary>
        private class EquipmentMovement
        {
            public Guid EquipmentId { get; set; }
            public Guid FarmGroupId { get; set; }
            public Utility.Supply Supply { get; internal set; }
            public Guid HarvestYearId { get; internal set; }
            public decimal Quantity { get; internal set; }
            public DateTime Date { get; internal set; }
            public Guid Id { get; internal set; }
        }

        /// <summary>
        /// Equipment is attached to a farm group rather than a farm, so this query filters by the
        /// farm groups of the requested farms. It keeps only maintenance with the Started status,
        /// dated at its StartingDate. The rows are collected first and turned into per-farm
        /// movements afterwards.
        /// </summary>
        private void LoadMovementFromMaintenance()
        {
            string selectMovementMaintenance = @"SELECT 
    PV.EquipmentMaintenance.Id as MaintenanceId,
    PV.EquipmentMaintenance.EquipmentId as EquipmentId,
    PV.EquipmentMaintenance.HarvestYearId as HarvestYearId,
    PV.EquipmentMaintenanceSupply.OtherSupplyId as SupplyId,
    PV.EquipmentMaintenance.StartingDate as Date,
    PV.EquipmentMaintenanceSupply.Quantity,
    PV.Equipment.FarmGroupId
FROM
	PV.EquipmentMaintenanceSupply
	INNER JOIN PV.EquipmentMaintenance ON PV.EquipmentMaintenance.Id = PV.EquipmentMaintenanceSupply.EquipmentMaintenanceId AND PV.EquipmentMaintenance.DomainId = PV.EquipmentMaintenanceSupply.DomainId
    INNER JOIN PV.Equipment ON PV.Equipment.Id = PV.EquipmentMaintenance.EquipmentId AND PV.Equipment.DomainId = @DomainId
WHERE
    PV.EquipmentMaintenanceSupply.DomainId = @DomainId
    AND PV.EquipmentMaintenanceSupply.OtherSupplyId IN (SELECT Id FROM @SupplyIds)
    AND PV.EquipmentMaintenance.EquipmentMaintenanceStatusId = @StatusId
    AND PV.Equipment.FarmGroupId IN (SELECT Id FROM @FarmGroupIds) 
 ";


            if (EndDate != null)
            {
                selectMovementMaintenance += " AND PV.EquipmentMaintenance.StartingDate <= @EndDate;";
            }

            // The rows are gathered here so the split can run after the session has been disposed.
            List<EquipmentMovement> equipmentMovement = new List<EquipmentMovement>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(selectMovementMaintenance))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // Every id in FarmIds must be found among the loaded farms to read its farm
                    // group; Distinct sends each group only once.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", FarmIds.Select(farmId => _farms.Get(farmId).FarmGroupId).Distinct()));
                    // The status id is obtained by parsing the string value attached to
                    // Status.Started.
                    cmd.SetParam("@StatusId", int.Parse(EnumHelperPV.StringValueOf(Common.Equipment.Status.Started)));
                    if (EndDate != null)
                    {
                        cmd.SetParam("@EndDate", EndDate);
                    }

                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", SupplyIds));

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            EquipmentMovement movement = new EquipmentMovement();
                            movement.FarmGroupId = reader.GetValue<Guid>("FarmGroupId");
                            movement.EquipmentId = reader.GetValue<Guid>("EquipmentId");
                            movement.Supply = _supplies.Get(reader.GetValue<Guid>("SupplyId"));
                            movement.HarvestYearId = reader.GetValue<Guid>("HarvestYearId");
                            movement.Quantity = reader.GetValue<decimal>("Quantity", decimal.Zero);
                            movement.Date = reader.GetValue<DateTime>("Date");
                            movement.Id = reader.GetValue<Guid>("MaintenanceId");
                            equipmentMovement.Add(movement);
                        }
                    }
                }

                if (_businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            // Split the result to affect the right part of the movement to the equipment
            if (_businessResult.IsSuccess)
            {
                // Skipped after a failure, so no repartition data is loaded for rows that may be
                // incomplete.
                SplitEquipmentMovement(equipmentMovement);
            }
        }


        /// <summary>
        /// For each farm group in the rows, loads that group's repartitions once for its equipment
        /// and harvest years. It then creates one movement per maintenance line and requested farm,
        /// whose quantity is the line quantity times that farm's share. For example, quantity 10
        /// with a share of 0.25 gives 2.5. Farms outside FarmIds receive nothing, so the created
        /// quantities can add up to less than the line quantity.
        /// </summary>
        private void SplitEquipmentMovement(List<EquipmentMovement> movements)
        {
            // With no rows, the method returns without creating a repartition loader.
            if (movements.Count == 0)
            {
                return;
            }

            HashSet<Guid> farmGroupsIds = new HashSet<Guid>(movements.Select(item => item.FarmGroupId));
            EquipmentRepartitionLoader loader = new EquipmentRepartitionLoader(_businessResult, _connect);

            foreach (Guid farmGroupId in farmGroupsIds)
            {

                List<EquipmentMovement> equipmentMovement = movements.Where(item => item.FarmGroupId == farmGroupId).ToList();
                var equipmentIds = new HashSet<Guid>(equipmentMovement.Select(item => item.EquipmentId));
                var harvestYearIds = new HashSet<Guid>(equipmentMovement.Select(item => item.HarvestYearId));

                // One load per farm group, covering every equipment and harvest year seen in that
                // group's rows.
                EquipmentRepartitions equipmentRepartitions = loader.Load(farmGroupId, harvestYearIds.ToList(), equipmentIds.ToList());
                

                foreach (var movement in equipmentMovement)
                {

                    foreach (Guid farmId in FarmIds)
                    {

                        decimal repartitionPercent = equipmentRepartitions.Get(farmId, movement.EquipmentId, movement.HarvestYearId).Value;

                        // A zero share adds no movement for that farm.
                        if (repartitionPercent == 0)
                        {
                            continue;
                        }

                        Movement newMovement = new Movement();
                        newMovement.Date = movement.Date;
                        newMovement.Farm = _farms.Get(farmId);
                        newMovement.HarvestYearId = movement.HarvestYearId;
                        // The Id stays the maintenance id, so one maintenance can yield several
                        // movements with the same Id, one per farm and supply.
                        newMovement.Id = movement.Id;
                        newMovement.ItemKind = ItemKind.NewEquipmentMovement;
                        newMovement.Quantity = movement.Quantity * repartitionPercent;
                        newMovement.Supply = movement.Supply;
                        Movements.Add(newMovement);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one half of the transfer query. Outputs use the source farm and inputs use the
        /// destination farm, and any other kind throws. The item kind is written into the SQL as a
        /// constant column so that ReadTransferInvoice can tell the two halves apart. Farm and
        /// supply filtering is done by inner joins on the table parameters.
        /// </summary>
        string GetTransferInvoiceQuery(ItemKind itemKind)
        {

            string farmIdTextToReplace = null;

            switch (itemKind)
            {
                case ItemKind.NewInputTransferMovement:
                    farmIdTextToReplace = "DestinationFarmId";
                    break;
                case ItemKind.NewOutputTransferMovement:
                    farmIdTextToReplace = "SourceFarmId";
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"ItemKind {itemKind} is not supported for transfer invoices query");
            }

            string selectMovementTransferInvoice = $@"SELECT TI.InvoiceDate
	                        , TI.Id
                            , TI.HarvestYearId
	                        , {(int)itemKind} AS ItemKind
	                        , TII.Price
	                        , TII.Quantity
                            , TII.SupplyId
                            , TI.{farmIdTextToReplace} AS FarmId
                        FROM PV.TransferInvoice TI
                        INNER JOIN PV.TransferInvoiceItem TII ON (TI.Id = TII.TransferInvoiceId AND TI.DomainId = TII.DomainId)
                        INNER JOIN @FarmIds F ON F.Id = TI.{farmIdTextToReplace}
                        INNER JOIN @SupplyIds S ON S.Id = TII.SupplyId
                        WHERE TI.DomainId = @DomainId";

            // Added to each half separately, since each half is a complete SELECT with its own
            // WHERE.
            if (EndDate != null)
            {
                selectMovementTransferInvoice += " AND TI.InvoiceDate <= @EndDate ";
            }

            return selectMovementTransferInvoice;
        }

        private void LoadMovementFromTransferInvoice()
        {
            // UNION ALL keeps identical rows, so equal lines within one half all count. A
            // transfer between two requested farms yields both an output and an input movement.
            string selectMovementTransferInvoice =
                GetTransferInvoiceQuery(ItemKind.NewOutputTransferMovement) + @"
                        UNION ALL " +
                GetTransferInvoiceQuery(ItemKind.NewInputTransferMovement) + @"
                        ORDER BY TI.InvoiceDate;";

            // A single command runs both halves with one set of parameters, which they share.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(selectMovementTransferInvoice))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", FarmIds));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", SupplyIds));

                    if (EndDate != null)
                    {
                        cmd.SetParam("@EndDate", EndDate);
                    }

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ReadTransferInvoice(reader);
                        }
                    }
                }

                if (_businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Builds one movement per transfer invoice item, using the item kind and farm chosen by
        /// the query half that returned the row.
        /// </summary>
        private void ReadTransferInvoice(DataAccessReaderResult reader)
        {
            var itemKind = (ItemKind)reader.GetValue<int>("ItemKind");

            decimal quantity = reader.GetValue<decimal>("Quantity", decimal.Zero);

            Guid supplyId = reader.GetValue<Guid>("SupplyId");
            Guid transferInvoiceId = reader.GetValue<Guid>("Id");
            Guid harvestYearId = reader.GetValue<Guid>("HarvestYearId");
            var farmId = reader.GetValue<Guid>("FarmId");
            var farm = _farms.Get(farmId);
            DateTime invoiceDate = reader.GetValue<DateTime>("InvoiceDate");

            decimal? price = reader.GetNullableValue<decimal>("Price");

            Utility.Supply supply = _supplies.Get(supplyId);

            Movement movement = new Movement()
            {
                Id = transferInvoiceId,
                HarvestYearId = harvestYearId,
                Date = invoiceDate,
                Quantity = quantity,
                Supply = supply,
                ItemKind = itemKind,
                Price = price,
                Farm = farm
            };

            // Unlike supply entries, no per-line flag is read here: whenever the supply has a
            // purchase unit, the quantity and price are converted to the stock unit. A null supply
            // skips the conversion.
            if (supply?.PurchaseUnit != null)
            {
                movement.Quantity = supply.ConvertPurchaseQuantity(movement.Quantity);
					
                if (movement.Price.HasValue)
                {
                    movement.Price = supply.ConvertPurchasePrice(movement.Price.Value);
                }
            }
			
            Movements.Add(movement);
        }

        /// <summary>
        /// Creates one picking movement per harvest invoice destination line. The quantity and farm
        /// come from the destination line and the price from its invoice line.
        /// </summary>
        private void LoadFromPickingInvoice()
        {
            const string GetPickingInvoices = @"
SELECT 
    HI.Id, 
    HI.HarvestYearId,
    HILD.FarmId,
    HI.Date,
    HILD.SupplyId,
    HILD.Quantity,
    HIL.Price
FROM PV.HarvestInvoice HI
    INNER JOIN PV.HarvestInvoiceLine HIL ON HI.DomainId = HIL.DomainId AND HI.Id = HIL.HarvestInvoiceId
        INNER JOIN PV.HarvestInvoiceLineDestination HILD ON HILD.DomainId = HIL.DomainId AND HILD.HarvestInvoiceLineId = HIL.Id
WHERE HI.DomainId = @DomainId
    AND HILD.FarmId IN (SELECT Id FROM @FarmIds)
    AND HILD.SupplyId IN (SELECT Id FROM @SupplyIds)";

            StringBuilder sqlBuilder = new StringBuilder();
            // The parameters are collected first so the optional @EndDate parameter can be added
            // next to its clause and then copied to the command in one step.
            List<SqlParameter> parameters = new List<SqlParameter>();

            sqlBuilder.Append(GetPickingInvoices);

            parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
            parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", FarmIds));
            parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", SupplyIds));


            if (EndDate.HasValue)
            {
                // The condition is appended after the supply filter and is inclusive of the end
                // date.
                sqlBuilder.Append(@"
    AND HI.Date <= @EndDate");
                parameters.Add(SqlQueryService.CreateDateParameter("@EndDate", EndDate.Value));
            }

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(sqlBuilder.ToString()))
                {
                    SqlQueryService.CopyParameters(parameters, cmd);

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid supplyId = reader.GetValue<Guid>("SupplyId");
                            Guid farmId = reader.GetValue<Guid>("FarmId");

                            Movement movement = new Movement();
                            movement.Id = reader.GetValue<Guid>("Id");
                            movement.HarvestYearId = reader.GetValue<Guid>("HarvestYearId");
                            movement.Farm = _farms.Get(farmId);
                            movement.Supply = _supplies.Get(supplyId);
                            movement.Date = reader.GetValue<DateTime>("Date");
                            movement.Price = reader.GetNullableValue<decimal>("Price");
                            movement.Quantity = reader.GetValue<decimal>("Quantity", decimal.Zero);
                            movement.ItemKind = ItemKind.NewPickingMovement;
                            Movements.Add(movement);
                        }
                    }
                }

                if (_businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }
    }
}
