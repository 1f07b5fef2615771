using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Windows.Lookups.Internal;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Class providing UI lookup implementation for <see cref="LookupPlot"/>: the plots the filter of its Params asks for,
    /// loaded through the plot lookup's data provider, shown by their name.
    /// </summary>
    public sealed class LookupPlotModule : UILookupModuleBase<LookupPlotModule, LookupPlot, LookupPlotView, Guid, LookupPlotFilter, LookupPlotFilterView<LookupPlotFilter>>
    {
        /// <summary>
        /// True when the lookup is opened from the ferti input: its plots then show the sowing date of their ferti plot.
        /// </summary>
        public bool IsFromInputFerti { get; set; }

        /// <summary>
        /// Loads the plots of the filter through the data provider; its violations are checked before they are returned.
        /// </summary>
        protected override IEnumerable<LookupPlot> LoadEntities()
        {
            BusinessResult result;
            IEnumerable<LookupPlot> plots = InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).GetEntities(Params.Entity, out result);
            this.CheckBusinessResult(result);
            return plots;
        }

        /// <summary>
        /// The plot of the key, from the same provider (its cached plots, else loaded).
        /// </summary>
        protected override LookupPlot KeyToEntity(Guid key)
        {
            return InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).GetEntity(key);
        }

        /// <summary>
        /// The text the lookup shows for a plot: its name.
        /// </summary>
        protected override string ViewToText(LookupPlotView view)
        {
            return view.Entity.Name;
        }
    }
}
