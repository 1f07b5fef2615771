/*
 * Plugs the PV.SpreadingAbility_Aspect table into SyncPCServiceBase by giving it the table name,
 * key column and entity id, plus hooks to load, add, update and delete. LoadEntities picks what to
 * return from the current sync action: changed rows with their aspects filled in, an empty list
 * used to save the last id, or a full load for the current domain. Adds go through
 * SpreadingAbilityAspectDalService, and updates go through AspectDalService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Sync;
using Lanlavik.Progiciel.Data;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map.Representation
{
    public class SyncSpreadingAbilityAspectService : SyncPCServiceBase<SpreadingAbilityAspect, List<SpreadingAbilityAspect>, int, SyncFilter, FilterBase>, ISyncSpreadingAbilityAspectService
    {
        #region Impelementation of SyncServiceBase

        protected override string TableName => "PV.SpreadingAbility_Aspect";
        protected override string TableKey => "SpreadingAbilityId";
        protected override int GetEntityId(SpreadingAbilityAspect entity) => (int)entity.Id;
        protected override BusinessResult<List<SpreadingAbilityAspect>> LoadEntities(FilterBase filter)
        {
            var br = new BusinessResult<List<SpreadingAbilityAspect>>();
            // The DAL service shares the session's connection and br, so its errors land in the
            // same result. The session is completed only if br is successful.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var dalService = new SpreadingAbilityAspectDalService();
                dalService.Connect = session.Connection as Connect;
                dalService.Br = br;
                var syncAction = SyncSqlQueryService.CurrentSyncContext.SyncAction;
                switch (syncAction)
                {
                    // Both change modes load the added or updated rows and then fill in their
                    // aspects in place.
                    case SyncAction.ChangesOnly:
                    case SyncAction.ChangesWithoutId:
                        br.Value = dalService.GetAddedOrUpdatedSync();
                        dalService.LoadAspects(br.Value);
                        break;
                    case SyncAction.RetreiveNewId:
                        br.Value = new List<SpreadingAbilityAspect>();
                        // The list passed here is always empty.
                        SyncSqlQueryService.SaveLastEntityId(br.Value, item => (int)item.Id, 100);
                        break;
                    case SyncAction.FullLoad:
                        br.Value = dalService.LoadNoSync(SqlQueryService.GetCurrentDomainId());
                        break;
                    default:
                        // An unknown action throws before session.Complete is reached.
                        throw new NotSupportedException();
                }
                if (br.IsSuccess)
                {
                    session.Complete();
                }
                return br;
            }
        }
        protected override BusinessResult AddEntities(List<SpreadingAbilityAspect> addedEntities, FilterBase filter)
        {
            var br = new BusinessResult();
            // No Connect is set here, unlike in LoadEntities; only br is shared with the DAL
            // service.
            var dalService = new SpreadingAbilityAspectDalService() { Br = br };
            dalService.Add(addedEntities);
            return br;
        }
        protected override BusinessResult UpdateEntities(List<SpreadingAbilityAspect> updatedEntities, FilterBase filter)
        {
            BusinessResult br = new BusinessResult();

            var dalService = new AspectDalService(SpreadingAbilityAspectDalService.SyncConcept);
            // Only each entity's Aspect is written, and it is tagged with the DAL service's
            // SyncConcept.
            dalService.UpdateAspects(false, new AspectCollection(updatedEntities.Select(item => item.Aspect)), default(Connect), br);

            return br;
        }

        protected override BusinessResult DeleteEntities(List<int> deletedEntityIds, FilterBase filter)
        {
            var result = new BusinessResult();
            return result;
        }

        #endregion Impelementation of SyncServiceBase
    }
}
