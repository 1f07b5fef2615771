/*
 * Assigns each plot a legend aspect and label from its islet, found in Islets by the plot's
 * optional IsletId. The aspect is the islet's AspectId, and the right type of function "239"
 * decides which of two islet codes becomes the label. Plots without an islet id or with an unknown
 * one get the default aspect and a localized no-islet text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Map.Representation.Legend.Field
{
    public class IsletPlotLegendMaker : PlotLegendMaker
    {
        #region Properties
        
        public Dictionary<Guid, LookupIslet> Islets { get; set; }
        #endregion

        #region Protected

        protected override Guid GetAspectId(PlotView inputItem)
        {
            LookupIslet islet = null;

            if (inputItem.PlotDescription.IsletId.HasValue)
            {
                Islets.TryGetValue(inputItem.PlotDescription.IsletId.Value, out islet);

                if (islet != null)
                    return islet.AspectId;

                return DefaultAspectId;
            }

            return DefaultAspectId;
        }

        protected override string GetLabel(PlotView inputItem)
        {
            LookupIslet islet = null;

            if (inputItem.PlotDescription.IsletId.HasValue)
            {
                Islets.TryGetValue(inputItem.PlotDescription.IsletId.Value, out islet);

                if (islet != null)
                {
                    // Any right other than None shows ANCode; with None, the numeric Code is shown
                    // in invariant culture, so 42 becomes "42", and a null Code falls through to
                    // the no-islet text.
                    if (FunctionManager.Instance.GetFunction("239").RightType != Lanlavik.Rights.RightType.None)
                        return islet.ANCode;
                    else
                        if (islet.Code.HasValue)
                            return islet.Code.Value.ToString(CultureInfo.InvariantCulture);
                }
            }
            return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.WithoutIslet");
        }
        #endregion
    }
}
