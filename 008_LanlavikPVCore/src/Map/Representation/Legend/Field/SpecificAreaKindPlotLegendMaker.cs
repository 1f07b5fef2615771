/*
 * Assigns each plot a legend aspect and label from its specific area kind, looked up in
 * SpecificAreaKinds by the plot's optional integer SpecificAreaKindId. The kind's aspect id and
 * name are used; with no id or an unknown id, the default aspect and a localized
 * no-specific-area-kind text are used instead.
 */
using System;
using System.Collections.Generic;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;

namespace Lanlavik.PV.Core.Map.Representation.Legend.Field
{
    public class SpecificAreaKindPlotLegendMaker : PlotLegendMaker
    {
        #region Properties

        public Dictionary<int, LookupSpecificAreaKind> SpecificAreaKinds { get; set; }
        #endregion

        #region Protected

        protected override Guid GetAspectId(PlotView inputItem)
        {
            LookupSpecificAreaKind fieldSpecificAreaKind = null;

            if (inputItem.PlotDescription.SpecificAreaKindId.HasValue)
            {
                SpecificAreaKinds.TryGetValue(inputItem.PlotDescription.SpecificAreaKindId.Value, out fieldSpecificAreaKind);
            }

            // Aspect is null-checked separately, so a known kind without an aspect is drawn with
            // the default aspect yet still labelled with its name.
            if (fieldSpecificAreaKind != null && fieldSpecificAreaKind.Aspect != null)
                return fieldSpecificAreaKind.Aspect.Id;

            return DefaultAspectId;
        }

        protected override string GetLabel(PlotView inputItem)
        {
            LookupSpecificAreaKind fieldSpecificAreaKind = null;

            if (inputItem.PlotDescription.SpecificAreaKindId.HasValue)
            {
                SpecificAreaKinds.TryGetValue(inputItem.PlotDescription.SpecificAreaKindId.Value, out fieldSpecificAreaKind);
            }

            if (fieldSpecificAreaKind == null)
                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.WithoutSpecificAreaKind");

            return fieldSpecificAreaKind.Name;
        }

        #endregion
    }
}
