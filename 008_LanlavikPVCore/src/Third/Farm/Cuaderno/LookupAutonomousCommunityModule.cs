/*
 * Backs a lookup control for autonomous communities by reading from the
 * LookupAutonomousCommunityDataProvider instance tied to its Description. A single key resolves
 * through GetEntity, and the full list loads with the current Params.Entity as the filter. Each
 * entry is shown by its Name.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Common.Third.Farm.Cuaderno;

namespace Lanlavik.PV.Core.Third.Farm.Cuaderno
{
    public sealed class LookupAutonomousCommunityModule : UICustomLookupModule<LookupAutonomousCommunityModule, LookupAutonomousCommunity, short, LookupAutonomousCommunityFilter>
    {
        protected override LookupAutonomousCommunity KeyToEntity(short key)
        {
            return InstanceFor<LookupAutonomousCommunityDataProvider>(LookupAutonomousCommunityDataProvider.Description).GetEntity(key);
        }

        protected override IEnumerable<LookupAutonomousCommunity> LoadEntities()
        {
            BusinessResult businessResult;
            var entities = InstanceFor<LookupAutonomousCommunityDataProvider>(LookupAutonomousCommunityDataProvider.Description).GetEntities(Params.Entity, out businessResult);
            // This check is needed here because LoadData returns result.Value without looking at
            // the business result itself.
            ThrowBusinessResult(businessResult);
            return entities;
        }

        protected override string ViewToText(EntityViewBase<LookupAutonomousCommunity> view)
        {
            return view.Entity.Name;
        }
    }
}
