using System.Collections.Generic;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.ServiceModel;
using System.Linq;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// DataProvider lookupFertiGroup.
    /// </summary>
    public class LookupFertiGroupDataProvider
                                               : Common.DataProvider.QueryPVDataProviderBase<LookupFertiGroupDataProvider,
                                                                                             System.Guid,
                                                                                             LookupFertiGroup,
                                                                                             LookupFertiGroupFilter>
    {
        /// <summary>
        /// The static constructor runs once per closed type, so the cache description and its
        /// equality handler are registered a single time for every instance of this provider.
        /// </summary>
        static LookupFertiGroupDataProvider()
        {
            Description.QueryCacheDescription =
                new Data.QueryCacheDescription<System.Guid, LookupFertiGroup, LookupFertiGroupFilter>(ComponentModel.ObjectScope.AllDataBase);
            // Without this handler, cached results would be reused for a filter that asks for
            // different fertiliser group kinds.
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        /// <summary>
        /// Data loader.
        /// </summary>
        /// <param name="query">query criteria</param>
        /// <param name="businessResult">business result</param>
        /// <returns>list of data</returns>
        protected override IEnumerable<LookupFertiGroup> LoadData(LookupFertiGroupFilter query,
                                                                  out Data.BusinessResult businessResult)
        {
            // The service returns groups bucketed by kind; they are flattened into one collection
            // here, and ordering is applied later in GetDisplayableEntities.
            var valuesByKind = ServiceProviderHelper<ILoadFertilizingService>.Instance.LoadFertiGroups(query, out businessResult);
            var values = new LookupFertiGroupCollection();
            // An empty dictionary yields an empty collection, not null.
            foreach (var key in valuesByKind.Keys)
            {
                values.AddRange(valuesByKind[key]);
            }

            return values;
        }
        /// <summary>
        /// Event calling to compare given query with cached query.
        /// </summary>
        /// <param name="publicQuery">public query</param>
        /// <param name="cachedQuery">cached query</param>
        /// <returns>true if the public query and the cached query are the same, false otherwise</returns>
        private static bool QueryCacheDescription_AreEqualsEvent(LookupFertiGroupFilter publicQuery, LookupFertiGroupFilter cachedQuery)
        {
            bool equals = false;
            // The base comparison runs first; the kind list is compared only when the common
            // criteria already match.
            equals = AreEqualsEvent(publicQuery, cachedQuery);
            if (equals)
            {
                equals = Common.DataProvider.EqualsHelper<FertiGroupKind>.AreEquals(publicQuery.FertiGroupKinds, cachedQuery.FertiGroupKinds);
            }
            return equals;
        }

        /// <summary>
        /// Convert public query to cached query.
        /// </summary>
        /// <param name="publicQuery">public query</param>
        /// <returns>cached query</returns>
        protected override LookupFertiGroupFilter ConvertToCachedQuery(LookupFertiGroupFilter publicQuery)
        {
            return base.ConvertToCachedQuery(publicQuery);
        }
        /// <summary>
        /// Get data by query.
        /// </summary>
        /// <param name="query">query criteria</param>
        /// <param name="cachedEntities">list of entities</param>
        /// <returns>first entity matching the query</returns>
        protected override LookupFertiGroup GetEntityByQuery(LookupFertiGroupFilter query, IEnumerable<LookupFertiGroup> cachedEntities)
        {
            // A lookup by text applies only at the IdDefaultAndTextOnly level; any other level, or
            // a null filter value, returns null rather than guessing a match.
            if (query.LoadingLevel == Common.LoadingLevel.IdDefaultAndTextOnly && query.FilterValue != null)
            {
                // Name matching is exact and case-sensitive; with duplicate names the first cached
                // entity wins.
                return cachedEntities.FirstOrDefault(element => element.Name == query.FilterValue);
            }
            return null;
        }
        /// <summary>
        /// Get displayable data.
        /// </summary>
        /// <param name="values">all entities</param>
        /// <param name="parameters">query criteria</param>
        /// <returns>displayable data</returns>
        protected override IEnumerable<LookupFertiGroup> GetDisplayableEntities(IEnumerable<LookupFertiGroup> values, LookupFertiGroupFilter parameters)
        {
            // Sorting by Order happens on every display, so the order in which kinds came back
            // from the service does not matter.
            return values.OrderBy(lookupFertiGroup => lookupFertiGroup.Order);
        }
    }
}
