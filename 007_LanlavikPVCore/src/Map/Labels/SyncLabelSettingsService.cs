/*
 * Synchronisation service that exports added and updated label descriptions for the current third
 * and imports descriptions sent by the other side. Both directions store the given SyncContext in
 * the static SyncSqlQueryService.CurrentSyncContext before any query, and the data service reads
 * it from there. Loading sets SyncAction on that shared context before each query, so the same
 * query returns added rows once and updated rows once. Importing resolves each description's map
 * sheet settings from its sheet, map kind and third and saves it; no deletions are sent or
 * applied.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Lanlavik.ServiceModel;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Labels;


namespace Lanlavik.PV.Core.Map.Labels
{
  /// <summary>
  /// Services de synchronisation pour les LabelSettings
  /// </summary>
    public class SyncLabelSettingsService : SyncServiceBase, ISyncLabelSettingsService
    {
        #region Services

        /// <summary>
        /// Fills the added and updated lists for the current third; deletedEntityIds is always
        /// returned as an empty list.
        /// </summary>
        public override SyncContext LoadData(SyncContext syncContext, out System.Collections.IEnumerable addedEntities, out System.Collections.IEnumerable updatedEntities, out System.Collections.IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            addedEntities = new List<LabelDescriptionSync>();
            updatedEntities = new List<LabelDescriptionSync>();
            deletedEntityIds = new List<Guid>();                    

            // Must be set before the session opens, since the data service queries rely on the
            // current sync context.
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, businessResult))
            {
                var svc = new LabelSettingsDalService
                {
                    Br = businessResult,
                    Connect = session.Connection as Connect
                };
                // The third is resolved on the same connection and errors go into businessResult.
                Guid thirdId = PVContextService.GetCurrentThird(svc.Connect, businessResult);

                // SyncAction is switched on the shared context between the two calls; swapping
                // these lines would swap the added and updated lists.
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Added;
                addedEntities = svc.GetAddedOrUpdatedSync(thirdId);

                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Updated;
                updatedEntities = svc.GetAddedOrUpdatedSync(thirdId);

                if (svc.Br.IsSuccess)
                    session.Complete();
            }

            // The Last*EntityId markers are cleared after loading; the returned object is the
            // context that was passed in.
            SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = null;
            SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = null;
            SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId = null;
            return syncContext;            
        }

        /// <summary>
        /// Treats added and updated entities the same way, saving each description;
        /// deletedEntityIds and switchedEntityIds are not read.
        /// </summary>
        public override UpdateDataResult UpdateData(SyncContext syncContext, System.Collections.IEnumerable addedEntities, System.Collections.IEnumerable updatedEntities, System.Collections.IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            // Marks the caller for the rest of the service context before any save runs.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Siv;

            businessResult = new BusinessResult();

            // Concat and Cast are lazy, so this sequence is enumerated once in the loop and again
            // by Count below.
            var entities = addedEntities.Cast<LabelDescriptionSync>().Concat(updatedEntities.Cast<LabelDescriptionSync>());
            
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, businessResult))
            {
                var svc = new LabelSettingsDalService
                {
                    Br = businessResult,
                    Connect = session.Connection as Connect
                };
                int currentDomainId = SqlQueryService.GetCurrentDomainId();

                foreach (var entity in entities)
                {
                    var labelDescription = new LabelDescription {
                        ConcatMode = entity.ConcatMode,
                        Variables = entity.Variables
                    };

                    // Finds the settings row for the entity's sheet, map kind and third in the
                    // current domain; its Value is the settings id the description is saved under.
                    var mapSheetSettings = MapDalService.GetMapSheetSettings(svc.Connect, svc.Br, new SheetIdMapId(entity.SheetId, entity.MapId), currentDomainId, entity.ThirdId);

                    // All saves share one session and businessResult, so one failed save keeps the
                    // session from being completed.
                    svc.SaveDescription(mapSheetSettings.Value, entity.LegendVariableId, labelDescription);
                }

                if (svc.Br.IsSuccess)
                    session.Complete();
            }

            // Every synchronised entity is counted as updated and none as added or deleted; for 3
            // added and 2 updated entities UpdatedEntitiesCount is 5, whether or not the saves
            // succeeded.
            var updateDataResult = new UpdateDataResult();
            updateDataResult.EntityIdsToDelete = null;
            updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = 0;
            updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = 0;            
            updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = entities.Count();
            return updateDataResult;
        }
        #endregion         
    }
}
