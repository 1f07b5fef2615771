using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Windows.Lookups;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
	/// Implementation of the ILookupLookupAgriculturalActivityDetailModule which manages the LookupAgriculturalActivityDetail Lookup
	/// </summary>
    public class LookupAgriculturalActivityDetailModule :
            UICustomLookupModule<LookupAgriculturalActivityDetailModule, LookupAgriculturalActivityDetail, short, LookupAgriculturalActivityDetailFilter>
    {
        /// <summary>
        /// Provides a method to convert key data type to the corresponding entities
        /// </summary>
        /// <param name="key">key</param>
        /// <returns>the corresponding entities</returns>
        protected override LookupAgriculturalActivityDetail KeyToEntity(short key)
        {
            // The lookup is done through the data provider, so it uses the provider's session
            // cache.
            return this.InstanceFor<LookupAgriculturalActivityDetailDataProvider>().GetEntity(key);
        }

        /// <summary>
        /// Provide a method to load the entities
        /// </summary>
        /// <returns>A collection of entities</returns>
        protected override IEnumerable<LookupAgriculturalActivityDetail> LoadEntities()
        {
            BusinessResult businessResult;
            // The lookup's own parameter entity is used as the filter.
            IEnumerable<LookupAgriculturalActivityDetail> entitiesResult = this.InstanceFor<LookupAgriculturalActivityDetailDataProvider>().GetEntities(this.Params.Entity,
                                                                                                            out businessResult);
            // Errors reported by the provider are checked before the list is returned.
            this.CheckBusinessResult(businessResult);

            return entitiesResult;
        }

        /// <summary>
        /// Convert a entityview in a string
        /// </summary>
        /// <param name="view">entityview</param>
        /// <returns>conversion string</returns>
        protected override string ViewToText(Windows.Data.EntityViewBase<LookupAgriculturalActivityDetail> view)
        {
            // The lookup shows the entity name as its text.
            return view.Entity.Name;
        }
    }
}
