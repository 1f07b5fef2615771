/*
 * Connects the community lookup to LookupCommunityDataProvider. Keys resolve to entities through
 * the provider, the list loads through it using the lookup's filter, and each entry is shown by
 * its Name.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Third.Farm.PLVH;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Third.Farm.PLVH
{
    public class LookupCommunityModule : UICustomLookupModule<LookupCommunityModule, LookupCommunity, Int32, LookupCommunityFilter>
    {
        protected override LookupCommunity KeyToEntity(Int32 key)
        {
            return InstanceFor<LookupCommunityDataProvider>().GetEntity(key);
        }

        protected override IEnumerable<LookupCommunity> LoadEntities()
        {
            BusinessResult businessResult;
            // Params.Entity is the filter handed to the provider. The load status goes to
            // ThrowBusinessResult before the entities are returned, so it is checked first.
            IEnumerable<LookupCommunity> entities = InstanceFor<LookupCommunityDataProvider>().GetEntities(Params.Entity, out businessResult);
            ThrowBusinessResult(businessResult);
            return entities;
        }

        protected override String ViewToText(EntityViewBase<LookupCommunity> view)
        {
            return view.Entity.Name;
        }
    }
}
