using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters
{
    /// <summary>
    /// Criteria for crop calculated properties: a required harvest year, an optional crop, farm and
    /// end date, and the selected plots.
    /// </summary>
    public class CropCalculatedPropertiesFilter : PrintingFilterBase
    {
        public Guid? CropId { get; set; }

        public DateTime? EndDate { get; set; }

        public Guid? FarmId { get; set; }

        public Guid HarvestYearId { get; set; }

        public List<Guid> SelectedPlotIds { get; set; }

    }
}
