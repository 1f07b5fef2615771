/*
 * Loads fertilizer application methods for lookups through a query cache keyed by short. The
 * static constructor runs once for the type. It installs a cache description in ElementSession
 * scope and the handler that judges whether two filters are equal. LoadData fetches the list from
 * the load-action service whenever the provider asks for data.
 */
namespace Lanlavik.PV.Core.Action.Cuaderno
{
    using System.Collections.Generic;
    using Lanlavik.ComponentModel;
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Action.Cuaderno;
    using Lanlavik.PV.Common.DataProvider;
    
    /// <summary>
    /// Provide a caching mecanism for <see cref="LookupFertilizerApplicationMethod"/> entity.
    /// </summary>
    public sealed class LookupFertilizerApplicationMethodDataProvider : QueryPVDataProviderBase<LookupFertilizerApplicationMethodDataProvider, short, LookupFertilizerApplicationMethod, LookupFertilizerApplicationMethodFilter>
    {
        static LookupFertilizerApplicationMethodDataProvider()
        {
            Description.QueryCacheDescription = new QueryCacheDescription<short, LookupFertilizerApplicationMethod, LookupFertilizerApplicationMethodFilter>(Lanlavik.ComponentModel.ObjectScope.ElementSession);
            Description.QueryCacheDescription.AreEqualsEvent += new QueryEqualsDelegate<LookupFertilizerApplicationMethodFilter>(QueryCacheDescription_AreEqualsEvent);
        }
        
        private static bool QueryCacheDescription_AreEqualsEvent(LookupFertilizerApplicationMethodFilter publicQuery, LookupFertilizerApplicationMethodFilter cachedQuery)
        {
            // The handler only forwards to the base AreEqualsEvent, so filters are equal exactly
            // when the base check says so.
            return AreEqualsEvent(publicQuery, cachedQuery);
        }
        
        protected override System.Collections.Generic.IEnumerable<LookupFertilizerApplicationMethod> LoadData(LookupFertilizerApplicationMethodFilter query, out BusinessResult businessResult)
        {
            BusinessResult<System.Collections.Generic.List<LookupFertilizerApplicationMethod>> result = this.InstanceOf<ILoadActionService>().LoadLookupFertilizerApplicationMethods(query);
            // The out parameter receives the whole result so callers can check it, while only the
            // list is returned, unsorted and possibly null.
            businessResult = result;
            return result.Value;
        }
    }
}
