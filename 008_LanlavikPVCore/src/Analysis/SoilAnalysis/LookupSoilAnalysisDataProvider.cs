/*
 * Supplies soil analysis lookup entries. Rows come from the analysis load service and are cached
 * in a static-scope query cache. They are then trimmed to the entries a lookup may show. A cached
 * result is reused only when the base equality check passes and the farm group also matches, so
 * results for one farm group are not served for another.
 */
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Core.Analysis;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using BusinessResult = Lanlavik.Data.BusinessResult;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis
{
  /// <summary>
  /// <see cref="LookupSoilAnalysisDataProvider" /> class.
  /// </summary>
  public class LookupSoilAnalysisDataProvider : QueryPVDataProviderBase<LookupSoilAnalysisDataProvider, Guid, LookupSoilAnalysis, LookupSoilAnalysisFilter>
  {
    static LookupSoilAnalysisDataProvider()
    {
      Description.QueryCacheDescription = new Data.QueryCacheDescription<Guid, LookupSoilAnalysis, LookupSoilAnalysisFilter>(ComponentModel.ObjectScope.Static);
      Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
    }

    private static bool QueryCacheDescription_AreEqualsEvent(LookupSoilAnalysisFilter publicQuery, LookupSoilAnalysisFilter cachedQuery)
    {
      var equals = AreEqualsEvent(publicQuery, cachedQuery);
      if (equals)
      {
        equals = publicQuery.FarmGroupId == cachedQuery.FarmGroupId;
      }

      return equals;
    }

    protected override IEnumerable<LookupSoilAnalysis> LoadData(LookupSoilAnalysisFilter query, out BusinessResult businessResult)
    {
      return ServiceProviderHelper<ILoadAnalysisService>.Instance.LoadSoilAnalyses(query, out businessResult);
    }

    protected override IEnumerable<LookupSoilAnalysis> GetDisplayableEntities(IEnumerable<LookupSoilAnalysis> values, LookupSoilAnalysisFilter parameters)
    {
      var result = new List<LookupSoilAnalysis>();
      foreach (var item in values)
      {
        // An entry is kept if it is flagged visible or its Id is already among the selected keys,
        // and in both cases it must belong to the filter's farm group. For example, an entry with
        // IsVisible 0 whose Id is selected stays listed, but one from another farm group is
        // dropped even if it is selected.
        if ((item.IsVisible == 1 || ((parameters.SelectedKeys != null) && parameters.SelectedKeys.Contains(item.Id))) &&
          (item.FarmGroupId == parameters.FarmGroupId))
        {
          result.Add(item);
        }
      }
      return result.OrderBy(item => item.Name);
    }
  }
}
