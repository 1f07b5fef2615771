using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.POI;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map.POI;
using Lanlavik.PV.Sync;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using InformationTypeSync = Lanlavik.PV.Common.Map.POI.InformationTypeSync;

namespace Lanlavik.PV.Core.Map.POI
{
    /// <summary>
    /// Sync service for PieceOfInformation.
    /// </summary>
    public partial class SyncPieceOfInformationService : SyncServiceBase, ISyncPieceOfInformationService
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

            addedEntities = new List<InformationTypeSync>();
            updatedEntities = new List<InformationTypeSync>();
            deletedEntityIds = new List<Guid>();
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(null, businessResult))
            {
                var rule = new InformationTypeDalService();
                rule.Br = businessResult;
                rule.Connect = dataAccessSession.Connection;

                // Added and updated types both come from one query; a null LastAddedEntityId skips
                // it.
                if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
                {
                    SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Create;
                    addedEntities = rule.GetAddedOrUpdatedSync(syncContext.Parameters);
                }

                // The update marker is cleared because updates are carried with the added set.
                SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = null;

                // Deleted ids are loaded only if nothing has failed so far.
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

            // The type ids to delete are removed at the end, after their child associations.
            var types = new List<InformationTypeSync>(addedEntities.Cast<InformationTypeSync>());
            var typeIdsToDelete = new List<Guid>(deletedEntityIds.Cast<Guid>());
            var updatedTypeCount = 0;

            businessResult = new BusinessResult();

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(null, businessResult))
            {
                var service = new InformationTypeDalService();
                service.Br = businessResult;
                service.Connect = dataAccessSession.Connection;

                if (types.Count > 0)
                {
                    // Types already present locally are updates: they are updated in place (their pieces of information
                    // keep them) and only the new ones are added below
                    var existingTypeIds = new HashSet<Guid>(new CommonRuleService().GetExistingIds<Guid>(types.Select(item => item.Id).ToList(), InformationType.EntityName, "Id", (Progiciel.Data.Connect)dataAccessSession.Connection, businessResult));
                    service.Update(GetInformationTypes(types.Where(item => existingTypeIds.Contains(item.Id))));
                    updatedTypeCount = types.RemoveAll(item => existingTypeIds.Contains(item.Id));
                }

                if (types.Count > 0)
                {
                    // Avoid duplicated entities when going from Global to Specific version
                    service.Delete(types.Select(item => new InformationTypeFilter
                    {
                        Id = item.Id
                    }));

                    service.Add(GetInformationTypes(types));
                }
                // Cascade deleting children
                DeleteAssociations(null, typeIdsToDelete, service);

                // [PV-3816] Delete parent last, PieceOfInformation has Type Restricted
                service.Delete(typeIdsToDelete);

                if (businessResult.IsSuccess)
                    dataAccessSession.Complete();
            }

            var updateResult = new UpdateDataResult { EntityIdsToDelete = null };
            // Counts the added and the updated types, and every id that was received for deletion.
            updateResult.SynchronizedElementsInfos = new SynchronizedElementsInfos
            {
                AddedEntitiesCount = types.Count,
                DeletedEntitiesCount = typeIdsToDelete.Count,
                UpdatedEntitiesCount = updatedTypeCount
            };

            return updateResult;
        }

        /// <summary>
        /// Get all Values.
        /// </summary>
        private static IEnumerable<InformationType> GetInformationTypes(IEnumerable<InformationTypeSync> typeSyncs)
        {
            foreach (var typeSync in typeSyncs)
            {
                yield return typeSync.ToDALEntityForAdd();
            }
        }

        /// <summary>[INTERNAL USE] Add <c>LEFT JOIN</c> statements for sync peer tables to the main <c>FROM</c> statement of requests that fetches entities to synchronize.</summary>
        /// <param name="syncContext">The current synchronization state</param>
        /// <returns>The <c>LEFT JOIN</c> statements for sync peer tables</returns>
        public static string AddJoinCTTable(SyncContext syncContext)
        {
            // No join is needed; the filter on PV.Farm is assumed to resolve within the base
            // query.
            return @"";
        }

        /// <summary>[INTERNAL USE] Add <c>WHERE</c> filter clause statements for sync peer tables to the main <c>WHERE</c> clause of requests that fetches entities to synchronize.</summary>
        /// <param name="syncContext">The current synchronization state</param>
        /// <returns>The dict version and <c>WHERE</c> filter clause statements for sync peer tables</returns>
        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", false);
        }
        /*Protected region SyncPieceOfInformationService custom code begin*/
        /*Protected region SyncPieceOfInformationService custom code, SyncPieceOfInformationService custom code end*/
    }
}
