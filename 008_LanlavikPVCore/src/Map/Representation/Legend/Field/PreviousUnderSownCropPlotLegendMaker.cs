/*
 * Assigns each plot a legend aspect and label from the crop of a plot found in
 * PreviousUnderSownPlots under the current plot's Id; the values are PlotViews, the same type as
 * the plot being drawn. A missing entry, crop, aspect id or crop name yields the default aspect or
 * a localized no-previous-undersown-crop text.
 */
using System;
using System.Collections.Generic;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;

namespace Lanlavik.PV.Core.Map.Representation.Legend.Field
{
    public class PreviousUnderSownCropPlotLegendMaker : PlotLegendMaker
    {
        #region Properties

        public Dictionary<Guid, PlotView> PreviousUnderSownPlots { get; set; }
        #endregion

        #region Protected

        protected override Guid GetAspectId(PlotView inputItem)
        {
            PlotView previousPlot = null;
            // The lookup key is the drawn plot's own Id, so the dictionary must be built keyed
            // that way.
            PreviousUnderSownPlots.TryGetValue(inputItem.Id, out previousPlot);

            if (previousPlot != null && previousPlot.PlotCrop != null)
            {
                if (previousPlot.PlotCrop.AspectId.HasValue)
                    return previousPlot.PlotCrop.AspectId.Value;
            }

            return DefaultAspectId;
        }

        protected override string GetLabel(PlotView inputItem)
        {
            PlotView previousPlot = null;
            PreviousUnderSownPlots.TryGetValue(inputItem.Id, out previousPlot);

            // PlotCrop is read with the same null check that GetAspectId performs.
            if (previousPlot == null || previousPlot.PlotCrop == null || previousPlot.PlotCrop.CropName == null)
                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.WithoutLongPreviousUndersownCrop");
            return previousPlot.PlotCrop.CropName;
        }
        #endregion
    }
}
