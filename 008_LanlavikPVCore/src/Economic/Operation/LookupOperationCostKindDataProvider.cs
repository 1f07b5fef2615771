using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.Operation;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Common.Economic.OtherCreditCost;

namespace Lanlavik.PV.Core.Economic.Operation
{
    /// <summary>
    /// Provides operation cost kinds by Guid, shared at context scope. The filter argument is
    /// ignored and the full list is always loaded.
    /// </summary>
    public class LookupOperationCostKindDataProvider :
        DataProviderBase<System.Guid, LookupOperationCostKind, LookupOperationCostKindFilter>
    {
        public static readonly BusinessDataProviderDescription<LookupOperationCostKindDataProvider> ContextDescription
            = new BusinessDataProviderDescription<LookupOperationCostKindDataProvider>(objectScope: Lanlavik.ComponentModel.ObjectScope.Context);

        protected override BusinessResult<System.Collections.Generic.IEnumerable<LookupOperationCostKind>> LoadEntities(LookupOperationCostKindFilter parameters, Common.LoadingKind loadingKind)
        {
            var result = new BusinessResult<System.Collections.Generic.IEnumerable<LookupOperationCostKind>>();

            var temp = ServiceProviderHelper<ILoadListService>.Instance.LoadOperationCostKinds();
            result.Merge(temp);
            // The value is copied even on failure so callers still get what the service returned.
            result.Value = temp.Value;

            return result;
        }
    }
}
