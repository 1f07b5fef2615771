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
  /// Data provider that returns the list of <see cref="WanakaOrganicIntakeFreq"/> entities.
  /// </summary>
  public sealed class LookupOrganicIntakeFreqDataProvider : QueryPVDataProviderBase<LookupOrganicIntakeFreqDataProvider, int, WanakaOrganicIntakeFreq, WanakaOrganicIntakeFreqFilter>
  {
    /// <summary>
    /// Initializes a new instance of <see cref="LookupOrganicIntakeFreqDataProvider"/>.
    /// </summary>
    static LookupOrganicIntakeFreqDataProvider()
    {
      // Globally scoped cache: the intake frequency list is loaded once and shared.
      Description.QueryCacheDescription = new QueryCacheDescription<int, WanakaOrganicIntakeFreq, WanakaOrganicIntakeFreqFilter>(Lanlavik.ComponentModel.ObjectScope.GlobalInstance);
      Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
    }

    /// <summary>
    /// Compares the two filters and returns true if they are similar and can be used by a query with the cached result.
    /// </summary>
    /// <param name="publicQuery">Requested query filter</param>
    /// <param name="cachedQuery">Cached query filter</param>
    /// <returns>True if the cached result can be used as it is, False otherwise</returns>
    private static bool QueryCacheDescription_AreEqualsEvent(WanakaOrganicIntakeFreqFilter publicQuery, WanakaOrganicIntakeFreqFilter cachedQuery)
    {
      return AreEqualsEvent(publicQuery, cachedQuery);
    }

    /// <summary>
    /// Effective search in the database of the entities corresponding to the request populating the cache.
    /// </summary>
    /// <param name="query">Query to search filters</param>
    /// <param name="businessResult">Result of the query</param>
    /// <returns>Requested result</returns>
    protected override IEnumerable<WanakaOrganicIntakeFreq> LoadData(WanakaOrganicIntakeFreqFilter query, out BusinessResult businessResult)
    {
      // Loads the whole list regardless of the query; the filter has no effect on the data
      // fetched.
      BusinessResult<List<WanakaOrganicIntakeFreq>> wanakaOrganicIntakeFreqBusinessResult = this.InstanceOf<ILoadListService>().LoadWanakaOrganicIntakeFreqs();

      businessResult = wanakaOrganicIntakeFreqBusinessResult;

      // Value may be null when the service call fails; businessResult carries the failure.
      return wanakaOrganicIntakeFreqBusinessResult.Value;
    }
    /// <summary>
    /// Returns the list of <see cref="WanakaOrganicIntakeFreq"/> that can be displayed, according to the filter parameters and the entities in access.
    /// </summary>
    /// <param name="values">List of <see cref="WanakaOrganicIntakeFreq"/></param>
    /// <param name="parameters">Filters</param>
    /// <returns>List of <see cref="WanakaOrganicIntakeFreq"/> to display</returns>
    protected override IEnumerable<WanakaOrganicIntakeFreq> GetDisplayableEntities(IEnumerable<WanakaOrganicIntakeFreq> values, WanakaOrganicIntakeFreqFilter parameters)
    {
      // Frequencies are ordered by Id rather than by name, so display order follows the
      // identifiers.
      return values.OrderBy(x => x.Id);
    }
  }
}
