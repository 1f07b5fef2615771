using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters
{
    /// <summary>
    /// Criteria for delivery third calculated properties within one harvest year: one or many
    /// delivery third ids, company ids, fertilizer delivery note ids and selected plots.
    /// </summary>
    public class DeliveryThirdCalculatedPropertiesFilter : PrintingFilterBase
    {
        public List<Guid> CompanyIds { get; set; }

        public Guid DeliveryThirdId { get; set; }

        public List<Guid> DeliveryThirdIds { get; set; }

        public List<Guid> FertilizerDeliveryNoteIds { get; set; }

        public Guid HarvestYearId { get; set; }

        public List<Guid> SelectedPlotIds { get; set; }

    }
}
