using System.Collections.Generic;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// LookupProductionKind lookup
    /// </summary>
    public class LookupProductionKindModule : UICustomLookupModule<LookupProductionKindModule, LookupProductionKind, int /* key type */, LookupProductionKindFilter>
    {
        /// <summary>
        /// Converts a key to LookupProductionKind item.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The entity identified by the specified key</returns>
        protected override LookupProductionKind KeyToEntity(int key)
        {
            // Resolving a key goes through the same data provider description as list loading, so
            // single lookups and lists share one provider scope.
            return this.InstanceFor<LookupProductionKindDataProvider>(LookupProductionKindDataProvider.Description).GetEntity(key);
        }

        /// <summary>
        /// override ViewToText to get LookupProductionKind name
        /// </summary>
        /// <param name="view">A view</param>
        /// <returns>the view</returns>
        protected override string ViewToText(EntityViewBase<LookupProductionKind> view)
        {
            // The displayed text is the entity name only; a view whose entity is null would fail
            // here.
            return view.Entity.Name;
        }

        /// <summary>
        /// override LoadEntities to get LookupProductionKind filtered on Name
        /// </summary>
        /// <returns>The collection of filtered LookupProductionKind</returns>
        protected override IEnumerable<LookupProductionKind> LoadEntities()
        {
            BusinessResult result;
            // The current lookup parameters are passed as the filter, and the provider rejects a
            // null filter.
            IEnumerable<LookupProductionKind> entities = this.InstanceFor<LookupProductionKindDataProvider>(LookupProductionKindDataProvider.Description).GetEntities(this.Params.Entity, out result);
            // The business result is checked before the entities are returned, so a failed service
            // call surfaces here rather than showing an empty or partial list as if it were valid.
            this.CheckBusinessResult(result);
            return entities;
        }
    }
}
