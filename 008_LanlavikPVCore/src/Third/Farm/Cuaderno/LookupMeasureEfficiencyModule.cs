/*
 * Lookup UI module for measure efficiencies that fetches single entries and lists through
 * LookupMeasureEfficiencyDataProvider and shows each entry by its Name.
 */
using System.Collections.Generic;
using Lanlavik.PV.Common.Third.Farm.Cuaderno;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Third.Farm.Cuaderno
{
    public sealed class LookupMeasureEfficiencyModule : UICustomLookupModule<LookupMeasureEfficiencyModule, LookupMeasureEfficiency, short, LookupMeasureEfficiencyFilter>
    {
        protected override LookupMeasureEfficiency KeyToEntity(short key)
        {
            return InstanceFor<LookupMeasureEfficiencyDataProvider>().GetEntity(key);
        }

        protected override IEnumerable<LookupMeasureEfficiency> LoadEntities()
        {
            // Params.Entity serves as the filter, and the provider's business result goes through
            // ThrowBusinessResult before the entities are returned to the lookup.
            var enityes = InstanceFor<LookupMeasureEfficiencyDataProvider>().GetEntities(Params.Entity, out var result);
            ThrowBusinessResult(result);
            return enityes;
        }

        protected override string ViewToText(EntityViewBase<LookupMeasureEfficiency> view)
        {
            return view.Entity.Name;
        }
    }
}
