/*
 * Connects the wind direction lookup control to LookupWindDirectionDataProvider: a key is turned
 * into an entity through GetEntity, the item list comes from GetEntities with the module's current
 * filter, and each entry is displayed by its Name.
 */
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.Weather;
using Lanlavik.Windows.Lookups;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Action
{
    public class LookupWindDirectionModule : UICustomLookupModule<LookupWindDirectionModule, LookupWindDirection, int, LookupWindDirectionFilter>
    {
        protected override LookupWindDirection KeyToEntity(int key)
        {
            // For an unknown key this returns the unset Value from GetEntity; messages from that
            // lookup are not passed on.
            return InstanceFor<LookupWindDirectionDataProvider>(LookupWindDirectionDataProvider.Description).GetEntity(key);
        }

        protected override IEnumerable<LookupWindDirection> LoadEntities()
        {
            var result = InstanceFor<LookupWindDirectionDataProvider>(LookupWindDirectionDataProvider.Description).GetEntities(Params.Entity);

            // Raises violations as an exception so the control never receives a list from a failed
            // load.
            if (result.HasViolations()) ThrowBusinessResult(result);

            return result.Value;
        }
        protected override string ViewToText(EntityViewBase<LookupWindDirection> view)
        {
            // Shows the Name the filter searches.
            return view.Entity.Name;
        }
    }
}
