/*
 * Supplies grass cover activities to a lookup control. LookupGrassCoverActivityDataProvider loads
 * them from ILoadParcelsService.LoadGrassCoverActivities, passing the filter through, and caches
 * the results at application scope. LookupGrassCoverActivityModule resolves keys, shows each
 * entry's Name and loads its list through that provider. Unlike the cover kind lookup, the filter
 * here affects both loading and cache reuse.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot.Cuaderno;
using Lanlavik.PV.Common.Rules;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Parcels.Plot.Cuaderno
{
    public sealed class LookupGrassCoverActivityDataProvider : QueryPVDataProviderBase<LookupGrassCoverActivityDataProvider, short, LookupGrassCoverActivity, LookupGrassCoverActivityFilter>
    {
        static LookupGrassCoverActivityDataProvider()
        {
            // The query cache is registered once, in the static constructor, with application
            // scope.
            Description.QueryCacheDescription = new QueryCacheDescription<short, LookupGrassCoverActivity, LookupGrassCoverActivityFilter>(ObjectScope.Application);
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        /// <summary>
        /// Delegates to the base class comparison, so a cached result is reused only when the base
        /// treats the incoming filter and the cached filter as equal.
        /// </summary>
        private static bool QueryCacheDescription_AreEqualsEvent(LookupGrassCoverActivityFilter publicQuery, LookupGrassCoverActivityFilter cachedQuery)
        {
            return QueryPVDataProviderBase<LookupGrassCoverActivityDataProvider, short, LookupGrassCoverActivity, LookupGrassCoverActivityFilter>.AreEqualsEvent(publicQuery, cachedQuery);
        }

        protected override IEnumerable<LookupGrassCoverActivity> LoadData(LookupGrassCoverActivityFilter query, out BusinessResult businessResult)
        {
            // Passes the filter to the service, so different filters can return different activity
            // lists.
            BusinessResult<List<LookupGrassCoverActivity>> businessResult2 = this.InstanceOf<Lanlavik.PV.Core.Parcels.ILoadParcelsService>().LoadGrassCoverActivities(query);
            // Hands the service's result back through the out parameter, which LoadEntities later
            // passes to CheckBusinessResult.
            businessResult = businessResult2;
            return businessResult2.Value;
        }
    }

    public class LookupGrassCoverActivityModule : UICustomLookupModule<LookupGrassCoverActivityModule, LookupGrassCoverActivity, short, LookupGrassCoverActivityFilter>
    {
        protected override LookupGrassCoverActivity KeyToEntity(short key)
        {
            // Resolves a short key to its entity through the provider rather than through the
            // module's own list.
            return InstanceFor<LookupGrassCoverActivityDataProvider>().GetEntity(key);
        }

        protected override string ViewToText(EntityViewBase<LookupGrassCoverActivity> view)
        {
            return view.Entity.Name;
        }

        protected override IEnumerable<LookupGrassCoverActivity> LoadEntities()
        {
            // Uses Params.Entity as the filter, which is also what the cache compares via
            // AreEqualsEvent.
            IEnumerable<LookupGrassCoverActivity> enumerable = InstanceFor<LookupGrassCoverActivityDataProvider>().GetEntities(Params.Entity, out BusinessResult businessResult);
            // The result is checked before the loaded entities are returned to the lookup.
            CheckBusinessResult(businessResult);
            return enumerable;
        }
    }
}
