/*
 * Supplies cover kinds to a lookup control. LookupCoverKindDataProvider loads every cover kind
 * from ILoadParcelsService.LoadCoverKinds and registers an application-scoped query cache.
 * LookupCoverKindModule resolves keys and fills its list through that provider. Because the cache
 * treats every filter as equal and the load ignores the filter, all lookups share one cached list.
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
    public sealed class LookupCoverKindDataProvider : QueryPVDataProviderBase<LookupCoverKindDataProvider, short, LookupCoverKind, LookupCoverKindFilter>
    {
        static LookupCoverKindDataProvider()
        {
            // Sets up the query cache once per type, in the static constructor, with
            // ObjectScope.Application as its scope.
            Description.QueryCacheDescription = new QueryCacheDescription<short, LookupCoverKind, LookupCoverKindFilter>(ObjectScope.Application);
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        /// <summary>
        /// Always returns true, so any filter matches a cached query and the cached list is reused.
        /// </summary>
        private static bool QueryCacheDescription_AreEqualsEvent(LookupCoverKindFilter publicQuery, LookupCoverKindFilter cachedQuery)
        {
            return true;
        }

        protected override IEnumerable<LookupCoverKind> LoadData(LookupCoverKindFilter query, out BusinessResult businessResult)
        {
            // The query is not passed to the service, so the filter has no effect on what is
            // loaded.
            BusinessResult<List<LookupCoverKind>> businessResult2 = this.InstanceOf<Lanlavik.PV.Core.Parcels.ILoadParcelsService>().LoadCoverKinds();
            // Hands the service's result back through the out parameter so callers such as
            // LoadEntities can check it.
            businessResult = businessResult2;
            return businessResult2.Value;
        }
    }

    public class LookupCoverKindModule : UICustomLookupModule<LookupCoverKindModule, LookupCoverKind, short, LookupCoverKindFilter>
    {
        protected override LookupCoverKind KeyToEntity(short key)
        {
            return InstanceFor<LookupCoverKindDataProvider>().GetEntity(key);
        }

        protected override string ViewToText(EntityViewBase<LookupCoverKind> view)
        {
            // Shows an entry in the lookup as its entity's Name.
            return view.Entity.Name;
        }

        protected override IEnumerable<LookupCoverKind> LoadEntities()
        {
            IEnumerable<LookupCoverKind> enumerable = InstanceFor<LookupCoverKindDataProvider>().GetEntities(Params.Entity, out BusinessResult businessResult);
            // Checks the business result that the provider passed back before the entities are
            // returned.
            CheckBusinessResult(businessResult);
            return enumerable;
        }
    }
}
