/*
 * Loads rootstock lookup entries and decides which ones are shown. LoadEntities fetches the raw
 * list from the list-loading service and merges that call's result into the returned business
 * result. GetEntityByName and GetDisplayableEntities then work on the loaded values.
 * ContextDescription is the module-scoped key that other classes pass to InstanceFor to get this
 * provider.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.List.Rootstock;
using Lanlavik.ServiceModel;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.List.Rootstock
{
    public class LookupRootstockDataProvider : DataProviderBase<global::System.Guid, LookupRootstock, LookupRootstockFilter>
    {
        public static readonly BusinessDataProviderDescription<LookupRootstockDataProvider> ContextDescription = new BusinessDataProviderDescription<LookupRootstockDataProvider>(ObjectScope.Module);

        protected override IEnumerable<LookupRootstock> LoadEntities(LookupRootstockFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            BusinessResult<LookupRootstockCollection> result = ServiceProviderHelper<ILoadListService>.Instance.LoadRootstocks(parameters);
            businessResult.Merge(result);
            return result.Value.AsEnumerable();
        }

        protected override LookupRootstock GetEntityByName(string name, IEnumerable<LookupRootstock> values)
        {
            // Exact, case-sensitive match on Name. If names repeat, the first one wins; if none
            // match, the result is null.
            return values.FirstOrDefault(item => item.Name.Equals(name));
        }

        protected override IEnumerable<LookupRootstock> GetDisplayableEntities(IEnumerable<LookupRootstock> values, LookupRootstockFilter parameters)
        {
            // In SelectedEntities mode, DataKinds first narrows the list to local (IsReferential
            // 0) or referential (1) entries. A hidden entry is then kept only when its Id is in
            // SelectedKeys, so a record that already points at a hidden rootstock can still show
            // it.
            if (parameters.LoadingLevel == LoadingLevel.SelectedEntities)
            {
                var displayableValues = new List<LookupRootstock>();
                if (parameters.DataKinds == DataKinds.Local)
                {
                    values = values.Where(item => item.IsReferential == 0);
                }
                else if (parameters.DataKinds == DataKinds.Referential)
                {
                    values = values.Where(item => item.IsReferential == 1);
                }
                foreach (var value in values)
                {
                    if (value.IsVisible == 1 || (parameters.SelectedKeys != null && parameters.SelectedKeys.Contains(value.Id)))
                    {
                        displayableValues.Add(value);
                    }
                }
                return displayableValues.OrderBy(item => item.Name);
            }
            if (parameters.LoadingLevel == LoadingLevel.VisibleEntities)
            {
                values = values.Where(item => item.IsVisible == 1);
            }
            // At other levels, local entries (0) sort before referential ones (1), then by name.
            // VisibleEntities first drops any entry whose IsVisible is not 1.
            return values.OrderBy(item => item.IsReferential).ThenBy(item => item.Name);
        }
    }

}
