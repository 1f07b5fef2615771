/*
 * Assigns each plot a legend aspect and label from its city: the plot's string city id is parsed
 * to a Guid and looked up in Cities, whose entry supplies the aspect id and name. Both overrides
 * repeat the same lookup, falling back to the default aspect or a localized no-city text.
 */
using System;
using System.Collections.Generic;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;

namespace Lanlavik.PV.Core.Map.Representation.Legend.Field
{
    public class CityPlotLegendMaker : PlotLegendMaker
    {
        #region Properties
        
        public Dictionary<Guid, CityPV> Cities { get; set; }
        #endregion

        #region Protected

        protected override Guid GetAspectId(PlotView inputItem)
        {
            CityPV city = null;

            if (!string.IsNullOrEmpty(inputItem.PlotDescription.CityId))
            {
                // A non-empty id that is not a valid Guid makes the constructor throw
                // FormatException rather than fall back.
                Cities.TryGetValue(new Guid(inputItem.PlotDescription.CityId), out city);
            }

            if (city != null && city.Aspect != null)
                return city.Aspect.Id;

            return DefaultAspectId;
        }

        protected override string GetLabel(PlotView inputItem)
        {
            CityPV city = null;

            if (!string.IsNullOrEmpty(inputItem.PlotDescription.CityId))
            {
                Cities.TryGetValue(new Guid(inputItem.PlotDescription.CityId), out city);
            }

            if (city == null)
                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.WithoutCity");

            return city.Name;
        }
        #endregion
    }
}
