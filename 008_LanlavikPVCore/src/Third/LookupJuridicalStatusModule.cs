/*
 * Supplies a lookup of juridical statuses: one status is fetched by its integer key, the full list
 * is loaded from the data provider using the current filter entity and sorted by name, and each
 * entry is shown as its name.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Third;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Third
{
    public class LookupJuridicalStatusModule : UICustomLookupModule<LookupJuridicalStatusModule, LookupJuridicalStatus, int, LookupJuridicalStatusFilter>
    {
        protected override LookupJuridicalStatus KeyToEntity(int key)
        {
            return InstanceFor<LookupJuridicalStatusDataProvider>(LookupJuridicalStatusDataProvider.Description).GetEntity(key);
        }
        protected override IEnumerable<LookupJuridicalStatus> LoadEntities()
        {
            BusinessResult result;
            // Params.Entity is passed as the filter, and the provider reports any problems through
            // result.
            IEnumerable<LookupJuridicalStatus> entities = InstanceFor<LookupJuridicalStatusDataProvider>(LookupJuridicalStatusDataProvider.Description).GetEntities(Params.Entity, out result);
            // Violations go to ThrowBusinessResult before the list is sorted or returned.
            if (result.HasViolations())
                ThrowBusinessResult(result);
            // OrderBy is deferred and stable, so sorting runs when the list is enumerated, and
            // equal names keep the provider's order.
            return entities.OrderBy(e => e.Name);
        }
        protected override string ViewToText(EntityViewBase<LookupJuridicalStatus> view)
        {
            return view.Entity.Name;
        }
    }
}
