/*
 * Prefetches the lookup entities that a collection of crops refers to. It also works out which
 * parts of the current crop changed, sends fertilizing data updates, and refreshes a crop's OFAG
 * and norm crop links. Each InitializeLookup method gathers the distinct, set keys from every
 * crop's CropDescription into a HashSet. It asks the LoadingListManager to load those entities at
 * SIMPLE level only when at least one key was found. CalculateCropInfoLevel and UpdateFertiData
 * read instance fields that record earlier changes, so their results depend on what has set those
 * fields before the call.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Resources;
using Lanlavik.PV.Contracts;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.List.Crop.InputCrop;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Lanlavik.PV.Core.List.Crop
{
    public partial class InputCropModule : PVModule<Common.List.Crop.Crop, CropView>
    {

        /// <summary>
        /// View property registered under the name CropDescriptionIsVisibleRightType, whose value
        /// starts as RightType.GRANTED_READONLY until something assigns it.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Common.List.Crop.Crop>>.ViewValueProperty<InputCropModule, RightType> CropDescriptionIsVisibleRightTypeProperty =
            new ViewBase<ListOfEntities<Common.List.Crop.Crop>>.ViewValueProperty<InputCropModule, RightType>(nameof(CropDescriptionIsVisibleRightType), RightType.GRANTED_READONLY);

        private static void InitializeLookupPACSpecification(Common.List.Crop.CropCollection crops, LoadingListManager loadingManager)
        {
            // The HashSet removes duplicates, so crops with PAC specification ids A, A and B
            // produce the set {A, B}, and each id is requested once. Crops whose id is null or
            // empty are skipped before .Value is read.
            HashSet<Guid> pacSpecificationIds = new HashSet<Guid>(from crop in crops where !GuidHelper.IsNullOrEmpty(crop.CropDescription.PACSpecificationId) select crop.CropDescription.PACSpecificationId.Value);

            // With an empty crop collection, or no crop carrying an id, no load request is issued
            // at all.
            if (pacSpecificationIds.Any())
            {
                loadingManager.GetEntities(new LookupPACSpecificationFilter
                {
                    IdsToLoad = pacSpecificationIds,
                    LoadingLevel = LoadingLevel.SIMPLE
                });
            }
        }

        /// <summary>
        /// Works like the PAC specification prefetch, but the ferti crop id is read directly
        /// without .Value.
        /// </summary>
        private static void InitializeLookupFertiCrop(Common.List.Crop.CropCollection crops, LoadingListManager loadingManager)
        {
            HashSet<Guid> fertiCropIds = new HashSet<Guid>(from crop in crops where !GuidHelper.IsNullOrEmpty(crop.CropDescription.FertiCropId) select crop.CropDescription.FertiCropId);

            if (fertiCropIds.Any())
            {
                // Unlike the PAC specification request, this filter also limits loading to
                // NATIONAL data kinds.
                loadingManager.GetEntities(new LookupFertiCropFilter
                {
                    IdsToLoad = fertiCropIds,
                    LoadingLevel = LoadingLevel.SIMPLE,
                    DataKinds = DataKinds.NATIONAL
                });
            }
        }

        private static void InitializeLookupEDISpeciesQualifier(Common.List.Crop.CropCollection crops, LoadingListManager loadingManager)
        {
            // The default string comparer is ordinal, so codes that differ only in letter case
            // stay as separate entries.
            HashSet<string> speciesQualifierCodes = new HashSet<string>(from crop in crops where !String.IsNullOrEmpty(crop.CropDescription.SpeciesQualifierCode) select crop.CropDescription.SpeciesQualifierCode);

            if (speciesQualifierCodes.Any())
            {
                loadingManager.GetEntities(new LookupEDISpeciesQualifierFilter
                {
                    IdsToLoad = speciesQualifierCodes,
                    LoadingLevel = LoadingLevel.SIMPLE
                });
            }
        }

        /// <summary>
        /// This is an instance method because the info levels it requests depend on the
        /// _canManageUpdateFertiData field.
        /// </summary>
        private void InitializeLookupCrop(Common.List.Crop.CropCollection crops, LoadingListManager loadingManager)
        {
            HashSet<Guid> cropIds = new HashSet<Guid>(from crop in crops where !GuidHelper.IsNullOrEmpty(crop.CropDescription.NationalId) select crop.CropDescription.NationalId);

            if (cropIds.Any())
            {
                // When the field is true, NORM is added to OFAG_PERCODE, so norm information is
                // loaded together with the national crops. Otherwise only OFAG_PERCODE is
                // requested.
                if (_canManageUpdateFertiData)
                {
                    loadingManager.GetEntities(new LookupCropFilter
                    {
                        IdsToLoad = cropIds,
                        DataKinds = DataKinds.NATIONAL,
                        LoadingLevel = LoadingLevel.SIMPLE,
                        CropInfoLevels = LookupCropInfoLevels.OFAG_PERCODE | LookupCropInfoLevels.NORM
                    });
                }
                else
                {
                    loadingManager.GetEntities(new LookupCropFilter
                    {
                        IdsToLoad = cropIds,
                        DataKinds = DataKinds.NATIONAL,
                        LoadingLevel = LoadingLevel.SIMPLE,
                        CropInfoLevels = LookupCropInfoLevels.OFAG_PERCODE
                    });
                }
            }
        }

        private static void InitializeLookupBotanicalSpecies(Common.List.Crop.CropCollection crops, LoadingListManager loadingManager)
        {
            // Botanical species ids of zero or below count as unset. For example, ids 0, 5 and 5
            // produce the set {5}.
            HashSet<Int32> botanicalSpeciesIds = new HashSet<Int32>(from crop in crops where crop.CropDescription.BotanicalSpecies.Id > 0 select crop.CropDescription.BotanicalSpecies.Id);

            if (botanicalSpeciesIds.Any())
            {
                loadingManager.GetEntities(new LookupBotanicalSpeciesFilter
                {
                    IdsToLoad = botanicalSpeciesIds,
                    LoadingLevel = LoadingLevel.SIMPLE
                });
            }
        }

        private static void InitializeLookupOFAGCrop(Common.List.Crop.CropCollection crops, LoadingListManager loadingManager)
        {
            // The OFAG crop id is nullable, so a plain null check filters out crops that have no
            // OFAG crop.
            var ofagCropIds = new HashSet<Guid>(from crop in crops where crop.CropDescription.OFAGCropId != null select crop.CropDescription.OFAGCropId.Value);

            if (ofagCropIds.Any())
            {
                loadingManager.GetEntities(new LookupOFAGCropFilter
                {
                    IdsToLoad = ofagCropIds,
                    LoadingLevel = LoadingLevel.SIMPLE
                });
            }
        }

        private static void InitializeLookupNormCrop(Common.List.Crop.CropCollection crops, LoadingListManager loadingManager)
        {
            var normCropIds = new HashSet<Guid>(from crop in crops where crop.CropDescription.NormCropId != null select crop.CropDescription.NormCropId.Value);
            
            if (normCropIds.Any())
            {
                loadingManager.GetEntities(new LookupNormCropFilter
                {
                    IdsToLoad = normCropIds,
                    LoadingLevel = LoadingLevel.SIMPLE
                });
            }
        }

        /// <summary>
        /// Builds a bitwise combination of changed parts for the current item by ORing in one flag
        /// per detected change. It returns NONE when there is no current item. For example, a
        /// changed crop name plus modified varieties yields CROP_NAME | VARIETIES.
        /// </summary>
        public CropInfoLevels CalculateCropInfoLevel()
        {
            CropInfoLevels cropInfoLevels = CropInfoLevels.NONE;

            if (CurrentItems.CurrentItem != null)
            {
                if (_hasCropNameChanged)
                {
                    cropInfoLevels |= CropInfoLevels.CROP_NAME;
                }

                if (_hasPACCropIdChanged)
                {
                    cropInfoLevels |= CropInfoLevels.PAC_CROP_ID;
                }

                // A modification to either the crop description or the CuadernoInfo sets the same
                // NAMES flag.
                if (CurrentItems.CurrentItem.CropDescription.IsModified || CurrentItems.CurrentItem.CuadernoInfo.IsModified)
                {
                    cropInfoLevels |= CropInfoLevels.NAMES;
                }

                // The entity's GrowthStages is checked for null before the view's GrowthStages is
                // asked whether it was modified.
                if (CurrentItems.CurrentItem.Entity.GrowthStages != null && CurrentItems.CurrentItem.GrowthStages.IsModified)
                {
                    cropInfoLevels |= CropInfoLevels.GROWTH_STAGES;
                }

                if (CurrentItems.CurrentItem.Entity.Varieties != null && CurrentItems.CurrentItem.Varieties.IsModified)
                {
                    cropInfoLevels |= CropInfoLevels.VARIETIES;
                }

                // A botanical species change counts only when the national id also differs from
                // the value stored in _oldCropNationalId.
                if (CurrentItems.CurrentItem.CropDescription.BotanicalSpecies.IsModified && CurrentItems.CurrentItem.CropDescription.NationalId != _oldCropNationalId)
                {
                    cropInfoLevels |= CropInfoLevels.BOTANICAL_SPECIES;
                }

                // A change to either the OFAG crop id or the norm crop id adds the single combined
                // OFAG_PERCODE_NORM flag.
                cropInfoLevels = (_hasOFAGCropIdChanged || _hasNormCropIdChanged) ? cropInfoLevels | CropInfoLevels.OFAG_PERCODE_NORM : cropInfoLevels;
                

                // When CropExport is null, EXPORTS is never set. Residues and MeadowExports are
                // each null-checked before their IsModified is read.
                if (CurrentItems.CurrentItem.CropExport != null)
                {
                    if (CurrentItems.CurrentItem.CropExport.IsModified || (CurrentItems.CurrentItem.CropExport.Residues != null && CurrentItems.CurrentItem.CropExport.Residues.IsModified) ||
                        (CurrentItems.CurrentItem.CropExport.MeadowExports != null && CurrentItems.CurrentItem.CropExport.MeadowExports.IsModified))
                    {
                        cropInfoLevels |= CropInfoLevels.EXPORTS;
                    }
                }
            }

            return cropInfoLevels;
        }

        /// <summary>
        /// Sends the crop, variety and growth stage ids collected in the three change fields to
        /// FertilizingManager. Each list is deduplicated and included only when it is non-null and
        /// non-empty.
        /// </summary>
        public void UpdateFertiData()
        {
            UpdateFertiDataParams updateFertiDataParams = new UpdateFertiDataParams();
            BusinessResult businessResult = new BusinessResult();

            Boolean cropIdsToUpdate = false;
            Boolean varietyIdsToUpdate = false;
            Boolean growthStageIdsToUpdate = false;

            updateFertiDataParams.IsSyncContext = false;

            if (_cropIdsWithFertiAssociationChange != null && _cropIdsWithFertiAssociationChange.Any())
            {
                // Distinct removes repeated ids, so a list of a, b, a is sent as a and b.
                updateFertiDataParams.CropIds = _cropIdsWithFertiAssociationChange.Distinct().ToList();
                cropIdsToUpdate = true;
            }

            if (_varietyIdsWithNationalAssociationChange != null && _varietyIdsWithNationalAssociationChange.Any())
            {
                updateFertiDataParams.VarietyIds = _varietyIdsWithNationalAssociationChange.Distinct().ToList();
                varietyIdsToUpdate = true;
            }

            if (_growthStageIdsWithNationalAssociationChange != null && _growthStageIdsWithNationalAssociationChange.Any())
            {
                updateFertiDataParams.GrowthStageIds = _growthStageIdsWithNationalAssociationChange.Distinct().ToList();
                growthStageIdsToUpdate = true;
            }

            // When all three lists are null or empty, FertilizingManager is not called.
            if (cropIdsToUpdate || varietyIdsToUpdate || growthStageIdsToUpdate)
            {
                FertilizingManager.UpdateFertiData(updateFertiDataParams, true, businessResult);
            }

            // CheckBusinessResult runs only when the result reports failure.
            if (!businessResult.IsSuccess)
            {
                CheckBusinessResult(businessResult);
            }
        }

        /// <summary>
        /// Queries the OFAG crops and then the norm crops that match the description's national id,
        /// both at VALIDATION level with NATIONAL data. Each link is set only when exactly one
        /// match exists. Zero or several matches clear that link to null.
        /// </summary>
        private void UpdatePERCropAssociations(CropDescriptionView cropDescriptionView)
        {
            LookupOFAGCropFilter ofagCropFilter = new LookupOFAGCropFilter() { LoadingLevel = LoadingLevel.VALIDATION, DataKinds = DataKinds.NATIONAL, CropId = cropDescriptionView.NationalId };
            BusinessResult<System.Collections.Generic.IEnumerable<LookupOFAGCrop>> ofagResponse = InstanceFor<LookupOFAGCropDataProvider>().GetEntities(ofagCropFilter);
            // The response is checked before its Value is enumerated below.
            CheckBusinessResult(ofagResponse);

            // Edit mode is started on the description view before the OFAG crop id is assigned.
            cropDescriptionView.BeginEdit();

            // Count() enumerates the whole result. Two matching OFAG crops therefore fall through
            // to the null branch rather than picking the first one.
            if (ofagResponse.Value.Count() == 1)
            {
                cropDescriptionView.OFAGCropId = ofagResponse.Value.First().Id;
            }
            else
            {
                cropDescriptionView.OFAGCropId = null;
            }

            LookupNormCropFilter lookupNormCropFilter = new LookupNormCropFilter() { LoadingLevel = LoadingLevel.VALIDATION, DataKinds = DataKinds.NATIONAL, CropId = cropDescriptionView.NationalId };
            BusinessResult<System.Collections.Generic.IEnumerable<LookupNormCrop>> normResponse = InstanceFor<LookupNormCropDataProvider>().GetEntities(lookupNormCropFilter);
            CheckBusinessResult(normResponse);

            // BeginEdit is called again before the norm crop id is assigned, after the norm
            // response has been checked.
            cropDescriptionView.BeginEdit();

            if (normResponse.Value.Count() == 1)
            {
                cropDescriptionView.NormCropId = normResponse.Value.First().Id;
            }
            else
            {
                cropDescriptionView.NormCropId = null;
            }
        }

        /// <summary>
        /// Matches a crop other than the current one that has the same botanical species id and a
        /// non-null GrowthStages. It dereferences CurrentItems.CurrentItem, so a current item must
        /// exist before this is called.
        /// </summary>
        private bool IsOtherCropOfSameSpeciesWithGrowthStages(CropView crop)
        {
            return crop.CropDescription.BotanicalSpecies.Id == CurrentItems.CurrentItem.CropDescription.BotanicalSpecies.Id
                && crop.Id != CurrentItems.CurrentItem.Id
                && crop.GrowthStages != null;
        }

        /// <summary>
        /// Applies the same test as the growth stage predicate, but requires a non-null Varieties
        /// instead, and it also needs a current item.
        /// </summary>
        private bool IsOtherCropOfSameSpeciesWithVarieties(CropView crop)
        {
            return crop.CropDescription.BotanicalSpecies.Id == CurrentItems.CurrentItem.CropDescription.BotanicalSpecies.Id
                && crop.Id != CurrentItems.CurrentItem.Id
                && crop.Varieties != null;
        }
    }
}
