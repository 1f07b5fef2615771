using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// LookupProductionKind DataProvider
    /// </summary>
    public class LookupProductionKindDataProvider : DataProviderBase<int, LookupProductionKind, LookupProductionKindFilter>
    {
        /// <summary>
        /// Business DataProvider description
        /// </summary>
        public static readonly BusinessDataProviderDescription<LookupProductionKindDataProvider> Description = new BusinessDataProviderDescription<LookupProductionKindDataProvider>(ObjectScope.Kernel);

        #region DataProviderBase

        /// <summary>
        /// override LoadEntities to call LoadProductionKind WebService.
        /// </summary>
        /// <param name="parameters">The Filter Entity</param>
        /// <param name="loadingKind">LoadingKind enumeration</param>
        /// <returns>A BusinessResult, result of Service Call of type Collection of LookupProductionKind</returns>
        protected override BusinessResult<System.Collections.Generic.IEnumerable<LookupProductionKind>> LoadEntities(LookupProductionKindFilter parameters, LoadingKind loadingKind)
        {
            // check filter isn't null
            ParameterHelper.CheckNullParameter(parameters, "parameters");

            // call data
            BusinessResult<System.Collections.Generic.IEnumerable<LookupProductionKind>> serviceResult = new BusinessResult<System.Collections.Generic.IEnumerable<LookupProductionKind>>();

            // The service returns a concrete collection type, while this override must return a
            // result typed as an enumerable, so a new result of the wider type is built instead of
            // returning the service result directly.
            BusinessResult<LookupProductionKindCollection> localResult = ServiceProviderHelper<Core.List.ILoadListService>.Instance.LoadProductionKind(parameters);
            // Merge carries the service call's messages and status into the returned result;
            // without it, errors raised by the service would not reach callers.
            serviceResult.Merge(localResult);
            // The value is copied separately because merging the status does not set it.
            serviceResult.Value = localResult.Value;

            return serviceResult;
        }

        #endregion
    }
}
