/*
 * Caches LookupFertiCrop entities per session and serves them to lookups. A static constructor
 * installs a session-scoped query cache and an equality check that decides when a new filter can
 * reuse a cached query. LoadData calls the load-list service, and GetDisplayableEntities keeps
 * visible entries sorted by name. GetEntityByQuery answers single-entity name searches from the
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// See help on class <see cref="Lanlavik.PV.Core.List.Crop.LookupFertiCropDataProvider"/>
    /// </summary>
    public class LookupFertiCropDataProvider : QueryPVDataProviderBase<LookupFertiCropDataProvider, Guid, LookupFertiCrop, LookupFertiCropFilter>
    {
        #region Constructors

        /// <summary>
        /// Constructor for <see cref="LookupFertiCropDataProvider"/>
        /// </summary>
        public LookupFertiCropDataProvider() { }

        #endregion Constructors

        #region Protected Methods

        protected override LookupFertiCropFilter ConvertToCachedQuery(LookupFertiCropFilter publicQuery)
        {
            return base.ConvertToCachedQuery(publicQuery);
        }

        /// <summary>
        /// Description for <see cref="LookupFertiCropDataProviderDescription"/>
        /// </summary>
        /// <remarks><para>Provides all static fields to describe <see cref="LookupFertiCropDataProvider"/>.</para></remarks>
        static LookupFertiCropDataProvider()
        {
            // A static constructor runs once before the type is first used, so the cache
            // description exists before any provider instance runs a query.
            QueryBusinessDataProviderBase<LookupFertiCropDataProvider, Guid, LookupFertiCrop, LookupFertiCropFilter, LookupFertiCropFilter>.
                Description.QueryCacheDescription = new QueryCacheDescription<Guid, LookupFertiCrop, LookupFertiCropFilter>(ObjectScope.Session);

            QueryBusinessDataProviderBase<LookupFertiCropDataProvider, Guid, LookupFertiCrop, LookupFertiCropFilter, LookupFertiCropFilter>.
                Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        /// <summary>
        /// Two filters share a cache entry only if the inherited AreEqualsEvent check passes and
        /// DataKinds, IdsToLoad and LoadingLevel also match. For example, filters that differ only
        /// in LoadingLevel get separate entries.
        /// </summary>
        private static bool QueryCacheDescription_AreEqualsEvent(LookupFertiCropFilter publicQuery, LookupFertiCropFilter cachedQuery)
        {
            bool areEquals = AreEqualsEvent(publicQuery, cachedQuery);
            if (areEquals)
            {
                areEquals =
                    publicQuery.DataKinds == cachedQuery.DataKinds &&
                    EqualsHelper<Guid>.AreEquals(publicQuery.IdsToLoad, cachedQuery.IdsToLoad) &&
                    publicQuery.LoadingLevel == cachedQuery.LoadingLevel;
            }
            return areEquals;
        }

        protected override IEnumerable<LookupFertiCrop> LoadData(LookupFertiCropFilter query, out Data.BusinessResult businessResult)
        {
            // A fresh result takes in the service's messages through Merge, so callers read
            // violations from the out parameter, while Value is returned either way.
            businessResult = new Data.BusinessResult();
            Data.BusinessResult<LookupFertiCropCollection> result = ServiceProviderHelper<ILoadListService>.Instance.LoadFertiCrops(query);
            businessResult.Merge(result);
            return result.Value;
        }

        protected override IEnumerable<LookupFertiCrop> GetDisplayableEntities(IEnumerable<LookupFertiCrop> values, LookupFertiCropFilter parameters)
        {
            // Only entries with IsVisible equal to 1 are displayed, ordered by Name.
            return values.Where(item => item.IsVisible == (short)1).OrderBy((item) => item.Name);
        }

        protected override LookupFertiCrop GetEntityByQuery(LookupFertiCropFilter query, IEnumerable<LookupFertiCrop> cachedEntities)
        {
            // Only single-entity queries with a FilterValue are served from the cache, by exact
            // Name match. If names repeat, the first match wins, and every other query gets null.
            if (query.LoadingLevel == LoadingLevel.SingleEntity && query.FilterValue != null)
            {
                return cachedEntities.FirstOrDefault((fertiCrop) => fertiCrop.Name == query.FilterValue);
            }

            return null;
        }

        #endregion Protected Methods
    }
}
