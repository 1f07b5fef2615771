/*
 * Builds the unit sets a sync session sends out and applies the unit changes it receives. LoadData
 * points the static SyncSqlQueryService.CurrentSyncContext at the session, then reads units
 * through UnitDalService. On a mobile device filter it does one full read. Otherwise it does three
 * passes (full, updated, deleted) and copies each pass's last entity id back to the context.
 * UpdateData runs deletions first and reloads units whose delete failed with a UsingError,
 * returning them in EntitiesToAdd. It then moves incoming units that already exist into the update
 * set, writes updates before adds, and reports counts.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Mobility;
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
  using Unit = Lanlavik.PV.Common.List.Unit.Unit;

  public class SyncUnitService : SyncServiceBase, ISyncUnitService, ISyncService, ISyncServiceBase, IServiceBase
  {
    public override SyncContext LoadData(
      SyncContext syncContext,
      out IEnumerable addedEntities,
      out IEnumerable updatedEntities,
      out IEnumerable deletedEntityIds,
      out BusinessResult businessResult)
    {
      ParameterHelper.CheckNullParameter(syncContext, nameof (syncContext));
      UnitCollection partialDeletedEntities = null;
      addedEntities = null;
      updatedEntities = null;
      deletedEntityIds = null;
      businessResult = new BusinessResult();
      UnitFilter unitFilter = new UnitFilter()
      {
        FilterInfoLevels = FilterInfoLevels.Level2,
        SyncFilter = syncContext.Parameters
      };
      // The flag is set on the filter taken from syncContext.Parameters, so the load is not
      // limited to units visible in lists.
      unitFilter.SyncFilter.OnlyVisibleInList = false;
      // The DAL reads its sync state through this static property. In the non-mobile branch the
      // SyncAction assigned before each LoadUnits call is the only thing that differs between the
      // passes, so each assignment must stay ahead of its call.
      SyncSqlQueryService.CurrentSyncContext = syncContext;
      if (syncContext.DataKind == DataKinds.Mobile && unitFilter.SyncFilter is DeviceSyncFilter)
      {
        (unitFilter.SyncFilter as DeviceSyncFilter).SyncReferentialUnit = true;
        SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Full;
        UnitCollection content = new UnitDalService().LoadUnits(unitFilter, businessResult);
        if (businessResult.IsSuccess)
          addedEntities = content.Where<Unit>(item => !item.Id.Equals(Guid.Empty));
        updatedEntities = new UnitCollection();
        deletedEntityIds = new List<Guid>();
        // A mobile device always receives the full set, so no resume point is kept for any of the
        // three lists.
        syncContext.LastAddedEntityId = null;
        syncContext.LastUpdatedEntityId = null;
        syncContext.LastDeletedEntityId = null;
      }
      else
      {
        SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Full;
        addedEntities = new UnitDalService().LoadUnits(unitFilter, businessResult);
        if (addedEntities == null)
          addedEntities = new UnitCollection();
        // The DAL leaves its position on CurrentSyncContext, and this copies it back onto the
        // session context.
        syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;
        // Once a pass records a violation the later passes are skipped, and their out parameters
        // stay null.
        if (!businessResult.HasViolations())
        {
          SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Updated;
          updatedEntities = new UnitDalService().LoadUnits(unitFilter, businessResult);
          if (updatedEntities == null)
            updatedEntities = new UnitCollection();
          syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;
        }
        if (!businessResult.HasViolations())
        {
          SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Deleted;
          partialDeletedEntities = new UnitDalService().LoadUnits(unitFilter, businessResult);
          if (partialDeletedEntities == null)
            partialDeletedEntities = new UnitCollection();
          // Only ids are sent for deleted units. The projection is lazy and is read when the
          // caller enumerates it.
          deletedEntityIds = partialDeletedEntities.Select<Unit, Guid>(unit => unit.Id);
          syncContext.LastDeletedEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
        }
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
      BusinessResult innerBr = new BusinessResult();
      UpdateDataResult updateDataResult = new UpdateDataResult();
      // Cast throws if any element is not a Unit, and the same holds for the ids below with Guid.
      UnitCollection addedUnits = new UnitCollection(addedEntities.Cast<Unit>().ToList<Unit>());
      UnitCollection updatedUnits = new UnitCollection(updatedEntities.Cast<Unit>().ToList<Unit>());
      List<Guid> guidList = new List<Guid>(deletedEntityIds.Cast<Guid>());
      UnitFilter unitFilter = new UnitFilter()
      {
        FilterInfoLevels = FilterInfoLevels.Level2
      };
      SyncSqlQueryService.CurrentSyncContext = syncContext;
      BusinessResult deleteBr = new BusinessResult();
      // Deletions run before any update or add, with their violations kept apart in deleteBr.
      if (!businessResult.HasViolations() && guidList.Any<Guid>())
        new UnitDalService().DeleteUnits(guidList, unitFilter, deleteBr);
      List<Guid> unitIdsToRecreate = new List<Guid>();
      if (deleteBr.HasViolations())
      {
        // Only UsingError violations are read, each taking its id from EntityRefKey["Id"]. Other
        // delete violations are not added here; when none is a UsingError they are merged into
        // businessResult and no id is counted as deleted.
        foreach (BusinessViolation businessViolation in deleteBr.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError))
          unitIdsToRecreate.Add((Guid) businessViolation.EntityRefKey["Id"]);
        // With no UsingError id, the delete failure is reported as is, and clearing guidList makes
        // DeletedEntitiesCount 0.
        if (!unitIdsToRecreate.Any<Guid>())
        {
          businessResult.Merge(deleteBr);
          guidList.Clear();
        }
        // Example: deleting {A, B} where A is still in use leaves guidList {B} and reloads A.
        guidList.RemoveAll(item => unitIdsToRecreate.Contains(item));
        SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Load;
        SyncFilter parameters = syncContext.Parameters;
        // IdsToLoad is set on the session's own Parameters, and LoadingMode.Load is switched back
        // to Default right after the read.
        parameters.IdsToLoad = unitIdsToRecreate;
        UnitFilter filter = new UnitFilter()
        {
          FilterInfoLevels = FilterInfoLevels.Level2,
          SyncFilter = parameters
        };
        syncContext.SyncAction = SyncAction.Undefined;
        // The units that could not be deleted are reloaded in full and returned for the caller to
        // add back.
        updateDataResult.EntitiesToAdd = new UnitDalService().LoadUnits(filter, innerBr);
        SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Default;
        businessResult.Merge(innerBr);
      }
      BusinessResult existingIdsBr = new BusinessResult();
      List<Guid> existingUnitIds = null;
      List<Guid> properties = addedUnits.Select<Unit, Guid>(item => item.Id).ToList<Guid>();
      if (properties != null && properties.Any<Guid>())
      {
        // This asks which incoming ids already exist in the Id column of PV.Unit.
        existingUnitIds = new CommonRuleService().GetExistingIds<Guid>(properties, "PV.Unit", "Id", null, existingIdsBr);
        businessResult.Merge(existingIdsBr);
      }
      if (businessResult.IsSuccess && existingUnitIds != null && existingUnitIds.Any<Guid>())
      {
        // Example: adds {A, B} with A already stored become updates {A} and adds {B}, so an
        // existing row is never inserted twice.
        updatedUnits.AddRange(addedUnits.Where<Unit>(item => existingUnitIds.Contains(item.Id)));
        addedUnits.RemoveAll(item => existingUnitIds.Contains(item.Id));
      }
      // Updates run before adds, and each step is skipped once businessResult holds a violation.
      if (!businessResult.HasViolations() && updatedUnits.Any<Unit>())
        new UnitDalService()
        {
          BR = businessResult
        }.UpdateUnits(new UnitCollection(updatedUnits, 0), unitFilter.FilterInfoLevels);
      if (!businessResult.HasViolations() && addedUnits.Any<Unit>())
        new UnitDalService().AddUnits(new UnitCollection(addedUnits, 0), unitFilter, businessResult);
      // Counts come from the lists as sorted above and are filled in even when a DAL call reported
      // violations.
      updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos()
      {
        AddedEntitiesCount = new UnitCollection(addedUnits, 0).Count,
        DeletedEntitiesCount = guidList.Count,
        UpdatedEntitiesCount = new UnitCollection(updatedUnits, 0).Count
      };
      return updateDataResult;
    }
  }
}
