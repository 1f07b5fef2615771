using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.Map.Representation.Legend;
using Lanlavik.Windows.Data;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Contains fertiPlot results.
    /// </summary>
    internal class FertiPlotLegendMakerResult
    {
        /// <summary>
        /// Legend items.
        /// </summary>
        internal List<LegendMaker<FertiPlotView>.Item> Items { get; set; }

        /// <summary>
        /// Legend header.
        /// </summary>
        internal string LegendHeader { get; set; }

        /// <summary>
        /// Right of the user for the displayed legend
        /// </summary>
        internal RightType AspectRightType { get; set; }

        /// <summary>
        /// Outcome of building the legend, kept beside the items and header.
        /// </summary>
        internal BusinessResult BusinessResult { get; set; }
    }
}
