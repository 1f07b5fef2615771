/*
 * Assigns each plot a legend aspect and label from its soil kind, looked up in SoilKinds by the
 * plot's optional SoilKindId; missing ids or unknown kinds fall back to the default aspect and a
 * localized no-soil-kind text.
 */
using System;
using System.Collections.Generic;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;

namespace Lanlavik.PV.Core.Map.Representation.Legend.Field
{
    public class SoilKindPlotLegendMaker : PlotLegendMaker
    {
        public Dictionary<Guid, LookupSoilKind> SoilKinds { get; set; }

        protected override Guid GetAspectId(PlotView inputItem)
        {
            LookupSoilKind soilKind = null;

            if (inputItem.PlotDescription.SoilKindId.HasValue)
                SoilKinds.TryGetValue(inputItem.PlotDescription.SoilKindId.Value, out soilKind);

            // A soil kind with a null Aspect gets the default aspect but keeps its own name as
            // label.
            if (soilKind != null && soilKind.Aspect != null)
                return soilKind.Aspect.Id;

            return DefaultAspectId;
        }

        protected override string GetLabel(PlotView inputItem)
        {
            LookupSoilKind soilKind = null;

            if (inputItem.PlotDescription.SoilKindId.HasValue)
                SoilKinds.TryGetValue(inputItem.PlotDescription.SoilKindId.Value, out soilKind);

            if (soilKind == null)
                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.WithoutSoilKind");

            return soilKind.Name;
        }
    }
}
