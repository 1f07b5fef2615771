using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Economic
{
    /// <summary>
    /// Lookup for choosing one of the amount kinds, keyed by id and shown by name.
    /// </summary>
    public class LookupAmountKindModule : UICustomLookupModule<LookupAmountKindModule, LookupAmountKind, int, LookupAmountKindFilter>
    {
        protected override LookupAmountKind KeyToEntity(int key)
        {
            return InstanceFor<LookupAmountKindDataProvider>(LookupAmountKindDataProvider.ContextDescription).GetEntity(key);
        }

        /// <summary>
        /// Loads the amount kinds of the lookup's filter into the cache.
        /// </summary>
        protected override IEnumerable<LookupAmountKind> LoadEntities()
        {
            BusinessResult result;
            var items = InstanceFor<LookupAmountKindDataProvider>(LookupAmountKindDataProvider.ContextDescription).GetEntities(Params.Entity, out result);
            CheckBusinessResult(result);
            return items;
        }

        protected override string ViewToText(EntityViewBase<LookupAmountKind> view)
        {
            return view.Entity.Name;
        }
    }
}
