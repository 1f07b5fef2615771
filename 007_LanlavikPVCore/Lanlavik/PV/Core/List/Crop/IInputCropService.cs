/*
 * Declares the crop contract, which also manages the varieties and growth stages under a crop.
 * AddCrop has a short overload and a full one which, like UpdateCrop, takes added, updated and
 * deleted collections for varieties and growth stages in one call and returns variety id pairs
 * through an out dictionary. The variety and growth stage loaders take an int botanical species
 * id, not a crop id.
 */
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
    /// Contrat du service InputCropService
    /// </summary>
    public interface IInputCropService
    {
        Lanlavik.Data.BusinessResult<Guid?> AddCrop(Lanlavik.PV.Common.List.Crop.Crop crop, CropInfoLevels cropInfoLevels);

        /// <summary>
        /// The six collections come in the fixed order added, updated, deleted, first for varieties
        /// and then for growth stages. Since only two collection types are involved, mixed-up
        /// positions still compile; varietiesIds comes back as a Guid-to-Guid map.
        /// </summary>
        Lanlavik.Data.BusinessResult<Guid?> AddCrop(Lanlavik.PV.Common.List.Crop.Crop crop, VarietyCollection addedVarieties, VarietyCollection updatedVarieties, VarietyCollection deletedVarieties, GrowthStageCollection addedGrowthStages, GrowthStageCollection updatedGrowthStages, GrowthStageCollection deletedGrowthStages, CropInfoLevels cropInfoLevels, out Dictionary<Guid, Guid> varietiesIds);

        /// <summary>
        /// Returns the new variety's Guid directly with the outcome in out businessResult;
        /// farmGroupId is nullable, so a variety can be added with no farm group.
        /// </summary>
        Guid AddVariety(Lanlavik.PV.Common.List.Crop.Variety variety, bool addSeed, Guid cropId, Guid? farmGroupId, out Lanlavik.Data.BusinessResult businessResult);

        void AddGrowthStage(Lanlavik.PV.Common.List.Crop.GrowthStage growthStage, out Lanlavik.Data.BusinessResult businessResult);

        Lanlavik.Data.BusinessResult DeleteCrops(List<Guid> cropIds);

        void DeleteGrowthStages(List<Guid> growthStageIds, out Lanlavik.Data.BusinessResult businessResult);

        void DeleteVarieties(List<Guid> varietyIds, out Lanlavik.Data.BusinessResult businessResult);

        Lanlavik.Data.BusinessResult<Guid?> UpdateCrop(Lanlavik.PV.Common.List.Crop.Crop crop, VarietyCollection addedVarieties, VarietyCollection updatedVarieties, VarietyCollection deletedVarieties, GrowthStageCollection addedGrowthStages, GrowthStageCollection updatedGrowthStages, GrowthStageCollection deletedGrowthStages, CropInfoLevels cropInfoLevels, out Dictionary<Guid, Guid> varietiesIds);

        CropCollection LoadCrops(CropFilter cropFilter, out Lanlavik.Data.BusinessResult businessResult);

        Lanlavik.Data.BusinessResult<CropExport> LoadCropExport(Guid cropId, Guid yieldUnitId, Guid residuesYieldUnitId, Int32 botanicalSpeciesId);

        GrowthStageCollection LoadGrowthStages(int botanicalSpeciesId, DataKinds dataKinds, out Lanlavik.Data.BusinessResult businessResult);

        VarietyCollection LoadVarieties(int botanicalSpeciesId, bool displayOnlyVisibleInList, out Lanlavik.Data.BusinessResult businessResult);

        Guid GetImageId(Guid harvestId, bool isReferential, out Lanlavik.Data.BusinessResult br);

        BusinessResult<AttachmentKind> GetAttachmentKind(Guid cropId);
    }
}
