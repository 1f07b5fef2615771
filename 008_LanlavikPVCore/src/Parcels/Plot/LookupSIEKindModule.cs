using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Lookup over kinds keyed by int; it shows the short name, which is also the sort key used by
    /// the provider.
    /// </summary>
    public class LookupSIEKindModule : UICustomLookupModule<LookupSIEKindModule, LookupSIEKind, int, LookupSIEKindFilter>
    {
        /// <summary>
        /// Return the property that"Named" the passed entity.
        /// </summary>
        /// <param name="view">View to"Named"</param>
        /// <returns>entity name</returns>
        protected override string ViewToText(EntityViewBase<LookupSIEKind> view)
        {
            return view.Entity.ShortName;
        }

        /// <summary>
        /// Get the entity from the passed key.
        /// </summary>
        /// <param name="key">Entity key</param>
        /// <returns></returns>
        protected override LookupSIEKind KeyToEntity(int key)
        {
            return InstanceFor<LookupSIEKindDataProvider>(LookupSIEKindDataProvider.Description).GetEntity(key);
        }

        /// <summary>
        /// Return the entities to be used for filter.
        /// </summary>
        /// <returns></returns>
        protected override IEnumerable<LookupSIEKind> LoadEntities()
        {
            BusinessResult businessResult;
            // The parameter entity is the filter, so setting YearId on it applies the 2023 rule to
            // the listed kinds.
            IEnumerable<LookupSIEKind> result = InstanceFor<LookupSIEKindDataProvider>(LookupSIEKindDataProvider.Description).GetEntities(this.Params.Entity, out businessResult);
            // Raises the provider's violations before the list reaches the lookup.
            ThrowBusinessResult(businessResult);
            return result;
        }
    }
}
