/*
 * Connects the region kind lookup to LookupRegionKindDataProvider. The provider resolves keys to
 * entities and loads the list with the lookup's filter, and each entry is displayed by its Name.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Third.Farm.PLVH;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Third.Farm.PLVH
{
    public class LookupRegionKindModule : UICustomLookupModule<LookupRegionKindModule, LookupRegionKind, Int32, LookupRegionKindFilter>
    {
        protected override LookupRegionKind KeyToEntity(Int32 key)
        {
            return InstanceFor<LookupRegionKindDataProvider>().GetEntity(key);
        }

        protected override IEnumerable<LookupRegionKind> LoadEntities()
        {
            BusinessResult businessResult;
            // Params.Entity serves as the query filter. The load status is passed to
            // ThrowBusinessResult before the entities are returned, so it is checked before any
            // list leaves this method.
            IEnumerable<LookupRegionKind> entities = InstanceFor<LookupRegionKindDataProvider>().GetEntities(Params.Entity, out businessResult);
            ThrowBusinessResult(businessResult);
            return entities;
        }

        protected override String ViewToText(EntityViewBase<LookupRegionKind> view)
        {
            return view.Entity.Name;
        }
    }
}
