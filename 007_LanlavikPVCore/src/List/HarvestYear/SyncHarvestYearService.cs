/*
 * Exchanges harvest-year records between a sync client and the database in both directions.
 * LoadData sets the shared current sync context on SyncSqlQueryService. It then calls
 * LoadHarvestYears up to three times with one filter, switching SyncAction between Add, Modify and
 * Delete so that each call returns a different set, and copies the last entity ids reached back
 * into the context. UpdateData applies incoming deletions first and sends refused deletions back
 * as records to add. It then splits incoming additions into inserts and updates by checking which
 * ids already exist, and reports counts. Both methods set the current sync context before any DAL
 * call.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.List.HarvestYear
{
  using HarvestYear = Lanlavik.PV.Common.List.HarvestYear.HarvestYear;

  /// <summary>
  /// Service de synchronisation pour la descriptif des années de récolte.
  /// </summary>
  public class SyncHarvestYearService : SyncServiceBase, ISyncHarvestYearService
  {
    /// <inheritdoc />
    public override SyncContext LoadData(SyncContext syncContext,
      out IEnumerable addedEntities, out IEnumerable updatedEntities,
      out IEnumerable deletedEntityIds, out BusinessResult businessResult)
    {
      // The context is dereferenced and stored as the shared current context below, so a null
      // value is rejected before anything is loaded.
      ParameterHelper.CheckNullParameter(syncContext, "syncContext");

      HarvestYearFilter harvestYearfilter;
      HarvestYearCollection harvestYear = null;
      addedEntities = null;
      updatedEntities = null;
      deletedEntityIds = null;

      businessResult = new BusinessResult();

      // One filter serves every load in this method: AllParameters and OnlyVisibleInList = false
      // keep records hidden in lists eligible, so the sync action set before each call is what
      // changes the result.
      harvestYearfilter = new HarvestYearFilter()
      {
        LoadingLevel = LoadingLevel.AllParameters,
        FilterInfoLevels = FilterInfoLevels.Complete,
        SyncFilter = new SyncFilter() { OnlyVisibleInList = false }
      };

      // The DAL calls take no context argument, and the SyncAction values set below are written
      // through this shared property, so it must be assigned before the first load.
      SyncSqlQueryService.CurrentSyncContext = syncContext;

      // Any mode other than Metadatas loads added, modified and deleted records separately.
      if (syncContext.LoadingMode != LoadingMode.Metadatas)
      {
        //1 : Chargement des enregistrements ajoutés
        SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;
        addedEntities = new HarvestYearDalService().LoadHarvestYears(null, harvestYearfilter, businessResult);
        // After the load, the current context holds the last added id reached by the query; it is
        // copied into the context this method returns.
        syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;

        //2 : Chargement des enregistrements modifiés
        if (!businessResult.HasViolations())
        {
          // Each later step runs only while no violation has been recorded, so a failed add load
          // leaves updatedEntities and deletedEntityIds null.
          SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Modify;
          updatedEntities = new HarvestYearDalService().LoadHarvestYears(null, harvestYearfilter, businessResult);
          syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;
        }

        //3 : Chargement des enregistrements supprimés
        if (!businessResult.HasViolations())
        {
          SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Delete;
          harvestYear = new HarvestYearDalService().LoadHarvestYears(null, harvestYearfilter, businessResult);
          // Only ids are returned for deletions; Select is lazy, so the loaded collection is
          // enumerated when the caller reads deletedEntityIds.
          deletedEntityIds = harvestYear.Select(harvestYear => harvestYear.Id);
          syncContext.LastDeletedEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
        }
      }
      else
      {
        // In Metadatas mode the single load is returned as additions, the update and delete sets
        // are empty rather than null, and all three last ids are cleared.
        addedEntities = new HarvestYearDalService().LoadHarvestYears(null, harvestYearfilter, businessResult); ;
        updatedEntities = new HarvestYearCollection();
        deletedEntityIds = new List<Guid>();
        syncContext.LastAddedEntityId = null;
        syncContext.LastUpdatedEntityId = null;
        syncContext.LastDeletedEntityId = null;
      }

      return syncContext;
    }

    /// <inheritdoc />
    public override UpdateDataResult UpdateData(SyncContext syncContext,
      IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds,
      Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
    {
      // All four inputs are enumerated below, so each must be non-null; empty sequences are
      // accepted.
      ParameterHelper.CheckNullParameter(syncContext, "syncContext");
      ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
      ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
      ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

      businessResult = new BusinessResult();
      // These casts are lazy, so an element of the wrong type only throws when the sequence is
      // enumerated by GetExistingIds or a collection constructor.
      IEnumerable<HarvestYear> createdHarvestYears = addedEntities.Cast<HarvestYear>();
      IEnumerable<HarvestYear> modifiedHarvestYears = updatedEntities.Cast<HarvestYear>();
      // The ids are copied into a list because refused deletions are removed from it before it is
      // counted.
      List<Guid> deletedIds = new List<Guid>(deletedEntityIds.Cast<Guid>());
      HarvestYearFilter harvestYearFilter = new HarvestYearFilter()
      {
        FilterInfoLevels = FilterInfoLevels.Complete
      };
      UpdateDataResult result = new UpdateDataResult();

      SyncSqlQueryService.CurrentSyncContext = syncContext;
      ServiceContextPV.Current.CallerKind = ServiceCallerKind.SynchronizationService;

      //Suppression des enregistrements
      if (!businessResult.HasViolations() && deletedIds.Any())
      {
        // Deletion runs before inserts and updates so that refused deletions can still be returned
        // in this result.
        new HarvestYearDalService().DeleteHarvestYears(deletedIds, harvestYearFilter, businessResult);
      }
      
      List<Guid> harvestYearIdsToRecreate = new List<Guid>();
      // The result was created empty above, so any violation here comes from the delete call.
      if (businessResult.HasViolations())
      {
        foreach (BusinessViolation error in businessResult.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError))
        {
          // UsingError violations carry the id of the refused record in EntityRefKey under "Id";
          // these records are reloaded and sent back instead of being counted as deleted.
          harvestYearIdsToRecreate.Add((Guid)error.EntityRefKey["Id"]);
        }
        // Example: deleting A, B and C with B refused leaves deletedIds = [A, C], so
        // DeletedEntitiesCount is 2 and B is reloaded.
        deletedIds.RemoveAll(item => harvestYearIdsToRecreate.Contains(item));

        SyncFilter syncFilter = syncContext.Parameters as SyncFilter;
        // The sync parameters are reused with IdsToLoad narrowed to the refused ids, and the load
        // uses the minimum loading level.
        syncFilter.IdsToLoad = harvestYearIdsToRecreate;
        HarvestYearFilter filter = new HarvestYearFilter()
        {
          FilterInfoLevels = FilterInfoLevels.Complete,
          LoadingLevel = LoadingLevel.Minimum,
          SyncFilter = syncFilter
        };
        // syncContext is the shared current context assigned above, so this action applies to the
        // reload that follows.
        syncContext.SyncAction = SyncAction.NoSynchronization;
        result.EntitiesToAdd = new HarvestYearDalService().LoadHarvestYears(null, filter, businessResult);
      }

      //Ajout/modification des enregistrements
      HarvestYearCollection modifiedEntities = new HarvestYearCollection(modifiedHarvestYears);
      HarvestYearCollection createdEntities = new HarvestYearCollection();

      // Additions whose id already exists in the Id column of PV.HarvestYear become updates.
      // Example: added X and Y with only X existing gives one insert (Y) and updates for X plus
      // every incoming modified record.
      List<Guid> existingIds = new CommonRuleService().GetExistingIds(createdHarvestYears.Select(item => item.Id).ToList(), "PV.HarvestYear", "Id", null, businessResult);
      if (existingIds != null && existingIds.Any())
      {
        foreach (HarvestYear entity in new HarvestYearCollection(createdHarvestYears))
        {
          //Modification des enregistrements qui existent déjà chez le serveur
          if (existingIds.Contains(entity.Id))
          {
            modifiedEntities.Add(entity);
          }
          //Ajout des enregistrements qui n'existent pas encore chez le serveur
          else
          {
            createdEntities.Add(entity);
          }
        }
      }
      else
      {
        // With a null or empty result every addition is inserted.
        createdEntities = new HarvestYearCollection(createdHarvestYears);
      }

      // Updates run before inserts, and each is skipped once any violation is recorded, including
      // refused deletions, which therefore also block all updates and inserts.
      if (!businessResult.HasViolations() && modifiedEntities.Any())
      {
        new HarvestYearDalService().UpdateHarvestYears(modifiedEntities, harvestYearFilter, businessResult);

      }

      if (!businessResult.HasViolations() && createdEntities.Any())
      {
        new HarvestYearDalService().AddHarvestYears(createdEntities, harvestYearFilter, businessResult);
      }

      result.SynchronizedElementsInfos = new SynchronizedElementsInfos();
      // The counts come from the planned sets and are filled even when a step above was skipped.
      result.SynchronizedElementsInfos.AddedEntitiesCount = createdEntities.Count;
      result.SynchronizedElementsInfos.DeletedEntitiesCount = deletedIds.Count;
      result.SynchronizedElementsInfos.UpdatedEntitiesCount = modifiedEntities.Count;

      ServiceContextPV.Current.CallerKind = ServiceCallerKind.Default;

      return result;
    }
  }
}
