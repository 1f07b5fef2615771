/*
 * Connects the weather kind lookup control to LookupWeatherKindDataProvider: keys are resolved to
 * entities through GetEntity, the list comes from GetEntities with the module's current filter,
 * and each row is shown by its Name.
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
    public class LookupWeatherKindModule : UICustomLookupModule<LookupWeatherKindModule, LookupWeatherKind, int, LookupWeatherKindFilter>
    {
        protected override LookupWeatherKind KeyToEntity(int key)
        {
            // An unknown key yields the unset Value from GetEntity; any messages from that lookup
            // are not surfaced here.
            return InstanceFor<LookupWeatherKindDataProvider>(LookupWeatherKindDataProvider.Description).GetEntity(key);
        }

        protected override IEnumerable<LookupWeatherKind> LoadEntities()
        {
            var result = InstanceFor<LookupWeatherKindDataProvider>(LookupWeatherKindDataProvider.Description).GetEntities(Params.Entity);

            // Violations are raised as an exception instead of handing the control a partial or
            // null list.
            if (result.HasViolations()) ThrowBusinessResult(result);

            return result.Value;
        }
        protected override string ViewToText(EntityViewBase<LookupWeatherKind> view)
        {
            // Shows the Name the filter searches.
            return view.Entity.Name;
        }
    }
}
