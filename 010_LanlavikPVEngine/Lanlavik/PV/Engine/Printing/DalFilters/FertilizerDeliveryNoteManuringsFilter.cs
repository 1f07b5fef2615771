using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters
{
    /// <summary>
    /// Criteria for manurings of fertilizer delivery notes: lists of manuring, planted grape, plot,
    /// specification and spreading unit ids, plus one selected plot.
    /// </summary>
    public class FertilizerDeliveryNoteManuringsFilter : PrintingFilterBase
    {
        public List<Guid> ManuringIds { get; set; }

        public List<Guid> PlantedGrapeIds { get; set; }

        public List<Guid> PlotIds { get; set; }

        public Guid SelectedPlotId { get; set; }

        public List<Guid> SpecificationIds { get; set; }

        public List<Guid> SpreadingUnitIds { get; set; }

    }
}
