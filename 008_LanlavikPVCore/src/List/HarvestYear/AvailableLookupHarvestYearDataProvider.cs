/*
 * Supplies LookupHarvestYear entries for a filter by delegating to the ILoadListService obtained
 * from ServiceProviderHelper. The global-scope ContextDescription is the key that modules pass to
 * InstanceFor to get this provider.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Core.List;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.List.HarvestYear
{
    public class AvailableLookupHarvestYearDataProvider : DataProviderBase<Guid, LookupHarvestYear, AvailableLookupHarvestYearFilter>
    {
        #region Static Fields

        public static readonly BusinessDataProviderDescription<AvailableLookupHarvestYearDataProvider> ContextDescription = new BusinessDataProviderDescription<AvailableLookupHarvestYearDataProvider>(ObjectScope.Global);

        #endregion


        #region Methods

        protected override IEnumerable<LookupHarvestYear> LoadEntities(AvailableLookupHarvestYearFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            // Only LoadingKind.Last calls the service, and the service's businessResult replaces
            // the empty one. Every other loading kind returns null together with an empty result.
            if (loadingKind == LoadingKind.Last)
            {
                return ServiceProviderHelper<ILoadListService>.Instance.GetAvailableLookupHarvestYears(parameters, out businessResult);
            }

            return null;
        }

        #endregion
    }
}
