/*
 * Writes supply entries to the database (insert, delete, move to another harvest year) and keeps
 * stock prices and economic invalidations in line with those writes. It also reads the latest net
 * purchase price for each supply. Each write method opens a DataAccessSession on the optional
 * connection and shares one BusinessResult across its steps. Later steps check IsSuccess and are
 * skipped once an earlier one fails, and session.Complete is reached only while the result is
 * still successful. Add runs in this order: invalidater, unit conversions, header insert, item
 * ordering, item insert, stock prices, then economic invalidation. Delete and transfer run their
 * invalidations while the old rows and harvest year still exist.
 */
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.Data.MWC;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Economic.Supply.Invalidater;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Engine.Economic.Stock;
using Lanlavik.PV.Engine.Economic.Utility;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// DAL service of supply entries.
    /// </summary>
    public static class SupplyEntryDalService
    {
        #region Dal

        #region Init

        /// <summary>
        /// Load a collection of supplyEntries.
        /// </summary>
        /// <param name="filter">The filter for the loading</param>
        /// <param name="connect">The connection</param>
        /// <param name="businessResult">The business result</param>
        public static void Load(
            SupplyEntryFilter filter,
            ConnectBase connect,
            BusinessResult<SupplyEntryCollection> businessResult)
        {
            // Runs a non-sync load on the given connection and puts the loaded collection in
            // businessResult.Value, which InitializePriceSupplies and Invalidate read back right
            // after calling this.
            SupplyEntryDalLoader loader = new SupplyEntryDalLoader();

            loader.BusinessResult = businessResult;
            loader.Connect = connect;
            loader.Filter = filter;

            loader.LoadNoSync();
        }

        /// <summary>
        /// Load a collection of supplyEntries.
        /// </summary>
        /// <param name="filter">The filter for the loading</param>
        /// <param name="businessResult">The business result</param>
        public static void LoadSync(
            SupplyEntryFilter filter,
            BusinessResult<SupplyEntryCollection> businessResult)
        {
            // No connection is set here; the current sync context alone decides which query the
            // loader runs.
            var loader = new SupplyEntryDalLoader();

            loader.BusinessResult = businessResult;
            loader.Filter = filter;

            // Added and Updated share the added/updated query and Deleted uses its own; any other
            // sync action throws NotSupportedException instead of loading nothing.
            switch (SyncSqlQueryService.CurrentSyncContext.SyncAction)
            {
                case SyncAction.Added:
                case SyncAction.Updated:
                    loader.GetAddedUpdatedSync();

                    break;

                case SyncAction.Deleted:
                    loader.GetDeletedSync();

                    break;

                default:
                    throw new System.NotSupportedException();
            }
        }

        #endregion Init

        #region Add

        /// <summary>
        /// Add a collection of supplyEntries.
        /// </summary>
        /// <param name="supplyEntries">The collection of supplyEntries</param>
        /// <param name="businessResult">The business result</param>
        /// <param name="connect">The connection</param>
        public static void Add(
            SupplyEntryCollection supplyEntries,
            BusinessResult businessResult,
            ConnectBase connect = null)
        {
            // One insert per entry; DomainId is not taken from the entry but from the current
            // domain when the parameters are set.
            const string query = @"INSERT INTO PV.SupplyEntry (Id, SupplyEntryKindId, HarvestYearId, DomainId, ThirdId, FarmId, EntryDate, Description, Comment, BellatroComptaCode)
                        VALUES (@Id, @SupplyEntryKindId, @HarvestYearId, @DomainId, @ThirdId, @FarmId, @EntryDate, @Description, @Comment, @BellatroComptaCode);";

            // A single session wraps every entry, item and price write, so connect may be null and
            // all steps still share the same connection.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerSupplyEntry>(connect, businessResult))
            {
                // The invalidater runs on the whole collection before any row is inserted.
                var invalidater = new SupplyEntryInvalidater(businessResult, session.Connection as Connect);
                invalidater.AddExecute(supplyEntries);

                // Purchase unit conversions are fetched once, keyed by unit id, and reused for
                // every entry's items and for the price conversion in InitializePriceSupplies.
                var unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Purchase, (ConnectBase)(session.Connection as Connect), businessResult);

                foreach (var supplyEntry in supplyEntries)
                {
                    using (var cmd = session.CreateSqlCommand(query))
                    {
                        // A new command is created for each entry, and the parameters are cleared
                        // so that no value from an earlier entry is carried over.
                        cmd.ClearParams();
                        cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        cmd.SetParam("@Id", supplyEntry.Id);
                        cmd.SetParam("@SupplyEntryKindId", supplyEntry.SupplyEntryDescription.SupplyEntryKind);
                        cmd.SetParam("@HarvestYearId", supplyEntry.SupplyEntryDescription.HarvestYearId);
                        cmd.SetParam("@ThirdId", supplyEntry.SupplyEntryDescription.ThirdId);
                        cmd.SetParam("@FarmId", supplyEntry.SupplyEntryDescription.FarmId);
                        cmd.SetParam("@EntryDate", supplyEntry.SupplyEntryDescription.EntryDate);
                        cmd.SetParam("@Description", supplyEntry.SupplyEntryDescription.Description);
                        cmd.SetParam("@Comment", supplyEntry.SupplyEntryDescription.Comment);
                        cmd.SetParam("@BellatroComptaCode", supplyEntry.SupplyEntryDescription.BellatroComptaCode);

                        // Attaches the current sync context for the SupplyEntry concept to this
                        // insert.
                        SyncSqlQueryService.UseContextInQuery(SyncConcept.SupplyEntry, cmd);

                        cmd.ExecuteNonQuery();
                    }

                    // Null old items means numbering starts at 0 for the new items of this entry.
                    if (businessResult.IsSuccess)
                    {
                        InitializeSuppliesOrder(null, supplyEntry.ItemSupplyEntries);
                    }

                    // Items are inserted only after their header row, with the entry id and kind
                    // passed along, because they belong to that entry.
                    if (businessResult.IsSuccess)
                    {
                        ItemSupplyEntryDalService.Add(supplyEntry.ItemSupplyEntries, supplyEntry.SupplyEntryDescription.SupplyEntryKind, supplyEntry.Id,
                            unitConversions, session.Connection, businessResult);
                    }

                    // Prices are computed only after the items are stored, because
                    // InitializePriceSupplies reloads the items from the database when the
                    // in-memory list is empty.
                    if (businessResult.IsSuccess)
                    {
                        InitializePriceSupplies(supplyEntry, businessResult, session.Connection, unitConversions);
                    }
                }

                // Runs once after the loop for all entries, and is not guarded by IsSuccess. The
                // (FarmId, HarvestYearId) pairs come from the in-memory descriptions, not from
                // stored rows.
                InvalidateEconomic(supplyEntries, session.Connection, businessResult);

                // Complete is reached only when every insert, item and price step succeeded.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Initialize the supplies order in items.
        /// </summary>
        /// <param name="oldItemSupplyEntries">The old itemSupplyEntries</param>
        /// <param name="newItemSupplyEntries">The new itemSupplyEntries</param>
        internal static void InitializeSuppliesOrder(IEnumerable<ItemSupplyEntry> oldItemSupplyEntries, IEnumerable<ItemSupplyEntry> newItemSupplyEntries)
        {
            // A null or empty new list leaves everything as it is.
            if (newItemSupplyEntries == null || newItemSupplyEntries.IsEmpty())
            {
                return;
            }

            // Example: old orders 0, 1 and 4 give a max of 4, so three new items get 5, 6 and 7.
            // With no old items they get 0, 1 and 2.
            int newOrder = 0;

            if (oldItemSupplyEntries != null && !oldItemSupplyEntries.IsEmpty())
            {
                newOrder = oldItemSupplyEntries.Max(item => item.SupplyOrder);
                newOrder++;
            }

            foreach (var item in newItemSupplyEntries)
            {
                item.SupplyOrder = newOrder;
                newOrder++;
            }
        }

        #endregion Add

        #region Delete

        /// <summary>
        /// Delete a collection of supplyEntries.
        /// </summary>
        /// <param name="supplyEntryIds">The collection of supplyEntry's identifiers</param>
        /// <param name="businessResult">The business result</param>
        /// <param name="connect">The connection</param>
        public static void Delete(List<System.Guid> supplyEntryIds, BusinessResult businessResult, ConnectBase connect = null)
        {
            // Returns before opening any session when the list is null or empty.
            if (supplyEntryIds.IsNullOrEmpty())
            {
                return;
            }

            const string query = @"DELETE SupplyEntry 
                       FROM PV.SupplyEntry
                       WHERE PV.SupplyEntry.Id IN (SELECT Id FROM @supplyEntryIds)
                       AND PV.SupplyEntry.DomainId = @DomainId;";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                // Invalidations run before the rows are deleted. The id-based InvalidateEconomic
                // reads farm and harvest year from PV.SupplyEntry rows, so after the delete it
                // would find nothing.
                var invalidater = new SupplyEntryInvalidater(businessResult, session.Connection as Connect);
                invalidater.DeleteExecute(supplyEntryIds);

                InvalidateEconomic(supplyEntryIds, session.Connection, businessResult);

                // Item rows are removed before their header rows, and a failure in any step above
                // returns without Complete or deleting headers.
                ItemSupplyEntryDalService.DeleteFromEntries(supplyEntryIds, businessResult, session.Connection);

                if (!businessResult.IsSuccess)
                {
                    return;
                }

                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // Ids are sent as a table-valued parameter, so the whole list is deleted in
                    // one statement, limited to the current domain.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@supplyEntryIds", supplyEntryIds));

                    SyncSqlQueryService.UseContextInQuery(SyncConcept.SupplyEntry, cmd);

                    cmd.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        #endregion Delete

        #region PriceSupplies

        /// <summary>
        /// Update StockPriceSupply with itemEntries if there unitPrice for each itemEntry.
        /// </summary>
        /// <param name="entry">The supplyEntry</param>
        /// <param name="businessResult">The business result</param>
        /// <param name="connect">The connection</param>
        /// <param name="unitConversions">The unitConversions</param>
        internal static void InitializePriceSupplies(SupplyEntry entry, BusinessResult businessResult, ConnectBase connect, Dictionary<System.Guid, decimal> unitConversions)
        {
            // In the Min organism mobility mode no stock prices are written at all.
            if (ServiceContextPV.CurrentOrganismMobilityMode == OrganismMobilityMode.Min)
            {
                return;
            }

            // Only entries with kind id 1 write stock prices; a null entry is ignored.
            if (entry == null || entry.SupplyEntryDescription.SupplyEntryKind != 1)
            {
                return;
            }

            // When a purchase farm id is found for the entry's farm, this method writes no prices
            // for the entry.
            System.Guid? PurchaseFarmId = EconomicDalService.GetPurchaseFarmId(entry.SupplyEntryDescription.FarmId, connect, businessResult);

            if (PurchaseFarmId != null)
            {
                return;
            }

            // When the entry carries no items, they are loaded from the database with only this id
            // at ItemSupplyEntry level, and the loaded items replace the entry's list.
            if (entry.ItemSupplyEntries.IsNullOrEmpty())
            {
                var filter = new SupplyEntryFilter();
                filter.IdsToLoad = new() { entry.Id };
                filter.SupplyEntryInfoLevel = SupplyEntryInfoLevel.ItemSupplyEntry;

                var loadedSupplyEntries = new BusinessResult<SupplyEntryCollection>();
                SupplyEntryDalService.Load(filter, connect, loadedSupplyEntries);
                businessResult.Merge(loadedSupplyEntries);

                if (loadedSupplyEntries.Value.Any())
                {
                    entry.ItemSupplyEntries = loadedSupplyEntries.Value[0].ItemSupplyEntries;
                }
            }

            // Supply definitions are fetched only for items recorded in a purchase unit, because
            // only those need the supply's own conversion below.
            Supplies supplies = new SupplyLoader(businessResult, connect).GetSupplies(
                entry.ItemSupplyEntries.Where(item => item.PurchaseUnit).Select(item => item.SupplyId).ToList());

            StockPriceSupplyCollection priceSupplies = new StockPriceSupplyCollection();
            // Tracks supplies already priced: only the first priced item of each supply in list
            // order sets the price, and later items of the same supply are ignored even if their
            // price differs.
            HashSet<System.Guid> HasPriceDone = new HashSet<System.Guid>();

            foreach (var item in entry.ItemSupplyEntries)
            {
                if (item.Price != null && !HasPriceDone.Contains(item.SupplyId))
                {
                    HasPriceDone.Add(item.SupplyId);

                    StockPriceSupply priceSupply = new StockPriceSupply();
                    priceSupply.FarmId = entry.SupplyEntryDescription.FarmId;
                    priceSupply.SupplyId = item.SupplyId;
                    priceSupply.HarvestYearId = entry.SupplyEntryDescription.HarvestYearId;

                    decimal? priceSupplyValue;

                    // Net unit price after discount. Example: Price 10, Quantity 4, DiscountAmount
                    // 6 gives (40 - 6) / 4 = 8.5. With no discount, or Quantity 0 or less, the raw
                    // Price is used.
                    if (item.DiscountAmount != null && item.Quantity > 0)
                    {
                        priceSupplyValue = ((item.Price * item.Quantity) - item.DiscountAmount) / item.Quantity;
                    }
                    else
                    {
                        priceSupplyValue = item.Price;
                    }

                    // Purchase unit prices go through the supply's own conversion. Other units are
                    // divided by their purchase conversion when one exists, for example 8.5 / 1000
                    // = 0.0085. Units without a conversion keep the price as is.
                    if (item.PurchaseUnit && priceSupplyValue != null)
                    {
                        var supply = supplies.Get(item.SupplyId);
                        priceSupplyValue = supply.PurchaseUnitUserToUseUnitRef(priceSupplyValue.Value);
                    }
                    else if (unitConversions.ContainsKey(item.UnitId))
                    {
                        //convert item.Price to Unit reference (the conversion is always based on the reference unit)
                        priceSupplyValue = priceSupplyValue / unitConversions[item.UnitId];
                    }

                    priceSupply.Price = priceSupplyValue;
                    priceSupplies.Add(priceSupply);
                }
            }

            // The stock price service is called only when at least one item had a price.
            if (priceSupplies.Any())
            {
                StockPriceSupplyDalService.InitializePriceSupplies(priceSupplies, connect, businessResult);
            }
        }

        #endregion PriceSupplies

        #region Transfer

        /// <summary>
        /// Transfer to another harvest year.
        /// </summary>
        /// <param name="supplyEntries">The supplyEntries to change</param>
        /// <param name="harvestYearId">The id harvest year</param>
        /// <param name="businessResult">The business result</param>
        /// <param name="connect">The connection</param>
        public static void TransferToAnotherHarvestYear(SupplyEntryCollection supplyEntries, System.Guid harvestYearId, BusinessResult businessResult, ConnectBase connect = null)
        {
            // Nothing is opened or invalidated for an empty collection.
            if (!supplyEntries.Any())
            {
                return;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerSupplyEntry>(connect, businessResult))
            {
                foreach (var entry in supplyEntries)
                {
                    // Invalidate runs twice for each entry: first under the old harvest year, then
                    // after the in-memory year is changed, so stock and prices are invalidated for
                    // both years.
                    Invalidate(entry, businessResult, session.Connection);

                    entry.SupplyEntryDescription.HarvestYearId = harvestYearId;

                    Invalidate(entry, businessResult, session.Connection);
                }

                // One update moves every entry at once through a guid table parameter, limited to
                // the current domain.
                const string query = @"UPDATE PV.SupplyEntry 
                                    SET HarvestYearId = @HarvestYearId
                                    WHERE PV.SupplyEntry.Id in (SELECT Id FROM @SupplyEntryIds)
                                    AND PV.SupplyEntry.DomainId = @DomainId ;";
                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@supplyEntryIds", supplyEntries.Select(item => item.Id)));
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@HarvestYearId", harvestYearId);

                    cmd.ExecuteNonQuery();
                }

                // Only kind 1 entries get their stock prices rewritten, now under the new harvest
                // year, because their in-memory descriptions were updated above.
                var stockEntries = supplyEntries.Where(supplyEntry => supplyEntry.SupplyEntryDescription.SupplyEntryKind == 1);

                //taking into account supplies prices in stock
                var unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Purchase, (ConnectBase)(session.Connection as Connect), businessResult);

                foreach (var supplyEntry in stockEntries)
                {
                    InitializePriceSupplies(supplyEntry, businessResult, session.Connection, unitConversions);
                }

                foreach (var supplyEntry in supplyEntries)
                {
                    if (businessResult.IsSuccess)
                    {
                        // Each moved record is locked with the sync context, and locking stops at
                        // the first failure.
                        businessResult.Merge(SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept.SupplyEntry, "PV.SupplyEntry", new List<TableKeyColumn> { new TableKeyColumn { Name = "Id", Value = supplyEntry.Id.ToString() }, }, session.Connection));
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Invalidate supplyEntries stocks and prices.
        /// </summary>
        /// <param name="supplyEntry">The supplyEntry</param>
        /// <param name="businessResult">The business result</param>
        /// <param name="connect">The connection</param>
        private static void Invalidate(SupplyEntry supplyEntry, BusinessResult businessResult, ConnectBase connect)
        {
            // Opens its own session on the caller's connection and completes it only on success.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerSupplyEntry>(connect, businessResult))
            {
                // Items are loaded when missing so that the supply ids below cover the whole
                // entry; a failed load returns before any invalidation.
                if (supplyEntry.ItemSupplyEntries.IsNullOrEmpty())
                {
                    var filter = new SupplyEntryFilter();
                    filter.IdsToLoad = new() { supplyEntry.Id };
                    filter.SupplyEntryInfoLevel = SupplyEntryInfoLevel.ItemSupplyEntry;

                    var loadedSupplyEntries = new BusinessResult<SupplyEntryCollection>();
                    SupplyEntryDalService.Load(filter, session.Connection, loadedSupplyEntries);
                    businessResult.Merge(loadedSupplyEntries);

                    if (loadedSupplyEntries.Value.Any())
                    {
                        supplyEntry.ItemSupplyEntries = loadedSupplyEntries.Value[0].ItemSupplyEntries;
                    }

                    if (!businessResult.IsSuccess)
                    {
                        return;
                    }
                }

                var supplyIds = supplyEntry.ItemSupplyEntries.Select(item => item.SupplyId).ToList();

                // Stock is invalidated for the entry's harvest year, for its single farm and for
                // all of its supplies.
                StockEngine.InvalidateStock(supplyEntry.SupplyEntryDescription.HarvestYearId, [supplyEntry.SupplyEntryDescription.FarmId], supplyIds, null, session.Connection, businessResult);

                // Supply prices for the same supplies and farm are invalidated after the stock.
                EconomicDalService.InvalidateSuppliesPrice(supplyIds, supplyEntry.SupplyEntryDescription.FarmId, session.Connection, businessResult);

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        #endregion Transfer

        #region Supplies

        /// <summary>
        /// Method to get a collection of the latest entry price for a collection of supplyId.
        /// </summary>
        /// <param name="supplyIds">The supplies identifiers</param>
        /// <param name="farmId">The farmId</param>
        /// <param name="harvestYearId">The harvestYearId</param>
        /// <param name="connect">The connection</param>
        /// <returns>The business result with suppliesNetPrice</returns>
        public static BusinessResult<Dictionary<System.Guid, decimal?>> GetSuppliesNetPrice(List<System.Guid> supplyIds, System.Guid farmId, System.Guid harvestYearId, ConnectBase connect)
        {
            // The result always holds a non-null dictionary, so null or empty input returns an
            // empty map instead of null.
            BusinessResult<Dictionary<System.Guid, decimal?>> businessResult = new BusinessResult<Dictionary<System.Guid, decimal?>>();
            businessResult.Value = new Dictionary<System.Guid, decimal?>();

            if (supplyIds.IsNullOrEmpty())
            {
                return businessResult;
            }

            // Supply definitions are loaded before the session, into the same result, and are used
            // to convert each row's price.
            Supplies supplies = new SupplyLoader(businessResult, connect).GetSupplies(supplyIds);

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                //Query to get the last entry price for the normal unit
                string query = @"
WITH cte as (

SELECT PV.ItemSupplyEntry.SupplyId,
(((PV.ItemSupplyEntry.Quantity * PV.ItemSupplyEntry.Price) - COALESCE(PV.ItemSupplyEntry.DiscountAmount,0)) / PV.ItemSupplyEntry.Quantity) as NetPrice,
PV.ItemSupplyEntry.PurchaseUnit,
RANK() over(partition by SupplyId order by EntryDate desc) as Ranking
FROM PV.ItemSupplyEntry 
INNER JOIN PV.SupplyEntry	ON PV.ItemSupplyEntry.SupplyEntryId = PV.SupplyEntry.Id 
                            AND PV.SupplyEntry.DomainId = PV.ItemSupplyEntry.DomainId	
    WHERE PV.ItemSupplyEntry.SupplyId IN (SELECT Id FROM @SupplyIds )
    AND PV.SupplyEntry.FarmId = @FarmId
    AND PV.ItemSupplyEntry.DomainId = @DomainId
    AND PV.SupplyEntry.HarvestYearId = @HarvestYearId
    AND PV.SupplyEntry.SupplyEntryKindId = @SupplyEntryKind
    AND PV.ItemSupplyEntry.Quantity > 0
)
SELECT SupplyId,NetPrice,PurchaseUnit FROM cte WHERE Ranking = 1 ";

                // RANK orders by EntryDate descending, so entries on the same latest date share
                // rank 1. A missing discount counts as 0, and Quantity > 0 prevents a division by
                // zero.
                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", supplyIds));
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@FarmId", farmId);
                    cmd.SetParam("@HarvestYearId", harvestYearId);
                    // Only entries of kind 1 are read.
                    cmd.SetParam("@SupplyEntryKind", 1);

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            System.Guid supplyId = reader.GetGuidValue("SupplyId");

                            var supply = supplies.Get(supplyId);

                            decimal? netPrice = reader.GetNullableValue<decimal>("NetPrice");

                            // Any PurchaseUnit value other than 0, including the -1 fallback, is
                            // treated as a purchase unit price and converted by the supply.
                            if (reader.GetValue<short>("PurchaseUnit", -1) != 0 && netPrice != null)
                            {
                                netPrice = supply.ConvertPurchasePrice(netPrice.Value);
                            }

                            // Scales to the supply's unit conversion; a null net price stays null.
                            netPrice *= supply.Unit.Conversion;

                            // When several rows tie at rank 1, only the first row read for a
                            // supply is kept.
                            if (!businessResult.Value.ContainsKey(supplyId))
                            {
                                businessResult.Value.Add(supplyId, netPrice);
                            }
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        #endregion Supplies

        #endregion Dal

        #region Invalidation economic

        /// <summary>
        /// Método encargado de solicitar las invalidaciones que se requieran para los items de entrada del modelo.
        /// </summary>
        /// <param name="supplyEntries">Modelos de entradas.</param>
        /// <param name="conn">conexion.</param>
        /// <param name="br">Resultado del negocio.</param>
        public static void InvalidateEconomic(IEnumerable<SupplyEntry> supplyEntries, ConnectBase conn, BusinessResult br)
        {
            // Each (farm, harvest year) pair is widened to every harvest year of the domain whose
            // YearId is equal or later. Example: an entry in a year with YearId 3 invalidates its
            // farm group for years 3, 4 and so on, returned as distinct pairs.
            string query = @"
SELECT DISTINCT F.FarmGroupId, HY_Next.Id AS HarvestYearId
FROM @FarmHarvestYearIds Ids
    INNER JOIN PV.Farm F ON Ids.Value1 = F.FarmId AND F.DomainId = @DomainId
		INNER JOIN PV.HarvestYear HY ON Ids.Value2 = HY.Id AND HY.DomainId = @DomainId
			INNER JOIN PV.HarvestYear HY_Next ON HY.YearId <= HY_Next.YearId AND HY.DomainId = HY_Next.DomainId
";
            List<SqlParameter> parameters = new();
            // Pairs are deduplicated before they are sent, so many entries of the same farm and
            // year add only one row.
            parameters.Add(SqlQueryService.CreateNListParameter("@FarmHarvestYearIds", supplyEntries.Select(item => System.Tuple.Create(item.SupplyEntryDescription.FarmId, item.SupplyEntryDescription.HarvestYearId)).Distinct().ToList()));

            EconomicDalService.InvalidateEconomicFarmGroups(query, true, parameters, conn, br);
        }

        /// <summary>
        /// Método encargado de solicitar las invalidaciones que se requieran en el sistema economico teniendo solo el id de los items de entrada.
        /// </summary>
        /// <param name="ids">Ids de los items.</param>
        /// <param name="conn">conexion.</param>
        /// <param name="br">Resultado del negocio.</param>
        public static void InvalidateEconomic(IEnumerable<System.Guid> ids, ConnectBase conn, BusinessResult br)
        {
            // Unlike the collection overload, this reads farm group and harvest year from stored
            // entry rows and invalidates only that year, not later ones.
            string query = @"
SELECT DISTINCT PV.Farm.FarmGroupId, PV.SupplyEntry.HarvestYearId
FROM PV.SupplyEntry
    INNER JOIN PV.Farm ON PV.SupplyEntry.DomainId = PV.Farm.DomainId AND PV.SupplyEntry.FarmId = PV.Farm.FarmId
WHERE PV.SupplyEntry.DomainId = @DomainId AND PV.SupplyEntry.Id IN (SELECT Id FROM @Ids)
";
            List<SqlParameter> parameters = new();
            // Ids are passed as a guid table parameter, so the rows must still exist when this
            // runs.
            parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));

            EconomicDalService.InvalidateEconomicFarmGroups(query, true, parameters, conn, br);
        }

        #endregion Invalidation economic
    }
}
