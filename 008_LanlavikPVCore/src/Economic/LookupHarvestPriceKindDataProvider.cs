using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Economic;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Economic
{
    /// <summary>
    /// Provides the harvest price kinds of the lookup lists by id, shared at context scope, as the economic load service gives
    /// them for the filter.
    /// </summary>
    public class LookupHarvestPriceKindDataProvider : DataProviderBase<short, LookupHarvestPriceKind, LookupHarvestPriceKindFilter>
    {
        public static readonly BusinessDataProviderDescription<LookupHarvestPriceKindDataProvider> Description
            = new BusinessDataProviderDescription<LookupHarvestPriceKindDataProvider>(scope: Lanlavik.ComponentModel.ObjectScope.Context);

        protected override BusinessResult<IEnumerable<LookupHarvestPriceKind>> LoadEntities(LookupHarvestPriceKindFilter parameters, LoadingKind loadingKind)
        {
            var result = new BusinessResult<IEnumerable<LookupHarvestPriceKind>>();

            var loaded = ServiceProviderHelper<ILoadEconomicService>.Instance.LoadHarvestPriceKinds(parameters ?? new LookupHarvestPriceKindFilter());
            result.Merge(loaded);
            result.Value = loaded.Value;

            return result;
        }
    }
}
