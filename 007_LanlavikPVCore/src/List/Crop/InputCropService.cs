using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Right;
using Lanlavik.Rights;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Core.List.Crop
{
  /// <summary>
  /// Layer Service of Crop component
  /// </summary>
  public class InputCropService : Lanlavik.ServiceModel.ServiceBase, Lanlavik.PV.Core.List.Crop.IInputCropService
  {

    /// <summary>
    /// Added a Crop object and its inter dependencies
    /// </summary>
    /// <param name="crop">Crop to be added</param>
    /// <param name="cropInfoLevels">Load levels</param>
    /// <returns>Businessresult, Value = Crop ID if success, null if not</returns>
    public Lanlavik.Data.BusinessResult<Guid?> AddCrop(Lanlavik.PV.Common.List.Crop.Crop crop, CropInfoLevels cropInfoLevels)
    {
      Lanlavik.Data.BusinessResult<Guid?> retour = new Lanlavik.Data.BusinessResult<Guid?>();
      Dictionary<Guid, Guid> varietiesIds;
      // Delegates with no variety or growth stage changes; the out dictionary of variety ids is
      // discarded here.
      Lanlavik.Data.BusinessResult<Guid?> addResult = AddCrop(crop, null, null, null, null, null, null, cropInfoLevels, out varietiesIds);
      retour.Merge(addResult);
      // Value is set explicitly after Merge, since only the crop id from the inner call is
      // returned, null when any check or the insert failed.
      retour.Value = addResult.Value;
      return retour;
    }

    /// <summary>
    /// Added a Crop object and its inter dependencies
    /// </summary>
    /// <param name="crop">Crop to be added</param>
    /// <param name="addedVarieties">List of firm food varieties or unnamed blends added</param>
    /// <param name="updatedVarieties">List of unnamed blends updated</param>
    /// <param name="deletedVarieties">List of unnamed blends removed</param>
    /// <param name="addedGrowthStages">List of growth stages added</param>
    /// <param name="updatedGrowthStages">List of growth stages updated</param>
    /// <param name="deletedGrowthStages">List of growth stages removed</param>
    /// <param name="cropInfoLevels">Load levels</param>
    /// <param name="varietiesIds">List of varieties ids : key = climateManagerId (not available in NationalVarietyId), value = climatePlusId</param>
    /// <returns>Businessresult, Value = Crop ID if success, null if not</returns>
    public Lanlavik.Data.BusinessResult<Guid?> AddCrop(Lanlavik.PV.Common.List.Crop.Crop crop, VarietyCollection addedVarieties, VarietyCollection updatedVarieties, VarietyCollection deletedVarieties, GrowthStageCollection addedGrowthStages, GrowthStageCollection updatedGrowthStages, GrowthStageCollection deletedGrowthStages, CropInfoLevels cropInfoLevels, out Dictionary<Guid, Guid> varietiesIds)
    {
      Lanlavik.Data.BusinessResult<Guid?> retour = new Lanlavik.Data.BusinessResult<Guid?>();
      varietiesIds = new Dictionary<Guid, Guid>();
      Guid? cropId = null;

      CropRuleService cropRuleService = new CropRuleService();

      // Crop unicity is checked first; if it fails, no variety or growth stage check runs and
      // nothing is written.
      cropRuleService.CheckCropUnicity(crop, retour);
      if (!retour.HasViolations())
      {
        // Variety and growth stage checks collect into a separate result, so both run and report
        // together before anything is written; it is merged into retour only on failure.
        Lanlavik.Data.BusinessResult errorList = new Lanlavik.Data.BusinessResult();
        cropRuleService.CheckVarietyUnicity(crop, deletedVarieties,updatedVarieties, addedVarieties, errorList);
        cropRuleService.CheckGrowthStageUnicity(crop,deletedGrowthStages,updatedGrowthStages, addedGrowthStages, errorList);

        if (!errorList.HasViolations())
        {
          CropDalService dalService = new CropDalService();
          CropCollection crops = new CropCollection();
          crops.Add(crop);
          Lanlavik.Data.BusinessResult<Dictionary<Guid, Guid>> bresultCrop = dalService.AddCrops(crops, new CropFilter());
          retour.Merge(bresultCrop);
          // The crop id is returned only if the DAL reports that exact id back in its dictionary,
          // so a partial insert yields a null Value.
          if (bresultCrop.Value != null)
          {
            // crop.Id must be set before the call; Id.Value throws if it is null.
            if (bresultCrop.Value.ContainsKey(crop.Id.Value))
            {
              cropId = crop.Id;
            }
          }
          // Child changes are written only when the crop insert produced no violation; their own
          // violations are merged into retour, but Value still holds the crop id.
          if (!retour.HasViolations())
          {
            if ((addedGrowthStages).IsNotNullOrEmpty())
            {
              CropDalService CropDalService = new CropDalService();
              CropDalService.AddGrowthStages(addedGrowthStages, new GrowthStageFilter(), retour);
            }
            if (updatedGrowthStages.IsNotNullOrEmpty())
            {
              CropDalService CropDalService = new CropDalService();
              // The filter takes BotanicalSpeciesId from the first updated stage, so every stage
              // in one call is expected to share that species.
              CropDalService.UpdateGrowthStages(updatedGrowthStages, new GrowthStageFilter() { BotanicalSpeciesId = updatedGrowthStages[0].BotanicalSpeciesId, DataKinds = DataKinds.Reference }, null, retour);
            }
            if (deletedGrowthStages.IsNotNullOrEmpty())
            {
              // The query is deferred; listIds.ToList() below enumerates deletedGrowthStages at
              // that point.
              IEnumerable<Guid> listIds = from item in deletedGrowthStages select item.Id;
              if (listIds.IsNotNullOrEmpty())
              {
                CropDalService CropDalService = new CropDalService();
                CropDalService.DeleteGrowthStages(listIds.ToList(), new GrowthStageFilter() { FilterInfoLevels = FilterInfoLevels.Violation }, null, retour);
              }
            }
            if (deletedVarieties.IsNotNullOrEmpty())
            {
              IEnumerable<Guid> listIds = from item in deletedVarieties select item.Id;
              if (listIds.IsNotNullOrEmpty())
              {
                CropDalService CropDalService = new CropDalService();
                // Like the other variety calls, the filter takes the species of the first element
                // and the crop's yield unit; crop.CropDescription must not be null here.
                CropDalService.DeleteVarieties(listIds.ToList(), new VarietyFilter() { CropId = crop.Id, CropUnitId = crop.CropDescription.YieldUnitId, BotanicalSpeciesId = deletedVarieties[0].BotanicalSpeciesId, FilterInfoLevels = FilterInfoLevels.Violation }, null, retour);
              }
            }
            if (addedVarieties.IsNotNullOrEmpty())
            {
              CropDalService CropDalService = new CropDalService();
              // The true argument is passed as the addSeed flag that AddVariety exposes; the
              // returned dictionary becomes the out varietiesIds, empty when no variety is added.
              varietiesIds = CropDalService.AddVarieties(addedVarieties, new VarietyFilter() { CropId = crop.Id, CropUnitId = crop.CropDescription.YieldUnitId, BotanicalSpeciesId = addedVarieties[0].BotanicalSpeciesId }, true, null, retour);
            }
            if (updatedVarieties.IsNotNullOrEmpty())
            {
              CropDalService CropDalService = new CropDalService();
              CropDalService.UpdateVarieties(updatedVarieties, new VarietyFilter() { CropId = crop.Id, CropUnitId = crop.CropDescription.YieldUnitId, BotanicalSpeciesId = updatedVarieties[0].BotanicalSpeciesId }, null, retour);
            }
          }
        }
        else
        {
          retour.Merge(errorList);
        }
      }
      retour.Value = cropId;
      return retour;
    }

    /// <summary>
    /// Add the variety <paramref name="variety"/>
    /// </summary>
    /// <param name="variety">the variety to add</param>
    /// <param name="addSeed">flag for create default seed with 1g/ha and 1g/m²</param>
    /// <param name="cropId">the crop Id</param>
    /// <param name="farmGroupId">the farm group id of the variety</param>
    /// <param name="businessResult">add result</param>
    /// <returns>Id of the new variety if success else Guid.Empty</returns>
    public Guid AddVariety(Lanlavik.PV.Common.List.Crop.Variety variety, bool addSeed, Guid cropId, Guid? farmGroupId, out Lanlavik.Data.BusinessResult businessResult)
    {
      // Check parameters
      ParameterHelper.CheckNullParameter(variety, "variety");
      businessResult = new Lanlavik.Data.BusinessResult();
      CropRuleService cropRuleService = new CropRuleService();
      // Unicity is checked against this single variety only, with no crop context.
      cropRuleService.CheckVarietyUnicity(null,  new List<Lanlavik.PV.Common.List.Crop.Variety>() { variety }, businessResult);
      if (!businessResult.HasViolations())
      {
        // creation Dal Service instance
        CropDalService cropDAL = new CropDalService();
        VarietyCollection variets = new VarietyCollection();
        variets.Add(variety);
        // call layer
        if (cropDAL.AddVarieties(variets , new VarietyFilter() { CropId = cropId, BotanicalSpeciesId = variety.BotanicalSpeciesId, FarmGroupId = farmGroupId }, addSeed, null, businessResult).ContainsKey(variety.Id))
          return variety.Id;
      }
      // Guid.Empty marks failure; details are in businessResult.
      return Guid.Empty;
    }

    /// <summary>
    /// Add the growth stage <paramref name="growthStage"/>
    /// </summary>
    /// <param name="growthStage">growthStage</param>
    /// <param name="businessResult">add result</param>
    public void AddGrowthStage(Lanlavik.PV.Common.List.Crop.GrowthStage growthStage, out Lanlavik.Data.BusinessResult businessResult)
    {
      // Check parameters
      ParameterHelper.CheckNullParameter(growthStage, "growthStage");
      businessResult = new Lanlavik.Data.BusinessResult();
      CropRuleService cropRuleService = new CropRuleService();
      cropRuleService.CheckGrowthStageUnicity(null, new List<Lanlavik.PV.Common.List.Crop.GrowthStage>() { growthStage }, businessResult);
      if (!businessResult.HasViolations())
      {
        // creation Dal Service instance
        CropDalService cropDAL = new CropDalService();
        GrowthStageCollection gsCollection = new GrowthStageCollection();
        gsCollection.Add(growthStage);
        // call layer
        cropDAL.AddGrowthStages( gsCollection , new GrowthStageFilter() , businessResult);
      }
    }

    /// <summary>
    /// Deletes the <paramref name="cropIds"/>
    /// </summary>
    /// <param name="cropIds">List of Ids of the crops to delete</param>
    /// <returns>BusinessResult of the deletion</returns>
    public Lanlavik.Data.BusinessResult DeleteCrops(List<Guid> cropIds)
    {
      Lanlavik.Data.BusinessResult retour = CropDalService.DeleteCrops(cropIds, new CropFilter());
      return retour;
    }

    /// <summary>
    /// Delete the growth stage <paramref name="growthStageIds"/>
    /// </summary>
    /// <param name="growthStageIds">Ids of the growth stages to delete</param>
    /// <param name="businessResult">delete result</param>
    public void DeleteGrowthStages(List<Guid> growthStageIds, out Lanlavik.Data.BusinessResult businessResult)
    {
      businessResult = new Lanlavik.Data.BusinessResult();
      // Deletion runs with no parent crop or species in the filter, unlike the deletions inside
      // AddCrop and UpdateCrop.
      CropDalService.DeleteGrowthStages(growthStageIds, new GrowthStageFilter() {  FilterInfoLevels = FilterInfoLevels.Violation }, null, businessResult);
    }

    /// <summary>
    /// Delete the variety <paramref name="varietyIds"/>
    /// </summary>
    /// <param name="varietyIds">Id of the variety to delete</param>
    /// <param name="businessResult">delete result</param>
    public void DeleteVarieties(List<Guid> varietyIds, out Lanlavik.Data.BusinessResult businessResult)
    {
      businessResult = new Lanlavik.Data.BusinessResult();
      // creation Dal Service instance
      CropDalService service = new CropDalService();
      // call layer
      service.DeleteVarieties(varietyIds, new VarietyFilter() { FilterInfoLevels = FilterInfoLevels.Violation }, null, businessResult);
    }

    /// <summary>
    /// Update the crop <paramref name="crop"/>
    /// </summary>
    /// <param name="crop">the crop</param>
    /// <param name="addedVarieties">List of firm food varieties or unnamed blends added</param>
    /// <param name="updatedVarieties">List of unnamed blends updated</param>
    /// <param name="deletedVarieties">List of unnamed blends removed</param>
    /// <param name="addedGrowthStages">List of growth stages added</param>
    /// <param name="updatedGrowthStages">List of growth stages updated</param>
    /// <param name="deletedGrowthStages">List of growth stages removed</param>
    /// <param name="cropInfoLevels">Load levels</param>
    /// <param name="varietiesIds">List of varieties ids : key = climateManagerId (not available in NationalVarietyId), value = climatePlusId</param>
    /// <returns>Businessresult, Value = Id of the crop if success, null else</returns>
    public Lanlavik.Data.BusinessResult<Guid?> UpdateCrop(Lanlavik.PV.Common.List.Crop.Crop crop, VarietyCollection addedVarieties, VarietyCollection updatedVarieties, VarietyCollection deletedVarieties, GrowthStageCollection addedGrowthStages, GrowthStageCollection updatedGrowthStages, GrowthStageCollection deletedGrowthStages, CropInfoLevels cropInfoLevels, out Dictionary<Guid, Guid> varietiesIds)
    {
      varietiesIds = new Dictionary<Guid, Guid>();
      Lanlavik.Data.BusinessResult<Guid?> retour = new Lanlavik.Data.BusinessResult<Guid?>();
      Guid? cropId = null;
      CropRuleService cropRuleService = new CropRuleService();
      Lanlavik.PV.Core.Harvest.HarvestRuleService harvestRuleService = new Lanlavik.PV.Core.Harvest.HarvestRuleService();

      // Reference-level checks run only when the Reference flag is set; otherwise the flow goes
      // straight to the variety and growth stage checks.
      if ((cropInfoLevels & CropInfoLevels.Reference) == CropInfoLevels.Reference)
      {
        cropRuleService.CheckCropUnicity(crop, retour);
        // Usage checks run only when the crop is unique and CatalogModificationVerification is
        // also requested.
        if (!retour.HasViolations() && ((cropInfoLevels & CropInfoLevels.CatalogModificationVerification) == CropInfoLevels.CatalogModificationVerification))
        {
          cropRuleService.CheckCropUsed(crop, retour);
          cropRuleService.CheckBotanicalSpeciesAttachmentChanged(crop, retour);
          // Rights are read into their own result, which is never merged, so a failure to load
          // functions does not block the update.
          Lanlavik.Data.BusinessResult businessResultRight = new Lanlavik.Data.BusinessResult();
          FunctionManager functionManager = Lanlavik.PV.Common.Right.ComputeRightDalService.GetFunctions(null, businessResultRight, false);
          FunctionPV _functionCrop_Read = functionManager.GetFunction("138") as FunctionPV;
          FunctionPV _functionPACCrop_Read = functionManager.GetFunction("190") as FunctionPV;
          FunctionPV _functionPACCropRules_Read = functionManager.GetFunction("205") as FunctionPV;
          if (!retour.HasViolations())
          {
            // PAC usage is checked only if the user holds modification rights on at least one of
            // the three functions; a missing function counts as no right.
            if ((_functionCrop_Read != null && _functionCrop_Read.RightType == RightType.Modification) ||
              (_functionPACCrop_Read != null && _functionPACCrop_Read.RightType == RightType.Modification) ||
              (_functionPACCropRules_Read != null && _functionPACCropRules_Read.RightType == RightType.Modification))
            {
              cropRuleService.CheckPACCropUsed(crop, retour);
            }
          }
          if (!retour.HasViolations())
          {
            harvestRuleService.CheckHarvestUsed(crop.Id.Value, null, retour);
          }
          // When no usage violation was raised, a Fatal saving error is still added to the crop,
          // so under CatalogModificationVerification this call never reaches the write below.
          if (!retour.HasViolations())
          {
            retour.EntitiesRef[crop].Violations.Add(BusinessErrorKindsPV.EntityRef.SavingError, BusinessViolationLevel.Fatal);
          }
        }
      }
      // Every earlier check writes into retour, so any violation stops all writes.
      if (!retour.HasViolations())
      {
        Lanlavik.Data.BusinessResult errorList = new Lanlavik.Data.BusinessResult();
        cropRuleService.CheckVarietyUnicity(crop, deletedVarieties, updatedVarieties, addedVarieties, errorList);
        cropRuleService.CheckGrowthStageUnicity(crop, deletedGrowthStages, updatedGrowthStages, addedGrowthStages, errorList);

        if (!errorList.HasViolations())
        {
          CropCollection crops = new CropCollection();
          crops.Add(crop);
          Lanlavik.Data.BusinessResult<Dictionary<Guid, Guid>> bresultCrop = CropDalService.UpdateCrops(crops, new CropFilter() { CropInfoLevels = cropInfoLevels });
          retour.Merge(bresultCrop);
          // Unlike AddCrop, children are written only when the crop update reports IsSuccess.
          if (bresultCrop.IsSuccess)
          {
            if (bresultCrop.Value != null)
            {
              if (bresultCrop.Value.ContainsKey(crop.Id.Value))
              {
                cropId = crop.Id;
              }
            }
            // The order differs from AddCrop: growth stages are deleted before updates and
            // additions, and varieties are deleted before being added, so a reused key can be
            // freed first.
            if (deletedGrowthStages.IsNotNullOrEmpty())
            {
              IEnumerable<Guid> listIds = from item in deletedGrowthStages select item.Id;
              if (listIds.IsNotNullOrEmpty())
              {
                CropDalService CropDalService = new CropDalService();
                CropDalService.DeleteGrowthStages(listIds.ToList(), new GrowthStageFilter() { FilterInfoLevels = FilterInfoLevels.Violation }, null, retour);
              }
            }
            if (updatedGrowthStages.IsNotNullOrEmpty())
            {
              CropDalService CropDalService = new CropDalService();
              CropDalService.UpdateGrowthStages(updatedGrowthStages, new GrowthStageFilter() { BotanicalSpeciesId = updatedGrowthStages[0].BotanicalSpeciesId, DataKinds = DataKinds.Reference }, null, retour);
            }
            if (addedGrowthStages.IsNotNullOrEmpty())
            {
              CropDalService CropDalService = new CropDalService();
              CropDalService.AddGrowthStages(addedGrowthStages, new GrowthStageFilter(), retour);
            }
            if (deletedVarieties.IsNotNullOrEmpty())
            {
              IEnumerable<Guid> listIds = from item in deletedVarieties select item.Id;
              if (listIds.IsNotNullOrEmpty())
              {
                CropDalService CropDalService = new CropDalService();
                CropDalService.DeleteVarieties(listIds.ToList(), new VarietyFilter() { CropId = crop.Id, CropUnitId = crop.CropDescription.YieldUnitId, BotanicalSpeciesId = deletedVarieties[0].BotanicalSpeciesId, FilterInfoLevels = FilterInfoLevels.Violation }, null, retour);
              }
            }
            if (addedVarieties.IsNotNullOrEmpty())
            {
              // Variety additions and updates use their own results and are merged only when they
              // hold violations, so their non-violation messages are not passed on.
              Lanlavik.Data.BusinessResult bresultVarietyAdd = new Lanlavik.Data.BusinessResult();
              CropDalService CropDalService = new CropDalService();
              varietiesIds = CropDalService.AddVarieties(addedVarieties, new VarietyFilter() { CropId = crop.Id, CropUnitId = crop.CropDescription.YieldUnitId, BotanicalSpeciesId = addedVarieties[0].BotanicalSpeciesId }, true, null, bresultVarietyAdd);
              if (bresultVarietyAdd.HasViolations())
                retour.Merge(bresultVarietyAdd);
            }
            if (updatedVarieties.IsNotNullOrEmpty())
            {
              Lanlavik.Data.BusinessResult bresultUpdateVariety = new Lanlavik.Data.BusinessResult();
              CropDalService CropDalService = new CropDalService();
              CropDalService.UpdateVarieties(updatedVarieties, new VarietyFilter() { CropId = crop.Id, CropUnitId = crop.CropDescription.YieldUnitId, BotanicalSpeciesId = updatedVarieties[0].BotanicalSpeciesId }, null, bresultUpdateVariety);
              if (bresultUpdateVariety.HasViolations())
                retour.Merge(bresultUpdateVariety);
            }
          }
        }
        else
        {
          retour.Merge(errorList);
        }
      }
      retour.Value = cropId;
      return retour;
    }

    /// <summary>
    /// Loads the crops
    /// </summary>
    /// <param name="cropFilter">Crop Filter</param>
    /// <param name="businessResult">Method Load result</param>
    /// <returns>List of Crops</returns>
    public CropCollection LoadCrops(CropFilter cropFilter, out Lanlavik.Data.BusinessResult businessResult)
    {
      businessResult = new Lanlavik.Data.BusinessResult();
      CropCollection retour = CropDalService.LoadCrops(cropFilter, null, businessResult);
      return retour;
    }

    /// <summary>
    /// Load crop export
    /// </summary>
    /// <param name="cropId">Crop Id</param>
    /// <param name="yieldUnitId">Yield Unit Id</param>
    /// <param name="residuesYieldUnitId">Residues Yield Unit Id</param>
    /// <param name="botanicalSpeciesId">Botanical Species Id</param>
    /// <returns>Crop export</returns>
    public Lanlavik.Data.BusinessResult<CropExport> LoadCropExport(Guid cropId, Guid yieldUnitId, Guid residuesYieldUnitId, Int32 botanicalSpeciesId)
    {
      Lanlavik.Data.BusinessResult<CropExport> retour;

      retour = new CropDalService().LoadCropExport(cropId, yieldUnitId, residuesYieldUnitId, botanicalSpeciesId, null, null);

      return retour;
    }

    /// <summary>
    /// Loads the growth stages
    /// </summary>
    /// <param name="botanicalSpeciesId">Botanical Species Id</param>
    /// <param name="dataKinds">Kinds of data to be loaded</param>
    /// <param name="businessResult">Method Load result</param>
    /// <returns>List of Growth Stages</returns>
    public GrowthStageCollection LoadGrowthStages(int botanicalSpeciesId, DataKinds dataKinds, out Lanlavik.Data.BusinessResult businessResult)
    {
      businessResult = new Lanlavik.Data.BusinessResult();
      GrowthStageCollection retour = new CropDalService().LoadGrowthStages(new GrowthStageFilter() { BotanicalSpeciesId = botanicalSpeciesId, DataKinds = dataKinds }, null, businessResult);
      return retour;
    }

    /// <summary>
    /// Loads the varieties
    /// </summary>
    /// <param name="botanicalSpeciesId">Botanical Species Id</param>
    /// <param name="displayOnlyVisibleInList">True to load only the varieties visible in lists</param>
    /// <param name="businessResult">Method Load result</param>
    /// <returns>List of Varieties</returns>
    public VarietyCollection LoadVarieties(int botanicalSpeciesId, bool displayOnlyVisibleInList, out Lanlavik.Data.BusinessResult businessResult)
    {
      businessResult = new Lanlavik.Data.BusinessResult();
      VarietyCollection retour = new CropDalService().LoadVarieties(new VarietyFilter() { BotanicalSpeciesId = botanicalSpeciesId, DisplayOnlyVisibleInList = displayOnlyVisibleInList }, null, businessResult);
      return retour;
    }

    /// <summary>
    /// Get image id for a crop
    /// </summary>
    /// <param name="harvestId">Id of crop</param>
    /// <param name="isReferential">True : referential (national crops)</param>
    /// <param name="br">method result</param>
    /// <returns>Id of image associated</returns>
    public Guid GetImageId(Guid harvestId, bool isReferential, out Lanlavik.Data.BusinessResult br)
    {
      br = new Lanlavik.Data.BusinessResult();
      return new CropDalService().GetImageId(harvestId, isReferential, br);
    }

    /// <summary>
    /// Gets the AttachmentKind value 
    /// </summary>
    /// <param name="cropId">Id of the crop to check</param>
    /// <returns>the AttachmentKind value of the crop</returns>
    public BusinessResult<AttachmentKind> GetAttachmentKind(Guid cropId)
    {
      BusinessResult<AttachmentKind> result = new Lanlavik.Data.BusinessResult<AttachmentKind>();
      BusinessResult br = new Lanlavik.Data.BusinessResult();
      // The DAL call fills br, which is merged so that its violations reach the caller alongside
      // the value.
      result.Value = CropDalService.GetAttachmentKind(cropId, br);
      result.Merge(br);

      return result;
    }
  }
}
