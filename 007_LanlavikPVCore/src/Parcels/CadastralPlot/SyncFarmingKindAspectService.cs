/*
 * Loads and applies farming-kind aspect records for the synchronization framework. LoadData reads
 * added records and then, only if that step succeeded, updated records. Both loads pass the same
 * filter, and only the SyncAction set on the shared SyncSqlQueryService context differs between
 * them. Deleted ids are not reported. UpdateData turns incoming adds whose FarmingKindId already
 * exists in PV.FarmingKind_Aspect into updates, then writes updates before adds, and skips each
 * later step once violations appear.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Sync;


namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
    public class SyncFarmingKindAspectService : SyncServiceBase, ISyncFarmingKindAspectService
    {
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");

            // These start empty so callers get non-null collections even when a load step is
            // skipped.
            addedEntities = new FarmingKindAspectCollection();
            updatedEntities = new FarmingKindAspectCollection();
            deletedEntityIds = new List<Guid>();

            businessResult = new BusinessResult();

            BusinessResult<FarmingKindAspectCollection> loadFarmingKindAspectBr;

            FarmingKindAspectFilter filter = new FarmingKindAspectFilter
            {
                FilterInfoLevels = FilterInfoLevels.All,
                SyncFilter = syncContext.Parameters
            };

            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // A null LastAddedEntityId skips the added load and leaves addedEntities as the empty
            // collection.
            if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Create;
                loadFarmingKindAspectBr = FarmingKindAspectDalService.LoadFarmingKindAspect(filter);
                addedEntities = loadFarmingKindAspectBr.Value;
                businessResult.Merge(loadFarmingKindAspectBr);
            }

            // Updated records load only when the added load succeeded, so a failed added load also
            // returns an empty updated set.
            if (businessResult.IsSuccess) //updated
            {
                if (SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
                {
                    SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;
                    loadFarmingKindAspectBr = FarmingKindAspectDalService.LoadFarmingKindAspect(filter);
                    updatedEntities = loadFarmingKindAspectBr.Value;
                    businessResult.Merge(loadFarmingKindAspectBr);
                }
            }

            // Clears LastDeletedEntityId on the returned context, and deletedEntityIds stays an
            // empty list.
            syncContext.LastDeletedEntityId = null;

            return syncContext;
        }

        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            UpdateDataResult updatedDataResult = new UpdateDataResult();

            businessResult = new BusinessResult();

            BusinessResult br;

            // Copies into mutable collections because added items may be moved into the updated
            // set below, and the Cast throws if an item isn't a FarmingKindAspect.
            FarmingKindAspectCollection addedFarmingKindAspects = new FarmingKindAspectCollection(addedEntities.Cast<FarmingKindAspect>().ToList());
            FarmingKindAspectCollection updatedFarmingKindAspects = new FarmingKindAspectCollection(updatedEntities.Cast<FarmingKindAspect>().ToList());

            FarmingKindAspectFilter filter = new FarmingKindAspectFilter
            {
                FilterInfoLevels = FilterInfoLevels.All,
                SyncFilter = new SyncFilter
                {
                    IdsToLoad = new List<Guid>()
                }
            };

            SyncSqlQueryService.CurrentSyncContext = syncContext;
            // Marks the following DAL writes as an internal server call on the current service
            // context.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.ServerInternalCall;

            if (!businessResult.HasViolations())
            {
                if (addedFarmingKindAspects.IsNotNullOrEmpty())
                {
                    br = new BusinessResult();

                    // Asks which incoming FarmingKindIds already have a row in
                    // PV.FarmingKind_Aspect, with errors landing in br and merged next. Example:
                    // adds with ids 3 and 7 where only 7 exists return [7], so the item for 7
                    // moves to the updated set and only 3 stays to be inserted.
                    List<int> addedFarmingKindAspectExistingIds = new CommonRuleService().GetExistingIds<int>(
                        addedFarmingKindAspects.Select(item => item.FarmingKindId).ToList(), "PV.FarmingKind_Aspect",
                        "FarmingKindId", null, br);
   
                    businessResult.Merge(br);
    
                    if (!businessResult.HasViolations() && addedFarmingKindAspectExistingIds.IsNotNullOrEmpty())
                    {
                        updatedFarmingKindAspects.AddRange(addedFarmingKindAspects.Where(item => addedFarmingKindAspectExistingIds.Contains(item.FarmingKindId)));
                        addedFarmingKindAspects.RemoveAll(item => addedFarmingKindAspectExistingIds.Contains(item.FarmingKindId));
                    }
                }
            }

            // Updates run before adds, and each write runs only if nothing before it raised a
            // violation, so a failed update blocks the inserts.
            if (!businessResult.HasViolations() && updatedFarmingKindAspects.Any())
            {
                br = FarmingKindAspectDalService.UpdateFarmingKindAspects(updatedFarmingKindAspects, filter);

                businessResult.Merge(br);
            }

            if (!businessResult.HasViolations() && addedFarmingKindAspects.Any())
            {
                br = FarmingKindAspectDalService.AddFarmingKindAspects(addedFarmingKindAspects, filter);

                businessResult.Merge(br);
            }

            // The outcome is reported through businessResult, and the returned object is created
            // empty and not filled in this method.
            return updatedDataResult;
        }
    }
}
