/*
 * A lookup UI module for spreading units that gets all its data from the
 * LookupSpreadingUnitDataProvider instance registered for that provider's Description. Keys are
 * resolved to single entities, each entry is shown by its Name, and the full list is loaded with
 * the module's Params.Entity as the filter.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Map.Spreading
{
    public class LookupSpreadingUnitModule : UICustomLookupModule<LookupSpreadingUnitModule,
                                    LookupSpreadingUnit,
                                    Guid,
                                    LookupSpreadingUnitFilter>
    {
        protected override LookupSpreadingUnit KeyToEntity(Guid key)
        {
            return InstanceFor<LookupSpreadingUnitDataProvider>(LookupSpreadingUnitDataProvider.Description).GetEntity(key);
        }

        protected override string ViewToText(EntityViewBase<LookupSpreadingUnit> view)
        {
            return view.Entity.Name;
        }

        protected override IEnumerable<LookupSpreadingUnit> LoadEntities()
        {
            BusinessResult businessResult;
            var pvExploitations = InstanceFor<LookupSpreadingUnitDataProvider>(LookupSpreadingUnitDataProvider.Description).GetEntities(this.Params.Entity, out businessResult);
            // The business result is checked before the entities are handed back, so any errors it
            // reports are dealt with before the list is used.
            CheckBusinessResult(businessResult);
            return pvExploitations;
        }
    }
}
