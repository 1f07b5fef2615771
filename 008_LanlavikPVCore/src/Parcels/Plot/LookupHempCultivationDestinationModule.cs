/*
 * Lookup module that shows hemp cultivation destinations. It resolves single keys and loads full
 * lists through LookupHempCultivationDestinationDataProvider, and it displays each entry by its
 * Name.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.List.PACList;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
	/// The lookup view model of <see cref="LookupHempCultivationDestination"/>
	/// </summary>
    public sealed class LookupHempCultivationDestinationModule : UICustomLookupModule<LookupHempCultivationDestinationModule, LookupHempCultivationDestination, short, LookupHempCultivationDestinationFilter>
    {
        #region Methods

        /// <inheritdoc/>
        protected override LookupHempCultivationDestination KeyToEntity(short key)
        {
            // A key is resolved through the data provider, which keeps its cached entries per
            // harvest year.
            return InstanceFor<LookupHempCultivationDestinationDataProvider>().GetEntity(key);
        }

        /// <inheritdoc/>
        protected override string ViewToText(EntityViewBase<LookupHempCultivationDestination> view)
        {
            // The displayed text is the entity's Name alone.
            return view.Entity.Name;
        }

        /// <inheritdoc/>
        protected override IEnumerable<LookupHempCultivationDestination> LoadEntities()
        {
            BusinessResult businessResult;
            // The module's current filter, Params.Entity, is passed on as the query. Its harvest
            // year selects which cached list is used.
            var newEntities = InstanceFor<LookupHempCultivationDestinationDataProvider>().GetEntities(Params.Entity, out businessResult);

            // The business result from the load is checked before the entities are returned.
            CheckBusinessResult(businessResult);

            return newEntities;
        }
        #endregion
    }
}
