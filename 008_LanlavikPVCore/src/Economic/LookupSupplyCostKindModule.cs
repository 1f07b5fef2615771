using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Economic
{
    /// <summary>
    /// Lookup for choosing one of the supply cost kinds, keyed by id and shown by name.
    /// </summary>
    public class LookupSupplyCostKindModule : UICustomLookupModule<LookupSupplyCostKindModule, LookupSupplyCostKind, int, LookupSupplyCostKindFilter>
    {
        protected override LookupSupplyCostKind KeyToEntity(int key)
        {
            return InstanceFor<LookupSupplyCostKindDataProvider>(LookupSupplyCostKindDataProvider.ContextDescription).GetEntity(key);
        }

        /// <summary>
        /// Loads the supply cost kinds of the lookup's filter into the cache.
        /// </summary>
        protected override IEnumerable<LookupSupplyCostKind> LoadEntities()
        {
            BusinessResult result;
            var items = InstanceFor<LookupSupplyCostKindDataProvider>(LookupSupplyCostKindDataProvider.ContextDescription).GetEntities(Params.Entity, out result);
            CheckBusinessResult(result);
            return items;
        }

        protected override string ViewToText(EntityViewBase<LookupSupplyCostKind> view)
        {
            return view.Entity.Name;
        }
    }
}
