/*
 * Splits plots into two legend entries, taken from SensitiveAreas by fixed integer key: key 1 when
 * IsSensitiveArea is true, key 2 when it is false or unset.
 */
using System;
using System.Collections.Generic;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;

namespace Lanlavik.PV.Core.Map.Representation.Legend.Field
{
    public class SensitiveAreaPlotLegendMaker : PlotLegendMaker
    {
        #region Properties

        /// <summary>
        /// Must contain keys 1 and 2; the indexer throws KeyNotFoundException for either one that
        /// is missing.
        /// </summary>
        public Dictionary<int, LookupSensitiveArea> SensitiveAreas { get; set; }
        #endregion

        #region Protected

        protected override Guid GetAspectId(PlotView inputItem)
        {
            if (inputItem.PlotDescription.IsSensitiveArea.HasValue && inputItem.PlotDescription.IsSensitiveArea.Value)
                return SensitiveAreas[1].Aspect.Id;

            // A null IsSensitiveArea lands here too.
            return SensitiveAreas[2].Aspect.Id;
        }

        protected override string GetLabel(PlotView inputItem)
        {
            if (inputItem.PlotDescription.IsSensitiveArea.HasValue && inputItem.PlotDescription.IsSensitiveArea.Value)
                return SensitiveAreas[1].Name;

            return SensitiveAreas[2].Name;
        }
        #endregion
    }
}
