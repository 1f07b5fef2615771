/*
 * Criteria linking cadastral plots and plots: id lists for both, the current cadastral plot and
 * current plot, and a PVPlotKinds value held in PVPlotKindIds.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters
{
    public class CadastralPlotPlotsFilter : PrintingFilterBase
    {
        public List<Guid> CadastralPlotIds { get; set; }

        public Guid CurrentCadastralPlotId { get; set; }

        public Guid CurrentPlotId { get; set; }

        public Lanlavik.PV.Common.Parcels.Plot.PVPlotKinds PVPlotKindIds { get; set; }

        public List<Guid> PlotIds { get; set; }

        /// <summary>The plots the export selected (it loads their cadastral plots).</summary>
        public List<Guid> Ids { get; set; }

    }
}
