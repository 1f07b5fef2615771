/*
 * Loads supply entries into BusinessResult.Value, either as a plain filtered read or as
 * synchronization batches of added/updated or deleted records. Each public method configures a
 * SupplyEntryQueryBuilder from Filter, runs the main query inside a DataAccessSession, and
 * collects the rows in a dictionary keyed by entry Id. Depending on the SupplyEntryInfoLevel
 * flags, LoadAmounts then adds per-entry totals and LoadItems adds item lines; LoadItems first
 * refreshes inventory stock and then attaches batch numbers. Each stage opens its own session on
 * the connection passed down and completes it only while BusinessResult still reports success. The
 * sync paths also record the loaded Ids against a threshold value.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Engine.Economic.Stock;
using Lanlavik.PV.Engine.Economic.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanlavik.PV.Core.List.Unit;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// Callers set BusinessResult and Filter, and Connect is set within the assembly, before any
    /// public method is called; each public method replaces BusinessResult.Value.
    /// </summary>
    public class SupplyEntryDalLoader
    {
        /// <summary>
        /// Passed to every session and helper service here; its IsSuccess decides whether each
        /// session is completed.
        /// </summary>
        public Lanlavik.Data.BusinessResult<Lanlavik.PV.Common.Economic.Supply.SupplyEntryCollection> BusinessResult { get; set; }
        public Lanlavik.PV.Common.Economic.Supply.SupplyEntryFilter Filter { get; set; }
        public Lanlavik.Data.ConnectBase Connect { get; internal set; }

        /// <summary>
        /// Plain, non-sync read: SetFilter and SetFields shape the main query, then amounts and
        /// items are added according to Filter.SupplyEntryInfoLevel.
        /// </summary>
        public void LoadNoSync()
        {

            // Value holds an empty collection while loading and is replaced at the end with the
            // dictionary's contents.
            this.BusinessResult.Value = new Common.Economic.Supply.SupplyEntryCollection();

            var qb = new SupplyEntryQueryBuilder();

            // Filter and fields must both be set before Build, which turns them into qb.Query.
            SetFilter(qb);
            SetFields(qb);

            qb.Build();

            // Keyed by entry Id so LoadAmounts and ReadItemSupplyEntry can attach their rows
            // through SupplyEntryId.
            Dictionary<Guid, SupplyEntry> supplyEntries = new Dictionary<Guid, SupplyEntry>();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerSupplyEntry>(this.Connect, this.BusinessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(qb.Query))
                {
                    // Parameters produced by Build are copied onto the command before it runs.
                    qb.CopyParams(command.Parameters);

                    //on execute la commande
                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        // The reader is disposed before the follow-up loaders run their own
                        // commands on the same connection.
                        ReadSupplyEntry(dataReader, Filter.SupplyEntryInfoLevel, supplyEntries);
                    }

                    // LoadAmounts writes into SupplyEntryDescription, which ReadSupplyEntry
                    // creates only under InfoLevelDescription; LoadAmounts checks that same flag,
                    // so it never meets a missing description.
                    LoadAmounts(supplyEntries, this.Filter.SupplyEntryInfoLevel, session.Connection);
                    LoadItems(supplyEntries, this.Filter.SupplyEntryInfoLevel, session.Connection);
                }

                if (this.BusinessResult.IsSuccess)
                {
                    session.Complete();
                }

            }

            // Wraps the dictionary's values, so entries filled in by LoadAmounts and LoadItems are
            // the ones returned.
            this.BusinessResult.Value = new SupplyEntryCollection(supplyEntries.Values);
        }

        /// <summary>
        /// Same pipeline as LoadNoSync, but it uses the sync filter and fields, lets
        /// SqlQueryService.CompleteQuery extend the command with the threshold and Filter, and
        /// saves the last loaded Ids afterwards.
        /// </summary>
        public void GetAddedUpdatedSync()
        {
            this.BusinessResult.Value = new Common.Economic.Supply.SupplyEntryCollection();
            var qb = new SupplyEntryQueryBuilder();
            // Set before SetFilterSync and Build so the builder uses the prefix when it produces
            // the query.
            qb.KeywordsPrefix = "@";
            SetFilterSync(qb);
            SetFieldsSync(qb);

            qb.Build();

            Dictionary<Guid, SupplyEntry> supplyEntries = new Dictionary<Guid, SupplyEntry>();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerSupplyEntry>(this.Connect, this.BusinessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(qb.Query))
                {
                    // The same threshold value is used by CompleteQuery and by SaveLastEntityId
                    // below, so the saved Ids match the batch the query returned.
                    int thresholdValue = ThresholdService.GetThresholdValue(Lanlavik.PV.Common.Threshold.ThresholdConcept.AddedUpdatedSyncRecordSimple, session.Connection as Lanlavik.Progiciel.Data.Connect, this.BusinessResult);
                    qb.CopyParams(command.Parameters);

                    // Runs after CopyParams, on the command that already holds the builder's
                    // parameters, naming PV.SupplyEntry and its Id column.
                    SqlQueryService.CompleteQuery(command, "PV.SupplyEntry", "Id", thresholdValue, this.Filter);

                    //on execute la commande
                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        ReadSupplyEntry(dataReader, Filter.SupplyEntryInfoLevel, supplyEntries);
                    }


                    LoadAmounts(supplyEntries, this.Filter.SupplyEntryInfoLevel, session.Connection);
                    LoadItems(supplyEntries, this.Filter.SupplyEntryInfoLevel, session.Connection);


                    // Receives every entry loaded in this batch with the Id selector, after
                    // amounts and items are filled in.
                    SyncSqlQueryService.SaveLastEntityId<SupplyEntry, Guid>(supplyEntries.Values.ToList(), item => item.Id, thresholdValue);
                }


                if (this.BusinessResult.IsSuccess)
                {
                    session.Complete();
                }

            }

            this.BusinessResult.Value = new SupplyEntryCollection(supplyEntries.Values);

        }

        /// <summary>
        /// Returns only Ids: each row becomes a SupplyEntry with nothing but Id, added straight
        /// into BusinessResult.Value, and no amounts or items are loaded. SetFieldsSync selects
        /// only the Id column when the sync action is DeletedRecordSimple.
        /// </summary>
        public void GetDeletedSync()
        {
            this.BusinessResult.Value = new Lanlavik.PV.Common.Economic.Supply.SupplyEntryCollection();
            var qb = new SupplyEntryQueryBuilder();
            qb.KeywordsPrefix = "@";
            SetFilterSync(qb);
            SetFieldsSync(qb);

            qb.Build();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerSupplyEntry>(this.Connect, this.BusinessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(qb.Query))
                {
                    int thresholdValue = ThresholdService.GetThresholdValue(Lanlavik.PV.Common.Threshold.ThresholdConcept.AddedUpdatedSyncRecordSimple, session.Connection as Lanlavik.Progiciel.Data.Connect, this.BusinessResult);
                    qb.CopyParams(command.Parameters);

                    // Unlike the added/updated path, no filter is passed here, so only the table,
                    // key column and threshold shape the completed query.
                    SqlQueryService.CompleteQuery(command, "PV.SupplyEntry", "Id", thresholdValue, null);

                    //on execute la commande
                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            this.BusinessResult.Value.Add(new SupplyEntry
                            {
                                Id = dataReader.GetValue<Guid>("Id")
                            });
                        }

                    }

                    // Takes the Ids from BusinessResult.Value itself, since this method fills no
                    // dictionary.
                    SyncSqlQueryService.SaveLastEntityId<SupplyEntry, Guid>(this.BusinessResult.Value, item => item.Id, thresholdValue);

                    if (this.BusinessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Runs only under InfoLevelItem. It first refreshes stock for entries of kind Inventory,
        /// then reads every item line of the loaded entries, converts quantities and prices with
        /// the unit conversions, and finally attaches batch numbers. The inventory list is empty
        /// unless descriptions were loaded, because the kind is read from SupplyEntryDescription.
        /// </summary>
        private void LoadItems(Dictionary<Guid, SupplyEntry> supplyEntries, SupplyEntryInfoLevel infoLevel, ConnectBase connect)
        {
            // Without the flag, ItemSupplyEntries is left as ReadSupplyEntry created it.
            if ((infoLevel & SupplyEntryInfoLevel.InfoLevelItem) != SupplyEntryInfoLevel.InfoLevelItem)
            {
                return;
            }

            //Mise à jour du stock avant l'entrée
            UpdateStockBeforeEntry(connect, supplyEntries.Values.Where(item => item.SupplyEntryDescription != null && item.SupplyEntryDescription.SupplyEntryKind == (int)SupplyEntryKind.Inventory).ToList());

            // The join to PV.SupplyEntry supplies the entry kind: for kind 3 the unit comes from
            // the supply's UnitId, otherwise from the item's DisplayUnitId. Ordering by entry and
            // SupplyOrder makes each entry's items arrive in supply order, and ReadItemSupplyEntry
            // appends them in that order.
            string query = @"SELECT   ISE.SupplyEntryId as SupplyEntryId,
        ISE.Id as Id,
        ISE.SupplyId as SupplyId,
        ISE.DomainId as DomainId,
        ISE.SupplyOrder as SupplyOrder,
        ISE.Quantity as Quantity,
        ISE.PurchaseUnit as PurchaseUnit,
        ISE.StockBeforeEntry as StockBeforeEntry,
        ISE.IsUpdatedStock as IsUpdatedStock, 
        ISE.DiscountAmount as DiscountAmount,
        CASE WHEN (SE.SupplyEntryKindId = 3)
			THEN  (SELECT UnitId 
                    FROM PV.Supply 
                    WHERE PV.Supply.Id  = ISE.SupplyId)
			ELSE
			    (ISE.DisplayUnitId)
            END as UnitId
        ,ISE.Price as Price    
FROM    PV.ItemSupplyEntry ISE
INNER JOIN PV.SupplyEntry SE ON (ISE.SupplyEntryId = SE.Id AND ISE.DomainId = SE.DomainId)
WHERE   ISE.SupplyEntryId IN (SELECT Id FROM @SupplyEntryIds)
AND     ISE.DomainId = @DomainId
ORDER BY    ISE.SupplyEntryId, 
            ISE.SupplyOrder;";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerSupplyEntry>(connect, this.BusinessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    // Fetched once for the whole read and handed to ReadItemSupplyEntry for every
                    // row.
                    var unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Denominator, session.Connection as Lanlavik.Progiciel.Data.Connect, this.BusinessResult);

                    // Every entry gets an empty collection first, so entries without item rows end
                    // with an empty list and ReadItemSupplyEntry can Add without a null check.
                    foreach (var supplyEntry in supplyEntries)
                    {
                        supplyEntry.Value.ItemSupplyEntries = new ItemSupplyEntryCollection();
                    }

                    // Cleared so only the two parameters below reach this query.
                    command.Parameters.Clear();
                    // All loaded entry Ids go in one table-valued parameter, so a single query
                    // covers every entry.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyEntryIds", supplyEntries.Keys));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    //on execute la commande
                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        ReadItemSupplyEntry(dataReader, supplyEntries, unitConversions);
                    }

                    // Items from all entries are flattened into one list so batch numbers come
                    // from a single query; this runs after the reader is disposed.
                    LoadBatchNumbers(supplyEntries.Values.SelectMany(i => i.ItemSupplyEntries).ToList(), session.Connection);
                }

                if (this.BusinessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Fills SupplyBatchNumberIds on each item from the link table, in batch code order.
        /// </summary>
        private void LoadBatchNumbers(List<ItemSupplyEntry> items, ConnectBase connect)
        {
            // With no items, no session is opened and nothing is queried.
            if (!items.Any()) return;

            // Ids are expected to be unique; ToDictionary throws on a duplicate key.
            var itemDict = items.ToDictionary(i => i.Id);

            using (var session = new DataAccessSession<SqlDataExceptionHandlerSupplyEntry>(connect, this.BusinessResult))
            {
                var query = @"SELECT PV.ItemSupplyEntry_SupplyBatchNumber.SupplyBatchNumberId,
PV.ItemSupplyEntry_SupplyBatchNumber.ItemSupplyEntryId
FROM  PV.ItemSupplyEntry_SupplyBatchNumber
INNER JOIN PV.SupplyBatchNumber ON 
        PV.ItemSupplyEntry_SupplyBatchNumber.SupplyBatchNumberId = SupplyBatchNumber.Id
    AND PV.ItemSupplyEntry_SupplyBatchNumber.DomainId = PV.SupplyBatchNumber.DomainId
WHERE 
    PV.ItemSupplyEntry_SupplyBatchNumber.ItemSupplyEntryId IN (Select Id FROM @ItemSupplyEntryIds)
    AND PV.ItemSupplyEntry_SupplyBatchNumber.DomainId = @DomainId
ORDER BY PV.SupplyBatchNumber.Code;
";

                using (var command = session.CreateSqlCommand(query))
                {
                    // Distinct keeps duplicate Ids out of the table parameter.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ItemSupplyEntryIds", items.Select(item => item.Id).Distinct()));
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    using (var dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            var entryItemId = SqlQueryService.GetGuidFromDataReader(dataReader, "ItemSupplyEntryId");
                            // Rows whose item Id is not among the items passed in are skipped.
                            if(itemDict.ContainsKey(entryItemId))
                            {
                                var item = itemDict[entryItemId];
                                // The list is created on the first batch row, so items without
                                // batch numbers keep a null SupplyBatchNumberIds.
                                if(item.SupplyBatchNumberIds == null) item.SupplyBatchNumberIds = new List<Guid>();
                                item.SupplyBatchNumberIds.Add(SqlQueryService.GetGuidFromDataReader(dataReader, "SupplyBatchNumberId"));
                            }
                        }
                    }
                }

                if (this.BusinessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Runs only under InfoLevelDescription and sets GrossAmount = SUM(Quantity × Price) and
        /// DiscountAmount = SUM(DiscountAmount) per entry, using the stored values without unit
        /// conversion. Example: items 2 × 10 and 3 × 5 with discounts 1 and NULL give gross 35 and
        /// discount 1, since SUM skips NULLs. Entries without item rows get no row, and their
        /// amounts are left untouched.
        /// </summary>
        private void LoadAmounts(Dictionary<Guid, SupplyEntry> supplyEntries, SupplyEntryInfoLevel infoLevel, ConnectBase connect)
        {
            if ((infoLevel & SupplyEntryInfoLevel.InfoLevelDescription) != SupplyEntryInfoLevel.InfoLevelDescription)
            {
                return;
            }

            string query = @" SELECT PV.ItemSupplyEntry.SupplyEntryId, 
                                     SUM(PV.ItemSupplyEntry.Quantity * PV.ItemSupplyEntry.Price) as GrossAmount,
                                     SUM(PV.ItemSupplyEntry.DiscountAmount) as DiscountAmount
                              FROM PV.ItemSupplyEntry
                              WHERE PV.ItemSupplyEntry.SupplyEntryId IN ( Select Id FROM @SupplyEntryIds )
                                    AND PV.ItemSupplyEntry.DomainId = @DomainId
                              GROUP BY PV.ItemSupplyEntry.SupplyEntryId; ";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerSupplyEntry>(connect, this.BusinessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyEntryIds", supplyEntries.Keys));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());


                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {

                            var supplyEntryId = dataReader.GetValue<Guid>("SupplyEntryId");
                            // The indexer finds every returned Id, since the query was limited to
                            // the dictionary's own keys.
                            supplyEntries[supplyEntryId].SupplyEntryDescription.DiscountAmount = dataReader.GetNullableValue<decimal>("DiscountAmount");
                            supplyEntries[supplyEntryId].SupplyEntryDescription.GrossAmount = dataReader.GetNullableValue<decimal>("GrossAmount");
                        }

                    }

                }

                if (this.BusinessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

        }

        /// <summary>
        /// Turns each item row into an ItemSupplyEntry and appends it to its entry, expecting
        /// LoadItems to have created every ItemSupplyEntries collection.
        /// </summary>
        private static void ReadItemSupplyEntry(DataAccessReaderResult dataReader, Dictionary<Guid, SupplyEntry> supplyEntries, Dictionary<Guid, decimal> unitConversions)
        {
            // A null reader leaves the entries unchanged.
            if (dataReader == null)
            {
                return;
            }

            while (dataReader.Read())
            {
                var supplyEntryId = dataReader.GetValue<Guid>("SupplyEntryId");

                var item = new ItemSupplyEntry();

                item.Id = dataReader.GetValue<Guid>("Id");
                item.SupplyId = dataReader.GetValue<Guid>("SupplyId");
                item.SupplyEntryId = dataReader.GetValue<Guid>("SupplyEntryId");
                item.SupplyOrder = dataReader.GetValue<int>("SupplyOrder");
                // Stored as small integers; any nonzero value reads as true.
                item.IsUpdatedStock = dataReader.GetValue<Int16>("IsUpdatedStock") != 0;
                item.PurchaseUnit = dataReader.GetValue<Int16>("PurchaseUnit") != 0;
                item.UnitId = dataReader.GetValue<Guid>("UnitId");
                // Converted from the reference unit for the row's unit; a null stock after
                // conversion becomes zero.
                var stockBeforeEntry = CommonUnitRuleDalService.ConvertFromReferenceUnit(item.UnitId, dataReader.GetNullableValue<decimal>("StockBeforeEntry"), unitConversions);
                item.StockBeforeEntry = stockBeforeEntry == null ? decimal.Zero : stockBeforeEntry.Value;
                item.DiscountAmount = dataReader.GetNullableValue<decimal>("DiscountAmount");

                var readingQuantity = dataReader.GetNullableValue<decimal>("Quantity");
                // Quantity is converted only when a unit and a value are both present; a null
                // quantity is stored as zero.
                if (item.UnitId != Guid.Empty && readingQuantity != null)
                {
                    readingQuantity = CommonUnitRuleDalService.ConvertFromReferenceUnit(item.UnitId, readingQuantity, unitConversions);
                }

                item.Quantity = readingQuantity == null ? decimal.Zero : readingQuantity.Value;

                var price = dataReader.GetNullableValue<decimal>("Price");
                // Price uses the denominator conversion through UnitHelper and stays nullable, so
                // a missing price remains null rather than zero.
                if (item.UnitId != Guid.Empty && price != null)
                {
                    price = UnitHelper.ConvertFromDenominatorReferenceUnit(item.UnitId, price, unitConversions);
                }

                item.Price = price;
                // The entry must already be in the dictionary; the item query is restricted to its
                // keys.
                supplyEntries[supplyEntryId].ItemSupplyEntries.Add(item);


            }
        }

        /// <summary>
        /// Builds one SupplyEntry per row from the aliases chosen in SetFields or SetFieldsSync,
        /// adding description fields only under InfoLevelDescription.
        /// </summary>
        private static void ReadSupplyEntry(DataAccessReaderResult dataReader, SupplyEntryInfoLevel infoLevel, Dictionary<Guid, SupplyEntry> supplyEntries)
        {
            if (dataReader == null)
            {
                return;
            }

            while (dataReader.Read())
            {
                var act = new SupplyEntry();
                act.Id = dataReader.GetValue<Guid>("SupplyEntryId");

                // These column names have to match the fields selected under the same flag;
                // reading a column that was not selected would fail.
                if ((infoLevel & SupplyEntryInfoLevel.InfoLevelDescription) == SupplyEntryInfoLevel.InfoLevelDescription)
                {
                    act.SupplyEntryDescription = new SupplyEntryDescription();
                    act.SupplyEntryDescription.FarmId = dataReader.GetValue<Guid>("FarmId");
                    act.SupplyEntryDescription.HarvestYearId = dataReader.GetValue<Guid>("HarvestYearId");
                    act.SupplyEntryDescription.ThirdId = dataReader.GetNullableValue<Guid>("ThirdId");
                    act.SupplyEntryDescription.EntryDate = dataReader.GetValue<DateTime>("Date");
                    act.SupplyEntryDescription.Comment = dataReader.GetStringValue("Comment");
                    act.SupplyEntryDescription.Description = dataReader.GetStringValue("Description");
                    act.SupplyEntryDescription.SupplyEntryKind = dataReader.GetValue<Int32>("SupplyEntryKindId");
                }

                // Dictionary.Add throws if the main query returns the same Id twice.
                supplyEntries.Add(act.Id, act);

            }
        }

        /// <summary>
        /// Clears the four builder lists first, then narrows by kind group, explicit Ids, farms and
        /// harvest year taken from Filter; with a null Filter every criterion stays null.
        /// </summary>
        private void SetFilter(SupplyEntryQueryBuilder qb)
        {
            qb.FarmIds = null;
            qb.HarvestYearIds = null;
            qb.SupplyEntryIds = null;
            qb.SupplyEntryKinds = null;

            if (this.Filter != null)
            {
                // Third selects PurchaseInvoice and SelfMade, Inventory selects Inventory, and
                // All, DeletedInventoryDelivery and other values add no kind restriction.
                switch (this.Filter.SupplyEntryKindInfoLevel)
                {
                    case SupplyEntryKindInfoLevel.Third:
                        qb.SupplyEntryKinds = new List<SupplyEntryKind>();
                        qb.SupplyEntryKinds.Add(SupplyEntryKind.PurchaseInvoice);
                        qb.SupplyEntryKinds.Add(SupplyEntryKind.SelfMade);
                        break;
                    case SupplyEntryKindInfoLevel.Inventory:
                        qb.SupplyEntryKinds = new List<SupplyEntryKind>();
                        qb.SupplyEntryKinds.Add(SupplyEntryKind.Inventory);
                        break;
                    case SupplyEntryKindInfoLevel.All:
                        // Pas de filtre
                        break;
                    case SupplyEntryKindInfoLevel.DeletedInventoryDelivery:
                        // Pas de filtrage ici mais est utilisé pour la suppression synchrone des BL de mise au conso
                        break;
                    default:
                        break;
                }

                // Explicit Ids narrow the query in addition to the kind restriction, not instead
                // of it.
                if (this.Filter.IdsToLoad != null)
                {
                    qb.SupplyEntryIds = this.Filter.IdsToLoad;
                }
            }

            
            if (this.Filter != null && this.Filter.DefaultFilterSettings != null)
            {
                if (this.Filter.DefaultFilterSettings.FarmIds != null)
                {
                    qb.FarmIds = this.Filter.DefaultFilterSettings.FarmIds;
                }
                // Guid.Empty means no harvest year; otherwise Yield wraps the single Id as a
                // one-element list, e.g. year Y gives [Y].
                if (this.Filter.DefaultFilterSettings.HarvestYearId != Guid.Empty)
                {
                    qb.HarvestYearIds = this.Filter.DefaultFilterSettings.HarvestYearId.Yield().ToList();
                }

            }
        }

        /// <summary>
        /// The order of checks matters: with no SyncFilter only Filter.IdsToLoad applies; explicit
        /// sync Ids win and end the method; a DeletedRecordSimple action stops before harvest years
        /// and farm groups are added; otherwise harvest years apply when present, and farm groups
        /// are set to the filter's list or to an empty list.
        /// </summary>
        private void SetFilterSync(SupplyEntryQueryBuilder qb)
        {
            if (this.Filter!.SyncFilter == null)
            {
                if (Filter.IdsToLoad.Any())
                {
                    qb.SupplyEntryIds = Filter.IdsToLoad;
                }
                return;
            }

            if (this.Filter!.SyncFilter.HaveIdsToLoad)
            {
                qb.SupplyEntryIds = this.Filter.SyncFilter.IdsToLoad;
                return;
            }

            if (SyncSqlQueryService.CurrentSyncContext.SyncAction == SyncAction.DeletedRecordSimple)
            {
                return;
            }

            if (this.Filter!.SyncFilter.HaveHarvestYearIds)
            {
                qb.HarvestYearIds = this.Filter.SyncFilter.HarvestYearIds;
            }

            if (this.Filter!.SyncFilter.HaveFarmGroups)
            {
                qb.FarmGroupIds = this.Filter.SyncFilter.FarmGroupIds;
            }
            else
            {
                qb.FarmGroupIds = new List<Guid>();
            }
        }

        /// <summary>
        /// Aliases SupplyEntryId, Date and FarmId are the names ReadSupplyEntry reads, so the two
        /// methods change together.
        /// </summary>
        private void SetFields(SupplyEntryQueryBuilder qb)
        {
            qb.Fields.Add("PV.SupplyEntry.Id as SupplyEntryId");

            if ((this.Filter.SupplyEntryInfoLevel & SupplyEntryInfoLevel.InfoLevelDescription) == SupplyEntryInfoLevel.InfoLevelDescription)
            {
                qb.Fields.Add("PV.SupplyEntry.SupplyEntryKindId");
                qb.Fields.Add("PV.SupplyEntry.HarvestYearId");
                qb.Fields.Add("PV.SupplyEntry.EntryDate as Date");
                qb.Fields.Add("PV.SupplyEntry.Description");
                qb.Fields.Add("PV.SupplyEntry.ThirdId");
                qb.Fields.Add("PV.SupplyEntry.FarmId as FarmId");
                qb.Fields.Add("PV.SupplyEntry.Comment");
            }
        }

        /// <summary>
        /// Same columns as SetFields plus PV.Farm.FarmGroupId, which relies on the built query
        /// including PV.Farm. When the sync action is DeletedRecordSimple only the Id is selected.
        /// </summary>
        private void SetFieldsSync(SupplyEntryQueryBuilder qb)
        {
            qb.Fields.Add("PV.SupplyEntry.Id as SupplyEntryId");

            if ((this.Filter.SupplyEntryInfoLevel).HasFlag(SupplyEntryInfoLevel.InfoLevelDescription) && SyncSqlQueryService.GetSyncAction() != SyncAction.DeletedRecordSimple)
            {
                qb.Fields.Add("PV.SupplyEntry.SupplyEntryKindId");
                qb.Fields.Add("PV.SupplyEntry.HarvestYearId");
                qb.Fields.Add("PV.SupplyEntry.EntryDate as Date");
                qb.Fields.Add("PV.SupplyEntry.Description");
                qb.Fields.Add("PV.SupplyEntry.ThirdId");
                qb.Fields.Add("PV.SupplyEntry.FarmId as FarmId");
                qb.Fields.Add("PV.Farm.FarmGroupId as FarmGroupId");
                qb.Fields.Add("PV.SupplyEntry.Comment");
            }
        }

        /// <summary>
        /// Groups the inventory entries by farm and, for each farm, reads the distinct supplies
        /// used by that farm's entries and passes them to StockEngine.UpdateInventoryStock.
        /// Example: entries A and B on farm F1 and C on F2 give two calls, one for F1 with the
        /// supplies of A and B and one for F2 with C's.
        /// </summary>
        private void UpdateStockBeforeEntry(ConnectBase connect, List<SupplyEntry> inventories)
        {
            string query = @"SELECT DISTINCT SupplyId FROM PV.ItemSupplyEntry
                                    WHERE PV.ItemSupplyEntry.SupplyEntryId IN (Select Id FROM @SupplyEntryIds)
                                    AND PV.ItemSupplyEntry.DomainId = @DomainId";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerSupplyEntry>(connect, this.BusinessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    // FarmId is read from SupplyEntryDescription, which the caller requires to be
                    // non-null.
                    var supplyEntriesGroupedByFarm = inventories.GroupBy(item => item.SupplyEntryDescription.FarmId);

                    FarmLoader farmLoader = new FarmLoader(this.BusinessResult, session.Connection);
                    // Farms are loaded once for all distinct farm Ids, and each group looks up its
                    // farm with farms.Get.
                    var farms = farmLoader.GetFarms(inventories.Select(item => item.SupplyEntryDescription.FarmId).Distinct().ToList());
                    foreach (var supplyEntryGroup in supplyEntriesGroupedByFarm)
                    {
                        var supplyIds = new List<Guid>();

                        // The same command is reused for every farm, so the previous group's
                        // parameters are cleared first.
                        command.ClearParams();
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyEntryIds", supplyEntryGroup.Select(item => item.Id)));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        //on execute la commande
                        using (DataAccessReaderResult dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                supplyIds.Add(dataReader.GetValue<Guid>("SupplyId"));
                            }
                        }

                        // Called after the reader is disposed, on the same connection the session
                        // uses.
                        StockEngine.UpdateInventoryStock(session.Connection as Lanlavik.Progiciel.Data.Connect, farms.Get(supplyEntryGroup.Key), supplyIds, this.BusinessResult);
                    }
                }

                // As in the other loaders, the session is completed only if no step recorded a
                // failure in BusinessResult.
                if (this.BusinessResult.IsSuccess)
                {
                    session.Complete();
                }

            }
        }
    }
}
