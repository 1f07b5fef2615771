/*
 * Gathers one plot's chart data under a title and an AmountKind from the synthesis namespace: cost
 * and fertilization item lists, one home item and one profitability item.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;

namespace Lanlavik.PV.Common.Parcels.Plot.Graph
{
    /// <summary>The graphs of a plot.</summary>
    public class PlotGraph
    {
        public AmountKind AmountKind { get; set; }

        /// <summary>
        /// This list and Fertis stay null until assigned, because the class never creates them.
        /// </summary>
        public List<PlotGraphCostItem> Costs { get; set; }

        public List<PlotGraphFertiItem> Fertis { get; set; }

        public PlotGraphHomeItem Home { get; set; }

        public PlotGraphProfitabilityItem Profitability { get; set; }

        public string Title { get; set; }
    }
}
