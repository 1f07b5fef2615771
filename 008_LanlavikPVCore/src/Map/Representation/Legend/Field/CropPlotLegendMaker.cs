/*
 * Derives a plot's legend aspect and label straight from its crop, with no lookup table: the
 * crop's aspect id and crop name, or the default aspect and a localized no-crop text when they are
 * missing; PlotCrop itself must be present.
 */
using System;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;

namespace Lanlavik.PV.Core.Map.Representation.Legend.Field
{
    public class CropPlotLegendMaker : PlotLegendMaker
    {
        #region Protected
        protected override Guid GetAspectId(PlotView inputItem)
        {
            if (inputItem.PlotCrop.AspectId.HasValue)
                return inputItem.PlotCrop.AspectId.Value;

            return DefaultAspectId;
        }

        protected override string GetLabel(PlotView inputItem)
        {
            if (inputItem.PlotCrop.CropName == null)
                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.WithoutCrop");

            return inputItem.PlotCrop.CropName;
        }
        #endregion
    }
}
