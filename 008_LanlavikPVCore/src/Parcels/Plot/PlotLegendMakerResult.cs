/*
 * Carries the output of building a plot legend: the legend items for plot views, the header text,
 * the aspect's right type and the business result.
 */
using Lanlavik.Data;
using Lanlavik.PV.Core.Map.Representation.Legend;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.Rights;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    internal class PlotLegendMakerResult
    {
        internal List<LegendMaker<PlotView>.Item> Items { get; set; }
        internal string LegendHeader { get; set; }
        internal RightType AspectRightType { get; set; }
        internal BusinessResult BusinessResult { get; set; }
    }
}
