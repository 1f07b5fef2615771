/*
 * Assigns each plot a legend aspect and label from the variety of its crop, looked up in Varieties
 * by PlotCrop.VarietyId. PlotCrop itself is read without a null check, so it must be present.
 * Unknown or absent varieties fall back to the default aspect and a no-variety text.
 */
using System;
using System.Collections.Generic;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;

namespace Lanlavik.PV.Core.Map.Representation.Legend.Field
{
    public class VarietyPlotLegendMaker : PlotLegendMaker
    {
        #region Properties
        
        public Dictionary<Guid, LookupVariety> Varieties { get; set; }
        #endregion

        #region Protected

        protected override Guid GetAspectId(PlotView inputItem)
        {
            LookupVariety fieldVariety = null;

            if (inputItem.PlotCrop.VarietyId.HasValue)    
                Varieties.TryGetValue(inputItem.PlotCrop.VarietyId.Value, out fieldVariety);

            if (fieldVariety != null && fieldVariety.Aspect != null)
                return fieldVariety.Aspect.Id;

            return DefaultAspectId;
        }

        protected override string GetLabel(PlotView inputItem)
        {
            LookupVariety fieldVariety = null;

            if (inputItem.PlotCrop.VarietyId.HasValue)
                Varieties.TryGetValue(inputItem.PlotCrop.VarietyId.Value, out fieldVariety);

            // The fallback text comes from ResourcesString with a key containing %Activity%,
            // unlike the other fallbacks, which read ApplicationResources.
            if (fieldVariety == null)
                return ResourcesString.GetString("Core.Parcels.Plot.%Activity%.InputPlotForm.WithoutVariety");

            return fieldVariety.Name;
        }
        #endregion
    }
}
