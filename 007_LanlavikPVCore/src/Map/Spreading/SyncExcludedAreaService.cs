using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Sync service for ExcludedArea.
    /// </summary>
    public class SyncExcludedAreaService : SyncServiceBase, ISyncExcludedAreaService
    {
        /// <summary>
        /// Load entities to be synchronized from the local site.
        /// </summary>
        /// <param name="syncContext">The current state of the synchronization</param>
        /// <param name="addedEntities">The entities to create on the remote site</param>
        /// <param name="updatedEntities">The entities to update on the remote site</param>
        /// <param name="deletedEntityIds">The entity keys to delete on the remote site</param>
        /// <param name="businessResult">The business result</param>
        /// <returns>The current state of the synchronization</returns>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            // Rejects a null context before any out parameter is assigned.
            ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));
            businessResult = new BusinessResult();
            // Empty lists by default, so a step that is skipped still hands back empty collections
            // rather than null.
            addedEntities = new List<PlotExcludedAreasSync>();
            updatedEntities = new List<PlotExcludedAreasSync>();
            deletedEntityIds = new List<Guid>();
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(null, businessResult))
            {
                var rule = new ExcludedAreaDalService();
                rule.Br = businessResult;
                rule.Connect = dataAccessSession.Connection;

                // A null LastAddedEntityId means the added side needs no loading, so addedEntities
                // stays the empty list.
                if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
                {
                    // SyncAction is set on the shared context before each query, because
                    // SyncSqlQueryService reads CurrentSyncContext when it builds the SQL.
                    SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Create;
                    addedEntities = rule.GetAddedOrUpdatedSync(syncContext.Parameters);
                }

                // Updates are never loaded separately; GetAddedOrUpdatedSync already returns them,
                // so the update marker is cleared.
                SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = null;

                // Deleted ids are loaded only if the added load did not fail.
                if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId != null)
                {
                    SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Delete;
                    deletedEntityIds = rule.GetDeletedSync(syncContext.Parameters);
                }

                if (businessResult.IsSuccess)
                {
                    // The session commits only on success; otherwise it is disposed without
                    // Complete.
                    dataAccessSession.Complete();
                }
            }

            return syncContext;
        }

        /// <summary>
        /// Updates data to be synchronized on the remote site.
        /// </summary>
        /// <param name="syncContext">The current state of the synchronization</param>
        /// <param name="addedEntities">The entities to create on the local site</param>
        /// <param name="updatedEntities">The entities to update on the local site</param>
        /// <param name="deletedEntityIds">The entity keys to delete on the local site</param>
        /// <param name="switchedEntityIds">The key to switch on the local site</param>
        /// <param name="businessResult">The business result</param>
        /// <returns>The result of data update</returns>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Synchronization;

            var groups = new List<PlotExcludedAreasSync>(addedEntities.Cast<PlotExcludedAreasSync>());
            var groupIdsToDelete = new List<Guid>(deletedEntityIds.Cast<Guid>());

            businessResult = new BusinessResult();

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(null, businessResult))
            {
                var service = new ExcludedAreaDalService();
                service.Br = businessResult;
                service.Connect = dataAccessSession.Connection;

                // Deletes from the remote side run first, before the additions are filtered.
                service.Delete(groupIdsToDelete);

                if (groups.Count > 0)
                {
                    // Avoid Foreign key violation
                    var existingPlotIds = new HashSet<Guid>(new CommonRuleService().GetExistingIds<Guid>(groups.Select(item => item.PlotId).ToList(), "PV.Plot", "Id", dataAccessSession.Connection as Progiciel.Data.Connect, businessResult));
                    groups.RemoveAll(item => !existingPlotIds.Contains(item.PlotId));
                }

                if (groups.Count > 0)
                {
                    // Avoid duplicated entities when going from Global to Specific version
                    var filter = new ExcludedAreaFilter
                    {
                        PlotIds = new HashSet<Guid>(groups.Select(item => item.PlotId)),
                    };

                    service.Delete(filter);

                    // Avoid primary key violation
                    var existingAreaIds = new HashSet<Guid>(new CommonRuleService().GetExistingIds<Guid>(groups.SelectMany(item => item.Areas).Select(item => item.Id).ToList(), "PV.ExcludedArea", "Id", dataAccessSession.Connection as Progiciel.Data.Connect, businessResult));
                    foreach (var item in groups)
                    {
                        item.Areas.RemoveAll(item => existingAreaIds.Contains(item.Id));
                    }
                    groups.RemoveAll(item => item.Areas.Count == 0);

                    if (groups.Count > 0)
                        service.Add(GetExcludedAreas(groups));
                }

                if (businessResult.IsSuccess)
                    dataAccessSession.Complete();
            }

            var updateResult = new UpdateDataResult { EntityIdsToDelete = null };
            // The added count is the number of areas, not groups, taken after filtering. Example:
            // 2 groups with 1 and 4 remaining areas gives 5. The deleted count is the number of
            // ids received, not the rows actually removed.
            updateResult.SynchronizedElementsInfos = new SynchronizedElementsInfos
            {
                AddedEntitiesCount = groups.Sum(item => item.Areas.Count),
                DeletedEntitiesCount = groupIdsToDelete.Count,
                UpdatedEntitiesCount = 0
            };

            return updateResult;
        }

        /// <summary>
        /// Get all Values.
        /// </summary>
        private static IEnumerable<ExcludedArea> GetExcludedAreas(IEnumerable<PlotExcludedAreasSync> plotAreas)
        {
            foreach (var plotArea in plotAreas)
            {
                foreach (var area in plotArea.Areas)
                {
                    // Each area takes its PlotId from the enclosing group.
                    yield return new ExcludedArea
                    {
                        Id = area.Id,
                        Causes = area.Causes,
                        BadAbilities = area.BadAbilities,
                        MapObjectId = area.MapObjectId,
                        PlotId = plotArea.PlotId,
                        SPEKindId = area.SPEKindId
                    };
                }
            }
        }

        /// <summary>[INTERNAL USE] Add <c>LEFT JOIN</c> statements for sync peer tables to the main <c>FROM</c> statement of requests that fetches entities to synchronize.</summary>
        /// <param name="syncContext">The current synchronization state</param>
        /// <returns>The <c>LEFT JOIN</c> statements for sync peer tables</returns>
        public static string AddJoinCTTable(SyncContext syncContext)
        {
            // Inner joins limit the loaded areas to those whose plot and farm exist in the same
            // DomainId, so the farm group filter can apply to PV.Farm.
            return
                @"   INNER JOIN PV.Plot ON (PV.Plot.Id = PV.ExcludedArea.PlotId AND PV.Plot.DomainId = PV.ExcludedArea.DomainId)
                        INNER JOIN PV.Farm ON (PV.Plot.FarmId = PV.Farm.FarmId AND PV.Farm.DomainId = PV.Plot.DomainId)";
        }

        /// <summary>[INTERNAL USE] Add <c>WHERE</c> filter clause statements for sync peer tables to the main <c>WHERE</c> clause of requests that fetches entities to synchronize.</summary>
        /// <param name="syncContext">The current synchronization state</param>
        /// <returns>The dict version and <c>WHERE</c> filter clause statements for sync peer tables</returns>
        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            // Filters on PV.Farm, which the join from AddJoinCTTable supplies.
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", false);
        }
        /*Protected region SyncExcludedAreaService custom code begin*/
        /*Protected region SyncExcludedAreaService custom code, SyncExcludedAreaService custom code end*/
    }
}
