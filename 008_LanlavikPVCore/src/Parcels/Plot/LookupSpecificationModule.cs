using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    // Do not modify generated classes, use class extension instead.

    /// <summary>
    /// Class providing UI lookup implementation for <see cref="Lanlavik.PV.Common.Parcels.Plot.Specification.LookupSpecification"/>.
    /// </summary>
    public sealed class LookupSpecificationModule : UICustomLookupModule<LookupSpecificationModule, Lanlavik.PV.Common.Parcels.Plot.Specification.LookupSpecification, Guid, LookupSpecificationFilter>
    {
        /// <summary>
        /// Updates the Query object then calls the data provider so as to retrieve the list of entities.
        /// </summary>
        /// <returns>Entities retrieved from the data provider.</returns>
        protected override IEnumerable<Lanlavik.PV.Common.Parcels.Plot.Specification.LookupSpecification> LoadEntities()
        {
            BusinessResult lResult = null;
            // Entities come through the shared provider instance, so equal filters hit the
            // application-wide query cache instead of calling the service again.
            IEnumerable<Lanlavik.PV.Common.Parcels.Plot.Specification.LookupSpecification> lResults = InstanceFor<LookupSpecificationDataProvider>(LookupSpecificationDataProvider.Description).GetEntities(Params.Entity, out lResult);
            // The business result is checked before the entities are returned, so service errors
            // surface here rather than as an empty list.
            this.CheckBusinessResult(lResult);

            return lResults;

        }
        /// <summary>
        /// Creates the text displayed by the lookup from the current view value.
        /// </summary>
        /// <param name="view">The View that holds the entity.</param>
        /// <returns>The text displayed by the lookup.</returns>
        protected override string ViewToText(EntityViewBase<Lanlavik.PV.Common.Parcels.Plot.Specification.LookupSpecification> view)
        {
            // The displayed text is the entity name, matching the name ordering used for the list.
            return view.Entity.Name;
        }

        /// <summary>
        /// Return the entity associated with key.
        /// </summary>        
        /// <param name="key">Key of the entity.</param>
        /// <returns>Entity associated with key</returns>
        protected override Lanlavik.PV.Common.Parcels.Plot.Specification.LookupSpecification KeyToEntity(Guid key)
        {
            // Key resolution goes through the same provider, so the shown text for a stored key
            // uses the same cached data as the list.
            return InstanceFor<LookupSpecificationDataProvider>(LookupSpecificationDataProvider.Description).GetEntity(key);
        }
    }
}
