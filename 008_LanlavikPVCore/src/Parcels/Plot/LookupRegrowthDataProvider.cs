/*
 * Supplies the list of regrowths from the parcels load service, cached at application scope. Every
 * cached query counts as equal to any new one, so filter contents never lead to a separate load.
 */
using System.Collections.Generic;

using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Parcels.Plot
{
   public class LookupRegrowthDataProvider : Lanlavik.PV.Common.DataProvider.QueryPVDataProviderBase<LookupRegrowthDataProvider, int, LookupRegrowth, LookupRegrowthFilter>
   {
      static LookupRegrowthDataProvider()
      {
         Description.QueryCacheDescription = new QueryCacheDescription<int, LookupRegrowth, LookupRegrowthFilter>(ObjectScope.Application);
         Description.QueryCacheDescription.AreEqualsEvent += new QueryEqualsDelegate<LookupRegrowthFilter>(QueryCacheDescription_AreEqualsEvent);
      }

      /// <summary>
      /// Always true, so the cache treats any two filters as equal.
      /// </summary>
      private static bool QueryCacheDescription_AreEqualsEvent(LookupRegrowthFilter publicQuery, LookupRegrowthFilter cachedQuery)
      {
         return true;
      }

      /// <summary>
      /// The query is not used; the service's business result is passed straight to the caller.
      /// </summary>
      protected override IEnumerable<LookupRegrowth> LoadData(LookupRegrowthFilter query, out Lanlavik.Data.BusinessResult businessResult)
      {
         return ServiceProviderHelper<ILoadParcelsService>.Instance.LoadRegrowths(out businessResult);
      }
   }
}
