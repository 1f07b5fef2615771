/*
 * Supplies the list of PV plot kinds from the parcels load service, cached at application scope.
 * Every cached query is declared equal to any new one, so filter contents never lead to a separate
 * load.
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
   public class LookupPVPlotKindDataProvider : Lanlavik.PV.Common.DataProvider.QueryPVDataProviderBase<LookupPVPlotKindDataProvider, int, LookupPVPlotKind, LookupPVPlotKindFilter>
   {
      static LookupPVPlotKindDataProvider()
      {
         Description.QueryCacheDescription = new QueryCacheDescription<int, LookupPVPlotKind, LookupPVPlotKindFilter>(ObjectScope.Application);
         Description.QueryCacheDescription.AreEqualsEvent += new QueryEqualsDelegate<LookupPVPlotKindFilter>(QueryCacheDescription_AreEqualsEvent);
      }

      /// <summary>
      /// Always true, so the cache treats any two filters as equal.
      /// </summary>
      private static bool QueryCacheDescription_AreEqualsEvent(LookupPVPlotKindFilter publicQuery, LookupPVPlotKindFilter cachedQuery)
      {
         return true;
      }

      /// <summary>
      /// The query is not used; the service's business result is passed straight to the caller.
      /// </summary>
      protected override IEnumerable<LookupPVPlotKind> LoadData(LookupPVPlotKindFilter query, out Lanlavik.Data.BusinessResult businessResult)
      {
         return ServiceProviderHelper<ILoadParcelsService>.Instance.LoadPVPlotKinds(out businessResult);
      }
   }
}
