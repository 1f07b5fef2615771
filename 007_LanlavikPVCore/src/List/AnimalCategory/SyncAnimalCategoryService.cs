/*
 * Moves animal categories between the database and a synchronization peer. LoadData runs the same
 * DAL load three times and switches the SyncAction on the shared
 * SyncSqlQueryService.CurrentSyncContext before each call, so added, updated and deleted sets come
 * back separately. UpdateData applies incoming changes in a fixed order: deletions first, then it
 * turns adds of ids already in the database into updates, then resolves name conflicts through
 * ManageUnicity, then writes updates and adds. ManageUnicity renames entities that break name
 * unicity and records a RenamedExisting sync message for each. SyncAnimalCategoryRuleService later
 * formats that message with the old and new names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.ServiceModel;
using Lanlavik.Progiciel.Data;

// ReSharper disable once CheckNamespace - To avoid breaking change ascendent compatibility.

namespace Lanlavik.PV.Core.List.AnimalCategory
{
  /// <summary>Exposition de la couche "SyncAnimalCategory".</summary>
  public class SyncAnimalCategoryService : SyncServiceBase, ISyncAnimalCategoryService
  {
    public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities,
          out IEnumerable deletedEntityIds, out BusinessResult businessResult)
    {
      ParameterHelper.CheckNullParameter(syncContext, "syncContext");
      
      // Holds the loaded deleted entities; only their ids are handed back to the caller.
      Common.List.AnimalCategory.AnimalCategoryCollection deletedCollection = null;
      addedEntities = null;
      updatedEntities = null;
      deletedEntityIds = null;
      
      businessResult = new BusinessResult();
      
      // One filter serves all three loads. DisplayOnlyVisibleInList is false, so categories hidden
      // from lists are still included.
      AnimalCategoryFilter animalCategoryFilter = new AnimalCategoryFilter
      {
        SyncFilter = syncContext.Parameters,
        FilterInfoLevels = FilterInfoLevels.Label,
        DisplayOnlyVisibleInList = false,
        LoadingLevel = LoadingLevel.WithEntityInfo
      };
      
      // The DAL reads the sync action from this shared static context, so it must be assigned
      // before any load. The filter and the empty id list are identical in all three calls, so
      // only SyncAction tells them apart.
      SyncSqlQueryService.CurrentSyncContext = syncContext;

      // Chargement des entités sync ajoutées
      SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.AddedElementsRetrieval;
      var animalCategoryDalService = new AnimalCategoryDalService();
      addedEntities = animalCategoryDalService.LoadAnimalCategories(animalCategoryFilter, new List<Guid>(), businessResult);
      // Copies the last added entity id from the shared context onto the context returned to the
      // caller.
      syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;

      // Chargement des entités sync mises à jour
      if (!businessResult.HasViolations())
      {
        SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.UpdatedElementsRetrieval;
        updatedEntities = animalCategoryDalService.LoadAnimalCategories(animalCategoryFilter, new List<Guid>(), businessResult);
        syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;
      }
      
      if (!businessResult.HasViolations())
      {
        SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.DeletedElementsRetrieval;
        deletedCollection = animalCategoryDalService.LoadAnimalCategories(animalCategoryFilter, new List<Guid>(), businessResult);
        // Select is deferred, so the id sequence is projected from deletedCollection only when the
        // caller enumerates it.
        deletedEntityIds = deletedCollection.Select(animalCategory => animalCategory.Id);
        syncContext.LastDeletedEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
      }
      // Returns the same syncContext that was passed in, now carrying the last-id markers.
      return syncContext;
    }

    public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities,
                                                IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
    {
      // All four collections are required, even when they are empty.
      ParameterHelper.CheckNullParameter(syncContext, "syncContext");      
      ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
      ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
      ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds"); 
      UpdateDataResult updateDataResult = new UpdateDataResult();

      businessResult = new BusinessResult();

      // Initialisation des filtres et de la collection pour la gestion des collisions de données.
      AnimalCategoryFilter animalCategoryFilter = new AnimalCategoryFilter
      {
        SyncFilter = syncContext.Parameters,
        FilterInfoLevels = FilterInfoLevels.Label
      };

        // Cast throws InvalidCastException if any element is not an AnimalCategory. Copying into
        // new collections lets the method move items between them without touching the caller's
        // sequences.
        Common.List.AnimalCategory.AnimalCategoryCollection addedCollection = new Common.List.AnimalCategory.AnimalCategoryCollection(addedEntities.Cast<Common.List.AnimalCategory.AnimalCategory>().ToList());
        Common.List.AnimalCategory.AnimalCategoryCollection updatedCollection = new Common.List.AnimalCategory.AnimalCategoryCollection(updatedEntities.Cast<Common.List.AnimalCategory.AnimalCategory>().ToList());

        // Kept as a mutable list because ids of categories that are still referenced are removed
        // from it further down.
        List<Guid> deletedCollection = deletedEntityIds.Cast<Guid>().ToList();

        List<Guid> addedCollectionIds = null;
        List<Guid> existingIdsAdded = null;
        // These ids are checked against the database later, to find "added" entities that already
        // exist.
        addedCollectionIds = addedCollection.Select(animalCategory => animalCategory.Id).ToList();
      
        // Collects entities renamed because of unicity conflicts. They are returned as
        // EntitiesToUpdate.
        var conflictUpdatedData = new List<Common.List.AnimalCategory.AnimalCategory>();

      // Traitement des données de synchro
      SyncSqlQueryService.CurrentSyncContext = syncContext;
      //traitement des suppressions
      if (businessResult.IsSuccess && deletedCollection.Any())
      {
        // Deletion uses its own result, so UsingError violations (categories still referenced
        // elsewhere) can be handled here instead of failing the whole update.
        BusinessResult deleteBusinessResult = new BusinessResult();
        var animalCategoryDalService = new AnimalCategoryDalService();
        animalCategoryDalService.DeleteAnimalCategories(animalCategoryFilter, new List<Guid>(deletedCollection), deleteBusinessResult);
        // On UsingError, the referenced categories are not deleted. Their ids come from each
        // violation's EntityRefKey["Id"]. The categories are reloaded and returned as
        // EntitiesToAdd, and their ids are dropped from deletedCollection. Only the reload result
        // is merged in this branch.
        if (deleteBusinessResult.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError) != null
            && deleteBusinessResult.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError).Any())
        {
          var animalCategoryIdsToRecreate = new List<Guid>();
          foreach (var animalCategoryViolation in deleteBusinessResult.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError))
          {
            // The cast assumes each violation stores a Guid under the "Id" key.
            animalCategoryIdsToRecreate.Add((Guid)animalCategoryViolation.EntityRefKey["Id"]);
          }

          // Get AnimalCategories to recreate.          
          BusinessResult retrieveAnimalCategoriesFromSystemBusinessResult = new BusinessResult();
          // Mettre le contexte en cours à Standard
          SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Standard;
          var animalCategoryToRecreateLoadingFilter = syncContext.Parameters;
          animalCategoryToRecreateLoadingFilter.IdsToLoad = animalCategoryIdsToRecreate;
          var animalCategoryFilterToLoadAnimalCategoriesWhileSync = new AnimalCategoryFilter
          {
            LoadingLevel = LoadingLevel.WithoutAttribute,
            FilterInfoLevels = animalCategoryFilter.FilterInfoLevels,
            SyncFilter = animalCategoryToRecreateLoadingFilter,
          };

          // The reload runs while the shared context is in Standard loading mode. The next line
          // restores Synchronization mode before any later DAL call in this method.
          var animalCategoriesToDelete = animalCategoryDalService.LoadAnimalCategories(animalCategoryFilterToLoadAnimalCategoriesWhileSync, animalCategoryIdsToRecreate, retrieveAnimalCategoriesFromSystemBusinessResult);

          SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Synchronization;
          businessResult.Merge(retrieveAnimalCategoriesFromSystemBusinessResult);
          // Example: deleted ids {A, B, C} with B still in use. deletedCollection becomes {A, C},
          // DeletedEntitiesCount is 2, and B comes back in EntitiesToAdd.
          deletedCollection.RemoveAll(item => animalCategoryIdsToRecreate.Contains(item));
          updateDataResult.EntitiesToAdd = animalCategoriesToDelete;
        }
        else
        {
          // Other delete outcomes are merged, and any violation then blocks the later steps
          // through IsSuccess.
          businessResult.Merge(deleteBusinessResult);
        }
      }

      // Gestion du cas d'ajout d'entités déjà existantes en base.
      if (businessResult.IsSuccess && addedCollectionIds != null && addedCollectionIds.Any())
      {
        var commonRuleService = new CommonRuleService();
        // Queries table PV.AnimalCategory on column Id, and returns those of the added ids that
        // are already stored.
        existingIdsAdded = commonRuleService.GetExistingIds(addedCollectionIds, "PV.AnimalCategory", "Id", connect: null, businessResult: businessResult);
      }

      // Gestion du cas d'ajout d'entités déjà existantes en base --> Modify en lieu et place d'add.
      if (existingIdsAdded != null && existingIdsAdded.Any())
      {
        // Turns adds into updates for rows that already exist. Example: added {A, B} with A
        // already stored gives updated plus A, and added {B}.
        updatedCollection.AddRange(addedCollection.Where(item => existingIdsAdded.Contains(item.Id)));
        addedCollection.RemoveAll(item => existingIdsAdded.Contains(item.Id));
      }

      // Gestion des Unicités.
      if (!syncContext.IsUpdatingConflictedData)
      {
        // Skipped when the context is already updating conflicted data. Otherwise it runs even if
        // an earlier step failed, and its violations are merged either way. Union removes
        // duplicates using the entity type's equality.
        var addAndUpdateResult = ManageUnicity(addedCollection.Union(updatedCollection));
        if (addAndUpdateResult.IsSuccess)
        {
          // Renamed entities are kept only when ManageUnicity as a whole succeeded.
          conflictUpdatedData.AddRange(addAndUpdateResult.Value);
        }
        businessResult.Merge(addAndUpdateResult);
      }

      if (businessResult.IsSuccess && updatedCollection.Any())
      {
        // Updates are written before adds, and each write happens only while no violation is
        // pending.
        AnimalCategoryDalService.UpdateAnimalCategories(new Common.List.AnimalCategory.AnimalCategoryCollection(updatedCollection), businessResult);
      }

      if (businessResult.IsSuccess && addedCollection.Any())
      {
        AnimalCategoryDalService.AddAnimalCategories(new Common.List.AnimalCategory.AnimalCategoryCollection(addedCollection), businessResult);
      }

      // The counts come from the collections as adjusted above, whether or not the writes
      // succeeded.
      updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos
      {
        AddedEntitiesCount = addedCollection.Count,
        DeletedEntitiesCount = deletedCollection.Count,
        UpdatedEntitiesCount = updatedCollection.Count
      };
      // EntitiesToUpdate holds the renamed entities. EntitiesToAdd is set only in the UsingError
      // branch of the deletion.
      updateDataResult.EntitiesToUpdate = conflictUpdatedData;
      return updateDataResult;
    }

    #region Gestion des unicités

    /// <summary>
    /// Cette méthode est appellée après la mise à jour en base des entités de synchronisation et permet de gérer si besoin les unicités.
    /// Les entités nommées avec le même nom que celles existantes sont renommées avec "_Conflict" et reviennent en tant qu'entités à update
    ///  sur le mobile.
    /// </summary>
    /// <param name="animalCategories">Les types d'animaux.</param>
    /// <returns>Les entités modifiées du fait de blocage à l'unicité.</returns>
    private static BusinessResult<List<Common.List.AnimalCategory.AnimalCategory>> ManageUnicity(IEnumerable<Common.List.AnimalCategory.AnimalCategory> animalCategories)
    {
      // Value starts as an empty list, so callers get an empty list rather than null when nothing
      // conflicts.
      BusinessResult<List<Common.List.AnimalCategory.AnimalCategory>> businessResult = new BusinessResult<List<Common.List.AnimalCategory.AnimalCategory>>
      {
        Value = new List<Common.List.AnimalCategory.AnimalCategory>()
      };

      using (DataAccessSession<SqlDataExceptionHandlerAnimalCategory> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerAnimalCategory>(businessResult))
      {
        // Checks the whole set against the database on the session's connection.
        BusinessResult localBusinessResult = AnimalCategoryRuleService.CheckUnicity(animalCategories, dataAccessSession.Connection);

        // Si des violations Unicity sont trouvées, il faut renommer "à blanc" les entités.
        if (localBusinessResult.HasViolations(BusinessErrorKindsPV.FieldRef.Unicity))
        {
          // Extracts the "Id" of each entity named in a Unicity violation.
          foreach (Guid conflictedAnimalCategoryId in new CommonRule().GetViolatedEntityIds(localBusinessResult, "Id", new[] { BusinessErrorKindsPV.FieldRef.Unicity }))
          {
            // First throws if a violated id is not in the given set.
            Common.List.AnimalCategory.AnimalCategory conflictedAnimalCategory = animalCategories.First(item => item.Id == conflictedAnimalCategoryId);

            // Captures the name before SetUnicity renames the entity, so the message can report
            // the old value.
            string oldName = conflictedAnimalCategory.Name;
            // SetUnicity receives the full set and the connection along with the entity to rename.
            businessResult.Merge(AnimalCategoryRuleService.SetUnicity(conflictedAnimalCategory, animalCategories, dataAccessSession.Connection));

            // businessResult accumulates across iterations. After one failure, later conflicts are
            // still passed to SetUnicity but are neither returned nor messaged.
            if (businessResult.IsSuccess)
            {
              businessResult.Value.Add(conflictedAnimalCategory);
              SyncAnimalCategoryRuleService syncRuleService = new SyncAnimalCategoryRuleService();
              // The RenamedExisting kind with OldValue makes GetSyncMessage format the text with
              // both the new and the old name.
              syncRuleService.AddBusinessSyncMessage(conflictedAnimalCategory,
                new SyncAnimalCategoryMessageParameters
                {
                  MessageId = "Core.List.AnimalCategory.Message.RenamedExistingAnimalCategorySyncMessage",
                  ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.RenamedExisting,
                  OldValue = oldName
                }, connect: null, businessResult: businessResult);
            }
          }
        }
      }

      return businessResult;
    }
    #endregion
  }
}
