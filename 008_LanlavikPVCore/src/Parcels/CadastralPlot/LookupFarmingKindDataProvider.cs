/*
 * Loads farming kinds for lookups. The static constructor installs a session-scoped query cache
 * with its own filter equality test before any instance is used. LoadData calls the list service
 * and returns its rows along with a plain BusinessResult holding the service's messages.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Parcels.Plot.CadastralPlot;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Core.List;

namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
    public class LookupFarmingKindDataProvider : QueryPVDataProviderBase<LookupFarmingKindDataProvider, FarmingKind, LookupFarmingKind, LookupFarmingKindFilter>
    {
        static LookupFarmingKindDataProvider()
        {
            // The cache is scoped to the session, so cached query results are shared within a
            // session rather than kept per provider instance.
            QueryCacheDescription<FarmingKind, LookupFarmingKind, LookupFarmingKindFilter> queryDesc = new QueryCacheDescription<FarmingKind, LookupFarmingKind, LookupFarmingKindFilter>(Lanlavik.ComponentModel.ObjectScope.Session);
            // The handler decides whether a new filter matches a cached one; when they match, the
            // cached result can stand in for a fresh load.
            queryDesc.AreEqualsEvent += new QueryEqualsDelegate<LookupFarmingKindFilter>(QueryCacheDescription_AreEqualsEvent);
            // Stored on the shared Description, so it applies to every instance of this provider
            // type.
            Description.QueryCacheDescription = queryDesc;
        }

        protected static bool QueryCacheDescription_AreEqualsEvent(LookupFarmingKindFilter publicQuery, LookupFarmingKindFilter cachedQuery)
        {
            // Passes both filters to the inherited AreEqualsEvent.
            return AreEqualsEvent(publicQuery, cachedQuery);
        }

        protected override IEnumerable<LookupFarmingKind> LoadData(LookupFarmingKindFilter query, out BusinessResult businessResult)
        {
            BusinessResult<LookupFarmingKindCollection> result = ServiceProviderHelper<ILoadListService>.Instance.LoadFarmings(query);
            businessResult = new BusinessResult();
            // Merge copies the typed result's messages into a plain BusinessResult, because the
            // override's out parameter is not generic.
            businessResult.Merge(result);
            // Value is returned even when the result has violations; callers must inspect
            // businessResult before trusting the rows.
            return result.Value;
        }
    }
}
