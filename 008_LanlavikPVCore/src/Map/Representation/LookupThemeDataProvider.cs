/*
 * Loads map themes through ILoadMapService, caches them at application scope, and narrows them to
 * one sheet business kind for display. The cache comparison combines the base comparison with a
 * check on SheetBusinessKindId. GetDisplayableEntities then keeps only themes whose kind matches
 * the filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.Map;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.ServiceModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;

namespace Lanlavik.PV.Core.Map.Representation
{
    /// <summary>
    /// The data provider for LookupTheme
    /// </summary>
	public class LookupThemeDataProvider : QueryPVDataProviderBase<LookupThemeDataProvider, Guid, LookupTheme, LookupThemeFilter>
	{
        static LookupThemeDataProvider()
        {
            Description.QueryCacheDescription = new QueryCacheDescription<Guid, LookupTheme, LookupThemeFilter>(Lanlavik.ComponentModel.ObjectScope.Application);
            Description.QueryCacheDescription.AreEqualsEvent += new QueryEqualsDelegate<LookupThemeFilter>(QueryCacheDescription_AreEqualsEvent);
        }

        private static bool QueryCacheDescription_AreEqualsEvent(LookupThemeFilter publicQuery, LookupThemeFilter cachedQuery)
        {
            bool result = false;
            // Computed first, but it is ignored when the incoming query has no
            // SheetBusinessKindId.
            result = AreEqualsEvent(publicQuery, cachedQuery);
            if (GuidHelper.IsNullOrEmpty(publicQuery.SheetBusinessKindId))
            {
                // A query without a kind id matches any cached query and reuses its data.
                return true;
            }
            if (result)
            {
                // Example: base comparison true, ids A and A gives true; ids A and B gives false,
                // so the data is loaded again.
                result = publicQuery.SheetBusinessKindId == cachedQuery.SheetBusinessKindId;
            }
            return result;
        }

        /// <summary>
        /// Load data from Proxy
        /// </summary>
        /// <param name="query">the query</param>
        /// <param name="businessResult">Result of call</param>
        /// <returns>The collection</returns>
        protected override IEnumerable<LookupTheme> LoadData(LookupThemeFilter query,
            out BusinessResult businessResult)
        {
            // The filter is not passed on; every theme is loaded, and filtering happens in
            // GetDisplayableEntities.
            return ServiceProviderHelper<ILoadMapService>.Instance.LoadThemes(out businessResult);
        }

        /// <summary>
        /// returns the displayable entities taking into account the filter parameters (external filter)
        /// </summary>
        /// <param name="values">Entities to filter</param>
        /// <param name="parameters">Parameters</param>
        /// <returns>The filter entities</returns>
        protected override IEnumerable<LookupTheme> GetDisplayableEntities(IEnumerable<LookupTheme> values, LookupThemeFilter parameters)
        {
            // Exact match on the kind id, so themes of other kinds are dropped.
            return from theme in values
                    where theme.SheetBusinessKindId == parameters.SheetBusinessKindId
                    select theme;
        }

	}
}
