using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Lookup over crops keyed by Guid; the displayed text is the crop name and the list comes from
    /// the crop data provider using the lookup's own filter.
    /// </summary>
    public class LookupSIECropModule : UICustomLookupModule<LookupSIECropModule, LookupSIECrop, Guid, LookupSIECropFilter>
    {
        /// <summary>
        /// Return the property that"Named" the passed entity.
        /// </summary>
        /// <param name="view">View to"Named"</param>
        /// <returns>entity name</returns>
        protected override string ViewToText(EntityViewBase<LookupSIECrop> view)
        {
            return view.Entity.Name;
        }
        /// <summary>
        /// Get the entity from the passed key.
        /// </summary>
        /// <param name="key">Entity key</param>
        /// <returns></returns>
        protected override LookupSIECrop KeyToEntity(Guid key)
        {
            return InstanceFor<LookupSIECropDataProvider>(LookupSIECropDataProvider.Description).GetEntity(key);
        }
        /// <summary>
        /// Return the entities to be used for filter.
        /// </summary>
        /// <returns></returns>
        protected override IEnumerable<LookupSIECrop> LoadEntities()
        {
            BusinessResult businessResult;
            // The filter passed is the lookup's current parameter entity, so ids, search text and
            // other criteria set on it drive what is listed.
            IEnumerable<LookupSIECrop> result = InstanceFor<LookupSIECropDataProvider>(LookupSIECropDataProvider.Description).GetEntities(this.Params.Entity, out businessResult);
            // Raises any violations carried by the business result before the list is handed to
            // the lookup.
            ThrowBusinessResult(businessResult);
            return result;
        }
    }
}
