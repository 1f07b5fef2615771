/*
 * Assigns each plot a legend aspect and label from its farm, looking up the plot's FarmId in Farms
 * and using the farm's aspect id and name; an unknown farm gives the default aspect and a
 * localized no-farm text.
 */
using System;
using System.Collections.Generic;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;

namespace Lanlavik.PV.Core.Map.Representation.Legend.Field
{
    public class FarmPlotLegendMaker : PlotLegendMaker
    {
        #region Properties
        
        public Dictionary<Guid, LookupFarm> Farms { get; set; }
        #endregion

        #region Protected

        protected override Guid GetAspectId(PlotView inputItem)
        {
            LookupFarm farm;
            // FarmId is used as the key without a presence check; a missing key leaves farm null.
            Farms.TryGetValue(inputItem.PlotDescription.FarmId, out farm);

            if (farm != null && farm.Aspect != null)
                return farm.Aspect.Id;

            return DefaultAspectId;
        }

        protected override string GetLabel(PlotView inputItem)
        {
            LookupFarm farm;
            Farms.TryGetValue(inputItem.PlotDescription.FarmId, out farm);

            if (farm == null)
                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.WithoutFarm");

            return farm.Name;
        }
        #endregion
    }
}
