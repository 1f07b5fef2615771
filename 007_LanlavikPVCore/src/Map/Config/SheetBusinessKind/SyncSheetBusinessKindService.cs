/*
 * Runs both sides of synchronising action types. LoadData reads added, updated and deleted records
 * in three passes that share one filter and change only the SyncAction on the shared
 * SyncSqlQueryService context, stopping once a pass fails. UpdateData writes in a fixed order:
 * deletions, then an upsert check that turns already-existing "added" items into updates, then
 * updates, then adds. Each write runs only while the merged BusinessResult is still a success. The
 * caller kind is switched to the sync service around these writes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Map.Config.SheetBusinessKind
{
  using SheetBusinessKind = Lanlavik.PV.Common.Map.Config.Sheet.SheetBusinessKind;

  /// <summary>
  /// Service Sync des type d'actions
  /// </summary>
  public class SyncSheetBusinessKindService : SyncServiceBase, ISyncSheetBusinessKindService
  {
    /// <summary>
    /// Chargement des données pour la synchronisation des type d'actions
    /// </summary>
    /// <param name="syncContext">Un objet SychrContext</param>
    /// <param name="addedEntities">Out des éléments ajoutés</param>
    /// <param name="updatedEntities">Out des éléments modifiés</param>
    /// <param name="deletedEntityIds">Out des éléments supprimés</param>
    /// <param name="businessResult">Out du résultat business sous forme de list d'erreur en cas d'erreur</param>
    /// <returns>Un objet SychrContext</returns>
    public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
    {
      // A null context throws at once; every other failure is reported through the BusinessResult
      // instead.
      ParameterHelper.CheckNullParameter(syncContext, "syncContext");
      BusinessResult<SheetBusinessKindCollection> sheetBusinessKindResult;

      // The same filter serves all three passes, so the SyncAction set on the shared context
      // before each call is the only thing that differs between them.
      SheetBusinessKindFilter sheetBusinessKindFilter = new SheetBusinessKindFilter
      {
        FilterInfoLevels = FilterInfoLevels.ParameterEntity,
        SyncFilter = syncContext.Parameters,
        SheetBusinessKindInfoLevel = SheetBusinessKindInfoLevels.Info
      };

      // The out values start empty, so a pass that is skipped because its Last…EntityId is null,
      // or because an earlier pass failed, still hands back an empty collection rather than null.
      addedEntities = new SheetBusinessKindCollection();
      updatedEntities = new SheetBusinessKindCollection();
      deletedEntityIds = new List<Guid>();
      businessResult = new BusinessResult();

      // This must be set before the first load, because the following steps read and change the
      // action through this static property.
      SyncSqlQueryService.CurrentSyncContext = syncContext;

      // Chargement des ajouts d'éléments
      if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
      {
        // The added pass runs only when LastAddedEntityId is set; it is the only pass not gated on
        // an earlier success.
        SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Added;
        sheetBusinessKindResult = SheetBusinessKindDalService.LoadSheetBusinessKinds(sheetBusinessKindFilter, Common.LoadingLevel.All);
        addedEntities = sheetBusinessKindResult.Value;
        businessResult.Merge(sheetBusinessKindResult);
      }

      // Chargement des modifications d'éléments
      if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
      {
        // Updates are loaded only if the added pass did not fail.
        SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Updated;
        sheetBusinessKindResult = SheetBusinessKindDalService.LoadSheetBusinessKinds(sheetBusinessKindFilter, Common.LoadingLevel.All);
        updatedEntities = sheetBusinessKindResult.Value;
        businessResult.Merge(sheetBusinessKindResult);
      }

      // Chargement des suppressions d'éléments
      if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId != null)
      {
        // The deleted pass loads full entities, then keeps only their ids below.
        SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Deleted;
        sheetBusinessKindResult = SheetBusinessKindDalService.LoadSheetBusinessKinds(sheetBusinessKindFilter, Common.LoadingLevel.All);
        SheetBusinessKindCollection deletedEntityCollection = sheetBusinessKindResult.Value;
        // The caller receives a List<Guid> of ids rather than entities for deletions.
        deletedEntityIds = deletedEntityCollection.Select(item => item.Id).ToList();
        businessResult.Merge(sheetBusinessKindResult);
      }
      // The returned context is the same instance that was passed in.
      return syncContext;
    }


    /// <summary>
    /// Mise a jour des type d'actions 
    /// </summary>
    /// <param name="syncContext">Un objet SychrContext</param>
    /// <param name="addedEntities">Un dictionnaire des éléments ajoutés</param>
    /// <param name="updatedEntities">Les éléments modifiés</param>
    /// <param name="deletedEntityIds">Les ids des éléments supprimés</param>
    /// <param name="switchedEntityIds">Un dictionnaire des switchs entre les ids temporaire et definitif</param>
    /// <param name="businessResult">Out du résultat business sous forme de list d'erreur en cas d'erreur</param>
    /// <returns>Un objet UpdateDataResult</returns>
    public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
    {
      ParameterHelper.CheckNullParameter(syncContext, "syncContext");
      ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
      ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
      ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

      BusinessResult result;
      UpdateDataResult userInitialConfigUpdateDataResult = new UpdateDataResult();

      // Both lists are copied into new collections, so CheckExistingItems can move items between
      // them without changing the caller's enumerables.
      SheetBusinessKindCollection pendingAddedSheetBusinessKinds = new SheetBusinessKindCollection(addedEntities.Cast<SheetBusinessKind>().ToList());
      SheetBusinessKindCollection pendingUpdatedSheetBusinessKinds = new SheetBusinessKindCollection(updatedEntities.Cast<SheetBusinessKind>().ToList());
      // These two stay empty, so the result returns no entities to update and no ids to delete.
      SheetBusinessKindCollection emptyUpdateSheetBusinessKind = new SheetBusinessKindCollection();

      List<Guid> pendingDeletedSheetBusinessKindIds = deletedEntityIds.Cast<Guid>().ToList();
      List<Guid> deletedSheetBusinessKindIdsToReturn = new List<Guid>();
      // An empty IdsToLoad list goes with every write call below.
      SheetBusinessKindFilter sheetBusinessKindFilter = new SheetBusinessKindFilter
      {
        FilterInfoLevels = FilterInfoLevels.ParameterEntity,
        SyncFilter = new SyncFilter
        {
          IdsToLoad = new List<Guid>()
        }
      };

      businessResult = new BusinessResult();
      SyncSqlQueryService.CurrentSyncContext = syncContext;
      // Restored to Normal after the writes, once all three steps have run or been skipped.
      ServiceContextPV.Current.CallerKind = ServiceCallerKind.SynchroService;

      // Deletions go first, so an id that is both deleted and re-added is removed before the
      // upsert check sees it.
      if (businessResult.IsSuccess && pendingDeletedSheetBusinessKindIds.IsNotNullOrEmpty())
      {
        result = DeleteItems(pendingDeletedSheetBusinessKindIds, sheetBusinessKindFilter);
        businessResult.Merge(result);
      }

      // This runs even after a failed deletion, but its moves only matter if later steps run, and
      // they are gated on success.
      businessResult.Merge(CheckExistingItems(pendingAddedSheetBusinessKinds, pendingUpdatedSheetBusinessKinds));

      // Updates run before adds; this list may now also hold added items that already existed.
      if (businessResult.IsSuccess && pendingUpdatedSheetBusinessKinds.IsNotNullOrEmpty())
      {
        businessResult.Merge(SheetBusinessKindDalService.UpdateSheetBusinessKinds(sheetBusinessKindFilter, pendingUpdatedSheetBusinessKinds));
      }

      if (businessResult.IsSuccess && pendingAddedSheetBusinessKinds.IsNotNullOrEmpty())
      {
        businessResult.Merge(SheetBusinessKindDalService.AddSheetBusinessKinds(sheetBusinessKindFilter, pendingAddedSheetBusinessKinds));
      }
      ServiceContextPV.Current.CallerKind = ServiceCallerKind.Normal;
      userInitialConfigUpdateDataResult.EntitiesToUpdate = emptyUpdateSheetBusinessKind;
      userInitialConfigUpdateDataResult.EntityIdsToDelete = deletedSheetBusinessKindIdsToReturn;
      // The counts are taken after the upsert check. For example, 3 added items of which 1 already
      // exists give AddedEntitiesCount 2 and one extra update. DeletedEntitiesCount uses the
      // incoming list, including ids that DeleteItems found missing.
      userInitialConfigUpdateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos
      {
        AddedEntitiesCount = pendingAddedSheetBusinessKinds.Count,
        DeletedEntitiesCount = pendingDeletedSheetBusinessKindIds.Count,
        UpdatedEntitiesCount = pendingUpdatedSheetBusinessKinds.Count
      };

      return userInitialConfigUpdateDataResult;
    }

    /// <summary>
    /// Supprime des type d'actions 
    /// </summary>
    /// <param name="deletedSheetBusinessKindIds">Les ids des type d'actions à supprimer</param>
    /// <param name="sheetBusinessKindFilter">Un objet SheetBusinessKindFilter</param>
    /// <returns>Un résultat business</returns>
    private static BusinessResult DeleteItems(List<Guid> deletedSheetBusinessKindIds, SheetBusinessKindFilter sheetBusinessKindFilter)
    {
      BusinessResult result = new BusinessResult();
      BusinessResult internalResult = new BusinessResult();
      // Reassigning the parameter narrows the ids to those found in PV.SheetBusinessKind.Id; the
      // caller's list is left as it was.
      deletedSheetBusinessKindIds = new CommonRuleService().GetExistingIds<Guid>(deletedSheetBusinessKindIds, "PV.SheetBusinessKind", "Id", null, internalResult);
      result.Merge(internalResult);
      // If the lookup reports an error, nothing is deleted.
      if (result.IsSuccess)
      {
        internalResult = SheetBusinessKindDalService.DeleteSheetBusinessKinds(sheetBusinessKindFilter, deletedSheetBusinessKindIds);
        result.Merge(internalResult);
      }
      return result;
    }

    /// <summary>
    /// verifie si certain type d'actions sont nouveaux ou existants afin de les 'upsert'.    
    /// </summary>
    /// <param name="addedSheetBusinessKinds">la liste des type d'actions à creer</param>
    /// <param name="updatedSheetBusinessKinds">la liste des type d'actions à modifier</param>
    private static BusinessResult CheckExistingItems(SheetBusinessKindCollection addedSheetBusinessKinds, SheetBusinessKindCollection updatedSheetBusinessKinds)
    {
      BusinessResult result = new BusinessResult();

      HashSet<Guid> existingSheetBusinessKindIds = null;

      // The HashSet drops duplicate ids before the database lookup.
      HashSet<Guid> addedSheetBusinessKindIds = new HashSet<Guid>(addedSheetBusinessKinds.Select(item => item.Id));

      // With no added items the lookup is skipped and the set stays null, which the null check
      // below allows for.
      if (addedSheetBusinessKindIds.IsNotNullOrEmpty())
      {
        BusinessResult internalResult = new BusinessResult();
        // Builds the set of added ids that already exist in PV.SheetBusinessKind.
        existingSheetBusinessKindIds = new HashSet<Guid>(new CommonRuleService().GetExistingIds<Guid>(addedSheetBusinessKindIds.ToList(), "PV.SheetBusinessKind", "Id", null, internalResult).Select(id => id));
        result.Merge(internalResult);
      }

      if (result.IsSuccess && existingSheetBusinessKindIds != null && existingSheetBusinessKindIds.Any())
      {
        // Copying must happen before removal; doing it the other way round would lose the existing
        // items. For example, added {A, B} with A existing leaves added {B}, and A is appended to
        // updated.
        updatedSheetBusinessKinds.AddRange(addedSheetBusinessKinds.Where(item => existingSheetBusinessKindIds.Contains(item.Id)));
        // Only the items copied above are removed, so each item ends up in exactly one of the two
        // collections.
        addedSheetBusinessKinds.RemoveAll(item => existingSheetBusinessKindIds.Contains(item.Id));
      }
      return result;
    }
  }
}
