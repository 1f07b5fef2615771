using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.List.AnimalCategory
{
	/// <summary>
    /// Animal category data provider
    /// </summary>
    public class LookupAnimalCategoryDataProvider : QueryPVDataProviderBase<LookupAnimalCategoryDataProvider, Guid, LookupAnimalCategory, LookupAnimalCategoryFilter>
    {
		/// <summary>
		/// Registers a context-scoped query cache once per type, before any instance exists, so
		/// every provider in the same context shares cached results.
		/// </summary>
		static LookupAnimalCategoryDataProvider()
        {
            Description.QueryCacheDescription = new QueryCacheDescription<Guid, LookupAnimalCategory, LookupAnimalCategoryFilter>(ObjectScope.Context);
            // The equality callback decides when a cached query can answer a new one; without it
            // the cache cannot match queries.
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

		/// <summary>
        /// AnimalCategory data provider constructor
        /// </summary>
        public LookupAnimalCategoryDataProvider()
        {
        }

        /// <summary>
        /// Determines if the public and cached queries are equal
        /// </summary>
        /// <param name="publicQuery">Public query</param>
        /// <param name="cachedQuery">Cached query</param>
        /// <returns>true if the public and cached queries are equal</returns>
        private static bool QueryCacheDescription_AreEqualsEvent(LookupAnimalCategoryFilter publicQuery, LookupAnimalCategoryFilter cachedQuery)
        {
            return QueryPVDataProviderBase<LookupAnimalCategoryDataProvider, Guid, LookupAnimalCategory, LookupAnimalCategoryFilter>.AreEqualsEvent(publicQuery, cachedQuery);
        }

        /// <summary>
        /// Load AnimalCategory data
        /// </summary>
        /// <param name="query">Query to use to load data</param>
        /// <param name="businessResult">Contained if warning or errors</param>
        /// <returns>Animal categories loaded</returns>
        protected override IEnumerable<LookupAnimalCategory> LoadData(LookupAnimalCategoryFilter query, out BusinessResult businessResult)
        {
            return ServiceProviderHelper<ILoadListService>.Instance.LoadAnimalCategories(query, out businessResult);
        }

        /// <summary>
        /// Get the displayable entities from the specified values and parameters.
        /// </summary>
        /// <param name="values">Values</param>
        /// <param name="parameters">Query filter</param>
        /// <returns>The displayable entities</returns>
        protected override IEnumerable<LookupAnimalCategory> GetDisplayableEntities(IEnumerable<LookupAnimalCategory> values, LookupAnimalCategoryFilter parameters)
        {
            // At details level with only user data requested, reference rows (IsReferential not 0)
            // are dropped before the visibility filter.
            if (parameters.LoadingLevel == LoadingLevel.Details && parameters.DataKinds == Common.DataKinds.Data)
            {
                values = values.Where(item => item.IsReferential == 0);
            }

            // A row is kept when it is visible or explicitly selected, is not listed in
            // AffectedAnimalCategoryIds, and its kind passes the kind mask. A selected key keeps a
            // hidden row showable.
            values = values.Where(item =>
            {
                // Kind rule: None accepts all, kind id 0 accepts all, otherwise the item's kind
                // flag must be wholly contained in the requested flags, so (flag & mask) == flag.
                return (item.IsVisible == 1 ||
                    (parameters.SelectedKeys != null && parameters.SelectedKeys.Contains(item.Id))) &&
                    (parameters.AffectedAnimalCategoryIds == null || !parameters.AffectedAnimalCategoryIds.Contains(item.Id)) &&
                    (parameters.AnimalCategoryKinds == AnimalCategoryKinds.None || item.AnimalCategoryKindId == 0 || (EnumHelper.GetValueOfEnum<AnimalCategoryKinds>(item.AnimalCategoryKindId.ToString(CultureInfo.InvariantCulture)) & parameters.AnimalCategoryKinds) == EnumHelper.GetValueOfEnum<AnimalCategoryKinds>(item.AnimalCategoryKindId.ToString(CultureInfo.InvariantCulture)));
            });

            // Reference flag sorts first, so user rows (0) come before reference rows (1); then by
            // kind name, then by name.
            return values.OrderBy(item => item.IsReferential).ThenBy(item => item.AnimalCategoryKindName).ThenBy(item => item.Name);
        }

        /// <summary>
        /// Convert public query into a query useable to verify cache
        /// </summary>
        /// <param name="publicQuery">Public query</param>
        /// <returns>Cached query</returns>
        protected override LookupAnimalCategoryFilter ConvertToCachedQuery(LookupAnimalCategoryFilter publicQuery)
        {
            // AffectedAnimalCategoryIds and AnimalCategoryKinds are cleared in the cached query
            // because GetDisplayableEntities applies them in memory; keeping them would split the
            // cache per filter value.
            var cachedQuery = base.ConvertToCachedQuery(publicQuery);
            cachedQuery.AffectedAnimalCategoryIds = null;
            cachedQuery.AnimalCategoryKinds = AnimalCategoryKinds.None;
            return cachedQuery;
        }

        /// <summary>
        /// Find the entity corresponding to the specified loading query
        /// </summary>
        /// <param name="query">Loading query</param>
        /// <param name="cachedEntities">Cached entities</param>
        /// <returns>Corresponding entity</returns>
        protected override LookupAnimalCategory GetEntityByQuery(LookupAnimalCategoryFilter query, IEnumerable<LookupAnimalCategory> cachedEntities)
        {
            // Only a minimum-level query with a filter value resolves to one cached entity,
            // matched by exact, case-sensitive name; the first match wins on duplicate names.
            if (query.LoadingLevel == LoadingLevel.Minimum && query.FilterValue != null)
            {
                return cachedEntities.FirstOrDefault(crop => crop.Name == query.FilterValue);
            }

            // Null lets the base class fall back to its own lookup or loading.
            return null;
        }
    }
}
