/*
 * Brings stored supply entries in line with a new in-memory list inside one data-access session.
 * Update loads the stored versions of the given ids, with their items, and runs invalidation and
 * economic invalidation on both the old and new versions. For each current entry it then diffs the
 * lines (UpdateItems), rewrites the header row (UpdateEntry), reinitialises price supplies and,
 * when Common is not requested, relocks the record with sync context. Every step reports into the
 * shared BusinessResult, and any failure stops the loop. The session is completed only when the
 * result is still successful at the end.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Economic.Supply.Invalidater;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// Méthodes de DAL utilisées pour la mise à jour des réceptions/livraisons
    /// </summary>
    public static class SupplyEntryDalUpdater
    {
        /// <summary>
        /// Combines the ids with the requested info and loading levels into one load filter.
        /// </summary>
        private static SupplyEntryFilter CreateFilter(List<Guid> ids,SupplyEntryInfoLevel infoLevel,LoadingLevel loadingLevel)
        {
            return new SupplyEntryFilter()
            {
                IdsToLoad = ids,
                SupplyEntryInfoLevel = infoLevel,
                LoadingLevel = loadingLevel
            };
        }

        /// <summary>
        /// Met à jour les réceptions/livraisons par rapport à une nouvelle liste
        /// </summary>
        /// <param name="currentSupplyEntries"></param>
        /// <param name="supplyEntryInfoLevel"></param>
        /// <param name="businessResult"></param>
        /// <param name="connect"></param>
        public static void Update(SupplyEntryCollection currentSupplyEntries, SupplyEntryInfoLevel supplyEntryInfoLevel, BusinessResult businessResult, ConnectBase connect = null)
        {
            // Null or empty input returns before any session is opened, so nothing is loaded or
            // written.
            if (currentSupplyEntries.IsNullOrEmpty())
            {
                return;
            }
            // Complete is reached only at the very end on success, so every early return below
            // leaves this session uncompleted.
            using (var dal = new DataAccessSession<SqlDataExceptionHandlerSupplyEntry>(connect, businessResult))
            {
                // Stored entries are always loaded with Common and Items at Detailed level,
                // whatever level the caller passed, because UpdateItems diffs against the stored
                // item lines.
                var filter = CreateFilter(currentSupplyEntries.Select(item=>item.Id).ToList(), SupplyEntryInfoLevel.Common | SupplyEntryInfoLevel.Items, LoadingLevel.Detailed);
                var oldEntriesResult = new BusinessResult<SupplyEntryCollection>();
                SupplyEntryDalService.Load(filter, dal.Connection, oldEntriesResult);
                businessResult.Merge(oldEntriesResult);
                // A failed load, or a load that returns no collection, stops before invalidation
                // or any write.
                if (!businessResult.IsSuccess || oldEntriesResult.Value == null)
                {
                    return;
                }

                // Indexed by Id so each current entry can find its stored version; duplicate ids
                // in the loaded collection would make ToDictionary throw.
                var oldEntries = oldEntriesResult.Value.ToDictionary(item => item.Id);

                //Invalidation
                var invalidater = new SupplyEntryInvalidater(businessResult, (Progiciel.Data.Connect)dal.Connection);
                // Invalidation sees both the current and the stored collections before any row is
                // modified.
                invalidater.UpdateExecute(currentSupplyEntries, oldEntriesResult.Value);

                //Initialisation données économiques : on lit toujours les données avant de les écraser donc
                //sous la forme delta si elle existe

                // old + current extracted from economic info
                SupplyEntryDalService.InvalidateEconomic(currentSupplyEntries.Concat(oldEntriesResult.Value), dal.Connection, businessResult);

                // Supply unit conversions are read once and shared by item writes and price
                // initialisation for every entry.
                var unitConversions = CommonUnitRuleDalService.GetUnitConversions(
                    UnitUsageKinds.Supply, (Progiciel.Data.Connect)dal.Connection, businessResult);

                foreach (var item in currentSupplyEntries)
                {
                    // This copy of the level is never changed in the loop, so it always equals the
                    // caller's level.
                    var supplyEntryInfoLevel2 = supplyEntryInfoLevel;
                    if ((supplyEntryInfoLevel & SupplyEntryInfoLevel.Items) == SupplyEntryInfoLevel.Items)
                    {
                        SupplyEntry oldItem;
                        // TryGetValue leaves oldItem null for an entry whose id is absent from the
                        // loaded set.
                        oldEntries.TryGetValue(item.Id, out oldItem);

                        if (oldItem != null)
                        {
                            //mise à jour des lignes
                            UpdateItems(item, oldItem, unitConversions, businessResult, dal.Connection);
                        }
                        else
                        {
                            // Such an entry gets no line update; the whole current list and loaded
                            // dictionary are traced, and processing goes on to the header update.
                            TraceNullOldSupplyEntry(currentSupplyEntries, oldEntries);
                        }

                        // The first failing entry ends the loop, and entries after it are not
                        // processed.
                        if (!businessResult.IsSuccess)
                        {
                            return;
                        }
                    }

                    //mise à jour du supplyentry
                    UpdateEntry(item, supplyEntryInfoLevel2, businessResult, dal.Connection);

                    if (!businessResult.IsSuccess)
                    {
                        return;
                    }

                    // Runs after the header and lines are written, using the same conversions.
                    SupplyEntryDalService.InitializePriceSupplies(item, businessResult, dal.Connection, unitConversions);
                    // Without Common, UpdateEntry writes nothing, so no sync context reaches the
                    // PV.SupplyEntry row; it is locked here explicitly by its Id.
                    if ((supplyEntryInfoLevel2 & SupplyEntryInfoLevel.Common) != SupplyEntryInfoLevel.Common)
                    {
                        //Someone has removed heurep context : we need to put it again
                        //Within ItemSupplyEntryDalService, I write "If it already exist, do not update the syncupdatedtable again"
                        businessResult.Merge(SyncSqlQueryService.LockRecordWithSyncContext((SyncConcept)(int)LibrarySyncConcept.SupplyEntry, "PV.SupplyEntry", new List<TableKeyColumn>() { new TableKeyColumn() { Name = "Id", Value = item.Id.ToString() } }, dal.Connection));
                    }
                }

                if (businessResult.IsSuccess)
                {
                    // Reached only if every entry succeeded.
                    dal.Complete();
                }
            }
        }

        /// <summary>
        /// Trace de la liste de supply entries passée en paramètre et des anciennes supplyEntries qui en découlent.
        /// </summary>
        /// <param name="currentSupplyEntries"></param>
        /// <param name="oldEntries"></param>
        private static void TraceNullOldSupplyEntry(SupplyEntryCollection currentSupplyEntries, Dictionary<Guid, SupplyEntry> oldEntries)
        {
            var parameters = new TraceEventParameters();
            parameters.SetProperty("currentSupplyEntries", JSONHelper.SerializeToString(currentSupplyEntries));
            parameters.SetProperty("oldEntries", JSONHelper.SerializeToString(oldEntries));
            // Both collections are serialised to JSON as event properties, so the trace carries
            // the full data involved.
            Trace.TrackEvent("TraceNullOldSupplyEntry", parameters);

        }

        private static void UpdateItems(SupplyEntry currentEntry, SupplyEntry oldEntry, Dictionary<Guid, decimal> unitConversions, BusinessResult businessResult,ConnectBase connect)
        {
            // Lines are keyed by Id on both sides; duplicate line ids would make ToDictionary
            // throw.
            var currentItems = currentEntry.ItemSupplyEntries.ToDictionary(item=>item.Id);
            var oldItems = oldEntry.ItemSupplyEntries.ToDictionary(item=>item.Id);

            // For example, with old lines {A, B} and current lines {B', C}, where B' differs from
            // B at Common level, C is added, A is deleted and B' is updated.
            var addedItems = currentItems.Where(item=>!oldItems.ContainsKey(item.Key)).Select(dic=>dic.Value);
            var deletedItems = oldItems.Where(item=>!currentItems.ContainsKey(item.Key)).Select(dic=>dic.Value);
            // These sets are lazy LINQ queries, evaluated only when each service call enumerates
            // them.
            var updatedItems = currentItems.Where(item=>oldItems.ContainsKey(item.Key) && !item.Value.IsEqual(oldItems[item.Key],ItemSupplyEntryInfoLevel.Common)).Select(dic=>dic.Value);

            // Receives the existing lines and the new ones before the new ones are inserted.
            SupplyEntryDalService.InitializeSuppliesOrder(oldItems.Values, addedItems);

            // Adds run first, then updates, then deletes; each later step is skipped once the
            // result has failed.
            ItemSupplyEntryDalService.Add(new ItemSupplyEntryCollection(addedItems), currentEntry.SupplyEntryDescription.SupplyEntryKind ,
                                          currentEntry.Id, unitConversions, connect, businessResult);

            if (businessResult.IsSuccess)
            {
                ItemSupplyEntryDalService.Update(currentEntry.SupplyEntryDescription.SupplyEntryKind,
                                                 new ItemSupplyEntryCollection(updatedItems), unitConversions, connect, businessResult);
            }

            if (businessResult.IsSuccess)
            {
                ItemSupplyEntryDalService.Delete(deletedItems.Select(item => item.Id), connect, businessResult);
            }
        }

        /// <summary>
        /// Mise à jour du supplyentry en base
        /// </summary>
        /// <param name="currentSupplyEntry"></param>
        /// <param name="supplyEntryInfolevel"></param>
        /// <param name="businessResult"></param>
        /// <param name="connect"></param>
        private static void UpdateEntry(SupplyEntry currentSupplyEntry, SupplyEntryInfoLevel supplyEntryInfolevel,
                                       BusinessResult businessResult, ConnectBase connect)
        {
            // A null entry, or a level without Common, leaves the row untouched.
            if (currentSupplyEntry == null || (supplyEntryInfolevel & SupplyEntryInfoLevel.Common) != SupplyEntryInfoLevel.Common)
            {
                return;
            }

            // Matching on both Id and DomainId limits the update to the entry's row in the current
            // domain.
            const string sqlQueryFormat = @"UPDATE PV.SupplyEntry
    SET
        PV.SupplyEntry.SupplyEntryKindId = @SupplyEntryKindId,
        PV.SupplyEntry.HarvestYearId = @HarvestYearId,
        PV.SupplyEntry.ThirdId = @ThirdId,
        PV.SupplyEntry.FarmId = @FarmId,
        PV.SupplyEntry.EntryDate = @EntryDate,
        PV.SupplyEntry.Description = @Description,
        PV.SupplyEntry.Comment = @Comment
    WHERE PV.SupplyEntry.Id = @Id
    AND PV.SupplyEntry.DomainId = @DomainId;";

                var concatQuery = sqlQueryFormat;
                // For deliveries, a second statement in the same command resets IsUpdatedStock on
                // all of the entry's lines.
                if (currentSupplyEntry.SupplyEntryDescription.SupplyEntryKind == (int)PV.Common.Economic.Supply.SupplyEntryKind.Delivery)
                {

                    concatQuery += @" UPDATE PV.ItemSupplyEntry
    SET PV.ItemSupplyEntry.IsUpdatedStock = 0
    WHERE PV.ItemSupplyEntry.SupplyEntryId = @Id
    AND PV.ItemSupplyEntry.DomainId = @DomainId;";
                }

                // A nested session over the caller's connection; its Complete is called only if
                // the command left the result successful.
                using (var dal = new DataAccessSession<SqlDataExceptionHandlerItemSupplyEntry>(connect, businessResult))
                {
                    using (var cmd = dal.CreateSqlCommand(concatQuery))
                    {
                        // Clear ensures that only the parameters added below are sent.
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", currentSupplyEntry.Id));
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyEntryKindId",(int)currentSupplyEntry.SupplyEntryDescription.SupplyEntryKind));
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", currentSupplyEntry.SupplyEntryDescription.HarvestYearId));
                        cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", currentSupplyEntry.SupplyEntryDescription.ThirdId));
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", currentSupplyEntry.SupplyEntryDescription.FarmId));
                        cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@EntryDate", currentSupplyEntry.SupplyEntryDescription.EntryDate));
                        cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Description", currentSupplyEntry.SupplyEntryDescription.Description));
                        cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Comment", currentSupplyEntry.SupplyEntryDescription.Comment));

                        // The sync context is attached to the command before it executes, so the
                        // update carries the SupplyEntry sync concept.
                        SyncSqlQueryService.UseContextInQuery((SyncConcept)(int)LibrarySyncConcept.SupplyEntry, cmd);
                        cmd.ExecuteNonQuery();
                    }
                    if (businessResult.IsSuccess)
                    {
                         dal.Complete();
                    }
                }
        }
    }
}
