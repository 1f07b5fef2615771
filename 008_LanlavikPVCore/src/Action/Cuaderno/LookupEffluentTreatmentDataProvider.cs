/*
 * Supplies effluent treatments for lookups through a query cache keyed by short. The static
 * constructor runs once for the type: it installs a cache description in ElementSession scope and
 * registers the handler that decides whether two filters are equal. LoadData fetches the list from
 * the load-action service. It passes back both the list and its business result.
 */
namespace Lanlavik.PV.Core.Action.Cuaderno
{
    using System.Collections.Generic;
    using Lanlavik.ComponentModel;
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Action.Cuaderno;
    using Lanlavik.PV.Common.DataProvider;
    
    public class LookupEffluentTreatmentDataProvider : QueryPVDataProviderBase<LookupEffluentTreatmentDataProvider, short, LookupEffluentTreatment, LookupEffluentTreatmentFilter>
    {
        static LookupEffluentTreatmentDataProvider()
        {
            Description.QueryCacheDescription = new QueryCacheDescription<short, LookupEffluentTreatment, LookupEffluentTreatmentFilter>(Lanlavik.ComponentModel.ObjectScope.ElementSession);
            Description.QueryCacheDescription.AreEqualsEvent += new QueryEqualsDelegate<LookupEffluentTreatmentFilter>(QueryCacheDescription_AreEqualsEvent);
        }
        
        private static bool QueryCacheDescription_AreEqualsEvent(LookupEffluentTreatmentFilter publicQuery, LookupEffluentTreatmentFilter cachedQuery)
        {
            // Filters are compared only through the base AreEqualsEvent check, because this type
            // adds no field of its own to the comparison.
            return AreEqualsEvent(publicQuery, cachedQuery);
        }
        
        protected override System.Collections.Generic.IEnumerable<LookupEffluentTreatment> LoadData(LookupEffluentTreatmentFilter query, out BusinessResult businessResult)
        {
            BusinessResult<System.Collections.Generic.List<LookupEffluentTreatment>> result = this.InstanceOf<ILoadActionService>().LoadLookupEffluentTreatments(query);
            businessResult = result;
            return result.Value;
        }
    }
}
