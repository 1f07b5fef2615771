/*
 * Loads the list of document kinds from the list-loading service and hands them to lookups sorted
 * by name. The overload with an out parameter calls the overload that returns a BusinessResult, so
 * both go through one service call. The service's result is merged into a new result before its
 * value is copied over. Description registers the provider with task scope.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.ServiceModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Lanlavik.PV.Core.Printing.Document
{
    public class LookupDocumentKindDataProvider : DataProviderBase<int, LookupDocumentKind, LookupDocumentKindFilter>
    {
        public static readonly BusinessDataProviderDescription<LookupDocumentKindDataProvider> Description = new BusinessDataProviderDescription<LookupDocumentKindDataProvider>(Lanlavik.ComponentModel.ObjectScope.Task);

        protected override IEnumerable<LookupDocumentKind> LoadEntities(LookupDocumentKindFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            // The same result object is passed out as the BusinessResult, so callers get the
            // merged service outcome along with the list.
            var retour = LoadEntities(parameters, loadingKind);
            businessResult = retour;
            return retour.Value;
        }

        protected override BusinessResult<IEnumerable<LookupDocumentKind>> LoadEntities(LookupDocumentKindFilter parameters, LoadingKind loadingKind)
        {
            var retour = new BusinessResult<IEnumerable<LookupDocumentKind>>();
            // The filter parameters and loading kind are not used, so every call asks the service
            // for the full set of kinds.
            var collection = ServiceModel.ServiceProviderHelper<Lanlavik.PV.Core.List.ILoadListService>.Instance.LoadDocumentKinds();
            retour.Merge(collection);
            retour.Value = collection.Value;
            return retour;
        }

        protected override IEnumerable<LookupDocumentKind> GetDisplayableEntities(IEnumerable<LookupDocumentKind> values, LookupDocumentKindFilter parameters)
        {
            // The parameters are ignored here too. For example, kinds named "Invoice" and
            // "Delivery" are displayed as "Delivery", then "Invoice".
            return from supply in values
                   orderby supply.Name
                   select supply;
        }
    }
}
