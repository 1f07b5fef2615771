using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.Windows.Lookups;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
	/// Implementation of the ILookupLookupChartKindModule which manages the LookupChartKind Lookup
	/// </summary>
    public class LookupChartKindModule :
            UICustomLookupModule<LookupChartKindModule, LookupChartKind, ChartKind, LookupChartKindFilter>
    {
        /// <summary>
        /// Provide a method to load the entities
        /// </summary>
        /// <returns>A collection of entities</returns>
        protected override IEnumerable<LookupChartKind> LoadEntities()
        {
            BusinessResult businessResult;
            // Chart kinds come from the provider, so they depend on the current user's rights.
            IEnumerable<LookupChartKind> entitiesResult = this.InstanceFor<LookupChartKindDataProvider>().GetEntities(this.Params.Entity,
                                                                                                            out businessResult);
            // Errors reported by the provider are checked before the list is returned.
            this.CheckBusinessResult(businessResult);

            return entitiesResult;
        }

        /// <summary>
        /// Provides a method to convert key data type to the corresponding entities
        /// </summary>
        /// <param name="key">key</param>
        /// <returns>the corresponding entities</returns>
        protected override LookupChartKind KeyToEntity(ChartKind key)
        {
            // The key is a ChartKind value, so it only resolves if that kind was listed for the
            // current user's rights.
            return this.InstanceFor<LookupChartKindDataProvider>().GetEntity(key);
        }

        /// <summary>
        /// Convert a entityview in a string
        /// </summary>
        /// <param name="view">entityview</param>
        /// <returns>conversion string</returns>
        protected override string ViewToText(Windows.Data.EntityViewBase<LookupChartKind> view)
        {
            return view.Entity.Name;
        }

    }
}
