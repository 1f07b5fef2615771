using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.List.Crop;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// The Farmstar varieties (the decision tool's varieties of a botanical species, with the product's variety they
    /// match), loaded by the list service and cached per filter: the species and the ids asked for.
    /// </summary>
    public sealed class LookupFarmstarVarietyDataProvider : QueryPVDataProviderBase<LookupFarmstarVarietyDataProvider, int, LookupFarmstarVariety, LookupFarmstarVarietyFilter>
    {
        static LookupFarmstarVarietyDataProvider()
        {
            Description.QueryCacheDescription = new QueryCacheDescription<int, LookupFarmstarVariety, LookupFarmstarVarietyFilter>();
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        /// <summary>Two filters share a cached list when they ask for the same species and the same ids.</summary>
        private static bool QueryCacheDescription_AreEqualsEvent(LookupFarmstarVarietyFilter publicQuery, LookupFarmstarVarietyFilter cachedQuery)
        {
            return AreEqualsEvent(publicQuery, cachedQuery)
                && publicQuery.BotanicalSpeciesId == cachedQuery.BotanicalSpeciesId
                && EqualsHelper<int>.AreEquals(publicQuery.IdsToLoad, cachedQuery.IdsToLoad);
        }

        /// <summary>Loads the Farmstar varieties of the filter.</summary>
        protected override IEnumerable<LookupFarmstarVariety> LoadData(LookupFarmstarVarietyFilter query, out BusinessResult businessResult)
        {
            BusinessResult<LookupFarmstarVarietyCollection> result = this.InstanceOf<ILoadListService>().LoadFarmstarVarieties(query);
            businessResult = result;
            return result.Value;
        }
    }
}
