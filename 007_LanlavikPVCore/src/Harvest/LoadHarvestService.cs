/*
 * Read-only lookups over harvests and vegetal products. Each method creates the BusinessResult it
 * returns. It passes that result to the data call as the error container when the call accepts
 * one, and stores the loaded data in Value.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.Harvest.VegetalProduct;
using Lanlavik.PV.Core.Harvest.VegetalProduct;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Harvest
{
    public class LoadHarvestService : ServiceBase, ILoadHarvestService
    {
        public BusinessResult<Dictionary<Guid, List<Guid>>> GetUsedHarvests(Guid? harvestYearId, IList<Guid> farmGroupIds)
        {
            BusinessResult<Dictionary<Guid, List<Guid>>> result = new BusinessResult<Dictionary<Guid, List<Guid>>>();
            // Value takes whatever the data layer returns, even when errors were recorded in
            // result.
            result.Value = HarvestDalService.GetUsedHarvests(harvestYearId, farmGroupIds, null, result);
            return result;
        }

        public BusinessResult<List<LookupHarvest>> LoadHarvests(LookupHarvestFilter filter)
        {
            BusinessResult<List<LookupHarvest>> result = new BusinessResult<List<LookupHarvest>>();
            result.Value = HarvestDalService.Load(filter, null, result);
            return result;
        }

        /// <summary>
        /// The botanical species filter takes precedence over IdsToLoad. When neither is set, no
        /// query runs and Value is an empty list rather than null.
        /// </summary>
        public BusinessResult<List<LookupVegetalProduct>> LoadVegetalProducts(LookupVegetalProductFilter filter)
        {
            BusinessResult<List<LookupVegetalProduct>> resVegetalProducts = new BusinessResult<List<LookupVegetalProduct>>();

            if (filter.BotanicalSpeciesId.HasValue)
            {
                // Both loading branches convert the loaded entities into lookup objects.
                List<Common.Harvest.VegetalProduct.VegetalProduct> entitiesLight = new VegetalProductDAL().LoadFromBotanicalSpeciesId(filter.BotanicalSpeciesId.Value);
                resVegetalProducts.Value = VegetalProductConverter.ConvertToLookupVegetalProducts(entitiesLight);
            }
            else if (filter.IdsToLoad.Count > 0)
            {
                List<Common.Harvest.VegetalProduct.VegetalProduct> entitiesLight = new VegetalProductDAL().LoadFromIds(filter.IdsToLoad);
                resVegetalProducts.Value = VegetalProductConverter.ConvertToLookupVegetalProducts(entitiesLight);
            }
            else
            {
                resVegetalProducts.Value = new List<LookupVegetalProduct>();
            }

            return resVegetalProducts;
        }
    }
}
