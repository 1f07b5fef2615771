using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.ComponentModel;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Core.List;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// Lookup type of the invoices acquisition form
    /// </summary>
    public class LookupSupplyInvoiceKindDataProvider : DataProviderBase<int, LookupSupplyInvoiceKind, LookupSupplyInvoiceKindFilter>
    {
        /// <summary>
        /// Chargement des types des factures.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="loadingKind"></param>
        /// <returns></returns>
        protected override BusinessResult<IEnumerable<LookupSupplyInvoiceKind>> LoadEntities(LookupSupplyInvoiceKindFilter parameters, LoadingKind loadingKind)
        {
            BusinessResult<IEnumerable<LookupSupplyInvoiceKind>> res = new BusinessResult<IEnumerable<LookupSupplyInvoiceKind>>();

            // The service call's messages are merged into the result before its value is copied,
            // so errors reach the caller together with whatever value was returned.
            BusinessResult<LookupSupplyInvoiceKindCollection> ss = ServiceProviderHelper<ILoadListService>.Instance.LoadSupplyInvoiceKinds(parameters);
            res.Merge(ss);

            res.Value = ss.Value;
            return res;
        }

        /// <summary>
        /// Chargement des types des factures.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="loadingKind"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        protected override IEnumerable<LookupSupplyInvoiceKind> LoadEntities(LookupSupplyInvoiceKindFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            // Wraps the typed overload so that the business result is given back through the out
            // parameter.
            BusinessResult<IEnumerable<LookupSupplyInvoiceKind>> result = LoadEntities(parameters, loadingKind);

            businessResult = result;

            return result.Value;
        }

        /// <summary>
        /// Type business data source context
        /// </summary>
        public static readonly BusinessDataProviderDescription<LookupSupplyInvoiceKindDataProvider> ContextDescription = new BusinessDataProviderDescription<LookupSupplyInvoiceKindDataProvider>(ObjectScope.Module);
    }
}
