#region Namespaces

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace Lanlavik.PV.Core.List.Crop
{
  /// <summary>
  /// Contains functionalities to synchronize crops.
  /// </summary>
  public class SyncCropService : SyncServiceBase, ISyncCropService
  {
    #region Methods

    /// <summary> 
    /// Loads a list of entities based on given categories (Generic Type) and SyncContext. The entities returned by this method are entities before any modifications
    /// i.e. entities that exist on server or entities that exist on local before modification while synchronizing i.e. offline mode.
    /// <para>
    /// If SyncAction is Add, all entities that satisfy the given filter would be loaded from referential.
    /// If SyncAction is Update, all entities that satisfy given filter would be loaded from local data.
    /// If SyncAction is Delete, a list of deleted entities would be loaded from local data.
    /// </para>
    /// <para>Note that EntityReferences can not be loaded using  this method because their addition and deletion are done immediately in the database.
    /// In short, Entity references are always updated specially when the database has access when offline mode.</para>
    /// </summary>
    /// <param name="syncContext">SyncContext contains all information about current synchronization process. This SyncContext can be received from server or client. To distinguish them,
    /// the SyncContext has say the sepecific action to be performed like Add, Update or Delete.</param>
    /// <param name="addedEntities">List of entities to added.</param>
    /// <param name="updatedEntities">List of entities to be updated.</param>
    /// <param name="deletedEntityIds">List of entity identifiers to be updated.</param>
    /// <param name="businessResult">An output parameter to give list of blocking violations to the caller if the business rule invoked failed, otherwise
    /// it is empty.</param>
    /// <returns>The same given SyncContext after updating the references of all entities that can not be handled like Entity references.</returns>
    public override SyncContext LoadData(SyncContext syncContext, out System.Collections.IEnumerable addedEntities, out System.Collections.IEnumerable updatedEntities, out System.Collections.IEnumerable deletedEntityIds, out Lanlavik.Data.BusinessResult businessResult)
    {
      ParameterHelper.CheckNullParameter(syncContext, "syncContext");

      CropCollection deletedEntities = null;
      addedEntities = null;
      updatedEntities = null;
      deletedEntityIds = null;
      businessResult = new BusinessResult();

      var filter = new Common.List.Crop.CropFilter
      {
        DisplayOnlyVisibleInList = false,
        FilterInfoLevels = Common.BusinessFilter.FilterInfoLevels.InformationLevel3,
        SyncFilter = syncContext.Parameters
      };

      // The DAL reads the sync state from this static, so it must be set before any LoadCrops
      // call.
      Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext = syncContext;

      // prepare entities to add
      Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext.SyncAction = Lanlavik.PV.Common.Sync.SyncAction.Add;
      // The same filter is loaded three times. Only the SyncAction on the shared
      // CurrentSyncContext changes, and it picks which set the load returns. Each later load runs
      // only while businessResult has no violations, so a failure leaves the later out values
      // null.
      addedEntities = CropDalService.LoadCrops(filter, null, businessResult);

      // prepare entities to update
      if (!businessResult.HasViolations())
      {
        Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext.SyncAction = Lanlavik.PV.Common.Sync.SyncAction.Update;
        updatedEntities = CropDalService.LoadCrops(filter, null, businessResult);
      }

      // prepare entities to delete
      if (!businessResult.HasViolations())
      {
        Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext.SyncAction = Lanlavik.PV.Common.Sync.SyncAction.Delete;
        deletedEntities = CropDalService.LoadCrops(filter, null, businessResult);
        // The selection is deferred, so the ids are read from deletedEntities whenever the caller
        // enumerates them.
        deletedEntityIds = deletedEntities.Select(crop => crop.Id);
      }

      return syncContext;
    }

    /// <summary>
    /// Updates entities and returns a summary containing a list of added entities with their corresponding added identifiers.
    /// </summary>
    /// <param name="syncContext">SyncContext contains all information about current synchronization process. This SyncContext can be received from server or client. To distinguish them,
    /// the SyncContext has say the sepecific action to be performed like Add, Update or Delete.</param>
    /// <param name="addedEntities">A List of added entities.</param>
    /// <param name="updatedEntities">A List of entities to be updated.</param>
    /// <param name="deletedEntityIds">A List of identifiers of entities to be deleted.</param>
    /// <param name="switchedEntityIds">Contains a list of entities whose identifiers had been switched in the source (mobile) side. this dictionary contains
    /// switched entity identifer as key and previous entity identifier as value</param>
    /// <param name="businessResult">An output parameter to give list of blocking violations to the caller if the business rule invoked failed, otherwise
    /// it is empty.</param>
    /// <returns>Returns a summary containing a list of added entities with their corresponding added identifiers.</returns>
    public override Lanlavik.PV.Sync.UpdateDataResult UpdateData(SyncContext syncContext, System.Collections.IEnumerable addedEntities, System.Collections.IEnumerable updatedEntities, System.Collections.IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out Lanlavik.Data.BusinessResult businessResult)
    {
      ParameterHelper.CheckNullParameter(syncContext, "syncContext");
      ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
      ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
      ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

      businessResult = new BusinessResult();
      var addedCropsResult = new BusinessResult();
      var updateDataResult = new UpdateDataResult();

      var _addedCrops = addedEntities.Cast<Lanlavik.PV.Common.List.Crop.Crop>();
      var _updatedCrops = updatedEntities.Cast<Lanlavik.PV.Common.List.Crop.Crop>();
      // The ids are copied into a list so ids whose delete was refused can be removed from it
      // later.
      var _deletedCropIds = deletedEntityIds.Cast<Guid>().ToList();

      var cropFilterForDeletion = new Common.List.Crop.CropFilter { FilterInfoLevels = Common.BusinessFilter.FilterInfoLevels.InformationLevel3 };

      // Rule Service
      var cropRuleService = new CropRuleService();

      // DalService
      var cropDalService = new CropDalService();

      // Must be set before the DAL calls below, which read the context from this static.
      Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext = syncContext;

      // Check botanical species of updated crops
      if (_updatedCrops.Any() && syncContext.DataKind == Common.DataKinds.Native)
      {
        // The botanical species check on updated crops runs only for native data. A violation
        // blocks every later delete, update and add.
        cropRuleService.CheckBotanicalSpeciesChanged(new CropCollection(_updatedCrops), businessResult);
      }

      // Delete crops with doing rules
      if (businessResult.IsSuccess)
      {
        if (_deletedCropIds.Any())
        {
          // Deletes go first. This lets crops whose delete is refused be reloaded and sent back in
          // the same pass.
          addedCropsResult = CropDalService.DeleteCrops(new List<Guid>(_deletedCropIds), cropFilterForDeletion);
        }
      }

      var cropsToAdd = new List<Guid>();

      // A delete refused with an EntityRef.UsingError means the crop is still referenced. Such a
      // crop is dropped from the delete count and sent back to the device so it can recreate it
      // there. Any other violation from the delete is passed to businessResult and stops the sync.
      if (addedCropsResult.HasViolations())
      {
        foreach (var v in addedCropsResult.AllViolations(Lanlavik.Data.BusinessErrorKindsPV.EntityRef.UsingError))
        {
          cropsToAdd.Add((Guid)v.EntityRefKey["Id"]);
          _deletedCropIds.Remove((Guid)v.EntityRefKey["Id"]);
        }

        if (addedCropsResult.AllViolationsExcept(Lanlavik.Data.BusinessErrorKindsPV.EntityRef.UsingError).Count > 0)
        {
          businessResult.Merge(addedCropsResult);
        }

        addedCropsResult.Violations.Clear();

        var syncFilter = syncContext.Parameters;
        // This changes syncContext.Parameters itself, so IdsToLoad stays set on the caller's
        // context after this method returns.
        syncFilter.IdsToLoad = cropsToAdd;

        var filter = new Lanlavik.PV.Common.List.Crop.CropFilter { FilterInfoLevels = Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.InformationLevel3, LoadingLevel = Lanlavik.PV.Common.LoadingLevel.AllParameters, SyncFilter = syncFilter, LoadAspect = true };

        // SyncAction.None with server loading mode loads the crops as they exist now, not as a
        // sync delta. The mode is set back to Client once the crops are built.
        syncContext.SyncAction = Lanlavik.PV.Common.Sync.SyncAction.None;
        syncContext.LoadingMode = Lanlavik.PV.Common.Sync.LoadingMode.Server;

        // Violations from this reload do go into businessResult, so a failed reload blocks the
        // updates and adds below.
        var crops = CropDalService.LoadCrops(filter, null, businessResult);
        if (crops != null && crops.Count > 0)
        {
          var growthStageFilter = new Common.List.Crop.GrowthStageFilter();
          var varietyFilter = new Common.List.Crop.VarietyFilter();

          foreach (var crop in crops)
          {
            growthStageFilter.BotanicalSpeciesId = crop.CropDescription.BotanicalSpecies.Id;
            growthStageFilter.DataKinds = Common.DataKinds.Referential;
            growthStageFilter.FilterInfoLevels = Common.BusinessFilter.FilterInfoLevels.InformationLevel3;
            // Lookup violations go into addedCropsResult, which is never merged into
            // businessResult. A failed growth stage or variety lookup therefore leaves the crop
            // without that list and does not fail the sync.
            var growthStages = cropDalService.LoadGrowthStages(growthStageFilter, null, addedCropsResult);
            if (growthStages != null && growthStages.Count > 0)
            {
              crop.GrowthStages = new GrowthStageCollection(growthStages);
            }

            varietyFilter.BotanicalSpeciesId = crop.CropDescription.BotanicalSpecies.Id;
            varietyFilter.FilterInfoLevels = Common.BusinessFilter.FilterInfoLevels.InformationLevel3;
            varietyFilter.LoadFromReferential = false;
            var varieties = cropDalService.LoadVarieties(varietyFilter, null, addedCropsResult);
            if (varieties != null && varieties.Count > 0)
            {
              crop.Varieties = new VarietyCollection(varieties);
            }
          }
        }

        updateDataResult.EntitiesToAdd = crops;

        syncContext.LoadingMode = Lanlavik.PV.Common.Sync.LoadingMode.Client;
      }

      var cropsToUpdate = new CropCollection(_updatedCrops);

      var cropsToAddTest = new CropCollection();

      var commonRuleService = new Lanlavik.PV.Common.CommonRuleService();

      // This gets the ids among the added crops that already exist in the PV.Crop table.
      var addedCropIds = commonRuleService.GetExistingIds<Guid>(_addedCrops.Select(item => item.Id.Value).ToList(), "PV.Crop", "CropId", null, businessResult);

      // Traitement Ajout des crops et mise à jour
      // Récupérer la liste des ids créés
      if (addedCropIds.IsNotNullOrEmpty())
      {
        // Added crops whose ids already exist in PV.Crop are moved to the update set, so a resent
        // add becomes an update. The rest stay as new crops.
        foreach (var crop in new CropCollection(_addedCrops))
        {
          if (addedCropIds.Contains(crop.Id.Value))
          {
            cropsToUpdate.Add(crop);
          }
          else
          {
            cropsToAddTest.Add(crop);
          }
        }
      }
      else
      {
        cropsToAddTest = new CropCollection(_addedCrops);
      }

      if (syncContext.DataKind != Common.DataKinds.Native)
      {
        //Vérification de besoin FertiCalc pour les Crops dans la production
        foreach (var crop in cropsToUpdate)
        {
          // Each call replaces addedCropsResult. Only merging into businessResult keeps every
          // crop's outcome.
          addedCropsResult = cropRuleService.CheckFertiCalcNeedForCrop(crop);
          businessResult.Merge(addedCropsResult);
        }
      }

      // Update crops
      if (businessResult.IsSuccess && cropsToUpdate.Any())
      {
        var updateCropsResult = CropDalService.UpdateCrops(cropsToUpdate, cropFilterForDeletion);
        businessResult.Merge(updateCropsResult);
      }

      // Add crops with doing rules
      if (businessResult.IsSuccess)
      {
        if (cropsToAddTest.Any())
        {
          // Non-native crops are added one at a time, so the growth stages and varieties of each
          // one can be checked against its botanical species. Native crops go in as one batch.
          if (syncContext.DataKind != Common.DataKinds.Native)
          {
            foreach (var crop in cropsToAddTest)
            {
              var addCropsResult = cropDalService.AddCrops(new CropCollection { crop }, cropFilterForDeletion);
              businessResult.Merge(addCropsResult);

              // A failed add returns at once. Crops already added in this loop stay added, and the
              // summary is never filled in, so SynchronizedElementsInfos is left unset on this
              // path.
              if (!businessResult.IsSuccess)
              {
                return updateDataResult;
              }

              var growthStagesBusinessResult = new BusinessResult();
              var varietiesBusinessResult = new BusinessResult();

              // Growth stages and varieties sent with a crop are stored only when its botanical
              // species has none yet, and only when the check itself succeeded. A species that
              // already has them keeps the stored ones.
              if (!cropRuleService.IsBotanicalSpeciesHasGrowthStages(crop.CropDescription.BotanicalSpecies.Id, growthStagesBusinessResult))
              {
                if (growthStagesBusinessResult.IsSuccess && crop.GrowthStages != null && crop.GrowthStages.Count > 0)
                {
                  cropDalService.AddGrowthStages(crop.GrowthStages, new Common.List.Crop.GrowthStageFilter { FilterInfoLevels = Common.BusinessFilter.FilterInfoLevels.InformationLevel3 }, addedCropsResult);
                }
              }

              if (!cropRuleService.IsBotanicalSpeciesHasVarieties(crop.CropDescription.BotanicalSpecies.Id, varietiesBusinessResult))
              {
                if (varietiesBusinessResult.IsSuccess && crop.Varieties != null && crop.Varieties.Count > 0)
                {
                  cropDalService.AddVarieties(crop.Varieties, new VarietyFilter
                                                              {
                                                                FilterInfoLevels = Common.BusinessFilter.FilterInfoLevels.InformationLevel3
                                                              }, true, null, addedCropsResult);
                }
              }
            }
          }
          else
          {
            var addCropResult = cropDalService.AddCrops(cropsToAddTest, cropFilterForDeletion);
            businessResult.Merge(addCropResult);
          }
        }
      }

      // Create summary report
      updateDataResult.SynchronizedElementsInfos = new Lanlavik.PV.Sync.SynchronizedElementsInfos();
      // These counts are what was planned, not what succeeded. When businessResult fails, the
      // updates and adds are skipped but still counted here.
      updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = cropsToAddTest.Count;
      // Crops returned to the device were taken out of _deletedCropIds, so this counts only
      // deletions that went through.
      updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = _deletedCropIds.Count;
      updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = cropsToUpdate.Count;

      return updateDataResult;
    }

    #endregion
  }
}
