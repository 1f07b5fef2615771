/*
 * Lookup UI module for preventive measures that fetches single entries and filtered lists through
 * LookupPreventiveMeasureDataProvider and shows each entry by its ShortName.
 */
using System.Collections.Generic;
using Lanlavik.PV.Common.Third.Farm.Cuaderno;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Third.Farm.Cuaderno
{
    public sealed class LookupPreventiveMeasureModule : UICustomLookupModule<LookupPreventiveMeasureModule, LookupPreventiveMeasure, short, LookupPreventiveMeasureFilter>
    {
        protected override LookupPreventiveMeasure KeyToEntity(short key)
        {
            return InstanceFor<LookupPreventiveMeasureDataProvider>().GetEntity(key);
        }

        protected override IEnumerable<LookupPreventiveMeasure> LoadEntities()
        {
            // Params.Entity serves as the filter, and the provider's business result goes through
            // ThrowBusinessResult before the entities are returned to the lookup.
            var enityes = InstanceFor<LookupPreventiveMeasureDataProvider>().GetEntities(Params.Entity, out var result);
            ThrowBusinessResult(result);
            return enityes;
        }

        protected override string ViewToText(EntityViewBase<LookupPreventiveMeasure> view)
        {
            return view.Entity.ShortName;
        }
    }
}
