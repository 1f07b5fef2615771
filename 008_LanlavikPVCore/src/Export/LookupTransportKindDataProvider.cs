using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Export;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Common.DataProvider;


namespace Lanlavik.PV.Core.Export
{
  /// <summary>
  /// Provider for transport kind object.
  /// </summary>
  public class LookupTransportKindDataProvider : DataProviderBase<Int32, LookupTransportKind, LookupTransportKindFilter>
  {
    /// <summary>
    /// Returns a BusinessResult containing an <see cref="System.Collections.Generic.IEnumerable{T}">enumerable</see> fill by selected parameters.
    /// </summary>
    /// <param name="parameters">Load filter containing selected parameters for query.</param>
    /// <param name="loadingKind">Eventual loading kind for loading method.</param>
    /// <returns>Business result containing an enumerable fill by found elements.</returns>
    protected override BusinessResult<IEnumerable<LookupTransportKind>> LoadEntities(LookupTransportKindFilter parameters, LoadingKind loadingKind)
    {
      // Transport kinds come from the list service; the filter passes through unchanged and the
      // loading kind is ignored.
      return Lanlavik.ServiceModel.ServiceProviderHelper<ILoadListService>.Instance.LoadTransportKinds(parameters);
    }

    /// <summary>
    /// Returns a BusinessResult containing an <see cref="System.Collections.Generic.IEnumerable{T}">collection</see> and fill by selected parameters.
    /// </summary>
    /// <param name="parameters">Load filter containing selected parameters for query.</param>
    /// <param name="loadingKind">Eventual loading kind for loading method.</param>
    /// <param name="businessResult">Business result containing errors.</param>
    /// <returns>Enumerable containing founded elements fill by filter.</returns>
    protected override IEnumerable<LookupTransportKind> LoadEntities(LookupTransportKindFilter parameters,
                                                                         LoadingKind loadingKind,
                                                                         out BusinessResult businessResult)
    {
      // Adapter for the out-parameter overload: it reuses the service call above and returns the
      // same result as both the error holder and the value.
      BusinessResult<IEnumerable<LookupTransportKind>> result = this.LoadEntities(parameters, loadingKind);
      businessResult = result;
      // The value is returned even when businessResult holds errors, so callers check it first.
      return result.Value;
    }

    /// <summary>
    /// The description for a context initialized with an <see cref="LookupTransportKindDataProvider" /> object.
    /// </summary>
    /// <value>The context description.</value>
    public static readonly BusinessDataProviderDescription<LookupTransportKindDataProvider> ContextDescription =
      new BusinessDataProviderDescription<LookupTransportKindDataProvider>(ObjectScope.ApplicationContext);
  }
}
