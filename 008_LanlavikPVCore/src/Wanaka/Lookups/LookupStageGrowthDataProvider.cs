using System.Collections.Generic;
using System.Linq;

using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Wanaka;
using Lanlavik.PV.Core.List;

namespace Lanlavik.PV.Core.Wanaka.Lookups
{
  /// <summary>
  /// Data provider that returns the list of <see cref="WanakaStageGrowth"/> entities.
  /// </summary>
  public sealed class LookupStageGrowthDataProvider : QueryPVDataProviderBase<LookupStageGrowthDataProvider, int, WanakaStageGrowth, WanakaStageGrowthFilter>
  {
    /// <summary>
    /// Initializes a new instance of <see cref="LookupStageGrowthDataProvider"/>.
    /// </summary>
    static LookupStageGrowthDataProvider()
    {
      // Globally scoped cache: growth stages are loaded once and shared process-wide.
      Description.QueryCacheDescription = new QueryCacheDescription<int, WanakaStageGrowth, WanakaStageGrowthFilter>(Lanlavik.ComponentModel.ObjectScope.GlobalInstance);
      Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
    }

    /// <summary>
    /// Compares the two filters and returns true if they are similar and can be used by a query with the cached result.
    /// </summary>
    /// <param name="publicQuery">Requested query filter</param>
    /// <param name="cachedQuery">Cached query filter</param>
    /// <returns>True if the cached result can be used as it is, False otherwise</returns>
    private static bool QueryCacheDescription_AreEqualsEvent(WanakaStageGrowthFilter publicQuery, WanakaStageGrowthFilter cachedQuery)
    {
      return AreEqualsEvent(publicQuery, cachedQuery);
    }

    /// <summary>
    /// Effective search in the database of the entities corresponding to the request populating the cache.
    /// </summary>
    /// <param name="query">Query to search filters</param>
    /// <param name="businessResult">Result of the query</param>
    /// <returns>Requested result</returns>
    protected override IEnumerable<WanakaStageGrowth> LoadData(WanakaStageGrowthFilter query, out BusinessResult businessResult)
    {
      // The query is ignored; the full stage list is always fetched.
      BusinessResult<List<WanakaStageGrowth>> wanakaStageGrowthDataProviderResult = this.InstanceOf<ILoadListService>().LoadWanakaStageGrowths();

      businessResult = wanakaStageGrowthDataProviderResult;

      // Value may be null on service failure; check businessResult.
      return wanakaStageGrowthDataProviderResult.Value;
    }
    /// <summary>
    /// Returns the list of <see cref="WanakaStageGrowth"/> that can be displayed, according to the filter parameters and the entities in access.
    /// </summary>
    /// <param name="values">List of <see cref="WanakaStageGrowth"/></param>
    /// <param name="parameters">Filters</param>
    /// <returns>List of <see cref="WanakaStageGrowth"/> to display</returns>
    protected override IEnumerable<WanakaStageGrowth> GetDisplayableEntities(IEnumerable<WanakaStageGrowth> values, WanakaStageGrowthFilter parameters)
    {
      // Stages are shown sorted alphabetically by name.
      return values.OrderBy(x => x.Name);
    }
  }
}
