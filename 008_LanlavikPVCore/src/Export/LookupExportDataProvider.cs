using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Export;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Core.Import;
using Lanlavik.PV.Common.DataProvider;


namespace Lanlavik.PV.Core.Export
{
  /// <summary>
  /// Provider for export object.
  /// </summary>
  public class LookupExportDataProvider : DataProviderBase<Guid, LookupExport, LookupExportFilter>
  {
    /// <summary>
    /// Returns a BusinessResult containing an <see cref="System.Collections.Generic.IEnumerable{T}">enumerable</see> fill by selected parameters.
    /// </summary>
    /// <param name="parameters">Load filter containing selected parameters for query.</param>
    /// <param name="loadingKind">Eventual loading kind for loading method.</param>
    /// <returns>Business result containing an enumerable fill by found elements.</returns>
    protected override BusinessResult<IEnumerable<LookupExport>> LoadEntities(LookupExportFilter parameters, LoadingKind loadingKind)
    {
      // Every load goes to the import/export service; the filter passes through unchanged and the
      // loading kind is ignored.
      return Lanlavik.ServiceModel.ServiceProviderHelper<ILoadIEService>.Instance.LoadExport(parameters);
    }

    /// <summary>
    /// Returns a BusinessResult containing an <see cref="System.Collections.Generic.IEnumerable{T}">collection</see> and fill by selected parameters.
    /// </summary>
    /// <param name="parameters">Load filter containing selected parameters for query.</param>
    /// <param name="loadingKind">Eventual loading kind for loading method.</param>
    /// <param name="businessResult">Business result containing errors.</param>
    /// <returns>Enumerable containing founded elements fill by filter.</returns>
    protected override IEnumerable<LookupExport> LoadEntities(LookupExportFilter parameters,
                                                                         LoadingKind loadingKind,
                                                                         out BusinessResult businessResult)
    {
      // Adapter for the out-parameter overload: it reuses the service call above and hands back
      // the same result as both the error holder and the value.
      BusinessResult<IEnumerable<LookupExport>> result = this.LoadEntities(parameters, loadingKind);
      businessResult = result;
      // When the service reports errors, the value returned here is whatever the result carries,
      // and callers must check businessResult before trusting it.
      return result.Value;
    }

    /// <summary>
    /// The description for a context initialized with an <see cref="LookupExportDataProvider" /> object.
    /// </summary>
    /// <value>The context description.</value>
    public static readonly BusinessDataProviderDescription<LookupExportDataProvider> ContextDescription =
      new BusinessDataProviderDescription<LookupExportDataProvider>(ObjectScope.ApplicationContext);
  }
}
