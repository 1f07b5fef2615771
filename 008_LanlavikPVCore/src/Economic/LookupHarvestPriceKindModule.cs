using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Economic
{
    /// <summary>
    /// Lookup for choosing one of the harvest price kinds, keyed by id and shown by name.
    /// </summary>
    public class LookupHarvestPriceKindModule : UICustomLookupModule<LookupHarvestPriceKindModule, LookupHarvestPriceKind, short, LookupHarvestPriceKindFilter>
    {
        protected override LookupHarvestPriceKind KeyToEntity(short key)
        {
            return InstanceFor<LookupHarvestPriceKindDataProvider>(LookupHarvestPriceKindDataProvider.Description).GetEntity(key);
        }

        /// <summary>
        /// Loads the harvest price kinds of the lookup's filter into the cache.
        /// </summary>
        protected override IEnumerable<LookupHarvestPriceKind> LoadEntities()
        {
            BusinessResult result;
            var items = InstanceFor<LookupHarvestPriceKindDataProvider>(LookupHarvestPriceKindDataProvider.Description).GetEntities(Params.Entity, out result);
            CheckBusinessResult(result);
            return items;
        }

        protected override string ViewToText(EntityViewBase<LookupHarvestPriceKind> view)
        {
            return view.Entity.Name;
        }
    }
}
