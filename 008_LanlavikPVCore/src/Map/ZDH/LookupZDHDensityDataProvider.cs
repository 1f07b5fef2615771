/*
 * Supplies ZDH density lookup entries, keyed by int, through the parcel-loading service. The
 * static constructor attaches a local-application query cache and the comparison that decides
 * whether a new filter matches a cached one. LoadData calls the service and passes its violations
 * back to the caller through businessResult.
 */
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Map.ZDH;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map.ZDH
{
  public class LookupZDHDensityDataProvider : QueryPVDataProviderBase<LookupZDHDensityDataProvider, int, LookupZDHDensity, LookupZDHDensityFilter>
  {
    static LookupZDHDensityDataProvider()
    {
      Description.QueryCacheDescription = new QueryCacheDescription<int, LookupZDHDensity, LookupZDHDensityFilter>(ObjectScope.LocalApplication);
      Description.QueryCacheDescription.AreEqualsEvent += new QueryEqualsDelegate<LookupZDHDensityFilter>(QueryCacheDescription_AreEqualsEvent);
    }
    /// <summary>
    /// Delegates the cache-hit comparison to the base AreEqualsEvent.
    /// </summary>
    protected static bool QueryCacheDescription_AreEqualsEvent(LookupZDHDensityFilter publicQuery, LookupZDHDensityFilter cachedQuery)
    {
      return AreEqualsEvent(publicQuery, cachedQuery);
    }
    protected override IEnumerable<LookupZDHDensity> LoadData(LookupZDHDensityFilter query, out BusinessResult businessResult)
    {
      businessResult = new BusinessResult();

      BusinessResult<List<LookupZDHDensity>> getLookupZDHDensity = ServiceProviderHelper<Parcels.ILoadParcelsService>.Instance.LoadZDHDensities(query);
      businessResult.Merge(getLookupZDHDensity);

      // The service's Value is returned even when there are violations; callers must inspect
      // businessResult.
      return getLookupZDHDensity.Value;
    }
  }
}
