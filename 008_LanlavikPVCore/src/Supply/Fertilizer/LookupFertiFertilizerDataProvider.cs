/*
 * Supplies fertilizer lookup entries to lookups. It loads them through the supply load service and
 * caches them at application scope. A cached query is reused when its data kinds, ids to load and
 * loading level match. Results are returned sorted by name, and a single entry can be found by
 * exact name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Supply.Fertilizer {
    public class LookupFertiFertilizerDataProvider : QueryPVDataProviderBase<LookupFertiFertilizerDataProvider, Guid, LookupFertiFertilizer, LookupFertiFertilizerFilter> {

        static LookupFertiFertilizerDataProvider() {
            // Runs once per type and sets up the shared cache before any instance queries it.
            Description.QueryCacheDescription = new QueryCacheDescription<Guid, LookupFertiFertilizer, LookupFertiFertilizerFilter>(ObjectScope.Application);
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        private static bool QueryCacheDescription_AreEqualsEvent(LookupFertiFertilizerFilter publicQuery, LookupFertiFertilizerFilter cachedQuery) {
            // FilterValue is not compared, so queries that differ only in FilterValue reuse the
            // same cached result.
            return publicQuery.DataKinds == cachedQuery.DataKinds &&
                    EqualsHelper<Guid>.AreEquals(publicQuery.IdsToLoad, cachedQuery.IdsToLoad) &&
                    publicQuery.LoadingLevel == cachedQuery.LoadingLevel;
        }

        protected override LookupFertiFertilizerFilter ConvertToCachedQuery(LookupFertiFertilizerFilter publicQuery) {
            // Uses the public query unchanged as the cache key.
            return base.ConvertToCachedQuery(publicQuery);
        }

        protected override IEnumerable<LookupFertiFertilizer> LoadData(LookupFertiFertilizerFilter query, out BusinessResult businessResult) {
            return ServiceModel.ServiceProviderHelper<ILoadSupplyService>.Instance.LoadFertiFertilizers(query, out businessResult);
        }

        protected override IEnumerable<LookupFertiFertilizer> GetDisplayableEntities(IEnumerable<LookupFertiFertilizer> values, LookupFertiFertilizerFilter parameters) {
            // Sorts by Name in ascending order on each call; the cached sequence itself is not
            // reordered.
            return values.OrderBy(supply => supply.Name);
        }

        protected override LookupFertiFertilizer GetEntityByQuery(LookupFertiFertilizerFilter query, IEnumerable<LookupFertiFertilizer> cachedEntities) {
            // Only an OnlyEntity query with a non-null FilterValue is matched. The comparison uses
            // string ==, so it is ordinal and case-sensitive, and the first match wins. Any other
            // query returns null.
            if (query.LoadingLevel == LoadingLevel.OnlyEntity && query.FilterValue != null) {
                return cachedEntities.FirstOrDefault(fertiFertilizer => fertiFertilizer.Name == query.FilterValue);
            }

            return null;
        }
    }
}
