/*
 * Loads the brush pattern list through the list service's LoadBrushPattern call and caches it per
 * session. The static constructor sets up the cache description and makes every filter count as
 * equal to the cached one, so the first load is reused for any later query.
 */
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.Representation.Surface
{
  public class BrushPatternDataProvider : QueryPVDataProviderBase<BrushPatternDataProvider, System.Guid, BrushPattern, BrushPatternFilter>
  {
    static BrushPatternDataProvider()
    {
      Description.QueryCacheDescription = new QueryCacheDescription<System.Guid, BrushPattern, BrushPatternFilter>(Lanlavik.ComponentModel.ObjectScope.Session);
      Description.QueryCacheDescription.AreEqualsEvent += new QueryEqualsDelegate<BrushPatternFilter>(QueryCacheDescription_AreEqualsEvent);
    }

    /// <summary>
    /// Always returns true, so the contents of a filter never cause a fresh load.
    /// </summary>
    private static bool QueryCacheDescription_AreEqualsEvent(BrushPatternFilter publicQuery, BrushPatternFilter cachedQuery)
    {
      return true;
    }

    protected override System.Collections.Generic.IEnumerable<BrushPattern> LoadData(BrushPatternFilter query, out BusinessResult businessResult)
    {
      businessResult = new BusinessResult();
      return ServiceProviderHelper<ILoadListService>.Instance.LoadBrushPattern(out businessResult);
    }
  }
}
