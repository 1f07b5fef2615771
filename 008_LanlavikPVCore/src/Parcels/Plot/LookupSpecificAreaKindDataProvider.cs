/*
 * Supplies LoadEntities for the generic base provider, passing each filter straight to the parcels
 * service with no local caching or filtering.
 */
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.ServiceModel;



namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// LookupSpecificAreaKindDataProvider class
    /// </summary>
    public class LookupSpecificAreaKindDataProvider : Lanlavik.PV.Common.DataProvider.DataProviderBase<int, LookupSpecificAreaKind, LookupSpecificAreaKindFilter>
    {

        public static readonly BusinessDataProviderDescription<LookupSpecificAreaKindDataProvider> Description = new BusinessDataProviderDescription<LookupSpecificAreaKindDataProvider>(ObjectScope.LifeTime);

        protected override BusinessResult<IEnumerable<LookupSpecificAreaKind>> LoadEntities(LookupSpecificAreaKindFilter parameters, LoadingKind loadingKind)
        {
            // A null filter is rejected before any service call is made.
            ParameterHelper.CheckNullParameter(parameters, nameof(parameters));

            var result = new BusinessResult<IEnumerable<LookupSpecificAreaKind>>();
            var loadedData = ServiceProviderHelper<ILoadParcelsService>.Instance.LoadSpecificAreaKinds(parameters);

            // Merge carries over the service messages, and Value is then set separately so the
            // entity list passes through unchanged.
            result.Merge(loadedData);
            result.Value = loadedData.Value;

            return result;
        }
    }
}
