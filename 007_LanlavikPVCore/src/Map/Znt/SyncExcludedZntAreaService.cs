/*
 * Serves the synchronization of excluded ZNT areas, which are grouped by plot. LoadData publishes
 * the context through the static SyncSqlQueryService.CurrentSyncContext. It then reads a batch of
 * added or updated plots with their areas and a batch of deleted area ids, saving the last id
 * reached for each. UpdateData applies such a payload: it deletes the listed areas, keeps only
 * plots known locally, replaces each kept plot's areas, skips area ids already stored, and reports
 * counts. AddJoinCTTable and AddFilterCTTable supply SQL pieces that tie areas to plots and farms
 * and filter them by farm group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Znt;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.PV.Core.Map;

namespace Lanlavik.PV.Core.Map.Znt
{
    public class SyncExcludedZntAreaService : SyncServiceBase, ISyncExcludedZntAreaService
    {
        /// <summary>
        /// Returns the same syncContext it received. updatedEntities is always returned empty,
        /// because changed plots come through GetAddedOrUpdatedSync together with the added batch.
        /// </summary>
        public override SyncContext LoadData(SyncContext syncContext,
                                             out System.Collections.IEnumerable addedEntities,
                                             out System.Collections.IEnumerable updatedEntities, out System.Collections.IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            addedEntities = new List<Common.Map.Znt.PlotExcludedZntAreasSync>();
            updatedEntities = new List<Common.Map.Znt.PlotExcludedZntAreasSync>();
            deletedEntityIds = new List<Guid>();
            // The calls below read and update the context through this static property, which
            // refers to the very object that is returned.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, businessResult))
            {
                ExcludedZntAreaDalService service = new ExcludedZntAreaDalService();
                service.Br = businessResult;
                service.Connect = session.Connection;

                // A null LastAddedEntityId skips the add/update pass, leaving addedEntities empty.
                if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
                {
                    SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.AddOrUpdate;

                    // At most 500 plots are read per call, and the last PlotId is saved using the
                    // same batch size of 500.
                    addedEntities = service.GetAddedOrUpdatedSync(syncContext.Parameters, 500);
                    SyncSqlQueryService.SaveLastEntityId((List<PlotExcludedZntAreasSync>)addedEntities, item => item.PlotId, 500);
                }

                // Change to hard sync of updated entities. 
                SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = null;

                // Deleted ids are read only if nothing has failed so far and a delete position
                // exists. This batch is capped at 10000 ids.
                if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId != null)
                {
                    SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Delete;
                    deletedEntityIds = service.GetDeletedSync(syncContext.Parameters, 10000);
                    SyncSqlQueryService.SaveLastEntityId((List<Guid>)deletedEntityIds, 10000);
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return syncContext;
        }

        /// <summary>
        /// Applies a received payload in one session, running explicit deletions first and then
        /// replacing areas plot by plot. The counts are computed after the session from the
        /// filtered plotAreas. DeletedEntitiesCount is the number of ids received, not the number
        /// of rows found.
        /// </summary>
        public override UpdateDataResult UpdateData(SyncContext syncContext, System.Collections.IEnumerable addedEntities,
                                                    System.Collections.IEnumerable updatedEntities, System.Collections.IEnumerable deletedEntityIds,
                                                    Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Marks calls made in the current service context as synchronization calls.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Synchronization;

            var plotAreas = addedEntities.Cast<Common.Map.Znt.PlotExcludedZntAreasSync>().ToList();
            var areaIdsToDelete = deletedEntityIds.Cast<Guid>().ToList();
            businessResult = new BusinessResult();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, businessResult))
            {
                ExcludedZntAreaDalService service = new ExcludedZntAreaDalService();
                service.Br = businessResult;
                service.Connect = session.Connection;

                // Explicit deletions run before any insert, even when no plots were sent.
                service.Delete(areaIdsToDelete);

                if (plotAreas.Count != 0)
                {
                    // Plots missing locally are dropped. Example: P1 and P2 arrive but only P1 is
                    // in PV.Plot, so P2 and its areas are discarded.
                    var plotIds = plotAreas.Select(item => item.PlotId).ToList();
                    var ids = new CommonRuleService().GetExistingIds<Guid>(plotIds, "PV.Plot", "Id", session.Connection as Progiciel.Data.Connect, businessResult);
                    var existingPlotIds = new HashSet<Guid>(ids);

                    plotAreas.RemoveAll(item => !existingPlotIds.Contains(item.PlotId));
                }

                if (plotAreas.Count != 0)
                {
                    var filter = new ExcludedZntAreaFilter { PlotIds = plotAreas.Select(item => item.PlotId).ToList() };
                    // All stored areas of the remaining plots are deleted, so the received areas
                    // replace them rather than being merged.
                    service.Delete(filter);

                    // Areas whose ids still exist (on other plots) are dropped, and so are plots
                    // left with no areas; already-synced areas are never inserted twice.
                    var allAreaIds = plotAreas.SelectMany(item => item.Areas).Select(item => item.Id).ToList();
                    var existingIds = new CommonRuleService().GetExistingIds<Guid>(allAreaIds, "PV.ExcludedZntArea", "Id", session.Connection as Progiciel.Data.Connect, businessResult);
                    var existingAreaIds = new HashSet<Guid>(existingIds);
                    foreach (var item in plotAreas)
                    {
                        item.Areas.RemoveAll(item => existingAreaIds.Contains(item.Id));
                    }
                    plotAreas.RemoveAll(item => item.Areas.Count == 0);

                    // Example: if P1 carries areas A and B and A still exists on another plot,
                    // only B is inserted and AddedEntitiesCount becomes 1.
                    service.Add(GetExcludedAreas(plotAreas));
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            var result = new UpdateDataResult
            {
                EntityIdsToDelete = null,
                SynchronizedElementsInfos = new SynchronizedElementsInfos()
            };
            result.SynchronizedElementsInfos.AddedEntitiesCount = plotAreas.Sum(item => item.Areas.Count);
            result.SynchronizedElementsInfos.DeletedEntitiesCount = areaIdsToDelete.Count;
            result.SynchronizedElementsInfos.UpdatedEntitiesCount = 0;

            return result;
        }
        
        /// <summary>
        /// Flattens plots into ExcludedZntArea items that carry their plot id. Only Id,
        /// MapObjectId, PlotId and ZntKindId are set.
        /// </summary>
        private static IEnumerable<ExcludedZntArea> GetExcludedAreas(IEnumerable<PlotExcludedZntAreasSync> plotAreas)
        {
            foreach (var plotArea in plotAreas)
            {
                foreach (var item in plotArea.Areas)
                {
                    yield return new ExcludedZntArea
                    {
                        Id = item.Id,
                        MapObjectId = item.MapObjectId,
                        PlotId = plotArea.PlotId,
                        ZntKindId = item.ZntKindId,
                    };
                }
            }
        }

        /// <summary>
        /// Builds a SQL join fragment linking PV.ExcludedZntArea to PV.Plot on domain and plot id,
        /// then PV.Farm on domain and FarmId. The filter from AddFilterCTTable refers to this
        /// PV.Farm table.
        /// </summary>
        public static string AddJoinCTTable(SyncContext syncContext)
        {
            return "\r\nINNER JOIN PV.Plot ON (PV.ExcludedZntArea.DomainId = PV.Plot.DomainId AND PV.ExcludedZntArea.PlotId = PV.Plot.Id)\r\n    INNER JOIN " +
                    "PV.Farm" + " ON (" + "PV.Farm" + "."
                    + "DomainId"
                    + " = PV.Plot.DomainId AND " + "PV.Farm" + "." + "FarmId"
                    + " = PV.Plot.FarmId)";
        }

        /// <summary>
        /// Delegates to SyncHelper with the PV.Farm table name and returns filter queries keyed by
        /// SyncVersion.
        /// </summary>
        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", false);
        }
    }
}
