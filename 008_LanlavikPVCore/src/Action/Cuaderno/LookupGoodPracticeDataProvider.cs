/*
 * Loads good practices for lookups through a query cache keyed by short, and orders them for
 * display. The static constructor registers the cache description and a filter comparison. Unlike
 * the plain base check, that comparison also requires the same GoodPracticeKind. LoadData fetches
 * the list from the load-action service and sorts it before returning it.
 */
namespace Lanlavik.PV.Core.Action.Cuaderno
{
    using System.Collections.Generic;
    using Lanlavik.ComponentModel;
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Action.Cuaderno;
    using Lanlavik.PV.Common.DataProvider;
    
    /// <summary>
    /// Provide a caching mecanism for <see cref="LookupGoodPractice"/> entity.
    /// </summary>
    public sealed class LookupGoodPracticeDataProvider : QueryPVDataProviderBase<LookupGoodPracticeDataProvider, short, LookupGoodPractice, LookupGoodPracticeFilter>
    {
        static LookupGoodPracticeDataProvider()
        {
            Description.QueryCacheDescription = new QueryCacheDescription<short, LookupGoodPractice, LookupGoodPracticeFilter>(Lanlavik.ComponentModel.ObjectScope.ElementSession);
            Description.QueryCacheDescription.AreEqualsEvent += new QueryEqualsDelegate<LookupGoodPracticeFilter>(QueryCacheDescription_AreEqualsEvent);
        }
        
        private static bool QueryCacheDescription_AreEqualsEvent(LookupGoodPracticeFilter publicQuery, LookupGoodPracticeFilter cachedQuery)
        {
            bool been_Processed = AreEqualsEvent(publicQuery, cachedQuery);
            // Kind is compared only when the base check already matched. For example, filters
            // equal in every base field but one for irrigation and one for fertilizing are not
            // equal.
            if (been_Processed)
            {
                been_Processed = (publicQuery.GoodPracticeKind == cachedQuery.GoodPracticeKind);
            }
            return been_Processed;
        }
        
        protected override System.Collections.Generic.IEnumerable<LookupGoodPractice> LoadData(LookupGoodPracticeFilter query, out BusinessResult businessResult)
        {
            BusinessResult<System.Collections.Generic.List<LookupGoodPractice>> result = this.InstanceOf<ILoadActionService>().LoadLookupGoodPractices(query);
            businessResult = result;
            // When the service returns no list the sort is skipped and null is returned as is.
            if (result.Value != null)
            result.Value.Sort (delegate(LookupGoodPractice x, LookupGoodPractice y)
            {
            // Ordering is by kind first, then by ShortName. For example, two entries of the same
            // kind named "B" and "A" come out as "A", "B".
            int comparison = x.GoodPracticeKind.CompareTo(y.GoodPracticeKind);
            if (comparison == 0)
            {
                return x.ShortName.CompareTo(y.ShortName);
            }
            return comparison;
            });
            return result.Value;
        }
    }
}
