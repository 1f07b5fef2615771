/*
 * Assigns each plot a legend aspect and label from the crop of its previous plot, taken from
 * PreviousPlots under the current plot's own Id. When there is no previous plot, no crop on it, or
 * no aspect id or name on that crop, the default aspect and a localized no-previous-crop text are
 * used.
 */
using System;
using System.Collections.Generic;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;

namespace Lanlavik.PV.Core.Map.Representation.Legend.Field
{
    public class PreviousCropPlotLegendMaker : PlotLegendMaker
    {
        #region Properties

        /// <summary>
        /// Keyed by the Id of the plot being drawn.
        /// </summary>
        public Dictionary<Guid, global::Lanlavik.PV.Common.Parcels.Plot.Plot> PreviousPlots { get; set; }
        #endregion

        #region Protected

        protected override Guid GetAspectId(PlotView inputItem)
        {
            global::Lanlavik.PV.Common.Parcels.Plot.Plot previousPlot = null;
            PreviousPlots.TryGetValue(inputItem.Id, out previousPlot);

            // PlotCrop is checked before AspectId so a previous plot without crop data falls back
            // instead of throwing.
            if (previousPlot != null && previousPlot.PlotCrop != null)
            {
                if (previousPlot.PlotCrop.AspectId.HasValue)
                    return previousPlot.PlotCrop.AspectId.Value;
            }

            return DefaultAspectId;
        }

        protected override string GetLabel(PlotView inputItem)
        {
            global::Lanlavik.PV.Common.Parcels.Plot.Plot previousPlot = null;
            PreviousPlots.TryGetValue(inputItem.Id, out previousPlot);

            // As in GetAspectId, PlotCrop is null-checked, so a previous plot with a
            // null PlotCrop gets the default label.
            if (previousPlot == null || previousPlot.PlotCrop == null || previousPlot.PlotCrop.CropName == null)
                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.WithoutPreviousCrop");
            return previousPlot.PlotCrop.CropName;
        }
        #endregion
    }
}
