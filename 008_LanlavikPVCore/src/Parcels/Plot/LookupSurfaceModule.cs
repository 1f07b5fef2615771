using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Lookup over the surfaces (surface kinds of the plots, SPE and ZNT surfaces), showing each by its Name.
    /// </summary>
    public sealed class LookupSurfaceModule : UICustomLookupModule<LookupSurfaceModule, LookupSurface, Guid, LookupSurfaceFilter>
    {
        protected override IEnumerable<LookupSurface> LoadEntities()
        {
            // Params.Entity is the filter the screens set in their Initialize handlers; a failed load is reported
            // before the list is returned.
            var surfaces = InstanceFor<LookupSurfaceDataProvider>(LookupSurfaceDataProvider.Description).GetEntities(Params.Entity, out var businessResult);
            CheckBusinessResult(businessResult);
            return surfaces;
        }

        protected override string ViewToText(EntityViewBase<LookupSurface> view)
        {
            return view.Entity.Name;
        }

        protected override LookupSurface KeyToEntity(Guid key)
        {
            return InstanceFor<LookupSurfaceDataProvider>(LookupSurfaceDataProvider.Description).GetEntity(key);
        }
    }
}
