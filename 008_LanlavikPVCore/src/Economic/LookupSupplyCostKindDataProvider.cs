using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Economic;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Economic
{
    /// <summary>
    /// Provides the supply cost kinds of the lookup lists by id, shared at context scope, as the economic load service gives them
    /// for the filter.
    /// </summary>
    public class LookupSupplyCostKindDataProvider : DataProviderBase<int, LookupSupplyCostKind, LookupSupplyCostKindFilter>
    {
        public static readonly BusinessDataProviderDescription<LookupSupplyCostKindDataProvider> ContextDescription
            = new BusinessDataProviderDescription<LookupSupplyCostKindDataProvider>(scope: Lanlavik.ComponentModel.ObjectScope.Context);

        protected override BusinessResult<IEnumerable<LookupSupplyCostKind>> LoadEntities(LookupSupplyCostKindFilter parameters, LoadingKind loadingKind)
        {
            var result = new BusinessResult<IEnumerable<LookupSupplyCostKind>>();

            var loaded = ServiceProviderHelper<ILoadEconomicService>.Instance.LoadSupplyCostKinds(parameters ?? new LookupSupplyCostKindFilter());
            result.Merge(loaded);
            result.Value = loaded.Value;

            return result;
        }
    }
}
