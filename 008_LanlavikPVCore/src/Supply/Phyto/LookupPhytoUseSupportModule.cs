/*
 * Runs the phyto-use support lookup on the shared referential lookup base, reading entities
 * through the global LookupPhytoUseSupportDataProvider instance. Loading raises the business
 * result when it holds violations, and a view's text is the entity name. Adding user data turns a
 * referential crop support into a personal crop: it copies the referential crop's description,
 * clones its aspect when there is one, checks the required fields, saves the crop through the crop
 * service, and then swaps the referential support for a personal one in the provider. Supports of
 * any other kind give null.
 */
using System;
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Supply;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Rights;
using PVMapRepright = Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    public class LookupPhytoUseSupportModule : LookupReferentialModule<LookupPhytoUseSupportModule, LookupPhytoUseSupport, LookupPhytoUseSupportView, Guid, LookupPhytoUseSupportFilter>
    {
        protected override IEnumerable<LookupPhytoUseSupport> LoadEntities()
        {
            BusinessResult businessResult;
            var result = InstanceFor<LookupPhytoUseSupportDataProvider>(LookupPhytoUseSupportDataProvider.ContextDescription)
                           .GetEntities(Params.Entity, out businessResult);

            // ThrowBusinessResult is reached only when violations exist; otherwise the loaded
            // entities are returned unchanged.
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }

            return result;
        }

        protected override string ViewToText(LookupPhytoUseSupportView view)
        {
            return view.Entity.Name;
        }

        /// <summary>
        /// Resolves the key through the same global provider instance used for loading, so both
        /// paths see the same entities.
        /// </summary>
        protected override LookupPhytoUseSupport KeyToEntity(Guid key)
        {
            return InstanceFor<LookupPhytoUseSupportDataProvider>(LookupPhytoUseSupportDataProvider.ContextDescription)
                .GetEntity(key);
        }

        protected override LookupPhytoUseSupport AddUserDataEntity(LookupPhytoUseSupport referentialEntity, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // Stays null for every non-crop kind and whenever the check or the save reports
            // violations, so callers must handle a null result.
            LookupPhytoUseSupport newSupport = null;

            if (referentialEntity.PhytoUseSupportKind == PhytoUseSupportKinds.Crop)
            {
                var cropIds = new HashSet<Guid> { referentialEntity.Id };
                var filter = new LookupCropFilter
                {
                    LoadingLevel = LoadingLevel.Parcelary,
                    DataKinds = DataKinds.ReferentialData,
                    IdsToLoad = cropIds,
                    CropInfoLevels = LookupCropInfoLevels.ReadOnly
                };
                // The loaded list is discarded; this load runs before GetEntity reads the crop by
                // the support's own id. Its business result becomes the one the field check adds
                // to.
                InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).GetEntities(filter, out businessResult);

                var crop = InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).GetEntity(referentialEntity.Id);

                // The personal crop starts from defaults, then copies species, image, perennial
                // flag, name and units from the referential crop; NationalId links back to the
                // referential support's id.
                var personalCrop = new Common.List.Crop.Crop();
                CropRule.InitializeCropDefaultValues(personalCrop);
                personalCrop.CropDescription.BotanicalSpecies.Id = crop.BotanicalSpeciesId;
                personalCrop.CropDescription.BotanicalSpecies.Name = crop.BotanicalSpeciesName;
                personalCrop.CropDescription.BotanicalSpecies.UnitId = crop.BotanicalSpeciesUnitId;
                personalCrop.CropDescription.ImageId = crop.ImageId;
                personalCrop.CropDescription.IsPerennial = crop.IsPerennial;
                personalCrop.CropDescription.IsVisible = (short)DataCommonHelper.VisibilityFlag.Visible;
                personalCrop.CropDescription.Name = crop.Name;
                personalCrop.CropDescription.NationalId = referentialEntity.Id;
                personalCrop.CropDescription.YieldUnitId = crop.YieldUnitId;

                // An aspect is only looked up when the referential support carries one.
                var aspect = referentialEntity.AspectId.HasValue ? InstanceFor<AspectDataProvider>(AspectDataProvider.ContextDescription).AspectFromId(referentialEntity.AspectId.Value, true) : null;
                if (aspect != null)
                {
                    // The aspect tree is cloned, stripped of measure range positions and added to
                    // the aspect provider, so the personal crop holds its own copy rather than the
                    // referential aspect.
                    var personalAspect = aspect.ParentAggregateProperty.CloneTree(aspect);
                    PropertyAggregateHelper.RemoveMeasureRangePositions(personalAspect);
                    InstanceFor<AspectDataProvider>(AspectDataProvider.ContextDescription).Add(personalAspect);
                    personalCrop.CropDescription.Aspect = personalAspect;
                }

                // Checks the required fields against the function fetched with code "13"; any
                // violation it records skips the save.
                new CropRule().CheckRequiredCropFields(personalCrop, FunctionManager.Instance.GetFunction("13"), businessResult);
                if (!businessResult.HasViolations())
                {
                    var result = ServiceProviderHelper<Core.List.Crop.IInputCropService>.Instance.AddCrop(personalCrop, CropInfoLevels.ReadOnly);

                    // The save returns its own result; on failure it is merged into businessResult
                    // and newSupport stays null.
                    if (!result.HasViolations())
                    {
                        //Replace the referential phytoUseSupport by the personal one
                        newSupport = new LookupPhytoUseSupport();
                        newSupport.Id = personalCrop.Id.Value;
                        newSupport.IsReferential = (short)DataCommonHelper.ReferentialFlag.Personal;
                        newSupport.Name = personalCrop.CropDescription.Name;
                        newSupport.PhytoUseSupportKind = PhytoUseSupportKinds.Crop;

                        // Removing the referential entry before adding the personal one leaves the
                        // provider with a single support for this crop, not both.
                        InstanceFor<LookupPhytoUseSupportDataProvider>(LookupPhytoUseSupportDataProvider.ContextDescription)
                            .RemoveEntity(referentialEntity.Id);
                        InstanceFor<LookupPhytoUseSupportDataProvider>(LookupPhytoUseSupportDataProvider.ContextDescription)
                            .AddEntity(newSupport);
                    }
                    else
                    {
                        businessResult.Merge(result);
                    }
                }
            }

            return newSupport;
        }

        /// <summary>
        /// Only the referential flag value counts; any other short value, personal included, is
        /// treated as not referential.
        /// </summary>
        protected override bool IsReferentialEntity(LookupPhytoUseSupport entity)
        {
            return entity.IsReferential == (short)DataCommonHelper.ReferentialFlag.Referential;
        }
    }
}
