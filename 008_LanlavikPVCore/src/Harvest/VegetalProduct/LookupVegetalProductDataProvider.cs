/*
 * Supplies vegetal product lookup entries keyed by short, loaded through the harvest load service
 * and cached per query for the application. The static constructor sets up that cache and the
 * filter comparison it uses to decide when a cached result can be reused. Loaded values are
 * returned sorted by name.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Harvest.VegetalProduct;
using Lanlavik.ServiceModel;
using System.Linq;
using Lanlavik.PV.Common.List.Unit;

namespace Lanlavik.PV.Core.Harvest.VegetalProduct
{
    public sealed class LookupVegetalProductDataProvider : PV.Common.DataProvider.QueryPVDataProviderBase<LookupVegetalProductDataProvider, short, LookupVegetalProduct, LookupVegetalProductFilter>
    {
        /// <summary>
        /// Date de création : 13/04/2016
        /// </summary>
        static LookupVegetalProductDataProvider()
        {
            Description.QueryCacheDescription = new QueryCacheDescription<short, LookupVegetalProduct, LookupVegetalProductFilter>(ObjectScope.Application);
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescriptionAreEqualsEvent;

        }
        /// <summary>
        ///  Date de création : 15/05/2012
        /// </summary>
        /// <param name="publicQuery"></param>
        /// <param name="cachedQuery"></param>
        /// <returns></returns>
        private static bool QueryCacheDescriptionAreEqualsEvent(LookupVegetalProductFilter publicQuery, LookupVegetalProductFilter cachedQuery)
        {
            if (AreEqualsEvent(publicQuery, cachedQuery))
            {
                // A cached list is reused only when the base comparison matches and the botanical
                // species id is also equal, so filters for two different species never share a
                // result.
                if (publicQuery.BotanicalSpeciesId == cachedQuery.BotanicalSpeciesId)
                {
                    return true;
                }
            }
            return false;
        }

        protected override System.Collections.Generic.IEnumerable<LookupVegetalProduct> LoadData(LookupVegetalProductFilter query, out Lanlavik.Data.BusinessResult businessResult)
        {
            var bgr = ServiceProviderHelper<ILoadHarvestService>.Instance.LoadVegetalProducts(query);
            // The service's business result is passed back unchanged for the caller to inspect,
            // and its value is returned whether or not it holds violations.
            businessResult = bgr;
            return bgr.Value;
        }


        protected override System.Collections.Generic.IEnumerable<LookupVegetalProduct> GetDisplayableEntities(System.Collections.Generic.IEnumerable<LookupVegetalProduct> values, LookupVegetalProductFilter parameters)
        {
            return values.OrderBy(item => item.Name);
        }

      
    }
}
