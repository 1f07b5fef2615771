/*
 * Synchronizes unit visibility rows in the update direction only. LoadData sends no added or
 * deleted entries: it points the static SyncSqlQueryService.CurrentSyncContext at the session,
 * reads the updated visibilities and copies the DAL's last updated id back. UpdateData matches
 * incoming added entries to stored rows by UnitId. Entries already stored join the updated set,
 * which is the only set written, through UnitVisibilityDalService. The returned result carries
 * only an updated count.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.Progiciel.Data;
using Lanlavik.ServiceModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.List.Unit
{
  public class SyncUnitVisibilityService : 
    SyncServiceBase,
    ISyncUnitVisibilityService,
    ISyncService,
    ISyncServiceBase,
    IServiceBase
  {
    public override SyncContext LoadData(
      SyncContext syncContext,
      out IEnumerable addedEntities,
      out IEnumerable updatedEntities,
      out IEnumerable deletedEntityIds,
      out BusinessResult businessResult)
    {
      ParameterHelper.CheckNullParameter(syncContext, nameof (syncContext));
      addedEntities = null;
      updatedEntities = null;
      deletedEntityIds = null;
      businessResult = new BusinessResult();
      // A fresh SyncFilter is used rather than syncContext.Parameters, so session parameters do
      // not narrow this load.
      UnitVisibilityFilter unitVisibilityFilter = new UnitVisibilityFilter()
      {
        FilterInfoLevels = FilterInfoLevels.Level2,
        SyncFilter = new SyncFilter()
        {
          OnlyVisibleInList = false
        }
      };
      SyncSqlQueryService.CurrentSyncContext = syncContext;
      // An empty collection and a null resume id tell the caller there are no additions to track.
      addedEntities = new UnitCollection();
      syncContext.LastAddedEntityId = null;
      if (!businessResult.HasViolations())
      {
        // The DAL call below runs under this SyncAction on the shared static context.
        SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Updated;
        updatedEntities = new UnitVisibilityDalService().LoadUnitVisibilities(unitVisibilityFilter, businessResult);
        if (updatedEntities == null)
          updatedEntities = new UnitVisibilityCollection();
        syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;
      }
      if (!businessResult.HasViolations())
      {
        // Deletions are not sent for visibilities, so an empty list and a null resume id are
        // returned.
        deletedEntityIds = new List<Guid>();
        syncContext.LastDeletedEntityId = null;
      }
      return syncContext;
    }

    public override UpdateDataResult UpdateData(
      SyncContext syncContext,
      IEnumerable addedEntities,
      IEnumerable updatedEntities,
      IEnumerable deletedEntityIds,
      Dictionary<object, object> switchedEntityIds,
      out BusinessResult businessResult)
    {
      ParameterHelper.CheckNullParameter(syncContext, nameof (syncContext));
      ParameterHelper.CheckNullParameter(addedEntities, nameof (addedEntities));
      ParameterHelper.CheckNullParameter(updatedEntities, nameof (updatedEntities));
      ParameterHelper.CheckNullParameter(deletedEntityIds, nameof (deletedEntityIds));
      businessResult = new BusinessResult();
      UpdateDataResult updateDataResult = new UpdateDataResult();
      UnitVisibilityCollection addedVisibilities = new UnitVisibilityCollection(addedEntities.Cast<UnitVisibility>().ToList<UnitVisibility>());
      UnitVisibilityCollection updatedVisibilities = new UnitVisibilityCollection(updatedEntities.Cast<UnitVisibility>().ToList<UnitVisibility>());
      UnitVisibilityFilter visibilityFilter = new UnitVisibilityFilter()
      {
        FilterInfoLevels = FilterInfoLevels.Level2
      };
      SyncSqlQueryService.CurrentSyncContext = syncContext;
      BusinessResult existingIdsBr = new BusinessResult();
      List<Guid> existingUnitVisibilityIds = null;
      // Visibility rows are matched by UnitId, not by an id of their own.
      List<Guid> properties = addedVisibilities.Select<UnitVisibility, Guid>(item => item.UnitId).ToList<Guid>();
      if (properties != null && properties.Any<Guid>())
      {
        // This asks which incoming UnitIds already have a row in the UnitId column of
        // PV.UnitVisibility.
        existingUnitVisibilityIds = new CommonRuleService().GetExistingIds<Guid>(properties, "PV.UnitVisibility", "UnitId", null, existingIdsBr);
        businessResult.Merge(existingIdsBr);
      }
      if (businessResult.IsSuccess && existingUnitVisibilityIds != null && existingUnitVisibilityIds.Any<Guid>())
      {
        // Example: added entries for units A and B, with A already stored, put A's entry into the
        // updated set, leaving B's in addedVisibilities.
        updatedVisibilities.AddRange(addedVisibilities.Where<UnitVisibility>(item => existingUnitVisibilityIds.Contains(item.UnitId)));
        addedVisibilities.RemoveAll(item => existingUnitVisibilityIds.Contains(item.UnitId));
      }
      // The update is skipped when the existence check recorded a violation or nothing is left to
      // update.
      if (!businessResult.HasViolations() && updatedVisibilities.Any<UnitVisibility>())
        new UnitVisibilityDalService().UpdateUnitVisibilities(new UnitVisibilityCollection(updatedVisibilities), visibilityFilter, businessResult);
      // The count reflects the updated set after merging, whether or not the update call
      // succeeded.
      updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos()
      {
        UpdatedEntitiesCount = updatedVisibilities.Count
      };
      return updateDataResult;
    }
  }
}
