/*
 * Connects the farm mode lookup to LookupFarmModeDataProvider. Key lookup and list loading both go
 * through the provider, and each entry is shown by its Name.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Third.Farm.PLVH;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Third.Farm.PLVH
{
    internal class LookupFarmModeModule : UICustomLookupModule<LookupFarmModeModule, LookupFarmMode, Int32, LookupFarmModeFilter>
    {
        protected override LookupFarmMode KeyToEntity(Int32 key)
        {
            return InstanceFor<LookupFarmModeDataProvider>().GetEntity(key);
        }

        protected override IEnumerable<LookupFarmMode> LoadEntities()
        {
            BusinessResult businessResult;
            // The lookup's Params.Entity acts as the filter. The returned status goes to
            // ThrowBusinessResult before the entities are handed back, so it is checked first.
            IEnumerable<LookupFarmMode> entities = InstanceFor<LookupFarmModeDataProvider>().GetEntities(Params.Entity, out businessResult);
            ThrowBusinessResult(businessResult);
            return entities;
        }

        protected override String ViewToText(EntityViewBase<LookupFarmMode> view)
        {
            return view.Entity.Name;
        }
    }
}
