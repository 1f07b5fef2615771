using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Fertilizing.FertiCeiling;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Data;
using Lanlavik.Windows;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Fertilizing.FertiCeiling
{
    /// <summary>
    /// Lookup FertiCeiling module
    /// </summary>
    public class LookupFertiCeilingModule : UICustomLookupModule<LookupFertiCeilingModule, LookupFertiCeiling, Guid, LookupFertiCeilingFilter>
    {
        /// <summary>
        /// Key To entity
        /// </summary>
        /// <param name="key">key</param>
        /// <returns>entity</returns>
        protected override LookupFertiCeiling KeyToEntity(Guid key)
        {
            return InstanceFor<LookupFertiCeilingDataProvider>(LookupFertiCeilingDataProvider.Description).GetEntity(key);
        }

        /// <summary>
        /// Gets all entities
        /// </summary>
        /// <returns>all entities</returns>
        protected override IEnumerable<LookupFertiCeiling> LoadEntities()
        {
            BusinessResult result;
            // Uses the lookup's current filter. Load errors come back through result and are
            // checked before the list is returned.
            var FertiCeilings = InstanceFor<LookupFertiCeilingDataProvider>(LookupFertiCeilingDataProvider.Description).GetEntities(Params.Entity, out result);

            CheckBusinessResult(result);

            return FertiCeilings;
        }

        /// <summary>
        /// View To Text
        /// </summary>
        /// <param name="view">view</param>
        /// <returns>Text</returns>
        protected override string ViewToText(EntityViewBase<LookupFertiCeiling> view)
        {
            // The text shown in the lookup is the ceiling name.
            return view.Entity.Name;
        }

        /// <summary>
        /// Entity To Key
        /// </summary>
        /// <param name="entity">entity</param>
        /// <returns>key</returns>
        protected override Guid EntityToKey(LookupFertiCeiling entity)
        {
            // The Guid id is the key that KeyToEntity resolves back into the ceiling.
            return entity.Id;
        }
    }
}
