/*
 * Supplies juridical status lookup entries through a globally scoped query cache, loading the
 * whole list from the ILoadThirdService service.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Third;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Third
{
    /// <summary>
    /// Lookup Juridical Status DataProvider class
    /// </summary>
    public class LookupJuridicalStatusDataProvider : QueryPVDataProviderBase<LookupJuridicalStatusDataProvider, int, LookupJuridicalStatus, LookupJuridicalStatusFilter>
    {

        static LookupJuridicalStatusDataProvider()
        {
            Description.QueryCacheDescription = new QueryCacheDescription<int, LookupJuridicalStatus, LookupJuridicalStatusFilter>(Lanlavik.ComponentModel.ObjectScope.Global);
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        private static bool QueryCacheDescription_AreEqualsEvent(LookupJuridicalStatusFilter publicQuery, LookupJuridicalStatusFilter cachedQuery)
        {
            // Every filter counts as equal to any cached one, so after the first load all queries
            // reuse the same cached result whatever their content.
            return true;
        }

        protected override System.Collections.Generic.IEnumerable<LookupJuridicalStatus> LoadData(LookupJuridicalStatusFilter query, out BusinessResult businessResult)
        {
            // The filter is not passed on, so the service returns the full list for any query.
            var res = ServiceProviderHelper<ILoadThirdService>.Instance.LoadJuridicalStatuses(out businessResult);
            return res;
        }
    }
}
