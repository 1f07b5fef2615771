/*
 * Loads claims for lookups through the list service and filters them for display. The static
 * constructor registers a query cache scoped to the UI application, with an equality test that
 * decides when a new filter matches a cached one. LoadData fetches from the service, and
 * GetDisplayableEntities then narrows and sorts the claims according to the filter's loading
 * level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.List.Claim;
using Lanlavik.PV.Core.List;

namespace Lanlavik.PV.Core.List.Claim
{
  /// <summary>
  /// Represents a class providing the search and retrieval of claim entities.
  /// </summary>
  public class LookupClaimDataProvider : QueryPVDataProviderBase<LookupClaimDataProvider, Guid, LookupClaim, LookupClaimFilter>
  {
    static LookupClaimDataProvider()
    {
      Description.QueryCacheDescription = new QueryCacheDescription<Guid, LookupClaim, LookupClaimFilter>(ObjectScope.UIApplication);
      Description.QueryCacheDescription.AreEqualsEvent += new QueryEqualsDelegate<LookupClaimFilter>(QueryCacheDescription_AreEqualsEvent);
    }

    /// <summary>
    /// Two filters match only when the base comparison holds and their ids to load, loading level
    /// and filter value all agree; any difference makes the cached query count as not equal.
    /// </summary>
    private static bool QueryCacheDescription_AreEqualsEvent(LookupClaimFilter publicQuery, LookupClaimFilter cachedQuery)
    {
      bool result = AreEqualsEvent(publicQuery, cachedQuery);
      if (result)
      {
        result = EqualsHelper<Guid>.AreEquals(publicQuery.IdsToLoad, cachedQuery.IdsToLoad) &&
          publicQuery.LoadingLevel == cachedQuery.LoadingLevel &&
          publicQuery.FilterValue == cachedQuery.FilterValue;
      }
      return result;
    }


    protected override IEnumerable<LookupClaim> LoadData(LookupClaimFilter query, out BusinessResult businessResult)
    {
      businessResult = new BusinessResult();
      // The service's messages are merged into the business result before the values are returned,
      // so callers see violations along with the data.
      var claims = ServiceProviderHelper<ILoadListService>.Instance.LoadClaims(query);
      businessResult.Merge(claims);
      return claims.Value.AsEnumerable();

    }

    /// <summary>
    /// Gets the displayable entities.
    /// </summary>
    /// <param name="values">The entities to display.</param>
    /// <param name="parameters">The parameters used to retrieve the displayable values.</param>
    /// <returns>A collection of <see cref="LookupClaim"/></returns>
    protected override IEnumerable<LookupClaim> GetDisplayableEntities(IEnumerable<LookupClaim> values, LookupClaimFilter parameters)
    {
      if (parameters.LoadingLevel == LoadingLevel.LISTDISPLAYFORMGIS)
      {
        List<LookupClaim> entities = new List<LookupClaim>();
        foreach (LookupClaim claim in values)
        {
          // A hidden claim is kept here only if its Id is among SelectedKeys. For example, a claim
          // with IsVisible 0 that is already selected stays in the list at this level, while the
          // same claim is dropped at the normal level.
          if (claim.IsVisible == 1 || (parameters.SelectedKeys != null && parameters.SelectedKeys.Contains(claim.Id)))
          {
            entities.Add(claim);
          }
        }
        return (from item in entities orderby item.Name select item);
      }
      if (parameters.LoadingLevel == LoadingLevel.LISTDISPLAYFORMNORMAL)
      {
        values = from item in values where item.IsVisible == 1 select item;
      }
      // Loading levels other than these two keep every claim, hidden or not; every branch returns
      // its claims ordered by Name.
      return from item in values orderby item.Name select item;
    }
  }
}
