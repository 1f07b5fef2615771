/*
 * Serves LookupFertiCeilingCalculMode entities keyed by int. It passes the filter straight to
 * ILoadFertilizingService.LoadFertiCeilingCalculModes and hands back the service outcome under the
 * IEnumerable result type that DataProviderBase expects. Modules obtain the provider by passing
 * the static transient-scoped Description to InstanceFor.
 */
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Fertilizing.FertiCeiling;
using Lanlavik.Data;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Fertilizing.FertiCeiling
{
    /// <summary>
    /// LookupFertiCeilingCalculMode DataProvider
    /// </summary>
    public class LookupFertiCeilingCalculModeDataProvider : DataProviderBase<int, LookupFertiCeilingCalculMode, LookupFertiCeilingCalculModeFilter>
    {
        /// <summary>
        /// Description
        /// </summary>
        public static readonly BusinessDataProviderDescription<LookupFertiCeilingCalculModeDataProvider> Description = new BusinessDataProviderDescription<LookupFertiCeilingCalculModeDataProvider>(Lanlavik.ComponentModel.ObjectScope.Transient);

        /// <summary>
        /// Load entities
        /// </summary>
        /// <param name="parameters">Parameters of searching</param>
        /// <param name="loadingKind">Loading Kind</param>
        /// <returns>List of entities Result of operation</returns>
        protected override BusinessResult<IEnumerable<LookupFertiCeilingCalculMode>> LoadEntities(LookupFertiCeilingCalculModeFilter parameters, LoadingKind loadingKind)
        {
            // No filtering or sorting happens here; the service result is used as returned.
            BusinessResult<LookupFertiCeilingCalculModeCollection> nativeLoadingResult = ServiceProviderHelper<ILoadFertilizingService>.Instance.LoadFertiCeilingCalculModes(parameters);
            // A separate result object is needed because a BusinessResult of the collection type
            // cannot be assigned to a BusinessResult of IEnumerable: generic class types are not
            // covariant.
            BusinessResult<IEnumerable<LookupFertiCeilingCalculMode>> loadingResult = new BusinessResult<IEnumerable<LookupFertiCeilingCalculMode>>();

            loadingResult.Merge(nativeLoadingResult);
            // The value is set explicitly after the merge, so callers read the loaded collection
            // through the widened type.
            loadingResult.Value = nativeLoadingResult.Value;
            return loadingResult;
        }
    }
}
