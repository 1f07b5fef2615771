/*
 * Supplies lookup label variables for one sheet business kind, loaded through the label settings
 * service and cached at module scope. The static constructor installs the cache description and an
 * equality handler, so a cached query is reused only when its business kind matches and the base
 * comparison also agrees. LoadData copies the kind into a LabelVariableFilter, calls the service
 * and returns both the value and its business result. GetDisplayableEntities then drops hidden
 * keys and sorts by name.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Core.Map.Config.ConfigMap;
using Lanlavik.ServiceModel;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Labels
{
    public class LookupLabelVariableDataProvider : QueryPVDataProviderBase<LookupLabelVariableDataProvider, System.Guid, LookupLabelVariable, LookupLabelVariableFilter>
    {
        public LookupLabelVariableDataProvider()
        {
        }

        static LookupLabelVariableDataProvider()
        {
            Description.QueryCacheDescription = new QueryCacheDescription<System.Guid, LookupLabelVariable, LookupLabelVariableFilter>(ComponentModel.ObjectScope.Module);
            // Without this handler two filters that differ only in SheetBusinessKindKind could
            // share one cache entry and return the wrong kind's variables.
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        private static bool QueryCacheDescription_AreEqualsEvent(LookupLabelVariableFilter publicQuery, LookupLabelVariableFilter cachedQuery)
        {
            return publicQuery.SheetBusinessKindKind == cachedQuery.SheetBusinessKindKind && QueryPVDataProviderBase<LookupLabelVariableDataProvider, System.Guid, LookupLabelVariable, LookupLabelVariableFilter>.AreEqualsEvent(publicQuery, cachedQuery);
        }
        protected override IEnumerable<LookupLabelVariable> LoadData(LookupLabelVariableFilter query, out BusinessResult businessResult)
        {
            LabelVariableFilter filter = new LabelVariableFilter()
            {
                SheetBusinessKindKind = query.SheetBusinessKindKind
            };
            BusinessResult<List<LookupLabelVariable>> result = ServiceProviderHelper<ILabelSettingsService>.Instance.LoadLabelVariable(filter);
            // The whole result is handed back through the out parameter so the base class sees the
            // service's status, even when Value is empty or null.
            businessResult = result;
            return result.Value;
        }

        protected override IEnumerable<LookupLabelVariable> GetDisplayableEntities(IEnumerable<LookupLabelVariable> values, LookupLabelVariableFilter parameters)
        {
            // With no hidden keys the values come back in load order, unsorted. Only the filtered
            // path below is ordered by Name.
            if (parameters.HiddenKeys == null) return values;

            return values.Where(item => !parameters.HiddenKeys.Contains(item.Id)).OrderBy(item => item.Name);
        }
    }
}
