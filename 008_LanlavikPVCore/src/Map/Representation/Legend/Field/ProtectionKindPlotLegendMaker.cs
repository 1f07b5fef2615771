/*
 * Assigns each plot a legend aspect and label from its protection kind, looked up in
 * ProtectionKinds by the plot's optional integer ProtectionKindId. The kind's aspect id and name
 * are used; a plot without an id, or whose id is absent from the dictionary, gets the default
 * aspect and a localized no-protection-kind text.
 */
using System;
using System.Collections.Generic;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;

namespace Lanlavik.PV.Core.Map.Representation.Legend.Field
{
    public class ProtectionKindPlotLegendMaker : PlotLegendMaker
    {
        #region Properties

        public Dictionary<int, LookupProtectionKind> ProtectionKinds { get; set; }
        #endregion

        #region Protected

        protected override Guid GetAspectId(PlotView inputItem)
        {
            LookupProtectionKind fieldProtectionKind = null;

            if (inputItem.PlotDescription.ProtectionKindId.HasValue)
            {
                ProtectionKinds.TryGetValue(inputItem.PlotDescription.ProtectionKindId.Value, out fieldProtectionKind);
            }

            // A known kind whose Aspect is null still gets the default aspect, while GetLabel
            // keeps showing its name.
            if (fieldProtectionKind != null && fieldProtectionKind.Aspect != null)
                return fieldProtectionKind.Aspect.Id;

            return DefaultAspectId;
        }

        protected override string GetLabel(PlotView inputItem)
        {
            LookupProtectionKind fieldProtectionKind = null;

            if (inputItem.PlotDescription.ProtectionKindId.HasValue)
            {
                ProtectionKinds.TryGetValue(inputItem.PlotDescription.ProtectionKindId.Value, out fieldProtectionKind);
            }

            if (fieldProtectionKind == null)
                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.WithoutProtectionKind");

            return fieldProtectionKind.Name;
        }

        #endregion
    }
}
