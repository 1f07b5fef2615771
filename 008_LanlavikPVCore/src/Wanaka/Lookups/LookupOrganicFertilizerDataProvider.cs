using System;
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
  /// Data provider that returns the list of <see cref="WanakaOrganicFertilizer"/> entities.
  /// </summary>
  public sealed class LookupOrganicFertilizerDataProvider : QueryPVDataProviderBase<LookupOrganicFertilizerDataProvider, int, WanakaOrganicFertilizer, WanakaOrganicFertilizerFilter>
  {
    /// <summary>
    /// Initializes a new instance of <see cref="LookupOrganicFertilizerDataProvider"/>.
    /// </summary>
    static LookupOrganicFertilizerDataProvider()
    {
      // The cache uses global scope, so the loaded fertilizer list is shared by every caller in
      // the process.
      Description.QueryCacheDescription = new QueryCacheDescription<int, WanakaOrganicFertilizer, WanakaOrganicFertilizerFilter>(Lanlavik.ComponentModel.ObjectScope.GlobalInstance);
      // Cache reuse depends on this comparison; the load ignores the filter, while filtering by
      // offer happens afterwards in GetDisplayableEntities.
      Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
    }

    /// <summary>
    /// Compares the two filters and returns true if they are similar and can be used by a query with the cached result.
    /// </summary>
    /// <param name="publicQuery">Requested query filter</param>
    /// <param name="cachedQuery">Cached query filter</param>
    /// <returns>True if the cached result can be used as it is, False otherwise</returns>
    private static bool QueryCacheDescription_AreEqualsEvent(WanakaOrganicFertilizerFilter publicQuery, WanakaOrganicFertilizerFilter cachedQuery)
    {
      return AreEqualsEvent(publicQuery, cachedQuery);
    }

    /// <summary>
    /// Effective search in the database of the entities corresponding to the request populating the cache.
    /// </summary>
    /// <param name="query">Query to search filters</param>
    /// <param name="businessResult">Result of the query</param>
    /// <returns>Requested result</returns>
    protected override IEnumerable<WanakaOrganicFertilizer> LoadData(WanakaOrganicFertilizerFilter query, out BusinessResult businessResult)
    {
      // Always loads the full list; the query argument is unused and narrowing is done after
      // caching.
      BusinessResult<List<WanakaOrganicFertilizer>> wanakaOrganicFertilizerDataProviderResult = this.InstanceOf<ILoadListService>().LoadWanakaOrganicFertilizers();

      businessResult = wanakaOrganicFertilizerDataProviderResult;

      // If the service fails, Value may be null; callers must check businessResult.
      return wanakaOrganicFertilizerDataProviderResult.Value;
    }
    /// <summary>
    /// Returns the list of <see cref="WanakaOrganicFertilizer"/> that can be displayed, according to the filter parameters and the entities in access.
    /// </summary>
    /// <param name="values">List of <see cref="WanakaOrganicFertilizer"/></param>
    /// <param name="parameters">Filters</param>
    /// <returns>List of <see cref="WanakaOrganicFertilizer"/> to display</returns>
    protected override IEnumerable<WanakaOrganicFertilizer> GetDisplayableEntities(IEnumerable<WanakaOrganicFertilizer> values, WanakaOrganicFertilizerFilter parameters)
    {
      // A null or empty offer id means no offer restriction, so every fertilizer is returned
      // sorted by name.
      if (!GuidHelper.IsNullOrEmpty(parameters.WanakaOfferId))
      {
        // Keeps only fertilizers linked to the requested offer, e.g. offer X kept for [X,Y] and
        // dropped for [Y].
        return values.Where(wof => wof.WanakaOfferIds.Contains(parameters.WanakaOfferId)).OrderBy(wof => wof.Name);
      }
      else
      {
        return values.OrderBy(wof => wof.Name);
      }
    }
  }
}
