using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters
{
    /// <summary>
    /// Criteria for block numbers of actions: ByAction, ByCrop and ByPlot flags beside single
    /// action, crop and plot ids, plot id lists, and an optional farm and harvest year.
    /// </summary>
    public class BlockNumberActionFilter : PrintingFilterBase
    {
        public Guid ActionId { get; set; }

        public bool ByAction { get; set; }

        public bool ByCrop { get; set; }

        public bool ByPlot { get; set; }

        public Guid CropId { get; set; }

        public Guid? FarmId { get; set; }

        public Guid? HarvestYearId { get; set; }

        public Guid PlotId { get; set; }

        public List<Guid> PlotIds { get; set; }

        public List<Guid> SelectedPlotIds { get; set; }

    }
}
