using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Economic;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Economic
{
    /// <summary>
    /// Provides the amount kinds of the lookup lists by id, shared at context scope, as the economic load service gives them
    /// for the filter.
    /// </summary>
    public class LookupAmountKindDataProvider : DataProviderBase<int, LookupAmountKind, LookupAmountKindFilter>
    {
        public static readonly BusinessDataProviderDescription<LookupAmountKindDataProvider> ContextDescription
            = new BusinessDataProviderDescription<LookupAmountKindDataProvider>(scope: Lanlavik.ComponentModel.ObjectScope.Context);

        protected override BusinessResult<IEnumerable<LookupAmountKind>> LoadEntities(LookupAmountKindFilter parameters, LoadingKind loadingKind)
        {
            var result = new BusinessResult<IEnumerable<LookupAmountKind>>();

            var loaded = ServiceProviderHelper<ILoadEconomicService>.Instance.LoadAmountKinds(parameters ?? new LookupAmountKindFilter());
            result.Merge(loaded);
            result.Value = loaded.Value;

            return result;
        }
    }
}
