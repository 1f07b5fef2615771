/*
 * Lookup module for growth stages that draws on LookupGrowthStageDataProvider and tells
 * referential entries apart from user data. AddUserDataEntity builds a GrowthStage from a
 * referential entry, validates it through CropRule and saves it through the input-crop service. It
 * then swaps the referential entry for the new one in the provider cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// See help on class <see cref="Lanlavik.PV.Core.List.Crop.LookupGrowthStageModule"/>
    /// </summary>
    public class LookupGrowthStageModule : LookupReferentialModule<LookupGrowthStageModule, LookupGrowthStage, LookupGrowthStageView, Guid, LookupGrowthStageFilter>
    {
        #region Protected Methods

        protected override string ViewToText(LookupGrowthStageView view)
        {
            return view.Entity.Name;
        }

        protected override IEnumerable<LookupGrowthStage> LoadEntities()
        {
            Data.BusinessResult businessResult;
            IEnumerable<LookupGrowthStage> fertiCrops = InstanceFor<LookupGrowthStageDataProvider>(LookupGrowthStageDataProvider.Description).GetEntities(Params.Entity, out businessResult);
            if (businessResult.HasViolations()) { this.ThrowBusinessResult(businessResult); }
            return fertiCrops;
        }

        protected override LookupGrowthStage KeyToEntity(Guid key)
        {
            return InstanceFor<LookupGrowthStageDataProvider>(LookupGrowthStageDataProvider.Description).GetEntity(key);
        }

        protected override bool IsReferentialEntity(LookupGrowthStage entity)
        {
            // Only the value 1 marks a referential entry; any other value counts as user data.
            return entity.IsReferential == 1;
        }

        protected override LookupGrowthStage AddUserDataEntity(LookupGrowthStage referentialEntity, out Data.BusinessResult businessResult)
        {
            businessResult = new Data.BusinessResult();
            LookupGrowthStage cacheEntity = null;
            GrowthStage growthStage = new GrowthStage();
            // Default values depend on the referential stage's Order and species, and any rule
            // violations collect in businessResult.
            new CropRule().InitializeGrowthStageDefaultValues(growthStage, referentialEntity.Order, referentialEntity.BotanicalSpeciesId, businessResult);
            growthStage.Name = referentialEntity.Name;
            // NationalId keeps the referential stage's Id, which links the user stage to its
            // source.
            growthStage.NationalId = referentialEntity.Id;
            growthStage.Code = referentialEntity.Code;
            new CropRule().CheckRequiredGrowthStageFields(growthStage, businessResult);
            // The service is called only when the initialization and required-field checks left no
            // violations.
            if (!businessResult.HasViolations())
            {
                BusinessResult businessResultAccrued = null;
                ServiceProviderHelper<IInputCropService>.Instance.AddGrowthStage(growthStage, out businessResultAccrued);
                if (!businessResultAccrued.HasViolations())
                {
                    // The cache entry is built from DeepCopy of the referential entity. It then
                    // takes growthStage.Id, as read after the add call, and IsReferential 0.
                    cacheEntity = Data.CloneableManager.DeepCopy<LookupGrowthStage>(referentialEntity);
                    cacheEntity.Id = growthStage.Id;
                    cacheEntity.IsReferential = (short)0;
                    // Removing the referential entry and adding the new one makes the user stage
                    // take its place in the cached lookup data.
                    InstanceFor<LookupGrowthStageDataProvider>(LookupGrowthStageDataProvider.Description).RemoveEntity(referentialEntity.Id);
                    InstanceFor<LookupGrowthStageDataProvider>(LookupGrowthStageDataProvider.Description).AddEntity(cacheEntity);
                }
                else
                {
                    businessResult.Merge(businessResultAccrued);
                }
            }
            // The result is null whenever validation or the save failed, and the reasons are in
            // businessResult.
            return cacheEntity;
        }
        #endregion Protected Methods

    }
}
