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
    /// Sync service for Trafficability.
    /// </summary>
    public class SyncTrafficabilityService : SyncServiceBase, ISyncTrafficabilityService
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
            addedEntities = new List<PlotTrafficabilitiesSync>();
            updatedEntities = new List<PlotTrafficabilitiesSync>();
            deletedEntityIds = new List<Guid>();
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(null, businessResult))
            {
                var rule = new TrafficabilityDalService();
                rule.Br = businessResult;
                rule.Connect = dataAccessSession.Connection;
                // Added and updated zones both come from one query, skipped when LastAddedEntityId
                // is null.
                if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
                {
                    SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Create;
                    addedEntities = rule.GetAddedOrUpdatedSync(syncContext.Parameters);
                }

                // The update marker is cleared because updates travel with the added set.
                SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = null;

                // Deleted ids are loaded only if the added load did not fail.
                if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId != null)
                {
                    SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Delete;
                    deletedEntityIds = rule.GetDeletedSync(syncContext.Parameters);
                }

                if (businessResult.IsSuccess)
                {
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

            var groups = new List<PlotTrafficabilitiesSync>(addedEntities.Cast<PlotTrafficabilitiesSync>());
            var groupIdsToDelete = new List<Guid>(deletedEntityIds.Cast<Guid>());
            businessResult = new BusinessResult();

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(null, businessResult))
            {
                var service = new TrafficabilityDalService();
                service.Br = businessResult;
                service.Connect = dataAccessSession.Connection;

                // Remote deletions are applied before the incoming groups are filtered.
                service.Delete(groupIdsToDelete);

                if (groups.Count > 0)
                {
                    // Avoid primary key violation
                    // MDEVPV-4906 : gestion des relations de 1 plot à n TafficabilityByStatus sur les scans
                    var existingTrafficabilityIds = new HashSet<Guid>(new CommonRuleService().GetExistingIds<Guid>(groups.SelectMany(item => item.Areas).Select(item => item.Id).ToList(), Trafficability.EntityName, "Id", (Progiciel.Data.Connect)dataAccessSession.Connection, businessResult));
                    foreach (var item in groups)
                    {
                        item.Areas.RemoveAll(item => existingTrafficabilityIds.Contains(item.Id));
                    }
                    groups.RemoveAll(item => item.Areas.Count == 0);
                }

                if (groups.Count > 0)
                {
                    // Avoid Foreign key violation
                    var existingPlotIds = new HashSet<Guid>(new CommonRuleService().GetExistingIds<Guid>(groups.Select(item => item.PlotId).ToList(), PlotEntity.EntityName, "Id", (Progiciel.Data.Connect)dataAccessSession.Connection, businessResult));
                    // Groups whose plot is missing locally are skipped to avoid a foreign key
                    // failure.
                    groups.RemoveAll(item => !existingPlotIds.Contains(item.PlotId));
                }

                if (groups.Count > 0)
                {
                    // Avoid duplicated entities when going from Global to Specific version
                    var filter = new TrafficabilityFilter
                    {
                        PlotIds = new HashSet<Guid>(groups.Select(item => item.PlotId)),
                    };

                    service.Delete(filter);
                    service.Add(GetTrafficabilities(groups));
                }

                if (businessResult.IsSuccess)
                    dataAccessSession.Complete();
            }

            var updateResult = new UpdateDataResult { EntityIdsToDelete = null };
            // The added count is the sum of the areas left after filtering, not the number of
            // groups.
            updateResult.SynchronizedElementsInfos = new SynchronizedElementsInfos
            {
                AddedEntitiesCount = groups.Sum(item => item.Areas.Count),
                DeletedEntitiesCount = groupIdsToDelete.Count,
                UpdatedEntitiesCount = 0
            }; ;
            return updateResult;
        }

        /// <summary>
        /// Get all Values.
        /// </summary>
        /// <param name="plotAreas">Found Values</param>
        private static IEnumerable<Trafficability> GetTrafficabilities(IEnumerable<PlotTrafficabilitiesSync> plotAreas)
        {
            foreach (PlotTrafficabilitiesSync plotArea in plotAreas)
            {
                foreach (TrafficabilitySync area in plotArea.Areas)
                {
                    // Each area takes its PlotId from the enclosing group.
                    yield return new Trafficability
                    {
                        Id = area.Id,
                        PlotId = plotArea.PlotId,
                        Causes = area.Causes,
                        TrafficabilityByStatus = area.TrafficabilityByStatus,
                        MapObjectId = area.MapObjectId
                    };
                }
            }
        }

        /// <summary>[INTERNAL USE] Add <c>LEFT JOIN</c> statements for sync peer tables to the main <c>FROM</c> statement of requests that fetches entities to synchronize.</summary>
        /// <param name="syncContext">The current synchronization state</param>
        /// <returns>The <c>LEFT JOIN</c> statements for sync peer tables</returns>
        public static string AddJoinCTTable(SyncContext syncContext)
        {
            // Inner joins limit the loaded zones to those whose plot and farm share the same
            // DomainId, so PV.Farm is available for the filter.
            return
                @"   INNER JOIN PV.Plot ON (PV.Plot.Id = PV.Trafficability.PlotId AND PV.Plot.DomainId = PV.Trafficability.DomainId)
                        INNER JOIN PV.Farm ON (PV.Plot.FarmId = PV.Farm.FarmId AND PV.Farm.DomainId = PV.Plot.DomainId)";
        }

        /// <summary>[INTERNAL USE] Add <c>WHERE</c> filter clause statements for sync peer tables to the main <c>WHERE</c> clause of requests that fetches entities to synchronize.</summary>
        /// <param name="syncContext">The current synchronization state</param>
        /// <returns>The dict version and <c>WHERE</c> filter clause statements for sync peer tables</returns>
        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", false);
        }
        /*Protected region SyncTrafficabilityService custom code begin*/
        /*Protected region SyncTrafficabilityService custom code, SyncTrafficabilityService custom code end*/
    }
}
