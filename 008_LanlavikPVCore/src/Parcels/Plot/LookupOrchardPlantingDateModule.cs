/*
 * Lookup control for orchard planting dates. It shows each entry by name, resolves a single Int16
 * key through LookupOrchardPlantingDateDataProvider, and loads the list with Params.Entity as the
 * filter. Because of that filter, the harvest year it carries decides which cached or freshly
 * loaded set of dates appears.
 */
using System;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common;
using Lanlavik.Data;
using Lanlavik.Windows.Lookups;
using System.Collections.Generic;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public sealed class LookupOrchardPlantingDateModule : UICustomLookupModule<LookupOrchardPlantingDateModule, LookupOrchardPlantingDate, Int16, LookupOrchardPlantingDateFilter>
    {
        #region Methods

        protected override LookupOrchardPlantingDate KeyToEntity(short key)
        {
            return InstanceFor<LookupOrchardPlantingDateDataProvider>().GetEntity(key);
        }

        protected override string ViewToText(Windows.Data.EntityViewBase<LookupOrchardPlantingDate> view)
        {
            return view.Entity.Name;
        }

        protected override IEnumerable<LookupOrchardPlantingDate> LoadEntities()
        {
            BusinessResult businessResult;
            // The business result is checked before the entries are returned, so any messages from
            // the load are handled before the lookup receives its list.
            IEnumerable<LookupOrchardPlantingDate> result = InstanceFor<LookupOrchardPlantingDateDataProvider>().GetEntities(this.Params.Entity, out businessResult);
            CheckBusinessResult(businessResult);
            return result;
        }

        #endregion Methods
    }
}
