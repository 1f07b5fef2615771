/*
 * Selects fertilizer delivery notes by id lists of notes, plots, selected plots, companies and
 * delivering thirds, plus an optional harvest year and an info level.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing.FertilizerDelivery
{
    /// <summary>Filter of the fertilizer delivery notes: by note, plot, company or delivering third.</summary>
    public class FertilizerDeliveryNoteFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public FertilizerDeliveryNoteInfoLevels FertilizerDeliveryNoteInfoLevels { get; set; }

        public List<Guid> FertilizerDeliveryNoteIds { get; set; }

        public List<Guid> PlotIds { get; set; }

        public List<Guid> SelectedPlotIds { get; set; }

        public List<Guid> CompanyIds { get; set; }

        public List<Guid> DeliveryThirdIds { get; set; }

        /// <summary>
        /// Independent of DeliveryThirdIds; both may be set at the same time.
        /// </summary>
        public Guid? DeliveryThirdId { get; set; }

        public Guid? HarvestYearId { get; set; }
    }
}
