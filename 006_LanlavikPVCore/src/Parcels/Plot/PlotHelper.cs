/*
 * Prepares plot objects and tells whether an imported plot carries nothing beyond the fields
 * import allows. Initialize gives a plot new, empty sub-objects. IsPlotEmptyImport runs Normalize
 * on a clone and on a new Plot, then compares the two with Plot.AreEquals. Normalize fills missing
 * sub-objects and clears identity and tracking fields, so that neither affects the comparison.
 */
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.IntraPlot;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public static class PlotHelper
    {
        public static void Initialize(Common.Parcels.Plot.Plot plot)
        {
            plot.PlantedGrapes = new PlantedGrapeCollection();
            plot.PlotCadastralPlots = new PlotCadastralPlotCollection();
            plot.PlotCrop = new PlotCrop();
            plot.PlotDescription = new PlotDescription();
            plot.PlotHistory = new PlotHistory();
            plot.PlotPAC = new PlotPAC();
            plot.PlotPER = new PlotPER();
            plot.PlotSpecifications = new List<PlotSpecification>();
            plot.PlotSurfaces = new PlotSurfaces();
            plot.Actions = new Common.Action.ActionCollection();
        }

        /// <summary>
        /// Check if the plot is an empty plot for import, i.e. a plot potentially containing only name or nature or pedology fields. 
        /// </summary>
        /// <param name="plot"></param>
        public static bool IsPlotEmptyImport(Common.Parcels.Plot.Plot plot)
        {
            // Normalize runs on the value returned by Clone, not on the argument itself.
            var plotClone = plot.Clone();
            Normalize(plotClone);

            var empty = new Common.Parcels.Plot.Plot();
            Normalize(empty);

            return Common.Parcels.Plot.Plot.AreEquals(plotClone, empty);
        }

        /// <summary>
        /// A null sub-object is replaced by a new one, so that null and default compare alike.
        /// PlotCrop must exist before YieldHistory and MainPlotId are touched below, which is why
        /// its check comes first.
        /// </summary>
        private static void Normalize(Common.Parcels.Plot.Plot plot)
        {
            if (plot.PlotDescription == null)
                plot.PlotDescription = new PlotDescription();

            if (plot.PlotCrop == null)
                plot.PlotCrop = new PlotCrop();

            if (plot.PlotCrop.YieldHistory == null)
                plot.PlotCrop.YieldHistory = new PlotYieldHistory();

            if (plot.PlotSurfaces == null)
                plot.PlotSurfaces = new PlotSurfaces();

            // These fields are blanked on both sides, so a plot that differs only in them still
            // counts as empty.
            plot.Id = Guid.Empty;
            plot.PlotCrop.MainPlotId = Guid.Empty;
            plot.MapEditer = false;
            plot.GeolocationPoint = null;
            plot.Actions = null;
            plot.IntraPlotDataCategories = null;
            plot.LastActionModification = null;
            plot.PlotHistory = null;

        }
    }
}
