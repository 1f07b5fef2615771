using System.Collections.Generic;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.ServiceModel;
using System.Linq;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// DataProvider lookupFertiListData.
    /// </summary>
    public class LookupFertiListDataDataProvider
                                               : Common.DataProvider.QueryPVDataProviderBase<LookupFertiListDataDataProvider,
                                                                                             System.Guid,
                                                                                             LookupFertiListData,
                                                                                             LookupFertiListDataFilter>
    {
        /// <summary>
        /// The static constructor runs once per closed type, so the cache description and its
        /// equality handler are registered a single time.
        /// </summary>
        static LookupFertiListDataDataProvider()
        {
            Description.QueryCacheDescription =
                new Data.QueryCacheDescription<System.Guid, LookupFertiListData, LookupFertiListDataFilter>(ComponentModel.ObjectScope.AllDataBase);
            // The handler keeps separate cache entries for filters that differ in kinds, method or
            // custom flag.
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        /// <summary>
        /// Data loader.
        /// </summary>
        /// <param name="query">query criteria</param>
        /// <param name="businessResult">business result</param>
        /// <returns>list of data</returns>
        protected override IEnumerable<LookupFertiListData> LoadData(LookupFertiListDataFilter query,
                                                                  out Data.BusinessResult businessResult)
        {
            // The service returns data grouped by kind; the groups are flattened here and sorted
            // later in GetDisplayableEntities.
            var valuesByKind = ServiceProviderHelper<ILoadFertilizingService>.Instance.LoadFertiListDatas(query, out businessResult);
            var values = new LookupFertiListDataCollection();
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
        private static bool QueryCacheDescription_AreEqualsEvent(LookupFertiListDataFilter publicQuery, LookupFertiListDataFilter cachedQuery)
        {
            bool equals = false;
            // Beyond the base criteria, a cached result is reused only when the kind list,
            // MethodId and IsCustom all match; a change to any one of them triggers a fresh load.
            equals = AreEqualsEvent(publicQuery, cachedQuery);
            if (equals)
            {
                equals = Common.DataProvider.EqualsHelper<FertiListDataKind>.AreEquals(publicQuery.FertiListDataKinds, cachedQuery.FertiListDataKinds) &&
                    publicQuery.MethodId == cachedQuery.MethodId && publicQuery.IsCustom == cachedQuery.IsCustom;
            }
            return equals;
        }

        /// <summary>
        /// Convert public query to cached query.
        /// </summary>
        /// <param name="publicQuery">public query</param>
        /// <returns>cached query</returns>
        protected override LookupFertiListDataFilter ConvertToCachedQuery(LookupFertiListDataFilter publicQuery)
        {
            return base.ConvertToCachedQuery(publicQuery);
        }
        /// <summary>
        /// Get data by query.
        /// </summary>
        /// <param name="query">query criteria</param>
        /// <param name="cachedEntities">list of entities</param>
        /// <returns>first entity matching the query</returns>
        protected override LookupFertiListData GetEntityByQuery(LookupFertiListDataFilter query, IEnumerable<LookupFertiListData> cachedEntities)
        {
            // A lookup by text applies only at the IdDefaultAndTextOnly level with a non-null
            // filter value; otherwise the result is null.
            if (query.LoadingLevel == Common.LoadingLevel.IdDefaultAndTextOnly && query.FilterValue != null)
            {
                // Name matching is exact; when names are duplicated, the first cached entity is
                // returned.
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
        protected override IEnumerable<LookupFertiListData> GetDisplayableEntities(IEnumerable<LookupFertiListData> values, LookupFertiListDataFilter parameters)
        {
            // Exclusion happens at display time, not at load time, so the cached list stays
            // complete and one cache entry serves different exclusion sets.
            if (parameters.ExcludedValueIds != null && parameters.ExcludedValueIds.Any())
            {

                // Entities whose Id is in ExcludedValueIds are hidden; a null or empty list leaves
                // everything visible.
                values = values.Where(lookupFertiListData => !parameters.ExcludedValueIds.Contains(lookupFertiListData.Id));
            }
            // Sorting by Order is applied after exclusion, on every display.
            return values.OrderBy(lookupFertiListData => lookupFertiListData.Order);
        }
    }
}
